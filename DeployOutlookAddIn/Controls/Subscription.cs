/*
 * Shows the synchronized-folder tree from ConnectorSettings as a checkbox TreeView. Each node's
 * Tag holds its Folder, and the node's check state, label and color follow that Folder's flags.
 * Initialize builds the nodes recursively and creates the shared menu items. OnMouseUp rebuilds
 * the right-click menu from those items for the node under the cursor and makes that node
 * SelectedNode, and the click handlers then change its Folder and cascade through its subtree.
 * Inbox, Outbox and Drafts are never checked or unchecked by these cascades, and their checkboxes
 * are hidden.
 */
using Zaltavex.OutlookConnectorObjects;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;
using Setup.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DeployOutlookAddIn.Controls
{
    /// <summary>
    /// Represents synchronized folders.
    /// </summary>
    public class Subscription : CustomTreeView
    {
        #region Constants

        /// <summary>
        /// These are keys for the shared menu items in m_toolStrips; each item is created once in
        /// Initialize and reused on every menu rebuild.
        /// </summary>
        enum ToolStripType
        {
            PrioritySync,
            Select,
            Deselect,
            SelectAll,
            DeselectAll
        }

        #endregion

        #region Fields

        /// <summary>
        /// Subscriptions tree.
        /// </summary>
        Folder m_subscriptionTree;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private ContextMenuStrip contextMenuStrip1;

        Dictionary<ToolStripType, ToolStripMenuItem> m_toolStrips = new Dictionary<ToolStripType, ToolStripMenuItem>( );

        #endregion

        #region Properties

        /// <summary>
        /// Gets <see cref="Folder"/>.
        /// </summary>
        public Folder SubscriptionTree
        {
            // The tree is null until Initialize runs, and it stays null if the settings return no
            // sync list.
            get { return m_subscriptionTree; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes <see cref="Subscription"/>.
        /// </summary>
        public Subscription() : base()
        {
            this.InitializeComponent( );
            Localize( );
            // This placeholder item lasts only until the first right-click on a node, when
            // OnMouseUp clears and rebuilds the menu.
            contextMenuStrip1.Items.Add(new ToolStripMenuItem("-"));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes <see cref="Subscription"/>.
        /// </summary>
        public void Initialize( )
        {
            // Call this once, before any right-click. OnMouseUp indexes m_toolStrips and throws if
            // the items are missing. A second call throws ArgumentException from Dictionary.Add on
            // the duplicate keys, and nodes are appended, not replaced.
            ConnectorSettings settings = ConnectorSettings.Instance;
            m_subscriptionTree = settings.GetDBSyncList();
            if (m_subscriptionTree != null)
                AddSyncFolders(Nodes, m_subscriptionTree);
            m_toolStrips.Add( ToolStripType.PrioritySync, new ToolStripMenuItem( Localizer.Instance.GetText("SUBSCRIPTION_PRIORITYSYNC"), null, new EventHandler( OnPrioritySyncClick ) ) );
            m_toolStrips.Add( ToolStripType.Deselect, new ToolStripMenuItem( Localizer.Instance.GetText("SUBSCRIPTION_DESELECT"), null, new EventHandler( OnDeselectClick ) ) );
            m_toolStrips.Add( ToolStripType.DeselectAll, new ToolStripMenuItem( Localizer.Instance.GetText("SUBSCRIPTION_DESELECTALL"), null, new EventHandler( OnDeselectAllClick ) ) );
            m_toolStrips.Add( ToolStripType.Select, new ToolStripMenuItem( Localizer.Instance.GetText("SUBSCRIPTION_SELECT"), null, new EventHandler( OnSelectClick ) ) );
            m_toolStrips.Add( ToolStripType.SelectAll, new ToolStripMenuItem( Localizer.Instance.GetText("SUBSCRIPTION_SELECTALL"), null, new EventHandler( OnSelectAllClick ) ) );
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Only nodes present when the control is first created lose their checkboxes, so
            // Initialize must fill the tree before then.
            ClearCheckboxes(Nodes);
        }
        
        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            if (e.Button == MouseButtons.Left)
            {
                // Clicking an unchecked node whose folder inherits to subfolders (not Inbox,
                // Drafts or Outbox) turns inheritance off, relabels the node and cascades with
                // DeselectNodes. The flag must be cleared first, because DeselectNodes skips any
                // node that still inherits.
                if(!e.Node.Checked)
                {
                    Folder folder = e.Node.Tag as Folder;
                    if (folder.SyncAllSubFolders
                        && !folder.IsInbox
                        && !folder.IsDrafts
                        && !folder.IsOutbox)
                    {
                        folder.SyncAllSubFolders = false;
                        DisplayNode(e.Node, folder);
                        DeselectNodes(e.Node);
                    }
                }
            }
        }
        #endregion

        #region Protected Methods

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right)
            {
                Point point = new Point(e.X, e.Y);
                TreeNode node = GetNodeAt(point);
                if (node != null)
                {
                    // The menu handlers act on SelectedNode, so the right-clicked node is selected
                    // before the menu is built.
                    SelectedNode = node;
                    Folder folder = (Folder)node.Tag;
                    contextMenuStrip1.Items.Clear();
                    // The menu depends on the folder kind. The Outbox gets only this disabled
                    // title, the Inbox and Drafts get title, separator and the all-toggle, and the
                    // GAL gets everything except the priority toggle.
                    contextMenuStrip1.Items.Add(new ToolStripMenuItem(node.Text) { Enabled = false });
                    if (!folder.IsOutbox)
                        contextMenuStrip1.Items.Add(new ToolStripSeparator());
                    if (!folder.IsGal && !folder.IsInbox && !folder.IsOutbox && !folder.IsDrafts)
                    {
                        ToolStripMenuItem tsItem = m_toolStrips[ToolStripType.PrioritySync];
                        // The shared item is reused, so its check mark is refreshed from the
                        // folder each time.
                        tsItem.Checked = folder.PrioritySync;
                        contextMenuStrip1.Items.Add(tsItem);
                        contextMenuStrip1.Items.Add(new ToolStripSeparator());
                    }
                    if (!folder.IsInbox && !folder.IsOutbox && !folder.IsDrafts)
                        contextMenuStrip1.Items.Add(m_toolStrips[node.Checked ? ToolStripType.Deselect : ToolStripType.Select]);
                    if (!folder.IsOutbox)
                    {
                        contextMenuStrip1.Items.Add(m_toolStrips[folder.SyncAllSubFolders ? ToolStripType.DeselectAll : ToolStripType.SelectAll]);
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose( );
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The walk is depth-first over the whole tree; every Tag must be a Folder for the cast to
        /// succeed.
        /// </summary>
        private void ClearCheckboxes(TreeNodeCollection nodes)
        {
            if (nodes != null)
            {
                foreach (TreeNode node in nodes)
                {
                    Folder folder = (Folder)node.Tag;
                    if (folder.IsInbox || folder.IsOutbox || folder.IsDrafts)
                    {
                        node.HideCheckBox();
                    }
                    ClearCheckboxes(node.Nodes);
                }
            }
        }

        private void Localize( )
        {
        }

        /// <summary>
        /// Displays node's text.
        /// </summary>
        /// <param name="node">Node to be displayed.</param>
        /// <param name="folder">Folder whose node's text has to be displayed.</param>
        private void DisplayNode( TreeNode node, Folder folder )
        {
            // Example: folder Projects with priority sync and inheritance becomes "Projects
            // [<priority text>] [<inherit text>]" in red. Call this after any flag change so the
            // text and color stay in step.
            string subFolders = folder.SyncAllSubFolders ? string.Format( " [{0}]", Localizer.Instance.GetText( "SUBSCRIPTION_INHERIT" ) ) : string.Empty;
            string label = GetFolderLabel( folder );
            node.Text = string.Format( "{0}{1}{2}", folder.DisplayName, label, subFolders );
            node.ForeColor = GetFolderColor(folder);
        }

        private Color GetFolderColor(Folder folder)
        {
            // The first matching check wins: priority (red) outranks GAL and Drafts (purple) and
            // Outbox (orange). Anything else, including a non-priority Inbox, is black.
            Color color = Color.Black;
            if (folder.PrioritySync)
                color = Color.Red;
            else if (folder.IsGal)
                color = Color.Purple;
            else if (folder.IsOutbox)
                color = Color.Orange;
            else if (folder.IsDrafts)
                color = Color.Purple;
            return color;
        }

        private string GetFolderLabel( Folder folder )
        {
            // This uses the same precedence as GetFolderColor, and a priority Inbox gets its own
            // text. A non-empty label comes back as " [label]" with a leading space, otherwise as
            // an empty string, so DisplayNode can append it directly.
            string label = string.Empty;
            if (folder.PrioritySync)
                label = folder.IsInbox ? Localizer.Instance.GetText("SUBSCRIPTION_PRIORITY_INBOX") : Localizer.Instance.GetText("SUBSCRIPTION_PRIORITY");
            else if (folder.IsGal)
                label = Localizer.Instance.GetText("SUBSCRIPTION_GAL");
            else if (folder.IsOutbox)
                label = Localizer.Instance.GetText("SUBSCRIPTION_OUTBOX");
			else if (folder.IsDrafts)
				label = Localizer.Instance.GetText("SUBSCRIPTION_DRAFTS");
			if ( !string.IsNullOrEmpty( label ) )
                return string.Format( " [{0}]", label );
            return label;
        }

        /// <summary>
        /// Synchronizes server-side and client-side folder structure.
        /// </summary>
        /// <param name="parentNode">TreeNodeCollection.</param>
        /// <param name="folder">Folder.</param>
        private void AddSyncFolders(TreeNodeCollection parentNode, Folder folder)
        {
            // The root gets no node; its sorted subfolders go straight into parentNode as the top
            // level. Every other folder gets a node tagged with the Folder and checked from
            // IsAutomaticallySynchronized. DisplayNode then replaces its plain DisplayName text,
            // and its own sorted subfolders are added under it.
            if (!folder.IsRoot)
            {
                TreeNodeCollection items = parentNode;
                TreeNode child = new TreeNode(folder.DisplayName)
                {
                    Tag = folder
                };

                items.Add(child);
                child.Checked = folder.IsAutomaticallySynchronized;
                DisplayNode(child, folder);

                foreach (Folder subfolder in folder.SubfoldersSorted())
                {
                    AddSyncFolders(child.Nodes, subfolder);
                }
            }
            else
            {
                foreach (Folder subfolder in folder.SubfoldersSorted())
                {
                    AddSyncFolders(parentNode, subfolder);
                }
            }
        }

        /// <summary>
        /// Check/uncheck selected node's children.
        /// </summary>
        /// <param name="selectedNode">Node to check/uncheck.</param>
        /// <param name="check">True to check, false to uncheck.</param>
        private void CheckNodes( TreeNode selectedNode, bool check )
        {
            // Every descendant is set to the given state depth-first, while selectedNode itself is
            // left unchanged.
            if ( selectedNode != null && selectedNode.Nodes != null )
            {
                foreach ( TreeNode node in selectedNode.Nodes )
                {
                    node.Checked = check;
                    CheckNodes( node, check );
                }
            }
        }

        private void DeselectNodes(TreeNode node)
        {
            // The walk stops at any node that still inherits, leaving its whole subtree untouched.
            // Example: for A with children B (inheriting) and C (not), A and C are unchecked and
            // relabelled and the walk continues under C, while B's subtree keeps its checks.
            Folder folder = node.Tag as Folder;
            if (!folder.SyncAllSubFolders)
            {
                if (!folder.IsInbox && !folder.IsOutbox && !folder.IsDrafts)
                    node.Checked = false;
                folder.SyncAllSubFolders = false;
                DisplayNode(node, folder);

                foreach (TreeNode n in node.Nodes)
                {
                    DeselectNodes(n);
                }
            }
        }

        private void DeselectAllNodes(TreeNode node)
        {
            // Unlike DeselectNodes, this never stops: every node in the subtree loses its check
            // (Inbox, Outbox and Drafts excepted) and its inherit flag, and is relabelled.
            Folder folder = node.Tag as Folder;
            if (!folder.IsInbox && !folder.IsOutbox && !folder.IsDrafts)
                node.Checked = false;
            folder.SyncAllSubFolders = false;
            DisplayNode(node, folder);
            foreach (TreeNode n in node.Nodes)
            {
                DeselectAllNodes(n);
            }
        }

        private void SelectAllNodes(TreeNode node)
        {
            // Every node in the subtree is checked except Inbox, Outbox and Drafts. No Folder
            // flags change and nothing is relabelled, so only the node given by OnSelectAllClick
            // is marked as inheriting.
            Folder folder = node.Tag as Folder;
            if (!folder.IsInbox && !folder.IsOutbox && !folder.IsDrafts)
                node.Checked = true;
            foreach (TreeNode n in node.Nodes)
            {
                SelectAllNodes(n);
            }
        }
        #endregion

        #region Event Handlers

        private void OnDeselectClick(object sender, EventArgs e)
        {
            // If the node was inheriting, the flag is cleared before DeselectNodes runs; otherwise
            // DeselectNodes would skip the node and do nothing.
            Folder folder = SelectedNode.Tag as Folder;
            SelectedNode.Checked = false;
            if (folder.SyncAllSubFolders)
            {
                folder.SyncAllSubFolders = false;
                DisplayNode(SelectedNode, folder);
                DeselectNodes(SelectedNode);
            }
    
        }

        private void OnDeselectAllClick(object sender, EventArgs e)
        {
            DeselectAllNodes(SelectedNode);
        }

        private void OnSelectClick(object sender, EventArgs e)
        {
            SelectedNode.Checked = true;
        }

        private void OnSelectAllClick(object sender, EventArgs e)
        {
            // Only the selected folder is marked as inheriting and relabelled, and then its whole
            // subtree is checked.
            Folder folder = SelectedNode.Tag as Folder;
            folder.SyncAllSubFolders = true;
            DisplayNode(SelectedNode, folder);
            SelectAllNodes(SelectedNode);
        }
       
        private void OnPrioritySyncClick( object sender, EventArgs e )
        {
            
            Folder folder = SelectedNode.Tag as Folder;
            // The check state follows priority: turning priority on checks the node, and turning
            // it off unchecks it.
            folder.PrioritySync = !folder.PrioritySync;
            SelectedNode.Checked = folder.PrioritySync;
            DisplayNode( SelectedNode, folder );
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent( )
        {
            this.components = new Container( );
            this.contextMenuStrip1 = new ContextMenuStrip( this.components );
            this.SuspendLayout( );
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size( 61, 4 );
            // 
            // Subscription
            // 
            this.CheckBoxes = true;
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.FullRowSelect = true;
            this.HideSelection = false;
            this.LineColor = Color.Black;
            this.ResumeLayout( false );
        }

        #endregion
    }
}
