namespace DentalConfig.Utils
{
    public static class ColorUtil
    {
        /// <summary>
        /// True for a light colour (perceived brightness of at least 128 of 255); alpha is ignored.
        /// </summary>
        public static bool IsHighLuminanceColor(System.Windows.Media.Color c)
        {
            return (299 * c.R + 587 * c.G + 114 * c.B) / 1000 >= 128;
        }

        public static System.Windows.Media.Color ToWPFColor(this System.Drawing.Color c)
        {
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}
