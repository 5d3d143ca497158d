/*
 * Lets the user pick a color with three ColorSlider controls for hue, saturation and lightness,
 * each painted with a gradient previewing the colors it can reach. Slider moves go through
 * SliderChanged, which converts the three 0-to-1 values to RGB with ColorFromHSL, redraws every
 * gradient and the preview C, then raises OnColorChanged. Setting Color from code goes the other
 * way: it converts to HSL through System.Drawing and moves the sliders while the setting flag
 * stops their change events from feeding back. Hue is a fraction of a full turn, so 0 and 1 are
 * both red.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for ColorPickerHSL.xaml
    /// </summary>
    public partial class ColorPickerHSL : UserControl
    {
        /// <summary>
        /// True while the Color setter moves the sliders, so SliderChanged ignores the events those
        /// moves raise and _color keeps the exact assigned value.
        /// </summary>
        private bool setting = false;

        /// <summary>
        /// Red, yellow, green, cyan, blue and magenta in hue order, then red and yellow again, so
        /// colors[ih + 1] stays in range even when h is 1 and ih is 6.
        /// </summary>
        static Color[] colors =
        {
            Color.FromRgb(0xff, 0x00, 0x00),
            Color.FromRgb(0xff, 0xff, 0x00),
            Color.FromRgb(0x00, 0xff, 0x00),
            Color.FromRgb(0x00, 0xff, 0xff),
            Color.FromRgb(0x00, 0x00, 0xff),
            Color.FromRgb(0xff, 0x00, 0xff),
            Color.FromRgb(0xff, 0x00, 0x00),
            Color.FromRgb(0xff, 0xff, 0x00)
        };

        /// <summary>
        /// Gradient segments for the saturation and lightness sliders, giving 17 stops at offsets
        /// 0, 0.0625 and so on up to 1.
        /// </summary>
        static int stops = 16;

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

                System.Drawing.Color col = System.Drawing.Color.FromArgb(_color.A, _color.R, _color.G, _color.B);
                // GetHue returns degrees from 0 to 360, so it is scaled to the 0-to-1 slider
                // range; GetBrightness gives HSL lightness, matching ColorFromHSL.
                H.Value = col.GetHue() / 360f;
                S.Value = col.GetSaturation();
                L.Value = col.GetBrightness();
                UpdateSliders();
                setting = false;
            }
        }
        public delegate void ColorChanged(object source, Color color);
        public event ColorChanged OnColorChanged;
        public ColorPickerHSL()
        {
            InitializeComponent();
            H.OnColorChanged += SliderChanged;
            S.OnColorChanged += SliderChanged;
            L.OnColorChanged += SliderChanged;

            // These assignments raise SliderChanged, so after construction _color is the color at
            // the current hue, full saturation and half lightness, not the black it was
            // initialized to.
            S.Value = 1f;

            L.Value = 0.5f;
            UpdateSliders();
        }

        /// <summary>
        /// Gives the fully saturated color for the given hue (0-1), interpolated between the primary and secondary colors, with an optional alpha value (0-1)
        /// </summary>
        /// <param name="h"></param>
        /// <param name="alpha"></param>
        /// <returns></returns>
        private Color Hue(float h, float alpha = 1f)
        {
            // Example: h = 0.25 gives ih = 1 and ihy = 0.5, halfway from yellow to green, so ScRGB
            // (0.5, 1, 0).
            int ih = (int)Math.Floor(h * 6);
            float ihy = h * 6 - ih;
            float omhy = 1.0f - ihy;

            Color i1 = colors[ih];
            Color i2 = colors[ih + 1];

            return Color.FromScRgb(alpha, (i1.ScR * omhy + i2.ScR * ihy), (i1.ScG * omhy + i2.ScG * ihy), (i1.ScB * omhy + i2.ScB * ihy));
        }
        /// <summary>
        /// Standard HSL-to-RGB conversion with all inputs in 0 to 1; returns an ScRGB color, so the
        /// outputs are used as linear channel values.
        /// </summary>
        public static Color ColorFromHSL(double h, double s, double l, double a = 1d)
        {
            double r = 0, g = 0, b = 0;
            // Zero lightness leaves r, g and b at 0, giving black for any hue and saturation.
            if (l != 0)
            {
                if (s == 0)
                {
                    // achromatic case
                    double val = l;
                    b = val;
                    g = val;
                    r = val;
                }
                else
                {
                    // chromatic case
                    // set the temporary values
                    double temp2;

                    // temp2 is the highest channel value and temp1 the lowest; for l = 0.5 and s =
                    // 1 they are 1 and 0.
                    if (l < 0.5)
                    {
                        temp2 = l * (1.0f + s);
                    }
                    else
                    {
                        temp2 = (l + s) - (l * s);
                    }

                    double temp1 = 2d * l - temp2;

                    // Red, green and blue sample the same trapezoid shape at hue offsets of plus a
                    // third, zero and minus a third; for h = 0 that gives 1, 0, 0, pure red.
                    r = GetColorComponent(temp1, temp2, h + (1.0d / 3.0f));
                    g = GetColorComponent(temp1, temp2, h);
                    b = GetColorComponent(temp1, temp2, h - (1.0d / 3.0d));
                }
            }
            Color c = Color.FromScRgb((float)a, (float)r, (float)g, (float)b);
            return c;
        }
        private static double GetColorComponent(double temp1, double temp2, double temp3)
        {
            // Wraps the shifted hue back into 0 to 1, so -1/3 becomes 2/3.
            if (temp3 < 0.0d)
            {
                temp3 += 1.0d;
            }
            else if (temp3 > 1.0d)
            {
                temp3 -= 1.0d;
            }

            // Rises from temp1 to temp2 over the first sixth, stays at temp2 until one half, falls
            // back over the next sixth, and stays at temp1 after two thirds.
            if (temp3 < (1.0d / 6.0d))
            {
                return temp1 + ((temp2 - temp1) * 6.0d * temp3);
            }
            else if (temp3 < (1.0d / 2.0d))
            {
                return temp2;
            }
            else if (temp3 < (2.0d / 3.0d))
            {
                return temp1 + ((temp2 - temp1) * ((2.0d / 3.0d) - temp3) * 6.0d);
            }
            else
            {
                return temp1;
            }
        }
        private Color Hsl2Rgb(float h, float s, float l, float alpha = 1f)
        {
            return ColorFromHSL(h, s, l, alpha);
        }

        /// <summary>
        /// Each gradient shows what its slider would give with the other two values held, so all
        /// three must be rebuilt after any change.
        /// </summary>
        void UpdateSliders()
        {
            float h = (float)H.Value;
            float s = (float)S.Value;
            float l = (float)L.Value;
            GradientStopCollection col = new GradientStopCollection();
            // Seven hue stops at sixths, one per primary or secondary color plus the closing red,
            // using the current saturation and lightness.
            for (int i = 0; i < 7; i++)
            {
                float p = i / 6f;
                col.Add(new GradientStop(Hsl2Rgb(p, s, l), p));
            }
            H.ColorGradient = col;

            col = new GradientStopCollection();
            for (int i = 0; i <= stops; i++)
            {
                float p = (float)i / (float)stops;
                col.Add(new GradientStop(Hsl2Rgb(h, p, l), p));
            }
            S.ColorGradient = col;

            col = new GradientStopCollection();
            for (int i = 0; i <= stops; i++)
            {
                float p = (float)i / (float)stops;
                col.Add(new GradientStop(Hsl2Rgb(h, s, p), p));
            }
            L.ColorGradient = col;

            C.Background = new SolidColorBrush(_color);
        }
        private void SliderChanged(object sender, Color c)
        {
            if (setting)
                return;

            // Rebuilt from all three slider values rather than from c, since each slider only
            // reports its own gradient color.
            _color = Hsl2Rgb((float)H.Value, (float)S.Value, (float)L.Value);
            UpdateSliders();
            if (OnColorChanged != null)
                OnColorChanged(this, _color);
        }
    }
}
