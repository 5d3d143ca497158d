/*
 * Derives a scan's Origin from its ExtendedScanDefinition.
 */
namespace dorlaNia.Model
{
    public static class OriginMethods
    {
        /// <summary>
        /// A null definition gives Unknown. A forced origin other than Unknown is returned as is.
        /// Otherwise an empty output filename keeps Unknown. A non-empty one gives Unregistered,
        /// then Preregistered, then Registered, in that order of checks, where each flag must be
        /// exactly true.
        /// </summary>
        public static Origin FromFilename(ExtendedScanDefinition esd)
        {
            var result = Origin.Unknown;
            if (esd != null)
            {
                result = esd.ForcedOrigin;
                if (result == Origin.Unknown && !string.IsNullOrEmpty(esd.OutputFilename))
                {
                    if (esd.OutputFilenameIsUnregistered == true)
                    {
                        result = Origin.Unregistered;
                    }
                    else if (esd.OutputFilenameIsPreregistered == true)
                    {
                        result = Origin.Preregistered;
                    }
                    else
                    {
                        result = Origin.Registered;
                    }
                }
            }
            return result;
        }
    }
}
