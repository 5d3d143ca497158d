/*
 * Collects, through reflection, the file names an object refers to, for use in building file
 * signatures. The method finds the public instance fields and properties carrying this attribute,
 * caches that list per runtime type, and reads each value. Non-empty strings become results, while
 * nested signature objects and list elements are walked recursively. For a GenericLibraryEntry<T>
 * it can also load the same source file as each other entry type its target structure lists and
 * add their names. The result is deduplicated and sorted with the invariant culture.
 */
using system = global::System;
using collections = global::System.Collections.Generic;
using io = global::System.IO;
using linq = global::System.Linq;
using reflection = global::System.Reflection;
using text = global::System.Text;

using gencon = global::DentalConfig;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Denotes a field/property of a class. The marked field/property must be of type string and must evaluate to an existing file name that is attached as reference to a class using GenericLibrary:IEvaluateClassMembersByGenericInfoSignature or inherits from the GenericLibrary:IEvaluateClassMembersByGenericInfoSignature class
    /// </summary>
    [system.AttributeUsage(system.AttributeTargets.Field | system.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class IncludeInGenericFileSignaturesAttribute : system.Attribute
    {
        /// <summary>
        /// Shared by all calls for field, property and method lookups.
        /// </summary>
        protected static gencon.TypeExtensions.ReflectionCache _ReflectionCache = new gencon.TypeExtensions.ReflectionCache();

		public IncludeInGenericFileSignaturesAttribute()
        {
            
        }

		/// <summary>
		/// Filled lazily: the first call for a type scans it, and later calls reuse its member
		/// list.
		/// </summary>
		private static System.Collections.Generic.Dictionary<system.Type, collections.List<system.Reflection.MemberInfo>> _MembersCache = new collections.Dictionary<System.Type, collections.List<system.Reflection.MemberInfo>>();

		public static collections.List<string> FilenamesToIncludeInGenericFileSignaturesRecursive(IEvaluateClassMembersByGenericInfoSignature entry, bool checkOtherGenericLibraryEntryTypes = true)
		{
			var result = new collections.List<string>();
			if (entry == null)
			{
				return result;
			}

			var t = entry.GetType();
			if (!_MembersCache.ContainsKey(t))
			{
				var members = new collections.List<reflection.MemberInfo>();
				// Only public instance members are considered, so a marked private field is never
				// read.
				members.AddRange(linq.Enumerable.Where(_ReflectionCache.GetFields(t, reflection.BindingFlags.Instance | reflection.BindingFlags.Public), f => f.IsDefined(typeof(IncludeInGenericFileSignaturesAttribute), true)));
				members.AddRange(linq.Enumerable.Where(_ReflectionCache.GetProperties(t, reflection.BindingFlags.Instance | reflection.BindingFlags.Public), p => p.IsDefined(typeof(IncludeInGenericFileSignaturesAttribute), true)));

                _MembersCache[t] = members;
			}

			foreach (var member in _MembersCache[t])
			{
				object value = null;
				if (member is system.Reflection.FieldInfo)
				{
					var memberField = member as system.Reflection.FieldInfo;
					if (memberField != null)
					{
						value = memberField.GetValue(entry);
					}
				}
                else if(member is system.Reflection.PropertyInfo)
                {
                    var memberField = member as system.Reflection.PropertyInfo;
					if (memberField != null)
					{
						value = memberField.GetValue(entry, null);
					}
                }

                // A string counts only if the member also carries
                // IncludeInGenericSignatureAttribute and is non-empty. A string without it is
                // neither a signature object nor an IList, so it reaches the
                // NotImplementedException below, as does any other non-null value of an unhandled
                // type; null values are skipped.
                if (value is string && member.IsDefined(typeof(IncludeInGenericSignatureAttribute), true))
				{
					var v = value as string;
					if (!string.IsNullOrEmpty(v))
					{
						result.Add(v);
					}
				}
				else if(value != null && typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(value.GetType()))
				{
					// Nested results arrive already deduplicated and sorted; they are merged and
					// sorted again at the end.
					result.AddRange(FilenamesToIncludeInGenericFileSignaturesRecursive(value as IEvaluateClassMembersByGenericInfoSignature, checkOtherGenericLibraryEntryTypes));
				}
                else if (value != null && typeof(System.Collections.IList).IsAssignableFrom(value.GetType()))
                {
                    foreach (var obj in value as System.Collections.IList)
                    {
                        // Elements that do not implement the interface become null and add
                        // nothing, because a null entry returns an empty list.
                        result.AddRange(FilenamesToIncludeInGenericFileSignaturesRecursive(obj as IEvaluateClassMembersByGenericInfoSignature, checkOtherGenericLibraryEntryTypes));
                    }
                }
                else if (value != null)
                {
                    throw new system.NotImplementedException();
                }
			}

			// The runtime type must itself be GenericLibraryEntry<T>. The nested calls below pass
			// false, so sibling entries do not repeat this step.
			if (checkOtherGenericLibraryEntryTypes && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>))
			{
				var targetType = linq.Enumerable.First(t.GetGenericArguments());
				if (typeof(ILibraryEntryWithSignature).IsAssignableFrom(targetType))
				{
					// Because T implements ILibraryEntryWithSignature, the target structure is
					// read through that interface. Its GenericLibraryEntryTypes lists the entry
					// types to try, and the current T is skipped.
					var targetDataStructure = _ReflectionCache.GetProperty(t, "TargetDataStructure", reflection.BindingFlags.Instance | reflection.BindingFlags.Public).GetValue(entry);
					var tds = targetDataStructure as ILibraryEntryWithSignature;

					var types = tds.GenericLibraryEntryTypes;
					foreach (var tT in linq.Enumerable.Where(types, tt => tt != targetType))
					{
						var root = _ReflectionCache.GetProperty(t, "Root", reflection.BindingFlags.Instance | reflection.BindingFlags.Public).GetValue(entry);
						var type = _ReflectionCache.GetProperty(t, "LibraryTypeString", reflection.BindingFlags.Instance | reflection.BindingFlags.Public).GetValue(root) as string;

						var fileInfo = _ReflectionCache.GetProperty(t, "LoadedFromFileInfo", reflection.BindingFlags.Instance | reflection.BindingFlags.Public).GetValue(entry) as LibraryFileLoadedFromDisk;

						var mGenTypeEntry = typeof(GenericLibraryEntry<>).MakeGenericType(tT);
						// Each sibling entry is constructed with the library type string read
						// through Root. LoadFromMemory then fills it from the same
						// LoadedFromFileInfo, so it reflects the file the current entry came from;
						// entries that fail to load add nothing.
						var instanceOfGenTypeEntry = system.Activator.CreateInstance(mGenTypeEntry, type);
						bool loadedOk = (bool)_ReflectionCache.GetMethod(mGenTypeEntry, "LoadFromMemory", reflection.BindingFlags.Instance | reflection.BindingFlags.Public).Invoke(instanceOfGenTypeEntry, new object[] { fileInfo });

						if (loadedOk)
						{
							result.AddRange(FilenamesToIncludeInGenericFileSignaturesRecursive(instanceOfGenTypeEntry as IEvaluateClassMembersByGenericInfoSignature, checkOtherGenericLibraryEntryTypes: false));
						}
					}
				}
			}

			// Example: ["b.stl", "a.stl", "b.stl"] becomes ["a.stl", "b.stl"].
			return linq.Enumerable.ToList(linq.Enumerable.OrderBy(linq.Enumerable.Distinct(result), o => o, system.StringComparer.InvariantCulture));
		}

    }
}
