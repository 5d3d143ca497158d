/*
 * Joins int or string lists into one separated string and returns the distinct values of an enum
 * type as a list, a list of value/name pairs or a value-to-name dictionary. Each of the three enum
 * forms is cached per type in its own static dictionary behind its own lock. The dictionary form
 * is built from the pair list, which is built from the value list, so the first call for a type
 * fills all three caches. The locks are always taken in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig
{
    public static class ListUtils
    {

        public static string ListAsString(this IList<int> list, string separator)
        {
            if (list == null || list.Count == 0)
                return "";

            // The separator goes in front of every item and the leading one is cut off afterwards,
            // e.g. [1, 2, 3] with ", " builds ", 1, 2, 3" and returns "1, 2, 3".
            string ret = "";
            foreach (int item in list)
            {
                ret += separator + item;
            }
            return ret.Substring(separator.Length);
        }

        public static string ListAsString(this IList<string> list, string separator)
        {
            if (list == null || list.Count == 0)
                return "";

            // Same prefix-then-trim scheme as the int overload; a null item adds nothing between
            // its separators.
            string ret = "";
            foreach (string item in list)
            {
                ret += separator + item;
            }
            return ret.Substring(separator.Length);
        }

      

        /// <summary>
        /// Keyed by enum type; each value is a List&lt;T&gt; whose element type matches the key, so
        /// the cast on a cache hit gives back the stored list.
        /// </summary>
        static Dictionary<Type, System.Collections.IList> _enumValueCache = new Dictionary<Type, System.Collections.IList>();

        /// <summary>
        /// Return all enum values as a list for enum type T
        /// ex:  List<EnumType> enumVals = GetEnumValues<EnumType>();
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static List<T> GetEnumValues<T>()
        {
            lock (_enumValueCache)
            {
                System.Collections.IList ret;
                Type ety = typeof(T);
                // A hit returns the same list object every time, so changes a caller makes to it
                // are seen by every later caller.
                if (_enumValueCache.TryGetValue(ety, out ret))
                    return ret as List<T>;

                // Throws ArgumentException when T is not an enum type, and nothing is cached in
                // that case.
                Array itemArray = Enum.GetValues(ety);
                var r = new List<T>();
                for (int i = 0; i < itemArray.Length; i++)
                {
                    var v = (T)itemArray.GetValue(i);
                    // Enum.GetValues repeats a value once for each name that shares it, so only
                    // its first occurrence is kept.
                    if (!r.Contains(v))
                        r.Add(v);
                }

                _enumValueCache[ety] = r;
                return r;
            }
        }

        static Dictionary<Type, System.Collections.IList> _enumValueCacheWithNames = new Dictionary<Type, System.Collections.IList>();

        public static List<KeyValuePair<T, string>> GetEnumValuesWithNames<T>()
        {
            lock (_enumValueCacheWithNames)
            {
                System.Collections.IList ret;
                Type ety = typeof(T);
                if (_enumValueCacheWithNames.TryGetValue(ety, out ret))
                    return ret as List<KeyValuePair<T, string>>;
                var r = new List<KeyValuePair<T, string>>();

                foreach (var v in GetEnumValues<T>())
                {
                    // The name comes from the enum's own ToString, so for a value with several
                    // names it is whichever name that call returns.
                    r.Add(new KeyValuePair<T, string>(v, v.ToString()));
                }

                _enumValueCacheWithNames[ety] = r;
                return r;
            }
        }

        static Dictionary<Type, System.Collections.IDictionary> _enumValueCacheWithNamesAsDict = new Dictionary<Type, System.Collections.IDictionary>();

        public static Dictionary<T, string> GetEnumValueNameDictionary<T>()
        {
            lock (_enumValueCacheWithNamesAsDict)
            {
                System.Collections.IDictionary ret;
                Type ety = typeof(T);
                if (_enumValueCacheWithNamesAsDict.TryGetValue(ety, out ret))
                    return ret as Dictionary<T, string>;
                // Keys are unique because the pair list holds distinct values.
                var r = new Dictionary<T, string>();
                foreach (var kvp in GetEnumValuesWithNames<T>())
                {
                    r[kvp.Key] = kvp.Value;
                }
                _enumValueCacheWithNamesAsDict[ety] = r;
                return r;
            }
        }

        public static string EnumToString<T>(T e)
        {
            var nameDict = GetEnumValueNameDictionary<T>();
            // Throws KeyNotFoundException for a value that is not a single defined member, such as
            // an integer cast to T.
            return nameDict[e];
        }

        /// <summary>
        /// Additively put all the enum values for enum type T into the list.
        /// Return the count of values (all of them added).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="outAddToList"></param>
        /// <returns></returns>
        public static int GetEnumValues<T>(IList<T> outAddToList)
        {
            // The list is appended to without being cleared, and the count returned is the number
            // of distinct enum values added.
            var valueList = GetEnumValues<T>();
            foreach (var item in valueList)
            {
                outAddToList.Add(item);
            }
            return valueList.Count;
        }
    }


}
