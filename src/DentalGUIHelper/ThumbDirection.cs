/*
 * Two explicit values: Forward is zero and therefore the default, and Backward is one.
 */
namespace DentalGUIHelper
{
    public enum ThumbDirection
    {
        Forward = 0,
        Backward = 1
    }
}
