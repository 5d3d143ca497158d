/*
 * Declares a callback that carries a new System.Drawing.Color, and an interface exposing one
 * read-only hide-during-execution flag.
 */
namespace DentalGUIHelper
{
    public delegate void ColorPickerValueChangedHandler(object sender, System.Drawing.Color newColor);

    public interface DentalToolWindowAllowHiddenWindowExecutionInterface
    {
        bool DentalToolWindowHideDuringExecution { get; }
    }
}
