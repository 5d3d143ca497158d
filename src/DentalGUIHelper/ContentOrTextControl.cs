/*
 * Declares a templated control that carries both a content object and a text string, with a
 * ShowContent flag that a template can use to choose between them and a TextWrapping setting for
 * the text. Each time the control is loaded it passes itself to VisualTreeConfigurator.Walk, so
 * that call runs once the element is in the visual tree with its template applied.
 */
using DentalConfig;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    /// <summary>
    /// The ContentProperty attribute lets a child element written inside the tag in XAML be
    /// assigned to Content.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Content")]
    public class ContentOrTextControl : Control
    {
        public ContentOrTextControl()
        {
            // Loaded can fire more than once, for example when the control is removed and added
            // again, so Walk may run several times on the same instance.
            Loaded += ContentOrTextControl_Loaded;
        }

        private void ContentOrTextControl_Loaded(object sender, RoutedEventArgs e)
        {
            VisualTreeConfigurator.Walk(this);
        }

        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ContentOrTextControl));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// With no default metadata, ShowContent starts false, unlike the button controls, whose
        /// ShowContent defaults to true.
        /// </summary>
        public static readonly DependencyProperty ShowContentProperty =
            DependencyProperty.Register("ShowContent", typeof(bool), typeof(ContentOrTextControl));

        public bool ShowContent
        {
            get { return (bool)GetValue(ShowContentProperty); }
            set { SetValue(ShowContentProperty, value); }
        }

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentOrTextControl));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Without metadata, the default is the TextWrapping enum's zero value.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(ContentOrTextControl));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        static ContentOrTextControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentOrTextControl), new FrameworkPropertyMetadata(typeof(ContentOrTextControl)));
        }
    }
}
