/*
 * Extends the WPF window with two behaviours that share one HwndSource message hook. The first is
 * a close button that can be switched off: the system menu's Close item is grayed and WM_CLOSE is
 * swallowed. The second keeps the window hidden when its owner is restored. The hook needs a
 * native handle, so AddHookIfRequired is tried from the property setters and again from
 * OnSourceInitialized. Show and ShowDialog record whether the window is modal, apply an optional
 * fixed startup position and raise the static OnNewWindowShow event; OnSourceInitialized falls
 * back to reflection for the modal flag and raises OnNewWindowInitialized.
 */
using ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Reflection;

namespace DentalConfig
{
    using HANDLE = System.IntPtr;

    public class OptionalCloseButtonWindow : System.Windows.Window
    {
        [DllImport("user32")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Win32 values for EnableMenuItem: the item is picked by its command id (SC_CLOSE below),
        /// MF_GRAYED disables and grays it and MF_ENABLED restores it.
        /// </summary>
        const uint MF_BYCOMMAND = 0;

        const uint MF_ENABLED = 0;
        const uint MF_GRAYED = 1;

        const uint SC_CLOSE = 0xF060;

        /// <summary>
        /// Messages the hook reacts to: WM_SHOWWINDOW arrives when the window is about to be shown
        /// or hidden, and WM_CLOSE when a close is requested.
        /// </summary>
        const int WM_SHOWWINDOW = 0x0018;
        const int WM_CLOSE = 0x0010;

        /// <summary>
        /// Static, so subscribers are notified for every instance; both events are raised with the
        /// window as sender.
        /// </summary>
        public static event EventHandler OnNewWindowInitialized;
        public static event EventHandler OnNewWindowShow;

        /// <summary>
        /// While true, the hook refuses shows that come from the owner being restored; a direct
        /// show, Hide(false) or setting Visibility to Visible clears it.
        /// </summary>
        private bool _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = false;

        /// <summary>
        /// Set only when the close button is disabled after the window has been shown; until then
        /// neither the setter nor the hook touches the system menu.
        /// </summary>
        private bool m_DisableCloseButtonUsedOnce = false;
        private bool m_DisableCloseButton = false;
        /// <summary>
        /// Set by the first activation or the first WM_SHOWWINDOW that shows the window; the
        /// close-button setter only changes the menu after this.
        /// </summary>
        private bool m_ShowWindowCalled = false;
        private bool m_HookAdded = false;
        /// <summary>
        /// Null until Show, ShowDialog or OnSourceInitialized decides it; IsModal reads null as
        /// false.
        /// </summary>
        private bool? _IsModal = null;
        public bool IsModal { get { return _IsModal.GetValueOrDefault(false); } }
        public OptionalCloseButtonWindow()
        {
            // Binds the foreground to the BlackBrush resource by reference, so it follows later
            // resource changes.
            if (ConfigBase.ApplicationSettings.AutoStyleTextBlock)
            {
                SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "BlackBrush");
            }
        }

        /// <summary>
        /// Screen position that Show and ShowDialog apply as a manual startup location; null keeps
        /// WPF's own placement.
        /// </summary>
        public Point? StartupLocationOrNullForDefault = null;

        /// <summary>
        /// Hides Window.ShowDialog, so calls through a Window reference skip the positioning, the
        /// event and the modal flag; the base result is dropped but stays readable through
        /// DialogResult.
        /// </summary>
        public void ShowDialog()
        {
            _IsModal = true;
            if (StartupLocationOrNullForDefault != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = StartupLocationOrNullForDefault.Value.X;
                this.Top = StartupLocationOrNullForDefault.Value.Y;
            }
            else if (Owner != null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.Loaded += DialogCenterOwnerOptionalCloseButtonWindow_Loaded;
            }

            if (OnNewWindowShow != null) OnNewWindowShow(this, new EventArgs());

            base.ShowDialog();
        }

