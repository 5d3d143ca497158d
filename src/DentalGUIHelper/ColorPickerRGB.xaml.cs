/*
 * Lets the user pick a color with three ColorSlider controls for the red, green and blue ScRGB
 * channels, each ranging from 0 to 1. Slider moves update _color from the moved slider's color,
 * repaint every slider's two-color gradient and raise OnColorChanged; setting Color from code
 * moves the sliders while the setting flag suppresses that feedback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for ColorPickerRGB.xaml
    /// </summary>
    public partial class ColorPickerRGB : UserControl
    {
        /// <summary>
        /// True while the Color setter moves the sliders, so SliderChanged ignores the events those
        /// moves raise.
        /// </summary>
        bool setting = false;
        private Color _color = Color.FromScRgb(1f, 0f, 0f, 0f);
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                setting = true;
                // Gradients are repainted first so that slider colors reported during the value
                // changes already use the new other channels.
                UpdateSliders();
                R.Value = _color.ScR;
                G.Value = _color.ScG;
                B.Value = _color.ScB;
                setting = false;
            }
        }
        public delegate void ColorChanged(object source, Color color);
        public event ColorChanged OnColorChanged;
        public ColorPickerRGB()
        {
            InitializeComponent();
            R.OnColorChanged += SliderChanged;
            G.OnColorChanged += SliderChanged;
            B.OnColorChanged += SliderChanged;
            UpdateSliders();
        }
        /// <summary>
        /// Each slider runs its own channel from 0 to 1 while the other two channels and alpha stay
        /// at the current color's values.
        /// </summary>
        void UpdateSliders()
        {
            R.Color1 = Color.FromScRgb(_color.ScA, 0f, _color.ScG, _color.ScB);
            R.Color2 = Color.FromScRgb(_color.ScA, 1f, _color.ScG, _color.ScB);
            G.Color1 = Color.FromScRgb(_color.ScA, _color.ScR, 0f, _color.ScB);
            G.Color2 = Color.FromScRgb(_color.ScA, _color.ScR, 1f, _color.ScB);
            B.Color1 = Color.FromScRgb(_color.ScA, _color.ScR, _color.ScG, 0f);
            B.Color2 = Color.FromScRgb(_color.ScA, _color.ScR, _color.ScG, 1f);
            C.Background = new SolidColorBrush(_color);
        }
        private void SliderChanged(object sender, Color c)
        {
            if (setting)
                return;
            // c is the moved slider's color at its value, which is the current color with only
            // that one channel replaced.
            _color = c;
            UpdateSliders();
            if (OnColorChanged != null)
                OnColorChanged(this, _color);
        }
    }
}
