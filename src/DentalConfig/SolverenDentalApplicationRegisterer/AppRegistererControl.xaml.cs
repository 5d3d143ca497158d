/*
 * A WPF control that lists extensions as check boxes, shows which ones are already linked to the
 * executable, and applies or reverts the user's changes through AppRegisterer. Each item's tick
 * comes from ContainsProgram2FileExtMapping, refreshed whenever Extensions or ProgramGroupName is
 * set. Every tick or untick raises a per-item counter. Apply acts only on items whose counter is
 * above zero: it unregisters the unticked ones one by one and registers the ticked ones in a
 * single Register call. Apply and Cancel both end by raising ButtonClicked with the button and the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections;
using System.Collections.Specialized;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// Interaction logic for AppRegistererControl.xaml
    /// </summary>
    public partial class AppRegistererControl : UserControl
    {
        /// <summary>
        /// These are registered as attached properties but used as ordinary dependency properties
        /// of the control. The two visibility properties are bound in the XAML through DataContext
        /// = this.
        /// </summary>
        public static readonly DependencyProperty IsHelperButtonVisibleProperty = DependencyProperty.RegisterAttached("IsHelperButtonVisible", typeof(bool), typeof(AppRegistererControl));
        public static readonly DependencyProperty IsActionsPanelVisibleProperty = DependencyProperty.RegisterAttached("IsActionsPanelVisible", typeof(bool), typeof(AppRegistererControl));
        public static readonly DependencyProperty ExecutablePathProperty = DependencyProperty.RegisterAttached("ExecutablePath", typeof(string), typeof(AppRegistererControl));


        private ObservableCollection<ExtensionItem> _availableExtensionObjects;

        // key = item, value = click-count
        private Dictionary<ExtensionItem, int> _extensionItemClickCount = new Dictionary<ExtensionItem, int>();
        /// <summary>
        /// True when at least one item has been toggled since the list was last loaded or replaced.
        /// Apply and Cancel do not reset the counters.
        /// </summary>
        public bool WasModifiedByUser
        {
            get
            {
                return _extensionItemClickCount.Count(pair => pair.Value > 0) > 0;
            }
        }

        private List<ExtensionItem> GetUserModifiedExtension()
        {
            // The counter tallies toggles rather than net change. An item ticked and then unticked
            // again (count 2) is still returned, and Apply acts on it according to its current
            // state.
            return _availableExtensionObjects.Where(item => _extensionItemClickCount.ContainsKey(item) && _extensionItemClickCount[item] > 0).ToList();
        }




        public ObservableCollection<ExtensionItem> AvailableExtensionObjects
        {
            get
            {
                return _availableExtensionObjects;
            }
            // Replacing the collection resets all counters and gives every new item a counter of
            // zero. It also moves the CollectionChanged subscription from the old collection to
            // the new one.
            set
            {
                // no user modifications anymore
                // because we got a new (changed) list of extension-items
                _extensionItemClickCount.Clear();

                if (_availableExtensionObjects != null)
                    _availableExtensionObjects.CollectionChanged -= _availableExtensionObjects_CollectionChanged;

                _availableExtensionObjects = value;

                foreach (var item in _availableExtensionObjects)
                    _extensionItemClickCount.Add(item, 0);

                if (_availableExtensionObjects != null)
                    _availableExtensionObjects.CollectionChanged += _availableExtensionObjects_CollectionChanged;
            }
        }


        void _availableExtensionObjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs on every change to the list: a third item makes Select all and Clear all
            // visible, and dropping back to two hides them.
            IsHelperButtonVisible = (_availableExtensionObjects.Count > 2);
        }

        public bool IsHelperButtonVisible
        {
            get { return (bool)GetValue(IsHelperButtonVisibleProperty); }
            set { SetValue(IsHelperButtonVisibleProperty, value); }
        }

        public bool IsActionsPanelVisible
        {
            get { return (bool)GetValue(IsActionsPanelVisibleProperty); }
            set { SetValue(IsActionsPanelVisibleProperty, value); }
        }
        public event ButtonClickedEventHandler ButtonClicked;

        public AppRegistererControl()
        {
            // The collection must exist before the Extensions setter or the bindings use it. The
            // property raises no change notification, so the ListBox only sees the collection that
            // is present when DataContext is assigned.
            AvailableExtensionObjects = new ObservableCollection<ExtensionItem>();
            IsActionsPanelVisible = true;
            InitializeComponent();
            DataContext = this;
        }
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
        }

        public AppRegistererControl(List<string> extensions, string programGroupName, string executablePath) : this()
        {
            // ProgramGroupName is set last because its setter refreshes the ticks, so that final
            // refresh sees both the group and the executable path.
            Extensions = extensions;
            ExecutablePath = executablePath;
            ProgramGroupName = programGroupName;
        }

        public AppRegistererControl(List<string> extensions, string programGroupName, string executablePath, bool isActionsPanelVisible) : this(extensions, programGroupName, executablePath)
        {
            IsActionsPanelVisible = isActionsPanelVisible;
        }

        private IList<string> _extensions;
        public IList<string> Extensions
        {
            get
            {
                return _extensions;
            }
            set
            {
                _extensions = value;
                // Rebuilds the items from the names and clears the counters; new items get counter
                // entries only on their first toggle. A null list leaves the control empty.
                _availableExtensionObjects.Clear();
                _extensionItemClickCount.Clear();
                if (value != null)
                {
                    foreach (string item in _extensions)
                        _availableExtensionObjects.Add(new ExtensionItem() { Name = item });

                    UpdateCheckedState();
                }
            }
        }

        public IList<string> CheckedExtensionsNames
        {
            get
            {
                // Reflects the current ticks, including unapplied ones, not what is stored in the
                // registry.
                var checkedNames = from o in AvailableExtensionObjects
                                   where o.IsChecked
                                   select o.Name;

                return checkedNames.ToList<string>();
            }
        }



        private void UpdateCheckedState()
        {
            foreach (var item in AvailableExtensionObjects)
            {
                // Reads the registry for each item, overwriting any unapplied ticks with what is
                // linked for this group and executable right now.
                var isRegistered = AppRegisterer.ContainsProgram2FileExtMapping(item.Name, ProgramGroupName, ExecutablePath);
                item.IsChecked = isRegistered;
            }
        }

        private string _programGroupName = "";
        public string ProgramGroupName
        {
            get { return _programGroupName; }
            set
            {
                _programGroupName = value;
                UpdateCheckedState();
            }
        }

        public string ExecutablePath
        {
            get { return (string)GetValue(ExecutablePathProperty); }
            set { SetValue(ExecutablePathProperty, value); }
        }

        public void Apply(bool onlyIfModifiedByUser)
        {
            // With onlyIfModifiedByUser set and no item toggled, nothing is written and no
            // ButtonClicked event is raised.
            if (onlyIfModifiedByUser && WasModifiedByUser == false)
                return;

            bApply_Click(null, null);
        }

        public void Cancel()
        {
            bCancel_Click(null, null);
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            List<string> checkedItems = new List<string>();
            List<string> uncheckedItems = new List<string>();

            // Unticked items are unregistered immediately, one at a time, and their results do not
            // affect the reported success.
            foreach (var item in GetUserModifiedExtension())
            {
                if (item.IsChecked)
                    checkedItems.Add(item.Name);
                else
                {
                    uncheckedItems.Add(item.Name);
                    AppRegisterer.UnregisterSingle(item.Name, ProgramGroupName);
                }
            }

            // Register runs even when nothing was ticked, rewriting the program group.
            // appliedSuccessfully is false if the group or any ticked extension failed.
            bool appliedSuccessfully = AppRegisterer.Register(checkedItems, ExecutablePath, ProgramGroupName);

            // fire click
            OnButtonClicked(new AppRegistererEventArgs(AppRegistererButtons.Apply, appliedSuccessfully));
        }

        /// <summary>
        /// Reverting re-reads the registry; this method leaves the click counters unchanged, and
        /// Cancel always reports ChangesApplied as false.
        /// </summary>
        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            // revert all changes that the user made in GUI
            UpdateCheckedState();

            OnButtonClicked(new AppRegistererEventArgs(AppRegistererButtons.Cancel, false));
        }

        private void bSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in AvailableExtensionObjects)
            {
                if (item.IsChecked == false)
                {
                    item.IsChecked = true;

                    // Only items whose state actually changes are counted, so Select all on a
                    // fully ticked list marks nothing as modified.
                    UpdateModifiedExtensionsTable(item);
                }
            }
        }

        private void bClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in AvailableExtensionObjects)
            {
                if (item.IsChecked == true)
                {
                    item.IsChecked = false;

                    UpdateModifiedExtensionsTable(item);
                }
            }
        }

        protected void OnButtonClicked(AppRegistererEventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(e);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                CheckBox cb = sender as CheckBox;
                if (cb.DataContext is ExtensionItem)
                {
                    // The item comes from the check box's DataContext, which the ListBox template
                    // sets to the bound ExtensionItem; other senders are ignored.
                    UpdateModifiedExtensionsTable(cb.DataContext as ExtensionItem);
                }
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                CheckBox cb = sender as CheckBox;
                if (cb.DataContext is ExtensionItem)
                {
                    UpdateModifiedExtensionsTable(cb.DataContext as ExtensionItem);
                }
            }
        }

        /// <summary>
        /// Entries are created on demand because items added through Extensions start without a
        /// counter entry.
        /// </summary>
        private void UpdateModifiedExtensionsTable(ExtensionItem ei)
        {
            // create entry if it's the first time
            if (!_extensionItemClickCount.ContainsKey(ei))
            {
                _extensionItemClickCount.Add(ei, 0);
            }

            // increment click count
            _extensionItemClickCount[ei] = _extensionItemClickCount[ei] + 1;
        }


    }
}