        /// <summary>
        /// Closes the window from code even while the close button is disabled; DisableCloseButton
        /// is cleared first because the hook swallows WM_CLOSE while it is set.
        /// </summary>
        public virtual void CloseFromOutsideCodeBehind(Object useThisResult)
        {
            if (DisableCloseButton)
            {
                DisableCloseButton = false;
            }
            // DialogResult may only be assigned on a modal window, so a non-modal close ignores
            // useThisResult.
            if (_IsModal.GetValueOrDefault(false))
            {
                if (useThisResult == null)
                {
                    DialogResult = null;
                }
                else
                {
                    // A value that is not a bool fails the cast; the exception is swallowed,
                    // DialogResult is left as it was and the window still closes.
                    try
                    {
                        DialogResult = (bool?)useThisResult;
                    }
                    catch { }
                }
            }
            Close();
        }

        /// <summary>
        /// Runs after CenterOwner placement. When the dialog is larger than its owner, centering
        /// puts its edge outside the owner: an owner with Top 100 and height 200 plus a 400-high
        /// dialog gives Top 0, which is moved to 100. Left is handled the same way.
        /// </summary>
        private void DialogCenterOwnerOptionalCloseButtonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var owner = Owner;
            if (owner != null)
            {
                var top = owner.ActualTop();
                var left = owner.ActualLeft();
                if (Top < top)
                {
                    Trace.WriteLine("DialogCenterOwnerOptionalCloseButtonWindow_Loaded fixing top");
                    Top = top;
                }
                if (Left < left)
                {
                    Trace.WriteLine("DialogCenterOwnerOptionalCloseButtonWindow_Loaded fixing left");
                    Left = left;
                }
            }
        }

        /// <summary>
        /// Setting true attaches the hook if the handle already exists; setting false leaves any
        /// attached hook in place and only stops it from blocking shows.
        /// </summary>
        public bool KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored
        {
            get
            {
                return _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored;
            }
            set
            {
                _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = value;
                if (_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored)
                {
                    AddHookIfRequired();
                }
            }
        }

        /// <summary>
        /// Hides Window.Hide; a plain Hide always clears the keep-hidden mode.
        /// </summary>
        public new void Hide()
        {
            this.Hide(false);
        }

        public void Hide(bool KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored)
        {
            // the property setter adds the WM_SHOWWINDOW hook when the window must stay hidden
            this.KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored;
            base.Hide();
        }

