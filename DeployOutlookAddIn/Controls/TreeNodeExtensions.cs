using System.Windows.Forms;

namespace DeployOutlookAddIn.Controls
{
    /// <summary>
    /// Extensions of <see cref="TreeNode"/> used by the <see cref="CustomTreeView"/> based controls.
    /// </summary>
    public static class TreeNodeExtensions
    {
        /// <summary>
        /// Hides the check box of a node that belongs to a <see cref="CustomTreeView"/>.
        /// </summary>
        public static void HideCheckBox(this TreeNode node)
        {
            // Nodes that are not yet in a tree, or that sit in a plain TreeView, are ignored.
            CustomTreeView treeView = node.TreeView as CustomTreeView;
            if (treeView != null)
            {
                treeView.HideCheckBox(node);
            }
        }
    }
}
