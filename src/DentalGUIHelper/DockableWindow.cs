/*
 * Keeps a tool window docked to an edge of its owner window and lets the user re-dock it by
 * dragging. Owner moves, owner resizes, owner state changes and this window's own state changes
 * all funnel into Owner_StateChanged. That method re-applies the stored AnchorPositon through
 * UpdateAnchorFromWindowPosition(false) and then records the window's offset from the owner via
 * UpdateOwnerPosition. When the window is moved with the cursor on or near it,
 * DockableWindow_LocationChanged calls UpdateAnchorFromWindowPosition(true) instead, which derives
 * new anchor flags from the owner edges the window was dropped close to. The stored anchor, the
 * recorded offset and a re-entrancy flag are the state these paths share.
 */
using DentalConfig;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DentalGUIHelper
{
    using ExtensionMethods;

    public class DockableWindow : PositionRememberingWindow, IDisposable
    {
        /// <summary>
        /// Bit flags that combine horizontal positions (Left, Right, CenterHorizontal) and vertical
        /// positions (Top, Bottom) with InsideMainWindow or FromMainWindow, which choose placement
        /// inside or outside the owner's frame.
        /// </summary>
        private AnchorPositon m_AnchorPositon;
        /// <summary>
        /// Offset of this window from the owner's top-left corner, refreshed by
        /// UpdateOwnerPosition. An axis with no anchor flag keeps this offset when the owner moves.
        /// </summary>
        private Point _ownerPositionRelative;
        /// <summary>
        /// Inset used when docking inside the owner at its left, right or bottom edge.
        /// </summary>
        private double _borderWidth = SystemParameters.BorderWidth + SystemParameters.ThickVerticalBorderWidth;
        private bool m_DockingAllowed = true;
        /// <summary>
        /// Set while this window is minimized, so the first state change after restoring only
        /// records the offset and does not re-apply the anchor.
        /// </summary>
        private bool _wasMinimized;
        /// <summary>
        /// Re-entrancy guard: a nested call to UpdateAnchorFromWindowPosition, such as one reached
        /// through LocationChanged while the window is being placed, returns at once.
        /// </summary>
        private bool m_UpdateAnchorFromWindowPositionActive = false;

        /// <summary>
        /// With no owner, no owner events are attached and StateChanged is not handled. Setting
        /// Owner later attaches the owner events.
        /// </summary>
        public DockableWindow()
        {
            this.WindowState = WindowState.Normal;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.ToolWindow;
            this.ShowInTaskbar = false;
            this.LocationChanged += new EventHandler(this.DockableWindow_LocationChanged);
        }

        /// <summary>
        /// You can set keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start to load / store the window position in a file. 
        /// If you end the file name with ! it is recreated on program start.
        /// </summary>
        public DockableWindow(System.Windows.Window owner, string keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start)
        {
            // A null owner falls back to the application's main window, unless that window is this
            // one, since a window cannot own itself.
            if (owner == null)
            {
                // if no owner is given, use the main application window unless it is this window
                var mwin = Application.Current.MainWindow;
                if (mwin != null
                    && !object.ReferenceEquals(mwin, this)
                    )
                {
                    owner = mwin;
                }
            }
            this.WindowState = WindowState.Normal;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.ToolWindow;
            this.ShowInTaskbar = false;
            this.LocationChanged += new EventHandler(this.DockableWindow_LocationChanged);
            this.KeywordWindowPosition = keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start;
            // If the owner is still null, the subscriptions throw and the catch leaves the window
            // without an owner. An owner that WPF refuses to accept also ends up here.
            try
            {
                base.Owner = owner;
                this.Owner.LocationChanged += new EventHandler(this.Owner_LocationChanged);
                this.Owner.StateChanged += new EventHandler(this.Owner_StateChanged);
                this.Owner.SizeChanged += new SizeChangedEventHandler(this.Owner_SizeChanged); //to update if element size changes (but without changing location)
            }
            catch { }
            // Attached outside the try so that this window's own minimize and restore are tracked
            // even without an owner.
            this.StateChanged += new EventHandler(this.DockableWindow_StateChanged);
            this.UpdateOwnerPosition();
        }

        /// <summary>
        /// Every time the window becomes visible, the stored anchor is re-applied, so showing or
        /// un-hiding the window snaps it to its docked place.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == UIElement.VisibilityProperty && Visibility == System.Windows.Visibility.Visible)
            {
                this.UpdateAnchorFromWindowPosition(updateAnchorMode: false);
            }
        }

        /// <summary>
        /// true to allow docking. <para></para>
        ///         If false the current anchor is ignored.<para></para>
        /// </summary>
        public bool DockingAllowed
        {
            get
            {
                return m_DockingAllowed;
            }
            set
            {
                // Enabling re-applies the stored anchor at once. Disabling leaves the window where
                // it is and makes later owner changes skip re-anchoring.
                m_DockingAllowed = value;
                if (m_DockingAllowed)
                {
                    this.UpdateAnchorFromWindowPosition(updateAnchorMode: false);
                }
            }
        }

        public bool DockingActivated
        {
            // True only once the window is loaded, docking is allowed and at least one anchor flag
            // is set. Both AnchorActivated and Owner_StateChanged depend on it.
            get
            { return this.IsLoaded && this.DockingAllowed && this.AnchorPositon != DentalConfig.AnchorPositon.None; }
        }

        /// <summary>
        /// Anchor Position (combination of one horizontal entry and one vertical entry).
        /// </summary>
        public AnchorPositon AnchorPositon
        {
            get
            {
                return m_AnchorPositon;
            }
            set
            {
                m_AnchorPositon = value;
            }
        }
        /// <summary>
        /// Amount of x-pixels added to the position if positive with a "Left" anchor or negative with a "Right" anchor.
        /// </summary>
        public int XOffset { get; set; }
        /// <summary>
        /// Amount of y-pixels added to the position with a "Top" anchor or if negative with a "Bottom" anchor.
        /// </summary>
        public int YOffset { get; set; }

        /// <summary>
        /// Set this property if the anchor depends in its position to a differing user control than the assigned owner
        /// </summary>
        public Window UseThisWindowForPlacementCalculation { get; set; }
        private double TitleBarHeight
        {
            // Zero for a missing or chrome-less owner; otherwise the caption height plus the
            // border heights. Top anchoring adds this value so the window sits below the owner's
            // title bar, and the Top snap test allows for it.
            get
            {
                if (this.Owner == null)
                { return 0; }
                return this.Owner.WindowStyle == WindowStyle.None ? 0 :
                SystemParameters.WindowCaptionHeight + SystemParameters.BorderWidth + SystemParameters.ThickHorizontalBorderHeight;
            }
        }
        /// <summary>
        /// Gets / sets owner. If another owner was used before, its events are detached.
        /// </summary>
        new public System.Windows.Window Owner
        {
            get
            {
                return base.Owner;
            }
            set
            {
                // Handlers leave the previous owner before being attached to the new one, so only
                // the current owner drives placement. Because this property hides Window.Owner
                // rather than overriding it, code that sets Owner through a Window reference skips
                // this logic.
                if (base.Owner != null)
                {
                    base.Owner.LocationChanged -= new EventHandler(this.Owner_LocationChanged);
                    base.Owner.StateChanged -= new EventHandler(this.Owner_StateChanged);
                    base.Owner.SizeChanged -= new SizeChangedEventHandler(this.Owner_SizeChanged); //to update if element size changes (but without changing location)
                }
                base.Owner = value;
                if (base.Owner != null)
                {
                    base.Owner.LocationChanged += new EventHandler(this.Owner_LocationChanged);
                    base.Owner.StateChanged += new EventHandler(this.Owner_StateChanged);
                    base.Owner.SizeChanged += new SizeChangedEventHandler(this.Owner_SizeChanged); //to update if element size changes (but without changing location)
                }
            }
        }
        #region implement IDisposable

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Detaches the owner handlers and this window's own handlers whatever the value of
        /// disposing. Removing with new delegate instances works because delegates compare equal by
        /// target and method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.Owner != null)
            {
                this.Owner.LocationChanged -= new EventHandler(this.Owner_LocationChanged);
                this.Owner.StateChanged -= new EventHandler(this.Owner_StateChanged);
                this.Owner.SizeChanged -= new SizeChangedEventHandler(this.Owner_SizeChanged); //to update if element size changes (but without changing location)
            }
            this.LocationChanged -= new EventHandler(this.DockableWindow_LocationChanged);
            this.StateChanged -= new EventHandler(this.DockableWindow_StateChanged);
        }

        #endregion implement IDisposable

        /// <summary>
        /// Detaches the location changed handler of this window.
        /// </summary>
        protected void DetachLocationChangedEvent()
        { this.LocationChanged -= new EventHandler(this.DockableWindow_LocationChanged); }

        /// <summary>
        /// returns true if the specified anchorposition is registered as anchor in the given window
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool AnchorActivated(DentalConfig.AnchorPositon pos)
        {
            // Returns false whenever docking is not active, even if the flag is stored. If pos
            // holds several flags, any one of them being set is enough.
            return this.DockingActivated && (AnchorPositon & pos) != 0;
        }

        /// <summary>
        /// returns true if the specified anchorposition is registered as anchor in the current window anchor settings.
        /// </summary>
        /// <param name="currentAnchorPositon"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool AnchorActivated(DentalConfig.AnchorPositon currentAnchorPositon, DentalConfig.AnchorPositon pos)
        {
            // A plain flag test without the docking checks, used on the working copy of the flags
            // while they are being rebuilt.
            return (currentAnchorPositon & pos) != 0;
        }

        private void DockableWindow_StateChanged(object sender, EventArgs e)
        { this.Owner_StateChanged(sender, e); }

        private void Owner_LocationChanged(object sender, System.EventArgs e)
        {
            this.Owner_StateChanged(sender, e);
        }

        /// <summary>
        /// Order matters here. It returns until an owner exists and this window has been shown, and
        /// it stops while this window is minimized. Otherwise it re-applies the anchor unless the
        /// window has just been restored, then records the new relative offset.
        /// </summary>
        private void Owner_StateChanged(object sender, System.EventArgs e)
        {
            if (this.Owner == null)
            { return; }
            if (PresentationSource.FromVisual(this) == null) //window not yet shown
            { return; }

            if (this.PositionRememberingWindowMinimized)
            {
                this._wasMinimized = true;
                return;
            }

            if (this.DockingActivated && !this._wasMinimized)
            {
                this.UpdateAnchorFromWindowPosition(false);
            }
            this._wasMinimized = false;
            this.UpdateOwnerPosition();
        }

        private void Owner_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this.Owner_StateChanged(sender, e);
        }

        public void UpdateOwnerPosition()
        {
            if (this.Owner == null)
            {
                return;
            }
            // An owner that is minimized, or lies beyond -20000 on either axis, is skipped so that
            // the last good offset is kept.
            if ((this.Owner.WindowState == System.Windows.WindowState.Minimized)
                || this.Owner.ActualTop() < -20000
                || this.Owner.ActualLeft() < -20000
                )
            {
                return;
            }
            // Example: this window at (300, 200) and the owner at (100, 50) record (200, 150).
            this._ownerPositionRelative = new Point(this.ActualLeft() - this.Owner.ActualLeft(), this.ActualTop() - this.Owner.ActualTop());
        }

        /// <summary>
        /// Updates the Anchor from window position.
        /// </summary>
        /// <param name="updateAnchorMode"></param>
        public void UpdateAnchorFromWindowPosition(bool updateAnchorMode)
        {
            // Does nothing while this window is minimized, shown modally with an owner, or not
            // visible.
            if (PositionRememberingWindowMinimized || (Owner != null && IsModal) || Visibility != Visibility.Visible)
            {
                return;
            }
            if (m_UpdateAnchorFromWindowPositionActive)
            {
                return;
            }
            // There are two modes. With updateAnchorMode, the anchor is rebuilt from whichever
            // owner edges the window lies within 20 pixels of, and then stored. Without it, the
            // stored anchor is applied to compute the position. Later matching blocks overwrite
            // the left and top set by earlier ones.
            try
            {
                m_UpdateAnchorFromWindowPositionActive = true;
                if (this.Owner != null && this.DockingAllowed)
                {
                    // Snap mode starts with no position flags and apply mode starts with the
                    // stored ones. Both keep the stored inside or outside flag.
                    AnchorPositon neww = AnchorPositon.None;
                    if (!updateAnchorMode)
                    {
                        neww = this.AnchorPositon; //copies the old value
                    }
                    neww |= AnchorPositon & (AnchorPositon.InsideMainWindow | AnchorPositon.FromMainWindow); //copy inside / outside flags

                    // Returning here still runs the finally block, which resets the guard.
                    if (Owner.WindowState == System.Windows.WindowState.Minimized
                        || this.Owner.ActualTop() < -20000
                        || this.Owner.ActualLeft() < -20000
                        )
                    { return; }


                    // A maximized owner turns any anchor into an inside anchor.
                    if (this.Owner.WindowState == System.Windows.WindowState.Maximized && neww != 0)
                    {
                        neww |= AnchorPositon.InsideMainWindow;
                        neww &= ~AnchorPositon.FromMainWindow;
                    }

                    // Despite the names, newtop and oldtop are the bottom edges of this window and
                    // of the owner, and newright and oldright are their right edges.
                    double newtop = this.ActualTop() + this.ActualHeight;
                    double newright = this.ActualLeft() + this.ActualWidth;
                    double oldtop = this.Owner.ActualTop() + this.Owner.ActualHeight;
                    double oldright = this.Owner.ActualLeft() + this.Owner.ActualWidth;
                    double left = this.ActualLeft();
                    double top = this.ActualTop();


                    // Left inside: in snap mode, the left edges must be within 20 pixels and the
                    // window must lie vertically within the owner. For example, owner left 100 and
                    // window left 112 give |100 - 112| = 12, so the window snaps.
                    if (
                        (updateAnchorMode && Math.Abs(this.Owner.ActualLeft() - left) < 20 && top > this.Owner.ActualTop() && newtop < oldtop)        //keep close to current anchor
                        || (!updateAnchorMode && AnchorActivated(DentalConfig.AnchorPositon.Left) && !AnchorActivated(neww, AnchorPositon.FromMainWindow))           //update to specified anchor
                        )
                    {
                        left = this.Owner.ActualLeft() + _borderWidth;
                        if (updateAnchorMode)
                        {
                            neww |= AnchorPositon.InsideMainWindow;
                            neww &= ~AnchorPositon.FromMainWindow;
                            neww |= DentalConfig.AnchorPositon.Left;
                        }
                    }
                    // Left outside: when this window's right edge is within 20 pixels of the
                    // owner's left edge, the window is placed flush against the owner's outer left
                    // side.
                    if (
                        (updateAnchorMode && Math.Abs(this.Owner.ActualLeft() - newright) < 20)         //keep close to current anchor
                        || (!updateAnchorMode && AnchorActivated(DentalConfig.AnchorPositon.Left) && AnchorActivated(neww, AnchorPositon.FromMainWindow))    //update to specified anchor
                        )
                    {
                        left = this.Owner.ActualLeft() - this.ActualWidth;
                        if (updateAnchorMode)
                        {
                            neww |= AnchorPositon.FromMainWindow;
                            neww &= ~AnchorPositon.InsideMainWindow;
                            neww |= DentalConfig.AnchorPositon.Left;
                        }
                    }
                    // Top: the distance term is zero when the window's top equals the owner's top
                    // plus the title bar height. Top is set to the owner's top here, and the title
                    // bar height is added back further down.
                    if (
                        (updateAnchorMode && Math.Abs(this.Owner.ActualTop() - top + this.TitleBarHeight) < 20 && left > this.Owner.ActualLeft() && (newright) < (oldright))         //keep close to current anchor
                        || (!updateAnchorMode && AnchorActivated(DentalConfig.AnchorPositon.Top))   //update to specified anchor
                        )
                    {
                        top = this.Owner.ActualTop();
                        if (updateAnchorMode)
                        {
                            neww |= AnchorPositon.InsideMainWindow;
                            neww &= ~AnchorPositon.FromMainWindow;
                            neww |= AnchorPositon.Top;
                        }
                    }
                    // Bottom inside: when the bottom edges are within 20 pixels, the window's
                    // bottom is placed the border inset above the owner's bottom edge.
                    if (
                        (updateAnchorMode && Math.Abs(oldtop - newtop) < 20 && left > this.Owner.ActualLeft() && newright < oldright)           //keep close to current anchor
                        || (!updateAnchorMode && AnchorActivated(DentalConfig.AnchorPositon.Bottom))   //update to specified anchor
                        )
                    {
                        top = oldtop - this.ActualHeight - _borderWidth;
                        if (updateAnchorMode)
                        {
                            neww |= AnchorPositon.Bottom;
                            neww |= AnchorPositon.InsideMainWindow;
                            neww &= ~AnchorPositon.FromMainWindow;
                        }
                    }
                    // Right inside mirrors the left-inside case against the owner's right edge.
                    if (
                        (updateAnchorMode && Math.Abs(oldright - newright) < 20 && top > this.Owner.ActualTop() && newtop < oldtop)         //keep close to current anchor
                        || (!updateAnchorMode && AnchorActivated(DentalConfig.AnchorPositon.Right) && !AnchorActivated(neww, AnchorPositon.FromMainWindow))           //update to specified anchor
                        )
                    {
                        left = (oldright - this.ActualWidth - _borderWidth);
                        if (updateAnchorMode)
                        {
                            neww |= AnchorPositon.Right;
                            neww |= AnchorPositon.InsideMainWindow;
                            neww &= ~AnchorPositon.FromMainWindow;
                        }
                    }
                    // Right outside: when this window's left edge is near the owner's right edge,
                    // the window is put just beyond the owner. As with left outside, no vertical
                    // overlap is checked.
                    if (
                        ((updateAnchorMode && Math.Abs(oldright - left) < 20) || !updateAnchorMode && AnchorActivated(DentalConfig.AnchorPositon.Right) && AnchorActivated(neww, AnchorPositon.FromMainWindow))
                        )
                    {
                        left = oldright;
                        if (updateAnchorMode)
                        {
                            neww |= AnchorPositon.FromMainWindow;
                            neww &= ~AnchorPositon.InsideMainWindow;
                            neww |= DentalConfig.AnchorPositon.Right;
                        }
                    }

                    // Centering is only applied from a stored anchor and is never derived from
                    // dragging. It may measure against UseThisWindowForPlacementCalculation: an
                    // 800-wide reference at left 100 and a 200-wide window give left (800 - 200) /
                    // 2 + 100 = 400.
                    if (!updateAnchorMode && AnchorActivated(AnchorPositon.CenterHorizontal) && !AnchorActivated(neww, AnchorPositon.FromMainWindow))
                    {
                        Window owner = this.UseThisWindowForPlacementCalculation ?? this.Owner;
                        left = (owner.ActualWidth - this.ActualWidth) / 2 + owner.ActualLeft();
                        if (updateAnchorMode)
                        {
                            neww |= AnchorPositon.CenterHorizontal;
                            neww |= AnchorPositon.InsideMainWindow;
                            neww &= ~AnchorPositon.FromMainWindow;
                        }
                    }
                    if (!updateAnchorMode && AnchorActivated(AnchorPositon.CenterHorizontal) && AnchorActivated(neww, AnchorPositon.FromMainWindow))
                    {
                        Window owner = this.UseThisWindowForPlacementCalculation ?? this.Owner;
                        left = (owner.ActualWidth - this.ActualWidth) / 2 + owner.ActualLeft();
                        if (updateAnchorMode)
                        {
                            neww |= AnchorPositon.CenterHorizontal;
                            neww |= AnchorPositon.FromMainWindow;
                            neww &= ~AnchorPositon.InsideMainWindow;
                        }
                    }

                    // Only snap mode stores the result. Dropping the window away from every edge
                    // leaves no position flag, so the placement below is skipped and the window
                    // stays where it was dropped.
                    if (updateAnchorMode)
                    {
                        this.AnchorPositon = neww;
                    }

                    if ((neww & ~(AnchorPositon.InsideMainWindow | AnchorPositon.FromMainWindow)) != AnchorPositon.None)
                    {
                        // An axis without its own flag keeps the recorded offset from the owner,
                        // so the window follows the owner on that axis.
                        if ((neww & (AnchorPositon.Left | AnchorPositon.Right | AnchorPositon.CenterHorizontal)) == 0)
                        { left = this._ownerPositionRelative.X + this.Owner.ActualLeft(); }
                        if ((neww & (AnchorPositon.Top | AnchorPositon.Bottom)) == 0)
                        { top = this._ownerPositionRelative.Y + this.Owner.ActualTop(); }

                        // XOffset counts only when it moves the window away from its anchored
                        // side. For example, Left with XOffset 10 adds 10, while Left with -10 is
                        // ignored.
                        if (((neww & AnchorPositon.Left) == AnchorPositon.Left && this.XOffset > 0)
                            || ((neww & AnchorPositon.Right) == AnchorPositon.Right && this.XOffset < 0)
                            )
                        {
                            left += this.XOffset;
                        }

                        // YOffset counts with Top in either sign, but with Bottom only when it is
                        // negative.
                        if (((neww & AnchorPositon.Top) == AnchorPositon.Top
                             || ((neww & AnchorPositon.Bottom) == AnchorPositon.Bottom && this.YOffset < 0)))
                        {
                            top += this.YOffset;
                        }

                        if ((neww & AnchorPositon.Top) == AnchorPositon.Top)
                        { top += this.TitleBarHeight; }

                        // Scales from device-independent units by the main window's device
                        // transform before placing the window. For example, at M11 = 1.5 a left of
                        // 200 becomes 300.
                        Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                        left = left * m.M11;
                        top = top * m.M22;

                        this.SetWindowPlacement(left, top);
                        this.InvalidateVisual();
                    }
                }
            }
            finally
            {
                // Resets the guard and records the offset of the final position, so the next owner
                // move keeps that position.
                m_UpdateAnchorFromWindowPositionActive = false;
                this.UpdateOwnerPosition();
            }
        }

        /// <summary>
        /// Reacts only once the window has been shown and is not minimized, and forces a layout
        /// pass first.
        /// </summary>
        private void DockableWindow_LocationChanged(object sender, EventArgs e)
        {
            //ignore event if window not yet visible
            if (PresentationSource.FromVisual(this) == null)
            {
                return;
            }
            this.UpdateLayout();
            this.InvalidateVisual();
            this.InvalidateArrange();
            this.InvalidateMeasure();

            if (this.PositionRememberingWindowMinimized)
            {
                return;
            }

            // A NaN cursor position ends handling here.
            Point pos = this.CursorPosOnWindow;
            if (double.IsNaN(pos.X) || double.IsNaN(pos.Y))
            {
                //outside the window
                return;
            }

            // A cursor within a 20-pixel band around the window counts as a drag and switches to
            // snap mode; for example, a 200-wide window with the cursor at x = 210. Otherwise the
            // stored anchor is re-applied. The offset is recorded first so that unanchored axes
            // keep the new position.
            bool updateAnchorMode = pos.X > -20 && pos.Y > -20 && pos.X < this.ActualWidth + 20 && pos.Y < this.ActualHeight + 20;
            this.UpdateOwnerPosition();
            this.UpdateAnchorFromWindowPosition(updateAnchorMode);
        }
    }
}
