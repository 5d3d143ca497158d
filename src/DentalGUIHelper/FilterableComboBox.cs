/*
 * Combo box that filters its string items while the user types, plus an attached property that
 * shows matching parts of a TextBlock's text in bold. Typing in the editable text box stores the
 * text in MyFilter, installs an Items.Filter and opens or closes the drop-down to match. Opening
 * or closing the drop-down by other means clears both the filter and MyFilter. The start, length
 * and ignoreNextSelectionChange fields carry the caret and selection across a programmatic
 * drop-down open, so the user's cursor position survives it. The FilteredInlines change callback
 * rebuilds a TextBlock's inlines from its current text whenever the filter string changes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DentalGUIHelper
{
    public class FilterableComboBox : VirtualizingComboBox
    {

        public static DependencyProperty FilteredInlinesProperty =
        DependencyProperty.RegisterAttached("FilteredInlines", typeof(string),
        typeof(FilterableComboBox),
        new PropertyMetadata(null, OnFilteredInlinesChanged));

        public static void SetFilteredInlines(TextBlock element, string value)
        {
            element.SetValue(FilteredInlinesProperty, value);
        }

        public static string GetFilteredInlines(TextBlock element)
        {
            return (string)element.GetValue(FilteredInlinesProperty);
        }

        /// <summary>
        /// The handler works on the text the block currently shows. A blank filter restores plain
        /// text, and any other filter splits the text into normal and bold runs.
        /// </summary>
        private static void OnFilteredInlinesChanged(DependencyObject
            d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as TextBlock;
            if (textBlock == null)
                return;


            var oldText = textBlock.Text;
            var filter = e.NewValue as string;

            if (String.IsNullOrWhiteSpace(filter))
            {
                // Setting Text to null and then back rebuilds the inlines as one plain run, which
                // removes bold runs from an earlier filter.
                textBlock.Text = null;
                textBlock.Text = oldText;
                return;
            }
            // The capturing group makes Split keep the matched pieces in its output. Escaping
            // makes the filter match literally, and matching ignores case. For example, "Upper
            // Molar" with filter "mo" splits into "Upper ", "Mo" and "lar".
            var rxFilter = new Regex("(" + Regex.Escape(filter) + ")", RegexOptions.IgnoreCase);

            textBlock.Text = null;
            textBlock.Inlines.Clear();

            var lineItems = rxFilter.Split(oldText);
            foreach (var lineItem in lineItems)
            {
                // A piece matches only if it is a captured delimiter, because the other pieces
                // cannot contain the filter. Only the delimiters become bold.
                if (rxFilter.Match(lineItem).Success)
                {
                    var run = new Run(lineItem);
                    run.FontWeight = FontWeights.Bold;
                    textBlock.Inlines.Add(run);
                }
                else
                {
                    textBlock.Inlines.Add(lineItem);
                }
            }
        }

        /// <summary>
        /// Looked up from the template on every access. It is null before the template is applied,
        /// or if the template has no part with that name.
        /// </summary>
        public TextBox EditableTextBox
        {
            get
            {
                return GetTemplateChild("PART_EditableTextBox") as TextBox;
            }
        }

        /// <summary>
        /// Raised at the end of EditableTextBox_TextChanged, but only when that handler gets past
        /// its early return.
        /// </summary>
        public event TextChangedEventHandler TextChanged;   

        public static readonly DependencyProperty MyFilterProperty =
        DependencyProperty.Register("MyFilter", typeof(String),
        typeof(FilterableComboBox));

        static FilterableComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterableComboBox),
                new FrameworkPropertyMetadata(typeof(FilterableComboBox)));            
        }

        /// <summary>
        /// Handlers are wired only for editable combo boxes whose template supplies the text box.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (!IsEditable || EditableTextBox == null)
            {
                return;
            }            

            EditableTextBox.SelectionChanged += EditableTextBox_SelectionChanged;
            EditableTextBox.TextChanged += new TextChangedEventHandler(EditableTextBox_TextChanged);
            DropDownOpened += FilterableComboBox_DropDownChanged;
            DropDownClosed += FilterableComboBox_DropDownChanged;
        }

        /// <summary>
        /// Runs on both open and close so the full item list is visible again, and it also clears
        /// the highlight string in MyFilter.
        /// </summary>
        private void FilterableComboBox_DropDownChanged(object sender, EventArgs e)
        {
            // we have to clear the filter to show hidden inner items  
            Items.Filter = null;                       
            SetValue(MyFilterProperty, "");
        }

        void EditableTextBox_TextChanged(object sender,
        TextChangedEventArgs e)
        {
            try
            {
                // The handler detaches itself because it writes EditableTextBox.Text below, which
                // would otherwise re-enter it. The finally block reattaches it on every path,
                // including the early return.
                this.EditableTextBox.TextChanged -= this.EditableTextBox_TextChanged;
                var length = this.EditableTextBox.SelectionLength;
                var start = this.EditableTextBox.SelectionStart;
                // Filtering is skipped while text is selected, or while the caret is at the start
                // of non-blank text.
                if (this.EditableTextBox.SelectionLength > 0 ||
                this.EditableTextBox.SelectionStart == 0 && !String.IsNullOrWhiteSpace(this.EditableTextBox.Text))
                    return;
                var filter = this.EditableTextBox.Text;
                SetValue(MyFilterProperty, filter);
                // Clearing the selection first stops a selected item from overwriting the typed
                // text once the filter changes.
                this.SelectedItem = null;
                // Non-string items always stay visible. A string is hidden only when the filter is
                // non-blank and the string does not contain it, ignoring case.
                Items.Filter = (o) =>
                {
                    string item = null;
                    if (o is String)
                    {
                        item = o as String;
                    }
                    else
                    {
                        // we only want to filter strings, everything else should be visible
                        return true;
                    }
                    if (item != null && !String.IsNullOrWhiteSpace(filter) && 
                        !item.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                        return false;
                    return true;
                };
                // The typed text, caret and selection length are restored because clearing the
                // selection and refiltering can change them.
                this.EditableTextBox.Text = filter;
                this.EditableTextBox.SelectionStart = start;
                this.EditableTextBox.SelectionLength = length;

                if (e != null)
                {
                    // The drop-down opens when at least one item matches a non-blank filter. It
                    // closes when nothing matches or the filter is blank.
                    if (Items.Count >= 1 && !String.IsNullOrWhiteSpace(filter))
                        OpenDropDownWithoutChangingSelection();
                    else if (Items.Count == 0 || String.IsNullOrWhiteSpace(filter))
                        IsDropDownOpen = false;
                }
                SelectedValue = filter;
                if (TextChanged != null)
                    TextChanged(this, e);
            }
            finally
            {
                this.EditableTextBox.TextChanged += this.EditableTextBox_TextChanged;
            }
        }

        /// <summary>
        /// When set, the next SelectionChanged restores the saved start and length instead of
        /// recording new ones.
        /// </summary>
        private bool ignoreNextSelectionChange = false;
        private int start;
        private int length;

        private void EditableTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!ignoreNextSelectionChange)
            {
                start = EditableTextBox.SelectionStart;
                length = EditableTextBox.SelectionLength;
            }
            else
            {
                ignoreNextSelectionChange = false;
                EditableTextBox.SelectionStart = start;
                EditableTextBox.SelectionLength = length;
            }
        }

        /// <summary>
        /// DropDownOpened is detached around the open so opening from typing does not clear the
        /// filter that was just applied. The saved caret is restored by the SelectionChanged that
        /// follows.
        /// </summary>
        private void OpenDropDownWithoutChangingSelection()
        {
            if (!IsDropDownOpen)
            {
                start = EditableTextBox.SelectionStart;
                length = EditableTextBox.SelectionLength;
                ignoreNextSelectionChange = true;
                this.DropDownOpened -= FilterableComboBox_DropDownChanged;
                IsDropDownOpen = true;
                this.DropDownOpened += FilterableComboBox_DropDownChanged;
            }
        }
    }

}
