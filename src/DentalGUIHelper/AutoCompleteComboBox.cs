/*
 * Turns an editable ComboBox into a type-to-filter list. OnKeyUp stores the typed text as the
 * filter and refreshes the default collection view of ItemsSource. FilterPredicate is attached to
 * that view when the source changes and on Loaded, and detached on Unloaded. Items match by
 * prefix, or anywhere in the text when IsRestoringSelectedItem is set. The filter is cleared when
 * the drop-down closes, on Tab/Return key-up, and on focus loss in prefix mode, while selection
 * changes record the last real item so ClearFilter can restore it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DentalGUIHelper
{

	public class AutoCompleteComboBox : ComboBox
	{
		/// <summary>
		/// Text as it stood after the last preview key-down; OnKeyUp compares against it to tell
		/// whether the keystroke changed the text.
		/// </summary>
		private string oldFilter;
		/// <summary>
		/// Text that FilterPredicate matches against; while empty, every non-null item passes.
		/// </summary>
		private string currentFilter;
		/// <summary>
		/// While true, ClearFilter returns at once, so the filter survives drop-down close,
		/// Tab/Return and focus loss.
		/// </summary>
		private bool _blockClearFilter;

		/// <summary>
		/// If set, the last selected item is restored when the filter is cleared and the filter matches anywhere in the item text.
		/// </summary>
		public bool IsRestoringSelectedItem
		{
			get { return (bool)GetValue(IsRestoringSelectedItemProperty); }
			set { SetValue(IsRestoringSelectedItemProperty, value); }
		}

		public static readonly System.Windows.DependencyProperty IsRestoringSelectedItemProperty =
				System.Windows.DependencyProperty.Register("IsRestoringSelectedItem", typeof(bool), typeof(AutoCompleteComboBox), new System.Windows.FrameworkPropertyMetadata(false) { BindsTwoWayByDefault = true });

		/// <summary>
		/// This boolean controls if the filter of the combo box may be cleared.
		/// </summary>
		public bool BlockClearFilter
		{
			get { return this._blockClearFilter; }
			set { this._blockClearFilter = value; }
		}

		public AutoCompleteComboBox()
		{
			oldFilter = string.Empty;
			currentFilter = string.Empty;
			_LastIndexBeforeChange = -1;

			DropDownClosed += (_, __) => ClearFilter();
			Unloaded += (_, __) => { if (ItemsSource != null) { CollectionViewSource.GetDefaultView(ItemsSource).Filter -= FilterPredicate; } };
			// Removing before adding keeps exactly one copy of the predicate on the view if Loaded
			// fires more than once.
			Loaded += (_, __) => { if (ItemsSource != null) { ICollectionView view = CollectionViewSource.GetDefaultView(ItemsSource); view.Filter -= FilterPredicate; view.Filter += FilterPredicate; } };
		}

		protected TextBox EditableTextBox
		{
			// GetTemplateChild returns null when the template has no part of that name or has not
			// been applied yet.
			get { return GetTemplateChild("PART_EditableTextBox") as TextBox; }
		}


		/// <summary>
		/// Moves the predicate from the old source's view to the new one, so only the current view
		/// is filtered.
		/// </summary>
		protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (newValue != null)
			{
				ICollectionView view = CollectionViewSource.GetDefaultView(newValue);
				view.Filter += FilterPredicate;
			}
			if (oldValue != null)
			{
				ICollectionView view = CollectionViewSource.GetDefaultView(oldValue);
				view.Filter -= FilterPredicate;
			}
			base.OnItemsSourceChanged(oldValue, newValue);
		}
		private void RefreshFilter()
		{
			if (ItemsSource != null)
			{
				ICollectionView view = CollectionViewSource.GetDefaultView(ItemsSource);
				view.Refresh();
			}
		}
		private void ClearFilter()
		{
			if (_blockClearFilter) { return; }

			currentFilter = string.Empty;
			RefreshFilter();

			// Restores only when clearing left nothing selected and the remembered item is still
			// among the items.
			if (SelectedItem == null && IsRestoringSelectedItem && _LastItemBeforeChange != null && Items.Contains(_LastItemBeforeChange))
			{
				SelectedItem = _LastItemBeforeChange;
			}
		}

		private bool FilterPredicate(object value)
		{
			if (value == null) { return false; }

			string searchText = currentFilter;
			if (string.IsNullOrEmpty(searchText)) { return true; }

			string valueString = value.ToString();


			// For example, filter "ar" matches "Molar" here but not in prefix mode. Regex.Escape
			// makes characters such as "." match literally.
			if (IsRestoringSelectedItem)
			{
				return !string.IsNullOrEmpty(valueString) && Regex.IsMatch(valueString, Regex.Escape(searchText), RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			}
			else
			{
				return !string.IsNullOrEmpty(valueString) && valueString.StartsWith(searchText, StringComparison.InvariantCultureIgnoreCase);
			}
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Tab and Return both commit; with nothing selected, index 0 of the filtered list is
			// taken.
			bool isEnterKeyDown = (e.Key == Key.Tab || e.Key == Key.Return);
			if (isEnterKeyDown)
			{
				if (SelectedItem == null)
				{
					SelectedIndex = 0;
				}
				IsDropDownOpen = false;
			}

			// DropDownOpen=false doesn't revert selected item while PART_EditableTextBox.Text has been changed
			else if (e.Key == Key.Escape)
			{
				IsDropDownOpen = false;
				// Dropping the selection and then writing the filter back keeps the user's typed
				// characters in the box.
				SelectedIndex = -1;
				Text = currentFilter;
			}

			else
			{
				bool isDown = (e.Key == Key.Down);
				if (isDown)
					IsDropDownOpen = true;

				// Captured before base handling so the move is computed from the position held
				// before the key.
				int index = SelectedIndex;
				base.OnPreviewKeyDown(e);
				// With a filter active, a selected item that fails the filter sends selection to
				// index 0; otherwise index 2 with Down gives 3, and index 0 with Up stays 0.
				if (((e.Key == Key.Up) || isDown) && currentFilter != "")
				{
					if (!FilterPredicate(SelectedItem))
						SelectedIndex = 0;  //Fix in case of Up/Down keys and item not matching filter
					else
						SelectedIndex = isDown ? index + 1 : (index > 0) ? index - 1 : 0;
				}
				else if (e.Key == Key.Up || e.Key == Key.Down)
					SelectedIndex = isDown ? index + 1 : (index > 0) ? index - 1 : 0;
			}

			oldFilter = Text ?? string.Empty;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Arrow keys were fully handled in OnPreviewKeyDown, so they must not re-filter here.
			if ((e.Key == Key.Up) || (e.Key == Key.Down)) { return; }
			else if ((e.Key == Key.Tab) || (e.Key == Key.Return))
			{
				ClearFilter();
				return;
			}

			// Backspace or Delete on already-empty text still refreshes, so the full list reopens.
			if (Text != oldFilter || ((oldFilter.Length == 0) && ((e.Key == Key.Back || e.Key == Key.Delete))))
			{
				currentFilter = Text ?? string.Empty;
				// Saved because the refresh and the Text reassignment can move the caret; it is
				// put back last.
				int caret = EditableTextBox.CaretIndex;

				RefreshFilter();

				// Ensure Text being kept
				if (Text != currentFilter) { Text = currentFilter; }

				IsDropDownOpen = true;
				EditableTextBox.SelectionLength = 0;
				EditableTextBox.SelectionStart = 1;
				EditableTextBox.CaretIndex = caret;
			}

			base.OnKeyUp(e);
		}

		protected int _LastIndexBeforeChange;
		private object _LastItemBeforeChange;

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			// Only real selections are remembered, so a reset to -1 keeps the last chosen item for
			// ClearFilter.
			_LastIndexBeforeChange = (SelectedIndex == -1)? _LastIndexBeforeChange: SelectedIndex;
			_LastItemBeforeChange = (SelectedIndex == -1) ? _LastItemBeforeChange : SelectedItem;
			base.OnSelectionChanged(e);
		}
		protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			// Records the index on focus only when none has been recorded yet.
			_LastIndexBeforeChange = (_LastIndexBeforeChange == -1) ? SelectedIndex : _LastIndexBeforeChange;
			base.OnPreviewGotKeyboardFocus(e);
		}
		protected override void OnDropDownOpened(EventArgs e)
		{
			_LastIndexBeforeChange = (_LastIndexBeforeChange == -1) ? SelectedIndex : _LastIndexBeforeChange;
			base.OnDropDownOpened(e);
		}

		protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			// In prefix mode, the filter is cleared on leaving the control, and the same index is
			// reselected after a blank pass so the box text is refreshed from the item.
			if (!IsRestoringSelectedItem)
			{
				ClearFilter();

				int index = SelectedIndex;
				if (index != -1)
				{
					SelectedIndex = -1;
					Text = string.Empty;
					SelectedIndex = index;
				}
			}
			base.OnPreviewLostKeyboardFocus(e);
		}
	}
}
