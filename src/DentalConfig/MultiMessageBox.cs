/*
 * Shows a modal multi-button dialog and returns the index of the pressed button. Show logs the
 * choices in auto-run mode. ShowOnUIThread then moves itself onto the application's UI thread and
 * blocks until the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace DentalConfig
{
	/// <summary>
	/// Non-moveable sibling of MultiMessageBoxMoveable: shows a MultiMessageBoxWindow and returns the index of the pressed button.
	/// </summary>
	public static class MultiMessageBox
	{
		public static int Show(string description, List<MultiMessageBoxItemData> selections)
		{
			if (ConfigBase.ApplicationSettings.AutoRun)
			{
				// Only items that are not icon-only are logged, one "Caption | Description" line
				// each.
				StringBuilder sb = new StringBuilder();
				(from item in selections
					where !item.UseIconOnly
					select item).ToList().ForEach(delegate(MultiMessageBoxItemData item)
				{
					sb.AppendFormat("{0} | {1}\n", item.Caption, item.Description);
				});
				MessageBoxUtils.LogShowMsgBox("MultiMessageBox", true, null, description, sb.ToString());
			}
			return ShowOnUIThread(description, selections);
		}

		private static int ShowOnUIThread(string description, List<MultiMessageBoxItemData> selections)
		{
			Application app = Application.Current;
			if (app != null && !app.Dispatcher.CheckAccess())
			{
				// Called from another thread, this re-enters itself synchronously through the UI
				// dispatcher; with no Application, the dialog opens on the calling thread.
				return (int)app.Dispatcher.Invoke((Func<string, List<MultiMessageBoxItemData>, int>)ShowOnUIThread, description, selections);
			}
			Window owner = null;
			SolverenMessageBox.EnsureVisibleOwner(ref owner);
			MultiMessageBoxWindow window = new MultiMessageBoxWindow(null, description, selections);
			if (owner != null)
			{
				window.Owner = owner;
			}
			using (new DentalGUIHelper.HourGlassHolder.TemporaryDisabledLock())
			{
				window.ShowDialog();
			}
			return window.Result;
		}
	}
}
