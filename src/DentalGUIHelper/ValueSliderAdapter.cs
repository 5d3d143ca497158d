/*
 * Extends ValueSlider so that two instances can be laid over each other as the lower and upper
 * thumbs of a range slider. Once the control has loaded, it looks up the track, thumb and progress
 * rectangles in the template and wires thumb drags and progress-band clicks. Drags go to the base
 * handlers. Band clicks are raised as ProgressBarClicked, so the owner of the pair can call
 * MoveThumbToPoint or DoMouseWheelEvent with both instances and let them pick which thumb moves.
 * Context-menu actions and timer-driven value changes are also turned into events for that owner.
 * A message-box delegate injected through InitProcessMessageBoxDelegateHandler is exposed as
 * ProcessMessageBox only while ApplyTextboxValue runs.
 */
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;

namespace DentalGUIHelper
{
    public class ValueSliderAdapter : ValueSlider
    {
        #region fields
        /// <summary>
        /// Width of thumb element
        /// </summary>
        private double _thumbActualWidth = 0;
        /// <summary>
        /// Rectangle that indicates the progress of the slider
        /// </summary>
        private Rectangle _progressBorder;
        /// <summary>
        /// Rectangle that displays the range the slider progresses through
        /// </summary>
        private Rectangle _progressBackground;
        /// <summary>
        /// Thumb element on slider bar
        /// </summary>
        private Thumb _thumb;
        /// <summary>
        /// Track of slider
        /// Contains thumb
        /// </summary>
        private Track _track;
        #endregion fields

        #region event_handler
        public event ContextMenuOpenedEventHandler ContextMenuOpened;
        public event MenuItemResetClickedEventHandler ExpandResetClicked;
        public event MenuItemExpandLowClickedEventHandler ExpandLowClicked;
        public event MenuItemExpandHighClickedEventHandler ExpandHighClicked;
        public event MenuItemCutLowClickedEventHandler CutLowClicked;
        public event MenuItemCutHighClickedEventHandler CutHighClicked;
        public event MouseButtonEventHandler ProgressBarClicked;

        public event UpdateVisualRepresentationHandler UpdateVisualRepresentation;

        /// <summary>
        /// Non-null only for the duration of ApplyTextboxValue; the injected delegate itself is
        /// kept in _ProcessMessageBox.
        /// </summary>
        public ProcessMessageBoxDelegateHandler ProcessMessageBox = null;
        private ProcessMessageBoxDelegateHandler _ProcessMessageBox;

        #endregion event_handler

        #region ctor
        /// <summary>
        /// Template parts do not exist yet during construction, so lookups wait for Loaded; wheel
        /// handling of the base is detached because wheel input is routed explicitly through
        /// DoMouseWheelEvent.
        /// </summary>
        public ValueSliderAdapter()
        {
            Loaded += OnLoaded;

            // Disable mouse wheel usage on hole canvas
            PreviewMouseWheel -= ValueSlider_MouseWheel;

            // Disable jump behavior - can be overriden if needed
            Slider.IsMoveToPointEnabled = false;

            // Assigning null removes every handler from the base min/max error delegate, so the
            // base default message box is no longer reached through it.
            UninstallValueSliderShowMinMaxErrorMessageBoxParentHandler();
        }
        #endregion

        public enum MenuItems
        {
            Reset, ExpandLow, ExpandHigh, CutLow, CutHigh
        }

        #region event_methods
        /// <summary>
        /// WPF can raise Loaded more than once, so each handler is removed before it is added to
        /// keep it from being attached twice.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Fetch mounted elements
            _progressBackground = Slider.Template.FindName("PART_RangeProgressBackground", Slider) as Rectangle;
            _progressBorder = Slider.Template.FindName("PART_RangeProgressBar", Slider) as Rectangle;
            _track = Slider.Template.FindName("PART_Track", Slider) as Track;

            // Fetch mounted track element - if one exists
            if (_track != null && _track.Thumb != null)
            {
                _thumb = _track.Thumb;
                // Snapshot at load time; a later change to the thumb's width is not picked up.
                _thumbActualWidth = _thumb.ActualWidth;

                // Add mouse enter handler for thumb element
                // Required for right to left hit checks - important for slider over slider (range-slider). 
                _thumb.MouseEnter -= OnThumbMouseEnter;
                _thumb.MouseEnter += OnThumbMouseEnter;

                // Add handler for expansion during slider drag
                _thumb.DragStarted -= thumb_DragStarted;
                _thumb.DragStarted += thumb_DragStarted;
                _thumb.DragCompleted -= thumb_DragCompleted;
                _thumb.DragCompleted += thumb_DragCompleted;
            }

