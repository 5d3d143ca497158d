/*
 * Shows a save dialog tied to one working folder. ShowDialog wraps the control in a new hosting
 * window and turns the Filter string into the Save-as-type choices. It then selects the choice
 * that FilterIndex names (the first when it names none), which fires the selection handler that
 * lists the matching files from the folder.
 * Clicking a listed file copies its name into the text box. Save adds the type's extension when
 * asked, can confirm overwriting an existing file, stores FileName and closes the window with a
 * true result; Cancel closes without one, so ShowDialog returns false. The field w links
 * ShowDialog to the button handlers and is cleared once the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using DentalConfig;

namespace DentalGUIHelper
{
    public partial class SaveFileDialogFixedFolder : UserControl, ISaveFileDialog
    {
        /// <summary>
        /// Hosting window for the current ShowDialog call. The button handlers act only while it is
        /// non-null and set it back to null after closing, so a second click does nothing.
        /// </summary>
        Window w;

        ObservableCollection<FileInfo> _existingFiles = new ObservableCollection<FileInfo>();
        public Window Owner { get; set; }

        public SaveFileDialogFixedFolder()
        {
            InitializeComponent();
            
            // The XAML binds FilterInfos and ExistingFiles by name, so the control must be its own
            // DataContext for those bindings to resolve.
            DataContext = this;
        }

        public ObservableCollection<FileInfo> ExistingFiles
        {
            get { return _existingFiles; }
            set { _existingFiles = value; }
        }

        ObservableCollection<FileFilterInfo> _filterInfos = new ObservableCollection<FileFilterInfo>();
        public ObservableCollection<FileFilterInfo> FilterInfos
        {
            get { return _filterInfos; }
            set { _filterInfos = value; }
        }

        public bool ShowDialog()
        {
            w = new SolverenContentInStripeWindow(this);
            
            // Both collections are cleared so that entries from an earlier call on the same
            // instance don't carry over.
            _existingFiles.Clear();
            _filterInfos.Clear();

            tbFilename.Text = FileName;
            lTitle.Content = this.Title;
            if (string.IsNullOrWhiteSpace(this.Title))
            {
                lTitle.Visibility = Visibility.Hidden;
            }

            // Falls back to the application's main window when no owner was set; with no current
            // Application the owner stays null.
            w.Owner = this.Owner ?? Application.Current?.MainWindow;

            IEnumerable<FileFilterInfo> parsedFilters = FileDialogFilterParser.Parse(Filter);
            foreach (var item in parsedFilters)
            {
                _filterInfos.Add(item);
            }

            // This must come after the filters are added, because selecting the choice that
            // FilterIndex names (1-based; the first when out of range) raises SelectionChanged,
            // which fills ExistingFiles for that type.
            cbSaveAsType.SelectedIndex = FilterIndex >= 1 && FilterIndex <= _filterInfos.Count ? FilterIndex - 1 : 0;


            VisualTreeConfigurator.Walk(this);

            // Blocks until the window closes; a null DialogResult, as after Cancel, becomes false.
            return w.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// Always reports true; assigning any value throws NotSupportedException.
        /// </summary>
        public bool RestoreDirectory
        {
            get { return true; }

            set { throw new NotSupportedException(); }
        }

        public string FileName { get; set; }

        public string Filter { get; set; }

        public bool OverwritePrompt { get; set; }

        public bool AddExtension { get; set; }

        public string Title
        {
            get { return lTitle.Content as string; }
            set { lTitle.Content = value; }
        }

        public bool SupportMultiDottedExtensions { get; set; }

        /// <summary>
        /// 1-based index of the selected file type, as in the WinForms dialog.
        /// </summary>
        public int FilterIndex { get; set; } = 1;


        public string InitialDirectory
        {
            get;
            set;
        }

        public string DefaultExt
        {
            get;
            set;
        }

        /// <summary>
        /// Folder used both for the file list and for the overwrite check: InitialDirectory unless
        /// it is null or whitespace, otherwise the process's current directory.
        /// </summary>
        protected string WorkingDirectory
        {
            get { return !string.IsNullOrWhiteSpace(InitialDirectory) ? InitialDirectory : Environment.CurrentDirectory; }
        }

        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            if (w != null)
            {
                string filename = tbFilename.Text;

                FileName = null;
                if (!string.IsNullOrWhiteSpace(filename))
                {
                    FileFilterInfo selectedType = cbSaveAsType.SelectedItem as FileFilterInfo;
                    if (selectedType != null)
                    {
                        FilterIndex = cbSaveAsType.SelectedIndex + 1;
                        // Only the first wildcard of the chosen type supplies the extension.
                        string wildcard = selectedType.Wildcard[0];
                        // Example: for the wildcard *.tar.gz, IndexOf gives 1 and the extension
                        // .tar.gz, while LastIndexOf gives 5 and the extension .gz.
                        int idxDot = SupportMultiDottedExtensions ? wildcard.IndexOf('.') : wildcard.LastIndexOf('.');
                        string fileExt = idxDot < 0 ? "" : wildcard.Substring(idxDot, wildcard.Length - idxDot);

                        // With AddExtension on and the extension .stl, scan becomes scan.stl, while
                        // SCAN.STL is kept as typed because the comparison ignores case; a wildcard
                        // extension such as .* is not added.
                        if (!fileExt.Contains("*") && !filename.EndsWith(fileExt, StringComparison.InvariantCultureIgnoreCase) && this.AddExtension)
                        {
                            filename += fileExt;
                        }
                    }

                    FileName = System.IO.Path.Combine(WorkingDirectory, filename);

                    if (this.OverwritePrompt)
                    {
                        string fullpath = System.IO.Path.Combine(WorkingDirectory, filename);
                        if (File.Exists(fullpath))
                        {
                            MessageBoxResult mbr = SolverenMessageBox.Show(w, ConfigBase.Translation.StringFormat("FileDialog.FileExists", filename), ConfigBase.Translation["FileDialog.ConfirmSaveAs"], MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                            // Any answer other than Yes returns early and leaves the window open
                            // so another name can be entered; FileName already holds the new value
                            // at this point.
                            if (mbr != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                    }
                }

                // Setting DialogResult before Close makes the pending ShowDialog return true.
                w.DialogResult = true;
                w.Close();
                w = null;
            }
        }

        private void cbSaveAsType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _existingFiles.Clear();

            HashSet<FileInfo> availableFiles = new HashSet<FileInfo>();

            string workingDirectory = WorkingDirectory;
            if (!Directory.Exists(workingDirectory))
                return;

            DirectoryInfo workingDir = new DirectoryInfo(workingDirectory);

            if (e.AddedItems.Count > 0)
            {
                foreach (var wildcard in (e.AddedItems[0] as FileFilterInfo).Wildcard)
                {
                    // Files matching any of the type's wildcards are merged into one set before
                    // being shown.
                    availableFiles.UnionWith(workingDir.GetFiles(wildcard));
                }
            }

            foreach (FileInfo fi in availableFiles)
            {
                _existingFiles.Add(fi);
            }
        }

        private void dgAvailFiles_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            FileInfo selFI = dgAvailFiles.SelectedItem as FileInfo;
            if (selFI != null)
            {
                tbFilename.Text = selFI.Name;
                // Clearing the selection lets the same row be clicked again. When the handler runs
                // again with no selected item, the null check skips it.
                dgAvailFiles.SelectedItem = null;
            }
        }

        public void AddCustomPlace(string projectDir)
        {
            return; // not yet supported
        }

        public void AddCustomPlaces(IEnumerable<string> places)
        {
            return; // not yet supported
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            if (w != null)
            {
                // Closing without setting DialogResult leaves it null, which ShowDialog reports as
                // false.
                w.Close();
                w = null;
            }
        }
    }
}