        /// <summary>
        /// Hides Window.Visibility so that making the window visible through this property ends the
        /// keep-hidden mode; a Window-typed reference bypasses it.
        /// </summary>
        public new Visibility Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                if (value == Visibility.Visible)
                {
                    _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = false;
                }
                base.Visibility = value;
            }
        }

        /// <summary>
        /// Like ShowDialog but records the window as non-modal, and applies no owner-centering
        /// correction.
        /// </summary>
        public new void Show()
        {
            if (StartupLocationOrNullForDefault != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = StartupLocationOrNullForDefault.Value.X;
                this.Top = StartupLocationOrNullForDefault.Value.Y;
            }

            _IsModal = false;
            if (OnNewWindowShow != null) OnNewWindowShow(this, new EventArgs());

            base.Show();
        }

        /// <summary>
        /// Acts only on a change. Before the first show it just stores the value, and
        /// OnSourceInitialized then adds the hook. After the first show, disabling attaches the
        /// hook, and both directions update the system menu's Close item at once.
        /// </summary>
        public bool DisableCloseButton
        {
            get
            {
                return m_DisableCloseButton;
            }
            set
            {
                if (m_DisableCloseButton != value)
                {
                    m_DisableCloseButton = value;
                    if (m_ShowWindowCalled)
                    {
                        if (m_DisableCloseButton)
                        {
                            m_DisableCloseButtonUsedOnce = true;
                            AddHookIfRequired();
                        }
                        if (m_HookAdded && m_DisableCloseButtonUsedOnce)
                        {
                            var source = PresentationSource.FromVisual(this) as HwndSource;
                            if (source != null)
                            {
                                IntPtr hMenu = GetSystemMenu(source.Handle, false);
                                if (hMenu != IntPtr.Zero)
                                {
                                    EnableMenuItem(hMenu, SC_CLOSE, DisableCloseButton ? MF_GRAYED : MF_ENABLED);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the message hook at most once, and only while one of the two features needs it.
        /// Without a native handle PresentationSource is null and nothing happens, so a later call
        /// from OnSourceInitialized or a setter retries.
        /// </summary>
        private void AddHookIfRequired()
        {
            if (!m_HookAdded)
            {
                if (_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored || m_DisableCloseButton)
                {
                    //http://stackoverflow.com/questions/264931/how-to-handle-wm-windowposchanged-in-a-wpf-window
                    try
                    {
                        var source = PresentationSource.FromVisual(this) as HwndSource;
                        if (source != null)
                        {
                            source.AddHook(new HwndSourceHook(HwndSourceHook));
                            m_HookAdded = true;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }
        private void RemoveHookIfNotRequiredAnyMore()
        {
            if (m_HookAdded && !_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored && !m_DisableCloseButton)
            {
                try
                {
                    var source = PresentationSource.FromVisual(this) as HwndSource;
                    if (source != null)
                    {
                        m_HookAdded = false;
                        source.RemoveHook(new HwndSourceHook(HwndSourceHook));
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Reads WPF's non-public _showingAsDialog field. Returns null when it cannot be read, for
        /// instance when GetField finds nothing and GetValue then throws; in that case it also
        /// breaks into an attached debugger.
        /// </summary>
        public static bool? IsModalCheckByReflection(Window window)
        {
            try
            {
                var tmp = typeof(Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
                if (tmp == null)
                {
                    return null;
                }
                return (bool)tmp;
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
            return null;
        }

        /// <summary>
        /// Runs once the native handle exists, the earliest point where the hook can be attached;
        /// the modal flag is only taken from reflection when neither Show nor ShowDialog of this
        /// class has set it.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (_IsModal == null)
            {
                _IsModal = IsModalCheckByReflection(this);
            }
            AddHookIfRequired();

            if (OnNewWindowInitialized != null) OnNewWindowInitialized(this, new EventArgs());
        }
        /// <summary>
        /// Activation also counts as having been shown, which enables the close-button setter's
        /// menu update.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            m_ShowWindowCalled = true;
            base.OnActivated(e);
        }

        /// <summary>
        /// Handles the window's messages; returning with handled set to true stops WPF and the
        /// default window procedure from processing the message.
        /// </summary>
        private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // --------------------------------------------------------
            // Never call wParam.ToInt32 if wParam.ToInt64 can be 
            // greater than  Integer.MaxValue. 
            // --------------------------------------------------------

            IntPtr hMenu;
            switch (msg)
            {
                case WM_SHOWWINDOW:
                    {
                        if (KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored)
                        {
                            // lParam 3 is SW_PARENTOPENING, sent when the owner is restored, and a
                            // non-zero wParam means the window is about to be shown; marking it
                            // handled keeps a window that is not currently visible hidden.
                            if (lParam.ToInt64() == 3 && wParam.ToInt64() != 0 && Visibility != Visibility.Visible)
                            {
                                handled = true;
                                return IntPtr.Zero;
                            }
                        }
                        // Once the button has been disabled after showing, the Close item's state
                        // is reapplied on every show or hide.
                        if (m_DisableCloseButtonUsedOnce)
                        {
                            hMenu = GetSystemMenu(hwnd, false);
                            if (hMenu != IntPtr.Zero)
                            {
                                EnableMenuItem(hMenu, SC_CLOSE, DisableCloseButton ? MF_GRAYED : MF_ENABLED);
                            }
                        }
                        if (wParam.ToInt64() != 0)
                        {
                            if (KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored)
                            {
                                // A show with lParam 0 comes from a direct show call rather than
                                // from the owner closing or opening (1 and 3), so after the first
                                // show it ends the keep-hidden mode.
                                if (lParam.ToInt64() != 1 && lParam.ToInt64() != 3)
                                {
                                    if (m_ShowWindowCalled)
                                    {
                                        _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = false;
                                    }
                                }
                            }
                            m_ShowWindowCalled = true;
                        }
                    }
                    break;
                case WM_CLOSE:
                    {
                        // Swallowing WM_CLOSE blocks closing from the title bar, Alt+F4 and the
                        // system menu while the button is disabled.
                        if (DisableCloseButton)
                        {
                            handled = true;
                            return IntPtr.Zero;
                        }
                    }
                    break;
            }
            return IntPtr.Zero;
        }

    }
}
