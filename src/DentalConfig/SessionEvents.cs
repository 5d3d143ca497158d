/*
 * Tracks Windows session changes and window closing for a WPF element, so the element can ask
 * whether its content should be discarded. Initialize attaches a new SessionEventsProvider through
 * an attached property. The property's change callback subscribes the provider to the element's
 * Loaded and Unloaded events. On Loaded, the provider registers the hosting window for WTS session
 * notifications and hooks its message loop, where it records the latest relevant message code.
 * shouldSubscriberContentBeDestroyed is true only when that code is a session logoff or WM_CLOSE.
 * Unloaded unregisters only in that case.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DentalConfig
{
    public class SessionEventsHelper
    {
        /// <summary>
        /// When the value changes, OnSessionEventsProvider is called, which wires the new provider
        /// to the element's Loaded and Unloaded events.
        /// </summary>
        public static readonly DependencyProperty SessionEventsProviderProperty =
            DependencyProperty.RegisterAttached("SessionEventsProvider", typeof(SessionEventsProvider),
                typeof(SessionEventsHelper), new UIPropertyMetadata(null, OnSessionEventsProvider));

        static SessionEventsProvider GetSessionEventsProvider(DependencyObject obj)
        {
            return (SessionEventsProvider)obj.GetValue(SessionEventsProviderProperty);
        }

        static void SetSessionEventsProvider(DependencyObject obj, SessionEventsProvider value)
        {
            obj.SetValue(SessionEventsProviderProperty, value);
        }

        /// <summary>
        /// Each call creates a separate provider and attaches it to obj, which triggers the
        /// Loaded/Unloaded wiring.
        /// </summary>
        public static void Initialize(DependencyObject obj)
        {
            SetSessionEventsProvider(obj, new SessionEventsProvider());
        }

        /// <summary>
        /// The sender is expected to be a FrameworkElement. The method returns false when no
        /// provider is attached to it.
        /// </summary>
        public static bool shouldSubscriberContentBeDestroyed(object sender)
        {
            SessionEventsProvider provider = GetSessionEventsProvider(sender as FrameworkElement);

            return provider == null ? false : provider.shouldSubscriberContentBeDestroyed();
        }

        /// <summary>
        /// The new value is read back from the element. A null value, for example after clearing
        /// the property, subscribes nothing.
        /// </summary>
        static void OnSessionEventsProvider(object sender, DependencyPropertyChangedEventArgs e)
        {
            SessionEventsProvider provider = GetSessionEventsProvider(sender as FrameworkElement);
            if (provider == null)
                return;

            (sender as FrameworkElement).Loaded += provider.Loaded;
            (sender as FrameworkElement).Unloaded += provider.Unloaded;
        }
    }

    public class SessionEventsProvider
    {
        public enum SystemMetric : int
        {
            SM_REMOTESESSION = 0x1000,
            SM_REMOTECONTROL = 0x2001
        }

        /// <summary>
        /// These are the only two recorded codes that make shouldSubscriberContentBeDestroyed
        /// return true.
        /// </summary>
        private List<int> eventsToDestroySybscriberContentOn = new List<int> { WTS_SESSION_LOGOFF, WM_CLOSE };

        /// <summary>
        /// -1 means no relevant message has arrived yet. It is not in the list above, so the answer
        /// starts as false.
        /// </summary>
        private int lastRelevantEvent = -1;

        #region Private constants
        /// <summary>
        /// Passed to WTSRegisterSessionNotification so that only changes of the current session are
        /// reported.
        /// </summary>
        private const int NOTIFY_FOR_THIS_SESSION = 0;
        private const int NOTIFY_FOR_ALL_SESSIONS = 1;
        /// <summary>
        /// The wParam of this message carries one of the WTS_* reason codes below.
        /// </summary>
        private const int WM_WTSSESSION_CHANGE = 0x02b1; //689 [dec]
        private const int WTS_CONSOLE_CONNECT = 0x1;
        private const int WTS_CONSOLE_DISCONNECT = 0x2;
        private const int WTS_REMOTE_CONNECT = 0x3;
        private const int WTS_REMOTE_DISCONNECT = 0x4;
        private const int WTS_SESSION_LOGON = 0x5;
        private const int WTS_SESSION_LOGOFF = 0x6;
        private const int WTS_SESSION_LOCK = 0x7;
        private const int WTS_SESSION_UNLOCK = 0x8;
        private const int WTS_SESSION_REMOTE_CONTROL = 0x9;
        private const int WM_CLOSE = 0x0010;
        #endregion

        #region Private fields
        /// <summary>
        /// The window handle is set in Loaded and used by Unloaded for unregistering. It stays
        /// IntPtr.Zero if Loaded found no window.
        /// </summary>
        private IntPtr hwnd;
        #endregion

        #region DllImports

        /// <summary>
        /// SetLastError lets a failure code be fetched with Marshal.GetLastWin32Error after a false
        /// return.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSRegisterSessionNotification(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] int dwFlags);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(SystemMetric smIndex);

        #endregion

        #region fields

        /// <summary>
        /// return true if subscriber should destroy its internal content e.g. hide details
        /// </summary>
        /// <returns><c>true</c> if subscriber should destroy its internal content e.g. hide details; otherwise, <c>false</c>.</returns>
        public bool shouldSubscriberContentBeDestroyed()
        {
            return eventsToDestroySybscriberContentOn.Contains(lastRelevantEvent);
        }

        /// <summary>
        /// Initializes WTSRegisterSessionNotification. 
        /// </summary>
        /// <param name="sender">The element that was loaded.</param>
        /// <param name="e">Routed event args.</param>
        public void Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself so registration and hooking happen at most once per
            // provider, even if the element is loaded again.
            if (sender is FrameworkElement)
                ((FrameworkElement)sender).Loaded -= Loaded;

            // If the element is not inside a Window, nothing is registered. Because the handler
            // was already removed, there is no later retry.
            Window window = Window.GetWindow(sender as DependencyObject);
            if (window == null)
                return;

            var windowInteropHelper = new WindowInteropHelper(window);
            hwnd = windowInteropHelper.Handle;
            // A registration failure is only written to the console. The message hook is still
            // installed, so WM_CLOSE is still tracked.
            if (!WTSRegisterSessionNotification(hwnd, NOTIFY_FOR_THIS_SESSION))
            {
                System.Console.WriteLine("SessionEventsProvider:WTSRegisterSessionNotification failure");
            }

            // AddHook passes every window message to MainWindowHwndMessageFilter before WPF
            // processes it.
            var mainWindowHwndSource = PresentationSource.FromVisual(window) as HwndSource;
            if (mainWindowHwndSource != null)
            {
                mainWindowHwndSource.AddHook(MainWindowHwndMessageFilter);
            }
            else
            {
                System.Console.WriteLine("SessionEventsProvider:MainWindowHwndSource == null");
            }
        }

        /// <summary>
        /// Only records the latest relevant code and never sets handled, so every message continues
        /// to normal processing. Session codes outside 1..9 leave the previous value in place. For
        /// example, a lock (7) followed by a logoff (6) leaves 6, so content should be destroyed. A
        /// later unlock (8) would make the answer false again.
        /// </summary>
        private IntPtr MainWindowHwndMessageFilter(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            switch (msg)
            {
                case WM_CLOSE:
                    lastRelevantEvent = WM_CLOSE;
                    break;
                case WM_WTSSESSION_CHANGE:
                    {
                        int value = (int)wParam;
                        {
                            switch (value)
                            {
                                case WTS_CONSOLE_CONNECT: lastRelevantEvent = WTS_CONSOLE_CONNECT; break;
                                case WTS_CONSOLE_DISCONNECT: lastRelevantEvent = WTS_CONSOLE_DISCONNECT; break;
                                case WTS_REMOTE_CONNECT: lastRelevantEvent = WTS_REMOTE_CONNECT; break;
                                case WTS_REMOTE_DISCONNECT: lastRelevantEvent = WTS_REMOTE_DISCONNECT; break;
                                case WTS_SESSION_LOGON: lastRelevantEvent = WTS_SESSION_LOGON; break;
                                case WTS_SESSION_LOGOFF: lastRelevantEvent = WTS_SESSION_LOGOFF; break;
                                case WTS_SESSION_LOCK: lastRelevantEvent = WTS_SESSION_LOCK; break;
                                case WTS_SESSION_UNLOCK: lastRelevantEvent = WTS_SESSION_UNLOCK; break;
                                case WTS_SESSION_REMOTE_CONTROL: lastRelevantEvent = WTS_SESSION_REMOTE_CONTROL; break;
                            }
                        }
                        break;
                    }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Unloads WTSUnRegisterSessionNotification.
        /// </summary>
        /// <param name="sender">The element that was unloaded.</param>
        /// <param name="e">Routed event args.</param>
        public void Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregistering happens only after a logoff or close. Unloading for any other reason
            // keeps the session registration.
            if (shouldSubscriberContentBeDestroyed())
                WTSUnRegisterSessionNotification(hwnd);
        }
        #endregion
    }
}
