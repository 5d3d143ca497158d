/*
 * Shows a modal dialog with a description, a list of options and the selection strings handed to
 * the base dialog. It then returns the pressed result and the chosen option or options. All static
 * Show overloads lead into the five-argument one, which logs in auto-run mode, moves the work to
 * the UI thread and blocks until the dialog closes. MultiMessageBoxWithOptionsWindow builds the
 * option list and optional check boxes into the base dialog. When a button is pressed it records
 * the selection, and it refuses buttons that need a selection while none is made. The moveable
 * subclass leaves out the check boxes, restyles the frame and lets the user drag the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DentalConfig
{
    public class MultiMessageBoxWithOptionsMoveable
    {
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections)
        {
            return Show<T>(description, null, optionsSettings, selections, null);
        }

        /// <summary>
        /// Passes no owner; the array binds to the params overload below.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, params string[] selections)
        {
            return Show<T>(description, null, optionsSettings, selections);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, params string[] selections)
        {
            var selectionList = new List<string>(selections);
            // Only one trailing null is removed; when a debugger is attached, a message about it
            // is also shown.
            if (selectionList.Count > 0 && selectionList[selectionList.Count - 1] == null)
            {
                if (Debugger.IsAttached)
                {
                    SolverenMessageBox.Show("Developer, please fix your code (dont add null as last string)");
                }
                selectionList.RemoveAt(selectionList.Count - 1);
            }
            return Show<T>(description, owner, optionsSettings, selectionList, null);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections, Point? StartupLocationOrNullForDefault)
        {
            // In auto-run mode the description and the selections, one per line, are logged before
            // the dialog opens.
            if (ConfigBase.ApplicationSettings.AutoRun)
            {
                var sb = new StringBuilder();
                selections.ForEach(s => sb.AppendLine(s));
                MessageBoxUtils.LogShowMsgBox("MultiMessageBoxWithOptionsMoveable", true, new[] { description, sb.ToString() });
            }

            // Dispatcher.CurrentDispatcher is the calling thread's dispatcher, so this branch runs
            // off the UI thread. The call is re-posted to the UI dispatcher, and the caller blocks
            // in Wait until the dialog has closed there and returned its result.
            if (Dispatcher.CurrentDispatcher != Application.Current.Dispatcher)
            {
                DispatcherOperation operation = Application.Current.Dispatcher.BeginInvoke(
                    new Func<string, Window, MultiMessageBoxOptionsSettings<T>, List<string>, Point?, MultiMessageBoxWithOptionsResult<T>>(Show<T>),
                    description, owner, optionsSettings, selections, StartupLocationOrNullForDefault);
                operation.Wait();
                return (MultiMessageBoxWithOptionsResult<T>)operation.Result;
            }

            SolverenMessageBox.EnsureVisibleOwner(ref owner);
            var window = new MultiMessageBoxWithOptionsMoveableWindow<T>(description, selections, optionsSettings);
            window.StartupLocationOrNullForDefault = StartupLocationOrNullForDefault;
            window.Owner = owner;
            // ShowDialog blocks until the window closes; the result values are then read from the
            // closed window.
            window.ShowDialog();
            return new MultiMessageBoxWithOptionsResult<T>(window.Result, window.SelectedOption, window.SelectedOptions, null);
        }
    }

    /// <summary>
    /// Adds to the base dialog a list of options of type T, shown in a group box, and optional
    /// check boxes, and captures the user's choices when a button is pressed.
    /// </summary>
    public class MultiMessageBoxWithOptionsWindow<T> : MultiMessageBoxWindow
    {
        private ListView _optionSelector;
        private List<CheckBox> _booleanOptionSelector;
        private GroupBox _gb;
        public List<T> SelectedOptions;
        /// <summary>
        /// Created only when check boxes are given. OnButtonClicked adds one value per check box,
        /// in construction order, and counts unchecked or indeterminate boxes as false.
        /// </summary>
        public List<bool> _selectedBooleans;
        private List<int> _optionSelectionRequiredChecker;
        private MultiMessageBoxOptionsSettings<T> _optionSettings;

        private List<T> Options { get; set; }

        public T SelectedOption = default(T);

        public MultiMessageBoxWithOptionsWindow(string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null)
            : base(description, selectionKeywords)
        {
            _optionSettings = optionSettings;
            Options = optionSettings.Options;
            // Result ids that may only be confirmed while an option is selected.
            _optionSelectionRequiredChecker = optionSettings.MessageBoxButtonIdsRequiringUserSelection;

            if (boolCheckboxes != null)
            {
                foreach (string text in boolCheckboxes)
                {
                    var checkBox = new CheckBox();
                    checkBox.IsEnabled = true;
                    // Every check box starts ticked; a box with empty text is still created and
                    // tracked but collapsed.
                    checkBox.IsChecked = true;
                    checkBox.Content = text;
                    checkBox.ToolTip = text;
                    checkBox.FontSize = 11;
                    checkBox.Margin = new Thickness(0, 0, 0, 10);
                    checkBox.Unchecked += cb_Unchecked;
                    checkBox.Checked += cb_Checked;
                    if (_booleanOptionSelector == null)
                        _booleanOptionSelector = new List<CheckBox>();
                    if (_selectedBooleans == null)
                        _selectedBooleans = new List<bool>();
                    _booleanOptionSelector.Add(checkBox);
                    if (text == "")
                        checkBox.Visibility = Visibility.Collapsed;
                }
            }

            _optionSelector = new ListView();
            var plainViewStyle = this.TryFindResource("PlainView") as Style;
            if (plainViewStyle != null)
                _optionSelector.Style = plainViewStyle;

            _optionSelector.View = new PlainView();
            // A NaN height lets the list size itself to its items, up to the MaxHeight of 250.
            _optionSelector.Height = double.NaN;
            _optionSelector.MaxHeight = 250;
            _optionSelector.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            if (optionSettings.ItemPresentationTemplate != null)
                _optionSelector.ItemTemplate = optionSettings.ItemPresentationTemplate;
            _optionSelector.ItemsSource = Options;
            _optionSelector.Margin = new Thickness(-5, 0, -5, 0);
            if (optionSettings.ItemsPanelTemplate != null)
                _optionSelector.ItemsPanel = optionSettings.ItemsPanelTemplate;
            if (optionSettings.ItemContainerStyle != null)
                _optionSelector.ItemContainerStyle = optionSettings.ItemContainerStyle;

            _gb = new GroupBox { Header = ConfigBase.Translation[optionSettings.OptionHeader] };
            _gb.Content = _optionSelector;
            _gb.Margin = new Thickness(0, 0, 0, 20);
            _gb.Padding = new Thickness(0);

            int insertIndex = 0;
            // The option group box is added only when there are no check boxes or just one; with
            // two or more, only the check boxes are added.
            if (_booleanOptionSelector == null || _booleanOptionSelector.Count <= 1)
            {
                ItemContainer.Children.Insert(insertIndex, _gb);
                insertIndex++;
            }
            if (_booleanOptionSelector != null)
            {
                foreach (CheckBox checkBox in _booleanOptionSelector)
                {
                    // Inserted one after the other, so the boxes keep the caller's order.
                    ItemContainer.Children.Insert(insertIndex++, checkBox);
                }
            }

            VisualTreeConfigurator.Walk(this);

            // In presentation-only mode the list keeps its default selection mode, and no
            // selection or double-click handlers are attached.
            if (!optionSettings.PresentationOnly)
            {
                _optionSelector.SelectionMode = optionSettings.AllowMultipleSelection ? SelectionMode.Extended : SelectionMode.Single;
                _optionSelector.SelectionChanged += _optionSelector_SelectionChanged;
                _optionSelector.MouseDoubleClick += _optionSelector_MouseDoubleClick;
            }
            ContentRendered += MultiMessageBoxWithOptionsWindow_ContentRendered;
        }

        private void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            checkedChanged();
        }

        private void cb_Checked(object sender, RoutedEventArgs e)
        {
            checkedChanged();
        }

        private void checkedChanged()
        {
            Button firstButton = GetButtonById(0);
            if (firstButton == null || _booleanOptionSelector == null)
                return;
            // Button 0 stays visible while any box is ticked or indeterminate and collapses once
            // all are unticked.
            firstButton.Visibility = _booleanOptionSelector.Any(cb => cb.IsChecked ?? true) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the list. Only a double click that
        /// lands inside a row finishes the dialog with the default button; Result is set before
        /// that test.
        /// </summary>
        private void _optionSelector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Result = DefaultButtonPosition;
            var element = (UIElement)_optionSelector.InputHitTest(e.GetPosition(_optionSelector));
            while (element != _optionSelector && element != null)
            {
                if (element is ListViewItem)
                {
                    FinishDialog(DefaultButton);
                    return;
                }
                element = (UIElement)VisualTreeHelper.GetParent(element);
            }
        }

        private void _optionSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ActivateDeactiveDependentButtons();
            var listView = sender as ListView;
            if (listView == null)
                return;
            // Undoes a change that only removes items. In single mode, ctrl-clicking the selected
            // row gives 0 added and 1 removed, and that row is selected again. Setting
            // SelectedItem raises this event once more, which reruns the button update.
            if (e.AddedItems.Count < e.RemovedItems.Count)
            {
                listView.SelectedItem = e.RemovedItems[0];
            }
        }

        /// <summary>
        /// Acts only when the settings ask for it; then each listed button is enabled just while at
        /// least one item is selected.
        /// </summary>
        private void ActivateDeactiveDependentButtons()
        {
            if (_optionSettings != null && _optionSettings.DisableButtonRequiringUserSelectionWhenNoSelection && _optionSettings.MessageBoxButtonIdsRequiringUserSelection != null)
            {
                bool hasSelection = _optionSelector.SelectedItems != null && _optionSelector.SelectedItems.Count > 0;
                foreach (int buttonId in _optionSettings.MessageBoxButtonIdsRequiringUserSelection)
                {
                    Button button = GetButtonById(buttonId);
                    if (button != null)
                        button.IsEnabled = hasSelection;
                }
            }
        }

        private void MultiMessageBoxWithOptionsWindow_ContentRendered(object sender, EventArgs e)
        {
            Activate();
            this.Focus();
            // Done after rendering because ActualWidth is known only once layout has run.
            _gb.Width = DefaultButton.ActualWidth;
            if (_optionSettings != null)
                _optionSelector.SelectedItem = _optionSettings.UseAsDefaultValue;
            ActivateDeactiveDependentButtons();
            VisualTreeConfigurator.Walk(this);
        }

        protected override bool OnButtonClicked(Button button)
        {
            base.OnButtonClicked(button);
            // The selection is read before the required-selection check, so it is stored even when
            // the press is refused.
            SelectedOption = _optionSelector.SelectedItem is T t ? t : default(T);
            SelectedOptions = _optionSelector.SelectedItems == null ? null : _optionSelector.SelectedItems.Cast<T>().ToList();
            int selectedIndex = _optionSelector.SelectedIndex;
            // When the pressed result id is listed as needing a selection and nothing is selected,
            // a translated message is shown. False is then returned before any check box values
            // are recorded.
            if (_optionSelectionRequiredChecker != null && _optionSelectionRequiredChecker.Contains(Result) && selectedIndex == -1)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["MultiMessageBoxWithOptions.SelectionRequired"]);
                return false;
            }
            if (_booleanOptionSelector != null)
            {
                foreach (CheckBox checkBox in _booleanOptionSelector)
                {
                    if (_selectedBooleans != null)
                        _selectedBooleans.Add(checkBox.IsChecked ?? false);
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Same options dialog, shown with a plain bordered frame that the user can drag.
    /// </summary>
    public class MultiMessageBoxWithOptionsMoveableWindow<T> : MultiMessageBoxWithOptionsWindow<T>
    {
        public MultiMessageBoxWithOptionsMoveableWindow(string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings)
            : base(description, selectionKeywords, optionSettings, null)
        {
            UpdateGuiStyle();
        }

        private void UpdateGuiStyle()
        {
            // Forces the normal window state once the window has loaded.
            this.Loaded += (s, args) => { WindowState = WindowState.Normal; };
            ContentGrid.Margin = new Thickness(20);
            // Caps the content height at mainBorder's actual height.
            ContentGrid.SetBinding(FrameworkElement.MaxHeightProperty, new Binding { ElementName = "mainBorder", Path = new PropertyPath("ActualHeight") });
            var background = this.TryFindResource("Background1Brush") as Brush;
            // Falls back to a fixed colour when the Background1Brush resource is missing.
            mainBorder.Background = background ?? new SolidColorBrush(Color.FromArgb(255, 251, 250, 255));
            // Set in the constructor because WPF allows AllowsTransparency to change only before
            // the window is shown.
            AllowsTransparency = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            topRow.Visibility = Visibility.Collapsed;
            bottomRow.Visibility = Visibility.Collapsed;
            mainBorder.BorderThickness = new Thickness(2);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove requires the left button to be held down, which it is inside this handler;
            // pressing anywhere that raises this event starts dragging the window.
            DragMove();
        }

        /// <summary>
        /// Tells the base dialog that this window can be moved.
        /// </summary>
        public override bool IsMoveable
        {
            get { return true; }
        }
    }
}
