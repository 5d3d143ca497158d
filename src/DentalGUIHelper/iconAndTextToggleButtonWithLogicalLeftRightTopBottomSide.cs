/*
 * Outlines in violet whichever quarter of a toggle button the cursor is over, and reports that
 * quarter through its own Checked and MouseEnter events. The mouse enter and move handlers split
 * the cursor position at half the actual width and height. They store the vertical half in a field
 * and pass the horizontal half to a property setter, which shows the matching rectangle. The
 * rectangles are resized on every LayoutUpdated, put on the adorner layer on Loaded and taken off
 * on Unloaded. Checking raises the event for the last tracked quarter and hides the outline until
 * an uncheck, a change of IsEnabled to true or an unload turns it back on. A stylus press is
 * swallowed as a mouse press, and a mouse down is raised when the stylus lifts.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;

namespace DentalGUIHelper
{
    public class IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide : IconAndTextToggleButton
    {
        /// <summary>
        /// One outline per quarter; a quarter's outline is shown only while the cursor is in that
        /// quarter and showing is allowed.
        /// </summary>
        private Rectangle rectTopLeft = new Rectangle();
        private Rectangle rectBottomLeft = new Rectangle();
        private Rectangle rectTopRight = new Rectangle();
        private Rectangle rectBottomRight = new Rectangle();
        /// <summary>
        /// When false, every assignment to MouseCurosrWithinButtonLeftSide collapses all four
        /// outlines.
        /// </summary>
        private Boolean _showMouseCurosrButtonSide = true;

        /// <summary>
        /// The previous vertical half; the setter and the mouse handler compare the two to see
        /// whether the cursor crossed the horizontal midline.
        /// </summary>
        private Boolean _mouseCurosrWithinButtonTopSide = false;
        private Boolean _mouseCurosrWithinButtonTopSideOld = false;
        /// <summary>
        /// Null means no position is tracked, because the cursor has left, a reset ran or a handler
        /// cleared it.
        /// </summary>
        private Boolean? _mouseCurosrWithinButtonLeftSide = null;

        private Boolean? MouseCurosrWithinButtonLeftSide
        {
            get
            {
                return _mouseCurosrWithinButtonLeftSide;
            }
            set
            {
                // The setter skips redrawing only when a side is already known, the horizontal
                // side is unchanged and the vertical flag still equals its previous value. Callers
                // must store the old top flag before changing it, or a move across the horizontal
                // midline alone would be ignored.
                if (_mouseCurosrWithinButtonLeftSide != null)
                {
                    if (_mouseCurosrWithinButtonLeftSide == value && _mouseCurosrWithinButtonTopSide == _mouseCurosrWithinButtonTopSideOld)
                    {
                        return;
                    }
                }

                _mouseCurosrWithinButtonLeftSide = value;

                // Null, or showing switched off, collapses all four outlines.
                if (_showMouseCurosrButtonSide == false || _mouseCurosrWithinButtonLeftSide == null)
                {
                    // Reset states to [Collapsed] for all
                    SetRectangleVisibility(Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed);
                }
                else
                {
                    // SetRectangleVisibility takes topRight, bottomRight, topLeft, bottomLeft in
                    // that order, so this first branch shows rectTopLeft and the last one shows
                    // rectBottomRight.
                    if ((Boolean)_mouseCurosrWithinButtonLeftSide && _mouseCurosrWithinButtonTopSide)
                        SetRectangleVisibility(Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed);
                    else if ((Boolean)_mouseCurosrWithinButtonLeftSide && !_mouseCurosrWithinButtonTopSide)
                        SetRectangleVisibility(Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible);
                    else if (_mouseCurosrWithinButtonTopSide)
                        SetRectangleVisibility(Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed);
                    else
                        SetRectangleVisibility(Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// The outline ignores hit tests so clicks pass through to the button. The half sizes taken
        /// here are overwritten on each LayoutUpdated.
        /// </summary>
        private void InitRectangle(Rectangle rect)
        {
            rect.IsHitTestVisible = false;
            rect.Visibility = Visibility.Collapsed;
            rect.Fill = Brushes.Transparent;
            rect.Opacity = 1.0;
            rect.StrokeThickness = 2.0;
            rect.Stroke = Brushes.DarkViolet;
            rect.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            rect.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            rect.Height = this.ActualHeight / 2;
            rect.Width = this.ActualWidth / 2;
        }

        /// <summary>
        /// The parameter order differs from the field order; every caller passes values in the
        /// order topRight, bottomRight, topLeft, bottomLeft.
        /// </summary>
        private void SetRectangleVisibility(Visibility topRight, Visibility bottomRight, Visibility topLeft, Visibility bottomLeft)
        {
            this.rectTopRight.Visibility = topRight;
            this.rectBottomRight.Visibility = bottomRight;
            this.rectTopLeft.Visibility = topLeft;
            this.rectBottomLeft.Visibility = bottomLeft;
        }

        /// <summary>
        /// The outlines must be initialised before Loaded, because Loaded wraps these same
        /// instances in presenters.
        /// </summary>
        public IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide()
        {
            InitRectangle(rectTopLeft);
            InitRectangle(rectBottomLeft);
            InitRectangle(rectTopRight);
            InitRectangle(rectBottomRight);

            this.Loaded += new RoutedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Loaded);
            this.Unloaded += new RoutedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Unloaded);
            this.LayoutUpdated += new EventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_LayoutUpdated);
            Checked += new RoutedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Checked);
            Unchecked += new RoutedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Unchecked);
            this.MouseEnter += new MouseEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseEnter);
            this.MouseLeave += new MouseEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseLeave);
            this.MouseMove += new MouseEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseMove);
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_IsEnabledChanged);
            this.PreviewStylusDown += new StylusDownEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewStylusDown);
            this.PreviewStylusUp += new StylusEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewStylusUp);
        }

        public event thisChecked CheckedTopLeft;

        public delegate void thisChecked(object sender, RoutedEventArgs e);

        public event thisChecked CheckedBottomLeft;

        public event thisChecked CheckedTopRight;

        public event thisChecked CheckedBottomRight;

        public event thisMouseEnter MouseEnterTopLeft;

        public delegate void thisMouseEnter(object sender, MouseEventArgs e);

        public event thisMouseEnter MouseEnterBottomLeft;

        public event thisMouseEnter MouseEnterTopRight;

        public event thisMouseEnter MouseEnterBottomRight;

        /// <summary>
        /// Swallows the left mouse button down that follows a stylus down.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview press handled means the matching bubbling press arrives already
            // handled, so ordinary handlers skip it. This handler is attached only from a
            // PreviewStylusDown until the next PreviewStylusUp on this button.
            e.Handled = true; // needed here
        }

        /// <summary>
        /// Raises a left mouse down when the stylus is lifted, so a stylus tap acts like a mouse click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            // Detaching first lets real mouse presses through again after the lift.
            this.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewMouseLeftButtonDown);
            // The raised event is a bubbling MouseDown for the left button with timestamp 0,
            // raised on this button.
            MouseButtonEventArgs newEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
            newEventArgs.RoutedEvent = Mouse.MouseDownEvent;
            this.RaiseEvent(newEventArgs);
        }

        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            // Removing before adding keeps at most one subscription when several stylus downs
            // arrive without a lift.
            this.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewMouseLeftButtonDown);
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewMouseLeftButtonDown);
        }

        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both branches set the side to null, so the setter redraws with the new flag:
            // disabling collapses everything, and enabling collapses until the next mouse move
            // picks a quarter.
            IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide sndr = sender as IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide;
            if (sndr != null)
            {
                if (sndr.IsEnabled)
                {
                    _showMouseCurosrButtonSide = true;
                    MouseCurosrWithinButtonLeftSide = null; // This triggers the recalculation of the visuals due to the change in this variable.
                }
                else
                {
                    _showMouseCurosrButtonSide = false;
                    MouseCurosrWithinButtonLeftSide = null;
                }
            }
        }

        /// <summary>
        /// Resizes and positions the quadrant rectangles after each re-layout.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_LayoutUpdated(object sender, EventArgs e)
        {
            // Thickness is a struct, so each copy starts from the top-left margin and only the
            // offset fields change. For example, on a 100×40 button each outline becomes 50×20;
            // top-right gets Left 50, bottom-left gets Top 20, and bottom-right gets both.
            Thickness topRightMargin = rectTopLeft.Margin;
            Thickness bottomLeftMargin = rectTopLeft.Margin;
            Thickness bottomRightMargin = rectTopLeft.Margin;

            topRightMargin.Left = this.ActualWidth / 2;
            bottomLeftMargin.Top = this.ActualHeight / 2;
            bottomRightMargin.Left = this.ActualWidth / 2;
            bottomRightMargin.Top = this.ActualHeight / 2;

            rectTopRight.Margin = topRightMargin;
            rectBottomLeft.Margin = bottomLeftMargin;
            rectBottomRight.Margin = bottomRightMargin;

            rectTopLeft.Width = this.ActualWidth / 2;
            rectBottomLeft.Width = this.ActualWidth / 2;
            rectTopRight.Width = this.ActualWidth / 2;
            rectBottomRight.Width = this.ActualWidth / 2;

            rectTopLeft.Height = this.ActualHeight / 2;
            rectBottomLeft.Height = this.ActualHeight / 2;
            rectTopRight.Height = this.ActualHeight / 2;
            rectBottomRight.Height = this.ActualHeight / 2;
        }

        /// <summary>
        /// Event is triggered e.g. on mouse click etc.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Checked(object sender, RoutedEventArgs e)
        {
            // The quarter comes from the last tracked position. With the side null, for example
            // after the cursor left and the button was toggled another way, the right branch runs,
            // and the top flag still holds its last value.
            if (MouseCurosrWithinButtonLeftSide == true)
            {
                if (_mouseCurosrWithinButtonTopSide == true)
                    CheckedTopLeft?.Invoke(sender, e);
                else
                    CheckedBottomLeft?.Invoke(sender, e);
            }
            else
            {
                if (_mouseCurosrWithinButtonTopSide == true)
                    CheckedTopRight?.Invoke(sender, e);
                else
                    CheckedBottomRight?.Invoke(sender, e);
            }

            // Reset position for subsequent check/uncheck.
            this._showMouseCurosrButtonSide = false;
            // Showing stays off, so later moves still update the tracked side but keep all
            // outlines collapsed until Unchecked, IsEnabledChanged or Unloaded turns showing back
            // on.
            this.MouseCurosrWithinButtonLeftSide = null;
        }

        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Unchecked(object sender, RoutedEventArgs e)
        {
            IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide sndr = sender as IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide;
            // With the cursor away, all tracking fields are cleared. With the cursor over the
            // button, showing is turned back on and the side is cleared, so the next mouse move
            // draws the current quarter.
            if (sndr == null || sndr.IsMouseOver == false)
            {
                ResetToInitialState();
            }
            else
            {
                _showMouseCurosrButtonSide = true;
                MouseCurosrWithinButtonLeftSide = null;
            }
        }

        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseEnter(object sender, MouseEventArgs e)
        {
            // The old side is kept to decide below whether the quarter changed.
            Boolean? oldMouseCurosrWithinButtonLeftSide = MouseCurosrWithinButtonLeftSide;
            Point p = e.GetPosition(this);

            // The old top flag must be stored before the new one is computed and before the setter
            // runs, because the setter compares the two.
            _mouseCurosrWithinButtonTopSideOld = _mouseCurosrWithinButtonTopSide;
            // A point exactly on the midline counts as bottom or right. On a 100×40 button, point
            // (30,10) is top-left and (50,20) is bottom-right.
            if (p.Y < this.ActualHeight / 2)// Top
            {
                _mouseCurosrWithinButtonTopSide = true;
            }
            else//Bottom
            {
                _mouseCurosrWithinButtonTopSide = false;
            }

            if (p.X < this.ActualWidth / 2)// left
                    MouseCurosrWithinButtonLeftSide = true;
                else//right
                    MouseCurosrWithinButtonLeftSide = false;

            // A quarter event fires only when the quarter differs from the last one tracked.
            // Moving from (30,10) to (40,15) raises nothing; re-entering after a leave always
            // raises one, because the old side was null.
            if (oldMouseCurosrWithinButtonLeftSide != MouseCurosrWithinButtonLeftSide ||
                _mouseCurosrWithinButtonTopSideOld != _mouseCurosrWithinButtonTopSide)
            {
                if ((Boolean)MouseCurosrWithinButtonLeftSide)
                {
                    if (_mouseCurosrWithinButtonTopSide == true)
                        MouseEnterTopLeft?.Invoke(sender, e);
                    else
                        MouseEnterBottomLeft?.Invoke(sender, e);
                }
                else
                {
                    if (_mouseCurosrWithinButtonTopSide == true)
                        MouseEnterTopRight?.Invoke(sender, e);
                    else
                        MouseEnterBottomRight?.Invoke(sender, e);
                }
            }
        }

        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only the side is cleared, which collapses the outlines; the top flag keeps its last
            // value, which Checked still reads.
            MouseCurosrWithinButtonLeftSide = null;
        }

        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves reuse the enter logic, so crossing a midline inside the button raises the
            // quarter MouseEnter events too.
            IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseEnter(sender, e);
        }

        /// <summary>
        /// The side field is written directly, bypassing the setter, so outline visibility is left
        /// as it is.
        /// </summary>
        private void ResetToInitialState()
        {
            _showMouseCurosrButtonSide = true;
            _mouseCurosrWithinButtonTopSide = false;
            _mouseCurosrWithinButtonTopSideOld = false;
            _mouseCurosrWithinButtonLeftSide = null;
        }

        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Unloaded(object sender, RoutedEventArgs e)
        {
            ResetToInitialState();
            // the presenters are made once and only taken out of their layer, so a later Loaded can add them again
            if (_presenters != null)
            {
                foreach (var aPresenter in _presenters)
                {
                    AdornerLayer.GetAdornerLayer(aPresenter.AdornedElement)?.Remove(aPresenter);
                }
            }
        }

        /// <summary>
        /// Created on the first Loaded that finds an adorner layer, and reused by every later
        /// Loaded.
        /// </summary>
        private AdornerContentPresenter[] _presenters;

        private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Loaded(object sender, RoutedEventArgs e)
        {
            // Without an adorner layer nothing is added, so no outline can appear, although
            // quarter events still fire.
            AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(this);
            if (aLayer != null)
            {
                if (_presenters == null)
                {
                    _presenters = new[]
                    {
                        new AdornerContentPresenter(this, rectTopLeft),
                        new AdornerContentPresenter(this, rectBottomLeft),
                        new AdornerContentPresenter(this, rectTopRight),
                        new AdornerContentPresenter(this, rectBottomRight)
                    };
                }
                foreach (var aPresenter in _presenters)
                {
                    aLayer.Add(aPresenter);
                }
            }
        }
    }
}
