using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Management;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Threading;
using System.Reflection;

namespace DentalConfig.CAM
{
    public class CAMMachinePluginServices
    {
        /// <summary>
        /// get instance of CAMMachine from dll according to given shortname
        /// example: GetCAMMachinePlugin("Mill") will search a .dll file with CAMMachineMill in the configured plugin path and its subdirectories
        /// </summary>
        /// <param name="shortname"></param>
        /// <returns></returns>
        public static CAMMachineInterface GetCAMMachinePlugin(string shortname)
        {
            return GetCAMMachinePlugin(null, shortname, true);
        }

        /// <summary>
        /// get instance of CAMMachine from dll file in directory baseDirOrNullForDefault, according to given shortname
        /// example: GetCAMMachinePlugin(null, "Mill", true) will search a .dll file with CAMMachineMill in the configured plugin path
        /// </summary>
        /// <param name="baseDirOrNullForDefault"></param>
        /// <param name="shortname"></param>
        /// <param name="includeSubdirs"></param>
        /// <returns></returns>
        public static CAMMachineInterface GetCAMMachinePlugin(string baseDirOrNullForDefault, string shortname, bool includeSubdirs)
        {
            if (shortname == null) shortname = "";

            //get a file name according to naming conventions and check if exists
            //CAMMachineMill should be named 'CAMMachineMill.dll'
            IList<CAMPluginInfo> plugins = GetAvailableCAMMachinePlugins(baseDirOrNullForDefault, "CAMMachine" + shortname + "*.dll", includeSubdirs);
            if (plugins == null || plugins.Count == 0)
            {
                return null;
            }

            string fileName = plugins[0].FileName;
            try
            {
                return GetCAMMachinePluginByAssemblyPath(fileName);
            }
            catch (Exception e)
            {
                throw new Exception("Error loading CAMMachineConnector " + fileName + Environment.NewLine + e.Message);
            }
        }

        public static IList<CAMPluginInfo> GetAvailableCAMMachinePlugins(string baseDirOrNullForDefault, bool includeSubdirs)
        {
            return GetAvailableCAMMachinePlugins(baseDirOrNullForDefault, "CAMMachine*.dll", includeSubdirs);
        }

        /// <summary>
        /// Searches the given directory (or the configured plugin path) for .dll files that implement the CAMMachineInterface
        /// </summary>
        /// <param name="baseDirOrNullForDefault"></param>
        /// <returns></returns>
        public static IList<CAMPluginInfo> GetAvailableCAMMachinePlugins(string baseDirOrNullForDefault, string searchPatternAsWildcard, bool includeSubdirs, bool allowThrowError = false)
        {
            string dir = baseDirOrNullForDefault == null ? ConfigBase.ApplicationSettings.CAMMachineInterfacePluginPath : baseDirOrNullForDefault;
            if (!String.IsNullOrEmpty(ConfigBase.ApplicationSettings.CAMMachineInterfaceDebugSimulation))//return fake cammachine
            {
                return new List<CAMPluginInfo>() { new CAMPluginInfo() { Name = "DebugSimulation", FileName = "DebugSimulation" } };
            }
            if (!Directory.Exists(dir)) return new List<CAMPluginInfo>();
            List<CAMPluginInfo> result = new List<CAMPluginInfo>();
            List<string> files = new List<string>();
            try
            {
                files = Directory.GetFiles(dir, searchPatternAsWildcard, includeSubdirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
            }
            catch (Exception)
            {
                throw;
            }

            List<Type> cachedTypes = new List<Type>();
            foreach (string file in files)
            {
                if (file == null) continue;
                if (Path.GetExtension(file).ToLowerInvariant() != ".dll") continue;
                Assembly assembly = null;
                if (PluginServices.HasAssemblyClassImplementingOrExtending<CAMMachineInterface>(file, cachedTypes, allowThrowError))
                {
                    try { assembly = Assembly.LoadFrom(file); } catch { continue; }

                    object[] additionalInfo = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    StringBuilder sb = new StringBuilder();
                    if (additionalInfo.Length == 1)
                    {
                        AssemblyTitleAttribute titleAtt = (AssemblyTitleAttribute)additionalInfo[0];
                        sb.Append(titleAtt.Title);
                    }
                    else if (additionalInfo.Length > 1)
                    {
                        foreach (var item in additionalInfo)
                        {
                            AssemblyTitleAttribute titleAtt = (AssemblyTitleAttribute)item;
                            sb.AppendLine(titleAtt.Title);
                        }
                    }
                    else
                    {
                        sb.Append("NoAdditionalInfoAvailable");
                    }
                    result.Add(new CAMPluginInfo() { FileName = file, Name = ConfigBase.Translation[sb.ToString()] });
                }
            }
            return result;
        }

        private static Dictionary<string, CAMMachineInterface> _CAMMachineInterfaces = new Dictionary<string, CAMMachineInterface>();

        /// <summary>
        /// Read Class from the given assembly. Assume that it implements CAMMachineInterface!
        /// </summary>
        /// <param name="assemblyPath"></param>
        /// <returns></returns>
        public static CAMMachineInterface GetCAMMachinePluginByAssemblyPath(string assemblyPath)
        {
            if (!String.IsNullOrEmpty(ConfigBase.ApplicationSettings.CAMMachineInterfaceDebugSimulation))
            {
                return new CAMMachineInterfaceDebugSimulation();
            }
            if (assemblyPath == null || !File.Exists(assemblyPath))
            {
                throw new FileNotFoundException(assemblyPath);
            }

            lock (_CAMMachineInterfaces) //Lock the cache so no other thread loads the plugin at the same time
            {
                if (_CAMMachineInterfaces.ContainsKey(assemblyPath))
                {
                    return _CAMMachineInterfaces[assemblyPath];
                }

                try
                {
                    CAMMachineInterface result = PluginServices.GetInstanceFromAssembly<CAMMachineInterface>(assemblyPath);
                    _CAMMachineInterfaces[assemblyPath] = result;
                    return result;
                }
                catch (Exception)
                {
                    _CAMMachineInterfaces.Remove(assemblyPath);
                    throw;
                }
            }
        }
    }

}
