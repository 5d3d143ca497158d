/*
 * Reference-counted wait cursor for an application mixing WinForms and WPF. Each activated
 * HourGlassHolder increments a static count and sets the WinForms wait cursor and the WPF
 * Mouse.OverrideCursor. Full cleanup happens when the last holder deactivates, or when a
 * TemporaryDisabledLock is live. Live TemporaryDisabledLock instances are counted separately:
 * while any exists, holders still count but no wait cursor shows, and State reports the background
 * state. When Windows reports the pointer hidden by touch or pen input, a separate thread shows a
 * small, click-through, topmost form with an hourglass image that follows the mouse.
 * MouseCursorHideLock is an independent counter around Cursor.Hide and Cursor.Show.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace DentalGUIHelper {
    public class HourGlassHolder : IDisposable {
        /// <summary>
        /// Passing this switch on the command line makes IsCursorSupressedDueToTouchScreenOrPen
        /// report true, so the overlay can be seen on a machine driven by a mouse.
        /// </summary>
        static readonly bool DebugTouchScreenHourGlassDisplay = Environment.CommandLine.Contains("/DebugTouchScreenHourGlassDisplay");

        /// <summary>
        /// Win32 values for ShowWindow and SetWindowPos: show without activating, place above
        /// non-topmost windows, and leave focus where it is.
        /// </summary>
        private const int SW_SHOWNOACTIVATE = 4;
        private const int HWND_TOPMOST = -1;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOPMOST = 0x00000008;
        private const int WS_EX_TRANSPARENT = 0x00000020;




        /// <summary>
        /// CURSOR_SUPPRESSED is the GetCursorInfo flag Windows sets when it does not draw the
        /// pointer because input comes from touch or pen.
        /// </summary>
        const int CURSOR_SHOWING = 0x00000001;
        const int CURSOR_SUPPRESSED = 0x00000002;

        struct POINT {
            public int x;
            public int y;
        };

        /// <summary>
        /// Field order and sizes follow the Win32 CURSORINFO layout, which GetCursorInfo fills by
        /// reference. cbSize must be set to the struct size before the call.
        /// </summary>
        struct CURSORINFO {
            public Int32 cbSize;
            public Int32 flags;
            public IntPtr hCursor;
            public POINT ptScreenPos;
        }

        [DllImport("user32.dll")]
        static extern bool GetCursorInfo(ref CURSORINFO pci);

        /// <summary>
        /// Hides the visible wait cursor without stopping holders from counting. Locks nest through
        /// a static count.
        /// </summary>
        public class TemporaryDisabledLock : IDisposable {
            private bool _hasLock;
            public TemporaryDisabledLock() {
                _hasLock = true;

                // Only the first live lock acts, and only while holders are counted. It clears the
                // WinForms and WPF overrides and resets the WinForms cursor to the default arrow.
                if (Interlocked.Increment(ref nHourGlassTemporaryDisabledLocksActive) == 1) {
                    if (nHourGlassHoldersActive > 0) {
                        SetWindowsOverrideCursor(false);
                        Cursor.Current = Cursors.Default;
                    }
                }

            }
            public void Dispose() {
                if (_hasLock) {
                    _hasLock = false;

                    // When the last lock goes while holders remain, a throwaway holder is created
                    // and disposed. Its Activate sees the default cursor, counts itself and sets
                    // the wait cursor again. Its Deactivate then finds other holders counted and
                    // only drops its saved cursor, so the wait cursor stays.
                    if (Interlocked.Decrement(ref nHourGlassTemporaryDisabledLocksActive) == 0) {
                        if (nHourGlassHoldersActive > 0) {
                            // Force new show of hour glass if needed
                            HourGlassHolder h = new HourGlassHolder();
                            h.Dispose();
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Number of live TemporaryDisabledLock instances. A nonzero value means holders must not
        /// display the wait cursor.
        /// </summary>
        protected static int nHourGlassTemporaryDisabledLocksActive = 0;

            
        /// <summary>
        /// Factory form of the default constructor, returning an already activated holder as
        /// IDisposable.
        /// </summary>
        public static IDisposable HourGlassCreatorFunc() {
            return new HourGlassHolder();
        }
        public HourGlassHolder() { Activate(); }
        /// <summary>
        /// With false the instance never activates, so its Dispose does nothing.
        /// </summary>
        public HourGlassHolder(bool activated) { if (activated) { Activate(); } }
        /// <summary>
        /// The disposing argument is ignored. Repeated calls are harmless because Deactivate clears
        /// didActivate.
        /// </summary>
        protected virtual void Dispose(bool disposing) { Deactivate(); }
        public void Dispose() { Dispose(true); }

        /// <summary>
        /// False with no counted holders, null when holders exist but a TemporaryDisabledLock hides
        /// them, true otherwise.
        /// </summary>
        public static bool? IsActive {
            get {
                return (
                    nHourGlassHoldersActive <= 0
                ) ? false 
                : (
                    (
                        nHourGlassTemporaryDisabledLocksActive > 0
                    ) ? ((bool?)null)
                    : ((bool?)true)
                );
            }
        }

        /// <summary>
        /// A live BackgroundHourGlassHolder owns a TemporaryDisabledLock. IsActive is then null, so
        /// this returns the background state even while full holders are counted.
        /// </summary>
        public static HourGlassHolderState State {
            get {
                if (IsActive == true) {
                    return HourGlassHolderState.FullHourGlassIsShown;
                }
                else if (BackgroundHourGlassHolder.IsActive) {
                    return HourGlassHolderState.BackgroundHourGlassIsShown;
                }
                return HourGlassHolderState.None;
            }
        }

        /// <summary>
        /// True only when this instance incremented nHourGlassHoldersActive; Deactivate decrements
        /// only then.
        /// </summary>
        private bool didActivate = false;
        /// <summary>
        /// WinForms cursor seen at activation, put back during full cleanup.
        /// </summary>
        private System.Windows.Forms.Cursor originalCursor = null;
        /// <summary>
        /// Count of activated instances. It is changed with Interlocked and read without a lock by
        /// the overlay thread.
        /// </summary>
        private static int nHourGlassHoldersActive = 0;
        /// <summary>
        /// Switches for the touch and pen overlay: the first turns it on at all, the second also
        /// for the background state.
        /// </summary>
        public static bool HandleIsCursorSupressedDueToTouchScreenOrPen = true;
        public static bool HandleIsCursorSupressedDueToTouchScreenOrPenAlsoForBackground = true;
        /// <summary>
        /// Pixel offset from the pointer to the overlay's top-left corner, so the form does not sit
        /// under the touch point.
        /// </summary>
        public static int TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseX = 5;
        public static int TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseY = 5;
        /// <summary>
        /// The two guards make a second Activate on one instance a no-op. Locking the runtime Type
        /// serializes Activate and Deactivate across instances of the same class.
        /// </summary>
        void Activate() {
            if (originalCursor != null) { return; }
            if (didActivate) { return; }
            Monitor.Enter(this.GetType());
            try {

                // While suppressed, the holder counts itself and saves the cursor but forces
                // UseWaitCursor off. The wait cursor returns when the last lock is released.
                if (nHourGlassTemporaryDisabledLocksActive > 0) {
                    originalCursor = Cursor.Current;
                    Interlocked.Increment(ref nHourGlassHoldersActive);
                    didActivate = true;
                    Application.UseWaitCursor = false;
                    return;
                }

                Cursor cur = Cursor.Current;

                // A cursor that is already the wait cursor, as under an outer holder: the
                // overrides are set again and this instance returns uncounted, so its Dispose does
                // nothing. It continues only when other holders exist and the pointer is hidden by
                // touch or pen, so the overlay can still start.
                if (cur == System.Windows.Forms.Cursors.WaitCursor) {
                    if (nHourGlassHoldersActive > 0) {
                        Application.UseWaitCursor = true;
                        if (!Application.UseWaitCursor) {
                            SetWindowsOverrideCursor(true);
                        }
                    }

                    if (!(nHourGlassHoldersActive > 0 && HandleIsCursorSupressedDueToTouchScreenOrPen && IsCursorSupressedDueToTouchScreenOrPen == true)) {
                        return;
                    }
                }

                originalCursor = cur;

                // A null current cursor leaves nothing to restore. The instance then stays
                // uncounted and only sets the overrides again on behalf of other holders.
                if (originalCursor != null) {
                    Interlocked.Increment(ref nHourGlassHoldersActive);
                    didActivate = true;
                    // Sets the WinForms thread cursor, then the application-wide WinForms and WPF
                    // overrides, then starts the overlay if touch or pen has hidden the pointer.
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    SetWindowsOverrideCursor(true);
                    InternalActivateTouchScreenRenderingIfRequired();
                }
                else {
                    {
                        if (nHourGlassHoldersActive > 0) {
                            if (!System.Windows.Forms.Application.UseWaitCursor) {
                                SetWindowsOverrideCursor(true);
                            }
                        }

                    }
                }
            }
            catch (Exception) {
            }
            finally {
                Monitor.Exit(this.GetType());
            }


        }

        /// <summary>
        /// Starts the overlay thread only under four conditions: handling is on, State shows a wait
        /// state meant to be drawn, a WPF application is running, and the caller is on its
        /// dispatcher thread. Calls from any other thread, or with no WPF Application, do nothing.
        /// </summary>
        public static void InternalActivateTouchScreenRenderingIfRequired() {
            if (HandleIsCursorSupressedDueToTouchScreenOrPen) {
                var state = State;
                if (state != HourGlassHolderState.None) {
                    if (!(state == HourGlassHolderState.BackgroundHourGlassIsShown && !HandleIsCursorSupressedDueToTouchScreenOrPenAlsoForBackground)) {

                        if (HandleIsCursorSupressedDueToTouchScreenOrPen && System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null && !System.Windows.Application.Current.Dispatcher.HasShutdownStarted && !System.Windows.Application.Current.Dispatcher.CheckAccess()) {

                        }
                        else if (HandleIsCursorSupressedDueToTouchScreenOrPen && System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null && !System.Windows.Application.Current.Dispatcher.HasShutdownStarted) {
                            if (IsCursorSupressedDueToTouchScreenOrPen == true) {
                                // A new thread starts only if there is no registered form, no
                                // thread, or the thread has ended. The images are loaded once and
                                // cached in static fields.
                                if (touchScreenHourGlassFormOld == null || touchScreenHourGlassFormThread == null || !touchScreenHourGlassFormThread.IsAlive) {
                                    try {
                                        if (touchScreenHourGlassImage == null) { touchScreenHourGlassImage = DentalConfig.ConfigBase.Icon.GetBitmap("TouchScreenHourGlass", true); }
                                        if (touchScreenHourGlassImageInBackground == null) { touchScreenHourGlassImageInBackground = DentalConfig.ConfigBase.Icon.GetBitmap("TouchScreenHourGlassInBackground", true); }
                                        touchScreenHourGlassFormThread = new Thread(TouchScreenHourGlassFormThreadStart);
                                        touchScreenHourGlassFormThread.IsBackground = true;
                                        touchScreenHourGlassFormThread.Start(null);
                                    }
                                    catch {
                                        // A failure while loading images or starting the thread
                                        // leaves no thread recorded, so the next call tries again.
                                        touchScreenHourGlassFormThread = null;
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Sets the WinForms application wait cursor and the WPF override. Off the WPF thread the
        /// WPF change is queued at Input priority. The queued action reads the holder count when it
        /// runs instead of onOff, so late or reordered calls end in the state that matches the
        /// count.
        /// </summary>
        private static void SetWindowsOverrideCursor(bool onOff) {
            Application.UseWaitCursor = onOff;
            var app = System.Windows.Application.Current;
            if (app != null) {
                System.Windows.Threading.Dispatcher disp;
                if ((disp = app.Dispatcher) != null && !disp.HasShutdownStarted) {
                    if (disp.CheckAccess()) {
                        System.Windows.Input.Mouse.OverrideCursor = onOff ? System.Windows.Input.Cursors.Wait : null;
                    }
                    else {
                        try {
                            disp.BeginInvoke(
                                new Action(
                                    () => {
                                        try {
                                            System.Windows.Input.Mouse.OverrideCursor = nHourGlassHoldersActive > 0 ? System.Windows.Input.Cursors.Wait : null;
                                            Application.UseWaitCursor = nHourGlassHoldersActive > 0;
                                        } catch { }
                                    }
                                ),
                                System.Windows.Threading.DispatcherPriority.Input
                            );
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Overlay window created and driven by the overlay thread. Other threads end it by setting
        /// CloseASAP or posting Close to it.
        /// </summary>
        public class TouchScreenHourGlassMouseForm : System.Windows.Forms.Form {
            public bool CloseASAP;
            public bool CloseASAPDone;
            protected override void OnLoad(EventArgs e) {
                base.OnLoad(e);
                _OnLoadDone = true;
            }
            private bool _OnLoadDone;
            protected override void WndProc(ref Message m) {
                // Once a close is requested, the next message other than WM_CLOSE closes the form,
                // but only after OnLoad has run and the handle exists. CloseASAPDone prevents a
                // second Close.
                if ((CloseASAP && !CloseASAPDone) && m.Msg != 0x10) {        // WM_CLOSE
                    try { if (_OnLoadDone && Created) { Close(); CloseASAPDone = true; } } catch (Exception exc) { System.Diagnostics.Trace.WriteLine("TouchScreenHourGlassMouseForm.CloseASAP exc=" + exc); }
                }
                const int WM_NCHITTEST = 0x84;
                const int HTTRANSPARENT = -1;
                // Answering hit tests with HTTRANSPARENT lets clicks and touches pass to the
                // window beneath.
                if (m.Msg == WM_NCHITTEST) {
                    m.Result = (IntPtr)HTTRANSPARENT;
                }
                else {
                    base.WndProc(ref m);
                }
            }
            protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
                // Marking the form done on every close path stops the overlay loop and skips the
                // final Close.
                CloseASAPDone = true;
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// The registered overlay form and its thread. The loop exits once either field no longer
        /// refers to its own form or thread.
        /// </summary>
        private static TouchScreenHourGlassMouseForm touchScreenHourGlassFormOld = null;
        private static Thread touchScreenHourGlassFormThread = null;
        private static System.Drawing.Bitmap touchScreenHourGlassImage = null;
        private static System.Drawing.Bitmap touchScreenHourGlassImageInBackground = null;
        /// <summary>
        /// Runs on the overlay thread. It rechecks the state, builds the form once and places it
        /// beside the pointer. It then polls every 10 ms, moving the form and swapping or hiding
        /// the image as State changes. Any exception ends the thread silently.
        /// </summary>
        private static void TouchScreenHourGlassFormThreadStart(object ignored) {
            try {
                var state = State;
                if (state != HourGlassHolderState.None) {
                    if (!(state == HourGlassHolderState.BackgroundHourGlassIsShown && !HandleIsCursorSupressedDueToTouchScreenOrPenAlsoForBackground)) {

                        // A null IsActive, meaning holders hidden by a lock, counts as active
                        // here.
                        if ((IsActive ?? true) || BackgroundHourGlassHolder.IsActive) {

                            TouchScreenHourGlassMouseForm frm;

                            if (touchScreenHourGlassFormOld == null) {
                                frm = new TouchScreenHourGlassMouseForm();
                                frm.ShowInTaskbar = false;
                                // If another start has replaced the thread field in the meantime,
                                // this thread exits without registering its form, so one form at
                                // most is registered.
                                if (object.ReferenceEquals(touchScreenHourGlassFormThread, Thread.CurrentThread)) {
                                    touchScreenHourGlassFormOld = frm;
                                }
                                else {
                                    return;
                                }

                                // The label is the fallback when no usable image exists. The form
                                // then stays 200 by 200 pixels and half transparent.
                                System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
                                lbl.Text = "Please wait ...";
                                lbl.AutoSize = true;
                                frm.AutoSize = false;
                                frm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                                lbl.Width = 200; lbl.Height = 200;
                                int w = 200, h = 200;
                                frm.Width = w;
                                frm.Height = h;
                                frm.Opacity = 0.5;

                                var img = touchScreenHourGlassImage;
                                if (state == HourGlassHolderState.BackgroundHourGlassIsShown) {
                                    img = touchScreenHourGlassImageInBackground;
                                }

                                PictureBox pic = null;
                                if (img != null) {
                                    try {
                                        pic = new PictureBox();
                                        pic.Image = img;
                                        pic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
                                        // With an image loaded, the form takes the image's size. w
                                        // and h are reused for every later positioning.
                                        if ((pic.Image != null) && (pic.Width > 0) && (pic.Height > 0)) {
                                            frm.Width = w = pic.Width;
                                            frm.Height = h = pic.Height;
                                            frm.Controls.Add(pic);
                                        }
                                        else {
                                            frm.Controls.Add(lbl);
                                        }
                                    }
                                    catch {
                                        frm.Controls.Add(lbl);
                                    }
                                }
                                else {
                                    frm.Controls.Add(lbl);
                                }

                                frm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                                int offsetX = TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseX;
                                int offsetY = TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseY;
                                // Shown topmost without activation, so keyboard focus stays in the
                                // application.
                                ShowInactiveTopmost(frm, System.Windows.Forms.Control.MousePosition.X + offsetX, System.Windows.Forms.Control.MousePosition.Y + offsetY, w, h);
                                DateTime lastTouchScreenHourGlassPositionUpdatingTime = DateTime.MinValue;
                                // The loop needs a counted holder, this thread still registered
                                // and its form still registered. Deactivate clears the form field
                                // to end it.
                                while (
                                    (nHourGlassHoldersActive > 0)
                                    && (Thread.CurrentThread == touchScreenHourGlassFormThread)
                                    && ReferenceEquals(touchScreenHourGlassFormOld, frm)
                                ) {
                                    try {
                                        if (frm.CloseASAP || frm.CloseASAPDone) { break; }
                                        int mouseX = System.Windows.Forms.Control.MousePosition.X + offsetX;
                                        int mouseY = System.Windows.Forms.Control.MousePosition.Y + offsetY;
                                        // Skips the update when less than 250 ms have passed and
                                        // the form is within 2 pixels of the target on both axes.
                                        // Example: form at (105,105), pointer moves so the target
                                        // is (106,105), 100 ms after the last update: no move.
                                        // After 250 ms it updates anyway, which also sets topmost
                                        // again and rechecks State.
                                        bool positionUnchanged =
                                            (DateTime.Now - lastTouchScreenHourGlassPositionUpdatingTime).TotalMilliseconds <= 250
                                            && Math.Abs(frm.DesktopLocation.X - mouseX) <= 2
                                            && Math.Abs(frm.DesktopLocation.Y - mouseY) <= 2;
                                        if (!positionUnchanged) {
                                            var newstate = State;
                                            // On a state change, the form hides for None or for an
                                            // unhandled background state. Otherwise it shows and
                                            // takes the image for the new state.
                                            if (state != newstate) {
                                                state = newstate;
                                                if (
                                                    (newstate == HourGlassHolderState.None)
                                                    || (
                                                        (newstate == HourGlassHolderState.BackgroundHourGlassIsShown) &&
                                                            !HandleIsCursorSupressedDueToTouchScreenOrPenAlsoForBackground
                                                    )
                                                ) {
                                                    frm.Visible = false;
                                                }
                                                else {
                                                    if (!frm.Visible) {
                                                        frm.Visible = true;
                                                    }
                                                    if (pic != null) {
                                                        var newimg = touchScreenHourGlassImage;
                                                        if (newstate == HourGlassHolderState.BackgroundHourGlassIsShown) {
                                                            newimg = touchScreenHourGlassImageInBackground;
                                                        }
                                                        if (!ReferenceEquals(pic.Image, newimg)) {
                                                            pic.Image = newimg;
                                                        }
                                                    }
                                                }
                                            }
                                            SetWindowPosInactive(frm, mouseX, mouseY, w, h);

                                            // Repaints invalid regions synchronously, since this
                                            // thread only sleeps between updates.
                                            frm.Update();

                                            lastTouchScreenHourGlassPositionUpdatingTime = DateTime.Now;
                                        }

                                        Thread.Sleep(10);
                                    }
                                    catch {
                                        break;
                                    }
                                }
                                try {
                                    // Close is skipped when the form has already closed through
                                    // CloseASAP or OnClosing.
                                    if (!frm.CloseASAPDone) {
                                        frm.Close();
                                    }
                                }
                                catch {
                                }
                            }
                        }
                    }
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Shows first, then sets position and size, both without activation.
        /// </summary>
        private static void ShowInactiveTopmost(System.Windows.Forms.Form frm, int x, int y, int w, int h) {
            ShowWindow(frm.Handle, SW_SHOWNOACTIVATE);
            SetWindowPosInactive(frm, x, y, w, h);
        }

        private static void SetWindowPosInactive(System.Windows.Forms.Form frm, int x, int y, int w, int h) {
            SetWindowPos(frm.Handle, (IntPtr)HWND_TOPMOST,
            x, y, w, h,
            SWP_NOACTIVATE);
        }

        /// <summary>
        /// Only a counted instance acts. Full cleanup runs when it was the last holder or a lock is
        /// suppressing display. Otherwise other holders keep the wait cursor and this one only
        /// forgets its saved cursor.
        /// </summary>
        void Deactivate() {
            if (didActivate) {
                didActivate = false;
                Interlocked.Decrement(ref nHourGlassHoldersActive);
                if (nHourGlassHoldersActive <= 0 || nHourGlassTemporaryDisabledLocksActive > 0) {
                    Monitor.Enter(this.GetType());
                    try {
                        try {
                            var oldfrm = touchScreenHourGlassFormOld;
                            if (oldfrm != null) {
                                // Rechecked under the lock because the counts may change after the
                                // decrement. The form belongs to the overlay thread, so Close is
                                // posted with BeginInvoke, and CloseASAP also makes the form close
                                // itself on its next message.
                                if (nHourGlassHoldersActive <= 0 || nHourGlassTemporaryDisabledLocksActive > 0) {
                                    try {
                                        oldfrm.CloseASAP = true;
                                        if (!oldfrm.CloseASAPDone) {
                                            if (oldfrm.Created) {
                                                oldfrm.BeginInvoke(new Action(() => { try { if (!oldfrm.CloseASAPDone) { oldfrm.Close(); } } catch(Exception exc) { System.Diagnostics.Trace.WriteLine(exc); } }));
                                            }
                                        }
                                    }
                                    catch (Exception exc) { System.Diagnostics.Trace.WriteLine(exc); }
                                    oldfrm = null;
                                    // Clearing the static reference fails the overlay loop's
                                    // ReferenceEquals test, so that thread exits and a later
                                    // activation can start a new one.
                                    touchScreenHourGlassFormOld = null;
                                }
                            }

                            if (originalCursor != null) {
                                Cursor.Current = originalCursor;
                                originalCursor = null;
                            }
                            // The overrides are left alone while a BackgroundHourGlassHolder is
                            // active, so its AppStarting cursor is not cleared.
                            if (!BackgroundHourGlassHolder.IsActive) {
                                SetWindowsOverrideCursor(false);
                            }
                        }
                        catch (Exception) {
                        }
                    }
                    finally {
                        Monitor.Exit(this.GetType());
                    }
                }
                else {
                    originalCursor = null;
                }
            }
        }

        /// <summary>
        /// True when GetCursorInfo reports the pointer hidden by touch or pen, false when it is
        /// visible, null if the call fails or throws.
        /// </summary>
        public static bool? IsCursorSupressedDueToTouchScreenOrPen {
            get {
                try {
                    if (DebugTouchScreenHourGlassDisplay) { return true; }
                    CURSORINFO pci;

                    pci = new CURSORINFO();
                    pci.cbSize = Marshal.SizeOf(typeof(CURSORINFO));
                    if (GetCursorInfo(ref pci)) {
                        return (pci.flags & CURSOR_SUPPRESSED) != 0;
                    }
                }
                catch {
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Counts live instances across threads. Each constructor calls Cursor.Hide, and the disposal
    /// that brings the count to zero or below calls Cursor.Show.
    /// </summary>
    public class MouseCursorHideLock : IDisposable {
        private bool hasLock = true;

        private static int _MouseCursorHiderCount;

        public MouseCursorHideLock() {
            try {
                System.Threading.Interlocked.Increment(ref _MouseCursorHiderCount);
                System.Windows.Forms.Cursor.Hide();
            } catch (Exception) {
                System.Threading.Interlocked.Decrement(ref _MouseCursorHiderCount);
            }

        }

        public void Dispose() {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) {
            // hasLock makes repeated Dispose calls decrement only once.
            if(hasLock) {
                hasLock = false;
                if(System.Threading.Interlocked.Decrement(ref _MouseCursorHiderCount) <= 0) {
                    try {
                        System.Windows.Forms.Cursor.Show();
                    } catch(Exception) { }
                }
            }
        }

    }

}
