/*
 * A WPF control with two object-valued dependency properties, Overlay and Content, whose look
 * comes from the default style keyed to its own type. Outside the designer it waits until it is
 * loaded and then hands itself to VisualTreeConfigurator.Walk, so the walk sees the templated
 * visual tree.
 */
namespace DentalGUIHelper
{
    using DentalConfig;

    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Markup;

    /// <summary>
    /// Lets XAML child content be assigned to the Content property without naming it.
    /// </summary>
    [ContentProperty("Content")]
    public class OverlayContentControl
        : Control
    {
        public static readonly DependencyProperty OverlayProperty;
        public static readonly DependencyProperty ContentProperty;

        public OverlayContentControl()
        {
            // In the designer the constructor returns before subscribing to Loaded, so no tree
            // walk runs at design time.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            this.Loaded += OverlayContentControl_Loaded;
        }

        void OverlayContentControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            VisualTreeConfigurator.Walk(this);
        }

        static OverlayContentControl()
        {
            OverlayProperty = DependencyProperty.Register("Overlay", typeof(object), typeof(OverlayContentControl));
            ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(OverlayContentControl));

            // Without a style keyed to this type in the theme, the control has no template and
            // shows nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OverlayContentControl), new FrameworkPropertyMetadata(typeof(OverlayContentControl)));
        }

        public object Overlay
        {
            get { return base.GetValue(OverlayProperty); }
            set { base.SetValue(OverlayProperty, value); }
        }

        public object Content
        {
            get { return base.GetValue(ContentProperty); }
            set { base.SetValue(ContentProperty, value); }
        }
    }
}
