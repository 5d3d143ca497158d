/*
 * Collects, by reflection, the file names held in an entry's marked members, walking into nested
 * entries and lists. For a generic library entry, it also loads and scans the other entry types
 * that its target data names. The field and property lists for each runtime type are built on the
 * first visit and kept in a static dictionary shared by all calls, so later calls skip the member
 * scan. Every level returns its names distinct and sorted by invariant culture.
 */
using DentalConfig.TypeExtensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DentalConfig.GenericLibrary
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ViewerObjectAttribute : Attribute
    {
        protected static ReflectionCache _ReflectionCache = new ReflectionCache();
        /// <summary>
        /// Maps each runtime entry type to the public fields and properties chosen for scanning.
        /// </summary>
        protected static Dictionary<Type, List<MemberInfo>> _MembersCache =
            new Dictionary<Type, List<MemberInfo>>();

        /// <summary>
        /// A non-null name redirects the scan, so the value is read from that sibling member
        /// instead of the marked one.
        /// </summary>
        public ViewerObjectAttribute(string propertyWithFilename = null)
        {
            this.PropertyWithFilename = propertyWithFilename;
        }

        public string PropertyWithFilename { get; private set; }

        /// <summary>
        /// Returns an empty list for a null entry. Nested entries and lists get the caller's flag
        /// unchanged, but entries loaded for other types are scanned with false, so they are not
        /// expanded again.
        /// </summary>
        public static List<string> FilenamesForViewerObjectsRecursive(
            IEvaluateClassMembersByGenericInfoSignature entry,
            bool checkOtherGenericLibraryEntryTypes = true)
        {
            List<string> results = new List<string>();
            if (entry == null)
                return results;

            var entryType = entry.GetType();
            if (!_MembersCache.ContainsKey(entryType))
            {
                var members = new List<MemberInfo>();
                // Members carrying the attribute are chosen, plus TargetDataStructure and _childs
                // on a GenericLibraryEntry<T>, since those hold the nested data to walk.
                members.AddRange(
            _ReflectionCache.GetFields(entryType, BindingFlags.Instance | BindingFlags.Public)
                .Where(f => f.IsDefined(typeof(ViewerObjectAttribute), true) ||
                            (
                            entryType.IsGenericType &&
                            entryType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>) &&
                            (f.Name == "TargetDataStructure" || f.Name == "_childs")) // do not use nameof operator due compatibility problems with .Net 3.5
                            )
                );
                members.AddRange(
            _ReflectionCache.GetProperties(entryType, BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.IsDefined(typeof(ViewerObjectAttribute), true) ||
                            (
                            entryType.IsGenericType &&
                            entryType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>) &&
                            (p.Name == "TargetDataStructure" || p.Name == "_childs")) // do not use nameof operator due compatibility problems with .Net 3.5
                            )
                );
                _MembersCache[entryType] = members;
            }

            foreach (MemberInfo m in _MembersCache[entryType])
            {
                MemberInfo currentMember = m;
                var attrib = currentMember.GetCustomAttribute(typeof(ViewerObjectAttribute), true) as ViewerObjectAttribute;
                // The named member is looked up on the entry type, marked or not; if it does not
                // exist, currentMember becomes null, no value is read and the member adds nothing.
                if (attrib != null &&
                    !string.IsNullOrEmpty(attrib.PropertyWithFilename))
                    currentMember = (MemberInfo)_ReflectionCache.GetProperty(entryType, attrib.PropertyWithFilename, BindingFlags.Public | BindingFlags.Instance)
                        ?? _ReflectionCache.GetFields(entryType, BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(f => f.Name == attrib.PropertyWithFilename);

                object value = null;
                if (currentMember is FieldInfo)
                {
                    var f = currentMember as FieldInfo;
                    if (f != null)
                        value = f.GetValue(entry);
                }
                else if (currentMember is PropertyInfo)
                {
                    var propInfo = currentMember as PropertyInfo;
                    if (propInfo != null)
                        value = propInfo.GetValue(entry);
                }

                // The test is on m, the original member, so a redirect target yields its string
                // even without the attribute, while unmarked members such as TargetDataStructure
                // never add strings.
                if (value is string && m.IsDefined(typeof(ViewerObjectAttribute), true))
                {
                    string text = value as string;
                    if (!String.IsNullOrEmpty(text))
                        results.Add(text);
                }
                else if (value != null && typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(value.GetType()))
                {
                    results.AddRange(FilenamesForViewerObjectsRecursive(value as IEvaluateClassMembersByGenericInfoSignature, checkOtherGenericLibraryEntryTypes));
                }
                else if (value != null && typeof(IList).IsAssignableFrom(value.GetType()))
                {
                    // List items that are not entries become null and add nothing through the
                    // nested call.
                    foreach (var subvalue in value as IList)
                        results.AddRange(FilenamesForViewerObjectsRecursive(subvalue as IEvaluateClassMembersByGenericInfoSignature, checkOtherGenericLibraryEntryTypes));
                }
                else if (value != null)
                {
                    throw new NotSupportedException();
                }
            }

            // Applies only when T implements ILibraryEntryWithSignature: each further entry type
            // it lists, other than T, is loaded from the same file and scanned.
            if (checkOtherGenericLibraryEntryTypes &&
                    entryType.IsGenericType &&
                    entryType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>))
            {
                var firstType = entryType.GetGenericArguments().First();
                if (typeof(ILibraryEntryWithSignature).IsAssignableFrom(firstType))
                {
                    var tempEntryWithSignature =
                        _ReflectionCache.GetProperty(entryType, "TargetDataStructure", BindingFlags.Public | BindingFlags.Instance).GetValue(entry)
                        as ILibraryEntryWithSignature;

                    foreach (var t in tempEntryWithSignature.GenericLibraryEntryTypes.Where(t => t != firstType))
                    {
                        var root = _ReflectionCache.GetProperty(entryType, "Root", BindingFlags.Public | BindingFlags.Instance).GetValue(entry);
                        var newLibraryTypeString = _ReflectionCache.GetProperty(entryType, "LibraryTypeString", BindingFlags.Public | BindingFlags.Instance).GetValue(root) as string;
                        var fileInfo = _ReflectionCache.GetProperty(entryType, "LoadedFromFileInfo", BindingFlags.Public | BindingFlags.Instance).GetValue(entry) as LibraryFileLoadedFromDisk;

                        var newLibEntryType = typeof(GenericLibraryEntry<>).MakeGenericType(new Type[] { t });
                        // The fresh entry is built with the library type string and then filled by
                        // LoadFromMemory from the file info; its names count only if loading
                        // returns true.
                        var weLibEntry = Activator.CreateInstance(newLibEntryType, new object[] { newLibraryTypeString });

                        var success = (bool)_ReflectionCache.GetMethod(newLibEntryType, "LoadFromMemory", BindingFlags.Instance | BindingFlags.Public).Invoke(weLibEntry, new object[] { fileInfo });
                        if (success)
                            results.AddRange(FilenamesForViewerObjectsRecursive(weLibEntry as IEvaluateClassMembersByGenericInfoSignature, false));
                    }
                }
            }

            // Duplicates arriving from nested calls are dropped at every level; for example b.pdf,
            // a.pdf, b.pdf becomes a.pdf, b.pdf.
            return results.Distinct().OrderBy(o => o, StringComparer.InvariantCulture).ToList();
        }
    }
}
