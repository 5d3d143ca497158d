/*
 * Compares mouse-button flag sets, either against a given state or against the current state from
 * Control.MouseButtons.
 */
using System.Windows.Forms;


namespace DentalGUIHelper
{
    public static class MouseHelper
    {
        /// <summary>
        /// Exact equality, so checking Left while Left and Right are both pressed returns false.
        /// </summary>
        public static bool IsMouseButtonPressedExclusively(System.Windows.Forms.MouseButtons checkedMouseButtons, 
                                                           System.Windows.Forms.MouseButtons currentPressedMouseButton)
        {            
            return currentPressedMouseButton == checkedMouseButtons;
        }

        public static bool IsMouseButtonPressedExclusively(System.Windows.Forms.MouseButtons checkedMouseButtons)
        {
            return System.Windows.Forms.Control.MouseButtons == checkedMouseButtons;
        }

        public static bool AnyOtherMouseButtonPressed(System.Windows.Forms.MouseButtons checkedMouseButtons, 
                                                      System.Windows.Forms.MouseButtons currentPressedMouseButtons)
        {
            // Masks out the checked buttons and tests whether any bit remains. For example,
            // checked Left with Left|Right pressed leaves Right, so the result is true.
            return (currentPressedMouseButtons & ~checkedMouseButtons) != 0;
        }

        public static bool AnyOtherMouseButtonPressed(System.Windows.Forms.MouseButtons checkedMouseButtons)
        {
            return (System.Windows.Forms.Control.MouseButtons & ~checkedMouseButtons) != 0;
        }
    }
}
