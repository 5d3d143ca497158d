/*
 * Looks in the AppCompatFlags Layers key for a FaultTolerantHeap flag on the calling assembly's
 * file. It reads two RegistryEditorBase views of that key. On a hit it builds a .reg script that
 * adds the file name to the FTH ExclusionList and rewrites each flagged value without the flag.
 * After a Yes/No prompt, the script is written to a temp file and run through the shell. Both
 * values are then re-read, and the user can retry until the flag is gone or they give up. It
 * returns true on removal, false on giving up, and null in every other case.
 */
using DentalConfig.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace DentalConfig
{
    public static class FaultTolerantHeapHandler
    {
        public static bool? CheckFaultTolerantHeap(Window mainWindow, string ApplicationTitle)
        {
            // Quotes the path, after AddSlashes, so it can stand as the value name on the left of
            // a .reg assignment.
            Func<string, string> constructKeyScriptLine = (string keyPath) =>
            {
                return "\"" + keyPath.AddSlashes() + "\"";
            };

            try
            {
                if (ApplicationTitle == null)
                {
                    ApplicationTitle = "";
                }

                // Every prompt below shows this suffixed title.
                ApplicationTitle += " ( Fault Tolerant Heap  ) ";

                //for debugging purposes only
                bool simulateFTH = Environment.CommandLine.Contains("/DebugCheckFaultTolerantHeapSimulateHit");

                // Both readers open the same Layers path; the second is built with the extra true
                // flag. Each reader's hit is written to its own hive section of the script.
                var registryEditorLocalMachine = new RegistryEditorBase(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers\");
                var registryEditorLocalMachineEditable = new RegistryEditorBase(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers\", true);

                // The value name looked up is the full file path of the calling assembly, so the
                // check concerns whichever executable called this method.
                string EntryPath = Assembly.GetCallingAssembly().Location;

                string regEntryForLocalMachine = registryEditorLocalMachine.GetString(EntryPath, null);
                string regEntryForLocalMachineEditable = registryEditorLocalMachineEditable.GetString(EntryPath, null);

                // A hit needs a non-empty value containing the flag in any letter case, so "~
                // FaultTolerantHeap" counts.
                bool foundFTHForLocalMachine = !string.IsNullOrEmpty(regEntryForLocalMachine) && regEntryForLocalMachine.ToLowerInvariant().Contains("faulttolerantheap") ? true : false;
                bool foundFTHForLocalMachineEditable = !string.IsNullOrEmpty(regEntryForLocalMachineEditable) && regEntryForLocalMachineEditable.ToLowerInvariant().Contains("faulttolerantheap") ? true : false;

                var removeScriptBuilder = new StringBuilder();

                // Entering here always writes the header. The builder is therefore non-empty, and
                // the prompt appears whenever any hit or simulateFTH occurs, even if the exclusion
                // list already names the file.
                if (foundFTHForLocalMachine || foundFTHForLocalMachineEditable || simulateFTH)
                {
                    ErrorReporting.AddMetaData("FaultTolerantHeapDetected", "1");

                    removeScriptBuilder.AppendLine("Windows Registry Editor Version 5.00");
                    removeScriptBuilder.AppendLine();

                    var regFTHExclusionListEditable = new RegistryEditorBase(@"Software\Microsoft\FTH\", true);
                    string[] exclusionList = regFTHExclusionListEditable.GetObject("ExclusionList") as string[];
                    // The ExclusionList section is written only when the file name is missing from
                    // the list. A null covers a missing value or one that is not a string array.
                    if (exclusionList == null || !exclusionList.Contains(Path.GetFileName(EntryPath)))
                    {
                        removeScriptBuilder.AppendLine(@"[HKEY_LOCAL_MACHINE\Software\Microsoft\FTH]");

                        if (exclusionList != null && exclusionList.Any())
                        {
                            // hex(7) is the .reg form of a multi-string value. The existing names,
                            // UTF-16 hex from ToHex, are joined with 00,00 separators and this
                            // file name is appended last, so the whole list is rewritten.
                            var hexExcludeFilename = exclusionList.Select(x => x.ToHex(Encoding.Unicode, ","));
                            removeScriptBuilder.AppendLine(string.Format("\"ExclusionList\"=hex(7):{0}00,00,{1}00,00", string.Join("00,00,", hexExcludeFilename), Path.GetFileName(EntryPath).ToHex(Encoding.Unicode, ",")));
                        }
                        else
                        {
                            removeScriptBuilder.AppendLine(string.Format("\"ExclusionList\"=hex(7):{0}00,00", Path.GetFileName(EntryPath).ToHex(Encoding.Unicode, ",")));
                        }

                        removeScriptBuilder.AppendLine();
                    }
                }

                if (foundFTHForLocalMachine)
                {
                    string newRegEntry = "-";

                    if (!string.IsNullOrEmpty(regEntryForLocalMachine))
                    {
                        // The flag is removed only as a whole word bounded by whitespace or the
                        // ends of the string, and the match becomes one space, so "~
                        // FAULTTOLERANTHEAP" becomes "~ ".
                        newRegEntry = string.Format("\"{0}\"", Regex.Replace(regEntryForLocalMachine, @"(\s|\A)FAULTTOLERANTHEAP(\s|\Z)", " ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
                    }

                    // A hit from the first reader is written under HKEY_CURRENT_USER.
                    removeScriptBuilder.AppendLine(@"[HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers]");
                    removeScriptBuilder.AppendLine(string.Format("{0}={1}", constructKeyScriptLine(EntryPath), newRegEntry));
                    removeScriptBuilder.AppendLine();
                }

                if (foundFTHForLocalMachineEditable)
                {
                    string newRegEntry = "-";
                    if (!string.IsNullOrEmpty(regEntryForLocalMachineEditable))
                    {
                        newRegEntry = string.Format("\"{0}\"", Regex.Replace(regEntryForLocalMachineEditable, @"(\s|\A)FAULTTOLERANTHEAP(\s|\Z)", " ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
                    }

                    // A hit from the second reader is written under HKEY_LOCAL_MACHINE, with no
                    // trailing blank line because it is the last section.
                    removeScriptBuilder.AppendLine(@"[HKEY_LOCAL_MACHINE\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers]");
                    removeScriptBuilder.AppendLine(string.Format("{0}={1}", constructKeyScriptLine(EntryPath), newRegEntry));
                }

                if (removeScriptBuilder.Length > 0)
                {
                    if (SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.FTHEntryFound"], ApplicationTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        //create temporary reg file
                        var tempFile = Path.GetTempPath() + Guid.NewGuid() + ".reg";

                        // The script goes to a GUID-named .reg file in the temp folder, so
                        // repeated runs do not collide.
                        using (var file = System.IO.File.CreateText(tempFile))
                        {
                            file.Write(removeScriptBuilder.ToString());
                        }

                        bool success = false, abort = false;

                        // The loop ends only through success or abort, so one of the two returns
                        // after it is always taken.
                        while (!success && !abort)
                        {
                            SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.ConfirmDialogs"], ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            try
                            {
                                // Starting a .reg path uses its shell file association, and the
                                // call waits for it. A start failure is only logged, and the
                                // registry is still re-read below.
                                using (var fthRemoveScriptProcess = Process.Start(new ProcessStartInfo(tempFile)))
                                {
                                    fthRemoveScriptProcess.WaitForExit();
                                }
                            }
                            catch (Exception e)
                            {
                                ErrorReporting.HandleException(new Exception("CheckFaultTolerantHeap: Unable to execute .reg file", e), false);
                            }

                            //check again for FTH entries after reg call
                            regEntryForLocalMachine = registryEditorLocalMachine.GetString(EntryPath, null);
                            regEntryForLocalMachineEditable = registryEditorLocalMachineEditable.GetString(EntryPath, null);

                            // Success is judged only by re-reading both values, never by how the
                            // started process ended.
                            foundFTHForLocalMachine = !string.IsNullOrEmpty(regEntryForLocalMachine) && regEntryForLocalMachine.ToLowerInvariant().Contains("faulttolerantheap") ? true : false;
                            foundFTHForLocalMachineEditable = !string.IsNullOrEmpty(regEntryForLocalMachineEditable) && regEntryForLocalMachineEditable.ToLowerInvariant().Contains("faulttolerantheap") ? true : false;

                            if (!foundFTHForLocalMachine && !foundFTHForLocalMachineEditable)
                            {
                                success = true;
                            }
                            else
                            {
                                // Answering No ends the loop; Yes shows the confirmation again and
                                // reruns the same temp script.
                                if (SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.RemoveFTHFailedRetry"], ApplicationTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                {
                                    abort = true;
                                }
                            }
                        }

                        //remove temporary reg file
                        try
                        {
                            // The temp file is deleted after the loop whatever the outcome. A
                            // delete failure is logged and not rethrown.
                            File.Delete(tempFile);
                        }
                        catch (Exception e)
                        {
                            ErrorReporting.HandleException(new Exception("CheckFaultTolerantHeap: Unable to delete .reg file", e), false);
                        }

                        if (success)
                        {
                            SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.RemoveFTHSuccessfulRestartApp"], ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                            return true;
                        }
                        else if (abort)
                        {
                            SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.RemoveFTHFailedExpectSlowdowns"], ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged without rethrowing and ends in null, the same result as
                // no hit or a declined prompt.
                ErrorReporting.HandleException(new Exception("CheckFaultTolerantHeap crash", e), false);
            }

            return null;
        }
    }
}
