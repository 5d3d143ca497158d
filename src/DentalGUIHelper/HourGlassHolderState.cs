/*
 * Three explicit values, with None as zero, say whether a full or a background hourglass is shown.
 */
namespace DentalGUIHelper
{
    public enum HourGlassHolderState
    {
        None = 0,
        FullHourGlassIsShown = 1,
        BackgroundHourGlassIsShown = 2
    }
}
