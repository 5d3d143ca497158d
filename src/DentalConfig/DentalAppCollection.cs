/*
 * Holds DentalApps values in the order given, dropping repeats at construction, and offers two
 * predefined app groups. For example, (DB, DB, ChairsideDB) yields DB, ChairsideDB, and a null
 * array yields an empty list. Each static group builds a new list on every access, so changing one
 * list does not affect later reads.
 */
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig
{
    /// <summary>
    /// Sorted collection which stores a specified order of DentalAppTypes
    /// </summary>
    public sealed class DentalAppCollection : List<DentalApps>
    {
        private DentalAppCollection()
        {
        }

        public DentalAppCollection(params DentalApps[] types)
        {
            if (types != null)
                for (int i = 0; i < types.Length; ++i)
                    if (!Contains(types[i]))
                        Add(types[i]);
        }

        /// <summary>
        /// Returns all apps relevant for welnodor Design from server
        /// </summary>
        public static DentalAppCollection DB
        {
            get { return new DentalAppCollection(DentalApps.DB, DentalApps.ChairsideDB, DentalApps.ImplantPlanningDB); }
        }

        /// <summary>
        /// Returns all apps relevant for welnodor Planning from server (and exofactory which needs both planning apps for version checks)
        /// </summary>
        public static DentalAppCollection DBClinician
        {
            get { return new DentalAppCollection(DentalApps.ChairsideDB, DentalApps.ImplantPlanningDB); }
        }

    }

}
