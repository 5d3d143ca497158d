/*
 * Declares two delegate types: one for context menu events and one that receives a
 * SortableGridViewColumn.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace DentalGUIHelper
{
    /// <summary>
    /// ContextMenu opening event
    /// </summary>
    public delegate void ContextMenuOpenedEventHandler(object sender, ContextMenuEventArgs e);

    public delegate void ColumnSortedHandler(SortableGridViewColumn col);
}
