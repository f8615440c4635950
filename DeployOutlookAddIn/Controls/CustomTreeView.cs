using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DeployOutlookAddIn.Controls
{
    /// <summary>
    /// Tree view whose nodes can hide their check boxes.
    /// </summary>
    public class CustomTreeView : TreeView
    {
        #region Constants

        /// <summary>
        /// These are TreeView message values. The state image index lives in bits 12 to 15 of the
        /// item state, which is what the 0xF000 mask selects.
        /// </summary>
        private const int TVIF_STATE = 0x0008;
        private const int TVIS_STATEIMAGEMASK = 0xF000;
        /// <summary>
        /// This is TV_FIRST plus 63, the Unicode item setter. It matches CharSet.Auto on the
        /// Win32NT platforms that HideCheckBox requires.
        /// </summary>
        private const int TVM_SETITEM = 0x1100 + 63;

        #endregion

        #region Native

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref TVITEM lParam);

        #endregion

        #region Fields

        /// <summary>
        /// Nodes whose check box is hidden.
        /// </summary>
        private readonly List<TreeNode> m_hiddenCheckBoxes = new List<TreeNode>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Hides the check box of the given node; the user can no longer check or uncheck it.
        /// </summary>
        /// <param name="node">Node of this tree.</param>
        public void HideCheckBox(TreeNode node)
        {
            // The list never holds the same node twice, so repeated calls are harmless.
            if (!m_hiddenCheckBoxes.Contains(node))
            {
                m_hiddenCheckBoxes.Add(node);
            }

            // Without a handle the node is only recorded. OnBeforeCheck still blocks the user from
            // toggling it, but the box stays visible until this runs again with a created handle.
            if (IsHandleCreated && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // A state image index of 0 means the node has no state image, so the check box is
                // not drawn.
                TVITEM item = new TVITEM
                {
                    hItem = node.Handle,
                    mask = TVIF_STATE,
                    stateMask = TVIS_STATEIMAGEMASK,
                    state = 0
                };
                SendMessage(Handle, TVM_SETITEM, IntPtr.Zero, ref item);
            }
        }

        /// <summary>
        /// Tells whether the check box of the given node is hidden.
        /// </summary>
        public bool CheckBoxHidden(TreeNode node)
        {
            return m_hiddenCheckBoxes.Contains(node);
        }

        #endregion

        #region Protected Methods

        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            // Unknown marks a change made from code. Only mouse and keyboard toggles of hidden
            // nodes are cancelled, so code can still set Checked on them.
            if (e.Action != TreeViewAction.Unknown && m_hiddenCheckBoxes.Contains(e.Node))
            {
                e.Cancel = true;
            }
            base.OnBeforeCheck(e);
        }

        #endregion
    }
}
