/*
 * Exposes three shared routed commands for list box item mouse enter and leave and for window
 * preview mouse down. Each is created once in a static field and returned by a read-only property,
 * so every binding and handler uses the same command instance.
 */
using System.Windows.Input;

namespace DentalGUIHelper
{
    public class CommonCommands
    {
        private static ICommand _ListBoxItemMouseEnter = new RoutedCommand();
        public static ICommand ListBoxItemMouseEnter
        {
            get
            {
                return _ListBoxItemMouseEnter;
            }
        }

        private static ICommand _ListBoxItemMouseLeave = new RoutedCommand();
        public static ICommand ListBoxItemMouseLeave
        {
            get
            {
                return _ListBoxItemMouseLeave;
            }
        }

        private static ICommand _WindowPreviewMouseDown = new RoutedCommand();
        public static ICommand WindowPreviewMouseDown
        {
            get
            {
                return _WindowPreviewMouseDown;
            }
        }
    }
}
