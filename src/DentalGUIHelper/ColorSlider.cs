/*
 * Provides a 0-to-1 Slider whose background is a color gradient and whose Color property reports
 * the color under the current value. The gradient is either a full GradientStopCollection set
 * through ColorGradient or, when none is set, a two-stop blend from Color1 to Color2;
 * GetRelativeColor and ColorLerp read the color back for each case. Every value change raises
 * OnColorChanged, and a mouse-move workaround keeps dragging responsive when the press began
 * inside the slider.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

public static class GradientStopCollectionExtensions
{
    /// <summary>
    /// This will compare an offset (between 0 and 1) to a Gradient Stop collection;
    /// Returning a blended color based on the percentage that falls between the two gradients
    /// </summary>
    /// <param name="gsc">GradientStopCollection (represents a list of gradients)</param>
    /// <param name="offset">the relative value in the collection (between 0 and 1)</param>
    /// <returns></returns>
    public static Color GetRelativeColor(this GradientStopCollection gsc, double offset)
    {
        // An empty collection yields fully transparent black; a single stop is returned as is,
        // since there is nothing to interpolate between.
        if (gsc.Count == 0) return Color.FromScRgb(0f, 0f, 0f, 0f);
        if (gsc.Count == 1) return gsc[0].Color;
        // Starts from the outermost stops and then narrows to the nearest stop strictly below and
        // strictly above the offset. Example: stops at 0, 0.5 and 1 with offset 0.25 pick 0 and
        // 0.5 and return the color halfway between them.
        var lowerGST = gsc.Where(w => w.Offset == gsc.Min(m => m.Offset)).First();
        var upperGST = gsc.Where(w => w.Offset == gsc.Max(m => m.Offset)).First();
        foreach (var gst in gsc)
        {
            if (gst.Offset < offset && gst.Offset > lowerGST.Offset) lowerGST = gst;
            if (gst.Offset > offset && gst.Offset < upperGST.Offset) upperGST = gst;
        }
        return new Color()
        {
            ScA = (float)(((offset - lowerGST.Offset) * (upperGST.Color.ScA - lowerGST.Color.ScA) / (upperGST.Offset - lowerGST.Offset)) + lowerGST.Color.ScA),
            ScR = (float)(((offset - lowerGST.Offset) * (upperGST.Color.ScR - lowerGST.Color.ScR) / (upperGST.Offset - lowerGST.Offset)) + lowerGST.Color.ScR),
            ScG = (float)(((offset - lowerGST.Offset) * (upperGST.Color.ScG - lowerGST.Color.ScG) / (upperGST.Offset - lowerGST.Offset)) + lowerGST.Color.ScG),
            ScB = (float)(((offset - lowerGST.Offset) * (upperGST.Color.ScB - lowerGST.Color.ScB) / (upperGST.Offset - lowerGST.Offset)) + lowerGST.Color.ScB)
        };
    }
}

namespace DentalGUIHelper
{
    public class ColorSlider : Slider
    {
        public ColorSlider()
        {
            // A 0-to-1 range lets Value be used directly as a gradient offset or lerp fraction.
            Maximum = 1f;
            Minimum = 0f;
        }
        /// <summary>
        /// When this stays null, the background and Color fall back to the Color1-to-Color2 blend.
        /// </summary>
        private GradientStopCollection _gradientStopCollection = null;
        public GradientStopCollection ColorGradient
        {
            set
            {
                _gradientStopCollection = value;
                UpdateBackBrush();
            }
        }
        /// <summary>
        /// Set on a left press inside this slider and cleared on release, so the faked thumb press
        /// only happens for drags that began here.
        /// </summary>
        bool clickedInSlider = false;
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            //Slider doesn't respond well to captured mouse events, so send it to the underlying Thumb control
            //Thumb only has an issue with responding, but only when the mouse is already down and this is the
            //first motion event. Fake the mouse down event to prime the Thumb.
            if (e.LeftButton == MouseButtonState.Pressed && clickedInSlider)
            {
                // Requires the control template to contain a Track named PART_Track.
                Thumb thumb = (Template.FindName("PART_Track", this) as Track).Thumb;
                thumb.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonDownEvent, Source = e.Source });
            }
        }
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            clickedInSlider = true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            clickedInSlider = false;
        }

        void UpdateBackBrush()
        {
            // Horizontal brushes run left to right; vertical ones run bottom to top so that the
            // minimum value sits at the bottom, as the slider's does.
            GradientStopCollection stops = _gradientStopCollection ?? new GradientStopCollection() { new GradientStop(Color1, 0d), new GradientStop(Color2, 1d) };
            LinearGradientBrush brush = new LinearGradientBrush(stops);
            if (Orientation == Orientation.Horizontal)
                brush.EndPoint = new Point(1, 0);
            else
            {
                brush.StartPoint = new Point(0, 1);
                brush.EndPoint = new Point(0, 0);
            }
            Background = brush;
        }
        private Color _color1 = Color.FromRgb(0x00, 0x00, 0x00);
        public Color Color1
        {
            get
            {
                return _color1;
            }
            set
            {
                _color1 = value;
                UpdateBackBrush();
            }
        }
        private Color _color2 = Color.FromRgb(0x00, 0x00, 0x00);
        public Color Color2
        {
            get
            {
                return _color2;
            }
            set
            {
                _color2 = value;
                UpdateBackBrush();
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The brush direction depends on Orientation, so it is rebuilt whenever that changes.
            if (e.Property.Name == "Orientation")
                UpdateBackBrush();
        }
        public delegate void OnColorChangedDelegate(object source, Color color);
        public event OnColorChangedDelegate OnColorChanged;

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // Raised for programmatic value changes too, which is why the color pickers guard
            // their handlers with a flag.
            if (OnColorChanged != null)
                OnColorChanged(this, this.Color);
        }

        public Color ColorDifference(Color c1, Color c2)
        {
            return Color.FromScRgb(c2.ScA - c1.ScA, c2.ScR - c1.ScR, c2.ScG - c1.ScG, c2.ScB - c1.ScB);
        }

        /// <summary>
        /// p = 0 gives c1 and p = 1 gives c2; p = 0.25 gives 0.75 of c1 plus 0.25 of c2 on every
        /// channel, alpha included.
        /// </summary>
        public Color ColorLerp(float p, Color c1, Color c2)
        {
            float ip = 1f - p;
            return Color.FromScRgb(c2.ScA * p + c1.ScA * ip, c2.ScR * p + c1.ScR * ip, c2.ScG * p + c1.ScG * ip, c2.ScB * p + c1.ScB * ip);
        }

        public Color Color
        {
            get
            {
                if (_gradientStopCollection == null)
                    return ColorLerp((float)Value, _color1, _color2);
                else
                    return _gradientStopCollection.GetRelativeColor(Value);
            }
        }
    }
}
