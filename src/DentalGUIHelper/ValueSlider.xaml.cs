using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DentalConfig;
using System.Xml.Linq;
using DentalConfig.Utils;
using System.Windows.Threading;

namespace DentalGUIHelper
{
    public partial class ValueSlider : UserControl, INotifyPropertyChanged, IValueSlider
    {
        /// <summary>
        /// Fields are set before InitializeComponent, because the markup wires slider and text box
        /// handlers that read them once components exist, and the static commands must exist before
        /// the markup resolves them.
        /// </summary>
        public ValueSlider()
        {
            // These step counts set the smallest allowed step: the SmallChange and LargeChange
            // getters never return less than the range divided by these numbers.
            SmallChangeMaxSteps = ConfigBase.ApplicationSettings.ValueSliderSmallChangeMaxSteps;
            LargeChangeMaxSteps = ConfigBase.ApplicationSettings.ValueSliderLargeChangeMaxSteps;

            _DecimalsAllowedIncreaseFromUserData = 1;
            DecimalsRequiredToRepresentUserInputData = null;
            decimalsRound = 2;

            // Any delegate may replace the default message box; ShowMinMaxErrorMessageBox checks
            // for null, so setting it to null silences all limit and format warnings of this
            // instance.
            ValueSliderShowMinMaxErrorMessageBoxHandler = ShowMinMaxErrorMessageBoxDefaultImplementation;
            // Milliseconds used for deferred change notifications; it is read when the timer is
            // first created and again by every tick's elapsed-time check.
            IfValueChangedRaisedByTimerToAvoidInputLagInterval = 200;
            IfValueChangedRaisedByTimerUseWaitCursor = true;

            _PendingValueChangedRaisedByTimerToAvoidInputLag = null;

            // The markup reads the command properties through x:Static while InitializeComponent
            // loads it, so the static commands must be created first or the bindings would receive
            // null.
            InitCommands();

            InitializeComponent();

            {
                // Hooks ValueSliderCoerceValueCallback into the descriptor of the range Value
                // property as its designer coerce callback; the same static callback is also
                // called directly by ValueIsMinimumAlmostReached and ValueIsMaximumAlmostReached.
                DependencyPropertyDescriptor dependencyPropertyDescriptor = DependencyPropertyDescriptor
                .FromProperty(RangeBase.ValueProperty, typeof(ValueSlider));
                dependencyPropertyDescriptor.DesignerCoerceValueCallback = ValueSliderCoerceValueCallback;
            }


            // In the designer the constructor stops here: no saved values are loaded, no wheel,
            // load or unload handlers are attached and the thumb is not hooked.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // _savedValues is static, so only the first instance in the process reads the XML file
            // and every later instance shares that dictionary.
            if (_savedValues == null)
                LoadSavedValues();

            // The control-level wheel handler steps the value while the control or its slider has
            // focus, or always when AllowMouseWheelWithoutFocus is set.
            PreviewMouseWheel += ValueSlider_MouseWheel;

            Focusable = true;
            // Width measurement in UpdateTicks needs a visible text box, so it is repeated
            // whenever the text box's visibility changes.
            tbValue.IsVisibleChanged += textBox1_IsVisibleChanged;
            Loaded += ValueSlider_Loaded;
            Unloaded += UserControl_Unloaded;

            // Decides which expand and cut entries the control's context menu shows, or suppresses
            // the menu.
            ContextMenuOpening += OnContextMenuOpening;

            // WPF BUG: Slider Does not Invoke Thumb events #827255
            // https://connect.microsoft.com/VisualStudio/feedback/details/827255/wpf-bug-slider-does-not-invoke-thumb-events
            slider1.ApplyTemplate();
            // The template is applied explicitly so that PART_Track can be found already in the
            // constructor; if the template has no track or thumb, the drag events are never raised
            // and ThumbIsDragging stays false.
            Track track = slider1.Template.FindName("PART_Track", slider1) as Track;
            if (track != null && track.Thumb != null)
            {
                // Entering the thumb with the left button already pressed turns into a synthetic
                // button press, so a drag can begin on that thumb.
                track.Thumb.MouseEnter += OnThumbMouseEnter;
                track.Thumb.DragStarted += Thumb_DragStarted;
                track.Thumb.DragCompleted += Thumb_DragCompleted;
                Track = track;
            }
        }

        #region CommandBindings

        /// <summary>
        /// Page Down steps one LargeChange downwards through the same path as the buttons, so Ctrl
        /// and Shift still scale the step.
        /// </summary>
        void CommandBindingPageDown_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            double change = LargeChange;
            this.SetValueAccordingToChangeStep(change, -1, true);
        }

