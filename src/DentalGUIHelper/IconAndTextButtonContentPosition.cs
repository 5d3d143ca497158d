/*
 * Nine placements: left and right, each plain or with top or bottom, then top, bottom and center.
 */
namespace DentalGUIHelper
{
    public enum IconAndTextButtonContentPosition
    {
        Left,
        LeftTop,
        LeftBottom,

        Right,
        RightTop,
        RightBottom,

        Top,
        Bottom,

        Center
    }

}
