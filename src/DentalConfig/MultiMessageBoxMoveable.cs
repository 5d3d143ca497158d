/*
 * Static entry points for a modal choice dialog that return the zero-based position of the item
 * the user picked. Every overload funnels into one of two core methods: one takes plain keyword
 * strings, the other takes MultiMessageBoxItemData with an optional start position. Each core
 * method logs the prompt when AutoRun is set. It then re-runs itself on the application's UI
 * thread if called from another thread, builds a MultiMessageBoxMoveableWindow, shows it modally
 * and returns the window's Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace DentalConfig
{
	public static class MultiMessageBoxMoveable
	{
		public static int Show(string description, List<string> selections)
		{
			// The cast selects the overload whose second parameter is a Window owner.
			return Show(description, (Window)null, selections);
		}

		public static int Show(string description, params string[] selections)
		{
			// Passes a null title, while the keyword-list overload taking an owner passes an empty
			// one; the window treats both as "no title given".
			return Show(null, description, null, selections);
		}

		public static int Show(string description, Window owner, params string[] selections)
		{
			return Show(null, description, owner, selections);
		}

		public static int Show(string title, string description, Window owner, params string[] selections)
		{
			// Copies the params array into a list so a trailing null can be dropped without
			// touching the caller's array; for example ("A", "B", null) becomes ["A", "B"], and
			// only that one last entry is checked.
			List<string> list = new List<string>(selections);
			if (list.Count > 0 && list[list.Count - 1] == null)
			{
				if (System.Diagnostics.Debugger.IsAttached)
				{
					SolverenMessageBox.Show("Developer, please fix your code (dont add null as last string)");
				}
				list.RemoveAt(list.Count - 1);
			}
			return Show(title, description, owner, list);
		}

		public static int Show(string description, Window owner, List<string> selections)
		{
			return Show("", description, owner, selections);
		}

		public static int Show(string title, string description, Window owner, List<string> selections)
		{
			// In AutoRun mode the prompt is logged with each selection on its own line before the
			// dialog is shown.
			if (ConfigBase.ApplicationSettings.AutoRun)
			{
				StringBuilder sb = new StringBuilder();
				selections.ForEach(delegate(string s)
				{
					sb.AppendLine(s);
				});
				MessageBoxUtils.LogShowMsgBox("MultiMessageBoxMoveable", true, title, description, sb.ToString());
			}
			// When called off the UI thread, this same overload is queued on the application
			// dispatcher and the calling thread blocks in Wait until the dialog closes. The boxed
			// int from that nested call is then returned.
			if (System.Windows.Threading.Dispatcher.CurrentDispatcher != Application.Current.Dispatcher)
			{
                System.Windows.Threading.DispatcherOperation dispatcherOperation = Application.Current.Dispatcher.BeginInvoke((Func<string, string, Window, List<string>, int>)Show, title, description, owner, selections);
				dispatcherOperation.Wait();
				return (int)dispatcherOperation.Result;
			}
			// owner is passed by ref, so this call may replace it before it becomes the window's
			// Owner.
			SolverenMessageBox.EnsureVisibleOwner(ref owner);
			MultiMessageBoxMoveableWindow multiMessageBoxMoveableWindow = new MultiMessageBoxMoveableWindow(title, description, selections);
			multiMessageBoxMoveableWindow.Owner = owner;
			// The lock object lives only for the ShowDialog call and is disposed when the dialog
			// returns.
			using (new DentalGUIHelper.HourGlassHolder.TemporaryDisabledLock())
			{
				multiMessageBoxMoveableWindow.ShowDialog();
			}
			// The window's Result stays -1 unless an item was chosen or a result was set from
			// outside.
			return multiMessageBoxMoveableWindow.Result;
		}

		public static int Show(string description, List<MultiMessageBoxItemData> selections)
		{
			return Show(null, description, null, selections);
		}

		public static int Show(string title, string description, List<MultiMessageBoxItemData> selections)
		{
			return Show(title, description, null, selections);
		}

		public static int Show(string title, string description, Window owner, List<MultiMessageBoxItemData> selections)
		{
			return Show(title, description, owner, selections, null);
		}

		public static int Show(string title, string description, Window owner, List<MultiMessageBoxItemData> selections, Point? StartupLocationOrNullForDefault)
		{
			if (ConfigBase.ApplicationSettings.AutoRun)
			{
				// Icon-only items are left out of the log, and each remaining item is written as
				// "Caption | Description".
				StringBuilder sb = new StringBuilder();
				(from item in selections
					where !item.UseIconOnly
					select item).ToList().ForEach(delegate(MultiMessageBoxItemData item)
				{
					sb.AppendFormat("{0} | {1}\n", item.Caption, item.Description);
				});
				MessageBoxUtils.LogShowMsgBox("MultiMessageBoxMoveable", true, title, description, sb.ToString());
			}
			if (System.Windows.Threading.Dispatcher.CurrentDispatcher != Application.Current.Dispatcher)
			{
                System.Windows.Threading.DispatcherOperation dispatcherOperation = Application.Current.Dispatcher.BeginInvoke((Func<string, string, Window, List<MultiMessageBoxItemData>, Point?, int>)Show, title, description, owner, selections, StartupLocationOrNullForDefault);
				dispatcherOperation.Wait();
				return (int)dispatcherOperation.Result;
			}
			SolverenMessageBox.EnsureVisibleOwner(ref owner);
			MultiMessageBoxMoveableWindow multiMessageBoxMoveableWindow = new MultiMessageBoxMoveableWindow(title, description, selections);
			// A null position is passed through as is.
			multiMessageBoxMoveableWindow.StartupLocationOrNullForDefault = StartupLocationOrNullForDefault;
			multiMessageBoxMoveableWindow.Owner = owner;
			using (new DentalGUIHelper.HourGlassHolder.TemporaryDisabledLock())
			{
				multiMessageBoxMoveableWindow.ShowDialog();
			}
			return multiMessageBoxMoveableWindow.Result;
		}
	}
}
