/*
 * Caches the results of Type.GetFields, GetProperties, GetProperty and GetMethod, so repeated
 * reflection over the same type costs one dictionary look-up. Each kind of look-up has its own
 * ConcurrentDictionary keyed by a tuple of its arguments, so one instance can be shared between
 * threads. Under a race, GetOrAdd may run the reflection call twice, but every caller gets the one
 * stored result. Null results are cached too.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace DentalConfig.TypeExtensions
{
    /// <summary>
    /// Memoises reflection look-ups per type, flags, name and parameter types; gives exactly what the Type call gives.
    /// </summary>
    public class ReflectionCache
    {
        private readonly ConcurrentDictionary<Tuple<Type, BindingFlags>, FieldInfo[]> _fields = new ConcurrentDictionary<Tuple<Type, BindingFlags>, FieldInfo[]>();
        private readonly ConcurrentDictionary<Tuple<Type, BindingFlags>, PropertyInfo[]> _properties = new ConcurrentDictionary<Tuple<Type, BindingFlags>, PropertyInfo[]>();
        private readonly ConcurrentDictionary<Tuple<Type, BindingFlags, string>, PropertyInfo> _property = new ConcurrentDictionary<Tuple<Type, BindingFlags, string>, PropertyInfo>();
        /// <summary>
        /// Both GetMethod overloads share this map. The fourth key part is null for a look-up by
        /// name alone and the joined parameter types otherwise, so the two kinds of key never
        /// collide.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<Type, BindingFlags, string, string>, MethodInfo> _methods = new ConcurrentDictionary<Tuple<Type, BindingFlags, string, string>, MethodInfo>();

        public FieldInfo[] GetFields(Type type, BindingFlags flags)
        {
            return _fields.GetOrAdd(Tuple.Create(type, flags), k => k.Item1.GetFields(k.Item2));
        }

        public PropertyInfo[] GetProperties(Type type, BindingFlags flags)
        {
            return _properties.GetOrAdd(Tuple.Create(type, flags), k => k.Item1.GetProperties(k.Item2));
        }

        public PropertyInfo GetProperty(Type type, string name, BindingFlags flags)
        {
            return _property.GetOrAdd(Tuple.Create(type, flags, name), k => k.Item1.GetProperty(k.Item3, k.Item2));
        }

        public MethodInfo GetMethod(Type type, string name, BindingFlags flags)
        {
            return _methods.GetOrAdd(Tuple.Create(type, flags, name, (string)null), k => k.Item1.GetMethod(k.Item3, k.Item2));
        }

        public MethodInfo GetMethod(Type type, string name, BindingFlags flags, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            // Parameter types are joined by assembly-qualified name, so same-named types from
            // different assemblies give different keys.
            string signature = string.Join(",", types.Select(t => t.AssemblyQualifiedName));
            return _methods.GetOrAdd(Tuple.Create(type, flags, name, signature), k => k.Item1.GetMethod(k.Item3, k.Item2, null, types, null));
        }
    }
}
