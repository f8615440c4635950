/*
 * Edits a folder's access rights through three background operations. FetchAcl loads the rights
 * when the form opens, InheritAcl replaces them with the inherited ones when the inherit box is
 * checked, and SetAcl writes the changes when OK is clicked. Each operation disables the form and
 * shows a marquee until its completion handler, marshalled to the UI thread, re-enables the form.
 * SetPermissions records the fetched list and a rights string for each user as the baseline;
 * OnBtnOkClick compares the edited list against it, so only removed users and changed rights are
 * sent. The m_updating flag stops handlers from treating check changes made by the code as user
 * edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OutlookConnector.Forms;
using Setup.Core;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorCore.Core.Operations;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace DeployOutlookAddIn.Forms
{
    /// <summary>
    /// Edits the access rights (ACL) of a folder on the server.
    /// </summary>
    public class FormFolderRights : Form
    {
        #region Fields

        /// <summary>
        /// Passed on to the user picker when users are added.
        /// </summary>
        private readonly SyncerCore m_syncerCore;
        /// <summary>
        /// Folder whose rights are edited; it also carries the lists of permissions to remove and
        /// to set when SetAcl is started.
        /// </summary>
        private readonly Folder m_folder;

        /// <summary>
        /// Working list shown in the user list box. Check box edits change these objects in place.
        /// </summary>
        private List<UserPermissions> m_permissions = new List<UserPermissions>();
        /// <summary>
        /// Users as fetched, used on OK to find which ones were removed. It holds the same objects
        /// as the working list, so their rights change with every edit; the rights baseline is kept
        /// in m_originalRights instead.
        /// </summary>
        private List<UserPermissions> m_originalPermissions = new List<UserPermissions>();
        /// <summary>
        /// Maps each email to its rights string as fetched. Comparing it with the current
        /// GetRightsString shows which users were changed.
        /// </summary>
        private readonly Dictionary<string, string> m_originalRights = new Dictionary<string, string>();
        /// <summary>
        /// Set when the user unchecks inherit. On OK it puts every listed user into the set list,
        /// changed or not. Each new baseline clears it.
        /// </summary>
        private bool m_breakInheritance;
        /// <summary>
        /// True while the code itself sets check boxes, so their CheckedChanged handlers ignore the
        /// change.
        /// </summary>
        private bool m_updating;

        /// <summary>
        /// Each operation is kept in a field so that its completion handler can read IsValid and
        /// unsubscribe.
        /// </summary>
        private FetchAcl m_fetchAcl;
        private InheritAcl m_inheritAcl;
        private SetAcl m_setAcl;

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbFolder;
        private Label lbUsers;
        private ListBox lbxUsers;
        private FlowLayoutPanel flpUserButtons;
        private Button btnAdd;
        private Button btnRemove;
        private CheckBox cbInherit;
        private TableLayoutPanel tableLayoutPanel2;
        private GroupBox gbItems;
        private FlowLayoutPanel flpItems;
        private CheckBox cbItemsRead;
        private CheckBox cbItemsWrite;
        private CheckBox cbItemsModify;
        private CheckBox cbItemsDelete;
        private CheckBox cbAdminister;
        private GroupBox gbFolders;
        private FlowLayoutPanel flpFolders;
        private CheckBox cbFolderRead;
        private CheckBox cbFolderWrite;
        private CheckBox cbFolderDelete;
        private TableLayoutPanel tableLayoutPanel3;
        private ProgressBar progressBar;
        private Button btnOk;
        private Button btnCancel;

        #endregion

        #region Constructors

        /// <summary>
        /// m_folder must be assigned before Localize, which puts the folder's display name in the
        /// heading.
        /// </summary>
        public FormFolderRights(SyncerCore syncerCore, Folder folder)
        {
            m_syncerCore = syncerCore;
            m_folder = folder;
            InitializeComponent();
            Localize();
            this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
        }

        #endregion

        #region Private Methods

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText("MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText("AR_CAPTION"));
            lbFolder.Text = Tools.SafeStringFormat(Localizer.Instance.GetText("AR_FOLDER"), m_folder.DisplayName);
            lbUsers.Text = Tools.Colon(Localizer.Instance.GetText("AR_USERS"));
            btnAdd.Text = Tools.Dots(Localizer.Instance.GetText("AR_BTN_ADD"));
            btnRemove.Text = Localizer.Instance.GetText("AR_BTN_REMOVE");
            cbInherit.Text = Localizer.Instance.GetText("AR_INHERIT");
            gbItems.Text = Localizer.Instance.GetText("AR_GB_ITEMS");
            cbItemsRead.Text = Localizer.Instance.GetText("AR_CB_READ");
            cbItemsWrite.Text = Localizer.Instance.GetText("AR_CB_WRITE");
            cbItemsModify.Text = Localizer.Instance.GetText("AR_CB_MODIFY");
            cbItemsDelete.Text = Localizer.Instance.GetText("AR_CB_DELETE");
            cbAdminister.Text = Localizer.Instance.GetText("AR_CB_ADMIN");
            gbFolders.Text = Localizer.Instance.GetText("AR_GB_FOLDERS");
            cbFolderRead.Text = Localizer.Instance.GetText("AR_CBF_READ");
            cbFolderWrite.Text = Localizer.Instance.GetText("AR_CBF_WRITE");
            cbFolderDelete.Text = Localizer.Instance.GetText("AR_CBF_DELETE");
            btnOk.Text = Localizer.Instance.GetText("FRM_BTN_OK");
            btnCancel.Text = Localizer.Instance.GetText("FRM_BTN_CANCEL");
        }

        /// <summary>
        /// Takes the rights read from the server as the starting point.
        /// </summary>
        private void SetPermissions(List<UserPermissions> permissions, bool isInheritted)
        {
            // Copies the list so that later adds and removes leave the caller's list alone; a null
            // list means no users.
            m_permissions = new List<UserPermissions>(permissions ?? new List<UserPermissions>());
            // This second list holds the same user objects, so it tracks membership only, not
            // rights.
            m_originalPermissions = new List<UserPermissions>(m_permissions);
            m_originalRights.Clear();
            foreach (UserPermissions user in m_permissions)
            {
                // Keyed by email, so if two entries share an email, the last one's rights string
                // is kept.
                m_originalRights[user.Email] = user.GetRightsString();
            }
            // Every new baseline, whether from a fetch or an inherit, starts with inheritance
            // unbroken.
            m_breakInheritance = false;

            // Guarded so that setting the box neither starts another InheritAcl nor marks
            // inheritance as broken.
            m_updating = true;
            cbInherit.Checked = isInheritted;
            m_updating = false;

            // Passing null selects the first user, if there is one.
            FillUsers(null);
        }

        /// <summary>
        /// Rebuilds the list box from m_permissions and selects the given user, or the first one
        /// when none is given. With an empty list nothing is selected and the rights boxes end up
        /// disabled.
        /// </summary>
        private void FillUsers(UserPermissions select)
        {
            lbxUsers.BeginUpdate();
            lbxUsers.Items.Clear();
            foreach (UserPermissions user in m_permissions)
            {
                lbxUsers.Items.Add(user);
            }
            lbxUsers.EndUpdate();

            if (select != null)
            {
                lbxUsers.SelectedItem = select;
            }
            else if (lbxUsers.Items.Count > 0)
            {
                lbxUsers.SelectedIndex = 0;
            }
            // Called directly so that the check boxes match the selection after every refill,
            // including the empty case.
            DisplayRights();
        }

        private UserPermissions SelectedUser()
        {
            return lbxUsers.SelectedItem as UserPermissions;
        }

        private void DisplayRights()
        {
            UserPermissions user = SelectedUser();
            // m_updating keeps OnRightCheckedChanged from writing these values back to the user
            // while they are being loaded.
            m_updating = true;
            cbItemsRead.Checked = user != null && user.ItemsRead;
            cbItemsWrite.Checked = user != null && user.ItemsWrite;
            cbItemsModify.Checked = user != null && user.ItemsModify;
            cbItemsDelete.Checked = user != null && user.ItemsDelete;
            cbAdminister.Checked = user != null && user.Administer;
            cbFolderRead.Checked = user != null && user.FolderRead;
            cbFolderWrite.Checked = user != null && user.FolderWrite;
            cbFolderDelete.Checked = user != null && user.FolderDelete;
            m_updating = false;

            // With no selected user, every box is cleared and both groups and Remove are disabled.
            gbItems.Enabled = user != null;
            gbFolders.Enabled = user != null;
            btnRemove.Enabled = user != null;
        }

        private void EnableForm(bool enable)
        {
            // Completion handlers can call this from a worker thread. The call is re-run on the UI
            // thread, and it is dropped while the connector is aborting.
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                Invoke(new Action<bool>(EnableForm), enable);
                return;
            }

            // The marquee shows exactly while the form is disabled. Cancel sits outside
            // tableLayoutPanel1, so it stays usable during an operation.
            progressBar.Visible = !enable;
            tableLayoutPanel1.Enabled = enable;
            btnOk.Enabled = enable;
        }

        private void DisplayError(string message)
        {
            using (FormCustomMessageBox msg = new FormCustomMessageBox(Localizer.Instance.GetText("FRM_ERROR"), message))
            {
                msg.StartPosition = FormStartPosition.CenterParent;
                msg.ShowDialog(this);
            }
        }

        private void CloseForm()
        {
            // Uses the same thread marshalling as EnableForm; it is called after a successful
            // save.
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                Invoke(new Action(CloseForm));
                return;
            }

            Close();
        }

        private bool ContainsUser(string email)
        {
            // Users are matched by email, not by object, so a user picked again in the add dialog
            // is not listed twice.
            return m_permissions.Exists(user => user.Email == email);
        }

        #endregion

        #region Operations

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The form stays disabled until OnFetchAclCompleted re-enables it.
            EnableForm(false);
            m_fetchAcl = new FetchAcl(m_folder);
            // The handler is attached before Start, so a fast completion is not missed.
            m_fetchAcl.OperationCompleted += OnFetchAclCompleted;
            m_fetchAcl.Start();
        }

        private void OnFetchAclCompleted(object sender, ThreadOperationCompletedEventArgs e)
        {
            // The form may have been closed while the fetch was running.
            if (IsDisposed)
            {
                return;
            }
            // Re-posts itself to the UI thread, unless the connector is aborting.
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                Invoke(new Action<object, ThreadOperationCompletedEventArgs>(OnFetchAclCompleted), sender, e);
                return;
            }

            // Unsubscribes once the result is handled, since the operation is not reused.
            m_fetchAcl.OperationCompleted -= OnFetchAclCompleted;
            EnableForm(true);

            AclFetchEventArgs args = e as AclFetchEventArgs;
            // On failure an error is shown and the lists stay empty; the user can still add users
            // and press OK.
            if (m_fetchAcl.IsValid && args != null)
            {
                SetPermissions(args.Permissions, args.IsInheritted);
            }
            else
            {
                DisplayError(Localizer.Instance.GetText("AR_UNABLE_TO_FETCH"));
            }
        }

        private void OnInheritAclCompleted(object sender, ThreadOperationCompletedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                Invoke(new Action<object, ThreadOperationCompletedEventArgs>(OnInheritAclCompleted), sender, e);
                return;
            }

            m_inheritAcl.OperationCompleted -= OnInheritAclCompleted;
            EnableForm(true);

            // On success the inherited rights replace the whole working list and become the new
            // baseline.
            AclFetchEventArgs args = e as AclFetchEventArgs;
            if (m_inheritAcl.IsValid && args != null)
            {
                SetPermissions(args.Permissions, args.IsInheritted);
            }
            else
            {
                // On failure the inherit box is unchecked again without running its handler, so
                // m_breakInheritance keeps its previous value.
                m_updating = true;
                cbInherit.Checked = false;
                m_updating = false;
                DisplayError(Localizer.Instance.GetText("AR_UNABLE_TO_SET"));
            }
        }

        private void OnSetAclCompleted(object sender, ThreadOperationCompletedEventArgs e)
        {
            // Unlike the other handlers, this one also unsubscribes when the form is already
            // disposed.
            if (IsDisposed)
            {
                m_setAcl.OperationCompleted -= OnSetAclCompleted;
                return;
            }
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting)
                {
                    return;
                }
                Invoke(new Action<object, ThreadOperationCompletedEventArgs>(OnSetAclCompleted), sender, e);
                return;
            }

            m_setAcl.OperationCompleted -= OnSetAclCompleted;

            // Success closes the form with OK. Failure re-enables it and keeps the edits, so the
            // user can try again or cancel.
            if (m_setAcl.IsValid)
            {
                DialogResult = DialogResult.OK;
                CloseForm();
            }
            else
            {
                EnableForm(true);
                DisplayError(Localizer.Instance.GetText("AR_UNABLE_TO_SET"));
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Lists each user by display name. This needs FormattingEnabled, which the designer code
        /// sets.
        /// </summary>
        private void OnLbxUsersFormat(object sender, ListControlConvertEventArgs e)
        {
            UserPermissions user = e.ListItem as UserPermissions;
            if (user != null)
            {
                e.Value = user.DisplayName;
            }
        }

        private void OnLbxUsersSelectedIndexChanged(object sender, EventArgs e)
        {
            DisplayRights();
        }

        /// <summary>
        /// All eight boxes share this handler. It copies every box into the selected user at once,
        /// so the user object always matches the boxes.
        /// </summary>
        private void OnRightCheckedChanged(object sender, EventArgs e)
        {
            UserPermissions user = SelectedUser();
            if (m_updating || user == null)
            {
                return;
            }

            user.ItemsRead = cbItemsRead.Checked;
            user.ItemsWrite = cbItemsWrite.Checked;
            user.ItemsModify = cbItemsModify.Checked;
            user.ItemsDelete = cbItemsDelete.Checked;
            user.Administer = cbAdminister.Checked;
            user.FolderRead = cbFolderRead.Checked;
            user.FolderWrite = cbFolderWrite.Checked;
            user.FolderDelete = cbFolderDelete.Checked;
        }

        private void OnCbInheritCheckedChanged(object sender, EventArgs e)
        {
            if (m_updating)
            {
                return;
            }

            if (cbInherit.Checked)
            {
                // the server drops the folder's own rights and reports the inherited ones
                EnableForm(false);
                // The result arrives in OnInheritAclCompleted, which resets the baseline or
                // unchecks the box again.
                m_inheritAcl = new InheritAcl(m_folder);
                m_inheritAcl.OperationCompleted += OnInheritAclCompleted;
                m_inheritAcl.Start();
            }
            else
            {
                // Unchecking does not contact the server; it only makes OK send the rights of
                // every listed user.
                m_breakInheritance = true;
            }
        }

        private void OnBtnAddClick(object sender, EventArgs e)
        {
            using (FormSelectUsers form = new FormSelectUsers(m_syncerCore, FormSelectUsers.SelectType.FolderRights))
            {
                form.ShowDialog(this);
                // SafeDialogResult, not the return value of ShowDialog, decides whether the
                // selection is used.
                if (form.SafeDialogResult != DialogResult.OK)
                {
                    return;
                }

                UserPermissions last = null;
                foreach (UserPermissions user in form.Selection)
                {
                    // Users already listed under the same email are skipped. The last new user is
                    // selected, or the first in the list when none was new.
                    if (!ContainsUser(user.Email))
                    {
                        m_permissions.Add(user);
                        last = user;
                    }
                }
                FillUsers(last);
            }
        }

        private void OnBtnRemoveClick(object sender, EventArgs e)
        {
            UserPermissions user = SelectedUser();
            if (user != null)
            {
                // Only the working list changes here; the removal on the server is worked out when
                // OK is clicked.
                m_permissions.Remove(user);
                FillUsers(null);
            }
        }

        private void OnBtnOkClick(object sender, EventArgs e)
        {
            List<UserPermissions> toRemove = new List<UserPermissions>();
            foreach (UserPermissions user in m_originalPermissions)
            {
                // Removed users are those that were fetched but are no longer listed, matched by
                // email.
                if (!ContainsUser(user.Email))
                {
                    toRemove.Add(user);
                }
            }

            List<UserPermissions> toSet = new List<UserPermissions>();
            foreach (UserPermissions user in m_permissions)
            {
                string original;
                // A user is sent when inheritance was broken, when the user has no baseline entry
                // (newly added), or when the rights string differs. For example, a user ticked and
                // then unticked back to the fetched rights gives the same string and is not sent.
                if (m_breakInheritance || !m_originalRights.TryGetValue(user.Email, out original) || original != user.GetRightsString())
                {
                    toSet.Add(user);
                }
            }

            // When nothing changed, the form closes with OK without calling the server.
            if (toRemove.Count == 0 && toSet.Count == 0)
            {
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            // The computed changes are stored on the folder before SetAcl is created for it.
            m_folder.PermissionsToRemove = toRemove;
            m_folder.PermissionsToSet = toSet;

            EnableForm(false);
            m_setAcl = new SetAcl(m_folder);
            m_setAcl.OperationCompleted += OnSetAclCompleted;
            m_setAcl.Start();
        }

        private void OnBtnCancelClick(object sender, EventArgs e)
        {
            // Closes without writing anything to the server.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both rights groups and Remove start disabled until DisplayRights finds a selected user.
        /// OK is the AcceptButton, so Enter runs OnBtnOkClick.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lbFolder = new Label();
            this.lbUsers = new Label();
            this.lbxUsers = new ListBox();
            this.flpUserButtons = new FlowLayoutPanel();
            this.btnAdd = new Button();
            this.btnRemove = new Button();
            this.cbInherit = new CheckBox();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.gbItems = new GroupBox();
            this.flpItems = new FlowLayoutPanel();
            this.cbItemsRead = new CheckBox();
            this.cbItemsWrite = new CheckBox();
            this.cbItemsModify = new CheckBox();
            this.cbItemsDelete = new CheckBox();
            this.cbAdminister = new CheckBox();
            this.gbFolders = new GroupBox();
            this.flpFolders = new FlowLayoutPanel();
            this.cbFolderRead = new CheckBox();
            this.cbFolderWrite = new CheckBox();
            this.cbFolderDelete = new CheckBox();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.progressBar = new ProgressBar();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.flpUserButtons.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.gbItems.SuspendLayout();
            this.flpItems.SuspendLayout();
            this.gbFolders.SuspendLayout();
            this.flpFolders.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.Controls.Add(this.lbFolder, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbUsers, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lbxUsers, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.flpUserButtons, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.cbInherit, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 4);
            this.tableLayoutPanel1.SetColumnSpan(this.lbFolder, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.lbUsers, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.cbInherit, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.tableLayoutPanel2, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(6);
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 150F));
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lbFolder
            // 
            this.lbFolder.AutoSize = true;
            this.lbFolder.Font = new Font(this.Font, FontStyle.Bold);
            this.lbFolder.Margin = new Padding(3, 3, 3, 6);
            this.lbFolder.Name = "lbFolder";
            this.lbFolder.TabIndex = 0;
            // 
            // lbUsers
            // 
            this.lbUsers.AutoSize = true;
            this.lbUsers.Margin = new Padding(3);
            this.lbUsers.Name = "lbUsers";
            this.lbUsers.TabIndex = 1;
            // 
            // lbxUsers
            // 
            this.lbxUsers.Dock = DockStyle.Fill;
            this.lbxUsers.FormattingEnabled = true;
            this.lbxUsers.IntegralHeight = false;
            this.lbxUsers.Name = "lbxUsers";
            this.lbxUsers.TabIndex = 2;
            this.lbxUsers.Format += new ListControlConvertEventHandler(this.OnLbxUsersFormat);
            this.lbxUsers.SelectedIndexChanged += new EventHandler(this.OnLbxUsersSelectedIndexChanged);
            // 
            // flpUserButtons
            // 
            this.flpUserButtons.AutoSize = true;
            this.flpUserButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flpUserButtons.Controls.Add(this.btnAdd);
            this.flpUserButtons.Controls.Add(this.btnRemove);
            this.flpUserButtons.FlowDirection = FlowDirection.TopDown;
            this.flpUserButtons.Margin = new Padding(0);
            this.flpUserButtons.Name = "flpUserButtons";
            this.flpUserButtons.TabIndex = 3;
            // 
            // btnAdd
            // 
            this.btnAdd.AutoSize = true;
            this.btnAdd.MinimumSize = new Size(100, 23);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.TabIndex = 0;
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new EventHandler(this.OnBtnAddClick);
            // 
            // btnRemove
            // 
            this.btnRemove.AutoSize = true;
            this.btnRemove.Enabled = false;
            this.btnRemove.MinimumSize = new Size(100, 23);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.TabIndex = 1;
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler(this.OnBtnRemoveClick);
            // 
            // cbInherit
            // 
            this.cbInherit.AutoSize = true;
            this.cbInherit.Margin = new Padding(3, 6, 3, 3);
            this.cbInherit.Name = "cbInherit";
            this.cbInherit.TabIndex = 4;
            this.cbInherit.UseVisualStyleBackColor = true;
            this.cbInherit.CheckedChanged += new EventHandler(this.OnCbInheritCheckedChanged);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.gbItems, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.gbFolders, 1, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Margin = new Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.TabIndex = 5;
            // 
            // gbItems
            // 
            this.gbItems.Controls.Add(this.flpItems);
            this.gbItems.Dock = DockStyle.Fill;
            this.gbItems.Enabled = false;
            this.gbItems.Name = "gbItems";
            this.gbItems.TabIndex = 0;
            this.gbItems.TabStop = false;
            // 
            // flpItems
            // 
            this.flpItems.Controls.Add(this.cbItemsRead);
            this.flpItems.Controls.Add(this.cbItemsWrite);
            this.flpItems.Controls.Add(this.cbItemsModify);
            this.flpItems.Controls.Add(this.cbItemsDelete);
            this.flpItems.Controls.Add(this.cbAdminister);
            this.flpItems.Dock = DockStyle.Fill;
            this.flpItems.FlowDirection = FlowDirection.TopDown;
            this.flpItems.Name = "flpItems";
            this.flpItems.TabIndex = 0;
            // 
            // cbItemsRead
            // 
            this.cbItemsRead.AutoSize = true;
            this.cbItemsRead.Name = "cbItemsRead";
            this.cbItemsRead.TabIndex = 0;
            this.cbItemsRead.UseVisualStyleBackColor = true;
            this.cbItemsRead.CheckedChanged += new EventHandler(this.OnRightCheckedChanged);
            // 
            // cbItemsWrite
            // 
            this.cbItemsWrite.AutoSize = true;
            this.cbItemsWrite.Name = "cbItemsWrite";
            this.cbItemsWrite.TabIndex = 1;
            this.cbItemsWrite.UseVisualStyleBackColor = true;
            this.cbItemsWrite.CheckedChanged += new EventHandler(this.OnRightCheckedChanged);
            // 
            // cbItemsModify
            // 
            this.cbItemsModify.AutoSize = true;
            this.cbItemsModify.Name = "cbItemsModify";
            this.cbItemsModify.TabIndex = 2;
            this.cbItemsModify.UseVisualStyleBackColor = true;
            this.cbItemsModify.CheckedChanged += new EventHandler(this.OnRightCheckedChanged);
            // 
            // cbItemsDelete
            // 
            this.cbItemsDelete.AutoSize = true;
            this.cbItemsDelete.Name = "cbItemsDelete";
            this.cbItemsDelete.TabIndex = 3;
            this.cbItemsDelete.UseVisualStyleBackColor = true;
            this.cbItemsDelete.CheckedChanged += new EventHandler(this.OnRightCheckedChanged);
            // 
            // cbAdminister
            // 
            this.cbAdminister.AutoSize = true;
            this.cbAdminister.Name = "cbAdminister";
            this.cbAdminister.TabIndex = 4;
            this.cbAdminister.UseVisualStyleBackColor = true;
            this.cbAdminister.CheckedChanged += new EventHandler(this.OnRightCheckedChanged);
            // 
            // gbFolders
            // 
            this.gbFolders.Controls.Add(this.flpFolders);
            this.gbFolders.Dock = DockStyle.Fill;
            this.gbFolders.Enabled = false;
            this.gbFolders.Name = "gbFolders";
            this.gbFolders.TabIndex = 1;
            this.gbFolders.TabStop = false;
            // 
            // flpFolders
            // 
            this.flpFolders.Controls.Add(this.cbFolderRead);
            this.flpFolders.Controls.Add(this.cbFolderWrite);
            this.flpFolders.Controls.Add(this.cbFolderDelete);
            this.flpFolders.Dock = DockStyle.Fill;
            this.flpFolders.FlowDirection = FlowDirection.TopDown;
            this.flpFolders.Name = "flpFolders";
            this.flpFolders.TabIndex = 0;
            // 
            // cbFolderRead
            // 
            this.cbFolderRead.AutoSize = true;
            this.cbFolderRead.Name = "cbFolderRead";
            this.cbFolderRead.TabIndex = 0;
            this.cbFolderRead.UseVisualStyleBackColor = true;
            this.cbFolderRead.CheckedChanged += new EventHandler(this.OnRightCheckedChanged);
            // 
            // cbFolderWrite
            // 
            this.cbFolderWrite.AutoSize = true;
            this.cbFolderWrite.Name = "cbFolderWrite";
            this.cbFolderWrite.TabIndex = 1;
            this.cbFolderWrite.UseVisualStyleBackColor = true;
            this.cbFolderWrite.CheckedChanged += new EventHandler(this.OnRightCheckedChanged);
            // 
            // cbFolderDelete
            // 
            this.cbFolderDelete.AutoSize = true;
            this.cbFolderDelete.Name = "cbFolderDelete";
            this.cbFolderDelete.TabIndex = 2;
            this.cbFolderDelete.UseVisualStyleBackColor = true;
            this.cbFolderDelete.CheckedChanged += new EventHandler(this.OnRightCheckedChanged);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 3;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            this.tableLayoutPanel3.Controls.Add(this.progressBar, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.btnOk, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.btnCancel, 2, 0);
            this.tableLayoutPanel3.Dock = DockStyle.Bottom;
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.Padding = new Padding(6, 0, 6, 6);
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new Size(420, 36);
            this.tableLayoutPanel3.TabIndex = 1;
            // 
            // progressBar
            // 
            this.progressBar.Dock = DockStyle.Top;
            this.progressBar.Name = "progressBar";
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 0;
            this.progressBar.Visible = false;
            // 
            // btnOk
            // 
            this.btnOk.Dock = DockStyle.Top;
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 1;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.OnBtnOkClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Dock = DockStyle.Top;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 2;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.OnBtnCancelClick);
            // 
            // FormFolderRights
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(420, 440);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.tableLayoutPanel3);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(400, 420);
            this.Name = "FormFolderRights";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormFolderRights";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flpUserButtons.ResumeLayout(false);
            this.flpUserButtons.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.gbItems.ResumeLayout(false);
            this.gbItems.PerformLayout();
            this.flpItems.ResumeLayout(false);
            this.flpItems.PerformLayout();
            this.gbFolders.ResumeLayout(false);
            this.gbFolders.PerformLayout();
            this.flpFolders.ResumeLayout(false);
            this.flpFolders.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
