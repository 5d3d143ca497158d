/*
 * A Button that opens its ContextMenu below itself from the template part PART_DropDown. In
 * Dropdown mode a normal click opens the menu too, and then skips the usual Click and Command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    /// <summary>
    /// A button with a drop-down arrow that opens its ContextMenu below it. Mode Dropdown opens the menu from the whole
    /// button, Button hides the arrow.
    /// </summary>
    public class SplitButton : Button
    {
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(SplitButtonMode), typeof(SplitButton), new FrameworkPropertyMetadata(SplitButtonMode.Split));

        static SplitButton()
        {
            // The default look comes from the style under this key; PART_DropDown is looked up in
            // whichever template is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(SplitButtonResources.VistaSplitButtonStyleKey));
        }

        public SplitButtonMode Mode
        {
            get { return (SplitButtonMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonBase dropDown = GetTemplateChild("PART_DropDown") as ButtonBase;
            if (dropDown != null)
            {
                dropDown.Click += (s, e) =>
                {
                    // Marks the drop-down's Click as handled, so it doesn't bubble up to the
                    // SplitButton's own Click listeners.
                    e.Handled = true;
                    OpenMenu();
                };
            }
        }

        protected override void OnClick()
        {
            // base.OnClick is skipped only when a menu actually opened; a Dropdown button with no
            // ContextMenu clicks like a plain button.
            if (Mode == SplitButtonMode.Dropdown && OpenMenu())
            {
                return;
            }
            base.OnClick();
        }

        private bool OpenMenu()
        {
            if (ContextMenu == null)
            {
                return false;
            }
            ContextMenu.PlacementTarget = this;
            ContextMenu.Placement = PlacementMode.Bottom;
            ContextMenu.IsOpen = true;
            return true;
        }
    }
}
