/*
 * Lets the user build a list of people by typing into a comma/semicolon separated text box, by
 * picking names from fetched contact lists shown in a tree, or by picking from the Redemption
 * address book dialog, and turns that text into UserPermissions objects. On load the form disables
 * itself and starts a GetAclContacts background operation; its completion handler stores the
 * subscribed and suggested lists, merges them into a lookup list and fills the tree. Pressing OK
 * parses the text; in FolderRights mode the form closes at once, while in SharedAccount mode a
 * SubscribeContact operation runs first and the form closes only if it succeeds. The helpers that
 * touch controls check InvokeRequired, marshal through Invoke, and drop the call when
 * ConnectorSettings reports an abort. Callers read Selection and SafeDialogResult after the form
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DeployOutlookAddIn.Core.Images;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Threads;
using Zaltavex.OutlookConnectorAddIn.Sessions;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorCore.Core.Operations;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorDefs.Objects;
using Zaltavex.OutlookConnectorStorage;
using Redemption;
using Setup.Core;

namespace OutlookConnector.Forms
{
    public partial class FormSelectUsers : Form
    {
        /// <summary>
        /// Static, so it is shared by every instance of the form; it holds the latest search box
        /// text and is written only by OnSearchedTextChanged.
        /// </summary>
        private static string m_currentText = string.Empty;
        private static readonly Regex RgxEmail = new Regex("(?<EMAIL>[^ ]+?@[^ ]+)");
        private static readonly Regex RgxDomain = new Regex(@"(?<DOMAIN>\[[^[]+\])");
        private static readonly Regex RgxSelection = new Regex("(?<FIRST>[^ /]*)( |/)?(?<SECOND>.*)");

        /// <summary>
        /// Keeps the fetch in OnLoad from starting more than once per form instance.
        /// </summary>
        private bool m_loaded;

        /// <summary>
        /// Rebuilt from scratch by every ParseSelection call and handed out directly through
        /// Selection.
        /// </summary>
        private readonly List<UserPermissions> m_selection = new List<UserPermissions>();
        /// <summary>
        /// Both lists start empty so the tree and search have something to enumerate before the
        /// fetch completes; they are replaced with the fetched lists, and m_subscribed becomes null
        /// in SharedAccount mode.
        /// </summary>
        private List<UserPermissions> m_suggested = new List<UserPermissions>();
        private List<UserPermissions> m_subscribed = new List<UserPermissions>();
        /// <summary>
        /// Union of subscribed and suggested contacts, used by AddPermission to reuse an existing
        /// UserPermissions when a typed address matches one; it is only ever appended to.
        /// </summary>
        private readonly List<UserPermissions> m_allList = new List<UserPermissions>();

        private SelectType m_selectType;

        private SyncerCore m_syncerCore;

        /// <summary>
        /// Combo index that the tree was last built for; DisplayTreeView compares against it to
        /// avoid rebuilding when nothing changed.
        /// </summary>
        private int m_currentSelection;
        /// <summary>
        /// The list the tree currently shows and the search box filters; it is null for the
        /// Subscribed index in SharedAccount mode, which makes the search do nothing.
        /// </summary>
        private List<UserPermissions> m_currentList;
        private GetAclContacts m_fetchAclOperation;
        private SubscribeContact m_subscribeContactOperation;


        public List<UserPermissions> Selection
        {
            get { return m_selection; }
        }

        /// <summary>
        /// Set before each CloseForm call in this class; if the window is closed any other way it
        /// keeps its default value of DialogResult.None.
        /// </summary>
        public DialogResult SafeDialogResult { get; private set; }

        /// <summary>
        /// Defaults to FolderRights mode.
        /// </summary>
        public FormSelectUsers(SyncerCore syncerCore)
            : this(syncerCore, SelectType.FolderRights)
        {
            
        }

        public FormSelectUsers(SyncerCore syncerCore, SelectType selectType)
        {
            InitializeComponent();
            
            m_selectType = selectType;
            // Suggested is index 0, which matches the field's default, so the change event fired
            // here does not rebuild the tree.
            cbSelectSuggestion.SelectedIndex = (int) CurrentSelection.Suggested;
            m_currentSelection = (int)CurrentSelection.Suggested;
            m_syncerCore = syncerCore;

            // Overwrites the designer's English captions with localized texts.
            Localize();

            this.Icon = ImageProvider.GetSyncIcon(ImageProvider.SyncIcon.Form);
        }

        private enum CurrentSelection
        {
            Suggested,
            Subscribed,
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!m_loaded)
            {
                // Disables the form and shows the marquee bar until OnFetchAclOperationCompleted
                // re-enables it.
                EnableForm(false);
                m_fetchAclOperation = null;
                // SharedAccount gets only the Suggested entry, so Subscribed cannot be chosen;
                // FolderRights gets both. Clearing the items drops the current selection, so
                // Suggested is selected again afterwards.
                switch (m_selectType)
                {
                    case SelectType.SharedAccount:
                        cbSelectSuggestion.Items.Clear();
                        cbSelectSuggestion.Items.Add(Localizer.Instance.GetText("FRM_SUGGESTED"));
                        m_fetchAclOperation = new GetAclContacts(false);
                        cbSelectSuggestion.SelectedIndex = (int) CurrentSelection.Suggested;
                        break;
                    case SelectType.FolderRights:
                        cbSelectSuggestion.Items.Clear();
                        cbSelectSuggestion.Items.Add(Localizer.Instance.GetText("FRM_SUGGESTED"));
                        cbSelectSuggestion.Items.Add(Localizer.Instance.GetText("FRM_SUBSCRIBED"));
                        m_fetchAclOperation = new GetAclContacts(true);
                        cbSelectSuggestion.SelectedIndex = (int) CurrentSelection.Suggested;
                        break;
                }

                // The handler is attached before Start so a completion cannot happen before anyone
                // is listening.
                m_fetchAclOperation.OperationCompleted += OnFetchAclOperationCompleted;
                m_fetchAclOperation.Start();

                m_loaded = true;
            }
        }

        private void OnFetchAclOperationCompleted(object sender, ThreadOperationCompletedEventArgs e)
        {
            // The handler detaches itself, so later completions of the same operation are not
            // processed.
            m_fetchAclOperation.OperationCompleted -= OnFetchAclOperationCompleted;

            if (m_fetchAclOperation.IsValid)
            {
                EnableForm(true);

                // Item1 holds the subscribed contacts and Item2 the suggested ones. If the
                // arguments are not AclEventArgs or carry no contacts, the lists keep their
                // previous values and the tree is still refreshed.
                var args = e as AclEventArgs;
                if (args != null && args.Contacts != null)
                {
                    switch (m_selectType)
                    {
                        case SelectType.SharedAccount:
                            m_subscribed = null;
                            break;
                        case SelectType.FolderRights:
                            m_subscribed = args.Contacts.Item1;
                            break;
                    }
                    m_suggested = args.Contacts.Item2;
                }

                AddFoundContacts();
            }
            else
            {
                // On failure the lists stay as they were, so the user can still type addresses by
                // hand.
                DisplayError(Localizer.Instance.GetText("FRM_UNABLE_TO_FETCH_ACL"));
                EnableForm(true);
            }
        }

        private void Localize()
        {
            Text = string.Format("{0} {1}", Localizer.Instance.GetText(@"MAIN_SYNC_WINDOWCAPTION"), Localizer.Instance.GetText(@"FRM_SELECT"));
            lbSearchBox.Text = Tools.Colon(Localizer.Instance.GetText(@"FRM_SELECT_SEARCHBOX"));
            lbSelected.Text = Tools.Colon(Localizer.Instance.GetText(@"FRM_SELECT_SELECTED"));
            
            btnOk.Text = Localizer.Instance.GetText(@"FRM_BTN_OK");
            btnSelect.Text = Localizer.Instance.GetText(@"FRM_BTN_SELECT");
            btnCancel.Text = Localizer.Instance.GetText(@"FRM_BTN_CANCEL");
            btnSelectFromAddressBook.Text = Localizer.Instance.GetText(@"FRM_SELECT_ADDRESS_BOOK");
        }

        private void AddFoundContacts()
        {
            if (InvokeRequired)
            {
                // While aborting, the call is dropped instead of blocking on the UI thread.
                if (ConnectorSettings.Instance.IsAborting) return;

                Invoke(new Action(AddFoundContacts));
                return;
            }

            if (m_subscribed != null)
            {
                m_allList.AddRange(m_subscribed);
            }
            if (m_suggested != null)
            {
                m_allList.AddRange(m_suggested);
            }
            // Forces a rebuild even though the combo index has not changed since the constructor.
            DisplayTreeView(true);
            EnableForm(true);
        }

        private static bool GroupIsDomain(string group)
        {
            return group.StartsWith("[") && group.EndsWith("]") && !group.Contains('@');
        }

        private void DisplayTreeView()
        {
            DisplayTreeView(false);
        }

        private void DisplayTreeView(bool force)
        {
            // A combo index matching neither case, such as -1, clears the tree, keeps the old
            // m_currentList and then rebuilds the tree from it.
            if (force || m_currentSelection != cbSelectSuggestion.SelectedIndex)
            {
                tvSearchResult.Nodes.Clear();

                switch (cbSelectSuggestion.SelectedIndex)
                {
                    case (int)CurrentSelection.Suggested:
                        m_currentList = m_suggested;
                        break;

                    case (int)CurrentSelection.Subscribed:
                        m_currentList = m_subscribed;
                        break;
                }

                m_currentSelection = cbSelectSuggestion.SelectedIndex;

                if (m_currentList != null)
                {
                    foreach (var user in m_currentList)
                    {
                        // The node text is what Select and double-click copy into the selection
                        // box.
                        tvSearchResult.Nodes.Add(new TreeNode(user.DisplayName) { Tag = user});
                    }
                }
            }
        }

        private void tvUsers_MouseDown(object sender, MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Selects the node under the pointer on any mouse button; clicking empty space sets
            // the selection to null, so Select then does nothing.
            tvSearchResult.SelectedNode = tvSearchResult.GetNodeAt(e.X, e.Y);
        }

        private List<Subscription> CreateSubscriptions(List<UserPermissions> permissions)
        {
            // One Subscription per entry, built from its Email with null as the second argument.
            return permissions.ConvertAll(x => new Subscription(x.Email, null));
        }

        private void OnBtnOkClick(object sender, EventArgs e)
        {
            // A parse failure shows a message and leaves the form open with the text unchanged for
            // editing.
            if (ParseSelection())
            {
                if (m_selection.Count > 0)
                {
                    switch (m_selectType)
                    {
                        case SelectType.SharedAccount:
                            // The form stays disabled until the subscribe operation completes, and
                            // that handler closes it or reports the error.
                            m_subscribeContactOperation = new SubscribeContact(CreateSubscriptions(m_selection), false, true);
                            m_subscribeContactOperation.OperationCompleted += m_subscribeContactOperation_OperationCompleted;
                            m_subscribeContactOperation.Start();

                            EnableForm(false);
                            break;
                        case SelectType.FolderRights:
                            SafeDialogResult = DialogResult.OK;
                            CloseForm();
                            break;
                    }
                }
                else
                {
                    // An empty selection closes the form with Ignore rather than OK, so callers
                    // can tell "nothing chosen" apart from a cancel.
                    SafeDialogResult = DialogResult.Ignore;
                    CloseForm();
                }
            }
            else
            {
                using (FormCustomMessageBox msg = new FormCustomMessageBox(Localizer.Instance.GetText("FRM_ERROR"), Localizer.Instance.GetText(@"FRM_CANNOT_PARSE")))
                {
                    msg.ShowDialog();
                }
            }
        }

        void m_subscribeContactOperation_OperationCompleted(object sender, ThreadOperationCompletedEventArgs e)
        {
            m_subscribeContactOperation.OperationCompleted -= m_subscribeContactOperation_OperationCompleted;

            var args = e as SubscribeEventArgs;
            // On failure the form is re-enabled and left open so the user can change the selection
            // and retry.
            if (!args.Success)
            {
                DisplayError(Localizer.Instance.GetText("FRM_UNABLE_TO_SHARE"));
                EnableForm(true);
                return;
            }

            SafeDialogResult = DialogResult.OK;
            EnableForm(true);
            CloseForm();
        }

        private void CloseForm()
        {
            if (InvokeRequired)
            {
                // While aborting, the form is not closed at all.
                if (ConnectorSettings.Instance.IsAborting) return;

                Invoke(new Action(CloseForm));
                return;
            }

            Close();
        }

        private void DisplayError(string message)
        {
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting) return;

                Invoke(new Action<string>(DisplayError), message);
                return;
            }

            using (FormCustomMessageBox msg = new FormCustomMessageBox(Localizer.Instance.GetText("FRM_ERROR"), message))
            {
                msg.StartPosition = FormStartPosition.CenterParent;
                msg.ShowDialog();
            }
        }

        private void EnableForm(bool enable)
        {
            if (InvokeRequired)
            {
                if (ConnectorSettings.Instance.IsAborting) return;

                Invoke(new Action<bool>(EnableForm), enable);
                return;
            }

            // The progress bar is visible exactly while the form is disabled.
            progressBar.Visible = !enable;
            Enabled = enable;
        }

        /// <summary>
        /// FIRST is tested before SECOND, so "[corp] [sales]" yields "[corp]".
        /// </summary>
        private bool IsDomain(string first, string second, out string domain)
        {
            bool returnValue = false;
            domain = null;

            if (GroupIsDomain(first))
            {
                domain = first;
                returnValue = true;
            }
            else if (GroupIsDomain(second))
            {
                domain = second;
                returnValue = true;
            }

            return returnValue;
        }

        private bool IsEmail(string first, string second, out string email)
        {
            bool returnValue = false;
            email = null;

            if (RgxEmail.IsMatch(first))
            {
                email = first.Trim('<', '>');
                returnValue = true;
            }
            else if (RgxEmail.IsMatch(second))
            {
                email = second.Trim('<', '>');
                returnValue = true;
            }

            return returnValue;
        }

        private bool IsAnyone(string permission)
        {
            // Accepts the localized label or the literal "anyone", compared with exact case; both
            // are stored as "anyone".
            return permission == Localizer.Instance.GetText("AR_ANYONE") || permission == "anyone";
        }

        private void AddPermission(string permissionEmail)
        {
            // Matches on exact Email text against the fetched contacts, otherwise creates a new
            // entry; nothing removes duplicates, so an address typed twice is added twice.
            var perms = m_allList.Find(permission => permission.Email == permissionEmail) ??
                        new UserPermissions(permissionEmail);
            m_selection.Add(perms);
        }

        private bool ParseSelection()
        {
            bool returnValue = true;

            try
            {
                m_selection.Clear();
                string[] permissions = tbSelection.Text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var perm in permissions)
                {
                    // RemoveEmptyEntries drops only empty strings; this check also skips the
                    // single space left after the trailing ", " that AddContactToSelection
                    // appends.
                    if (perm != string.Empty && perm != " ")
                    {
                        string permission = perm.Trim(' ', '\r', '\n');
                        
                        if (IsAnyone(permission))
                        {
                            AddPermission("anyone");
                            continue;
                        }

                        Match match = RgxSelection.Match(permission);
                        if (match.Success)
                        {
                            string first = match.Groups["FIRST"].Value.Trim(' ', '\r', '\n');
                            string second = match.Groups["SECOND"].Value.Trim(' ', '\r', '\n');
                            string domain;

                            if (IsDomain(first, second, out domain))
                            {
                                AddPermission(domain);
                                continue;
                            }

                            string email;
                            if (IsEmail(first, second, out email))
                            {
                                AddPermission(email);
                                continue;
                            }
                        }

                        // The first unrecognised entry stops the loop and returns false; entries
                        // added before it stay in m_selection.
                        returnValue = false;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while parsing is reported as a parse failure.
                returnValue = false;
            }

            return returnValue;
        }

        private void OnBtnCancelClick(object sender, EventArgs e)
        {
            SafeDialogResult = DialogResult.Cancel;
            CloseForm();
        }

        private void OnSearchedTextChanged(object sender, EventArgs e)
        {
            m_currentText = tbSearchBox.Text;

            if (m_currentList != null)
            {
                // String.Contains is an ordinal, case-sensitive substring test, so "ann" does not
                // find "Ann Lee".
                var finded = m_currentList.FindAll(user => user.DisplayName.Contains(m_currentText));
                tvSearchResult.Nodes.Clear();

                if (finded != null)
                {
                    foreach (var user in finded)
                    {
                        tvSearchResult.Nodes.Add(new TreeNode(user.DisplayName) { Tag = user });
                    }
                }
            }
        }

        private static bool ContainsSearchString(string s)
        {
            if (s.Contains(m_currentText)) return true;

            return false;
        }

        private void OnBtnSelectClick(object sender, EventArgs e)
        {
            if (tvSearchResult.SelectedNode != null)
            {
                AddContactToSelection();
            }
        }

        private void AddContactToSelection()
        {
            AddContactToSelection(tvSearchResult.SelectedNode.Text);
        }

        private void AddContactToSelection(string contact)
        {
            if (!string.IsNullOrEmpty(tbSelection.Text) && !tbSelection.Text.EndsWith(", ") &&
                !tbSelection.Text.EndsWith(","))
            {
                tbSelection.AppendText(", ");
            }
            tbSelection.AppendText(string.Format("{0}, ", contact));
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            DisplayTreeView();
        }

        private void OnNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (tvSearchResult.SelectedNode != null)
            {
                AddContactToSelection();
            }
        }

        private string FormatContactFromAddressBook(RDOAddressEntry entry)
        {
            string name = string.Empty;
            string lastName = string.Empty;
            string firstName = string.Empty;

            if ((!string.IsNullOrEmpty(firstName = entry.FirstName)) || (!string.IsNullOrEmpty(lastName = entry.LastName)))
            {
                if (string.IsNullOrEmpty(firstName))
                {
                    name = string.Format("\"{0}\"", lastName);
                }
                else if (string.IsNullOrEmpty(lastName))
                {
                    name = string.Format("\"{0}\"", firstName);
                }
                else
                {
                    name = string.Format("\"{0} {1}\"", firstName, lastName);
                }
            }
            return string.Format("{0}{1}{2}", entry.Address, name == string.Empty ? "" : " ", name);
        }

        private void AddAddressBookMember(RDOAddressEntry entry)
        {
            AddContactToSelection(FormatContactFromAddressBook(entry));
        }

        private void AddAddressBookDistList(List<int> addedDistLists, RDOAddressEntry entry)
        {
            // Redemption collections are 1-based, hence the loop from 1 to Count inclusive.
            for (int i = 1; i <= entry.Members.Count; i++)
            {
                RDOAddressEntry member = entry.Members[i];
                if (member != null)
                {
                    AddAddressBookContact(addedDistLists, member);
                    // Each member is released only after the recursive call has finished using it.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(member))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(member);
                }
            }
        }

        private void AddAddressBookContact(List<int> addedDistLists, RDOAddressEntry entry)
        {
            // Only SMTP entries and MAPIPDL distribution lists are handled; entries of any other
            // type are ignored.
            if (entry.Type == "SMTP")
            {
                AddContactToSelection(FormatContactFromAddressBook(entry));
            }
            else if(entry.Type == "MAPIPDL")
            {
                // Lists are recorded by hash code before they are expanded, so a list whose hash
                // code was already seen in this pick is skipped; this keeps nested lists from
                // being expanded twice.
                if (!addedDistLists.Contains(entry.GetHashCode()))
                {
                    addedDistLists.Add(entry.GetHashCode());
                    AddAddressBookDistList(addedDistLists, entry);
                }
            }
        }

        private void OnBtnSelectFromAddressBook_Click(object sender, EventArgs e)
        {
            RDOAddressBook addrBook = null;
            RDORecipients recipients = null;

            try
            {
                addrBook = RdoSessionManager.Instance.GetSession().AddressBook;
                // A result that is not RDORecipients gives null, and then nothing is added.
                recipients = addrBook.ShowAddressBook(null, null, null, null, 1, null, null, null, null) as RDORecipients;

                // The record of expanded lists lasts for this one pick only.
                List<int> addedDistLists = new List<int>();

                if (recipients != null)
                {
                    for (int i = 1; i <= recipients.Count; i++)
                    {
                        RDORecipient recipient = recipients[i];
                        if (recipient != null)
                        {
                            RDOAddressEntry entry = recipient.AddressEntry;
                            if (entry != null)
                            {
                                AddAddressBookContact(addedDistLists, entry);
                                if (System.Runtime.InteropServices.Marshal.IsComObject(entry))
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(entry);
                            }
                            if (System.Runtime.InteropServices.Marshal.IsComObject(recipient))
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(recipient);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; any contacts added before the failure stay in the
                // selection box.
                Logger.Instance.WriteLog(string.Format("Unable to open address book, or address book destructed: {0}", ex.Message));
            }
            finally
            {
                // The finally block releases the address book and recipients even when an
                // exception occurred part-way through.
                if (addrBook != null && System.Runtime.InteropServices.Marshal.IsComObject(addrBook))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(addrBook);
                if (recipients != null && System.Runtime.InteropServices.Marshal.IsComObject(recipients))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(recipients);
            }
        }
    }
}
