/*
 * Shows message boxes in the application's own window type, with the same call shapes as
 * System.Windows.MessageBox. Every public overload funnels into the private full Show, which logs
 * while AutoRun is set and then hands off to ShowOnUIThread. ShowOnUIThread moves to the
 * dispatcher thread when needed, picks an owner through EnsureVisibleOwner, shows the window
 * modally and maps an unanswered result to a default.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace DentalConfig
{
	/// <summary>
	/// Themed replacement of System.Windows.MessageBox: shows a SolverenMessageBoxWindow on the UI thread,
	/// or the system box while no WPF application runs.
	/// </summary>
	public static class SolverenMessageBox
	{
		public static MessageBoxResult Show(string text)
		{
			return Show(null, text, "", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
		}

		public static MessageBoxResult Show(string text, string caption)
		{
			return Show(null, text, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
		}

		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button)
		{
			return Show(null, text, caption, button, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
		}

		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
		{
			return Show(null, text, caption, button, image, MessageBoxResult.None, MessageBoxOptions.None);
		}

		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			return Show(null, text, caption, button, image, defaultResult, options);
		}

		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
		{
			return Show(owner, text, caption, button, image, MessageBoxResult.None, MessageBoxOptions.None);
		}

		private static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			// In AutoRun mode the message is logged as well, and the box is still shown
			// afterwards.
			if (ConfigBase.ApplicationSettings.AutoRun)
			{
				MessageBoxUtils.LogShowMsgBox("SolverenMessageBox", true, caption, text);
			}
			return ShowOnUIThread(owner, text, caption, button, image, defaultResult, options);
		}

		private static MessageBoxResult ShowOnUIThread(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			Application app = Application.Current;
			if (app != null && !app.Dispatcher.CheckAccess())
			{
				// Invoke blocks until this same method has run on the dispatcher thread and
				// returns its result; the delegate cast is needed because Invoke takes a Delegate.
				return (MessageBoxResult)app.Dispatcher.Invoke((Func<Window, string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult, MessageBoxOptions, MessageBoxResult>)ShowOnUIThread,
					owner, text, caption, button, image, defaultResult, options);
			}
			// With no WPF application, or once its dispatcher has begun shutting down, the system
			// message box is used instead of the themed window.
			if (app == null || app.Dispatcher.HasShutdownStarted)
			{
				return MessageBox.Show(text, caption, button, image, defaultResult, options);
			}
			EnsureVisibleOwner(ref owner);
			SolverenMessageBoxWindow window = new SolverenMessageBoxWindow(text, caption, button, image, defaultResult, options);
			if (owner != null)
			{
				window.Owner = owner;
			}
			// The lock object is disposed when the dialog closes, even if ShowDialog throws.
			using (new DentalGUIHelper.HourGlassHolder.TemporaryDisabledLock())
			{
				window.ShowDialog();
			}
			// None means no button result was set; OK boxes then give OK, YesNo gives No, and
			// OKCancel or YesNoCancel give Cancel.
			if (window.Result == MessageBoxResult.None)
			{
				switch (button)
				{
					case MessageBoxButton.OK: return MessageBoxResult.OK;
					case MessageBoxButton.YesNo: return MessageBoxResult.No;
					default: return MessageBoxResult.Cancel;
				}
			}
			return window.Result;
		}

		/// <summary>
		/// Keeps owner when WPF can use it as the owner of a dialog, else takes the active (or main) window of the application, else null.
		/// </summary>
		public static void EnsureVisibleOwner(ref Window owner)
		{
			// A usable owner that was passed in is kept unchanged; any other value is replaced,
			// possibly by null.
			if (IsUsableOwner(owner))
			{
				return;
			}
			owner = null;
			Application app = Application.Current;
			// Off the dispatcher thread the application's windows are not searched, so owner stays
			// null.
			if (app == null || !app.Dispatcher.CheckAccess())
			{
				return;
			}
			foreach (Window w in app.Windows)
			{
				if (w.IsActive && IsUsableOwner(w))
				{
					owner = w;
					return;
				}
			}
			if (IsUsableOwner(app.MainWindow))
			{
				owner = app.MainWindow;
			}
		}

		private static bool IsUsableOwner(Window w)
		{
			// CheckAccess is tested first because the other properties may only be read on the
			// window's own thread; a zero handle means no native window exists yet.
			return w != null && w.CheckAccess() && w.IsVisible && w.WindowState != WindowState.Minimized
				&& new WindowInteropHelper(w).Handle != IntPtr.Zero;
		}
	}
}
