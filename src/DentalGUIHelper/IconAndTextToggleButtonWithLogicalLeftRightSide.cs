/*
 * Splits a toggle button into a logical left and right half, tracking which half the cursor is
 * over and reporting checks and half-crossings separately for each side. Mouse enter and move
 * handlers compare the cursor with half of ActualWidth and store the result in a nullable flag.
 * That flag's setter also shows a violet outline over the hovered half. The two outline rectangles
 * are added to the adorner layer on Loaded, resized on each layout pass and removed on Unloaded.
 * Stylus handlers suppress the promoted mouse press and raise a synthesized mouse-down when the
 * pen lifts.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace DentalGUIHelper
{
    public class IconAndTextToggleButtonWithLogicalLeftRightSide : IconAndTextToggleButton
    {
        /// <summary>
        /// Null means the cursor is outside or no side is known; true is the left half, false the
        /// right.
        /// </summary>
        private bool? _mouseCurosrWithinButtonLeftSide = null;

        private bool? MouseCurosrWithinButtonLeftSide
        {
            get
            {
                return _mouseCurosrWithinButtonLeftSide;
            }
            set
            {
                // A null stored value lets an assignment of null run again and rehide both
                // rectangles; an equal non-null value is ignored, so moves within one half change
                // nothing.
                if (_mouseCurosrWithinButtonLeftSide == null || _mouseCurosrWithinButtonLeftSide != value)
                {
                    _mouseCurosrWithinButtonLeftSide = value;

                    // An outline shows only while display is allowed and a side is known;
                    // otherwise both are hidden.
                    if (_showMouseCurosrButtonSide && _mouseCurosrWithinButtonLeftSide != null)
                    {
                        if (_mouseCurosrWithinButtonLeftSide == true)
                        {
                            rectRight.Visibility = Visibility.Hidden;
                            rectLeft.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            rectRight.Visibility = Visibility.Visible;
                            rectLeft.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        rectRight.Visibility = Visibility.Hidden;
                        rectLeft.Visibility = Visibility.Hidden;
                    }
                }
            }
        }


        /// <summary>
        /// Raised from the Checked handler: CheckedLeft only when the cursor was on the left half,
        /// CheckedRight otherwise, including when no side is known.
        /// </summary>
        public delegate void thisChecked(object sender, RoutedEventArgs e);
        public event thisChecked CheckedLeft = null;
        public event thisChecked CheckedRight = null;


        /// <summary>
        /// Raised only when the cursor's half changes, not on every move.
        /// </summary>
        public delegate void thisMouseEnter(object sender, MouseEventArgs e);
        public event thisMouseEnter MouseEnterLeft = null;
        public event thisMouseEnter MouseEnterRight = null;


        private Rectangle rectLeft = new Rectangle();
        private Rectangle rectRight = new Rectangle();


        public IconAndTextToggleButtonWithLogicalLeftRightSide()
            : base()
        {
            // ActualWidth and ActualHeight are still zero here, so both rectangles start at zero
            // size until LayoutUpdated sizes them.
            InitRectangle(rectLeft);
            InitRectangle(rectRight);

            this.Loaded += new RoutedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightSide_Loaded);
            this.Unloaded += new RoutedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightSide_Unloaded);
            this.LayoutUpdated += new EventHandler(IconAndTextToggleButtonWithLogicalLeftRightSide_LayoutUpdated);

            this.Checked += new RoutedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightSide_Checked);
            this.Unchecked += new RoutedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightSide_Unchecked);

            this.MouseEnter += new MouseEventHandler(IconAndTextToggleButtonWithLogicalLeftRightSide_MouseEnter);
            this.MouseLeave += new MouseEventHandler(IconAndTextToggleButtonWithLogicalLeftRightSide_MouseLeave);
            this.MouseMove += new MouseEventHandler(IconAndTextToggleButtonWithLogicalLeftRightSide_MouseMove);

            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(IconAndTextToggleButtonWithLogicalLeftRightSide_IsEnabledChanged);


            this.PreviewStylusDown += new StylusDownEventHandler(
                IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewStylusDown);
            this.PreviewStylusUp += new StylusEventHandler(
                IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewStylusUp);
        }


        private void InitRectangle(Rectangle rect)
        {
            // Not hit-test visible, so clicks pass through the outline to the button.
            rect.IsHitTestVisible = false;
            rect.Visibility = Visibility.Hidden;
            rect.Fill = Brushes.Transparent;
            rect.Opacity = 1.0;
            rect.StrokeThickness = 2;
            rect.Stroke = Brushes.DarkViolet;
            rect.HorizontalAlignment = HorizontalAlignment.Center;
            rect.VerticalAlignment = VerticalAlignment.Center;
            rect.Height = this.ActualHeight;
            rect.Width = this.ActualWidth / 2;
        }


        /// <summary>
        /// Attached only between stylus down and up; handling the press keeps the mouse press
        /// promoted from the stylus away from the button.
        /// </summary>
        private void IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewMouseLeftButtonDown(
            object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        private void IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewStylusUp(
            object sender, StylusEventArgs e)
        {
            // Detaching first keeps the synthesized press below from being swallowed by the
            // suppressor.
            this.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(
                IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewMouseLeftButtonDown);

            var mouseEvnt = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
            mouseEvnt.RoutedEvent = Mouse.MouseDownEvent;
            this.RaiseEvent(mouseEvnt);
        }


        private void IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewStylusDown(
            object sender, StylusDownEventArgs e)
        {
            // Removing before adding keeps a single subscription even if several stylus-downs
            // arrive without an up.
            this.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(
                IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewMouseLeftButtonDown);

            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(
                IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewMouseLeftButtonDown);
        }


        private void IconAndTextToggleButtonWithLogicalLeftRightSide_IsEnabledChanged(
            object sender, DependencyPropertyChangedEventArgs e)
        {
            IconAndTextToggleButtonWithLogicalLeftRightSide btn = 
                sender as IconAndTextToggleButtonWithLogicalLeftRightSide;
            if (btn == null)
            {
                return;
            }

            // Both branches clear the side, which hides the outlines; only enabling re-allows them
            // for the next mouse move.
            if (btn.IsEnabled)
            {
                _showMouseCurosrButtonSide = true;
                this.MouseCurosrWithinButtonLeftSide = null;
            }
            else
            {
                _showMouseCurosrButtonSide = false;
                this.MouseCurosrWithinButtonLeftSide = null;
            }
        }


        /// <summary>
        /// Runs after each layout pass so the halves follow size changes: width 120 and height 40
        /// give two 60 by 40 rectangles, the right one offset 60 by its left margin.
        /// </summary>
        private void IconAndTextToggleButtonWithLogicalLeftRightSide_LayoutUpdated(
            object sender, EventArgs e)
        {
            var margin = rectRight.Margin;
            margin.Left = this.ActualWidth / 2;
            rectRight.Margin = margin;

            rectLeft.Width = this.ActualWidth / 2;
            rectRight.Width = this.ActualWidth / 2;
            rectLeft.Height = this.ActualHeight;
            rectRight.Height = this.ActualHeight;
        }


        /// <summary>
        /// True at start, on enable and on uncheck with the cursor over; false after Checked or
        /// while disabled.
        /// </summary>
        private bool _showMouseCurosrButtonSide = true;
        private void IconAndTextToggleButtonWithLogicalLeftRightSide_Checked(object sender, RoutedEventArgs e)
        {
            if (this.MouseCurosrWithinButtonLeftSide == true)
            {
                CheckedLeft?.Invoke(sender, e);
            }
            else
            {
                CheckedRight?.Invoke(sender, e);
            }


            // The side keeps being tracked by mouse moves afterwards, but the setter shows no
            // outline until this flag is set again.
            _showMouseCurosrButtonSide = false;
            this.MouseCurosrWithinButtonLeftSide = null;
        }


        private void IconAndTextToggleButtonWithLogicalLeftRightSide_Unchecked(object sender, RoutedEventArgs e)
        {
            var btn = sender as IconAndTextToggleButtonWithLogicalLeftRightSide;
            // With the cursor gone the state is reset; with it still over, outlines are re-allowed
            // and the side cleared so the next move draws one.
            if (btn == null || btn.IsMouseOver == false)
            {
                ResetToInitialState();
            }
            else
            {
                _showMouseCurosrButtonSide = true;
                this.MouseCurosrWithinButtonLeftSide = null;
            }
        }


        private void IconAndTextToggleButtonWithLogicalLeftRightSide_MouseEnter(object sender, MouseEventArgs e)
        {
            var prevMouseCurosrWithinButtonLeftSide = this.MouseCurosrWithinButtonLeftSide;

            // Relative to this button: in a 100-wide button X 30 is left, while X 50 or more is
            // right because the test is strictly less than.
            var mousePos = e.GetPosition(this);
            if (mousePos.X < this.ActualWidth / 2)
            {
                this.MouseCurosrWithinButtonLeftSide = true;
            }
            else
            {
                this.MouseCurosrWithinButtonLeftSide = false;
            }

            // Comparing with the earlier value fires a side event once per crossing: moving from X
            // 30 to 60 raises MouseEnterRight once, later moves on the right raise nothing.
            if (prevMouseCurosrWithinButtonLeftSide != this.MouseCurosrWithinButtonLeftSide)
            {
                if (MouseCurosrWithinButtonLeftSide == true)
                {
                    MouseEnterLeft?.Invoke(sender, e);
                }
                else
                {
                    MouseEnterRight?.Invoke(sender, e);
                }
            }
        }


        private void IconAndTextToggleButtonWithLogicalLeftRightSide_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing the side hides both outlines, and the next entry counts as a change that
            // raises a side event.
            this.MouseCurosrWithinButtonLeftSide = null;
        }


        private void IconAndTextToggleButtonWithLogicalLeftRightSide_MouseMove(object sender, MouseEventArgs e)
        {
            // Reusing the enter logic makes a midpoint crossing inside the button update the
            // outline and raise the side event.
            IconAndTextToggleButtonWithLogicalLeftRightSide_MouseEnter(sender, e);
        }


        private void ResetToInitialState()
        {
            _showMouseCurosrButtonSide = true;
            // Writes the field directly, bypassing the setter, so rectangle visibility is not
            // touched here; the next setter call still runs because the value is null.
            _mouseCurosrWithinButtonLeftSide = null;
        }

        void IconAndTextToggleButtonWithLogicalLeftRightSide_Unloaded(object sender, RoutedEventArgs e)
        {
            ResetToInitialState();
            // the presenters are made once and only taken out of their layer, so a later Loaded can add them again
            if (_adorners != null)
            {
                foreach (var adorn in _adorners)
                {
                    AdornerLayer.GetAdornerLayer(adorn.AdornedElement)?.Remove(adorn);
                }
            }
        }

        /// <summary>
        /// Built on the first Loaded that finds an adorner layer: one presenter per rectangle, left
        /// then right.
        /// </summary>
        private AdornerContentPresenter[] _adorners;

        private void IconAndTextToggleButtonWithLogicalLeftRightSide_Loaded(object sender, RoutedEventArgs e)
        {
            // Without an adorner layer above this button, nothing is added and no outlines appear
            // for this load.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
            if (adornerLayer != null)
            {
                if (_adorners == null)
                {
                    _adorners = new[] { new AdornerContentPresenter(this, rectLeft), new AdornerContentPresenter(this, rectRight) };
                }
                foreach (var adorn in _adorners)
                {
                    adornerLayer.Add(adorn);
                }
            }
        }
    }
}
