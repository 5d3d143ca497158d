using System.Collections.Generic;

namespace dorlaNia.Model
{
    /// <summary>
    /// Generic class for scan type collections.
    /// </summary>
    public class ScanTypeCollection : List<ScanType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScanTypeCollection"/> class.
        /// </summary>
        /// <param name="types">The types.</param>
        public ScanTypeCollection(IEnumerable<ScanType> types)
        {
            if(types == null)
                return;
            AddRange(types);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanTypeCollection"/> class.
        /// </summary>
        /// <param name="type1">The type1.</param>
        public ScanTypeCollection(ScanType type1)
        {
            Add(type1);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanTypeCollection"/> class.
        /// </summary>
        /// <param name="types">The types.</param>
        public ScanTypeCollection(params ScanType[] types)
        {
            if (types != null)
            {
                for (int i = 0; i < types.Length; i++)
                {
                    if (!Contains(types[i]))
                        Add(types[i]);
                }
            }
        }

        /// <summary>
        /// Gets the registration scan types.
        /// </summary>
        /// <value>The registration scan types.</value>
        public static ScanTypeCollection Registration
        {
            get { return new ScanTypeCollection(ScanType.VestibularRegistrationScan, ScanType.ArticulatorPlate, ScanType.ExtraBiteRegistrationScan, ScanType.DesktopDigitalImpressionBiteRegistrationScan); }
        }
    }
}
