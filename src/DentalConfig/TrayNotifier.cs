/*
 * Keeps one tray icon that stands in for the WPF application while its windows are hidden.
 * HideApplicationToTray shows the icon and hides every window. A left click on the icon, or
 * RestoreApplicationFromTray, hides the icon again and shows, un-minimizes and activates every
 * window. A right click opens a menu whose only entry, the translated "Exit", closes the main
 * window and shuts the application down. Once an exit has gone through, or the notifier is
 * disposed, hiding and restoring do nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace DentalConfig
{

    /// <summary>
    /// Singleton, access through Instance
    /// </summary>
    public sealed class TrayNotifier : IDisposable
    {
        private static readonly TrayNotifier _instance = new TrayNotifier();
        NotifyIcon _trayIcon;
        Application _app;
        ContextMenuStrip _cm;
        bool _CloseAppDone;
        private bool _disposed;

        public static TrayNotifier Instance { get { return _instance; } }

        private TrayNotifier()
        {
            // Application.Current is read once here, so the singleton must be first touched after
            // the WPF Application exists for Hide and Restore to work.
            _app = Application.Current;
            _trayIcon = new NotifyIcon();
            // The icon comes from the running executable's associated icon.
            _trayIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
            _trayIcon.MouseClick += _trayIcon_MouseClick;
            _cm = new System.Windows.Forms.ContextMenuStrip();
            System.Windows.Forms.ToolStripItem tsiOpen = new System.Windows.Forms.ToolStripMenuItem(ConfigBase.Translation["Exit"], null, this.CloseApp);
            _cm.Items.Add(tsiOpen);
            _trayIcon.ContextMenuStrip = _cm;
            if (_app != null)
            {
                _app.Activated += _app_Activated;
            }
        }
        void _app_Activated(object sender, EventArgs e)
        {
            if (_app != null && _trayIcon != null && _trayIcon.Visible == true)
            {
                RestoreApplicationFromTray();
            }
        }

        public bool CloseAppDone
        {
            get { return _CloseAppDone; }
        }
        /// <summary>
        /// Closes the main window first so its own closing logic can cancel the exit.
        /// </summary>
        private void CloseApp(object sender, EventArgs e)
        {
            _CloseAppDone = true;
            if (Application.Current != null)
            {
                var main = Application.Current.MainWindow;
                if(main != null)
                {
                    bool closed = false;
                    EventHandler onClosed = (s, a) => closed = true;
                    main.Closed += onClosed;
                    main.Close();
                    main.Closed -= onClosed;
                    // A main window that did not close means a Closing handler cancelled, so the
                    // exit is abandoned and the flag cleared so hiding and restoring work again.
                    if(!closed)
                    {
                        _CloseAppDone = false;
                        return;
                    }
                }
                Application.Current.Shutdown();
            }
            else
            {
                // With no WPF Application the process is ended directly.
                System.Environment.Exit(0);
            }
            Dispose();
        }
        private void _trayIcon_MouseClick(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case System.Windows.Forms.MouseButtons.Left:
                    this.RestoreApplicationFromTray();
                    break;
                case System.Windows.Forms.MouseButtons.Right:
                    _cm.Show(System.Windows.Forms.Cursor.Position);
                    break;
            }
        }
        public void RestoreApplicationFromTray()
        {
            // Restore is ignored after an exit has gone through or after disposal, since the icon
            // may be gone.
            if (_CloseAppDone || _trayIcon == null || _disposed)
                return;
            _trayIcon.Visible = false;
            // Every application window is shown, not only the main one, matching the hide below.
            foreach (Window win in _app.Windows)
            {
                win.Show();
                
                if(win.WindowState == System.Windows.WindowState.Minimized)
                {
                    win.WindowState = System.Windows.WindowState.Normal;
                }
                win.Activate();
            }
        }
        public void HideApplicationToTray()
        {
            if (CloseAppDone || _trayIcon == null)
                return;

            // The icon becomes visible before the windows hide, so the user keeps a way back.
            _trayIcon.Visible = true;
            foreach (Window win in _app.Windows)
            {
                win.Hide();
            }
        }


        #region IDisposable implementation
        ~TrayNotifier()
        {
            // From the finalizer only the flag is set; the NotifyIcon is not touched on the
            // finalizer thread.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The flag is set first, so repeated Dispose calls do nothing.
                _disposed = true;
                if (disposing)
                {
                    if (_app != null)
                        _app.Activated -= _app_Activated;
                    if (_trayIcon != null)
                        _trayIcon.Dispose();
                    _trayIcon = null;
                }
            }
        }
        #endregion
    }
}
