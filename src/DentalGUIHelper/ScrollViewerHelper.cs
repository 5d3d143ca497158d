/*
 * Attached bool that, when true on an element, turns mouse-wheel turns into horizontal scrolling
 * of the ScrollViewer that UIHelper.FindElementOfClassTypeInVisualTree returns for that element.
 * The change callback subscribes the preview wheel handler or unsubscribes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalGUIHelper
{
    /// <summary>
    /// container for static methods which free us from "actual tasks", so we can focus on the actual problem ;-)
    /// </summary>
    public static class ScrollViewerHelper
    {
        public static readonly DependencyProperty UseHorizontalScrollingProperty = DependencyProperty.RegisterAttached(
            "UseHorizontalScrolling",
            typeof(bool),
            typeof(ScrollViewerHelper),
            new PropertyMetadata(false, UseHorizontalScrollingChangedCallback));

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true twice does not
        /// subscribe the handler twice; objects that aren't UIElements are ignored.
        /// </summary>
        private static void UseHorizontalScrollingChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                element.PreviewMouseWheel += OnPreviewMouseWheel;
            }
            else
            {
                element.PreviewMouseWheel -= OnPreviewMouseWheel;
            }
        }

        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs args)
        {
            if (!(sender is UIElement))
            {
                return;
            }

            var scrollViewer = UIHelper.FindElementOfClassTypeInVisualTree<ScrollViewer>((UIElement)sender) as ScrollViewer;
            // Without a ScrollViewer the event is left unhandled and the wheel acts as usual.
            if (null == scrollViewer)
            {
                return;
            }

            // Delta is positive when the wheel turns away from the user; e.g. offset 300 with
            // delta 120 becomes 180, which scrolls left. Marking the preview event handled stops
            // the normal vertical wheel scrolling.
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - args.Delta);
            args.Handled = true;
        }

        public static void SetUseHorizontalScrolling(FrameworkElement element, bool value)
        {
            element.SetValue(UseHorizontalScrollingProperty, value);
        }

        public static bool GetUseHorizontalScrolling(FrameworkElement element)
        {
            return (bool)element.GetValue(UseHorizontalScrollingProperty);
        }
    }
};
