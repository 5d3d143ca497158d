/*
 * A WPF user control that shows up to three cascading combo boxes over an IFilteredLibrary, and
 * lets the user pick a library entry, a type and a subtype, or only the lower levels when code has
 * already fixed the upper ones. Setting Library does three things: it reads display attributes on
 * the library's object type to choose the prompt texts, moves the selection-changed subscription
 * from the previous library to the new one, and rebuilds the combo bindings through ResetBindings.
 * NumLevelsSelectedFromCode decides which library level each combo box shows. Two relay commands
 * load a folder into the library and clear the current selection. Selection, drop-down and
 * folder-loaded events are raised again with this control as the sender.
 */
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Forms = System.Windows.Forms;
namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Interaction logic for GenericLibraryControl.xaml
    /// </summary>
    public partial class GenericLibraryControl : UserControl
    {
        /// <summary>
        /// Holds the library whose SelectionChangedAndEventsProcessed event this control is
        /// subscribed to, so LibraryChanged can unsubscribe from it when a new library is set. It
        /// is updated only when the new Library is non-null.
        /// </summary>
        private IFilteredLibrary _oldLibrary;
        #region Dependency Properties
        private static readonly DependencyProperty AllowLoadProperty = DependencyProperty.Register("AllowLoad", typeof(bool),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata(false));
        private static readonly DependencyProperty AllowClearProperty = DependencyProperty.Register("AllowClear", typeof(bool),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata(true));
        private static readonly DependencyProperty AllowAsyncLoadProperty = DependencyProperty.Register("AllowAsyncLoad", typeof(bool),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata(false));
        private static readonly DependencyProperty DisableSubSelectionsProperty = DependencyProperty.Register("DisableSubSelections", typeof(bool),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty LibraryProperty = DependencyProperty.Register("Library", typeof(IFilteredLibrary),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(LibraryChanged)));
        public static readonly DependencyProperty SelectEntryTextProperty = DependencyProperty.Register("SelectEntryText", typeof(String),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata("Select Entry"));
        /// <summary>
        /// The default is read from the translation table once, when the static field is
        /// initialised, so every instance shares that first translated value unless
        /// NotInstalledText is set explicitly.
        /// </summary>
        public static readonly DependencyProperty NotInstalledTextProperty = DependencyProperty.Register("NotInstalledText", typeof(String),
                typeof(GenericLibraryControl), new FrameworkPropertyMetadata(ConfigBase.Translation["GenericLibraryControl.NotInstalled"]));
        public static readonly DependencyProperty SelectTypeTextProperty = DependencyProperty.Register("SelectTypeText", typeof(String),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata("Select Type"));
        public static readonly DependencyProperty SelectSubtypeTextProperty = DependencyProperty.Register("SelectSubtypeText", typeof(String),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata("Select Subtype"));
        private static readonly DependencyProperty OnlyLibrarySelectableProperty = DependencyProperty.Register("OnlyLibrarySelectable", typeof(bool),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Changing this value rebuilds the combo bindings through ResetBindings. The prompt texts
        /// are not recomputed, because they are set only in LibraryChanged, so this value should be
        /// set before Library for the prompts to match the shifted levels.
        /// </summary>
        private static readonly DependencyProperty NumLevelsSelectedFromCodeProperty = DependencyProperty.Register("NumLevelsSelectedFromCode", typeof(int),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(DependencyPropertyChangedEvent)));
        /// <summary>
        /// ResetBindings binds the second combo box only when this is above 1 and the third only
        /// when it is above 2, so the default of 3 enables all three.
        /// </summary>
        private static readonly DependencyProperty NumLevelsUserSelectableProperty = DependencyProperty.Register("NumLevelsUserSelectable", typeof(int),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata(3));
        public static readonly DependencyProperty ComboBoxHeightProperty = DependencyProperty.Register("ComboBoxHeight", typeof(int),
                        typeof(GenericLibraryControl), new FrameworkPropertyMetadata(25));
        /// <summary>
        /// Used as the starting path of the folder dialog in LoadFolder. A null or whitespace value
        /// falls back to the application directory.
        /// </summary>
        public static readonly DependencyProperty FolderProperty = DependencyProperty.Register("Folder", typeof(string),
                typeof(GenericLibraryControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        #endregion

        public GenericLibraryControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Library is assigned after InitializeComponent so that the LibraryChanged callback finds
        /// the named combo boxes already created when it rebinds them.
        /// </summary>
        public GenericLibraryControl(IFilteredLibrary library)
        {
            this.InitializeComponent();
            this.Library = library;
        }

        #region Properties
        public bool AllowLoad
        {
            get { return (bool)GetValue(AllowLoadProperty); }
            set { SetValue(AllowLoadProperty, value); }
        }

        public bool AllowClear
        {
            get { return (bool)GetValue(AllowClearProperty); }
            set { SetValue(AllowClearProperty, value); }
        }

        public bool AllowAsyncLoad
        {
            get { return (bool)GetValue(AllowAsyncLoadProperty); }
            set { SetValue(AllowAsyncLoadProperty, value); }
        }

        public bool DisableSubSelections
        {
            get { return (bool)GetValue(DisableSubSelectionsProperty); }
            set { SetValue(DisableSubSelectionsProperty, value); }
        }

        public IFilteredLibrary Library
        {
            get { return GetValue(LibraryProperty) as IFilteredLibrary; }
            set { SetValue(LibraryProperty, value); }
        }

        public string SelectEntryText
        {
            get { return GetValue(SelectEntryTextProperty) as string; }
            set { SetValue(SelectEntryTextProperty, value); }
        }

        public string NotInstalledText
        {
            get { return GetValue(NotInstalledTextProperty) as string; }
            set { SetValue(NotInstalledTextProperty, value); }
        }

        /// <summary>
        /// Plain CLR property with no change notification, looked up in the translation table on
        /// every read.
        /// </summary>
        public string MixedText
        {
            get { return ConfigBase.Translation["GenericLibraryControl.MixedSelection"]; }
        }

        public string SelectTypeText
        {
            get { return GetValue(SelectTypeTextProperty) as string; }
            set { SetValue(SelectTypeTextProperty, value); }
        }

        public string SelectSubtypeText
        {
            get { return GetValue(SelectSubtypeTextProperty) as string; }
            set { SetValue(SelectSubtypeTextProperty, value); }
        }

        public bool OnlyLibrarySelectable
        {
            get { return (bool)GetValue(OnlyLibrarySelectableProperty); }
            set { SetValue(OnlyLibrarySelectableProperty, value); }
        }

        public int NumLevelsSelectedFromCode
        {
            get { return (int)GetValue(NumLevelsSelectedFromCodeProperty); }
            set { SetValue(NumLevelsSelectedFromCodeProperty, value); }
        }

        public int NumLevelsUserSelectable
        {
            get { return (int)GetValue(NumLevelsUserSelectableProperty); }
            set { SetValue(NumLevelsUserSelectableProperty, value); }
        }

        public int ComboBoxHeight
        {
            get { return (int)GetValue(ComboBoxHeightProperty); }
            set { SetValue(ComboBoxHeightProperty, value); }
        }

        public string Folder
        {
            get { return (string)GetValue(FolderProperty); }
            set { SetValue(FolderProperty, value); }
        }
        #endregion

        /// <summary>
        /// Change callback for NumLevelsSelectedFromCode. The cast yields null for any other sender
        /// type, and ResetBindings then returns without doing anything.
        /// </summary>
        private static void DependencyPropertyChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GenericLibraryControl.ResetBindings(sender as GenericLibraryControl);
        }

        /// <summary>
        /// Removes the ItemsSource and SelectedValue bindings from all three combo boxes. Nothing
        /// here restores them on a later load; they come back only when ResetBindings runs again
        /// after a change to Library or NumLevelsSelectedFromCode.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            BindingOperations.ClearBinding(this.cbbCompareEntry, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(this.cbbCompareEntry, ItemsControl.ItemsSourceProperty);
            BindingOperations.ClearBinding(this.cbbCompareType, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(this.cbbCompareType, ItemsControl.ItemsSourceProperty);
            BindingOperations.ClearBinding(this.cbbCompareSubType, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(this.cbbCompareSubType, ItemsControl.ItemsSourceProperty);
        }

        /// <summary>
        /// Clears all six bindings, then rebinds according to NumLevelsSelectedFromCode, shifting
        /// the library levels up by that count. Item lists are one-way and selections two-way, so a
        /// user's pick is written back to the library. Example: with NumLevelsSelectedFromCode 1
        /// and NumLevelsUserSelectable 2, the first combo shows CurrentTypes and SelectedType, the
        /// second shows CurrentSubtypes and SelectedSubType, and the third stays unbound. For any
        /// value other than 0, 1 or 2, all three combos stay unbound.
        /// </summary>
        public static void ResetBindings(GenericLibraryControl c)
        {
            if (c == null)
                return;
            BindingOperations.ClearBinding(c.cbbCompareEntry, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(c.cbbCompareEntry, ItemsControl.ItemsSourceProperty);
            BindingOperations.ClearBinding(c.cbbCompareType, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(c.cbbCompareType, ItemsControl.ItemsSourceProperty);
            BindingOperations.ClearBinding(c.cbbCompareSubType, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(c.cbbCompareSubType, ItemsControl.ItemsSourceProperty);

            // Every binding uses the current Library as its source, even when Library is null.
            Binding bindingLibraryList = new Binding("LibraryNames") { Source = c.Library, Mode = BindingMode.OneWay };
            Binding bindingtypeList = new Binding("CurrentTypes") { Source = c.Library, Mode = BindingMode.OneWay };
            Binding bindingsubtypeList = new Binding("CurrentSubtypes") { Source = c.Library, Mode = BindingMode.OneWay };
            Binding bindingSelectedLibrary = new Binding("SelectedLibrary") { Source = c.Library, Mode = BindingMode.TwoWay };
            Binding bindingSelectedType = new Binding("SelectedType") { Source = c.Library, Mode = BindingMode.TwoWay };
            Binding bindingSelectedSubtype = new Binding("SelectedSubType") { Source = c.Library, Mode = BindingMode.TwoWay };
            if (c.NumLevelsSelectedFromCode == 0)
            {
                c.cbbCompareEntry.SetBinding(ItemsControl.ItemsSourceProperty, bindingLibraryList);
                c.cbbCompareEntry.SetBinding(Selector.SelectedValueProperty, bindingSelectedLibrary);
                if (c.NumLevelsUserSelectable > 1)
                {
                    c.cbbCompareType.SetBinding(ItemsControl.ItemsSourceProperty, bindingtypeList);
                    c.cbbCompareType.SetBinding(Selector.SelectedValueProperty, bindingSelectedType);
                }
                if (c.NumLevelsUserSelectable > 2)
                {
                    c.cbbCompareSubType.SetBinding(ItemsControl.ItemsSourceProperty, bindingsubtypeList);
                    c.cbbCompareSubType.SetBinding(Selector.SelectedValueProperty, bindingSelectedSubtype);
                }
            }
            else if (c.NumLevelsSelectedFromCode == 1)
            {
                c.cbbCompareEntry.SetBinding(ItemsControl.ItemsSourceProperty, bindingtypeList);
                c.cbbCompareEntry.SetBinding(Selector.SelectedValueProperty, bindingSelectedType);
                if (c.NumLevelsUserSelectable > 1)
                {
                    c.cbbCompareType.SetBinding(ItemsControl.ItemsSourceProperty, bindingsubtypeList);
                    c.cbbCompareType.SetBinding(Selector.SelectedValueProperty, bindingSelectedSubtype);
                }
            }
            else if (c.NumLevelsSelectedFromCode == 2)
            {
                c.cbbCompareEntry.SetBinding(ItemsControl.ItemsSourceProperty, bindingsubtypeList);
                c.cbbCompareEntry.SetBinding(Selector.SelectedValueProperty, bindingSelectedSubtype);
            }
        }

        #region Events
        /// <summary>
        /// Every event is raised with this control as the sender and an empty EventArgs.
        /// SelectionChanged forwards the library's SelectionChangedAndEventsProcessed event.
        /// LoadedFolder fires after a folder chosen in the dialog has been loaded.
        /// </summary>
        public event EventHandler SelectionChanged, DropDownOpened, DropDownClosed, LoadedFolder;
        #endregion

        #region Commands
        private RelayCommand _LoadFolderCommand;
        /// <summary>
        /// The command is created lazily on the first read and cached, so bound controls always
        /// receive the same instance.
        /// </summary>
        public ICommand LoadFolderCommand
        {
            get
            {
                if (this._LoadFolderCommand == null)
                    this._LoadFolderCommand = new RelayCommand(param => this.LoadFolder(param),
                                                param => this.CanLoadFolder(param));
                return this._LoadFolderCommand;
            }
        }

        private RelayCommand _ClearSelectionCommand;
        public ICommand ClearSelectionCommand
        {
            get
            {
                // Execution clears the highest level the user can pick. With
                // NumLevelsSelectedFromCode 0 it clears SelectedLibrary, with 1 SelectedType, and
                // with 2 SelectedSubType. CanExecute requires a library and then one of these: a
                // SelectedLibrary with a non-blank Keyword, a mixed selection, or
                // SelectedNonExistingValues. That check looks at SelectedLibrary whatever the
                // level setting is.
                if (this._ClearSelectionCommand == null)
                    this._ClearSelectionCommand = new RelayCommand(param =>
                    {
                        if (Library != null)
                        {
                            if (NumLevelsSelectedFromCode == 0)
                                Library.SelectedLibrary = null;
                            else if (NumLevelsSelectedFromCode == 1)
                                Library.SelectedType = null;
                            else if (NumLevelsSelectedFromCode == 2)
                                Library.SelectedSubType = null;
                        }
                    },
                                                                        param => this.Library != null && ((this.Library.SelectedLibrary != null && !String.IsNullOrWhiteSpace(this.Library.SelectedLibrary.Value.Keyword)) || this.Library.IsMixedSelection || this.Library.SelectedNonExistingValues));
                return this._ClearSelectionCommand;
            }
        }
        /// <summary>
        /// Set only while an asynchronous folder load is awaited. CanLoadFolder reads it to disable
        /// the load command during that time.
        /// </summary>
        private bool _IsLoading = false;
        /// <summary>
        /// Opens a folder dialog rooted at My Computer. If the user cancels, nothing is loaded and
        /// no event fires. On OK, the chosen path goes to the library's LibraryToFilter, either
        /// awaited asynchronously or loaded synchronously depending on AllowAsyncLoad. LoadedFolder
        /// is raised after either path completes.
        /// </summary>
        protected async void LoadFolder(object param)
        {
            Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog();
            dialog.RootFolder = Environment.SpecialFolder.MyComputer;
            dialog.SelectedPath = !String.IsNullOrWhiteSpace(this.Folder) ? this.Folder : ConfigBase.ApplicationSettings.AppDir;
            if (dialog.ShowDialog() == Forms.DialogResult.OK)
            {
                if (AllowAsyncLoad)
                {
                    _IsLoading = true;
                    // Makes WPF re-query CanExecute right away, so controls bound to
                    // LoadFolderCommand disable while _IsLoading is true and re-enable after it is
                    // reset below.
                    CommandManager.InvalidateRequerySuggested();

                    await Library.LibraryToFilter.LoadFolderAsync(dialog.SelectedPath);

                    _IsLoading = false;
                    CommandManager.InvalidateRequerySuggested();
                }
                else
                {
                    Library.LibraryToFilter.LoadFolder(dialog.SelectedPath);
                }
                EventHandler handler = LoadedFolder;
                if (handler != null)
                    handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Virtual so that a derived control can add conditions. The base version blocks loading
        /// only while an asynchronous load is running.
        /// </summary>
        protected virtual bool CanLoadFolder(object param)
        {
            return !_IsLoading;
        }
        #endregion

        /// <summary>
        /// Does nothing when the sender is not this control type or the new Library is null. In
        /// that case the previous subscription, prompt texts and bindings are left as they were.
        /// </summary>
        private static void LibraryChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GenericLibraryControl c = sender as GenericLibraryControl;
            if (c != null && c.Library != null)
            {
                if (c.Library.LibraryObjectType != null)
                {
                    // Each public property of the library's object type that carries
                    // DisplayInformationAttribute supplies a prompt text for one combo box. The
                    // match is the attribute's Level minus NumLevelsSelectedFromCode: 0 is the
                    // entry combo, 1 the type combo and 2 the subtype combo. Example: with
                    // NumLevelsSelectedFromCode 1, a property at Level 2 sets SelectTypeText. If
                    // several properties share a level, the last one enumerated wins.
                    IEnumerable<PropertyInfo> infos = c.Library.LibraryObjectType.GetProperties().Where(p => Attribute.IsDefined(p, typeof(DisplayInformationAttribute)));
                    foreach (var info in infos)
                    {
                        var att = (DisplayInformationAttribute)info.GetCustomAttribute(typeof(DisplayInformationAttribute), false);
                        // The translation key is built from the runtime type name of
                        // LibraryToFilter plus ".Select." plus the property name. When there is no
                        // LibraryToFilter, or that key has no translation, the generic
                        // GenericLibraryControl text is used.
                        string lib = c.Library.LibraryToFilter != null ? c.Library.LibraryToFilter.GetType().Name : null;
                        string output = "";
                        if (att.Level == c.NumLevelsSelectedFromCode)
                            c.SelectEntryText = (lib != null && ConfigBase.Translation.TryTranslate(lib + ".Select." + info.Name, ref output)) ? output : ConfigBase.Translation["GenericLibraryControl.SelectEntry"];
                        if (att.Level == 1 + c.NumLevelsSelectedFromCode)
                            c.SelectTypeText = (lib != null && ConfigBase.Translation.TryTranslate(lib + ".Select." + info.Name, ref output)) ? output : ConfigBase.Translation["GenericLibraryControl.SelectType"];
                        if (att.Level == 2 + c.NumLevelsSelectedFromCode)
                            c.SelectSubtypeText = (lib != null && ConfigBase.Translation.TryTranslate(lib + ".Select." + info.Name, ref output)) ? output : ConfigBase.Translation["GenericLibraryControl.SelectSubtype"];
                    }
                }

                // Unsubscribes from the previous library before subscribing to the new one.
                // Otherwise the old library would keep raising SelectionChanged on this control,
                // and setting the same library again would attach the handler twice.
                if (c._oldLibrary != null)
                    c._oldLibrary.SelectionChangedAndEventsProcessed -= c.Library_SelectionChanged;
                c.Library.SelectionChangedAndEventsProcessed += c.Library_SelectionChanged;
                c._oldLibrary = c.Library;
                GenericLibraryControl.ResetBindings(sender as GenericLibraryControl);
                // If the new library already has a selected object, SelectionChanged is raised at
                // once so listeners see the existing selection without waiting for the library to
                // change.
                if (c.Library != null && c.Library.SelectedObject != null)
                {
                    c.Library_SelectionChanged(c, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Re-raises the library's event with this control as the sender, so subscribers never
        /// receive the library object itself.
        /// </summary>
        private void Library_SelectionChanged(object sender, EventArgs e)
        {
            EventHandler handler = SelectionChanged;
            if (handler != null)
                handler(this, new EventArgs());
        }

        /// <summary>
        /// Forwards a combo box's drop-down opening as this control's DropDownOpened event.
        /// </summary>
        private void cbbCompareType_DropDownOpened(object sender, EventArgs e)
        {
            EventHandler handler = DropDownOpened;
            if (handler != null)
                handler(this, new EventArgs());
        }

        /// <summary>
        /// Forwards a combo box's drop-down closing as this control's DropDownClosed event.
        /// </summary>
        private void cbb_DropDownClosed(object sender, EventArgs e)
        {
            EventHandler handler = DropDownClosed;
            if (handler != null)
                handler(this, new EventArgs());
        }
    }

    /// <summary>
    /// Attribute for properties only, carrying one integer level that is fixed by the constructor;
    /// the private setter keeps it read-only after construction.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OnlyDefineInLevelAttribute : Attribute
    {
        public OnlyDefineInLevelAttribute(int level)
        {
            Level = level;
        }

        public int Level { get; private set; }
    }
}
