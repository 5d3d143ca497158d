/*
 * Links file extensions to an executable for the current Windows user by writing registry keys.
 * Register first writes a program group whose open command points at the executable. Only then
 * does it point each extension's Explorer FileExts entry at that group and record the extension in
 * a mapping value. The mapping is one semicolon-separated lowercase list per group under
 * Software\<APPLICATION_INTERNAL_RK>\App2ExtMapping. ContainsProgram2FileExtMapping reads it,
 * together with the group's current executable, to tell whether an extension is already linked.
 * UnregisterSingle reverses one extension and its mapping entry. Registry failures are passed to
 * ErrorReporting.HandleException and turned into false or empty results rather than thrown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    public class AppRegisterer
    {
        private const string BACKUP_KEY = "welnodor_backup";
        private const string EXTENSION_DEFAULT_VALUE = "CreatedByWelnodor";

        private const string APPLICATION_INTERNAL_RK = "SolverenDentalApplicationRegisterer";
        private const string APP_INTERNAL_APPS_2_EXT_MAPPING = "App2ExtMapping";

        /// <summary>
        /// Every key in this class hangs off HKEY_CURRENT_USER, so every change applies only to the
        /// user running the tool.
        /// </summary>
        private static RegistryKey REGISTRY_ROOT_KEY = Registry.CurrentUser;


        /// <summary>
        /// Check if you have the privilege to write Registries
        /// </summary>
        public static bool HasRegistryAccess
        {
            get
            {
                // try to create a registry-key
                try
                {
                    // Probes write access by creating, or opening if present, a ".txt" key
                    // directly under the root. Any exception, not only an access error, is
                    // reported and read as no access.
                    RegistryKey registry = REGISTRY_ROOT_KEY;
                    registry.CreateSubKey(".txt").Close();
                    return true;
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(new Exception("AppRegister.RunAsAdministratorRequiredToAccessRegistry", ex), false);
                    return false;
                }
            }
        }



        /// <summary>
        /// Register the application
        /// </summary>
        public static bool Register(List<string> extensions, string executablePath, string programGroupName)
        {
            bool success = CreateProgramGroup(programGroupName, executablePath);


            if (!success)
            {
                // we failed to create the group.. so try it again next time
                // by _not_ adding extensions towards it
                return false;
            }

            string mime = "";
            bool registrationSucc = true;
            foreach (string ext in extensions)
            {
                //set the file extension so that the program can be invoked by double-clicking files of an extension
                bool tmpSucc = RegisterSingle(ext, programGroupName, executablePath);
                // Once any extension fails, the result stays false, but the loop still tries the
                // rest. For [".stl", ".ply"] with .ply failing, .stl is registered and mapped, and
                // the method returns false.
                registrationSucc = registrationSucc ? tmpSucc : false;
                if (tmpSucc && mime == "")
                    mime = ext;

                // Only extensions registered in this call are added to the mapping, so a failed
                // FileExts write is never recorded as linked here.
                if (tmpSucc)
                    AddProgram2FileExtMapping(ext, programGroupName);
            }

            return registrationSucc;
        }

        /// <summary>
        /// Create a new ProgramGroup for the given exePath
        /// </summary>
        /// <param name="programGroupName"></param>
        /// <param name="executablePath"></param>
        private static bool CreateProgramGroup(string programGroupName, string executablePath)
        {
            bool success = false;
            try
            {
                // set the command entry to its default value
                // Software\Classes\<programGroupName>\shell\open\command
                using (RegistryKey classes = REGISTRY_ROOT_KEY.CreateSubKey(@"Software\Classes"))
                using (RegistryKey programGroupRegisty = classes.CreateSubKey(programGroupName))
                {
                    // CreateSubKey opens existing keys, so registering again overwrites the command's
                    // default value with the new path. The stored value is the bare executable path
                    // with no argument placeholder.
                    using (RegistryKey command = programGroupRegisty.CreateSubKey(@"shell\open\command"))
                        command.SetValue("", executablePath);
                }

                success = true;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("AppRegister.ProgramGroupCreationFailed", ex), false);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Get the executable path registered for the given ProgramGroup
        /// </summary>
        /// <param name="programGroupName"></param>
        private static string ProgramGroupNameExePath(string programGroupName)
        {
            string programGroupExePath = null;

            try
            {
                // Existence is checked by listing the Classes subkeys case-insensitively first.
                // The CreateSubKey chain below would otherwise create an empty group key as a side
                // effect of reading. Software and Classes themselves are still created if missing.
                bool progroupExist = REGISTRY_ROOT_KEY.CreateSubKey("Software").
                                        CreateSubKey("Classes").
                                        GetSubKeyNames().Select(key => key.ToLowerInvariant()).
                                        Contains(programGroupName.ToLowerInvariant());

                // Returns null when the group is missing, its command has no default value, or any
                // registry call throws.
                if (progroupExist)
                    programGroupExePath = (string)REGISTRY_ROOT_KEY.CreateSubKey("Software").
                                                                    CreateSubKey("Classes").
                                                                    CreateSubKey(programGroupName).
                                                                    CreateSubKey("shell").
                                                                    CreateSubKey("open").
                                                                    CreateSubKey("command").
                                                                    GetValue("", null); ;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("AppRegister.ProgramGroupCreationFailed", ex), false);
                programGroupExePath = null;
            }

            return programGroupExePath;
        }



        /// <summary>
        /// Points one extension's per-user FileExts entry at the group. The group is added as a
        /// value name under OpenWithProgids, and the Progid is written either on the extension key
        /// itself or on its UserChoice subkey, chosen by OSUtil.IsWinXPOrLower. Returns false,
        /// after reporting, if any write throws.
        /// </summary>
        private static bool RegisterSingle(string fileExt, string programGroupName, string executablePath)
        {
            bool ret = false;
            try
            {
                //set the file extension so that the program can be invoked by double-clicking files of an extension
                using (RegistryKey fileExts = REGISTRY_ROOT_KEY.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts"))
                using (RegistryKey k = fileExts.CreateSubKey(fileExt))
                {
                    using (RegistryKey openWithProgIds = k.CreateSubKey("OpenWithProgids")) // Adding the (Default) name
                        // The value name carries the group; its data is left empty.
                        openWithProgIds.SetValue(programGroupName, "");

                    if (OSUtil.IsWinXPOrLower)
                    {
                        k.SetValue("Progid", programGroupName); //only accepted on windows xp if set inside of the file ext
                    }
                    else
                    {
                        using (RegistryKey u = k.CreateSubKey("UserChoice")) //new in windows >= 7
                            u.SetValue("Progid", programGroupName);
                    }
                }
                ret = true;
            }
            catch (Exception ex)
            {

                ErrorReporting.HandleException(new Exception("AppRegister.SingleFieExtRegistrationFailed", ex), false);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Undoes RegisterSingle for one extension and drops it from the mapping. Each removal is
        /// guarded by an existence check, so it returns true even when nothing was registered; only
        /// an exception yields false.
        /// </summary>
        public static bool UnregisterSingle(string fileExt, string programGroupName)
        {
            bool ret = false;
            try
            {
                RegistryKey k = REGISTRY_ROOT_KEY.CreateSubKey("Software").
                                                        CreateSubKey("Microsoft").
                                                        CreateSubKey("Windows").
                                                        CreateSubKey("CurrentVersion").
                                                        CreateSubKey("Explorer").
                                                        CreateSubKey("FileExts").
                                                        CreateSubKey(fileExt);

                // Opening with CreateSubKey creates the FileExts entry and its OpenWithProgids key
                // if they were absent.
                RegistryKey openWithProgIds = k.CreateSubKey("OpenWithProgids");
                // The name is looked up case-insensitively before deleting, because DeleteValue
                // with a single argument throws when the value does not exist.
                if (openWithProgIds.GetValueNames().FirstOrDefault(valueName => valueName.Equals(programGroupName, StringComparison.InvariantCultureIgnoreCase)) != null)
                    openWithProgIds.DeleteValue(programGroupName);

                if (OSUtil.IsWinXPOrLower)
                {
                    if (k.GetValueNames().Contains("Progid"))//only accepted on windows xp if set inside of the file ext
                    {
                        string progId = (string)k.GetValue("Progid", "");

                        // The Progid is removed only if it is empty or names this group, so a
                        // choice pointing at another program stays in place.
                        if (progId == "" || progId.Equals(programGroupName, StringComparison.InvariantCultureIgnoreCase))
                            k.DeleteValue("Progid");
                    }
                }
                else
                {
                    if (k.GetSubKeyNames().Contains("UserChoice")) //new in windows >= 7
                    {
                        RegistryKey u = k.CreateSubKey("UserChoice");
                        string progId = (string)u.GetValue("Progid", "");

                        // The whole UserChoice subkey is deleted, not just its Progid, under the
                        // same empty-or-ours rule.
                        if (progId == "" || progId.Equals(programGroupName, StringComparison.InvariantCultureIgnoreCase))
                            k.DeleteSubKeyTree("UserChoice");
                    }
                }

                // remove entries from solveren registy (App2ExtMapping) which are used to check if there are already registered file types
                RemoveProgram2FileExtMapping(fileExt, programGroupName);

                ret = true;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("AppRegister.SingleFieExtUnRegistrationFailed", ex), false);
                ret = false;
            }


            return ret;
        }






        /// <summary>
        /// Both the group name and the extension are lowercased, which makes every mapping lookup
        /// case-insensitive. Example: a stored ".stl" plus ".PLY" becomes ".stl;.ply", and adding
        /// ".stl" again leaves it unchanged. Errors are reported and swallowed, so callers cannot
        /// tell whether the mapping was written.
        /// </summary>
        public static void AddProgram2FileExtMapping(string fileExt, string programGroupName)
        {
            try
            {
                using (RegistryKey k = REGISTRY_ROOT_KEY.CreateSubKey(@"Software\" + APPLICATION_INTERNAL_RK + @"\" + APP_INTERNAL_APPS_2_EXT_MAPPING))
                {
                    string progName = programGroupName.ToLowerInvariant();
                    string lastExts = (string)k.GetValue(progName, "");
                    string newExt = fileExt.ToLowerInvariant();

                    // just add extensions which are not in use
                    if (lastExts != "")
                    {
                        bool contains = lastExts.Split(new string[] { ";" }, StringSplitOptions.None).Contains(newExt);
                        if (!contains)
                            k.SetValue(progName, lastExts + ";" + newExt);
                    }
                    else
                        k.SetValue(progName, newExt);
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("AppRegister.AddProgram2FileExtMappingFailed", ex), false);
            }
        }

        /// <summary>
        /// Check if fileExt is already registered with exePath2Check
        /// </summary>
        /// <returns></returns>
        public static bool ContainsProgram2FileExtMapping(string fileExt, string programGroupName, string exePath2Check)
        {
            bool res = false;
            // An extension counts as linked only if the group's open command still holds
            // exePath2Check and the extension is in the group's mapping list. The paths are
            // compared as lowercase strings with no path normalisation. A group pointing at
            // another executable makes every extension read as unlinked.
            string programGroupExePath = ProgramGroupNameExePath(programGroupName);

            if (string.IsNullOrEmpty(programGroupExePath))
                return false;

            if (!programGroupExePath.ToLowerInvariant().Equals(exePath2Check.ToLowerInvariant()))
                return false;

            try
            {
                using (RegistryKey k = REGISTRY_ROOT_KEY.CreateSubKey(@"Software\" + APPLICATION_INTERNAL_RK + @"\" + APP_INTERNAL_APPS_2_EXT_MAPPING))
                {
                    string progName = programGroupName.ToLowerInvariant();
                    string lastExts = (string)k.GetValue(progName, "");
                    string fileExt2Check = fileExt.ToLowerInvariant();

                    // An absent mapping value reads as "" and leaves the result false.
                    if (lastExts != "")
                        res = lastExts.Split(new string[] { ";" }, StringSplitOptions.None).Contains(fileExt2Check);
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("AppRegister.Program2FileExtMappingCheckFailed", ex), false);
            }

            return res;
        }
        /// <summary>
        /// Rewrites the group's list without the extension: ".stl;.ply" minus ".STL" gives ".ply".
        /// List.Remove drops only the first match. Removing the last entry stores an empty string
        /// instead of deleting the value, and a missing value is left unwritten.
        /// </summary>
        public static void RemoveProgram2FileExtMapping(string fileExt, string programGroupName)
        {
            try
            {
                using (RegistryKey k = REGISTRY_ROOT_KEY.CreateSubKey(@"Software\" + APPLICATION_INTERNAL_RK + @"\" + APP_INTERNAL_APPS_2_EXT_MAPPING))
                {
                    string progName = programGroupName.ToLowerInvariant();
                    string lastExts = (string)k.GetValue(progName, "");
                    string extToRemove = fileExt.ToLowerInvariant();

                    if (lastExts != "")
                    {
                        List<string> items = lastExts.Split(new string[] { ";" }, StringSplitOptions.None).ToList();
                        items.Remove(extToRemove);
                        k.SetValue(progName, string.Join(";", items.ToArray()));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("AppRegister.RemoveProgram2FileExtMappingFailed", ex), false);
            }
        }
    }
}