            // Add handler for possible expansion through click on progress band
            if (_progressBackground != null)
            {
                _progressBackground.PreviewMouseLeftButtonDown -= ProgressBackground_PreviewMouseLeftButtonDown;
                _progressBackground.PreviewMouseLeftButtonDown += ProgressBackground_PreviewMouseLeftButtonDown;
            }

            // Same as above - background can take focus from border!
            if (_progressBorder != null)
            {
                _progressBorder.PreviewMouseLeftButtonDown -= ProgressBackground_PreviewMouseLeftButtonDown;
                _progressBorder.PreviewMouseLeftButtonDown += ProgressBackground_PreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Lets the owner redraw, for example via ChangeRangeProgressBar, when the value is changed
        /// by the base timer.
        /// </summary>
        protected override void ValueChangedInRaisedByTimerMode()
        {
            if (UpdateVisualRepresentation != null)
                UpdateVisualRepresentation(this);
        }

        /// <summary>
        /// A null background makes the panel's empty area not hit-testable in WPF, so mouse input
        /// there can reach elements beneath it, such as the other overlaid slider.
        /// </summary>
        public void EnsureWheelEvent()
        {
            mainPanel.Background = null;
        }

        private void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            Thumb_DragCompleted(sender, e);
        }

        private void thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            Thumb_DragStarted(sender, e);
        }

        public void ShowMinMaxErrorMessageBoxOverriddenImplementation(object sender, string Description, string Unit, string oldValueForDisplay, string newValueForDisplay, int minOrMaxError, bool doNotCallBeginInvoke)
        {
            ValueSlider.ShowMinMaxErrorMessageBoxDefaultImplementation(sender, Description, Unit, oldValueForDisplay, newValueForDisplay, minOrMaxError, doNotCallBeginInvoke);
        }

