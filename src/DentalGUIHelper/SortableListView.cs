/*
 * A ListView that sorts its items when a column header is clicked, following
 * SortableGridViewColumn settings. Clicks bubble to a handler registered at initialization, which
 * picks a new sort column or flips the direction; the column and direction setters all call Sort.
 * Sort rebuilds the sort descriptions on the default view of ItemsSource, puts an arrow template
 * on the sorted header, clears the previous one and raises ColumnSorted. _lastSortedOnColumn and
 * _lastDirection carry the last sort between clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Automation.Peers;

using DentalConfig;

namespace DentalGUIHelper
{
    public  class SortableListView : ListView
    {
        #region Support "Easy Template" Mode

        /// <summary>
        /// These header template properties hold resource names, not templates; Sort looks them up
        /// through LoadDataTemplate each time it swaps a header.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderSortedAscendingTemplateProperty =
            DependencyProperty.Register("ColumnHeaderSortedAscendingTemplate", typeof(String), typeof(SortableListView), new UIPropertyMetadata("SortableGridView_HeaderTemplateArrowUp"));

        public static readonly DependencyProperty ColumnHeaderSortedDescendingTemplateProperty =
            DependencyProperty.Register("ColumnHeaderSortedDescendingTemplate", typeof(String), typeof(SortableListView), new UIPropertyMetadata("SortableGridView_HeaderTemplateArrowDown"));

        public static readonly DependencyProperty ColumnHeaderNotSortedTemplateProperty =
            DependencyProperty.Register("ColumnHeaderNotSortedTemplate", typeof(String), typeof(SortableListView), new UIPropertyMetadata("SortableGridView_HeaderTemplateTransparent"));

        #endregion

        #region Access Columns

        /// <summary>
        /// Gets the respective column, on variable can be null.
        /// </summary>
        public SortableGridViewColumn GetSortableGridViewColumn(int id)
        {
            // Returns null when the view is not a GridView, when the index is outside the columns,
            // or when the column there is a plain GridViewColumn.
            GridView gv = View as GridView;

            if (gv == null)
                return null;

            GridViewColumnCollection gvcc = gv.Columns;
            if ((gvcc == null) || (id < 0) || (gvcc.Count <= id))
                return null;

            return gvcc[id] as SortableGridViewColumn;
        }

        public bool SetSortableGridViewColumn(int id, SortableGridViewColumn c)
        {
            GridView gv = View as GridView;

            if (gv == null)
                return false;

            GridViewColumnCollection gvcc = gv.Columns;
            // Replaces an existing slot only and never appends, so an index equal to Count returns
            // false.
            if ((gvcc == null) || (id < 0) || (gvcc.Count <= id))
                return false;

            gvcc[id] = c;
            return true;
        }

        public bool RemoveSortableGridViewColumn(SortableGridViewColumn c)
        {
            GridView gv = View as GridView;

            if (gv == null)
                return false;

            return gv.Columns.Remove(c);
        }
        #endregion

        #region SortDirection, SortDirectionSecondary

        private ListSortDirection _sortDirection;
        public ListSortDirection SortDirection
        {
            get
            {
                return _sortDirection;
            }
            set
            {
                // Sorts again on every assignment, even when the value is the same.
                _sortDirection = value;
                Sort();
            }
        }

        private ListSortDirection _sortDirectionSecondary;
        public ListSortDirection SortDirectionSecondary
        {
            get
            {
                return _sortDirectionSecondary;
            }
            set
            {
                _sortDirectionSecondary = value;
                Sort();
            }
        }
        #endregion

        #region SortColumn, SortColumnSecondary

        private SortableGridViewColumn _sortableGridViewColumn;
        public SortableGridViewColumn SortColumn
        {
            get
            {
                return _sortableGridViewColumn;
            }
            set
            {
                // Acts only when a different column is assigned; that column's default direction
                // replaces the current one before sorting. Assigning null removes the primary sort
                // and its arrow.
                if (!Object.ReferenceEquals(_sortableGridViewColumn, value))
                {
                    _sortableGridViewColumn = value;
                    if (_sortableGridViewColumn != null)
                    {
                        _sortDirection = _sortableGridViewColumn.SortDirectionDefault;
                    }

                    Sort();
                }
            }
        }

        private SortableGridViewColumn _sortableGridViewColumnSecondary;
        public SortableGridViewColumn SortColumnSecondary
        {
            get
            {
                return _sortableGridViewColumnSecondary;
            }
            set
            {
                // Follows the same rules as SortColumn; the secondary sort only orders rows that
                // tie on the primary column.
                if (!Object.ReferenceEquals(_sortableGridViewColumnSecondary, value))
                {
                    _sortableGridViewColumnSecondary = value;
                    if (_sortableGridViewColumnSecondary != null)
                    {
                        _sortDirectionSecondary = _sortableGridViewColumnSecondary.SortDirectionDefault;
                    }

                    Sort();
                }
            }
        }
        #endregion

        #region ColumnSortedHandler

        /// <summary>
        /// Raised at the end of each Sort with the column that was actually applied, which is null
        /// when no primary sort took effect.
        /// </summary>
        public event ColumnSortedHandler ColumnSorted;

        #endregion

        #region Header Styles
        public String ColumnHeaderSortedAscendingTemplate
        {
            get { return (String)GetValue(ColumnHeaderSortedAscendingTemplateProperty); }
            set { SetValue(ColumnHeaderSortedAscendingTemplateProperty, value); }
        }

        public String ColumnHeaderSortedDescendingTemplate
        {
            get { return (String)GetValue(ColumnHeaderSortedDescendingTemplateProperty); }
            set { SetValue(ColumnHeaderSortedDescendingTemplateProperty, value); }
        }

        public String ColumnHeaderNotSortedTemplate
        {
            get { return (String)GetValue(ColumnHeaderNotSortedTemplateProperty); }
            set { SetValue(ColumnHeaderNotSortedTemplateProperty, value); }
        }
        #endregion

        #region OnInitialized

        protected override void OnInitialized(EventArgs e)
        {
            // GridViewColumnHeader derives from ButtonBase, so header clicks bubble here as
            // ButtonBase.ClickEvent. Other buttons in the list raise it too, but the handler
            // ignores any source that is not a header.
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeaderClickedHandler));
            base.OnInitialized(e);
        }
        #endregion

        #region SortByDefaultColumn - IsDefaultSortColumn

        public void SortByDefaultColumn()
        {
            // Assigns the first column flagged IsDefaultSortColumn, or null when none is flagged.
            // If that column is already SortColumn, nothing is sorted again.
            GridView gv = View as GridView;
            if (gv != null)
            {
                SortableGridViewColumn columnDefault = null;

                foreach (GridViewColumn column in gv.Columns)
                {
                    columnDefault = column as SortableGridViewColumn;
                    if (columnDefault != null)
                    {
                        if (columnDefault.IsDefaultSortColumn == true)
                        {
                            break;
                        }
                        else
                        {
                            // Reset so that a non-default column is not left behind when the loop
                            // ends without a match.
                            columnDefault = null;
                        }
                    }
                }

                SortColumn = columnDefault;
            }
        }
        #endregion

        #region GridViewColumnHeaderClickedHandler, LoadDataTemplate, OnColumnSorted, Sort - main

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                // The padding header fills the space to the right of the last column and has no
                // column to sort.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    SortableGridViewColumn sortColumn = headerClicked.Column as SortableGridViewColumn;
                    if (sortColumn != null)
                    {
                        // Compares with the column sorted last, not with SortColumn. A new column
                        // starts at its default direction, and a repeat click flips it. Example:
                        // after an ascending sort on this column, a click gives descending.
                        if (!Object.ReferenceEquals(sortColumn, _lastSortedOnColumn))
                        {
                            _sortDirection = sortColumn.SortDirectionDefault;
                            SortColumn = sortColumn;
                        }
                        else
                        {
                            SortDirection = (_lastDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The column whose header currently shows an arrow; Sort resets it to the not-sorted
        /// template when another column takes over.
        /// </summary>
        private SortableGridViewColumn _lastSortedOnColumn;
        /// <summary>
        /// The direction of the last Sort, used to flip on a repeat click.
        /// </summary>
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Gets a Datatemplate from the resource dictionaries.
        /// </summary>
        public DataTemplate LoadDataTemplate(String name)
        {
            return VisualTreeConfigurator.LoadDataTemplate(this, name);
        }

        /// <summary>
        /// Handler stub
        /// </summary>
        protected void OnColumnSorted(SortableGridViewColumn newColumn)
        {
            if (ColumnSorted != null)
            {
                ColumnSorted(newColumn);
            }
        }

        public void Sort()
        {
            // Works on the default view, which other controls bound to the same collection share.
            // Returns before touching headers when there is no view, such as when ItemsSource is
            // null.
            var dataView = CollectionViewSource.GetDefaultView(this.ItemsSource);

            if (dataView == null)
                return;

            SortableGridViewColumn sortColumn = SortColumn;

            // Cleared every time, so sort descriptions added elsewhere are dropped and the order
            // depends only on the two columns here.
            dataView.SortDescriptions.Clear();

            if (sortColumn != null)
            {
                // A column that cannot sort is treated as no column, so it gets no arrow and the
                // previous arrow is cleared below.
                if (sortColumn.AllowSorting == false || String.IsNullOrEmpty(sortColumn.SortPropertyName))
                {
                    sortColumn = null;
                }
                else
                {
                    dataView.SortDescriptions.Add(new SortDescription(sortColumn.SortPropertyName, SortDirection));
                }
            }

            // Added after the primary, so it only breaks ties. With primary Name ascending and
            // secondary Date descending, equal names are ordered by newest date first.
            if (SortColumnSecondary != null && SortColumnSecondary.AllowSorting != false && !String.IsNullOrEmpty(SortColumnSecondary.SortPropertyName))
            {
                dataView.SortDescriptions.Add(new SortDescription(SortColumnSecondary.SortPropertyName, SortDirectionSecondary));
            }

            if (sortColumn != null)
            {
                if (SortDirection == ListSortDirection.Ascending)
                    sortColumn.HeaderTemplate = LoadDataTemplate(ColumnHeaderSortedAscendingTemplate);
                else
                    sortColumn.HeaderTemplate = LoadDataTemplate(ColumnHeaderSortedDescendingTemplate);
            }

            // The old column loses its arrow only when it differs from the new one; the same
            // column keeps the template just set above.
            if ((_lastSortedOnColumn != null) && (!Object.ReferenceEquals(_lastSortedOnColumn, sortColumn)))
            {
                _lastSortedOnColumn.HeaderTemplate = LoadDataTemplate(ColumnHeaderNotSortedTemplate);
            }

            _lastSortedOnColumn = sortColumn;

            OnColumnSorted(sortColumn);

            _lastDirection = _sortDirection;
            dataView.Refresh();
        }
        #endregion
    }
}
