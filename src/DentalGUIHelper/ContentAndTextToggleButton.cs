/*
 * Declares the settings that a templated ToggleButton reads to place content beside a text
 * caption, with switches to hide either part and an optional size for the content area. Every
 * setting is a dependency property, so styles, triggers and bindings set them, and the checked
 * state itself comes from ToggleButton. There is no description and there are no change callbacks,
 * so no property here updates another.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public class ContentAndTextToggleButton : ToggleButton
    {
        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ContentAndTextToggleButton));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextDockProperty =
            DependencyProperty.Register("TextDock", typeof(Dock), typeof(ContentAndTextToggleButton), new PropertyMetadata(Dock.Bottom));

        public Dock TextDock
        {
            get { return (Dock)GetValue(TextDockProperty); }
            set { SetValue(TextDockProperty, value); }
        }

        public static readonly DependencyProperty TextMarginProperty =
            DependencyProperty.Register("TextMargin", typeof(Thickness), typeof(ContentAndTextToggleButton), new PropertyMetadata(new Thickness(5)));

        public Thickness TextMargin
        {
            get { return (Thickness)GetValue(TextMarginProperty); }
            set { SetValue(TextMarginProperty, value); }
        }

        /// <summary>
        /// ShowText and ShowContent both default to true, so both parts stay on until a style,
        /// trigger or binding turns one off.
        /// </summary>
        public static readonly DependencyProperty ShowTextProperty =
            DependencyProperty.Register("ShowText", typeof(bool), typeof(ContentAndTextToggleButton), new PropertyMetadata(true));

        public bool ShowText
        {
            get { return (bool)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }

        public static readonly DependencyProperty ShowContentProperty =
            DependencyProperty.Register("ShowContent", typeof(bool), typeof(ContentAndTextToggleButton), new PropertyMetadata(true));

        public bool ShowContent
        {
            get { return (bool)GetValue(ShowContentProperty); }
            set { SetValue(ShowContentProperty, value); }
        }

        /// <summary>
        /// A NaN default leaves the content width to layout, which treats it like Auto, and
        /// LengthConverter parses XAML length strings that carry units.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth", typeof(double), typeof(ContentAndTextToggleButton), new PropertyMetadata(double.NaN));

        [TypeConverter(typeof(LengthConverter))]
        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }

        /// <summary>
        /// This uses the same NaN/Auto default as ContentWidth and is set independently of it.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double), typeof(ContentAndTextToggleButton), new PropertyMetadata(double.NaN));

        [TypeConverter(typeof(LengthConverter))]
        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }

        /// <summary>
        /// Because the default style key is this type, the theme must hold a style for
        /// ContentAndTextToggleButton. ToggleButton's own style is not applied, so this style must
        /// also render the IsChecked states.
        /// </summary>
        static ContentAndTextToggleButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentAndTextToggleButton), new FrameworkPropertyMetadata(typeof(ContentAndTextToggleButton)));
        }
    }
}