        /// <summary>
        /// Process progress band clicks (received by invisible border or background) and fire event so underying slider can also be given a chance
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressBackground_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ProgressBarClicked != null)
                ProgressBarClicked(this, e);
        }

        /// <summary>
        /// Called from the constructor; after it runs, min/max errors can only be reported through
        /// ShowMinMaxErrorMessageBoxOverriddenImplementation or the injected ProcessMessageBox.
        /// </summary>
        private void UninstallValueSliderShowMinMaxErrorMessageBoxParentHandler()
        {
            this.ValueSliderShowMinMaxErrorMessageBoxHandler = null;
            if (this.ValueSliderShowMinMaxErrorMessageBoxHandler != null)
                this.ValueSliderShowMinMaxErrorMessageBoxHandler -= ValueSlider.ShowMinMaxErrorMessageBoxDefaultImplementation;
        }

        #endregion event_methods

        /// <summary>
        /// The stored delegate is exposed only while the base applies the text box value and is
        /// cleared again afterwards, so code outside that window sees null.
        /// </summary>
        protected override void ApplyTextboxValue()
        {
            ProcessMessageBox = this._ProcessMessageBox;

            base.ApplyTextboxValue();

            ProcessMessageBox = null;
        }

        #region public_methods

        public void InitProcessMessageBoxDelegateHandler(ProcessMessageBoxDelegateHandler processMessageBoxDelegate)
        {
            this._ProcessMessageBox = processMessageBoxDelegate;
        }

        /// <summary>
        /// Handle mouse event to update thumb where needed
        /// </summary>
        /// <param name="e"></param>
        public void DoMouseWheelEvent(MouseWheelEventArgs e, ValueSliderAdapter lower, ValueSliderAdapter upper)
        {
            // Calculate world space mouse position
            Point lowerPoint = e.MouseDevice.GetPosition(lower.Thumb);
            // Both positions are relative to each thumb's top-left corner, so X is negative when
            // the mouse is left of that thumb.
            Point upperPoint = e.MouseDevice.GetPosition(upper.Thumb);

            // Check wether mouse is inside upper or lower thumb
            bool mouseOverLower = this == lower;

            // The hit points are 25% into the lower thumb and 75% into the upper thumb, both
            // computed from this instance's thumb width.
            bool lowerWithinX = lowerPoint.X - _thumbActualWidth * 0.25 >= 0;

            double deltaUpper = Math.Abs(upperPoint.X - _thumbActualWidth * 0.75);
            double deltaLower = Math.Abs(lowerPoint.X - _thumbActualWidth * 0.25);

            // Ties go to lower. With a thumb width of 20 the offsets are 5 and 15. With
            // lowerPoint.X=30 and upperPoint.X=-10, both deltas are 25, so lower moves. With
            // upperPoint.X=-5, deltaUpper becomes 20, so upper moves. In the else branch
            // deltaUpper is already smaller, so upper always moves there.
            if (mouseOverLower || !lowerWithinX || deltaUpper >= deltaLower)
                lower.DoMouseWheelEvent(e.Delta, true);
            else if (upperPoint.X - _thumbActualWidth * 0.75 > 0 || deltaUpper <= deltaLower)
                upper.DoMouseWheelEvent(e.Delta, true);
        }

        /// <summary>
        /// Move thumb depending on mouse position if thumb wasn't hit directly
        /// </summary>
        /// <param name="e"></param>
        public void MoveThumbToPoint(MouseButtonEventArgs e, ValueSliderAdapter lower, ValueSliderAdapter upper)
        {
            // Calculate world space mouse position
            Point lowerPoint = e.MouseDevice.GetPosition(lower.Thumb);
            Point upperPoint = e.MouseDevice.GetPosition(upper.Thumb);
            Point lowerTrackPoint = e.MouseDevice.GetPosition(lower.Track);
            Point upperTrackPoint = e.MouseDevice.GetPosition(upper.Track);

            // Only move one thumb at the same moment
            ValueSliderAdapter currentSlider = lower;
            // Lower is the default; only one thumb is moved per click.
            Point clickPoint = lowerTrackPoint;

            // Check wether mouse is inside upper or lower thumb
            if (upperPoint.X - _thumbActualWidth * 0.75 > 0 ||
                Math.Abs(upperPoint.X - _thumbActualWidth * 0.75) <= Math.Abs(lowerPoint.X - _thumbActualWidth * 0.25))
            {
                currentSlider = upper;
                clickPoint = upperTrackPoint;
            }

            // Skipped when the mouse is over the chosen thumb, so a press on the thumb starts a
            // drag rather than a jump; ValueFromPoint converts the track-relative point to a
            // slider value.
            if (currentSlider.Track != null && currentSlider.Thumb != null && !currentSlider.Thumb.IsMouseOver)
                currentSlider.Slider.Value = currentSlider.Track.ValueFromPoint(clickPoint);
        }

        /// <summary>
        /// Allow to change style of rnage-slider in constructor
        /// </summary>
        /// <param name="RangeSliderStyle"></param>
        public void SetRangeSliderStyle(string RangeSliderStyle)
        {
            // A dynamic resource reference, so the style follows later changes to the resource
            // with that key.
            Slider.SetResourceReference(StyleProperty, RangeSliderStyle);
        }

        /// <summary>
        /// Bring range slider foreground if overlayed by user given background
        /// </summary>
        /// <param name="rangeSlider"></param>
        public static void BringOverlaidUserElementToForeground(FrameworkElement under, FrameworkElement over)
        {
            // Despite the parameter names, "under" ends up one level above "over": if over has
            // ZIndex 3, under gets 4.
            Panel.SetZIndex(under, Panel.GetZIndex(over) + 1);
        }

        /// <summary>
        /// Deactivate layout control for custom visual representation if not needed
        /// </summary>
        public void DisableProgressIndicator()
        {
            // Both rectangles are collapsed together, and nothing changes unless both were found
            // in the template.
            if (_progressBorder != null && _progressBackground != null)
            {
                _progressBorder.Visibility = Visibility.Collapsed;
                _progressBackground.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Update visual representation of slider value
        /// </summary>
        /// <param name="lower_x"></param>
        public void ChangeRangeProgressBar(double lower_x, double upper_x)
        {
            if (_progressBorder != null)
            {
                // X yields NaN or infinity when MaxSlider equals MinSlider, and WPF rejects such
                // values in a Margin, so the update is dropped.
                if (double.IsNaN(lower_x) || double.IsInfinity(lower_x) || double.IsNaN(upper_x) || double.IsInfinity(upper_x))
                    return;

                // The right margin places the bar's end at the upper thumb's right edge: with
                // ActualWidth 200, thumb width 20, lower_x 30 and upper_x 120, the margins are 30
                // and 60, so the bar spans 30 to 140.
                _progressBorder.Margin = new Thickness(lower_x, 0, ActualWidth - upper_x - _thumbActualWidth, 0);
            }
        }

        /// <summary>
        /// Layout control for overlapping slider components
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void RearrangeSpinBoxes(double offset)
        {
            // Centered text reserves the spin box width plus offset on the right; otherwise the
            // spin box itself is pushed left by its width plus offset, keeping the parts of
            // overlaid sliders from covering each other.
            if (TextBoxAllignedToCenter)
            {
                Thickness thicknessText = txtDescription.Margin;
                thicknessText.Right = spnlSpinBox.ActualWidth + offset;
                thicknessText.Left = offset;
                txtDescription.Margin = thicknessText;
                txtDescription.HorizontalAlignment = HorizontalAlignment.Center;
            }
            else
            {
                Thickness thickness = spnlSpinBox.Margin;
                thickness.Right = spnlSpinBox.ActualWidth + offset;
                spnlSpinBox.Margin = thickness;
            }
        }

        /// <summary>
        /// Insert a context button in front of the spin box
        /// </summary>
        /// <param name="btnContext"></param>
        public void SetContextButton(RepeatButton btnContext)
        {
            if (btnContext == null)
                return;

            // Index 0 places the button before every existing child of the spin box panel.
            spnlSpinBox.Children.Insert(0, btnContext);
        }
        #endregion public_methods

        #region properties
        /// <summary>
        /// Pixel position of the thumb's left edge: with Slider.ActualWidth 220, thumb width 20,
        /// range 0..100 and value 50, this gives 200/100*50 = 100. A null value counts as 0, and
        /// equal MinSlider and MaxSlider divide by zero.
        /// </summary>
        public double X => (Slider.ActualWidth - _thumbActualWidth) / (MaxSlider - MinSlider) * (Value.GetValueOrDefault() - MinSlider);

        /// <summary>
        /// Private, yet readable on the other instance passed as lower or upper, because C# access
        /// is per class.
        /// </summary>
        private Thumb Thumb => _thumb;

        private Track Track => _track;

        // Overwritten in base class
        protected override void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Each menu override only raises its event with this adapter as sender and does not
            // call the base, so the owner of the pair decides what Reset, Expand and Cut do.
            if (ContextMenuOpened != null)
                ContextMenuOpened(this, e);
        }

        protected override void OnMenuItemExpandResetClick(object sender, RoutedEventArgs e)
        {
            if (ExpandResetClicked != null)
                ExpandResetClicked(this, e);
        }
        protected override void OnMenuItemExpandLowClick(object sender, RoutedEventArgs e)
        {
            if (ExpandLowClicked != null)
                ExpandLowClicked(this, e);
        }
        protected override void OnMenuItemExpandHighClick(object sender, RoutedEventArgs e)
        {
            if (ExpandHighClicked != null)
                ExpandHighClicked(this, e);
        }
        protected override void OnMenuItemCutLowClick(object sender, RoutedEventArgs e)
        {
            if (CutLowClicked != null)
                CutLowClicked(this, e);
        }
        protected override void OnMenuItemCutHighClick(object sender, RoutedEventArgs e)
        {
            if (CutHighClicked != null)
                CutHighClicked(this, e);
        }

        /// <summary>
        /// Passes straight through to base fields, so the base's handling of default min and max
        /// sees these values.
        /// </summary>
        public bool LockDefaultMinMax
        {
            get => _lockDefaultMinMax;
            set => _lockDefaultMinMax = value;
        }

        public double DefaultMin => _defaultMin;

        public double DefaultMax => _defaultMax;

        public bool TextBoxAllignedToCenter
        {
            // Docking left is what RearrangeSpinBoxes treats as centered text.
            get => DockPanel.GetDock(spnlSpinBox) == Dock.Left;
            set => DockPanel.SetDock(spnlSpinBox, value ? Dock.Left : Dock.Right);
        }

        /// <summary>
        /// Collapsed rather than hidden, so an invisible item takes no space in the menu; an
        /// unlisted enum value changes nothing.
        /// </summary>
        public void ChangeMenuItemVisibility(MenuItems menuItem, bool visible)
        {
            switch (menuItem)
            {
                case MenuItems.Reset:
                    menuItemExpandReset.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case MenuItems.ExpandLow:
                    menuItemExpandLow.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case MenuItems.ExpandHigh:
                    menuItemExpandHigh.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case MenuItems.CutLow:
                    menuItemCutLow.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case MenuItems.CutHigh:
                    menuItemCutHigh.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }
        }

        public void ChangeMenuItemHeader(MenuItems menuItem, string newHeader)
        {
            switch (menuItem)
            {
                // Reset maps to menuItemExpandReset, the same item whose click raises
                // ExpandResetClicked.
                case MenuItems.Reset:
                    menuItemExpandReset.Header = newHeader;
                    break;
                case MenuItems.ExpandLow:
                    menuItemExpandLow.Header = newHeader;
                    break;
                case MenuItems.ExpandHigh:
                    menuItemExpandHigh.Header = newHeader;
                    break;
                case MenuItems.CutLow:
                    menuItemCutLow.Header = newHeader;
                    break;
                case MenuItems.CutHigh:
                    menuItemCutHigh.Header = newHeader;
                    break;
            }
        }
        #endregion properties
    }

}
