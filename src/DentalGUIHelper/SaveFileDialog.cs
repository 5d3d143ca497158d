/*
 * Wraps a Windows Forms save dialog behind ISaveFileDialog and forwards most properties straight
 * to the inner dialog. A static LastSelectedDirectory is shared by every instance: each new
 * instance adds it as a custom place, and each confirmed ShowDialog updates it with the chosen
 * file's folder if that folder exists. Before showing, ShowDialog fills in a default title and
 * turns a null file name into an empty one. On an InvalidOperationException with a non-empty file
 * name, it clears the name and shows the dialog once more. Directory problems in the setters and
 * custom-place methods are swallowed or reported, not thrown to the caller.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using DentalConfig;
namespace DentalGUIHelper
{
    public class SaveFileDialog : ISaveFileDialog
    {
        /// <summary>
        /// The wrapped dialog that every property reads and writes, so settings carry over between
        /// repeated ShowDialog calls on one instance.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog sd = new System.Windows.Forms.SaveFileDialog();

        /// <summary>
        /// Stays null until the first confirmed save whose folder exists.
        /// </summary>
        public static string LastSelectedDirectory = null;

        public SaveFileDialog()
        {
            // AddCustomPlace ignores a null, empty or missing folder, so the first instance adds
            // nothing.
            AddCustomPlace(LastSelectedDirectory);
        }

        public bool RestoreDirectory
        {
            get { return sd.RestoreDirectory; }
            set { sd.RestoreDirectory = value; }
        }

        public bool ShowDialog()
        {
            try
            {
                // An empty or null title is replaced by the vendor product name from application
                // settings.
                if (sd.Title == null || sd.Title == "")
                {
                    sd.Title = ConfigBase.ApplicationSettings.VendorProductName;
                }

                if (sd.FileName == null)
                {
                    sd.FileName = "";
                }

                bool result = sd.ShowDialog() == DialogResult.OK;

                if (result)
                {
                    try
                    {
                        // For "C:\cases\a.stl" this gives "C:\cases". An exception from a bad path
                        // is swallowed, and the OK result is still returned.
                        string selectedDirectory = Path.GetDirectoryName(sd.FileName);

                        if (Directory.Exists(selectedDirectory))
                        {
                            LastSelectedDirectory = selectedDirectory;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return result;
            }
            catch (InvalidOperationException ex)
            {
                // Sometines it happens that the windows openfile/save dialogs show exceptions when a selected a file name has contained invalid characters,
                // to prevent the reported issue, we will watch for this and try again.
                Console.WriteLine("" + ex);

                // The retry only runs when there was a name to clear; otherwise control falls
                // through to return false. After the second dialog closes, the original exception
                // is reported non-fatally and the retry's result is returned.
                if (sd.FileName != null && sd.FileName != "")
                {
                     sd.FileName = "";

                    try
                    {
                        bool result = sd.ShowDialog() == DialogResult.OK;

                        ErrorReporting.HandleException(ex, false);

                        return result;
                    }
                    catch (Exception ex2)
                    {
                        ErrorReporting.HandleException(ex2, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception is only written to the console, and the call returns false,
                // as if cancelled.
                Console.WriteLine("" + ex);
            }

            return false;
        }

        public string FileName
        {
            get { return sd.FileName; }
            set { sd.FileName = value; }
        }

        public string Filter
        {
            get { return sd.Filter; }
            set { sd.Filter = value; }
        }

        public bool OverwritePrompt
        {
            get { return sd.OverwritePrompt; }
            set { sd.OverwritePrompt = value; }
        }

        public bool AddExtension
        {
            get { return sd.AddExtension; }
            set { sd.AddExtension = value; }
        }

        public string Title
        {
            get { return sd.Title; }
            set { sd.Title = value; }
        }

        public bool SupportMultiDottedExtensions
        {
            get { return sd.SupportMultiDottedExtensions; }
            set { sd.SupportMultiDottedExtensions = value; }
        }

        public int FilterIndex
        {
            get { return sd.FilterIndex; }
            set { sd.FilterIndex = value;}
        }

        public string InitialDirectory
        {
            get { return sd.InitialDirectory; }
            set
            {
                try
                {
                    if (value == null || value == "")
                    {
                        // turn off initial directory
                        sd.InitialDirectory = "";
                    }
                    else
                    {
                        sd.InitialDirectory = value;
                        // The value is assigned before the existence check, so a missing folder is
                        // cleared again. The exception is thrown only to be reported through
                        // ErrorReporting and never reaches the caller.
                        if (!Directory.Exists(sd.InitialDirectory))
                        {
                            sd.InitialDirectory = "";
                            throw (new Exception("Invalid InitialDirectory:" + value));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex, false);
                }
            }
        }

        public string DefaultExt
        {
            get { return sd.DefaultExt; }
            set { sd.DefaultExt = value; }
        }

        /// <summary>
        /// Adds the folder only if it is non-empty and exists at call time; any exception from the
        /// custom places list is swallowed.
        /// </summary>
        public void AddCustomPlace(string projectDir)
        {
            string projectDirect = projectDir;

            try
            {
                if (!string.IsNullOrEmpty(projectDirect))
                {
                    if (Directory.Exists(projectDirect))
                    {
                        sd.CustomPlaces.Add(projectDirect);
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Each entry is filtered and guarded separately, so one bad entry does not stop the rest.
        /// </summary>
        public void AddCustomPlaces(IEnumerable<string> strings)
        {
            if (strings == null) { return; }

            foreach (var s in strings)
            {
                try
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (Directory.Exists(s))
                        {
                            sd.CustomPlaces.Add(s);
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
