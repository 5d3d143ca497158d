/*
 * Loads an assembly by name or path and scans its public, non-abstract classes for one whose
 * implemented interfaces include T, matched by full type name. One method creates an instance of
 * the first such class, and can also accept a subclass of T. The other only reports whether a
 * class that is not excluded implements T. Load or type-scan failures are wrapped in
 * PluginCompatibilityException and either passed to ErrorReporting.HandleException or thrown,
 * depending on the method and its flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DentalConfig.Utils
{
    /// <summary>
    /// Each constructor builds its message from the plugin name plus the type, assembly or inner
    /// exception message it is given.
    /// </summary>
    public class PluginCompatibilityException : Exception
    {
        public PluginCompatibilityException(string name, Type type)
            : base("PluginCompatibilityException for " + name + " type=" + type)
        {
        }
        public PluginCompatibilityException(string name, Type type, Exception exc)
            : base("PluginCompatibilityException for " + name + " type=" + type + " " + exc.Message, exc)
        {
        }
        public PluginCompatibilityException(string name, Assembly type)
            : base("PluginCompatibilityException for " + name + " Assembly=" + type)
        {
        }
        public PluginCompatibilityException(string name, Assembly type, Exception exc)
            : base("PluginCompatibilityException for " + name + " Assembly=" + type + " " + exc.Message, exc)
        {
        }
        public PluginCompatibilityException(string name)
            : base("PluginCompatibilityException for " + name)
        {
        }
        public PluginCompatibilityException(string name, Exception exc)
            : base("PluginCompatibilityException for " + name + " " + exc.Message, exc)
        {
        }
    }




    public class PluginServices
    {
        /// <summary>
        /// Return instance of object of Type T.
        /// Only return first assembly found or null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assemblyNameOrFullPath"></param>
        /// <returns></returns>
        public static T GetInstanceFromAssembly<T>(string assemblyNameOrFullPath)
        {
            return GetInstanceFromAssembly<T>(assemblyNameOrFullPath, false);
        }

        /// <summary>
        /// Return instance of object of Type T, or derived type named inside if constraint specified
        /// Only return first assembly found or null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assemblyNameOrFullPath"></param>
        /// <returns></returns>
        public static T GetInstanceFromAssembly<T>(string assemblyNameOrFullPath, bool checkForSubclasses)
        {
            // Every failure path returns this default, which is null for reference types.
            T result = default(T);
            Assembly assemblyInst = null;
            try
            {
                // A relative name with no extension, such as "Foo", is loaded as an assembly name.
                // Anything else is a file path, and a relative path such as "plugins\Foo.dll" is
                // placed under the entry assembly's directory.
                if (!Path.IsPathRooted(assemblyNameOrFullPath) && Path.GetExtension(assemblyNameOrFullPath) == "")
                {
                    assemblyInst = Assembly.Load(assemblyNameOrFullPath);
                }
                else
                {
                    if (!Path.IsPathRooted(assemblyNameOrFullPath))
                    {
                        assemblyNameOrFullPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\" + assemblyNameOrFullPath;
                    }

                    assemblyInst = Assembly.LoadFrom(assemblyNameOrFullPath);
                }
            }
            catch (Exception loadExc)
            {
                ErrorReporting.HandleException(new PluginCompatibilityException(assemblyNameOrFullPath, loadExc), true);
                return result;

            }

            Type[] pluginTypes = new Type[0];
            try
            {
                // GetTypes throws when any type in the assembly cannot be loaded, and then no type
                // is searched.
                pluginTypes = assemblyInst.GetTypes();
            }
            catch (Exception assmExcept)
            {
                ErrorReporting.HandleException(new PluginCompatibilityException(assemblyNameOrFullPath, assmExcept), true);
                return result;
            }

            foreach (Type pluginType in pluginTypes)
            {
                if (pluginType.IsPublic)
                {
                    if (!pluginType.IsAbstract)
                    {
                        if (pluginType.IsClass)
                        {
                            Type requestType = typeof (T);
                            // The interface is looked up by T's full name, ignoring case, so a T
                            // that is a class never matches here and is found only through the
                            // subclass test below.
                            Type ItfType = pluginType.GetInterface(requestType.ToString(), true);
                            if (ItfType != null)
                            {
                                // The type is resolved again by name and created through its
                                // public parameterless constructor; the first matching type in
                                // GetTypes order wins.
                                result = (T) Activator.CreateInstance(assemblyInst.GetType(pluginType.ToString()));
                                ItfType = null;
                                break;
                            }

                            // A subclass is accepted only when the caller asks for it and the
                            // interface test above has failed.
                            if (checkForSubclasses && pluginType.IsSubclassOf(requestType))
                            {
                                result = (T)Activator.CreateInstance(assemblyInst.GetType(pluginType.ToString()));
                                break;
                            }
                            ItfType = null;
                        }
                    }
                }
            }
            assemblyInst = null;
            return result;
        }

        public static bool HasAssemblyClassImplementingOrExtending<T>(string assemblyPath, List<Type> excludes, bool allowThrowError = false)
        {
            // Anything that is not a ".dll" path, in any letter case, returns false without being
            // loaded or reported.
            if (assemblyPath == null || Path.GetExtension(assemblyPath).ToLowerInvariant() != ".dll")
                return false;
        
            Assembly assemblyInst = null;
            try
            {
                assemblyInst = Assembly.LoadFrom(assemblyPath);
                
            }
            catch (Exception loadExc)
            {
                // The flag decides between reporting the failure and returning false, or throwing
                // the wrapped exception to the caller.
                if (!allowThrowError)
                    ErrorReporting.HandleException(new PluginCompatibilityException(assemblyPath, loadExc), true);
                else
                    throw new PluginCompatibilityException(assemblyPath, loadExc);
                return false;
            }

            Type[] pluginTypes = new Type[0];
            try
            {
                pluginTypes = assemblyInst.GetTypes();
            }
            catch (Exception assmExcept)
            {
                if (!allowThrowError)
                    ErrorReporting.HandleException(new PluginCompatibilityException(assemblyPath, assemblyInst, assmExcept), true);
                else
                    throw new PluginCompatibilityException(assemblyPath, assemblyInst, assmExcept);
                return false;
            }

            // Set for any implementer, excluded or not, so the report below is skipped when every
            // implementer is excluded; in that case the method still returns false.
            bool implementingClassFound = false;
            foreach (Type pluginType in pluginTypes)
            {
                if (pluginType.IsPublic)
                {
                    if (!pluginType.IsAbstract)
                    {
                        if (pluginType.IsClass)
                        {
                            Type requestType = typeof(T);
                            // Only interface implementation is checked here, matched by T's full
                            // name with case ignored; subclasses of T are not considered.
                            Type ItfType = pluginType.GetInterface(requestType.ToString(), true);
                            if (ItfType != null)
                            {
                                implementingClassFound = true;
                                // Excluded types are compared by full name, so a type counts as
                                // excluded even when it is a different Type object of the same
                                // name.
                                Type dup = excludes.FirstOrDefault(currType => currType.ToString() == pluginType.ToString());
                                if (dup != null)
                                    continue;

                                return true;
                            }
                        }
                    }
                }
            }
            // reported only when no public class of the assembly implements the interface
            if (!implementingClassFound)
            {
                if (!allowThrowError)
                    ErrorReporting.HandleException(new PluginCompatibilityException(assemblyPath, typeof(T)), true);
                else
                    throw new PluginCompatibilityException(assemblyPath, typeof(T));
            }
            assemblyInst = null;
            return false;
        }
    }




}
