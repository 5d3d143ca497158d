/*
 * Declares the settings that a templated RadioButton reads to show content beside a text caption,
 * with switches to hide either part and an optional fixed size for the content area. All of them
 * are plain dependency properties without callbacks, so values flow only from XAML, styles and
 * bindings into the template. Grouping and exclusive checking stay with RadioButton.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class ContentAndTextRadioButton : RadioButton
    {
        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ContentAndTextRadioButton));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Dock.Bottom is the default, any Dock value is accepted, and how the value is used is up
        /// to the template.
        /// </summary>
        public static readonly DependencyProperty TextDockProperty =
            DependencyProperty.Register("TextDock", typeof(Dock), typeof(ContentAndTextRadioButton), new PropertyMetadata(Dock.Bottom));

        public Dock TextDock
        {
            get { return (Dock)GetValue(TextDockProperty); }
            set { SetValue(TextDockProperty, value); }
        }

        public static readonly DependencyProperty TextMarginProperty =
            DependencyProperty.Register("TextMargin", typeof(Thickness), typeof(ContentAndTextRadioButton), new PropertyMetadata(new Thickness(5)));

        public Thickness TextMargin
        {
            get { return (Thickness)GetValue(TextMarginProperty); }
            set { SetValue(TextMarginProperty, value); }
        }

        /// <summary>
        /// This defaults to true, so the caption is on unless a style or binding sets it false.
        /// </summary>
        public static readonly DependencyProperty ShowTextProperty =
            DependencyProperty.Register("ShowText", typeof(bool), typeof(ContentAndTextRadioButton), new PropertyMetadata(true));

        public bool ShowText
        {
            get { return (bool)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }

        public static readonly DependencyProperty ShowContentProperty =
            DependencyProperty.Register("ShowContent", typeof(bool), typeof(ContentAndTextRadioButton), new PropertyMetadata(true));

        public bool ShowContent
        {
            get { return (bool)GetValue(ShowContentProperty); }
            set { SetValue(ShowContentProperty, value); }
        }

        /// <summary>
        /// NaN means no explicit width, which WPF layout treats like Auto, and the LengthConverter
        /// attribute lets XAML write "Auto" or values in px, in, cm or pt.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth", typeof(double), typeof(ContentAndTextRadioButton), new PropertyMetadata(double.NaN));

        [TypeConverter(typeof(LengthConverter))]
        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }

        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double), typeof(ContentAndTextRadioButton), new PropertyMetadata(double.NaN));

        [TypeConverter(typeof(LengthConverter))]
        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }

        /// <summary>
        /// Registering this type as its own default style key means a theme style for
        /// ContentAndTextRadioButton is needed, because RadioButton's own style is not used.
        /// </summary>
        static ContentAndTextRadioButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentAndTextRadioButton), new FrameworkPropertyMetadata(typeof(ContentAndTextRadioButton)));
        }
    }
}
