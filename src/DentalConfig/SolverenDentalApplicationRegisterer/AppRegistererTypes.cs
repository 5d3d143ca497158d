/*
 * Holds the registerer's button identifiers, a click callback and a list of operating-system
 * names.
 */
namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    public enum AppRegistererButtons
    {
        Apply = 0,
        Cancel = 1
    }

    public delegate void ButtonClickedEventHandler(AppRegistererEventArgs e);

    public enum OSNames
    {
        /// <summary>
        /// Unknown is 0 and Undetermined is 18, after every named version.
        /// </summary>
        Unknown = 0,
        Win95 = 1,
        Win98 = 2,
        WinME = 3,
        WinNT40 = 4,
        Win2000 = 5,
        WinXP = 6,
        WinS2003 = 7,
        WinVista = 8,
        Win7 = 9,
        WinS2008 = 10,
        WinS2008R2 = 11,
        Win8 = 12,
        WinS2012 = 13,
        Win81 = 14,
        WinS2012R2 = 15,
        Win10 = 16,
        WinS2016 = 17,
        Undetermined = 18
    }
}
