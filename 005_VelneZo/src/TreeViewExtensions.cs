using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VelneZo
{
    /// <summary>
    /// Class to expand treeView nodes
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Expand/collapse treeView nodes
        /// </summary>
        /// <param name="treeView">treeView</param>
        /// <param name="isExpanded">true - expand / false - collapse</param>
        public static void SetExpansion(this TreeView treeView, bool isExpanded)
        {
            // Cast so the call goes to the private ItemsControl overload instead of back into this
            // extension.
            SetExpansion((ItemsControl)treeView, isExpanded);
        }

        /// <summary>
        /// Walks the whole tree depth-first. A null container ends that branch.
        /// </summary>
        private static void SetExpansion(ItemsControl parent, bool isExpanded)
        {
            if (parent == null)
            {
                return;
            }

            if (parent is TreeViewItem treeViewItem)
            {
                // Set before the children are visited, so expanding makes the item generate child
                // containers that the recursion can then reach.
                treeViewItem.IsExpanded = isExpanded;
            }

            if (parent.HasItems)
            {
                foreach (var item in parent.Items.Cast<object>().Select(i => GetTreeViewItem(parent, i, isExpanded)))
                {
                    SetExpansion(item, isExpanded);
                }
            }
        }

        /// <summary>
        /// Returns null for items whose container has not been generated.
        /// </summary>
        private static TreeViewItem GetTreeViewItem(ItemsControl parent, object item, bool isExpanded)
        {
            if (item is TreeViewItem treeViewItem)
            {
                return treeViewItem;
            }

            var container = ContainerFromItem(parent, item);

            // If the container hasn't been created and we want to expand the node...
            if (container == null && isExpanded)
            {
                // ...update the layout and then try again to get the created container.
                parent.UpdateLayout();
                container = ContainerFromItem(parent, item);
            }

            return container;
        }

        static TreeViewItem ContainerFromItem(ItemsControl parent, object item)
        {
            // Throws InvalidCastException if the generated container is not a TreeViewItem.
            return (TreeViewItem)parent.ItemContainerGenerator.ContainerFromItem(item);
        }

    }
}
