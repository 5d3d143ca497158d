/*
 * Declares the settings that a templated Button reads to lay out arbitrary content beside a text
 * caption and an optional description, with switches to hide each part and an optional fixed size
 * for the content area. Every setting is a dependency property, so styles, triggers and bindings
 * can drive it. The only logic keeps ShowDescription in step with Description through a change
 * callback. The static constructor ties the control to a default style keyed by its own type, and
 * that style supplies the visual layout.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class ContentAndTextButton : Button
    {
        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ContentAndTextButton));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextDockProperty =
            DependencyProperty.Register("TextDock", typeof(Dock), typeof(ContentAndTextButton), new PropertyMetadata(Dock.Bottom));

        public Dock TextDock
        {
            get { return (Dock)GetValue(TextDockProperty); }
            set { SetValue(TextDockProperty, value); }
        }

        /// <summary>
        /// The default Thickness(5) puts 5 device-independent units on every side of the caption.
        /// </summary>
        public static readonly DependencyProperty TextMarginProperty =
            DependencyProperty.Register("TextMargin", typeof(Thickness), typeof(ContentAndTextButton), new PropertyMetadata(new Thickness(5)));

        public Thickness TextMargin
        {
            get { return (Thickness)GetValue(TextMarginProperty); }
            set { SetValue(TextMarginProperty, value); }
        }

        public static readonly DependencyProperty ShowTextProperty =
            DependencyProperty.Register("ShowText", typeof(bool), typeof(ContentAndTextButton), new PropertyMetadata(true));

        public bool ShowText
        {
            get { return (bool)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }

        /// <summary>
        /// Overriding the default style key makes WPF look up the theme style for
        /// ContentAndTextButton instead of Button's, so that style must supply the whole template.
        /// </summary>
        static ContentAndTextButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentAndTextButton), new FrameworkPropertyMetadata(typeof(ContentAndTextButton)));
        }


        /// <summary>
        /// Only Description has a change callback, and every change to it, including clearing it,
        /// recomputes ShowDescription.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
    DependencyProperty.Register("Description", typeof(string), typeof(ContentAndTextButton), new PropertyMetadata(new PropertyChangedCallback(OnDescriptionChanged)));

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        /// <summary>
        /// With no default metadata, ShowDescription starts false and stays false until Description
        /// is first set, because the callback does not run for the initial default.
        /// </summary>
        public static readonly DependencyProperty ShowDescriptionProperty =
          DependencyProperty.Register("ShowDescription", typeof(bool), typeof(ContentAndTextButton));

        public bool ShowDescription
        {
            get { return (bool)GetValue(ShowDescriptionProperty); }
            // The setter is private, so ShowDescription is meant to be changed only by setting
            // Description.
            private set { SetValue(ShowDescriptionProperty, value); }
        }

        public static readonly DependencyProperty ShowContentProperty =
            DependencyProperty.Register("ShowContent", typeof(bool), typeof(ContentAndTextButton), new PropertyMetadata(true));

        public bool ShowContent
        {
            get { return (bool)GetValue(ShowContentProperty); }
            set { SetValue(ShowContentProperty, value); }
        }

        /// <summary>
        /// NaN is WPF's Auto size, so by default the content measures itself; LengthConverter lets
        /// XAML write "Auto" or lengths with units such as "2cm".
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth", typeof(double), typeof(ContentAndTextButton), new PropertyMetadata(double.NaN));

        [TypeConverter(typeof(LengthConverter))]
        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }

        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double), typeof(ContentAndTextButton), new PropertyMetadata(double.NaN));

        [TypeConverter(typeof(LengthConverter))]
        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }


        /// <summary>
        /// The callback is static because it is registered once for the type, and it receives the
        /// changed instance as d. Example: setting Description to "Rinse" makes ShowDescription
        /// true, and setting it to "" or null makes it false.
        /// </summary>
        private static void OnDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (d as ContentAndTextButton);
            // The as-cast gives null for an object that is not this type, and in that case nothing
            // is set.
            if (target == null) return;
            target.ShowDescription = !string.IsNullOrEmpty(target.Description);
        }
    }
}
