/*
 * Builds, once per T, tables that map a level number to the properties of T marked with
 * DisplayInformationAttribute or KeywordAttribute, and uses them to turn an item into a keyword
 * and display text at a given level. The static constructor fills both tables and records the
 * highest level it finds, which the instance constructor passes to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Linq;

namespace DentalConfig.GenericLibrary
{
    public class FilteredLibrary<T> : FilteredLibraryBase<T>, INotifyPropertyChanged
    where T : class
    {
        /// <summary>
        /// Highest Level across both attribute kinds; stays 0 when T has no marked properties.
        /// </summary>
        private static int _MaxLevel = 0;
        private static Dictionary<int, PropertyInfo> _DisplayInformationOfLevel = new Dictionary<int, PropertyInfo>();
        private static Dictionary<int, PropertyInfo> _KeywordOfLevel = new Dictionary<int, PropertyInfo>();
        static FilteredLibrary()
        {
            var properties =
                from p in typeof(T).GetProperties()
                where Attribute.IsDefined(p, typeof(DisplayInformationAttribute))
                    select p;
            foreach (var p in properties)
            {
                DisplayInformationAttribute att = p.GetCustomAttribute(typeof(DisplayInformationAttribute), false)
                    as DisplayInformationAttribute;
                // If two properties share a Level, the one enumerated later replaces the earlier
                // one.
                _DisplayInformationOfLevel[att.Level] = p;
                if(att.Level > _MaxLevel)
                {
                    _MaxLevel = att.Level;
                }
            }

            {
                var keywords =
                    from p in typeof(T).GetProperties()
                    where Attribute.IsDefined(p, typeof(KeywordAttribute))
                        select p;
                foreach (var p in keywords)
                {
                    KeywordAttribute att = p.GetCustomAttribute(typeof(KeywordAttribute), false)
                        as KeywordAttribute;
                    _KeywordOfLevel[att.Level] = p;
                    // Keyword levels can also raise the maximum, so a level may have a keyword
                    // property but no display property.
                    if (att.Level > _MaxLevel)
                    {
                        _MaxLevel = att.Level;
                    }
                }
            }
        }


        public FilteredLibrary(IGenericLibrary<T> libraryToFilter) :
            base(libraryToFilter, _MaxLevel)
        {
        }
        protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(T s, int level)
        {
            // Levels above MaxLevel return null without touching reflection.
            if (level > MaxLevel)
            {
                return null;
            }
            return DisplayInformationOfLevelStatic(s, level);
        }

        protected static KeywordAndDisplayInformation? DisplayInformationOfLevelStatic(T s, int level)
        {
            string keyword = null;
            PropertyInfo pi;
            if(_KeywordOfLevel.TryGetValue(level, out pi))
            {
                // The cast assumes the keyword property is a string.
                keyword = (string)pi.GetValue(s);

            }
            // Without a display property at this level the result is null, even when a keyword was
            // read.
            if (!_DisplayInformationOfLevel.TryGetValue(level, out pi))
            {
                return null;
            }
            KeywordAndDisplayInformation kadi = new KeywordAndDisplayInformation(
                keyword,
                (string)pi.GetValue(s));
            // A null keyword also gives null. For example, a level with only a display property,
            // or one whose keyword property holds null, yields no entry.
            if(kadi.Keyword == null)
            {
                return null;
            }
            return kadi;
        }
    }
}
