/*
 * Extension for searching up the visual tree.
 */
using System.Windows;
using System.Windows.Media;

namespace DentalConfig.UI
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Returns child itself if it is already a T. Otherwise it climbs through
        /// VisualTreeHelper.GetParent and returns the first ancestor of type T, or null if the root
        /// is reached without one.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject child) where T : Visual
        {
            while ((child != null) && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }

            return child as T;
        }
    }
}
