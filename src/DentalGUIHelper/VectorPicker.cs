/*
 * Edits a three- or four-component vector with four sliders, vsX to vsW, and raises
 * VectorPickerValueChanged on any slider change. HasW shows or hides the W slider, and the Vec3,
 * Vec4, Length and normalize paths read it. A range checkbox switches the bounds of all four
 * sliders between 0..1 and -100..100.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;


namespace DentalGUIHelper
{
    public partial class VectorPicker : UserControl
    {
        public event VectorPickerValueChangedHandler VectorPickerValueChanged;
        public string Description
        {
            get { return labelName.Header as string; }
            set { labelName.Header = value; }
        }
        public double X 
        {
            // A null slider value reads as NaN, which makes comparisons false and carries NaN
            // through arithmetic.
            get { return vsX.Value ?? double.NaN; }
            set { vsX.Value = value; }
        }
        public double Y
        {
            get { return vsY.Value ?? double.NaN; }
            set { vsY.Value = value; }
        }
        public double Z
        {
            get { return vsZ.Value ?? double.NaN; }
            set { vsZ.Value = value; }
        }
        public double W
        {
            get { return vsW.Value ?? double.NaN; }
            set { vsW.Value = value; }
        }
        public bool HasW
        {
            get { return vsW.Visibility == Visibility.Visible; }
            set { vsW.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
        public Vec4Parameter Vec4
        {
            // W is included even when its slider is hidden.
            get { return new Vec4Parameter(X, Y, Z, W); }
            set {
                X = value.x;
                Y = value.y;
                Z = value.z;
                W = value.w;
            }
        }
        public Vec3Parameter Vec3
        {
            get { return new Vec3Parameter(X, Y, Z); }
            set {
                X = value.x;
                Y = value.y;
                Z = value.z;
            }
        }
        public VectorPicker()
        {
            InitializeComponent();
            vsX.ValueChanged += ValueSliderChanged;
            vsY.ValueChanged += ValueSliderChanged;
            vsZ.ValueChanged += ValueSliderChanged;
            vsW.ValueChanged += ValueSliderChanged;
            cbRange01.IsChecked = false;
        }
        public VectorPicker(bool hasW) : this()
        {
            this.HasW = hasW;
        }
        /// <summary>
        /// Only a count of 4 shows W; any other count gives three visible components.
        /// </summary>
        public VectorPicker(int nComponents) : this( nComponents==4 )
        {
        }

        public bool? UpdateRangeCheckboxFromData()
        {
            // Also tests W while it is hidden, so a hidden W outside 0..1 prevents the check; the
            // box is never unchecked here, and the current state is returned.
            if (X >= 0 && Y >= 0 && Z >= 0 && W >= 0 && X <= 1 && Y <= 1 && Z <= 1 && W <= 1)
            {
                cbRange01.IsChecked = true;
            }
            return cbRange01.IsChecked;
        }

        private void ValueSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
           if (VectorPickerValueChanged != null)
                VectorPickerValueChanged(this);
        }

        public double Length
        {
            get {
                // A hidden W is left out, so (3, 4, 0) gives 5 regardless of W.
                if (!HasW)
                    return System.Math.Sqrt(X * X + Y * Y + Z * Z);
                else
                    return System.Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            }
        }

        private void bNormalize_Click(object sender, RoutedEventArgs e)
        {
            var len = Length;
            // Also rejects NaN, since NaN > 0 is false; for (3, 4, 0) the length 5 gives (0.6,
            // 0.8, 0). W is divided even when it is hidden and left out of the length.
            if (len > 0)
            {
                X /= len;
                Y /= len;
                Z /= len;
                W /= len;
            }
        }

        private void cbRange01_Checked(object sender, RoutedEventArgs e)
        {
            vsX.MaxSlider = vsY.MaxSlider = vsZ.MaxSlider = vsW.MaxSlider = 1;
            vsX.MinSlider = vsY.MinSlider = vsZ.MinSlider = vsW.MinSlider = 0;
        }

        private void cbRange01_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking restores a symmetric range of -100 to 100 for every component.
            vsX.MaxSlider = vsY.MaxSlider = vsZ.MaxSlider = vsW.MaxSlider = 100;
            vsX.MinSlider = vsY.MinSlider = vsZ.MinSlider = vsW.MinSlider = -100;
        }
    }
}
