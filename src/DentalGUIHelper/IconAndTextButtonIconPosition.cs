/*
 * Four placements, one per side: left, right, top and bottom.
 */
namespace DentalGUIHelper
{
    public enum IconAndTextButtonIconPosition
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