        void CommandBindingPageUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            double change = LargeChange;
            this.SetValueAccordingToChangeStep(change, 1, true);
        }

        /// <summary>
        /// When the text box has focus and the parameter is an element whose type is not the text
        /// box's inner view (matched by the type name in _TextBoxContentPresenter), the typed text
        /// is applied and the popup closed as if focus had left; focus itself is not moved.
        /// </summary>
        void CommandBindingWindowPreviewMouseDown_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (tbValue != null)
                if (tbValue.IsKeyboardFocused || tbValue.IsFocused)
                {
                    if (e.Parameter != null && e.Parameter is FrameworkElement && (e.Parameter as FrameworkElement).GetType().Name != _TextBoxContentPresenter)
                    {
                        // "lose focus"
                        textBox1_LostFocus(sender, e);
                    }
                }
        }

        #region reset textbox autocomplete list values

        /// <summary>
        /// Clears the visible list and drops the whole entry of this context from the shared
        /// dictionary; the XML file changes only on the next SaveStoredValues call.
        /// </summary>
        void CommandBindingResetAutoComplete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_savedValues == null)
                return;
            myListBox.Items.Clear();
            RemoveAutoCompleteValue();
        }

        /// <summary>
        /// The reset command is enabled only when this context has at least one stored value.
        /// </summary>
        void CommandBindingResetAutoComplete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_savedValues == null || string.IsNullOrEmpty(AutoCompleteContext) || !_savedValues.ContainsKey(AutoCompleteContext))
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = _savedValues[AutoCompleteContext].Count > 0;
        }
        #endregion
        #endregion


        public event SliderDragStartedEventHandler SliderDragStarted;
        public event SliderDragCompletedEventHandler SliderDragCompleted;

        /// <summary>
        /// Forwards the thumb's drag-completed event unchanged, with the thumb as sender.
        /// </summary>
        protected void Thumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (SliderDragCompleted != null)
                SliderDragCompleted(sender, e);
        }

        protected void Thumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            if (SliderDragStarted != null)
                SliderDragStarted(sender, e);
        }

        /// <summary>
        /// Reports false whenever no track or thumb was found in the constructor.
        /// </summary>
        public bool ThumbIsDragging
        {
            get
            {
                if (Track == null || Track.Thumb == null)
                    return false;
                return Track.Thumb.IsDragging;
            }
        }

        /// <summary>
        /// Walks up the visual tree from d to the enclosing ValueSlider and leaves o untouched when
        /// none is found, when a text converter is set, or before the user has changed the value.
        /// Otherwise it rounds o to the display decimals and snaps to the exact bound when rounding
        /// reaches it: with Decimals 1 and MinSlider 0.04, the rounded minimum is 0.0, so o = 0.02
        /// rounds to 0.0 and 0.04 is returned.
        /// </summary>
        private static object ValueSliderCoerceValueCallback(DependencyObject d, object o)
        {
            ValueSlider valueSlider = FindParent(d);
            if (valueSlider == null)
                return o;

            if (valueSlider.ValueConverterForTextBox != null)
                return o;

            if (!valueSlider.UserChangedValue)
                return o;

            // The decimal count is the larger of Decimals and the extra decimals recorded from
            // user input, the same count the text box uses; o must hold a boxed double.
            var value = Math.Round((double)o, Math.Max(valueSlider.Decimals, valueSlider.DecimalsRequiredToRepresentUserInputData.GetValueOrDefault(0)));
            var valueSliderMinSlider = Math.Round(valueSlider.MinSlider, Math.Max(valueSlider.Decimals, valueSlider.DecimalsRequiredToRepresentUserInputData.GetValueOrDefault(0)));
            var valueSliderMaxSlider = Math.Round(valueSlider.MaxSlider, Math.Max(valueSlider.Decimals, valueSlider.DecimalsRequiredToRepresentUserInputData.GetValueOrDefault(0)));
            // Compares the unrounded o against the rounded bound but the rounded value against it,
            // so only values that rounding pushes onto or past a bound are replaced by that exact
            // bound.
            if ((double)o >= valueSliderMinSlider && value <= valueSliderMinSlider)
                value = valueSlider.MinSlider;
            else if ((double)o <= valueSliderMaxSlider && value >= valueSliderMaxSlider)
                value = valueSlider.MaxSlider;
            return value;
        }

        /// <summary>
        /// Starts at the parent of child, so child itself is never returned, and recurses until a
        /// ValueSlider or the root of the visual tree is reached.
        /// </summary>
        private static ValueSlider FindParent(DependencyObject child)
        {
            // Get the parent element
            
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // Exit if the parent does not exist
            if (parentObject == null) return null;

            // if the parent is what you are looking for
            // return the result
            if (parentObject is ValueSlider parent)
            {
                return parent;
            }

            // Try again for the next parent up the chain
            return FindParent(parentObject);
        }

        /// <summary>
        /// Runs on every load, not only the first: it sets menu icons, copies a positive MinWidth
        /// as the width floor, refreshes text, colour, steps and the recent-value list, and in
        /// user-changeable mode takes the current bounds as the reset bounds.
        /// </summary>
        private void ValueSlider_Loaded(object sender, RoutedEventArgs e)
        {
            VisualTreeConfigurator.Walk(ContextMenu);
            menuItemExpandReset.Icon = new Image { Source = (ImageSource)ConfigBase.Icon["ValueSlider_ExpandReset"], Width = 16, Height = 16 };
            menuItemCutLow.Icon = new Image { Source = (ImageSource)ConfigBase.Icon["ValueSlider_CutLeft"], Width = 16, Height = 16 };
            menuItemCutHigh.Icon = new Image { Source = (ImageSource)ConfigBase.Icon["ValueSlider_CutRight"], Width = 16, Height = 16 };
            menuItemExpandLow.Icon = new Image { Source = (ImageSource)ConfigBase.Icon["ValueSlider_ExpandLeft"], Width = 16, Height = 16 };
            menuItemExpandHigh.Icon = new Image { Source = (ImageSource)ConfigBase.Icon["ValueSlider_ExpandRight"], Width = 16, Height = 16 };

            // MinWidthOnInit is the lower limit for the text box width computed in UpdateTicks.
            if (MinWidth > 0)
                MinWidthOnInit = MinWidth;

            // _isInitialized makes the default value be taken only at the first load; later loads
            // keep it, and it also enables width measurement in UpdateTicks.
            if (!_isInitialized)
            {
                if (DefaultValue == null && Value != null)
                    DefaultValue = ValueInternalNotRounded;
                _isInitialized = true;
            }

            // An empty text box passes NaN as the new value so UpdateSliderValue keeps the text
            // empty; raiseEventChanged is false, so loading never raises ValueChanged.
            if (!IsEmptyTextbox)
                UpdateSliderValue(new RoutedPropertyChangedEventArgs<double>(slider1.Value, slider1.Value), false);
            else
                UpdateSliderValue(new RoutedPropertyChangedEventArgs<double>(slider1.Value, double.NaN), false);

            // Background colour is set from the current value before any user change.
            AjustSliderColor(Value);
            UpdateTicks();
            UpdateAutoCompleteList();

            // In user-changeable mode the bounds present at load become the target of the expand
            // reset item, and absolute limits left unset fall back to those bounds, which then
            // cannot be widened beyond.
            if (MinMaxChangeableByUser)
            {
                _defaultMin = MinSlider;
                _defaultMax = MaxSlider;
                if (double.IsNaN(AbsoluteMin))
                    AbsoluteMin = MinSlider;
                if (double.IsNaN(AbsoluteMax))
                    AbsoluteMax = MaxSlider;
            }
            // The field is cleared directly, so the Value getter returns the raw slider value and
            // the coerce callback does nothing until the user acts.
            _UserChangedValue = false;
        }

        #region valueslider commit state

        /// <summary>
        /// Copies only the fields of the state that hold a value: NaN bounds, null value, unit,
        /// description and default, and -1 for decimals or small change are skipped. Limits and
        /// bounds are written before Value, so the value is checked against the final bounds; with
        /// SuppressEventChanged a lock token keeps slider1_ValueChanged silent until the end.
        /// </summary>
        public void CommitState(ValueSliderState state)
        {
            if (state == null)
                return;
            ValueSlider valueSlider = this;

            // The token raises the shared counter at once; it is released at the end, after the
            // value and decimals have been set.
            ValueChangedEventTemporaryLockToken valueChangedEventTemporaryLockToken = state.SuppressEventChanged ?
                valueSlider.ValueChangedEventTemporaryLock : null;
            // Flags come first, because the Value setter below reads MinMaxChangeableByUser and
            // ShowLimitWarnings to decide on widening and warnings.
            valueSlider.MinMaxChangeableByUser = state.MinMaxChangeableByUser;
            valueSlider.ShowLimitWarnings = state.ShowLimitWarnings;
            if (!double.IsNaN(state.AbsoluteMin))
                valueSlider.AbsoluteMin = state.AbsoluteMin;
            if (!double.IsNaN(state.AbsoluteMax))
                valueSlider.AbsoluteMax = state.AbsoluteMax;
            if (!double.IsNaN(state.MinSlider))
                valueSlider.MinSlider = state.MinSlider;
            if (!double.IsNaN(state.MaxSlider))
                valueSlider.MaxSlider = state.MaxSlider;

            // Setting Value here can widen the bounds or show a warning, unless the lock or
            // ShowLimitWarnings prevents the notification path.
            if (state.Value != null)
                valueSlider.Value = state.Value;

            if (state.Unit != null)
                valueSlider.Unit = state.Unit;

            if (state.Description != null)
                valueSlider.Description = state.Description;

            if (state.Decimals != -1)
                valueSlider.Decimals = state.Decimals;

            if (state.SmallChange != -1)
                valueSlider.SmallChange = state.SmallChange;

            if (state.DefaultValue != null)
                valueSlider.DefaultValue = state.DefaultValue;

            // Releasing the token decrements the counter again; no change notification is replayed
            // for what happened while it was held.
            if (valueChangedEventTemporaryLockToken != null)
                valueChangedEventTemporaryLockToken.Dispose();
        }
        #endregion

        /// <summary>
        /// True only when the inner slider is visible and it sits in a visible window;
        /// Window.GetWindow returns null when the slider is not hosted in a window.
        /// </summary>
        public bool IsSliderVisibleForMouseWheelScrolling
        {
            get
            {
                Slider slider = Slider;
                if (slider != null &&
                    slider.Visibility == System.Windows.Visibility.Visible)
                {
                    Window window = Window.GetWindow(slider);
                    if (window != null &&
                        window.Visibility == Visibility.Visible)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #region variables
        /// <summary>
        /// Shared by all instances: int.MaxValue means not yet found, and the first instance that
        /// finds the resource caches it for all.
        /// </summary>
        private static int _MaxSignsNumber =  int.MaxValue;
        private double _TextBoxMaxWidth = double.MaxValue;
        private int _MaxTextWidthByCharactersNumber = int.MaxValue;

        /// <summary>
        /// Name of the recent-values file, combined with UserSettingsStorageDir on load and save.
        /// </summary>
        private static string _savedValuesFile = "ValueSliders.xml";

        /// <summary>
        /// Type name of the element that renders a TextBox's text; clicks on it count as clicks
        /// inside the text box.
        /// </summary>
        private static string _TextBoxContentPresenter = "TextBoxView";

        // Reset values Context menu commands
        private static RoutedUICommand _resetSliderAutoCompleteValuesCommand = null;
        private static RoutedCommand _PageDownCommand = null;
        private static RoutedCommand _PageUpCommand = null;
        /// <summary>
        /// A value of zero or less makes the SmallChange getter compute the step; a positive value
        /// is used as is.
        /// </summary>
        private double _smallChange;
        private double _largeChange;
        private bool _changeColorWhenNonDefaultValue;
        /// <summary>
        /// When false, the Value setter shows no warning when it moves a value into the bounds.
        /// </summary>
        private bool _showLimitWarnings = true;
        private bool _TextBoxWidthDetection;
        private bool _isEmptyTextbox;
        private string _autoCompleteContext;
        private bool _autoCompleteContextIsMaterialDependent = true;
        private bool _minMaxChangeableByUser;
        /// <summary>
        /// Number of active lock tokens; while it is non-zero, slider1_ValueChanged returns at
        /// once, and nested tokens only release the lock when the last is disposed.
        /// </summary>
        private int _DisableValueChangedEvent;
        /// <summary>
        /// Maps an autocomplete context to its stored values, most recent first; null until
        /// LoadSavedValues has run.
        /// </summary>
        private static Dictionary<string, List<double>> _savedValues;
        /// <summary>
        /// While true, the MinSlider and MaxSlider setters leave _defaultMin and _defaultMax alone,
        /// so widening and cutting by the user does not move the reset target.
        /// </summary>
        protected bool _lockDefaultMinMax;
        /// <summary>
        /// Bounds restored by the expand reset menu item; the bound setters overwrite them unless
        /// _lockDefaultMinMax is set.
        /// </summary>
        protected double _defaultMin;
        protected double _defaultMax;
        private bool _acceptEmptyTextBoxAfterValueWasSet;
        private TextBlock _txtDescription2;
        private ICommand _KeyFocusPreviousCommand;
        private Track _track;
        /// <summary>
        /// NaN means no absolute lower limit, so user widening can go as far as any typed value.
        /// </summary>
        private double _AbsoluteMin = double.NaN;
        private double _AbsoluteMax = double.NaN;
        private double _MinSlider = 0;
        private double _MaxSlider = 100;
        private bool _HasToShowAutoCompletePopup = true;
        private Color _colorForNonDefaultValue = Colors.Transparent;
        private Color _colorForDefaultValue = Colors.White;
        private bool m_AllowMouseWheelWithoutFocus;
        private bool _isInitialized;
        /// <summary>
        /// Width floor for the measured text box; 34 matches the text box's MinWidth in the markup
        /// and is replaced by the control's MinWidth on load when that is positive.
        /// </summary>
        private double MinWidthOnInit = 34;
        /// <summary>
        /// When true, wheel steps use LargeChange instead of SmallChange.
        /// </summary>
        public bool DoMouseWheelUseLargeChange;
        private IValueConverter _ValueConverterForTextBox;
        public double SmallChangeMaxSteps;
        public double LargeChangeMaxSteps;
        public event ValueSliderOnUpdateTicksQueryHandler ValueSliderOnUpdateTicksQuery;
        /// <summary>
        /// Extra decimals ConfigureSlider allows beyond Decimals when it records how precisely the
        /// initial value must be shown.
        /// </summary>
        private int _DecimalsAllowedIncreaseFromUserData = 1;
        /// <summary>
        /// than normal ( <see cref="ValueConverterForTextBox"/> and <see cref="Decimals" />) require frst user input to override.
        /// </summary>
        public int? DecimalsRequiredToRepresentUserInputData = null;
        /// <summary>
        /// if there is no <see cref="ValueConverterForTextBox"/> converter <see cref="Math.Round(double, int)"/> on value for formatting.
        /// </summary>
        public int decimalsRound = 2;
        /// <summary>
        /// False until a value comes from the user; while false, the Value getter returns the raw
        /// slider value, the coerce callback does nothing and the default value is not offered in
        /// the list.
        /// </summary>
        private bool _UserChangedValue;

        /// <summary>
        /// Called by ShowMinMaxErrorMessageBox; defaults to
        /// ShowMinMaxErrorMessageBoxDefaultImplementation and may be null.
        /// </summary>
        public ValueSliderShowMinMaxErrorMessageBoxHandler ValueSliderShowMinMaxErrorMessageBoxHandler;

        #region Decouple From User Input To Avoid Input Lag

        /// <summary>
        /// Turns on deferred notification for native slider moves; programmatic changes are never
        /// deferred, because they reach slider1_ValueChanged with a sender other than the slider.
        /// </summary>
        private bool _IsValueChangedRaisedByTimerToAvoidInputLag;
        /// <summary>
        /// Improves responsiveness (input lag reduction) while changing slider values via GUI,
        /// if IsValueChangedRaisedByTimerToAvoidInputLag is true AND ( IfValueChangedRaisedByTimerToAvoidInputLagInterval ms have passed
        /// OR value changed event is paused for IfValueChangedRaisedByTimerToAvoidInputLagInterval ms).
        /// 
        /// --> means maybe way too much OnValueChanged Event calls even while no new valid user, programmer, data input arrived
        /// --> SONO --> ComputeStress --> Input Lag es kann trotzdem bekommen passieren.
        /// 
        /// </summary>
        public bool IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised;

        /// <summary>
        /// Milliseconds the timer waits; a change younger than this when a tick arrives is held
        /// back for a later tick.
        /// </summary>
        public double IfValueChangedRaisedByTimerToAvoidInputLagInterval;

        /// <summary>
        /// When true, a running timer is not restarted on each change and ticks skip the
        /// elapsed-time check, so pending changes are delivered at a steady rate even while the
        /// slider keeps moving.
        /// </summary>
        public bool IfValueChangedRaisedByTimerForceUsingInterval;
        /// <summary>
        /// When true, a queued change shows the wait cursor on the slider and the control until
        /// UpdateSliderValue delivers it.
        /// </summary>
        public bool IfValueChangedRaisedByTimerUseWaitCursor;
        /// <summary>
        /// Created on the first deferred change and discarded when the control unloads.
        /// </summary>
        private DispatcherTimer _ValueChangedRaisedByTimerToAvoidInputLagTimer;

        /// <summary>
        /// UTC time of the latest queued change and its event arguments; null when nothing is
        /// pending.
        /// </summary>
        private KeyValuePair<DateTime, RoutedPropertyChangedEventArgs<double>>? _PendingValueChangedRaisedByTimerToAvoidInputLag;
        #endregion
        #endregion

        /// <summary>
        /// The getter builds a new state object from this control on each read; the setter applies
        /// a non-null state through CommitState.
        /// </summary>
        public ValueSliderState ValueSliderState
        {
            get
            {
                return new ValueSliderState(this);
            }
            set
            {
                if (value != null)
                    CommitState(value);
            }
        }

        /// <summary>
        /// The static commands are created once per process by the first instance, so the reset
        /// command text is the translation current at that moment; the focus command is created per
        /// instance.
        /// </summary>
        private void InitCommands()
        {
            if (_KeyFocusPreviousCommand == null)
                _KeyFocusPreviousCommand = new RelayCommand(CommandBindingFocusPreviousCommand_Executed);

            // The translated text becomes the command's display text, which the text box's context
            // menu item shows.
            if (_resetSliderAutoCompleteValuesCommand == null)
                _resetSliderAutoCompleteValuesCommand = new RoutedUICommand(DentalConfig.ConfigBase.Translation["ValueSlider.ResetSliderValues"],
                    "ValueSlider.ResetSliderValuesCommand", this.GetType());

            if (_PageDownCommand == null)
                _PageDownCommand = new RoutedCommand("ValueSlider.TextBoxPageDownCommand", this.GetType());

            if (_PageUpCommand == null)
                _PageUpCommand = new RoutedCommand("ValueSlider.TextBoxPageUpCommand", this.GetType());
        }

        /// <summary>
        /// Moves focus backwards starting from the text box. self_GotFocus is detached during the
        /// move, because with Tab held it would pull focus straight back into this control.
        /// </summary>
        private void CommandBindingFocusPreviousCommand_Executed(object o)
        {
            // Detaching first keeps focus from being redirected while the text box receives it.
            GotFocus -= self_GotFocus;
            Keyboard.Focus(tbValue);
            MoveFocusToNextFocusableElement(false);
            GotFocus += self_GotFocus;
        }


        public static RoutedUICommand ResetSliderAutoCompleteValuesCommand
        {
            get
            {
                return _resetSliderAutoCompleteValuesCommand;
            }
        }

        public static RoutedCommand PageDownCommand
        {
            get
            {
                return _PageDownCommand;
            }
        }

        public static RoutedCommand PageUpCommand
        {
            get
            {
                return _PageUpCommand;
            }
        }

        public ICommand KeyFocusPreviousCommand
        {
            get
            {
                return _KeyFocusPreviousCommand;
            }
        }

        /// <summary>
        /// Setting a character count recomputes the width through the getter and raises the change,
        /// so the text box's MaxWidth binding in the markup picks it up.
        /// </summary>
        public int MaxTextWidthByCharactersNumber
        {
            get
            {
                return _MaxTextWidthByCharactersNumber;
            }
            set
            {
                _MaxTextWidthByCharactersNumber = value;
                _TextBoxMaxWidth = TextBoxMaxWidth;
                RaisePropertyChanged("TextBoxMaxWidth");
            }

        }

        /// <summary>
        /// Returns the width needed for the given number of '0' characters in the text box font,
        /// plus padding and 4 extra units; with no count set and no resource found, the value stays
        /// double.MaxValue, meaning no limit.
        /// </summary>
        public double TextBoxMaxWidth
        {
            get
            {
                if (_MaxTextWidthByCharactersNumber == int.MaxValue)
                {
                    // An int resource named ValueSliderMaxTextWidthByCharactersNumber supplies the
                    // count when none was set on the control.
                    object o = TryFindResource("ValueSliderMaxTextWidthByCharactersNumber");
                    if (o != null && o is int)
                        _MaxTextWidthByCharactersNumber = (int)o;
                }

                if (_MaxTextWidthByCharactersNumber != int.MaxValue)
                {
                    string s = new string('0', _MaxTextWidthByCharactersNumber);

                    var typeface = new Typeface(tbValue.FontFamily, tbValue.FontStyle, tbValue.FontWeight, tbValue.FontStretch);

                    var formattedText = new FormattedText(s,
                        System.Threading.Thread.CurrentThread.CurrentCulture,
                        tbValue.FlowDirection,
                        typeface,
                        tbValue.FontSize,
                        tbValue.Foreground);
                    // Measured with the current thread culture and the text box's font, size and
                    // flow direction; for a count of 6 the width of "000000" is used.
                    _TextBoxMaxWidth = formattedText.Width + tbValue.Padding.Left + tbValue.Padding.Right + 4;
                }
                return _TextBoxMaxWidth;
            }
        }



        /// <summary>
        /// Maximum number of characters the text box accepts; looked up once from a resource and
        /// stays int.MaxValue, meaning unlimited, if none exists.
        /// </summary>
        public int MaxSignsNumber
        {
            get
            {
                if (_MaxSignsNumber == int.MaxValue)
                {
                    object o = TryFindResource("ValueSliderMaxSignsNumber");
                    if (o != null && o is int)
                        _MaxSignsNumber = (int)o;
                }

                return _MaxSignsNumber;
            }
        }

        /// <summary>
        /// Raising the absolute floor above MinSlider first pulls MinSlider up to it, which can
        /// move the value; NaN removes the limit without touching MinSlider.
        /// </summary>
        public double AbsoluteMin
        {
            get
            {
                return _AbsoluteMin;
            }
            set
            {
                bool valueChanged = _AbsoluteMin != value;
                // The MinSlider setter runs while _AbsoluteMin still holds the old value, so it
                // never lowers the limit that is being set here.
                if (!double.IsNaN(value) && value > MinSlider)
                    MinSlider = value;
                _AbsoluteMin = value;
                if (valueChanged)
                    RaisePropertyChanged("AbsoluteMin");
            }
        }

        /// <summary>
        /// Lowering the absolute ceiling below MaxSlider first pulls MaxSlider down, which can
        /// lower the value; NaN removes the limit.
        /// </summary>
        public double AbsoluteMax
        {
            get
            {
                return _AbsoluteMax;
            }
            set
            {
                bool valueChanged = _AbsoluteMax != value;
                if (!double.IsNaN(value) && value < MaxSlider)
                    MaxSlider = value;
                _AbsoluteMax = value;
                if (valueChanged)
                    RaisePropertyChanged("AbsoluteMax");
            }
        }

        /// <summary>
        /// Moves the lower bound and pushes the other limits along so their order holds: a bound
        /// below AbsoluteMin lowers AbsoluteMin, a bound above AbsoluteMax or MaxSlider raises
        /// them, and the value is lifted to at least the bound. Example: bounds 0..10, value 2, new
        /// minimum 5: the slider moves to 5 and one change from 2 to 5 is reported after the lock
        /// ends.
        /// </summary>
        public double MinSlider
        {
            get
            {
                return _MinSlider;
            }
            set
            {
                var oldValueFromSlider = slider1.Value;
                bool valueChanged = false;
                bool AbsoluteMinChanged = false;
                bool AbsoluteMaxChanged = false;
                bool MaxSliderChanged = false;
                // The lock makes the slider's own ValueChanged events during this rearrangement be
                // ignored; a single change is reported after the block.
                using (new ValueChangedEventTemporaryLockToken(this))
                {
                    // Absolute limits are written through their fields, so their setters are not
                    // re-entered from here.
                    if (!double.IsNaN(AbsoluteMin) && AbsoluteMin > value)
                    {
                        AbsoluteMinChanged = true;
                        this._AbsoluteMin = value;
                    }
                    if (!double.IsNaN(AbsoluteMax) && AbsoluteMax < value)
                    {
                        AbsoluteMaxChanged = true;
                        this._AbsoluteMax = value;
                    }
                    // The maximum is raised before the minimum is set, so the slider's minimum is
                    // never above its maximum and _MaxSlider stays equal to the slider's value.
                    if (slider1.Maximum < value)
                    {
                        this._MaxSlider = value;
                        this.slider1.Maximum = _MaxSlider;
                        MaxSliderChanged = true;
                    }
                    // Lifts the value before the minimum moves, so the slider holds a value inside
                    // the new range.
                    if (this.slider1.Value < value)
                    {
                        this.slider1.Value = value;
                        valueChanged = true;
                    }
                    valueChanged = _MinSlider != value;
                    slider1.Minimum = value;
                    _MinSlider = value;
                    // If the slider's value now differs from a previous value that still fits, or
                    // lies below the new bound, the slider is set to the larger of the old value
                    // and the bound.
                    if ((oldValueFromSlider >= value && oldValueFromSlider != slider1.Value) ||
                        slider1.Value < value)
                    {
                        this.slider1.Value = Math.Max(oldValueFromSlider, value);
                        valueChanged = true;
                    }
                }
                // Outside user widening and cutting, a new lower bound also becomes the reset
                // target.
                if (!_lockDefaultMinMax)
                    _defaultMin = value;
                // The synthetic change is sent with this control as sender, so
                // slider1_ValueChanged delivers it at once without deferring and without marking a
                // user change; nothing is sent while the text box is empty.
                if (valueChanged)
                {
                    if (oldValueFromSlider != this.slider1.Value)
                        if (Value != null)
                        {
                            RaisePropertyChanged("Value");
                            slider1_ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValueFromSlider, this.slider1.Value));
                        }
                    RaisePropertyChanged("MinSlider");
                }
                if (AbsoluteMaxChanged)
                    RaisePropertyChanged("AbsoluteMax");
                if (AbsoluteMinChanged)
                    RaisePropertyChanged("AbsoluteMin");
                if (MaxSliderChanged)
                    RaisePropertyChanged("MaxSlider");
            }
        }

        /// <summary>
        /// Mirror of MinSlider for the upper bound: a bound above AbsoluteMax raises AbsoluteMax, a
        /// bound below AbsoluteMin or MinSlider lowers them, and the value is lowered to at most
        /// the bound.
        /// </summary>
        public double MaxSlider
        {
            get
            {
                return _MaxSlider;
            }
            set
            {
                var oldValueFromSlider = this.slider1.Value;
                bool valueChanged = false;
                bool MinSliderChanged = false;
                bool AbsoluteMinChanged = false;
                bool AbsoluteMaxChanged = false;
                // Rearrangement runs under the lock so only the combined change is reported
                // afterwards.
                using (new ValueChangedEventTemporaryLockToken(this))
                {
                    if (!double.IsNaN(AbsoluteMin) && AbsoluteMin > value)
                    {
                        AbsoluteMinChanged = true;
                        this._AbsoluteMin = value;
                    }
                    if (!double.IsNaN(AbsoluteMax) && AbsoluteMax < value)
                    {
                        AbsoluteMaxChanged = true;
                        this._AbsoluteMax = value;
                    }
                    // The minimum is lowered first when needed, so the slider never holds a
                    // minimum above its maximum.
                    if (this.slider1.Minimum > value)
                    {
                        this._MinSlider = value;
                        this.slider1.Minimum = _MinSlider;
                        MinSliderChanged = true;
                    }
                    if (slider1.Value > value)
                    {
                        slider1.Value = value;
                        valueChanged = true;
                    }
                    // avoid Slider Bug .Maximum returning 10 instead slider1.Maximum
                    slider1.Maximum = value;
                    valueChanged = _MaxSlider != value;
                    _MaxSlider = value;

                    // Restores the smaller of the old value and the new bound when the slider
                    // ended up elsewhere.
                    if ((oldValueFromSlider <= value && oldValueFromSlider != this.slider1.Value) ||
                        this.slider1.Value > value)
                    {
                        this.slider1.Value = Math.Min(oldValueFromSlider, value);
                        valueChanged = true;
                    }
                }
                if (!_lockDefaultMinMax)
                    _defaultMax = value;
                if (valueChanged)
                {
                    if (oldValueFromSlider != this.slider1.Value)
                        if (Value != null)
                        {
                            RaisePropertyChanged("Value");
                            slider1_ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValueFromSlider, this.slider1.Value));
                        }
                    RaisePropertyChanged("MaxSlider");
                }
                if (AbsoluteMaxChanged)
                    RaisePropertyChanged("AbsoluteMax");
                if (AbsoluteMinChanged)
                    RaisePropertyChanged("AbsoluteMin");
                if (MinSliderChanged)
                    RaisePropertyChanged("MinSlider");
            }
        }


        /// <summary>
        /// Checks the bound order with Trace.Assert; it expects a non-null Value, so an empty text
        /// box fails the last two checks.
        /// </summary>
        public void CheckSliderParameterConsistency()
        {
            if (!double.IsNaN(AbsoluteMin))
            {
                Trace.Assert(MinSlider >= AbsoluteMin);
            }
            if (!double.IsNaN(AbsoluteMax))
            {
                Trace.Assert(MaxSlider <= AbsoluteMax);
            }
            Trace.Assert(Value >= MinSlider && Value != null);
            Trace.Assert(Value <= MaxSlider && Value != null);
        }

        /// <summary>
        /// Every read creates a new token and raises the lock count; the caller must dispose it,
        /// for example in a using block, or slider1_ValueChanged stays silent.
        /// </summary>
        public ValueChangedEventTemporaryLockToken ValueChangedEventTemporaryLock
        {
            get
            {
                return new ValueChangedEventTemporaryLockToken(this);
            }
        }

        /// <summary>
        /// Allows Uset to change Min and Max by themselves without modifying code.
        /// </summary>
        public bool MinMaxChangeableByUser
        {
            // Also read by the right-click handler, the context menu and ApplyTextboxValue, which
            // clamps typed values silently when this is false and lets the Value setter widen
            // bounds when it is true.
            get
            {
                return _minMaxChangeableByUser;
            }
            set
            {
                if (_minMaxChangeableByUser != value)
                {
                    _minMaxChangeableByUser = value;
                    RaisePropertyChanged("MinMaxChangeableByUser");
                }
            }
        }

        /// <summary>
        /// Null means not yet generated, and ShowAutoCompletePopup then builds one; an empty string
        /// disables storing and offering values. Every change rebuilds the list.
        /// </summary>
        public string AutoCompleteContext
        {
            get
            {
                return _autoCompleteContext;
            }
            set
            {
                if (_autoCompleteContext != value)
                {
                    _autoCompleteContext = value;
                    UpdateAutoCompleteList();
                }
            }
        }

        /// <summary>
        /// Only gates opening the popup; the list is still rebuilt and values are still stored when
        /// it is false.
        /// </summary>
        public bool HasToShowAutoCompletePopup
        {
            get
            {
                return _HasToShowAutoCompletePopup;
            }
            set
            {
                if (_HasToShowAutoCompletePopup != value)
                {
                    _HasToShowAutoCompletePopup = value;
                }
            }
        }

        public bool AutoCompleteContextIsMaterialDependent
        {
            get
            {
                return _autoCompleteContextIsMaterialDependent;
            }
            set
            {
                if (_autoCompleteContextIsMaterialDependent != value
                    )
                {
                    _autoCompleteContextIsMaterialDependent = value;
                }
            }
        }

        /// <summary>
        /// Defaults to true. Can be set to false for a permanent reset
        /// </summary>
        public bool ShowLimitWarnings
        {
            // Read by the Value setter before it shows a too-high or too-low warning.
            get
            {
                return _showLimitWarnings;
            }
            set
            {
                _showLimitWarnings = value;
            }
        }

        /// <summary>
        /// Default value that is used, when the user right-mouse-clicks the slider
        /// </summary>
        public double? DefaultValue { get; set; }

        /// <summary>
        /// If true, the background color of the slider changes when a value different from the default value is entered by the user.
        /// </summary>
        public bool ChangeColorWhenNonDefaultValue
        {
            get { return _changeColorWhenNonDefaultValue; }
            set { _changeColorWhenNonDefaultValue = value; }
        }

        /// <summary>
        /// The background color, when the value is different from the default value.
        /// 
        /// Default color is transparent.
        /// </summary>
        public Color ColorForNonDefaultValue
        {
            get { return _colorForNonDefaultValue; }
            set { _colorForNonDefaultValue = value; }
        }
        /// <summary>
        /// The background color, when the value equals the default value.
        /// 
        /// Default color is white.
        /// </summary>
        public Color ColorForDefaultValue
        {
            get { return _colorForDefaultValue; }
            set { _colorForDefaultValue = value; }
        }

        public bool AllowMouseWheelWithoutFocus
        {
            get
            {
                return m_AllowMouseWheelWithoutFocus;
            }

            set
            {
                m_AllowMouseWheelWithoutFocus = value;
            }
        }

        /// <summary>
        /// Turning detection on measures the width at once; turning it off leaves the last computed
        /// MinWidth in place.
        /// </summary>
        public bool TextBoxWidthDetection
        {
            get
            {
                return _TextBoxWidthDetection;
            }
            set
            {
                if (_TextBoxWidthDetection != value)
                {
                    _TextBoxWidthDetection = value;
                    if (_TextBoxWidthDetection)
                        UpdateTicks();
                }
            }
        }

        /// <summary>
        /// Controls wether an empty value has to be accepted by the ValueSlider
        /// after the Value has been set to a not null value in the code behind.
        /// 
        /// If true Value=null while the TextBox contains an emty string.
        /// 
        /// Default: false
        /// </summary>
        public bool AcceptEmptyTextBoxAfterValueWasSet
        {
            // Read by ApplyTextboxValue: when false, an empty or blank entry is treated as invalid
            // and the previous value is written back.
            get { return _acceptEmptyTextBoxAfterValueWasSet; }
            set { _acceptEmptyTextBoxAfterValueWasSet = value; }
        }

        /// <summary>
        /// A popup does not follow its target when the layout moves, so shifting the offset by one
        /// unit and back makes it recompute its placement.
        /// </summary>
        void self_LayoutUpdated(object sender, EventArgs e)
        {
            if (myPopup == null || !myPopup.IsOpen)
                return;
            var hackLayout = myPopup.HorizontalOffset;
            myPopup.HorizontalOffset = hackLayout + 1;
            myPopup.HorizontalOffset = hackLayout;
        }
        /// <summary>
        /// Builds a context name from the first visual ancestor whose direct base type is named
        /// "IProcessorControl", plus this control's Name and, when set, the converter's type name,
        /// for example "A_B" or "A_B_C". Without a Name or such an ancestor the context becomes an
        /// empty string, which disables storage and is not regenerated.
        /// </summary>
        void GenerateAutoCompleteContext()
        {
            if (AutoCompleteContext != null)
                return;

            string clsname = null;
            DependencyObject p = VisualTreeHelper.GetParent(this);
            while (p != null)
            {
                Type type = p.GetType();
                // Only the direct base type is compared, by name; types that derive from it
                // further down are not matched.
                if (type.BaseType.Name == "IProcessorControl")
                {
                    clsname = type.Name;
                    break;
                }
                p = VisualTreeHelper.GetParent(p);
            }

            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(clsname))
            {
                AutoCompleteContext = "";
                return;
            }

            AutoCompleteContext = clsname + "_" + Name;

            // Values stored through different converters go to separate lists.
            if (ValueConverterForTextBox != null)
                AutoCompleteContext += "_" + ValueConverterForTextBox.GetType().Name;
        }

        private Track Track
        {
            get { return _track; }
            set { _track = value; }
        }

        /// <summary>
        /// For typed input the existing text must have at most MaxSignsNumber - 1 characters,
        /// because one more will be added; for a paste the pasted text alone may have up to
        /// MaxSignsNumber. With MaxSignsNumber 6, typing into "12345" is allowed and typing into
        /// "123456" is not.
        /// </summary>
        private bool IsTextAllowed(int textLength, bool fromPreviewElseFromPasting)
        {
            return textLength <= (fromPreviewElseFromPasting ? MaxSignsNumber - 1 : MaxSignsNumber);
        }


        /// <summary>
        /// Only keyboard input is limited; selected characters are not counted because the typed
        /// text replaces them.
        /// </summary>
        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            if (e.Device == Keyboard.PrimaryDevice)
            {
                e.Handled = !IsTextAllowed(tbValue.Text.Count() - tbValue.SelectionLength, true);
            }
        }

        /// <summary>
        /// Pasted non-string data is refused; a string longer than MaxSignsNumber is cut to that
        /// many characters regardless of the text already present.
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextAllowed(text.Count(), false))
                {
                    // Reached only when the text is longer than MaxSignsNumber, so Remove always
                    // has a valid start index.
                    text = text.Remove(MaxSignsNumber);

                    e.DataObject = new DataObject(DataFormats.Text, text);
                }
            }
            else
            {
                e.CancelCommand();
            }
        }



        /// <summary>
        /// Rebuilds the popup list: first the default value in bold, then the stored values of this
        /// context in stored order. Example: stored 2.5, 1.0, 7.0, value 1.0, default 2.5, bounds
        /// 0..5, user changed: only the bold 2.5 remains, since 2.5 is the default, 1.0 is current
        /// and 7.0 is out of range.
        /// </summary>
        private void UpdateAutoCompleteList()
        {
            myListBox.Items.Clear();

            // default value
            if (DefaultValue != null)
            {
                // The default is offered only after the user has changed the value and while the
                // current raw value differs from it.
                if (ValueInternalNotRounded != DefaultValue && this.UserChangedValue)
                {
                    AddValueToListBox((double)DefaultValue, true);
                }
            }

            if (!string.IsNullOrEmpty(AutoCompleteContext) && _savedValues != null && _savedValues.ContainsKey(AutoCompleteContext))
            {
                List<double> list = _savedValues[AutoCompleteContext];
                foreach (var o in list)
                {
                    var value = (double)o;
                    // The current value is skipped unless the text box is empty, and the default
                    // never appears twice; values outside the current bounds are left out.
                    if (IsEmptyTextbox || ValueInternalNotRounded != value)
                        if (DefaultValue != null && DefaultValue == value)
                        {
                            continue;
                        }
                        else if (value >= MinSlider && value <= MaxSlider)
                            AddValueToListBox(value, false);
                }
            }
        }

        /// <summary>
        /// Items are TextBlocks formatted with the current converter and decimals, so removing or
        /// applying an item later reads this display text.
        /// </summary>
        private void AddValueToListBox(double value, bool highlight)
        {
            TextBlock item = new TextBlock();

            item.Text = ConvertValueToTextBox(value);
            item.VerticalAlignment = VerticalAlignment.Center;
            item.Margin = new Thickness(0, 5, 0, 5);
            if (highlight)
                item.FontWeight = FontWeights.Bold;

            myListBox.Items.Add(item);
        }

        /// <summary>
        /// With the left button held and no element capturing the mouse, raises a
        /// MouseLeftButtonDown on the thumb so entering it starts a drag.
        /// </summary>
        protected void OnThumbMouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed
                && e.MouseDevice.Captured == null)
            {
                // Generate a MouseButtonDown event
                var eventArg = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                eventArg.RoutedEvent = Thumb.MouseLeftButtonDownEvent;
                (sender as Thumb).RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Any failure of the tick and width update is swallowed, so visibility changes never
        /// throw.
        /// </summary>
        private void textBox1_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (tbValue != null && tbValue.Visibility == Visibility.Visible)
                    UpdateTicks();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs from the control's own PreviewMouseWheel; it steps while the control or the slider
        /// has focus, or always when AllowMouseWheelWithoutFocus is set, and leaves the event
        /// unhandled for the inner panel's handler.
        /// </summary>
        public void ValueSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!AllowMouseWheelWithoutFocus && !IsFocused && !slider1.IsFocused)
                return;
            DoMouseWheelEvent(e.Delta, true);
        }


        #region Decouple From User Input To Avoid Input Lag

        /// <summary>
        /// Switching the mode off delivers any pending change at once, so no notification is lost.
        /// </summary>
        public bool IsValueChangedRaisedByTimerToAvoidInputLag
        {
            get
            {
                return _IsValueChangedRaisedByTimerToAvoidInputLag;
            }
            set
            {
                if (_IsValueChangedRaisedByTimerToAvoidInputLag != value)
                {
                    var oldValue = _IsValueChangedRaisedByTimerToAvoidInputLag;
                    _IsValueChangedRaisedByTimerToAvoidInputLag = value;
                    if (oldValue)
                        RaisePendingValueChangedRaisedByTimerToAvoidInputLag();
                }
            }
        }

        /// <summary>
        /// If IsValueChangedRaisedByTimerToAvoidInputLag is true, 
        /// this method raises the pending value changed event now, 
        /// 
        /// otherwise this method should be without any effect.
        /// </summary>
        public void RaisePendingValueChangedRaisedByTimerToAvoidInputLag()
        {
            // Stops the timer and runs the tick with a null sender; because the sender is not the
            // timer, the elapsed-time check is skipped and a pending change is delivered now.
            // Nothing happens if no timer was ever created.
            if (_ValueChangedRaisedByTimerToAvoidInputLagTimer != null)
            {
                _ValueChangedRaisedByTimerToAvoidInputLagTimer.Stop();
                _ValueChangedRaisedByTimerToAvoidInputLagTimer_Tick(null, null);
            }
        }

        /// <summary>
        /// Hook for derived classes, called after every change queued in deferred mode.
        /// </summary>
        protected virtual void ValueChangedInRaisedByTimerMode()
        {
        }

        /// <summary>
        /// Delivers the pending change through UpdateSliderValue, which stops the timer, clears the
        /// pending entry and resets the wait cursor.
        /// </summary>
        private void _ValueChangedRaisedByTimerToAvoidInputLagTimer_Tick(object sender, EventArgs e)
        {
            if (_ValueChangedRaisedByTimerToAvoidInputLagTimer != null)
                if (_PendingValueChangedRaisedByTimerToAvoidInputLag != null &&
                _PendingValueChangedRaisedByTimerToAvoidInputLag.HasValue)
                {
                    KeyValuePair<DateTime, RoutedPropertyChangedEventArgs<double>> pendingValueChanged = _PendingValueChangedRaisedByTimerToAvoidInputLag.Value;
                    // Only real timer ticks wait: without ForceUsingInterval, a change younger
                    // than the interval is held for the next tick, so the event follows a pause in
                    // input.
                    if (object.ReferenceEquals(sender, this._ValueChangedRaisedByTimerToAvoidInputLagTimer))
                        if (!this.IfValueChangedRaisedByTimerForceUsingInterval)
                            if ((DateTime.UtcNow - pendingValueChanged.Key).TotalMilliseconds < this.IfValueChangedRaisedByTimerToAvoidInputLagInterval)
                            {
                                return;
                            }
                    UpdateSliderValue(pendingValueChanged.Value, true);
                }
        }
        #endregion

        /// <summary>
        /// Entry point for value changes. While locked it does nothing; native slider events mark a
        /// user change and may be queued, and calls with any other sender go straight to
        /// UpdateSliderValue with events raised.
        /// </summary>
        public void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Non-zero while a lock token is alive, for example during MinSlider and MaxSlider
            // rearrangement or CommitState.
            if (_DisableValueChangedEvent != 0)
            {
                return;
            }
            // Only real slider events count as user input; the Value setter, bound setters and
            // IsEmptyTextbox pass this control or null as sender.
            if (sender != null
                && object.ReferenceEquals(slider1, sender)
                && e != null)
            {
                if (!double.IsNaN(e.NewValue))
                {
                    if (_isEmptyTextbox)
                    {
                        _isEmptyTextbox = false;
                    }

                    // A slider move drops the extra decimals kept from typed input, so the text
                    // falls back to Decimals.
                    DecimalsRequiredToRepresentUserInputData = null;
                    this.UserChangedValue = true;
                }

                // Deferring needs a running application dispatcher and is skipped once a hard
                // shutdown has started, so late changes are delivered at once.
                if (IsValueChangedRaisedByTimerToAvoidInputLag &&
                    Application.Current != null && Application.Current.Dispatcher != null &&
                    !ConfigBase.HasHardShutdownStarted)
                {
                    // In this mode the queued change keeps the OldValue of the first change in the
                    // burst: moves 1→2 then 2→3 queue (1,3); a NaN old value is replaced by this
                    // change's old value.
                    if (IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised && _PendingValueChangedRaisedByTimerToAvoidInputLag != null)
                    {
                        double oldValue = _PendingValueChangedRaisedByTimerToAvoidInputLag.Value.Value.OldValue;
                        if (double.IsNaN(oldValue))
                            oldValue = e.OldValue;
                        e = new RoutedPropertyChangedEventArgs<double>(oldValue, e.NewValue);
                    }

                    // Only the latest arguments are kept; earlier queued changes are replaced, not
                    // added up.
                    _PendingValueChangedRaisedByTimerToAvoidInputLag = new KeyValuePair<DateTime, RoutedPropertyChangedEventArgs<double>>(DateTime.UtcNow, e);

                    // The timer is created lazily; the Unloaded handler is removed before it is
                    // added so it is registered only once.
                    if (_ValueChangedRaisedByTimerToAvoidInputLagTimer == null)
                    {
                        Unloaded -= _ValueChangedRaisedByTimerToAvoidInputLagTimer_ValueSlider_Unloaded;
                        Unloaded += _ValueChangedRaisedByTimerToAvoidInputLagTimer_ValueSlider_Unloaded;

                        // Input priority ties the ticks to the application dispatcher at the same
                        // level as user input.
                        _ValueChangedRaisedByTimerToAvoidInputLagTimer = new DispatcherTimer(DispatcherPriority.Input, Application.Current.Dispatcher);
                        _ValueChangedRaisedByTimerToAvoidInputLagTimer.Interval = TimeSpan.FromMilliseconds(IfValueChangedRaisedByTimerToAvoidInputLagInterval);
                        _ValueChangedRaisedByTimerToAvoidInputLagTimer.Tick += _ValueChangedRaisedByTimerToAvoidInputLagTimer_Tick;
                    }

                    // The wait cursor stays until UpdateSliderValue delivers the change and resets
                    // it.
                    if (IfValueChangedRaisedByTimerUseWaitCursor)
                    {
                        slider1.Cursor = Cursors.Wait;
                        Cursor = Cursors.Wait;
                    }
                    // Without ForceUsingInterval every change calls Start, and together with the
                    // tick's age check delivery waits for a pause; with it, a running timer is
                    // left alone.
                    if (!IfValueChangedRaisedByTimerForceUsingInterval
                        || !_ValueChangedRaisedByTimerToAvoidInputLagTimer.IsEnabled)

                        _ValueChangedRaisedByTimerToAvoidInputLagTimer.Start();

                    // Unless updates are held back too, the text is refreshed now without raising
                    // events; the events follow from the timer.
                    if (!IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised)
                        UpdateSliderValue(e, false);

                    ValueChangedInRaisedByTimerMode();

                    return;
                }
            }
            // Immediate path used outside deferred mode and for calls not coming from the slider.
            UpdateSliderValue(e, true);
        }

        /// <summary>
        /// On unload, a pending change is delivered and the timer discarded, so a later deferred
        /// change creates a new timer and re-registers this handler, which removes itself here.
        /// </summary>
        private void _ValueChangedRaisedByTimerToAvoidInputLagTimer_ValueSlider_Unloaded(object sender, RoutedEventArgs e)
        {
            RaisePendingValueChangedRaisedByTimerToAvoidInputLag();
            if (_ValueChangedRaisedByTimerToAvoidInputLagTimer != null)
            {
                _ValueChangedRaisedByTimerToAvoidInputLagTimer.Stop();
                _ValueChangedRaisedByTimerToAvoidInputLagTimer = null;
            }
            Unloaded -= _ValueChangedRaisedByTimerToAvoidInputLagTimer_ValueSlider_Unloaded;
        }

        /// <summary>
        /// Both focus-loss events lead here, so the text may be applied twice; the second run
        /// returns early because the Tag then equals the text.
        /// </summary>
        private void textBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            ApplyTextboxValue();
            myPopup.IsOpen = false;
        }

        /// <summary>
        /// Keyboard focus can leave without logical focus changing, so this event also applies the
        /// text.
        /// </summary>
        private void tbValue_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox1_LostFocus(sender, e);
        }

        /// <summary>
        /// Turns the typed text into a value. Unchanged text, equal to the Tag, returns at once;
        /// blank text becomes null only with AcceptEmptyTextBoxAfterValueWasSet. A parsed value is
        /// clamped silently when bounds are fixed, or handed to the Value setter for widening when
        /// they are user-changeable; unusable text restores the old display and shows the warning
        /// with code 0.
        /// </summary>
        protected virtual void ApplyTextboxValue()
        {
            string oldValueForDisplay = tbValue.Text;
            // The Tag holds the text last written by the control, so equal text means the user
            // changed nothing.
            if (!IsEmptyTextbox &&
                tbValue.Tag != null &&
                string.Equals(tbValue.Tag.ToString(), tbValue.Text))
                return;
            if (oldValueForDisplay == null)
                oldValueForDisplay = "";
            else
                oldValueForDisplay = oldValueForDisplay.Trim();
            double v = 0;
            bool ValueError = false;
            // Whitespace-only text is first reduced to an empty string.
            if (string.IsNullOrWhiteSpace(tbValue.Text))
            {
                if (!string.IsNullOrEmpty(tbValue.Text))
                    tbValue.Text = "";
                if (AcceptEmptyTextBoxAfterValueWasSet)
                    Value = null;
                else ValueError = true;
            }
            else if (this.ValueConverterForTextBox != null)
            {


                // The converter turns text back into a number; a null result marks text it cannot
                // read.
                object oValue = this.ValueConverterForTextBox.ConvertBack(tbValue.Text, typeof(double?), null, null);
                if (oValue != null)
                {
                    double value = (double)oValue;
                    DecimalsRequiredToRepresentUserInputData = null;
                    // Records decimals the user typed beyond Decimals: with Decimals 2, "1.2345"
                    // keeps four decimals so the text still shows "1.2345".
                    UpdateDecimalsRequiredToRepresentUserInputData(tbValue.Text);
                    // If the parsed value formats back to the shown text, the entry was only
                    // reformatted and nothing is applied.
                    if (!IsEmptyTextbox &&
                    tbValue.Tag != null &&
                    string.Equals(ConvertValueToTextBox(value), tbValue.Tag.ToString()))
                        return;
                    _UserChangedValue = true;

                    // With fixed bounds the value is clamped before the setter, so the setter
                    // finds it in range and shows no warning; typing 15 into bounds 0..10 silently
                    // gives 10.
                    if (!MinMaxChangeableByUser)
                        CheckIfValueExceedBoundsAndCorrectThen(ref value);
                    Value = value;
                }
                else if (AcceptEmptyTextBoxAfterValueWasSet && string.IsNullOrEmpty(tbValue.Text))
                {
                    Value = null;
                }
                else
                    ValueError = true;
            }
            else if (DentalConfig.UserInputFloat.TryParse(tbValue.Text, ref v))
            {
                // Same steps as the converter path, with the built-in parser reading the text.
                DecimalsRequiredToRepresentUserInputData = null;
                UpdateDecimalsRequiredToRepresentUserInputData(tbValue.Text);
                if (!IsEmptyTextbox &&
                    tbValue.Tag != null &&
                    string.Equals(ConvertValueToTextBox(v), tbValue.Tag.ToString()))
                    return;
                _UserChangedValue = true;

                if (!MinMaxChangeableByUser)
                    CheckIfValueExceedBoundsAndCorrectThen(ref v);
                Value = v;
            }
            else if (AcceptEmptyTextBoxAfterValueWasSet && string.IsNullOrEmpty(tbValue.Text))
            {
                Value = null;
            }
            else
                ValueError = true;
            // On error with a value present, the current value is written back, the Tag synced and
            // the invalid-input message shown synchronously; with an empty box, non-blank text
            // triggers the message and the box is cleared.
            if (ValueError)
            {
                // Value is not null here because the text box is not empty, so the casts below
                // hold.
                if (!IsEmptyTextbox)
                {
                    tbValue.Text = ConvertValueToTextBox((double)(Value));
                    tbValue.Tag = tbValue.Text;
                    ShowMinMaxErrorMessageBox(this, Description, Unit, oldValueForDisplay, ConvertValueToTextBox((double)(Value)), 0, true);
                }
                else
                {
                    if (!string.IsNullOrEmpty(tbValue.Text))
                    {
                        if (!string.IsNullOrWhiteSpace(tbValue.Text))
                            ShowMinMaxErrorMessageBox(this, Description, Unit, oldValueForDisplay, "", 0, true);
                        tbValue.Text = "";
                    }
                }
            }
            else
                if (Value != null)
                AddAutoCompleteValue((double)Value);
        }

        /// <summary>
        /// Any key pressed without Shift, Ctrl or Alt closes the popup; with a modifier held it
        /// stays open, so Shift+Delete in KeyUp can remove an entry.
        /// </summary>
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift
                || (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                || (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                return;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift
                && e.Key == Key.Delete)
                return;
            // Typing closes the popup, so the list does not cover the text being edited.
            myPopup.IsOpen = false;
        }

        /// <summary>
        /// Handles keys on release: Return applies the text, Escape restores the current value or
        /// an empty box without applying, and Shift+Delete removes a popup entry.
        /// </summary>
        private void textBox1_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    this.ApplyTextboxValue();
                    myPopup.IsOpen = false;
                    break;
                // Escape discards the edit by showing the current raw value, formatted, without
                // changing the Tag or the value.
                case Key.Escape:
                    if (IsEmptyTextbox)
                        tbValue.Text = "";
                    else
                        tbValue.Text = ConvertValueToTextBox(ValueInternalNotRounded);
                    myPopup.IsOpen = false;
                    break;
                // Shift+Delete with the popup open removes the entry under the mouse pointer, both
                // from the list and from the stored values of this context.
                case Key.Delete:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && myPopup.IsOpen)
                    {
                        ListBoxItem s = null;
                        for (int i = 0; i <= myListBox.Items.Count - 1; i++)
                        {
                            s = (ListBoxItem)(this.myListBox.ItemContainerGenerator.ContainerFromIndex(i));
                            if (s != null && s.IsMouseOver)
                            {
                                // The stored value whose display text matches the entry is removed
                                // from the stored list; if none matches, the text is read back with
                                // double.TryParse in the current culture.
                                string deleteValueText = (s.Content as TextBlock).Text;
                                double deleteValue = Double.NaN;
                                if (_savedValues != null && !string.IsNullOrEmpty(AutoCompleteContext) && _savedValues.ContainsKey(AutoCompleteContext))
                                    foreach (double storedValue in _savedValues[AutoCompleteContext])
                                        if (string.Equals(ConvertValueToTextBox(storedValue), deleteValueText))
                                        {
                                            deleteValue = storedValue;
                                            break;
                                        }
                                if (Double.IsNaN(deleteValue))
                                    Double.TryParse(deleteValueText, out deleteValue);
                                if (!Double.IsNaN(deleteValue))
                                    try
                                    {
                                        myListBox.Items.Remove(s.Content);
                                        RemoveAutoCompleteValue(deleteValue);
                                    }
                                    catch (Exception)
                                    {
                                    }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// When focus arrives through Tab, it is moved into the text box, or into the slider when
        /// the text box is hidden.
        /// </summary>
        private void self_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Tab))
            {
                if (tbValue.IsVisible)
                    Keyboard.Focus(tbValue);
                else
                    Keyboard.Focus(slider1);
            }
        }

        /// <summary>
        /// Moves focus from this control to the next or previous element in tab order.
        /// </summary>
        private void MoveFocusToNextFocusableElement(bool nextElsePrevious = true)
        {
            MoveFocus(new TraversalRequest(nextElsePrevious ? FocusNavigationDirection.Next : FocusNavigationDirection.Previous));
        }

        private void OnButtonDecreaseClick(object sender, RoutedEventArgs e)
        {
            SetValueAccordingToChangeStep(SmallChange, -1, true);
        }

        private void OnButtonIncreaseClick(object sender, RoutedEventArgs e)
        {
            SetValueAccordingToChangeStep(SmallChange, 1, true);
        }

        /// <summary>
        /// Only the sign of delta is used; one notch of any size moves one step, for example -120
        /// steps down once.
        /// </summary>
        public void DoMouseWheelEvent(int delta, bool allowCTRLSHIFTHotkeysForSpeed = true)
        {
            if (delta == 0)
                return;
            if (this.IsEnabled && this.slider1.IsEnabled)
            {
                // A negative delta steps down and a positive one steps up.
                double sgn = (delta < 0) ? -1 : 1;
                double change = DoMouseWheelUseLargeChange ? LargeChange : SmallChange;
                SetValueAccordingToChangeStep(change, sgn, allowCTRLSHIFTHotkeysForSpeed);
            }
        }

        /// <summary>
        /// Moves the value by change in the direction of sgn: the step may be scaled by Ctrl or
        /// Shift, is kept between 10^-Decimals and a quarter of the range, and the result is
        /// clamped to the bounds. Example: Decimals 2, bounds 0..10, step 5 becomes 2.5, and 9 +
        /// 2.5 is clamped to 10.
        /// </summary>
        public void SetValueAccordingToChangeStep(double change, double sgn, bool allowCTRLSHIFTHotkeysForSpeed)

        {
            double? v = Value;

            // Each flag is true only when that modifier is held alone, so Ctrl+Shift or any other
            // combination leaves the step unchanged; Ctrl alone divides it and Shift alone
            // multiplies it by factors from the application settings.
            if (allowCTRLSHIFTHotkeysForSpeed)
            {
                // Uses the Windows Forms modifier state, which reflects the keyboard at the time
                // of the call.
                bool keyCTRL = (System.Windows.Forms.Keys.Control == System.Windows.Forms.Control.ModifierKeys);
                bool keySHIFT = (System.Windows.Forms.Keys.Shift == System.Windows.Forms.Control.ModifierKeys);
                if (keyCTRL && keySHIFT)
                    change += 0.0;
                else
                    if (keyCTRL)
                    change /= ConfigBase.ApplicationSettings.ValueSliderMouseWheelHotkeyFactorSlow;
                else if (keySHIFT)
                    change *= ConfigBase.ApplicationSettings.ValueSliderMouseWheelHotkeyFactorFast;
            }

            // A zero step is left at zero and then never changes a value that is present.
            if (change != 0)
                change = Math.Min(Math.Max(change, Math.Pow(10.0, -decimalsRound)), (MaxSlider - MinSlider) / 4.0);

            // Starts from the raw slider value, so repeated steps do not pick up rounding from the
            // displayed value.
            double newValue = Math.Min(Math.Max(ValueInternalNotRounded + change * sgn, MinSlider), MaxSlider);

            // An empty text box always receives a value, even when the step does not move it.
            if (v == null || v != newValue)
            {
                // Before the first user change, the decimals needed to show the current value are
                // recorded, so later rounding in the Value getter keeps them.
                if (!_UserChangedValue)
                {
                    if (v != null)
                        UpdateDecimalsRequiredToRepresentUserInputData(this.ConvertValueToTextBox(this.ValueInternalNotRounded));
                    _UserChangedValue = true;
                }
                Value = newValue;
            }
        }

        /// <summary>
        /// An empty description collapses its text block, so it takes no space.
        /// </summary>
        public string Description
        {
            get
            {
                return txtDescription.Text;
            }
            set
            {
                txtDescription.Text = value;
                txtDescription.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }


        /// <summary>
        /// The setter creates a second description block on first use, copies the style and
        /// properties of the main description into it, docks it right and inserts it as the panel's
        /// first child.
        /// </summary>
        public string Description2
        {
            get
            {
                if (_txtDescription2 != null)
                    return _txtDescription2.Text;
                else
                    return string.Empty;
            }
            set
            {
                bool created = _txtDescription2 == null;
                if (created)
                    _txtDescription2 = new TextBlock();

                _txtDescription2.Style = txtDescription.Style;

                UIExtensions.CopyProperties(txtDescription, _txtDescription2);

                _txtDescription2.MinWidth = 0;
                _txtDescription2.Text = value;
                _txtDescription2.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
                DockPanel.SetDock(_txtDescription2, Dock.Right);
                // Docked right as the first child of the panel, so it sits at the outer right edge
                // beside the spin box; added once, when the block is created.
                if (created)
                    dpnlSpinBox.Children.Insert(0, _txtDescription2);
            }
        }

        /// <summary>
        /// The string is parsed by the WPF converter, for example "Bold"; unknown names throw from
        /// the converter.
        /// </summary>
        public string DescriptionFontWeight
        {
            set
            {
                txtDescription.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(value);
            }
        }

        public string DescriptionFontFamily
        {
            set
            {
                txtDescription.FontFamily = (FontFamily)new FontFamilyConverter().ConvertFromString(value);
            }
        }

        public string DescriptionFontSize
        {
            set
            {
                txtDescription.FontSize = Convert.ToDouble(value);
            }
        }

        public string DescriptionMargin
        {
            set
            {
                txtDescription.Margin = (Thickness)new ThicknessConverter().ConvertFromString(value);
            }
        }

        /// <summary>
        /// Converts the Windows Forms colour with ToWPFColor and sets a new brush.
        /// </summary>
        public System.Drawing.Color DescriptionForegroundColor
        {
            set
            {
                txtDescription.Foreground = new SolidColorBrush(value.ToWPFColor());
            }
        }
        /// <summary>
        /// Clearing the local value lets the style or inherited foreground apply again.
        /// </summary>
        public void DescriptionForegroundColorToDefault()
        {
            txtDescription.ClearValue(TextBlock.ForegroundProperty);
        }

        public string DockPanelSpinBoxMargin
        {
            set
            {
                dpnlSpinBox.Margin = (Thickness)new ThicknessConverter().ConvertFromString(value);
            }
        }

        public string StackPanelSpinBoxMargin
        {
            set
            {
                spnlSpinBox.Margin = (Thickness)new ThicknessConverter().ConvertFromString(value);
            }
        }

        /// <summary>
        /// A converter replaces the built-in number formatting in both directions and receives the
        /// decimal count as parameter. Changing it rewrites the text and Tag and rebuilds the list
        /// so entries use the new format.
        /// </summary>
        public IValueConverter ValueConverterForTextBox
        {
            get
            {
                return this._ValueConverterForTextBox;
            }
            set
            {
                if (!ReferenceEquals(this._ValueConverterForTextBox, value))
                {
                    this._ValueConverterForTextBox = value;
                    // An empty value leaves the text box empty.
                    if (Value == null)
                        tbValue.Text = null;
                    else
                    {
                        tbValue.Text = this.ConvertValueToTextBox(this.ValueInternalNotRounded);
                        tbValue.Tag = tbValue.Text;
                    }
                    if (AutoCompleteContext != null)
                        UpdateAutoCompleteList();
                }
            }
        }

        /// <summary>
        /// Controls wether the wither the ValueSlider's slider is visible or not - see <see cref="TextBoxVisible"/>.
        /// 
        /// The default Value is true.
        /// </summary>
        virtual public bool SliderVisible
        {
            get { return this.slider1.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                slider1.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Controls wether the ValueSlider's text box is visible or not - see <see cref="SliderVisible"/>.
        /// 
        /// The default Value is true.
        /// </summary>
        virtual public bool TextBoxVisible
        {
            get { return this.tbValue.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                tbValue.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Visibility of Unit Label
        /// </summary>
        virtual public bool UnitLabelVisible
        {
            get { return this.txtUnit.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                txtUnit.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Controls wether the buttons of ValueSlider's text box are visible or not.
        /// 
        /// The default Value is true.
        /// </summary>
        virtual public bool ButtonsVisible
        {
            get { return this.btnIncrease.Visibility == System.Windows.Visibility.Visible && this.btnDecrease.Visibility == System.Windows.Visibility.Visible; }
            set
            {
                btnIncrease.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                btnDecrease.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        ///returns <see cref="Decimals"/> if none of <see cref="ValueConverterForTextBox"/> , <see cref="DecimalsRequiredToRepresentUserInputData"/> is set,
        ///otherwise a better value estimation is given.
        /// </summary>
        public double SliderChangeValueEstimateFromDecimalsRound
        {
            // Returns a count of decimals used as exponent by the step getters, not a step size.
            // It is decimalsRound, or that divided by the converter's Factor for a
            // FactorConverter, or at least the recorded user decimals when no converter is set:
            // Decimals 2 with four user decimals gives 4.
            get
            {
                double change = decimalsRound;
                if (this.ValueConverterForTextBox != null)
                {
                    if (this.ValueConverterForTextBox is FactorConverter)
                    {
                        double factor = (this.ValueConverterForTextBox as FactorConverter).Factor;
                        return (change / factor);
                    }
                }
                else if (DecimalsRequiredToRepresentUserInputData.HasValue)
                    change = Math.Max(change, DecimalsRequiredToRepresentUserInputData.Value);
                return change;
            }
        }

        /// <summary>
        /// A positive stored value wins; otherwise the step is the smaller of a tenth of the range
        /// and 10^-decimals, but not below range / SmallChangeMaxSteps. Example: range 100,
        /// Decimals 2: min(10, 0.01) is 0.01, raised to 0.1 if SmallChangeMaxSteps is 1000.
        /// </summary>
        public double SmallChange
        {
            get
            {
                if (_smallChange <= 0)
                {
                    var change = this.SliderChangeValueEstimateFromDecimalsRound;
                    var d_max_min = MaxSlider - MinSlider;
                    double small_change = d_max_min / 10d;
                    if (change > 0d)
                        small_change = Math.Min(small_change, 1d / Math.Pow(10d, change));

                    // The floor keeps the number of steps across the range at most
                    // SmallChangeMaxSteps.
                    var minSteps = d_max_min / SmallChangeMaxSteps;
                    if (small_change < minSteps)
                        small_change = minSteps;
                    return small_change;
                }
                return _smallChange;
            }
            // Zero or a negative value returns to the computed step; the new value is copied to
            // the inner slider through UpdateTicks.
            set
            {

                _smallChange = value;
                UpdateTicks();
            }
        }

        /// <summary>
        /// A positive stored value wins; otherwise the step is the larger of SmallChange times the
        /// configured ratio and the rounded range divided by ten times that ratio, but at least
        /// range / LargeChangeMaxSteps. Example: range 100, small step 0.1, ratio 10: max(1, 100 /
        /// 100) is 1.
        /// </summary>
        public double LargeChange
        {
            get
            {
                if (_largeChange <= 0)
                {
                    var change = this.SliderChangeValueEstimateFromDecimalsRound;
                    double d_max_min = MaxSlider - MinSlider;
                    // The range is rounded to the estimated number of decimals before it is
                    // divided.
                    double ceil_d_max_min = Math.Round(d_max_min, (int)Math.Round(change));
                    double ratio = ConfigBase.ApplicationSettings.ValueSliderLargeToSmallChangeRatio;

                    double large_change = Math.Max(SmallChange * ratio, ceil_d_max_min / (10 * ratio));

                    var minSteps =
                        d_max_min / LargeChangeMaxSteps;

                    if (large_change < minSteps)
                        large_change = minSteps;
                    return large_change;
                }
                return _largeChange;
            }
            set
            {
                _largeChange = value;
                UpdateTicks();
            }
        }

        /// <summary>
        /// Copies the step sizes into the inner slider unless a query handler cancels, then with
        /// width detection on sets the text box MinWidth to fit the widest of five sample values.
        /// Failures in either part are swallowed and leave the previous settings.
        /// </summary>
        private void UpdateTicks()
        {
            bool doCancel = false;
            // Handlers can veto the step update through the ref flag.
            if (ValueSliderOnUpdateTicksQuery != null)
                ValueSliderOnUpdateTicksQuery(this, ref doCancel);
            if (!doCancel)
            {
                try
                {
                    slider1.SmallChange = SmallChange;
                }
                catch (Exception)
                {
                }
                try
                {
                    slider1.LargeChange = LargeChange;
                }
                catch (Exception)
                {
                }
            }

            // Measuring runs only after the first load and while the text box is visible.
            if (TextBoxWidthDetection)
            {
                try
                {
                    // Skipped before Loaded, when MinWidthOnInit may not yet reflect the control's
                    // MinWidth.
                    if (_isInitialized)
                        if (tbValue != null && tbValue.Visibility == Visibility.Visible)
                        {
                            Typeface tf = new Typeface(tbValue.FontFamily, tbValue.FontStyle, tbValue.FontWeight, tbValue.FontStretch);

                            GlyphTypeface gtf;
                            // Without a glyph typeface there are no advance widths; the exception
                            // is caught below and MinWidth stays as it was.
                            if (!tf.TryGetGlyphTypeface(out gtf))
                                throw new InvalidOperationException("No glyphtypeface found");

                            // The result never drops below the width floor taken at load; an
                            // invalid floor counts as zero.
                            double w = MinWidthOnInit;
                            if (w <= 0 || double.IsNaN(w) || double.IsInfinity(w))
                                w = 0.0;

                            // One display step plus a small margin: with Decimals 2 it is 0.0101.
                            double stepSize = 1.0 / Math.Pow(10, (double)Decimals) + 0.0001;

                            // Samples are the minimum, one step from zero with the minimum's sign,
                            // the minimum moved one step outwards, the maximum plus one step and
                            // the current value, so minus signs and extra digits are covered.
                            for (int i = 0; i < 5; i++)
                            {
                                double value = 0;
                                switch (i)
                                {
                                    case 0:
                                        value = MinSlider;
                                        break;
                                    case 1:
                                        value = MinSlider;
                                        value = value < 0 ? (-1 * stepSize) : (stepSize);
                                        break;
                                    case 2:
                                        value = MinSlider;
                                        value = value < 0 ? (value - stepSize) : (value + stepSize);
                                        break;
                                    case 3:
                                        value = MaxSlider + stepSize;
                                        break;
                                    case 4:
                                        value = Value.GetValueOrDefault();
                                        break;
                                }

                                // A space is added on each side as padding in the measurement.
                                string text = " " + ConvertValueToTextBox(value) + " ";
                                var wt = tbValue.FontSize;
                                var glyphs = new ushort[text.Length];
                                var widths = new double[text.Length];
                                double totalWidth = 0;

                                // Advance widths are relative to the em size, so each is
                                // multiplied by the font size; a character missing from the font
                                // throws and is caught below.
                                for (var n = 0; n < text.Length; n++)
                                {
                                    glyphs[n] = gtf.CharacterToGlyphMap[text[n]];
                                    widths[n] = gtf.AdvanceWidths[glyphs[n]] * wt;
                                    totalWidth += widths[n];
                                }
                                w = Math.Max(w, totalWidth);
                            }
                            // Only MinWidth is set, so the text box can still grow up to its
                            // MaxWidth binding.
                            tbValue.MinWidth = w;
                        }
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// Extra decimals allowed when ConfigureSlider measures the initial value's precision.
        /// </summary>
        public int DecimalsAllowedIncreaseFromUserData
        {
            get { return _DecimalsAllowedIncreaseFromUserData; }
            set { _DecimalsAllowedIncreaseFromUserData = value; }
        }

        /// <summary>
        /// For increase slider's Thickness to represent user input with full precission. Needs <see cref="ValueConverterForTextBox"/> to be unset.
        /// </summary>
        /// <param name="inputDataText"></param>
        private void UpdateDecimalsRequiredToRepresentUserInputData(string inputDataText)
        {
            // The earlier count is cleared first, so text with no more decimals than Decimals
            // removes any extra precision kept before.
            DecimalsRequiredToRepresentUserInputData = null;
            if (string.IsNullOrEmpty(inputDataText))
                return;

            // Either '.' or ',' counts as decimal separator; the one further right is used.
            int delimPoint = inputDataText.LastIndexOf(".");
            int delimComma = inputDataText.LastIndexOf(",");

            // When both occur, the later one is taken, so "1.234,56" counts two decimals.
            if (delimPoint >= 0 && delimComma >= 0)
                delimPoint = Math.Max(delimPoint, delimComma);
            else if (delimPoint < 0)
            {
                if (delimComma < 0)
                    return;
                delimPoint = delimComma;
            }

            // Counts every character after the separator: "1.2345" gives 4, and "3." gives 0,
            // which records nothing.
            int decimals = inputDataText.Length - (int)delimPoint - 1;

            if (decimals <= 0)
                return;

            // Only precision beyond Decimals is recorded; with Decimals 2, "1.25" leaves the count
            // null.
            if (decimals <= Decimals)
                return;

            DecimalsRequiredToRepresentUserInputData = decimals;
        }

        /// <summary>
        /// Controls the number of decimals that are presented by the built in <see cref="ValueConverterForTextBox"/> or, if this converter is null,
        /// this property controls the number of decimals presented by the ValueSlider's textbox, for example
        ///    int result = (int)Math.Round(value, Decimals, MidpointRounding.AwayFromZero);
        /// </summary>
        public int Decimals
        {
            // Stored in decimalsRound, which also serves displayDecimals and the rounding of the
            // minimum step.
            get { return decimalsRound; }
            set
            {
                // Unless the box is empty, the same value is passed through slider1_ValueChanged
                // with a null sender, so the text is reformatted at once and ValueChanged is
                // raised with equal old and new values.
                decimalsRound = value;
                if (slider1 != null && !IsEmptyTextbox)
                    slider1_ValueChanged(null, new RoutedPropertyChangedEventArgs<double>(slider1.Value, slider1.Value));
                UpdateTicks();
            }
        }

        #region forward to Silder.IsSnapToTickEnabled

        /// <summary>
        /// Forwards to the inner slider.
        /// </summary>
        public bool IsSnapToTickEnabled
        {
            get { return Slider.IsSnapToTickEnabled; }
            set { Slider.IsSnapToTickEnabled = value; }
        }

        #endregion
        /// <summary>
        /// Shares the field with Decimals but changes it without reformatting the text or updating
        /// the steps.
        /// </summary>
        virtual public int displayDecimals
        {
            get { return decimalsRound; }
            set { decimalsRound = value; }
        }


        public string Unit
        {
            get
            {
                return txtUnit.Text;
            }
            set
            {
                txtUnit.Text = value;
            }
        }

        /// <summary>
        /// Indicates wether user has inputed a valid value - or Value has been set in the code-behind.
        /// 
        /// So, it indicates that with user input.
        /// 
        /// Is different from IsDragging.
        /// </summary>
        public bool UserChangedValue
        {
            // Set directly by many paths; clearing it makes the Value getter return the raw slider
            // value again.
            get { return _UserChangedValue; }
            set { _UserChangedValue = value; }
        }

        /// <summary>
        /// Returns a value for general calculation on thumb position.
        /// </summary>
        public double ValueInternalNotRounded
        {
            // The slider's value as stored, unrounded and also read while the text box is empty.
            get
            {
                return slider1.Value;
            }
        }

        public double? Value
        {
            get
            {
                // An empty text box reads as null whatever the slider holds.
                if (IsEmptyTextbox)
                    return null;
                // Before any user change, the raw slider value is returned unrounded, keeping the
                // precision of values set in code.
                if (!UserChangedValue)
                    return ValueInternalNotRounded;
                // After a user change the value is rounded as the text shows it and kept within
                // the bounds: with Decimals 1, raw 2.349 reads as 2.3.
                double val = TryRoundValueForConsistentDisplay(this.ValueInternalNotRounded);
                if (!double.IsNaN(val))
                {
                    if (val < this.MinSlider)
                        return this.MinSlider;
                    if (val > this.MaxSlider)
                        return this.MaxSlider;
                }
                return val;
            }
            set
            {
                // Null empties the text box through IsEmptyTextbox; NaN is refused with an
                // exception.
                if (!value.HasValue)
                {
                    if (!IsEmptyTextbox)
                    {
                        IsEmptyTextbox = true;
                    }
                }
                else
                {
                    if (double.IsNaN(value.Value))
                        throw new System.NotFiniteNumberException("ValueSlider.Value.set was called with NaN, Name=" + this.Name);

                    // Snapshot of the previous public value, used below to decide on the Value
                    // change notification.
                    var oldValueSaved = Value;
                    IsEmptyTextbox = false;
                    string oldEntry = tbValue == null ? "" : tbValue.Text;
                    double oldValueFromSlider = this.slider1.Value;
                    double v = value.GetValueOrDefault(0.0);
                    var showOutOfRangeMsg = 0; // 1 too big , -1 too small
                    var oldValue = value.Value;
                    // "auto expand mode"
                    if (this.MinMaxChangeableByUser)
                    {
                        // Widening happens inside the lock on the default bounds, so it never
                        // changes the reset target; each bound moves only as far as its absolute
                        // limit. Example: bounds 0..10, absolute 0..20: setting 25 raises
                        // MaxSlider to 20.
                        _lockDefaultMinMax = true;
                        if (v < this.MinSlider)
                        {
                            if (double.IsNaN(AbsoluteMin))
                                this.MinSlider = v;
                            else
                                this.MinSlider = Math.Max(v, AbsoluteMin);
                        }
                        if (v > this.MaxSlider)
                        {
                            if (double.IsNaN(AbsoluteMax))
                                this.MaxSlider = v;
                            else
                                this.MaxSlider = Math.Min(v, AbsoluteMax);
                        }
                        _lockDefaultMinMax = false;
                    }
                    // "not expanded mode"
                    if (v > this.MaxSlider)
                    {
                        // A value still above the bound is lowered to it and flagged as too high.
                        showOutOfRangeMsg = 1;
                        v = this.MaxSlider;
                    }
                    // oldValue here is the requested value, so the flag ends up 1 when the request
                    // was lowered and -1 when it was raised.
                    if (oldValue > v)
                        showOutOfRangeMsg = 1;

                    if (v < this.MinSlider)
                    {
                        showOutOfRangeMsg = -1;
                        v = this.MinSlider;
                    }
                    if (oldValue < v)
                        showOutOfRangeMsg = -1;
                    // The slider's handler is detached while the slider is written, so its native
                    // event does not enter the notification path; the change is reported
                    // explicitly below.
                    try
                    {
                        slider1.ValueChanged -= slider1_ValueChanged;
                        slider1.Value = Math.Min(Math.Max(v, this.MinSlider), this.MaxSlider);
                    }
                    finally
                    {
                        slider1.ValueChanged += slider1_ValueChanged;
                    }
                    // The text and Tag are refreshed, and the change reported, when the text or
                    // the slider value differs, so a value set to itself shows no event.
                    string printNewValue = this.ConvertValueToTextBox((double)slider1.Value);
                    // The change is sent with this control as sender and the rounded Value as new
                    // value, so it is delivered at once, never deferred.
                    if (!oldEntry.Equals(printNewValue) ||
                        !object.Equals(slider1.Value, oldValueFromSlider))
                    {
                        tbValue.Tag = printNewValue;
                        tbValue.Text = printNewValue;
                        if (slider1 != null)
                            this.slider1_ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValueFromSlider, Value.GetValueOrDefault(double.NaN)));
                    }
                    // Shows the warning with the requested and the applied value after clamping,
                    // posted to the dispatcher.
                    if (showOutOfRangeMsg != 0 && ShowLimitWarnings)
                        ShowMinMaxErrorMessageBox(this, Description, Unit, this.ConvertValueToTextBox(oldValue), this.ConvertValueToTextBox(v), showOutOfRangeMsg, false);

                    // The Value notification is raised only when the public value changed;
                    // UpdateSliderValue may raise another one.
                    if (oldValueSaved != Value)
                        RaisePropertyChanged("Value");
                    AjustSliderColor(value);
                    UpdateAutoCompleteList();
                }
            }
        }

        /// <summary>
        /// Sets the value of the slider. When value is null or Nan, the text box becomes empty.
        /// 
        /// If the value of the slider is out of bounds, the value of the slider is raised to the minimum of maximum
        /// value. If you dont't don't want to have "helpful" intervention, use SetValue - this method hides the limit warnings,
        /// starting with Value = value.
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="HideLimitWarnings"></param>
        public void SetValue(double? Value, bool HideLimitWarnings)
        {
            // Without hiding, this is the plain Value setter with its widening and warnings.
            if (!HideLimitWarnings)
            {
                this.Value = Value;
                return;
            }
            // Null and NaN both empty the text box.
            if (double.IsNaN(Value.GetValueOrDefault(double.NaN)))
            {
                this.IsEmptyTextbox = true;
                return;
            }
            // Out-of-range values are clamped before the setter sees them, so the setter neither
            // widens the bounds nor warns.
            if (Value.Value < this.MinSlider)
            {
                this.Value = this.MinSlider;
                return;
            }
            if (Value.Value > this.MaxSlider)
            {
                this.Value = this.MaxSlider;
                return;
            }
            this.Value = Value;
        }

        /// <summary>
        /// Converts the value, that is set in the code behinf, to a value of type string, that is printed on the textbox.
        /// 
        /// Is used for rounding, using the user's autocompletion values, and ajusting the expansion as well as for outputting error messages etc.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ConvertValueToTextBox(double value)
        {
            // Formats with the larger of Decimals and the recorded user decimals, so typed
            // precision stays visible.
            return ConvertValueToTextBox(value, Math.Max(this.Decimals, DecimalsRequiredToRepresentUserInputData.GetValueOrDefault(0)));
        }

        /// <summary>
        /// <see cref="ConvertValueToTextBox(double)"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="CustomDecimals"></param>
        /// <returns></returns>
        public string ConvertValueToTextBox(double value, int CustomDecimals)
        {
            // The converter receives the decimal count as its parameter and must return a string.
            if (this.ValueConverterForTextBox != null)
                return this.ValueConverterForTextBox.Convert(value, typeof(string), CustomDecimals, null) as string;

            // Without a converter the built-in formatter is used with the given decimal count.
            return DentalConfig.UserInputFloat.ToString(value, CustomDecimals, false);
        }

        public double TryRoundValueForConsistentDisplay(double value)
        {
            // Uses the same decimal count as the text, so the number matches what is shown.
            return TryRoundValueForConsistentDisplay(value, Math.Max(this.Decimals, DecimalsRequiredToRepresentUserInputData.GetValueOrDefault(0)));
        }

        /// <summary>
        /// <see cref="TryRoundValueForConsistentDisplay(double)"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="CustomDecimals"></param>
        /// <returns></returns>
        public double TryRoundValueForConsistentDisplay(double value, int CustomDecimals)
        {
            // With a converter the value is formatted and parsed back, so the result equals what
            // the text box displays.
            if (this.ValueConverterForTextBox != null)
                return (double)this.ValueConverterForTextBox.ConvertBack(
                    ValueConverterForTextBox.Convert(value, typeof(string), CustomDecimals, null) as string,
                    typeof(double), null, null);

            // Math.Round uses banker's rounding at midpoints: 2.25 with one decimal becomes 2.2;
            // the result is then kept within the bounds.
            double roundedValue = Math.Round(value, CustomDecimals);
            CheckIfValueExceedBoundsAndCorrectThen(ref roundedValue);

            return roundedValue;
        }

        private void CheckIfValueExceedBoundsAndCorrectThen(ref double value)
        {
            // Clamps to MinSlider or MaxSlider in place; values inside are left alone.
            if (value < MinSlider)
                value = MinSlider;
            else
                if (value > MaxSlider)
                value = MaxSlider;
        }


        private void AjustSliderColor(double? value)
        {
            // Background changes only while the text box is visible, a default exists and
            // ChangeColorWhenNonDefaultValue is set; otherwise it keeps its current brush.
            if (TextBoxVisible)
                if (DefaultValue != null)
                    if (value != DefaultValue && ChangeColorWhenNonDefaultValue)
                        this.Background = new SolidColorBrush(ColorForNonDefaultValue);

            if (TextBoxVisible)
                if (DefaultValue != null)
                    if (value == DefaultValue && ChangeColorWhenNonDefaultValue)
                        this.Background = new SolidColorBrush(ColorForDefaultValue);
        }

        public void ShowMinMaxErrorMessageBox(object sender, string Description, string Unit, string oldValueForDisplay, string newValueForDisplay, int minOrMaxError, bool doNotCallBeginInvoke)
        {
            // A global application setting silences every warning, whatever handler is set.
            if (ConfigBase.ApplicationSettings.ValueSliderDisableMinMaxErrorMessageBoxes)
                return;

            // The handler may be the default, any other delegate, or null for no warning.
            if (this.ValueSliderShowMinMaxErrorMessageBoxHandler != null)
                this.ValueSliderShowMinMaxErrorMessageBoxHandler(sender, Description, Unit,
                   oldValueForDisplay, newValueForDisplay, minOrMaxError, doNotCallBeginInvoke);
        }


        public static void ShowMinMaxErrorMessageBoxDefaultImplementation(object sender, string Description, string Unit,
            string oldValueForDisplay, string newValueForDisplay, int minOrMaxError, bool doNotCallBeginInvoke)
        {
            // Returns at once when both texts are non-blank and read the same.
            if (!string.IsNullOrWhiteSpace(oldValueForDisplay) && !string.IsNullOrWhiteSpace(newValueForDisplay)
                && string.Equals(oldValueForDisplay, newValueForDisplay))
                return;
            // Without a running application dispatcher the box is shown directly on the calling
            // thread.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                try
                {
                    // A first call reposts itself at Send priority with doNotCallBeginInvoke set,
                    // so the box opens after the current handler finishes.
                    if (!doNotCallBeginInvoke)
                    {
                        // Exceptions while showing the posted box are reported only when a
                        // debugger is attached, and otherwise ignored.
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                            new SendOrPostCallback(delegate (object param0)
                            {
                                try
                                {

                                    ShowMinMaxErrorMessageBoxDefaultImplementation(sender, Description, Unit,
                                        oldValueForDisplay, newValueForDisplay, minOrMaxError, true);
                                }
                                catch (Exception ex)
                                {
                                    if (Debugger.IsAttached)
                                    {
                                        DentalConfig.ErrorReporting.HandleException(ex, false);
                                    }
                                }
                            }), null);
                        return;
                    }
                    else if (!object.ReferenceEquals(Application.Current.Dispatcher.Thread, System.Threading.Thread.CurrentThread))
                        return;
                }
                catch (Exception ex)
                {
                    if (Debugger.IsAttached)
                    {
                        DentalConfig.ErrorReporting.HandleException(ex, false);
                    }
                    return;
                }
            }
            // Null unit and description are treated as empty so the message can be built.
            if (Unit == null)
                Unit = "";
            if (Description == null)
                Description = "";
            string newDescription = Description;
            // When the description has a translation differing from it, the text used in the
            // message body becomes the translation with the original in parentheses.
            bool descriptionTranslated =
                ConfigBase.Translation.TryTranslate(Description, ref newDescription);
            {
                string realDescription = newDescription;
                // Only a translation that differs from the source adds the original in
                // parentheses.
                if (descriptionTranslated && !string.Equals(Description, newDescription))
                    realDescription += "(" + Description + ")";
                Description = realDescription;
            }
            try
            {
                // Code 0 uses one formatted invalid-input text; positive codes build a too-high
                // message, negative codes a too-low message, each from translated pieces around
                // the values and unit.
                if (minOrMaxError == 0)
                {
                    string message = "";
                    if (!string.IsNullOrWhiteSpace(newDescription))
                        newDescription = " (" + newDescription.Trim() + ") ";
                    else
                        newDescription = "";
                    // The translated template receives the entered text, the text written back and
                    // the bracketed description.
                    message += ConfigBase.Translation.StringFormat("ValueSliderValueInvalid", oldValueForDisplay, newValueForDisplay, newDescription);
                    SolverenMessageBox.Show(message, newDescription, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (minOrMaxError > 0)
                {
                    // The body uses the description with the original added, while the caption
                    // uses the translated description alone.
                    string message = "";
                    message += ConfigBase.Translation["ValueSliderValueTooHighBegin"];
                    message += Description;
                    message += ConfigBase.Translation["ValueSliderValueTooHighBetweenDescriptionAndValue"];
                    message += oldValueForDisplay + Unit;
                    message += ConfigBase.Translation["ValueSliderValueTooHighBetweenValueAndNewValue"];
                    message += newValueForDisplay + Unit;
                    message += ConfigBase.Translation["ValueSliderValueTooHighEnd"];

                    SolverenMessageBox.Show(
                        message,
                        newDescription + ConfigBase.Translation["ValueSliderValueTooHigh"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    string message = "";
                    message += ConfigBase.Translation["ValueSliderValueTooLowBegin"];
                    message += Description;
                    message += ConfigBase.Translation["ValueSliderValueTooLowBetweenDescriptionAndValue"];
                    message += oldValueForDisplay + Unit;
                    message += ConfigBase.Translation["ValueSliderValueTooLowBetweenValueAndNewValue"];
                    message += newValueForDisplay + Unit;
                    message += ConfigBase.Translation["ValueSliderValueTooLowEnd"];

                    SolverenMessageBox.Show(
                        message,
                        newDescription + ConfigBase.Translation["ValueSliderValueTooLow"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                if (Debugger.IsAttached)
                {
                    DentalConfig.ErrorReporting.HandleException(ex, false);
                }
            }
        }


        public double TickFrequency
        {
            get { return Slider.TickFrequency; }
            set { Slider.TickFrequency = value; }
        }

        private bool IsEmptyTextbox
        {
            get { return _isEmptyTextbox; }
            set
            {
                // Captures the raw value as old value, or NaN when the box is already empty.
                double oldValueFromSlider = !IsEmptyTextbox ? this.ValueInternalNotRounded : double.NaN;
                if (_isEmptyTextbox != value)
                {
                    _isEmptyTextbox = value;
                    // Entering the empty state clears the text; leaving it only clears the flag,
                    // and the caller must write the text.
                    if (_isEmptyTextbox)
                        tbValue.Text = "";
                    // Entering the empty state passes NaN through slider1_ValueChanged with this
                    // control as sender; UpdateSliderValue then clears the text and rebuilds the
                    // list without raising ValueChanged.
                    if (slider1 != null && _isEmptyTextbox)
                        slider1_ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValueFromSlider, double.NaN));
                }
            }
        }

        /// <summary>
        /// Sets Minimum, Maximum, SmallChange, LargeChange, doUpdateValue and Value of the <see cref="ValueSlider" />'s slider.
        /// 
        /// If SmallChange==-1, which is default, SmallChange is computed by <see cref="SmallChange"/>.
        /// 
        /// The parameter <see cref="ValueSlider.DefaultValue" /> ist not changed, if it has a Value assigned.
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <param name="currentValue"></param>
        /// <param name="raiseEventChanged"></param>
        /// <param name="CustomStepSize"></param>
        public void ConfigureSlider(double minValue, double maxValue, double? currentValue, bool raiseEventChanged, double? CustomStepSize = null)
        {
            // Captures the old value, null when the box is empty, for the final change report.
            double? oldValueFromSlider = Value == null ? (double?)null : ValueInternalNotRounded;
            // A maximum below the minimum is raised to the minimum, giving a single-point range.
            if (maxValue < minValue)
                maxValue = minValue;
            // The requested value is clamped into the new range; null becomes NaN and leads to an
            // empty box.
            double currentValueLimited = (currentValue == null) ? double.NaN :
                Math.Min(maxValue, Math.Max((double)currentValue, minValue));

            // Precision from earlier typed input is dropped before the new value is set.
            DecimalsRequiredToRepresentUserInputData = null;
            // The lock keeps the bound setters, which report clamped moves directly, from raising
            // ValueChanged while the slider is rearranged; only the final report below may raise it.
            using (ValueChangedEventTemporaryLock)
            {
                try
                {
                    // The slider's handler is detached while the slider is rearranged, so intermediate
                    // moves are not reported through it.
                    slider1.ValueChanged -= slider1_ValueChanged;
                    // A positive custom step becomes the fixed SmallChange and is pushed to the slider
                    // at once.
                    if (CustomStepSize != null && CustomStepSize.Value > 0)
                    {
                        _smallChange = CustomStepSize.Value;
                        UpdateTicks();
                    }

                    // The slider value is moved into the new range before the bounds change, so the
                    // bound setters do not clamp it somewhere else.
                    if (slider1.Value < minValue)
                        slider1.Value = currentValue != null ? currentValueLimited : minValue;
                    else if (slider1.Value > maxValue)
                        slider1.Value = currentValue != null ? currentValueLimited : maxValue;

                    // Bounds are set through their setters, so absolute limits and the other bound are
                    // kept in order.
                    MinSlider = minValue;
                    MaxSlider = maxValue;
                    _defaultMin = minValue;
                    _defaultMax = maxValue;
                    // Without a text box converter, records the precision of the value formatted
                    // with Decimals + DecimalsAllowedIncreaseFromUserData decimals, so with the
                    // defaults at most one extra decimal is kept.
                    if (currentValue != null)
                    {
                        if (ValueConverterForTextBox == null)
                            UpdateDecimalsRequiredToRepresentUserInputData(
                                ConvertValueToTextBox(
                                    currentValueLimited, Decimals + DecimalsAllowedIncreaseFromUserData));
                        this.slider1.Value = currentValueLimited;
                        currentValue = currentValueLimited;
                        IsEmptyTextbox = false;
                    }
                    else
                    {
                        // A null current value empties the box.
                        IsEmptyTextbox = true;
                    }
                }
                finally
                {
                    slider1.ValueChanged += slider1_ValueChanged;
                }
            }
            // The final report goes through UpdateSliderValue, raising ValueChanged only when
            // raiseEventChanged is set.
            if (oldValueFromSlider != this.Value)
                RaisePropertyChanged("Value");
            // NaN old or new values become null in the event.
            this.UpdateSliderValue(new RoutedPropertyChangedEventArgs<double>(oldValueFromSlider.GetValueOrDefault(double.NaN), currentValue.GetValueOrDefault(double.NaN)), raiseEventChanged);
        }

        /// <summary>
        /// Sets the maximum and minimum of the slider by setting the auto extension properties.
        /// 
        /// This method has no immediate effect if the Type has not MinMax auto extensions,
        /// like auto cutting and expanding properties. In this case, the auto extension properties must
        /// be set manually, if necessary (normally unnecessary).
        /// </summary>
        /// <param name="absoluteMin"></param>
        /// <param name="absoluteMax"></param>
        public void SetAbsoluteMinAndAbsoluteMax(double absoluteMin, double absoluteMax)
        {
            // The current raw value is kept and set again at the end, so the usual notifications
            // and warnings run once.
            double oldValue = this.ValueInternalNotRounded;
            // Reversed limits are swapped, so (20, 5) is treated as 5..20.
            if (absoluteMax < absoluteMin)
            {
                var a = absoluteMax;
                absoluteMax = absoluteMin;
                absoluteMin = a;
            }

            try
            {
                slider1.ValueChanged -= slider1_ValueChanged;
                // Slider bounds are narrowed into the new limits before the limits are stored; a
                // NaN limit leaves its side alone.
                if (!Double.IsNaN(absoluteMin) && this.MinSlider < absoluteMin)
                {
                    this.MinSlider = absoluteMin;
                }
                if (!Double.IsNaN(absoluteMax) && this.MaxSlider > absoluteMax)
                {
                    this.MaxSlider = absoluteMax;
                }
                // A value outside the limits is replaced by the nearer limit before being set
                // again.
                if (slider1.Value < absoluteMin)
                    oldValue = absoluteMin;
                else if (slider1.Value > absoluteMax)
                    oldValue = absoluteMax;

                // Absolute limits are stored after narrowing, so their setters find the bounds
                // already inside them.
                AbsoluteMin = absoluteMin;
                AbsoluteMax = absoluteMax;
            }
            finally
            {
                slider1.ValueChanged += slider1_ValueChanged;
            }
            // Set after the handler is reattached, so the value path reports the change and may
            // warn.
            Value = oldValue;
        }

        /// <summary>
        /// Silenecs the slider's value by prints error messages.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="raiseEventChanged"></param>
        private void UpdateSliderValue(RoutedPropertyChangedEventArgs<double> e, bool raiseEventChanged)
        {
            // Common end of every change path: it takes over any pending deferred change, writes
            // text and Tag, raises ValueChanged and the Value notification when asked, and
            // rebuilds the list; exceptions are reported and swallowed.
            bool setCursorNormalAtEnd = false;
            try
            {
                // A raised change supersedes the queued one, so the timer is stopped and the
                // pending entry cleared; the wait cursor is reset at the end.
                if (raiseEventChanged && _PendingValueChangedRaisedByTimerToAvoidInputLag != null)
                {
                    if (_ValueChangedRaisedByTimerToAvoidInputLagTimer != null)
                        _ValueChangedRaisedByTimerToAvoidInputLagTimer.Stop();
                    if (IfValueChangedRaisedByTimerUseWaitCursor)
                        setCursorNormalAtEnd = true;
                    _PendingValueChangedRaisedByTimerToAvoidInputLag = null;
                }

                // e.NewValue may be NaN for an empty box.
                double value = e.NewValue;

                AjustSliderColor(value);
                // In the empty state the text is kept empty and no event is raised.
                if (IsEmptyTextbox)
                {
                    if (!double.IsNaN(e.NewValue))
                    {
                        _isEmptyTextbox = false;
                    }
                    tbValue.Text = "";
                }
                else
                {
                    // The Tag is set to the same text, so ApplyTextboxValue later recognises it as
                    // unchanged.
                    string s = ConvertValueToTextBox(value);
                    tbValue.Tag = s;
                    tbValue.Text = s;

                    if (raiseEventChanged)
                    {
                        // NaN values become null in the event, so subscribers see an empty box as
                        // null.
                        double? newValue = (double.IsNaN(e.NewValue)) ? (double?)null : e.NewValue;
                        double? oldValue = (double.IsNaN(e.OldValue)) ? (double?)null : e.OldValue;
                        RoutedPropertyChangedEventArgs<double?> argument = new RoutedPropertyChangedEventArgs<double?>(oldValue, newValue);
                        // An exception from a subscriber is reported and does not stop the rest of
                        // the update.
                        if (this.ValueChanged != null)
                            try
                            {
                                this.ValueChanged(this, argument);
                            }
                            catch (Exception ex)
                            {
                                ErrorReporting.HandleException(ex, false);
                            }
                        // Compares the nullable values; a change raised with equal old and new
                        // values, as from the Decimals setter, raises no property notification.
                        if (newValue != oldValue)
                            RaisePropertyChanged("Value");

                    }
                }
                // The list is rebuilt after every change, so the current value drops out of it.
                UpdateAutoCompleteList();
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex, false);
            }
            finally
            {
                // The cursor is reset only while it is still the wait cursor, so a cursor set by
                // others stays.
                if (IfValueChangedRaisedByTimerUseWaitCursor && setCursorNormalAtEnd)
                    try
                    {
                        if (slider1 != null && object.ReferenceEquals(slider1.Cursor, Cursors.Wait))
                        {
                            slider1.Cursor = null;
                            Cursor = null;
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorReporting.HandleException(new Exception("IfValueChangedRaisedByTimerUseWaitCursor disable catch", ex), false);
                    }
            }

        }

        /// <summary>
        /// Focusing the text box opens the list of recent values.
        /// </summary>
        private void textBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            ShowAutoCompletePopup();
        }

        /// <summary>
        /// A click in the text box toggles the list when it has entries.
        /// </summary>
        private void tbValue_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (myListBox.Items.Count > 0)
            {
                if (myPopup.IsOpen)
                {
                    myPopup.IsOpen = false;
                }
                else
                    ShowAutoCompletePopup();
            }
        }

        /// <summary>
        /// On unload the current raw value is stored in the recent list when the control is
        /// visible, not empty and has a context.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A collapsed or hidden control, an empty box or a missing context stores nothing.
            if (Visibility != Visibility.Visible || Value == null || string.IsNullOrEmpty(AutoCompleteContext))
                return;
            AddAutoCompleteValue(ValueInternalNotRounded);
        }

        private void AddAutoCompleteValue(double value)
        {
            // Nothing is stored without the dictionary or a context, or for NaN and infinite
            // values.
            if (_savedValues == null || string.IsNullOrEmpty(AutoCompleteContext) || double.IsNaN(value) || double.IsInfinity(value))
                return;
            // The value moves to the front of an existing list, and the oldest entries are dropped
            // beyond the configured count. Example: 1, 2, 3 plus 2 gives 2, 1, 3, and a limit of 2
            // leaves 2, 1; a negative limit empties the list.
            if (_savedValues.ContainsKey(AutoCompleteContext))
            {
                List<double> values = _savedValues[AutoCompleteContext];
                // Exact equality of doubles decides whether the value is already stored.
                if (values.Contains(value))
                    values.Remove(value);
                values.Insert(0, value);
                while (values.Count > Math.Max(0, ConfigBase.ApplicationSettings.ValueSliderStoredValueCount))
                    values.RemoveAt(values.Count - 1);
            }
            else
            {
                // A new context starts with this single value, without trimming.
                List<double> l = new List<double>();
                l.Add(value);
                _savedValues.Add(AutoCompleteContext, l);
            }

            UpdateAutoCompleteList();
        }

        private void RemoveAutoCompleteValue(double value)
        {
            // Same guards as adding; an unknown context or value changes nothing.
            if (_savedValues == null || string.IsNullOrEmpty(AutoCompleteContext) || double.IsNaN(value) || double.IsInfinity(value))
                return;
            if (_savedValues.ContainsKey(AutoCompleteContext))
            {
                List<double> values = _savedValues[AutoCompleteContext];
                if (values.Contains(value))
                    values.Remove(value);
                // Assigns back the same list, which was already changed in place.
                _savedValues[AutoCompleteContext] = values;
            }
        }


        private void RemoveAutoCompleteValue()
        {
            // Drops the whole context; later values create a new list.
            if (_savedValues == null || string.IsNullOrEmpty(AutoCompleteContext))
                return;
            if (_savedValues.ContainsKey(AutoCompleteContext))
                _savedValues.Remove(AutoCompleteContext);
        }

        private void ShowAutoCompletePopup()
        {
            // The context is generated on first focus, when the control is already in the visual
            // tree and its ancestors can be searched.
            if (AutoCompleteContext == null)
                GenerateAutoCompleteContext();
            // The popup opens only when showing is allowed and the list has entries.
            if (HasToShowAutoCompletePopup && myListBox.Items.Count > 0)
            {
                myPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Returns whether focus moved to the slider, or null when there is no slider.
        /// </summary>
        public bool? FocusActualSliderElement()
        {
            if (this.slider1 != null)
                return this.slider1.Focus();
            else
                return null;
        }

        public bool? IsActualySliderElementFocused
        {
            get
            {
                if (this.slider1 == null)
                    return null;
                return this.slider1 != null && slider1.IsFocused;
            }
        }

        /// <summary>
        /// Direct access to the inner slider; changing its Minimum or Maximum here bypasses
        /// MinSlider and MaxSlider, so their fields and the default bounds are not updated.
        /// </summary>
        public System.Windows.Controls.Slider Slider
        {
            get
            {
                return this.slider1;
            }
        }

        [Obsolete("Don't access internal GUI elements directly.")]
        public System.Windows.Controls.TextBox TextBox
        {
            get
            {
                return this.tbValue;
            }
        }

        #region GUI Settings proxy properties

        #region Slider, Description & Unit (wrapped, no loss of functionality)

        [Obsolete("Not used since Win8")]
        public double SliderWidth
        {
            get { return slider1.Width; }
            set { slider1.Width = value; }
        }

        [Obsolete("Not used since Win8")]
        public double SliderHeight
        {
            get { return slider1.Height; }
            set { slider1.Height = value; }
        }

        [Obsolete("Not used since Win8")]
        public double SliderMinWidth
        {
            get { return slider1.MinWidth; }
            set { slider1.MinWidth = value; }
        }

        [Obsolete("Not used since Win8")]
        public double SliderMinHeight
        {
            get { return slider1.MinHeight; }
            set { slider1.MinHeight = value; }
        }

        [Obsolete("Not used since Win8")]
        public double SliderMaxWidth
        {
            get { return slider1.MaxWidth; }
            set { slider1.MaxWidth = value; }
        }

        [Obsolete("Not used since Win8")]
        public HorizontalAlignment SliderHorizontalAlignment
        {
            get { return slider1.HorizontalAlignment; }
            set { slider1.HorizontalAlignment = value; }
        }

        [Obsolete("Not used since Win8")]
        public double SliderMaxHeight
        {
            get { return slider1.MaxHeight; }
            set { slider1.MaxHeight = value; }
        }

        [Obsolete("Not used since Win8")]
        public double DescriptionMinWidth
        {
            get { return txtDescription.MinWidth; }
            set { txtDescription.MinWidth = value; }
        }

        [Obsolete("Not used since Win8")]
        public double DescriptionMinHeight
        {
            get { return txtDescription.MinHeight; }
            set { txtDescription.MinHeight = value; }
        }

        [Obsolete("Not used since Win8")]
        public double DescriptionMaxWidth
        {
            get { return txtDescription.MaxWidth; }
            set { txtDescription.MaxWidth = value; }
        }

        [Obsolete("Not used since Win8")]
        public double DescriptionMaxHeight
        {
            get { return txtDescription.MaxHeight; }
            set { txtDescription.MaxHeight = value; }
        }

        [Obsolete("Not used since Win8")]
        public double UnitMinWidth
        {
            get { return txtUnit.MinWidth; }
            set { txtUnit.MinWidth = value; }
        }

        [Obsolete("Not used since Win8")]
        public double UnitMinHeight
        {
            get { return txtUnit.MinHeight; }
            set { txtUnit.MinHeight = value; }
        }

        [Obsolete("Not used since Win8")]
        public double TextMinWidth
        {
            get { return tbValue.MinWidth; }
            set { tbValue.MinWidth = value; }
        }

        [Obsolete("Not used since Win8")]
        public double TextMinHeight
        {
            get { return tbValue.MinHeight; }
            set { tbValue.MinHeight = value; }
        }

        [Obsolete("Not used since Win8")]
        public double TextMaxWidth
        {
            get { return tbValue.MaxWidth; }
            set { tbValue.MaxWidth = value; }
        }

        [Obsolete("Not used since Win8")]
        public double TextMaxHeight
        {
            get { return tbValue.MaxHeight; }
            set { tbValue.MaxHeight = value; }
        }

        #endregion


        #endregion

        /// <summary>
        /// Right-clicking resets to the default value, unless the bounds are user-changeable, where
        /// the right click opens the menu, or the text box is hidden.
        /// </summary>
        private void stackPanel_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DefaultValue.HasValue && !MinMaxChangeableByUser && TextBoxVisible)
            {
                this.Value = DefaultValue;
                // Cleared after the set, so the Value getter returns the raw default unrounded.
                _UserChangedValue = false;
            }
        }

        /// <summary>
        /// Turning the wheel over the slider leaves the empty state; the text is written by the
        /// next value change.
        /// </summary>
        private void slider1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (IsEmptyTextbox)
            {
                IsEmptyTextbox = false;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name for data bindings.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Focus slider, when mouse moves over it AND the ValueSlider is in the visible tree 
        /// 
        /// Exception is raised when window is closed or not yet initialized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // On the first wheel turn the slider gets focus; unless the control-level handler has
            // already stepped, the same event is raised on it. It is then marked handled so it is
            // not processed a second time; exceptions while focusing are swallowed.
            try
            {
                if (slider1 != null)
                {
                    if (!slider1.IsFocused)
                    {
                        bool alreadyStepped = AllowMouseWheelWithoutFocus || IsFocused;
                        slider1.Focus();
                        if (!alreadyStepped)
                            slider1.RaiseEvent(e);
                        e.Handled = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marks the list's selection change handled so it does not bubble to enclosing selectors.
        /// </summary>
        private void myListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Sets Value to the nearer bound when it lies outside MinSlider..MaxSlider; an empty value
        /// is left alone.
        /// </summary>
        private void CoerceValueFaked()
        {
            var value = Value;
            if (!value.HasValue)
                return;
            var value_ = value.Value;
            if (value_ < MinSlider)
                Value = MinSlider;
            if (value_ > MaxSlider)
                Value = MaxSlider;
        }
        /// <summary>
        /// Null for an empty box. The coerce callback yields MinSlider or, when rounding pushes it
        /// past, its rounded form, so this is true when the displayed or the raw value sits at the
        /// lower bound as shown.
        /// </summary>
        public bool? ValueIsMinimumAlmostReached
        {
            get
            {
                if (this.Value == null)
                    return null;
                return Value == (double)ValueSliderCoerceValueCallback(slider1, MinSlider) ||
                    (ValueInternalNotRounded == (double)ValueSliderCoerceValueCallback(slider1, MinSlider));
            }
        }
        /// <summary>
        /// Upper-bound counterpart of ValueIsMinimumAlmostReached; null for an empty box.
        /// </summary>
        public bool? ValueIsMaximumAlmostReached
        {
            get
            {
                if (this.Value == null)
                    return null;
                return Value == (double)ValueSliderCoerceValueCallback(slider1, MaxSlider) ||
                    (ValueInternalNotRounded == (double)ValueSliderCoerceValueCallback(slider1, MaxSlider));
            }
        }

        /// <summary>
        /// Lets the text box show its own menu, suppresses the menu when bounds are fixed, and
        /// otherwise shows only applicable items: reset when bounds differ from the reset target,
        /// expand at a bound that is inside its absolute limit, and cut when the value is at
        /// neither bound.
        /// </summary>
        protected virtual void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Opening inside the text box returns unhandled, so the text box's own menu appears.
            if (UIHelper.IsElementExistsInVisualTree(e.OriginalSource as FrameworkElement, this.tbValue))
                // hack due to focus tracking issues
                return;
            // With fixed bounds the control's menu is suppressed, and right-click resets to the
            // default instead.
            if (!MinMaxChangeableByUser)
            {
                e.Handled = true;
                return;
            }
            // Reset is offered when either bound differs from the bounds taken at load or
            // ConfigureSlider.
            bool isExpanded =
                (this.MinSlider != this._defaultMin) ||
                (!(this.MaxSlider == this._defaultMax));
            menuItemExpandReset.Visibility = isExpanded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // An empty box counts as at the bound; a NaN AbsoluteMin makes the comparison false,
            // so expand-low is hidden.
            isExpanded =
                (this.ValueIsMinimumAlmostReached.GetValueOrDefault(true) && this.MinSlider > this.AbsoluteMin);
            menuItemExpandLow.Visibility = isExpanded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            isExpanded =
                (this.ValueIsMaximumAlmostReached.GetValueOrDefault(true) && this.MaxSlider < this.AbsoluteMax);
            menuItemExpandHigh.Visibility = isExpanded ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // Cutting is offered only when the value is at neither bound; an empty box counts as
            // at a bound and hides both cut items.
            isExpanded =
                (this.ValueIsMinimumAlmostReached.GetValueOrDefault(true) || this.ValueIsMaximumAlmostReached.GetValueOrDefault(true));
            menuItemCutLow.Visibility = isExpanded ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            menuItemCutHigh.Visibility = isExpanded ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // Cut headers show the value at which the bound would be placed.
            if (!isExpanded)
            {
                menuItemCutLow.Header = ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutLowAtValue", (double)this.Value);
                menuItemCutHigh.Header = ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutHighAtValue", (double)this.Value);
            }
            // If no item is visible, the menu is suppressed rather than opened empty.
            if (this.ContextMenu.Items.Cast<UIElement>().All(item => item.Visibility != Visibility.Visible))
                e.Handled = true;
        }

        #region autoexpand

        /// <summary>
        /// Raised after every menu action that changed the bounds.
        /// </summary>
        public event ValueSliderOnUserChangedExpansionHandler OnUserChangedExpansion;

        /// <summary>
        /// Restores the reset bounds after clamping them into the absolute limits; NaN limits do
        /// not clamp. The lock keeps the reset target from being overwritten by the bound setters.
        /// </summary>
        protected virtual void OnMenuItemExpandResetClick(object sender, RoutedEventArgs e)
        {
            // Held while the bounds are set, so the reset target stays where it is.
            _lockDefaultMinMax = true;

            if (_defaultMin < AbsoluteMin)
                _defaultMin = AbsoluteMin;
            else if (_defaultMin > AbsoluteMax)
                _defaultMin = AbsoluteMax;
            if (_defaultMax < AbsoluteMin)
                _defaultMax = AbsoluteMin;
            else if (_defaultMax > AbsoluteMax)
                _defaultMax = AbsoluteMax;

            // Each bound is set only when it differs, to avoid extra notifications.
            if (this.MinSlider != _defaultMin)
                this.MinSlider = _defaultMin;
            if (this.MaxSlider != _defaultMax)
                this.MaxSlider = _defaultMax;
            _lockDefaultMinMax = false;

            UpdateTicks();
            if (OnUserChangedExpansion != null)
                OnUserChangedExpansion(this);
        }

        /// <summary>
        /// Widens the lower bound to AbsoluteMin; the menu offers this only when the value sits at
        /// a minimum that is above that limit.
        /// </summary>
        protected virtual void OnMenuItemExpandLowClick(object sender, RoutedEventArgs e)
        {
            _lockDefaultMinMax = true;

            // Lowering MinSlider leaves the value where it is, since it is already at least the
            // new bound.
            this.MinSlider = AbsoluteMin;

            _lockDefaultMinMax = false;

            UpdateTicks();
            if (OnUserChangedExpansion != null)
                OnUserChangedExpansion(this);
        }

        /// <summary>
        /// Widens the upper bound to AbsoluteMax, leaving the reset target unchanged.
        /// </summary>
        protected virtual void OnMenuItemExpandHighClick(object sender, RoutedEventArgs e)
        {
            _lockDefaultMinMax = true;

            this.MaxSlider = AbsoluteMax;

            _lockDefaultMinMax = false;

            UpdateTicks();
            if (OnUserChangedExpansion != null)
                OnUserChangedExpansion(this);
        }

        /// <summary>
        /// Cuts the lower bound at the current value; an empty box changes nothing.
        /// </summary>
        protected virtual void OnMenuItemCutLowClick(object sender, RoutedEventArgs e)
        {
            if (this.Value != null)
            {
                _lockDefaultMinMax = true;
                this.MinSlider = (double)(this.Value);
                _lockDefaultMinMax = false;
                UpdateTicks();
                if (OnUserChangedExpansion != null)
                    OnUserChangedExpansion(this);
            }
        }

        /// <summary>
        /// Cuts the upper bound at the current value; an empty box changes nothing.
        /// </summary>
        protected virtual void OnMenuItemCutHighClick(object sender, RoutedEventArgs e)
        {
            if (this.Value != null)
            {
                _lockDefaultMinMax = true;
                this.MaxSlider = (double)(this.Value);
                _lockDefaultMinMax = false;
                UpdateTicks();
                if (OnUserChangedExpansion != null)
                    OnUserChangedExpansion(this);
            }
        }
        #endregion

        #region autocomplete list box values
        /// <summary>
        /// Reads the XML file: one element per context, its name encoded with XmlConvert, and one
        /// child per value written in invariant format. Any failure, such as a missing file or an
        /// unreadable number, stops reading and keeps the contexts read so far.
        /// </summary>
        private static void LoadSavedValues()
        {
            // The dictionary is created before reading, so it exists even when the file is
            // missing.
            _savedValues = new Dictionary<string, List<double>>();
            string fileFullPath = System.IO.Path.Combine(ConfigBase.ApplicationSettings.UserSettingsStorageDir, _savedValuesFile);
            try
            {
                // The path combines the user settings folder with the fixed file name.
                XDocument xmlDoc = XDocument.Load(fileFullPath);
                XElement root = xmlDoc.Root;
                foreach (var e in root.Elements())
                {
                    // Element names are decoded, since context names may hold characters not
                    // allowed in XML names.
                    string s = System.Xml.XmlConvert.DecodeName(e.Name.ToString());
                    // XmlConvert reads numbers independent of the user's culture.
                    List<double> vals = e.Elements().Select(d => System.Xml.XmlConvert.ToDouble(d.Value)).ToList();
                    _savedValues.Add(s, vals);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes all contexts back to the file; stored values reach disk only when this is called.
        /// An empty dictionary writes an empty file; write failures are ignored.
        /// </summary>
        public static void SaveStoredValues()
        {
            // Nothing is written when no values were loaded.
            if (_savedValues == null)
                return;
            string fileFullPath = Path.Combine(ConfigBase.ApplicationSettings.UserSettingsStorageDir, _savedValuesFile);
            string dir = Path.GetDirectoryName(fileFullPath);
            // The settings folder is created when missing, outside the try block.
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            try
            {
                XElement root = new XElement("ValueSliders");
                foreach (var item in _savedValues)
                {
                    // Context names are encoded so they form valid element names, matching the
                    // decoding on load.
                    XElement name = new XElement(System.Xml.XmlConvert.EncodeName(item.Key));
                    root.Add(name);
                    foreach (var _ in item.Value)
                    {
                        double value = (double)_;
                        XElement val = new XElement("Value", System.Xml.XmlConvert.ToString(value));
                        name.Add(val);
                    }
                }
                root.Save(fileFullPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Return in the list applies the selected entry without moving focus onward.
        /// </summary>
        private void OnListBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                SetTextValueBySelection(myListBox.SelectedItem, false);
            }
        }

        /// <summary>
        /// Finds the clicked ListBoxItem by walking up from the clicked element, applies its entry
        /// and marks the click handled, so the list does not change selection.
        /// </summary>
        private void OnListBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject parent = e.OriginalSource as DependencyObject;

            // The click may land on an inner element, so the walk stops at the first ListBoxItem
            // or at the root.
            while (parent != null && !(parent is ListBoxItem))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent == null)
                return;
            // Maps the container back to its item, which is the TextBlock added by
            // AddValueToListBox.
            object data = myListBox.ItemContainerGenerator.ItemFromContainer(parent);

            if (data == null)
                return;
            SetTextValueBySelection(data, false);
            e.Handled = true;
        }

        /// <summary>
        /// Closes the popup, returns focus to the text box and applies the entry's display text as
        /// typed input.
        /// </summary>
        private void SetTextValueBySelection(object obj, bool moveFocus)
        {
            myPopup.IsOpen = false;
            // Focus is set through the dispatcher at Background priority; with moveFocus it then
            // moves on to the next element.
            this.Dispatcher.Invoke(new Action(() =>
            {
                tbValue.Focus();
                if (moveFocus)
                    MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }), System.Windows.Threading.DispatcherPriority.Background);

            TextBlock text = obj as TextBlock;
            if (text != null)
            {
                // Clearing the Tag keeps ApplyTextboxValue from taking the text as unchanged, so
                // the entry is always applied.
                tbValue.Tag = null;
                tbValue.Text = text.Text;
                // Applying stores the value again, moving it to the front of the recent list.
                this.ApplyTextboxValue();
                myListBox.SelectedIndex = -1;
                tbValue.SelectAll();
            }
        }
        #endregion

        /// <summary>
        /// Raised by UpdateSliderValue with nullable old and new values; exceptions from handlers
        /// are reported and swallowed there.
        /// </summary>
        public event ValueSliderChangedEventHandler ValueChanged;

        bool IValueSlider.IsFocused
        {
            get
            {
                return IsFocused;
            }
        }

        System.Windows.Visibility IValueSlider.Visibility
        {
            get
            {
                return Visibility;
            }
            set
            {
                Visibility = value;
            }
        }

        /// <summary>
        /// Disposable lock: creating it increments the owner's counter, and disposing decrements it
        /// once. While any token is alive, slider1_ValueChanged ignores all changes.
        /// </summary>
        public class ValueChangedEventTemporaryLockToken : IDisposable
        {
            private ValueSlider _ValueSlider;

            /// <summary>
            /// A null owner gives a token that does nothing.
            /// </summary>
            public ValueChangedEventTemporaryLockToken(ValueSlider v)
            {
                _ValueSlider = v;
                if (_ValueSlider != null)
                    Interlocked.Increment(ref _ValueSlider._DisableValueChangedEvent);
            }

            /// <summary>
            /// Calls the protected overload and suppresses finalization.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The owner field is cleared before decrementing, so a second Dispose does not release
            /// the lock twice.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                ValueSlider valueSlider = _ValueSlider;
                if (valueSlider != null)
                {
                    // Interlocked keeps increments and decrements consistent even if tokens are
                    // created or disposed on different threads.
                    _ValueSlider = null;
                    Interlocked.Decrement(ref valueSlider._DisableValueChangedEvent);
                }
            }
        }
    }
}
