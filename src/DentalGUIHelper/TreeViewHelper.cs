/*
 * Static helpers that move between tree view items and their tree view through the visual tree,
 * and that visit or collapse items across a whole tree. Item containers are created lazily. The
 * traversal and collapse routines therefore check the item container generator first. When
 * containers are not ready yet, they attach a one-shot StatusChanged handler that reruns the same
 * step once generation completes.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace DentalGUIHelper
{
    public static class TreeViewHelper
    {
        public static TreeView GetTreeView(TreeViewItem item)
        {
            if (item == null)
                return null;

            DependencyObject dependencyObject = VisualTreeHelper.GetParent(item);

            // Climbs parent by parent until a TreeView or the visual root is reached. Returns null
            // when the item is not hosted in a TreeView or is not yet part of a visual tree.
            while (dependencyObject != null && !(dependencyObject is TreeView))
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            return dependencyObject as TreeView;
        }

        public static TreeViewItem GetTreeViewItemUnderMouse( MouseEventArgs args )
        {
            if( args == null )
                return null;

            // Returns the event's Source at once when it is itself a TreeViewItem. Otherwise the
            // item is found from the element actually hit.
            if (args.Source is TreeViewItem)
                return (TreeViewItem)args.Source;

            DependencyObject dpObject = args.OriginalSource as DependencyObject;
            if (dpObject != null)
            {
                // Walks up from the hit element, such as a text block inside an item's header, to
                // the nearest enclosing TreeViewItem. When items are nested, that is the innermost
                // one.
                while (dpObject != null && !(dpObject is TreeViewItem))
                {
                    dpObject = VisualTreeHelper.GetParent(dpObject);
                }
                if (dpObject == null)
                    return null;
                return dpObject as TreeViewItem;
            }
            return null;
        }

        public static TreeViewItem GetTreeViewItemUnderMouse(TreeView tv, MouseEventArgs args)
        {
            TreeViewItem item = GetTreeViewItemUnderMouse(args);
            if (item == null)
                return null;
            // Rejects items that belong to some other tree. A null tv skips this check.
            if (tv != null && !tv.IsAncestorOf(item))
                return null;
            return item;
        }

        public static void TraverseTree(TreeView treeView, OnContainersGenerated f)
        {
            TraverseNodes(treeView, f);
        }

        private static void TraverseNodes(ItemsControl parentContainer, OnContainersGenerated f)
        {
            if (parentContainer == null)
                return;

            // When containers are not generated yet, the work is postponed. The handler removes
            // itself on the first ContainersGenerated status and restarts from this container, so
            // the callback runs only after this method has returned.
            if (parentContainer.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                EventHandler statusChangeEventHandler = null;
                statusChangeEventHandler = (param0, param1) => {
			        if (parentContainer.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			        {
				        parentContainer.ItemContainerGenerator.StatusChanged -= statusChangeEventHandler;
				        TraverseNodes(parentContainer, f);
			        }
		        };
		        parentContainer.ItemContainerGenerator.StatusChanged -= statusChangeEventHandler;
		        parentContainer.ItemContainerGenerator.StatusChanged += statusChangeEventHandler;
		        return;
	        }

            foreach (object o in parentContainer.Items)
            {
                TreeViewItem item = parentContainer.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem;
                // Only items that have children are passed to the callback and descended into.
                // Leaf items are skipped, and so are items whose container does not exist.
                if (item != null && item.Items.Count > 0)
                {
                    if (f != null)
                        f(item);
                    TraverseNodes(item, f);
                }
            }

            return;
        }

        public static void CollapseAll(TreeView treeView)
        {
            CollapseSubContainers(treeView);
        }

        private static void CollapseSubContainers(ItemsControl parentContainer)
        {
            if (parentContainer == null)
                return;

            if (parentContainer.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                EventHandler statusChangeEventHandler = null;
                statusChangeEventHandler = (param0, param1) => {
                    if (parentContainer.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        parentContainer.ItemContainerGenerator.StatusChanged -= statusChangeEventHandler;
                        CollapseSubContainers(parentContainer);
                    }
                };
                parentContainer.ItemContainerGenerator.StatusChanged -= statusChangeEventHandler;
                parentContainer.ItemContainerGenerator.StatusChanged += statusChangeEventHandler;
                return;
            }

            foreach (object o in parentContainer.Items)
            {
                TreeViewItem item = parentContainer.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem;
                if (item != null && item.Items.Count > 0)
                {
                    // Each child container is collapsed, then its own nested items are collapsed
                    // in turn.
                    item.IsExpanded = false;
                    CollapseSubContainers(item);
                }
            }

            return;
        }
    }
}
