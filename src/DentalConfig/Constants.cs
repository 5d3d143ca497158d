/*
 * Holds one shared string constant used as a background-image keyword.
 */
namespace DentalConfig
{
    public class Constants
    {
        public const string ScanMagerBackgroundImageKeyword = "BackgroundImageScanner";
    }
}
