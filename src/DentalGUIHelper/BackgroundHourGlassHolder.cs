/*
 * Shows the WPF "app starting" cursor while at least one instance is undisposed, counting
 * instances in a shared static counter. The first instance also takes a
 * HourGlassHolder.TemporaryDisabledLock, so the full wait cursor stays hidden during background
 * work. The last instance to be disposed clears the cursor and releases that lock.
 */
using System;
using System.Threading;

namespace DentalGUIHelper {
    /// <summary>
    /// Toggling "hour glass"/"wait" cursor. This one is used when the background has heavy processing. (No modality whatsoever, no screen locks.)
    /// </summary>
    public class BackgroundHourGlassHolder : IDisposable {
        public static HourGlassHolderState State { get { return HourGlassHolder.State; } }
        public static bool IsActive { get { return _lockCount > 0; } }

        public BackgroundHourGlassHolder() {
            // Only the 0-to-1 transition acts; later instances only count. The count is rechecked
            // under the lock because a concurrent last Dispose may already have dropped it back to
            // zero.
            if (System.Threading.Interlocked.Increment(ref _lockCount) == 1) {
                lock (_disableLockSync) {
                    if (_lockCount > 0 && _disableNormalHourGlassLock == null) {
                        _disableNormalHourGlassLock = new HourGlassHolder.TemporaryDisabledLock();
                    }
                }
                ToggleCursor(true);
            }
        }
        public void Dispose() {
            // A second Dispose is a no-op, so each instance decrements the shared count once.
            if (disposed) { return; }
            disposed = true;
            if (System.Threading.Interlocked.Decrement(ref _lockCount) == 0) {
                ToggleCursor(false);
                lock (_disableLockSync) {
                    if (_lockCount == 0 && _disableNormalHourGlassLock != null) {
                        _disableNormalHourGlassLock.Dispose();
                        _disableNormalHourGlassLock = null;
                    }
                }
            }
        }

        private static HourGlassHolder.TemporaryDisabledLock _disableNormalHourGlassLock = null;
        private static readonly object _disableLockSync = new object();
        private bool disposed = false;
        /// <summary>
        /// Number of undisposed instances across all threads. It is read by IsActive and by the
        /// queued cursor update.
        /// </summary>
        private static int _lockCount = 0;

        private void ToggleCursor(bool onOff) {
            var disp = System.Windows.Application.Current.Dispatcher;
            if (disp.CheckAccess()) {
                System.Windows.Input.Mouse.OverrideCursor = onOff ? System.Windows.Input.Cursors.AppStarting : null;
                if (onOff) {
                    HourGlassHolder.InternalActivateTouchScreenRenderingIfRequired();
                }
            }
            else {
                try {
                    // Off the WPF thread the change is queued at Input priority. The queued action
                    // reads _lockCount when it runs instead of using onOff, so late or reordered
                    // updates settle on the current count.
                    disp.BeginInvoke(
                        new Action(
                            () => {
                                try {
                                    System.Windows.Input.Mouse.OverrideCursor = _lockCount > 0 ? System.Windows.Input.Cursors.AppStarting : null;
                                    if (onOff) {
                                        HourGlassHolder.InternalActivateTouchScreenRenderingIfRequired();
                                    }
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
