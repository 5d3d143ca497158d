/*
 * Builds deep copies of object graphs by reflection. CloneDeepByReflection dispatches on the
 * object: strings and value types come back as they are, ICloneableDeep objects clone themselves,
 * lists go through CloneListDeepByReflection, and any other object gets a new instance whose
 * instance fields, across its base-type chain, are filled with recursive clones. A map keyed by
 * reference identity links each original to its copy. Because the map is filled before recursing,
 * shared objects are copied once and cycles end at the copy still under construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace DentalConfig.TypeExtensions
{
    /// <summary>
    /// Deep copies by reflection, for values that do not implement ICloneableDeep.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Compares by identity and uses the identity hash, so objects whose Equals calls them
        /// equal are still cloned separately.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        /// <summary>
        /// A new list (or array) of the same runtime type holding deep copies of the elements.
        /// </summary>
        public static object CloneListDeepByReflection(IList list, ReflectionCache rcache)
        {
            return CloneListDeepByReflection(list, rcache, new Dictionary<object, object>(new ReferenceComparer()));
        }

        private static object CloneListDeepByReflection(IList list, ReflectionCache rcache, IDictionary<object, object> alreadyCloned)
        {
            if (list == null)
            {
                return null;
            }
            IList copy;
            if (list is Array)
            {
                copy = Array.CreateInstance(list.GetType().GetElementType(), list.Count);
                // The copy is registered before the elements are cloned, so an element that refers
                // back to this list gets the copy.
                alreadyCloned[list] = copy;
                for (int i = 0; i < list.Count; i++)
                {
                    copy[i] = CloneDeepByReflection(list[i], rcache, alreadyCloned);
                }
            }
            else
            {
                // This needs a public parameterless constructor on the list's runtime type.
                copy = (IList)Activator.CreateInstance(list.GetType());
                alreadyCloned[list] = copy;
                foreach (object item in list)
                {
                    copy.Add(CloneDeepByReflection(item, rcache, alreadyCloned));
                }
            }
            return copy;
        }

        /// <summary>
        /// A deep copy of obj: strings and value types as they are, ICloneableDeep through CloneDeep, lists element by element,
        /// anything else as a new instance whose fields are copied and cloned; shared and cyclic references stay shared.
        /// </summary>
        public static object CloneDeepByReflection(object obj, ReflectionCache rcache, IDictionary<object, object> alreadyCloned)
        {
            // Value types are returned as they are, so reference fields inside a struct stay
            // shared with the original.
            if (obj == null || obj is string || obj.GetType().IsValueType)
            {
                return obj;
            }
            if (alreadyCloned == null)
            {
                alreadyCloned = new Dictionary<object, object>(new ReferenceComparer());
            }
            object done;
            if (alreadyCloned.TryGetValue(obj, out done))
            {
                return done;
            }
            ICloneableDeep cloneable = obj as ICloneableDeep;
            if (cloneable != null)
            {
                // CloneDeep receives only the cache, which may be null, and not the identity map,
                // so references inside that object are not matched against the rest of the graph
                // here.
                return alreadyCloned[obj] = cloneable.CloneDeep(rcache);
            }
            IList list = obj as IList;
            if (list != null)
            {
                return CloneListDeepByReflection(list, rcache, alreadyCloned);
            }
            if (rcache == null)
            {
                rcache = new ReflectionCache();
            }
            Type type = obj.GetType();
            // A parameterless constructor, public or not, is run if one exists; otherwise the
            // object is created without running any constructor. The fields it sets are
            // overwritten below either way.
            object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : FormatterServices.GetUninitializedObject(type);
            alreadyCloned[obj] = copy;
            // DeclaredOnly is used at each level because the derived type does not return the
            // private fields of its base classes; walking BaseType up to object collects each
            // field once.
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in rcache.GetFields(t, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(copy, CloneDeepByReflection(f.GetValue(obj), rcache, alreadyCloned));
                }
            }
            return copy;
        }
    }
}
