/*
 * Combines a lower and an upper slider control into one range picker and keeps the two in step.
 * Almost every public property writes its value to both sliders and reads it back from the lower
 * one. Once each slider has loaded, its value, drag, wheel and menu events are routed here. Value
 * changes pass through a span check, and the corrected pair is then raised as RangeChanged. When a
 * move would violate the minimal span, the user chooses a fix in a multi-choice message box.
 * Presets are listed in the context menu of a repeat button held in the control's resources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DentalConfig;

namespace DentalGUIHelper
{
    public partial class RangeSlider : UserControl, IRangeSlider
    {
        /// <summary>
        /// Swapping the collection unhooks the old one, points the preset menu at the new one and
        /// hooks it. It then re-runs the change handler so the button's visibility matches the new
        /// item count. Assigning the same instance again does nothing.
        /// </summary>
        public ObservableCollection<RangeSliderPreset> Presets
        {
            get { return _presets; }
            set
            {
                if (_presets != value)
                {
                    if (_presets != null)
                    {
                        _presets.CollectionChanged -= Presets_CollectionChanged;
                    }
                    _presets = value;
                    ((RepeatButton)this.Resources["btnContextMenu"]).ContextMenu.ItemsSource = _presets;
                    if (_presets != null)
                    {
                        // The handler is removed before it is added so a collection is never
                        // subscribed twice.
                        _presets.CollectionChanged -= Presets_CollectionChanged;
                        _presets.CollectionChanged += Presets_CollectionChanged;
                        // The handler ignores its arguments, so null/null is enough to force a
                        // visibility refresh.
                        Presets_CollectionChanged(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Starts empty, so the preset button stays collapsed until presets are added. The
        /// constructor wires this initial instance itself because a field initializer never runs
        /// the setter.
        /// </summary>
        private ObservableCollection<RangeSliderPreset> _presets = new ObservableCollection<RangeSliderPreset>();

        public RangeSliderState RangeSliderState
        {
            get
            {
                // Each read builds a fresh snapshot from the current control, so later changes to
                // the control do not show up in an earlier snapshot.
                return new RangeSliderState(this);
            }
            set
            {
                // A null assignment is ignored and the current state is kept.
                if (value != null)
                {
                    CommitState(value);
                }
            }
        }

        public void CommitState(RangeSliderState state)
        {
            if (state != null)
            {
                // The state is applied only when both per-slider states are present, so half a
                // state never reaches one slider alone. Update then redraws the range bar for the
                // new positions.
                if (state.LowerSliderState != null && state.UpperSliderState != null)
                {
                    rs = this;
                    rs.LowerSlider.ValueSliderState = state.LowerSliderState;
                    rs.UpperSlider.ValueSliderState = state.UpperSliderState;
                    rs.Update();
                }
            }
        }
        
        public RangeSlider()
        {
            InitializeComponent();
            // Makes the control its own binding source for the XAML.
            DataContext = this;

            SetRangeSliderStyle();

            // Both sliders share one Loaded handler for event wiring; only the lower slider gets
            // the extra layout handler.
            LowerSlider.Loaded += OnLoaded;
            UpperSlider.Loaded += OnLoaded;
            LowerSlider.Loaded += LowerSlider_Loaded;

            LowerSlider. EnsureWheelEvent();

            // The preset button is looked up from the control's resources, not found in the visual
            // tree, and is handed to the lower slider.
            var buttonMinMaxReset = (RepeatButton)this.Resources["btnContextMenu"];
            LowerSlider.SetContextButton(buttonMinMaxReset);
            buttonMinMaxReset.ContextMenu.ItemsSource = Presets;
            buttonMinMaxReset.ContextMenu.DisplayMemberPath = "Name";
            // Repeats the wiring from the Presets setter for the field-initialized collection,
            // then sets the initial collapsed or visible state.
            Presets.CollectionChanged -= Presets_CollectionChanged;
            Presets.CollectionChanged += Presets_CollectionChanged;
            Presets_CollectionChanged(null, null);
        }

        void Presets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The preset button is shown only while there is at least one preset; an empty list
            // collapses it.
            if (Presets.Count > 0)
                ((RepeatButton)this.Resources["btnContextMenu"]).Visibility = Visibility.Visible;
            else
                ((RepeatButton)this.Resources["btnContextMenu"]).Visibility = Visibility.Collapsed;
        }

        void MenuItemClicked(object sender, RoutedEventArgs e)
        {
            // The menu's items come from Presets, so each generated MenuItem carries its
            // RangeSliderPreset as Header. Any other click source is ignored.
            MenuItem mi = e.OriginalSource as MenuItem;
            if (mi != null)
            {
                RangeSliderPreset p = mi.Header as RangeSliderPreset;
                if (p != null)
                {
                    // A preset with NaN for either end is skipped entirely.
                    if (!double.IsNaN(p.LValue) && !double.IsNaN(p.RValue))
                    {
                        // lock first, so Reset keeps its target; fixed bounds (NaN limits) stay as they are
                        LockDefaultMinMax = true;
                        // A NaN absolute limit leaves the current visible bound unchanged.
                        if (!double.IsNaN(AbsoluteMin))
                            MinSlider = AbsoluteMin;
                        if (!double.IsNaN(AbsoluteMax))
                            MaxSlider = AbsoluteMax;

                        // Clamps the preset into the absolute limits. For example, with
                        // AbsoluteMin 0 and a preset LValue of -5, the lower value becomes 0. If
                        // AbsoluteMin is NaN the comparison is false and LValue is taken as is.
                        if (p.LValue < AbsoluteMin)
                            LowerValue = AbsoluteMin;
                        else
                            LowerValue = p.LValue;
                        if (p.RValue > AbsoluteMax)
                            UpperValue = AbsoluteMax;
                        else
                            UpperValue = p.RValue;
                        // The lock is released only after both bounds and values are set; the
                        // range bar is then redrawn once.
                        LockDefaultMinMax = false;
                        ChangeRangeProgressBar();
                    }
                }
            }
        }

        void ContextMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu on a normal click, so the presets appear without a
            // right click.
            var button = sender as RepeatButton;
            if (button == null)
                return;
            if (button.ContextMenu != null)
                button.ContextMenu.IsOpen = true;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Ignores senders that are not slider adapters.
            var actualSlider = sender as ValueSliderAdapter;

            if (actualSlider == null)
                return;

            // Draws the range bar as soon as a slider is ready, so it reflects the initial values.
            ChangeRangeProgressBar();

            // Loaded can fire more than once for the same control, so each handler is removed
            // before it is added to avoid duplicate calls.
            actualSlider.ValueChanged -= ValueChanged;
            actualSlider.ValueChanged += ValueChanged;

            actualSlider.ValueSliderShowMinMaxErrorMessageBoxHandler -= OnValueSliderShowMinMaxErrorMessageBox;
            actualSlider.ValueSliderShowMinMaxErrorMessageBoxHandler += OnValueSliderShowMinMaxErrorMessageBox;

            actualSlider.MouseWheel -= RangeSlider_MouseWheel;
            actualSlider.MouseWheel += RangeSlider_MouseWheel;
            
            actualSlider.ProgressBarClicked -= RangeSlider_OnPreviewMouseLeftButtonDown;
            actualSlider.ProgressBarClicked += RangeSlider_OnPreviewMouseLeftButtonDown;

            actualSlider.ContextMenuOpened -= OnContextMenuOpening;
            actualSlider.ContextMenuOpened += OnContextMenuOpening;

            actualSlider.ExpandResetClicked -= OnMenuItemResetClick;
            actualSlider.ExpandResetClicked += OnMenuItemResetClick;

            actualSlider.ExpandLowClicked -= OnMenuItemExpandLowClick;
            actualSlider.ExpandLowClicked += OnMenuItemExpandLowClick;

            actualSlider.ExpandHighClicked -= OnMenuItemExpandHighClick;
            actualSlider.ExpandHighClicked += OnMenuItemExpandHighClick;

            actualSlider.CutLowClicked -= OnMenuItemCutLowClick;
            actualSlider.CutLowClicked += OnMenuItemCutLowClick;

            actualSlider.CutHighClicked -= OnMenuItemCutHighClick;
            actualSlider.CutHighClicked += OnMenuItemCutHighClick;

            actualSlider.SliderDragStarted -= actualSlider_DragStarted;
            actualSlider.SliderDragStarted += actualSlider_DragStarted;

            actualSlider.SliderDragCompleted -= actualSlider_DragCompleted;
            actualSlider.SliderDragCompleted += actualSlider_DragCompleted;



            actualSlider.UpdateVisualRepresentation -= actualSlider_UpdateVisualRepresentation;
            actualSlider.UpdateVisualRepresentation += actualSlider_UpdateVisualRepresentation;

            // Gives the slider the span-conflict dialog below as its message-box callback.
            actualSlider.InitProcessMessageBoxDelegateHandler(new ProcessMessageBoxDelegateHandler(MessageBoxOnBoundExceedingAndSetNewRangeIfNecessary));

            // Until this flag is set, OnSliderChanged skips its span checks.
            _loaded = true;
        }

        /// <summary>
        /// Lets a slider ask the range control to redraw the bar between both thumbs.
        /// </summary>
        void actualSlider_UpdateVisualRepresentation(object sender)
        {
            Update();
        }

        public event RangeSliderDragCompletedEventHandler RangeSliderDragCompleted;
        void actualSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Reports the range as it stands when dragging ends; nothing is raised when there are
            // no subscribers.
            if (RangeSliderDragCompleted != null)
                RangeSliderDragCompleted(this, LowerValue, UpperValue);
        }

        public event RangeSliderDragStartedEventHandler RangeSliderDragStarted;
        void actualSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Reports the range as it stands when dragging starts.
            if (RangeSliderDragStarted != null)
                RangeSliderDragStarted(this, LowerValue, UpperValue);
        }

        void RangeSlider_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var actualSlider = sender as ValueSliderAdapter;
            if (actualSlider == null)
                return;
            // A click on the bar moves a thumb only when this control or the clicked slider's
            // inner Slider has focus.
            if (!IsFocused && !actualSlider.Slider.IsFocused)
                return;
            if (LowerSlider == null || UpperSlider == null)
                return;
            // Both sliders are passed so the adapter can pick which thumb to move.
            actualSlider.MoveThumbToPoint(e,LowerSlider,UpperSlider);
        }

        public void RangeSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var actualSlider = sender as ValueSliderAdapter;
            if (actualSlider == null)
                return;
            // Wheel input is ignored without focus unless AllowMouseWheelWithoutFocus is set.
            if (!AllowMouseWheelWithoutFocus && !IsFocused && !actualSlider.Slider.IsFocused)
                return;
            if (LowerSlider == null || UpperSlider == null)
                return;

            actualSlider.DoMouseWheelEvent(e,LowerSlider,UpperSlider);
        }

               

        void SetRangeSliderStyle()
        {
            if (LowerSlider == null || UpperSlider == null)
                return;

            // Each slider gets its own named style, and the overlaid element is then brought to
            // the front so both thumbs can be reached.
            LowerSlider.SetRangeSliderStyle("RangeSliderStyleLower");
            UpperSlider.SetRangeSliderStyle("RangeSliderStyleUpper");

            ValueSliderAdapter.BringOverlaidUserElementToForeground(LowerSlider, UpperSlider);
        }

        /// <summary>
        /// Forces Update of visual representation of the range. Usefull when changing values of others using state.
        /// </summary>
        public void Update()
        {
            // Only recomputes the range bar; values and bounds are left untouched.
            ChangeRangeProgressBar();
        }

        void ChangeRangeProgressBar()
        {
            if (LowerSlider == null || UpperSlider == null)
                return;
            // Only the upper slider draws the range bar, spanning the X positions of both thumbs;
            // the lower slider's own indicator is turned off when it loads.
            UpperSlider.ChangeRangeProgressBar(LowerSlider.X, UpperSlider.X);
        }

        void OnSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Nothing is corrected before both sliders exist and have loaded.
            if (LowerSlider == null || UpperSlider == null || !_loaded)
                return;

            var actualSlider = sender as ValueSlider;

            if (actualSlider == LowerSlider)
            {
                // A lower value closer than the minimal span to the upper one is pushed back. For
                // example, with UpperValue 10 and a span of 2, a lower value of 9 becomes 8 and
                // the slider's message-box callback is invoked.
                if (LowerValue > UpperValue - MinimalSpanBetweenSliders)
                {
                    LowerValue = UpperValue - MinimalSpanBetweenSliders;
                    if(LowerSlider.ProcessMessageBox != null)
                        LowerSlider.ProcessMessageBox(actualSlider, e);
                }
                else if (UpperValue == LowerValue)
                {
                    // This branch is reached only when the span is zero or less, since a positive
                    // span already catches equal values in the first branch. Equal values at
                    // either edge still go through the assignment, the redraw and the callback.
                    if (UpperValue == MinSlider || UpperValue == MaxSlider)
                    {
                        LowerValue = UpperValue - MinimalSpanBetweenSliders;
                        ChangeRangeProgressBar();
                        if (LowerSlider.ProcessMessageBox != null)
                            LowerSlider.ProcessMessageBox(actualSlider, e);
                    }
                }
            }
            else if (actualSlider == UpperSlider)
            {
                // This mirrors the lower case. With LowerValue 4 and a span of 2, an upper value
                // of 5 is raised to 6.
                if (UpperValue < LowerValue + MinimalSpanBetweenSliders)
                {
                    UpperValue = LowerValue + MinimalSpanBetweenSliders;
                    if (UpperSlider.ProcessMessageBox != null)
                        UpperSlider.ProcessMessageBox(actualSlider,e);
                }
                else if (UpperValue == LowerValue)
                {
                    if (UpperValue == MinSlider || UpperValue == MaxSlider)
                    {
                        UpperValue = LowerValue + MinimalSpanBetweenSliders;
                        ChangeRangeProgressBar();
                        if (UpperSlider.ProcessMessageBox != null)
                            UpperSlider.ProcessMessageBox(actualSlider,e);
                    }
                }
            }

           
            // The bar is redrawn after every change, whether or not a correction took place.
            ChangeRangeProgressBar();
        }

        void LowerSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Hides the lower slider's own progress indicator so only the shared range bar shows.
            // It then shifts the spin boxes left by the preset button's width and right margin
            // when that button is visible.
            LowerSlider.DisableProgressIndicator();
            var but = (RepeatButton)this.Resources["btnContextMenu"];            
            // For example, a visible button 20 wide with a right margin of 4 gives an offset of
            // -14; a hidden or missing button gives 10.
            LowerSlider.RearrangeSpinBoxes((but!=null && but.IsVisible)?(-but.ActualWidth-but.Margin.Right+10):10);
        }

        void UpperSlider_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private bool _loaded;

        public bool ExtendedMode
        {
            get
            {
                return _extendedMode;
            }
            set
            {
                // Enabling swaps in a converter for the upper text box only, sized by the current
                // Decimals. Disabling changes only the flag.
                _extendedMode = value;
                if (_extendedMode)
                {
                    UpperSlider.ValueConverterForTextBox = new ValueConverterForTextBoxExtendedMode(Decimals);
                }
            }
        }

        public bool DifferenceMode
        {
            get
            {
                return _differenceMode;
            }
            set
            {
                _differenceMode = value;
                if (_differenceMode)
                {
                    // Both converters get this control, with true marking the lower side and false
                    // the upper side. They use the Decimals value current at the time of
                    // assignment.
                    LowerSlider.ValueConverterForTextBox = new ValueConverterForTextBoxDifferenceMode(Decimals,this,true);
                    UpperSlider.ValueConverterForTextBox = new ValueConverterForTextBoxDifferenceMode(Decimals, this, false);
                }
            }
        }

        private bool _extendedMode;
        private bool _differenceMode;

        /// <summary>
        /// Minimal span between sliders
        /// </summary>
        public double MinimalSpanBetweenSliders { get; set; }

        /// <summary>
        /// Absolute minimum slider value, which must be a constant during the entire lifetime of the slider
        /// </summary>
        public double AbsoluteMin
        {
            // The getter reads the lower slider and the setter writes both. The properties that
            // follow mostly use the same pattern, so both sliders are assumed to hold equal
            // settings.
            get { return LowerSlider.AbsoluteMin; }
            set
            {
                LowerSlider.AbsoluteMin = value;
                UpperSlider.AbsoluteMin = value;
            }
        }

        /// <summary>
        /// Absolute maximum slider value, which must be a constant during the entire lifetime of the slider
        /// </summary>
        public double AbsoluteMax
        {
            get { return LowerSlider.AbsoluteMax; }
            set
            {
                LowerSlider.AbsoluteMax = value;
                UpperSlider.AbsoluteMax = value;
            }
        }

        public double MinSlider
        {
            get { return LowerSlider.MinSlider; }
            set
            {
                LowerSlider.MinSlider = value;
                UpperSlider.MinSlider = value;
            }
        }

        public double MaxSlider
        {
            get { return LowerSlider.MaxSlider; }
            set
            {
                LowerSlider.MaxSlider = value;
                UpperSlider.MaxSlider = value;
            }
        }

        public bool MinMaxChangeableByUser
        {
            get { return LowerSlider.MinMaxChangeableByUser; }
            set
            {
                LowerSlider.MinMaxChangeableByUser = value;
                UpperSlider.MinMaxChangeableByUser = value;
            }
        }
        
        public bool IsValueChangedRaisedByTimerToAvoidInputLag
        {
            get { return LowerSlider.IsValueChangedRaisedByTimerToAvoidInputLag; }
            set
            {
                LowerSlider.IsValueChangedRaisedByTimerToAvoidInputLag = value;
                UpperSlider.IsValueChangedRaisedByTimerToAvoidInputLag = value;
            }
        }

        public bool IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised
        {
            get { return LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised; }
            set
            {
                LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = value;
                UpperSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = value;
            }
        }

        public bool IfValueChangedRaisedByTimerForceUsingInterval
        {
            get { return LowerSlider.IfValueChangedRaisedByTimerForceUsingInterval; }
            set
            {
                LowerSlider.IfValueChangedRaisedByTimerForceUsingInterval = value;
                UpperSlider.IfValueChangedRaisedByTimerForceUsingInterval = value;
            }
        }

        public bool IfValueChangedRaisedByTimerUseWaitCursor
        {
            get { return LowerSlider.IfValueChangedRaisedByTimerUseWaitCursor; }
            set
            {
                LowerSlider.IfValueChangedRaisedByTimerUseWaitCursor = value;
                UpperSlider.IfValueChangedRaisedByTimerUseWaitCursor = value;
            }
        }

        public double IfValueChangedRaisedByTimerToAvoidInputLagInterval
        {
            get { return LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval; }
            set
            {
                LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = value;
                UpperSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = value;
            }
        }

        /// <summary>
        /// The auto-complete context is kept separately per slider rather than shared.
        /// </summary>
        public string AutoCompleteContextLower
        {
            get { return LowerSlider.AutoCompleteContext; }
            set { LowerSlider.AutoCompleteContext = value; }
        }

        public string AutoCompleteContextUpper
        {
            get { return UpperSlider.AutoCompleteContext; }
            set { UpperSlider.AutoCompleteContext = value; }
        }

        public bool AutoCompleteContextIsMaterialDependentLower
        {
            get { return LowerSlider.AutoCompleteContextIsMaterialDependent; }
            set { LowerSlider.AutoCompleteContextIsMaterialDependent = value; }
        }

        public bool AutoCompleteContextIsMaterialDependentUpper
        {
            get { return UpperSlider.AutoCompleteContextIsMaterialDependent; }
            set { UpperSlider.AutoCompleteContextIsMaterialDependent = value; }
        }

        public double LowerValue
        {
            // A null lower value reads as double.MinValue, so an unset lower end never counts as
            // above the upper one.
            get { return LowerSlider.Value ?? double.MinValue; }
            set { LowerSlider.Value = value; }
        }

        public double UpperValue
        {
            // A null upper value reads as double.MaxValue, the mirror of the lower end.
            get { return UpperSlider.Value ?? double.MaxValue; }
            set { UpperSlider.Value = value; }
        }

        public double? DefaultLowerValue
        {
            get { return LowerSlider.DefaultValue; }
            set { LowerSlider.DefaultValue = value; }
        }

        public double? DefaultUpperValue
        {
            get { return UpperSlider.DefaultValue; }
            set { UpperSlider.DefaultValue = value; }
        }

        public bool ShowLimitWarnings
        {
            get
            {
                return LowerSlider.ShowLimitWarnings;
            }
            set
            {
                LowerSlider.ShowLimitWarnings = value;
                UpperSlider.ShowLimitWarnings = value;
            }
        }

        public System.Windows.Media.Color ColorForNonDefaultValue
        {
            get { return LowerSlider.ColorForNonDefaultValue; }
            set
            {
                LowerSlider.ColorForNonDefaultValue = value;
                UpperSlider.ColorForNonDefaultValue = value;
            }
        }

        public System.Windows.Media.Color ColorForDefaultValue
        {
            get { return LowerSlider.ColorForDefaultValue; }
            set
            {
                LowerSlider.ColorForDefaultValue = value;
                UpperSlider.ColorForDefaultValue = value;
            }
        }

        public bool AllowMouseWheelWithoutFocus
        {
            get { return LowerSlider.AllowMouseWheelWithoutFocus; }
            set
            {
                LowerSlider.AllowMouseWheelWithoutFocus = value;
                UpperSlider.AllowMouseWheelWithoutFocus = value;
            }
        }

        public bool? IsActualySliderElementFocused
        {
            get
            {
                // Returns null when there is no upper slider; otherwise it reports whether the
                // upper slider's inner Slider has focus.
                if (UpperSlider == null)
                    return null;
                return ((UpperSlider.Slider != null) && (UpperSlider.Slider.IsFocused));
            }
        }

        public bool IsSliderVisibleForMouseWheelScrolling
        {
            get
            {
                // True only when the lower slider's inner Slider is Visible and sits in a window
                // that is itself Visible.
                if (UpperSlider == null)
                    return false;
                var slider = LowerSlider.Slider;
                if (slider == null || slider.Visibility != Visibility.Visible)
                    return false;
                var window = Window.GetWindow(slider);
                return (window != null && window.Visibility == Visibility.Visible);
            }
        }

        public bool? FocusActualSliderElement()
        {
            // Focuses the upper slider's inner Slider and returns the result of Focus, or null
            // when there is nothing to focus.
            if(UpperSlider == null)
                return null;
            if(UpperSlider.Slider != null)
                return UpperSlider.Slider.Focus();
            return null;
        }

        public bool TextBoxWidthDetection
        {
            get { return LowerSlider.TextBoxWidthDetection; }
            set
            {
                LowerSlider.TextBoxWidthDetection = value;
                UpperSlider.TextBoxWidthDetection = value;
            }
        }

        public bool TextBoxAllignedToCenter
        {
            // Centering is applied to the lower slider only.
            get { return LowerSlider.TextBoxAllignedToCenter; }
            set
            {
                LowerSlider.TextBoxAllignedToCenter = value;
            }
        }

        public bool UnitLabelVisible
        {
            // Visibility is read from the lower slider's unit label; the setter collapses or shows
            // both labels.
            get { return LowerSlider.txtUnit.Visibility == Visibility.Visible; }
            set
            {
                LowerSlider.txtUnit.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                UpperSlider.txtUnit.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Description
        {
            get { return LowerSlider.Description; }
            set
            {
                // The description is set on the lower slider only.
                LowerSlider.Description = value;
            }
        }

        public virtual bool SliderVisible
        {
            get { return LowerSlider.SliderVisible; }
            set
            {
                LowerSlider.SliderVisible = value;
                UpperSlider.SliderVisible = value;
            }
        }

        public virtual bool TextBoxVisible
        {
            get { return LowerSlider.TextBoxVisible; }
            set
            {
                LowerSlider.TextBoxVisible = value;
                UpperSlider.TextBoxVisible = value;
            }
        }
        public virtual bool ButtonsVisible
        {
            get { return LowerSlider.ButtonsVisible; }
            set
            {
                LowerSlider.ButtonsVisible = value;
                UpperSlider.ButtonsVisible = value;
            }
        }

        public double SmallChange
        {
            get { return LowerSlider.SmallChange; }
            set
            {
                LowerSlider.SmallChange = value;
                UpperSlider.SmallChange = value;
            }
        }

        public double LargeChange
        {
            get { return LowerSlider.LargeChange; }
            set
            {
                LowerSlider.LargeChange = value;
                UpperSlider.LargeChange = value;
            }
        }

        public int Decimals
        {
            get { return LowerSlider.Decimals; }
            set
            {
                LowerSlider.Decimals = value;
                UpperSlider.Decimals = value;
            }
        }

        public bool IsSnapToTickEnabled
        {
            get { return LowerSlider.IsSnapToTickEnabled; }
            set
            {
                LowerSlider.IsSnapToTickEnabled = value;
                UpperSlider.IsSnapToTickEnabled = value;
            }
        }

        public virtual int displayDecimals
        {
            get { return LowerSlider.displayDecimals; }
            set
            {
                LowerSlider.displayDecimals = value;
                UpperSlider.displayDecimals = value;
            }
        }

        public string Unit
        {
            get { return LowerSlider.Unit; }
            set
            {
                LowerSlider.Unit = value;
                UpperSlider.Unit = value;
            }
        }

        public double TickFrequency
        {
            get { return LowerSlider.TickFrequency; }
            set
            {
                LowerSlider.TickFrequency = value;
                UpperSlider.TickFrequency = value;
            }
        }

        public bool LockDefaultMinMax
        {
            get { return LowerSlider.LockDefaultMinMax; }
            set
            {
                LowerSlider.LockDefaultMinMax = value;
                UpperSlider.LockDefaultMinMax = value;
            }
        }

        void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // When bounds are not user-changeable the menu is suppressed outright by marking the
            // event handled.
            if (!MinMaxChangeableByUser)
            {
                e.Handled = true;
                return;
            }
            var actualSlider = sender as ValueSliderAdapter;

            if (actualSlider == null)
                return;

            // Reset is offered only when the visible bounds differ from the lower slider's default
            // bounds.
            bool resetVisible = MinSlider != LowerSlider.DefaultMin || MaxSlider != LowerSlider.DefaultMax;
            actualSlider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.Reset, resetVisible);

            // Expand is offered only when a thumb sits on its visible bound and that bound is
            // inside the absolute limit. For example, with AbsoluteMin 0, MinSlider 10 and
            // LowerValue 10, Expand Low is shown.
            bool expandLowVisible = LowerValue == MinSlider && MinSlider > AbsoluteMin;
            bool expandHighVisible = UpperValue == MaxSlider && MaxSlider < AbsoluteMax;
            actualSlider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.ExpandLow, expandLowVisible);
            actualSlider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.ExpandHigh, expandHighVisible);

            // Cut is offered whenever a thumb is away from its visible bound. Its header then
            // shows the text currently in that slider's text box.
            bool cutLowVisible = LowerValue != MinSlider;
            bool cutHhighVisible = UpperValue != MaxSlider;
            actualSlider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.CutLow, cutLowVisible);
            actualSlider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.CutHigh, cutHhighVisible);

            if (cutLowVisible)
                actualSlider.ChangeMenuItemHeader(ValueSliderAdapter.MenuItems.CutLow, ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutLowAtValue", LowerSlider.tbValue.Text));

            if (cutHhighVisible)
                actualSlider.ChangeMenuItemHeader(ValueSliderAdapter.MenuItems.CutHigh, ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutHighAtValue", UpperSlider.tbValue.Text));

            // If no item would be visible, the menu is suppressed instead of opening empty.
            if (!resetVisible && !expandLowVisible && !expandHighVisible && !cutLowVisible && !cutHhighVisible)
                e.Handled = true;
        }

        void OnMenuItemResetClick(object sender, RoutedEventArgs e)
        {
            // Restores the upper slider's default bounds, with the lock held while both bounds
            // change, and then redraws the bar.
            LockDefaultMinMax = true;
            MinSlider = UpperSlider.DefaultMin;
            MaxSlider = UpperSlider.DefaultMax;
            LockDefaultMinMax = false;
            ChangeRangeProgressBar();
        }

        void OnMenuItemExpandLowClick (object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // Widens the lower visible bound back to the absolute minimum.
            MinSlider = AbsoluteMin;
            LockDefaultMinMax = false;
            ChangeRangeProgressBar();
        }

        void OnMenuItemExpandHighClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // Widens the upper visible bound back to the absolute maximum.
            MaxSlider = AbsoluteMax;
            LockDefaultMinMax = false;
            ChangeRangeProgressBar();
        }

        void OnMenuItemCutLowClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // The lower thumb's value becomes the new lower bound; the value is then reassigned
            // from MinSlider so it matches the bound as stored.
            MinSlider = LowerValue;
            LockDefaultMinMax = false;
            LowerValue = MinSlider;
            ChangeRangeProgressBar();
        }

        void OnMenuItemCutHighClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // The upper thumb's value becomes the new upper bound and is then reassigned from
            // MaxSlider.
            MaxSlider = UpperValue;
            LockDefaultMinMax = false;
            UpperValue = MaxSlider;
            ChangeRangeProgressBar();
        }

        public event RangeSliderChangedEventHandler RangeChanged;
        void ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // The span correction runs first, so RangeChanged subscribers see the corrected pair.
            OnSliderChanged(sender, e);
            if (RangeChanged != null)
            {
                RangeChanged(this, LowerValue, UpperValue);
            }
        }

        void MessageBoxOnBoundExceedingAndSetNewRangeIfNecessary(object slider, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Figure out, if LowerValue and UpperValue allow margins based on MinimalSpanBetweenSliders,
            // considering boundaries MinSlider and MaxSlider

            if (!(slider is ValueSlider))
                return;

            // Both sliders are unhooked while the dialog's choice is applied, so the assignments
            // below do not re-enter OnSliderChanged or raise RangeChanged. They are hooked again
            // at the end.
            LowerSlider.ValueChanged -= ValueChanged;
            UpperSlider.ValueChanged -= ValueChanged;

            // A null old or new value is treated as 0.
            double oldValue = e.OldValue ?? 0.000;
            double newValue = e.NewValue ?? 0.000;

            // The constructed pair is used only when there is no positive span. It holds the moved
            // slider's new value first and the other slider's value second.
            double constractedLowerValue = 0.000;
            double constractedUpperValue = 0.000;

            // NaN marks an option that is not offered. The adapted pair moves the other end to
            // make room; the new-range pair moves the moved end back.
            double adaptedLowerValue = double.NaN;
            double adaptedUpperValue = double.NaN;

            double newRangeLowerBound = double.NaN;
            double newRangeUpperBound = double.NaN;

            if (slider == LowerSlider)
            {
                // The lower case applies only when the new value comes within the span of the
                // upper value. For example, with a span of 2, UpperValue 10, old 5, new 9 and
                // MaxSlider 20, the adapted pair is 9 and 11. The new range is 8 and 10 because 8
                // is above MinSlider and differs from the old value.
                if (newValue >= UpperValue - MinimalSpanBetweenSliders)
                {
                    // With no room above the new value, the only proposal is the top span of the
                    // visible range, MaxSlider minus the span up to MaxSlider.
                    if (newValue + MinimalSpanBetweenSliders > MaxSlider)
                    {
                        newRangeLowerBound = MaxSlider - MinimalSpanBetweenSliders; newRangeUpperBound = MaxSlider;
                    }
                    else
                    {
                        constractedLowerValue = newValue; constractedUpperValue = UpperValue;
                        adaptedLowerValue = newValue; adaptedUpperValue = newValue + MinimalSpanBetweenSliders;
                        if ((UpperValue - MinimalSpanBetweenSliders > MinSlider) && (UpperValue - MinimalSpanBetweenSliders != oldValue))
                        {
                            newRangeLowerBound = UpperValue - MinimalSpanBetweenSliders; newRangeUpperBound = UpperValue;
                        }
                    }
                }
            }
            else if (slider == UpperSlider)
            {
                // This mirrors the lower case. With a span of 2, LowerValue 4, old 12, new 5 and
                // MinSlider 0, the adapted pair is 3 and 5 and the new range is 4 and 6.
                if (newValue <= LowerValue + MinimalSpanBetweenSliders)
                {
                    // With no room below the new value, the only proposal is the bottom span, from
                    // MinSlider up to MinSlider plus the span.
                    if (newValue - MinimalSpanBetweenSliders < MinSlider)
                    {
                        newRangeLowerBound = MinSlider; newRangeUpperBound = MinSlider + MinimalSpanBetweenSliders;
                    }
                    else
                    {
                        constractedLowerValue = newValue; constractedUpperValue = LowerValue;
                        adaptedLowerValue = newValue - MinimalSpanBetweenSliders; adaptedUpperValue = newValue;
                        if ((LowerValue + MinimalSpanBetweenSliders < MaxSlider) && (LowerValue + MinimalSpanBetweenSliders != oldValue))
                        {
                            newRangeLowerBound = LowerValue; newRangeUpperBound = LowerValue + MinimalSpanBetweenSliders;
                        } 
                    }
                }
            }

            // Create MessageBox messages and question and show it.

            List<MultiMessageBoxItemData> mmbiData = new List<MultiMessageBoxItemData>();
            // the action of each entry: 0 adjust, 1 accept, 2 ignore; entries are left out as needed
            List<int> mmbiActions = new List<int>();

            // With a positive span, Adjust and Accept appear only when their pair was computed;
            // Ignore is always last.
            if (MinimalSpanBetweenSliders > 0.000)
            {
                if (!double.IsNaN(adaptedLowerValue) && !double.IsNaN(adaptedUpperValue))
                {
                    mmbiActions.Add(0);
                    mmbiData.Add(new MultiMessageBoxItemData(ConfigBase.Translation["AdjustNewValue"],
                        ConfigBase.Translation.StringFormat("RangeSliderNewRange.Message", adaptedLowerValue, adaptedUpperValue),
                        (System.Windows.Media.ImageSource)ConfigBase.Icon["Ok.Icon"]));
                }
                if (!double.IsNaN(newRangeLowerBound) && !double.IsNaN(newRangeUpperBound))
                {
                    mmbiActions.Add(1);
                    mmbiData.Add(new MultiMessageBoxItemData(ConfigBase.Translation["AcceptNewValue"],
                        ConfigBase.Translation.StringFormat("RangeSliderNewRange.Message", newRangeLowerBound, newRangeUpperBound),
                        (System.Windows.Media.ImageSource)ConfigBase.Icon["Ok.Icon"]));
                }
                mmbiActions.Add(2);
                mmbiData.Add(new MultiMessageBoxItemData(ConfigBase.Translation["IgnoreAndContinue"],
                    ConfigBase.Translation["Discard"], (System.Windows.Media.ImageSource)ConfigBase.Icon["Cancel.Icon"]));
            }
            else
            {
                // With no positive span, Adjust shows the moved value for both ends, plus one for
                // the upper end in extended mode. Accept is added only when the two constructed
                // values differ.
                mmbiActions.Add(0);
                mmbiData.Add(new MultiMessageBoxItemData(ConfigBase.Translation["AdjustNewValue"],
                    ConfigBase.Translation.StringFormat("RangeSliderNewRange.Message", constractedLowerValue, ExtendedMode ? constractedLowerValue + 1 : constractedLowerValue),
                    (System.Windows.Media.ImageSource)ConfigBase.Icon["Ok.Icon"]));
                if (constractedLowerValue != constractedUpperValue)
                {
                    mmbiActions.Add(1);
                    mmbiData.Add(new MultiMessageBoxItemData(ConfigBase.Translation["AcceptNewValue"],
                        ConfigBase.Translation.StringFormat("RangeSliderNewRange.Message", constractedUpperValue, ExtendedMode ? constractedUpperValue + 1 : constractedUpperValue),
                        (System.Windows.Media.ImageSource)ConfigBase.Icon["Ok.Icon"]));
                }
                mmbiActions.Add(2);
                mmbiData.Add(new MultiMessageBoxItemData(ConfigBase.Translation["IgnoreAndContinue"],
                    ConfigBase.Translation["Discard"], (System.Windows.Media.ImageSource)ConfigBase.Icon["Cancel.Icon"]));
            }

            // The warning text depends on which slider was moved.
            int result = MultiMessageBox.Show(slider == LowerSlider ?
                ConfigBase.Translation["RangeSliderThresholdToHighWarning.Message"] :
                ConfigBase.Translation["RangeSliderThresholdToLowWarning.Message"], mmbiData);
            // Maps the chosen button index to its action through the list built above. Any
            // out-of-range result becomes -1, which matches no case and leaves the values as they
            // are.
            int action = result >= 0 && result < mmbiActions.Count ? mmbiActions[result] : -1;

            switch (action)
            {
                case 0:
                    // With a positive span both ends get the adapted pair. Without one, both
                    // sliders meet at the moved value.
                    if (slider == LowerSlider)
                    {
                        if (MinimalSpanBetweenSliders > 0.000)
                        {
                            if (!double.IsNaN(adaptedLowerValue) && !double.IsNaN(adaptedUpperValue))
                            {
                                UpperSlider.Value = adaptedUpperValue;
                                LowerSlider.Value = adaptedLowerValue;
                            }
                        }
                        else
                        {
                            UpperSlider.Value = constractedLowerValue;
                            LowerSlider.Value = constractedLowerValue;
                        }
                    }
                    else if (slider == UpperSlider)
                    {
                        if (MinimalSpanBetweenSliders > 0.000)
                        {
                            if (!double.IsNaN(adaptedLowerValue) && !double.IsNaN(adaptedUpperValue))
                            {
                                LowerSlider.Value = adaptedLowerValue;
                                UpperSlider.Value = adaptedUpperValue;
                            }
                        }
                        else
                        {
                            LowerSlider.Value = constractedLowerValue;
                            UpperSlider.Value = constractedLowerValue;
                        }
                    }
                    
                    break;
                case 1:
                    // With a positive span both ends get the new-range pair. Without one, the
                    // values are kept as they stand, unless the two constructed values are equal,
                    // in which case the moved slider reverts.
                    if (MinimalSpanBetweenSliders > 0.00)
                    {
                        if (!double.IsNaN(newRangeLowerBound) && !double.IsNaN(newRangeUpperBound))
                        {
                            if (slider == LowerSlider)
                            {
                                UpperSlider.Value = newRangeUpperBound;
                                LowerSlider.Value = newRangeLowerBound;
                            }
                            else if(slider == UpperSlider)
                            {
                                LowerSlider.Value = newRangeLowerBound;
                                UpperSlider.Value = newRangeUpperBound;
                            }
                        }
                    }
                    else if(constractedLowerValue == constractedUpperValue) // Cast to ValueSlider or unexpected underlying errors on boundary control might occur.
                    {
                        (slider as ValueSlider).Value = oldValue;
                    }
                    break;
                // Ignore puts the moved slider back to its previous value.
                case 2: // Cast to ValueSlider or unexpected underlying errors on boundary control might occur.
                    (slider as ValueSlider).Value = oldValue;
                    break;
            }

            // Hooked again on every path through the switch, so normal change handling resumes.
            LowerSlider.ValueChanged += ValueChanged;
            UpperSlider.ValueChanged += ValueChanged;
        }

        void OnValueSliderShowMinMaxErrorMessageBox(object sender, string Description, string Unit, string oldValueForDisplay, string newValueForDisplay, int minOrMaxError, bool doNotCallBeginInvoke)
        {
            try
            {
                // Double.Parse follows the current culture. Any parse failure or other exception
                // falls through to the catch, which shows the slider's message with the original
                // texts.
                double oldValueRaw = Double.Parse(oldValueForDisplay);
                double newValueRaw = Double.Parse(newValueForDisplay);

                if (sender == LowerSlider) // On changes to Lower slider, UpperValue should always be beyond Max / Min
                {
                    // The lower slider's message is dropped when its old value was already above
                    // the upper value; otherwise it shows the current lower value as the new one.
                    if (oldValueRaw > UpperValue)
                        return;
                    newValueForDisplay = LowerValue.ToString();
                }
                else if (sender == UpperSlider) // On changes to Upper slider, LowerValue should always be beyond Max / Min
                {
                    if (oldValueRaw < LowerValue)
                        return;
                    // The upper slider's message is dropped when its old value was below the lower
                    // value. In extended mode the displayed new value is one above UpperValue.
                    newValueForDisplay = (ExtendedMode ? UpperValue + 1 : UpperValue).ToString();
                }

                // Both branches end in the upper slider's implementation, so the message always
                // comes from there, with the adjusted text when parsing succeeded.
                UpperSlider.ShowMinMaxErrorMessageBoxOverriddenImplementation(sender, Description, Unit, oldValueForDisplay, newValueForDisplay, minOrMaxError, doNotCallBeginInvoke);
            }
            catch (Exception)
            {
                UpperSlider.ShowMinMaxErrorMessageBoxOverriddenImplementation(sender, Description, Unit, oldValueForDisplay, newValueForDisplay, minOrMaxError, doNotCallBeginInvoke);
            }
        }

        public void ConfigureSlider(double lowerValueLimit, double upperValueLimit, double currentLowerValue, double currentUpperValue, bool raiseEventChanged, double? CustomStepSize = null)
        {
            // The lower slider is configured without raising a change event, and the upper one
            // afterwards with the caller's flag. Any change event therefore comes only after both
            // ends are configured.
            LowerSlider.ConfigureSlider(lowerValueLimit, upperValueLimit, currentLowerValue,false, CustomStepSize);
            UpperSlider.ConfigureSlider(lowerValueLimit, upperValueLimit, currentUpperValue, raiseEventChanged, CustomStepSize);
        }

        /// <summary>
        /// Explicit interface members that forward to the control's own IsFocused and Visibility.
        /// </summary>
        bool IRangeSlider.IsFocused { get { return IsFocused; } }
        Visibility IRangeSlider.Visibility { set { Visibility = value; } get { return Visibility; } }
    }
}
