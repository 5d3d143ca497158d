namespace DentalConfig.BuildInfoManual
{
    /// <summary>
    /// Product-name statics; AppHelper copies an OEM add-on's same-named statics onto them by reflection.
    /// </summary>
    public static class ProductNameRestrictions
    {
        /// <summary>
        /// Branding of this build, null when the build carries none.
        /// </summary>
        public static string CustomerBrandingName = null;
    }
}
