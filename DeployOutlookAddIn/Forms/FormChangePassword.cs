/*
 * Shows a dialog that collects the old password and a new one entered twice, and hands them to a
 * background ChangePassword operation. At construction it parses the server's password rules from
 * ConnectorSettings into a key-to-number map, and fills the "format" group with one row per rule,
 * dropping rules whose value is zero and hiding the whole group when none remain. A click
 * validates the fields, disables the inputs and starts the operation. Its completion handler may
 * arrive off the UI thread, so every UI step marshals through Invoke. On success the user is asked
 * about SMTP before the form closes; callers read NewPassword, PasswordChanged and ChangeSmtp
 * afterwards.
 */
using System;
using System.Windows.Forms;
using Setup.Controls;
using Zaltavex.OutlookConnectorCore.Core.Operations;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorStorage;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Zaltavex.GarviTra.Log;
using DeployOutlookAddIn.Enums;
using OutlookConnector.Forms;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
    public partial class FormChangePassword : Form
    {
        #region Members

        private ChangePassword m_changePasswordAsync;

        /// <summary>
        /// Set when the change is started, so it holds the new text even if the server later
        /// rejects it.
        /// </summary>
        private string m_newPassword;
        private bool m_passwordChanged;
        private bool m_changeSmtp;
        private bool m_isGroupVisible;
        private readonly ChangePasswordFormType m_formType;
        /// <summary>
        /// Stays null when the settings string fails to parse; every reader checks for null or goes
        /// through a caller that does.
        /// </summary>
        private Dictionary<string, int> m_passwordExpiredData;

        public string NewPassword
        {
            get { return m_newPassword; }
        }

        public bool ChangeSmtp
        {
            get { return m_changeSmtp; }
        }

        public bool PasswordChanged
        {
            get { return m_passwordChanged; }
        }
        #endregion

        #region ctors
        public FormChangePassword()
            : this(ChangePasswordFormType.Common)
        { } // FormChangePassword

        /// <summary>
        /// The order matters: the rule map must exist before Localize and EnablePasswordFormat read
        /// it, and the controls must exist before either one touches their text or removes rows.
        /// </summary>
        public FormChangePassword(ChangePasswordFormType type)
        {
            m_formType = type;
            GetPasswordExpiredData();
            InitializeComponent();
            Localize();
            EnablePasswordFormat();
        } // FormChangePassword
        #endregion ctors

        #region Private methods

        private void GetPasswordExpiredData()
        {
            string expiredData = ConnectorSettings.Instance.ServerPasswordExpiration;
            // Each match is a key=value pair separated by '&', with the value ending at '&', '='
            // or '#'; for example "length=8&numeric=2" yields length→8 and numeric→2.
            MatchCollection matches = Regex.Matches(expiredData, @"(([^&=]+)=([^&=#]*))", RegexOptions.Compiled);
            
            try
            {
                // An empty or non-numeric value makes int.Parse throw, and a repeated key makes
                // ToDictionary throw; either way the catch leaves the map null and no rules are
                // shown.
                m_passwordExpiredData = matches.Cast<Match>().ToDictionary(match => match.Groups[2].Value, match => int.Parse(match.Groups[3].Value));
            }
            catch (Exception e)
            {
                Logger.Instance.WriteLog(LogLevel.Error, $"Bad the PasswordExpired request from server: {e}");
            }
        }

        private void Localize()
        {
            Text = (m_formType == ChangePasswordFormType.ServerRequire) ? Localizer.Instance.GetText("FRM_CHANGEPASS_CAPTION_REQUIRE_SERVER") : Localizer.Instance.GetText("FRM_CHANGEPASS_CAPTION");
            btnCancel.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_BTN_CANCEL");
            btnChangePassword.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_BTN_CHANGE");
            lbOldPassword.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_OLD_PASS").Colon();
            lbNewPassword1.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_NEW_PASS1").Colon();
            lbNewPassword2.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_NEW_PASS2").Colon();
            lbGroupFormatPass.Text = Localizer.Instance.GetText("FRM_PASSWORD_FORMAT");
            if (m_passwordExpiredData != null && m_passwordExpiredData.Count > 0)
            {
                lbFormatLabel1.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_MIN_PASS_LENGTH") + ": ";
                // Missing keys read as 0 through GetExpiredValue, so the label still gets a
                // number.
                lbFormatLabelValue1.Text = GetExpiredValue("length").ToString();

                lbFormatLabel2.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_NUM_OF_NUMERIC") + ": ";
                lbFormatLabelValue2.Text = GetExpiredValue("numeric").ToString();

                lbFormatLabel3.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_NUM_OF_ALPHA_NUMERIC") + ": ";
                lbFormatLabelValue3.Text = GetExpiredValue("special").ToString();

                lbFormatLabel4.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_NUM_OF_ALPHA_CHARACTERS") + ": ";
                lbFormatLabelValue4.Text = GetExpiredValue("char").ToString();

                lbFormatLabel5.Text = Localizer.Instance.GetText("FRM_CHANGEPASS_NUM_OF_UPPERCASE_ALPHA") + ": ";
                lbFormatLabelValue5.Text = GetExpiredValue("uppercasechar").ToString();

            }
        }

        private int GetExpiredValue(string key)
        {
            int value;
            // Assumes the map is not null; both callers check that first.
            return m_passwordExpiredData.TryGetValue(key, out value) ? value : 0;
        }

        /// <summary>
        /// A zero rule removes the title and value labels at index row-1, which works because the
        /// labels were added to each table in row order 1 to 5. Any nonzero rule marks the group as
        /// visible.
        /// </summary>
        private void ControlServerField(int field, int row)
        {
            if (field == 0)
            {
                tablePasswordFoarmatTitle.Controls.RemoveAt(row - 1);
                tablePasswordFoarmatValue.Controls.RemoveAt(row - 1);
            }
            else
            {
                m_isGroupVisible = true;
            }
        }
        private void OnBtnCancelClick(object sender, EventArgs e)
        {
            Close();
        } // OnBtnCancelClick

        private void EnablePasswordFormat()
        {
            if (m_passwordExpiredData != null && m_passwordExpiredData.Count > 0)
            {
                // Rows are removed from the last to the first so earlier indexes stay valid; with
                // char=0 and numeric=0, index 3 goes first and then index 1, whereas removing
                // index 1 first would shift the char label down to index 2.
                ControlServerField(GetExpiredValue("uppercasechar"), 5);
                ControlServerField(GetExpiredValue("char"), 4);
                ControlServerField(GetExpiredValue("special"), 3);
                ControlServerField(GetExpiredValue("numeric"), 2);
                ControlServerField(GetExpiredValue("length"), 1);
            }

            // Hidden when the map is null or empty, or when every rule is zero.
            if (!m_isGroupVisible)
            {
                lbGroupFormatPass.Hide();
            }
        }

        private void EnableForm(bool enabled)
        {
            // Called from the completion handler, which can run on another thread, so the call is
            // re-sent to the UI thread.
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(s => EnableForm(s)), new object[] { enabled });
                return;
            }

            tbNewPassword1.Enabled = enabled;
            tbNewPassword2.Enabled = enabled;
            tbOldPassword.Enabled = enabled;
            btnCancel.Enabled = enabled;
            btnChangePassword.Enabled = enabled;
            // The marquee bar is shown only while the inputs are disabled, that is, while the
            // request runs.
            pbProgress.Visible = !enabled;
        } // EnableForm

        private void OnBtnChangePasswordClick(object sender, EventArgs e)
        {
            // Errors from a previous attempt are cleared before validation so only current
            // problems remain visible.
            tbNewPassword1.HideError();
            tbNewPassword2.HideError();
            tbOldPassword.HideError();

            if (TextFieldsVerified())
            {
                EnableForm(false);

                m_changePasswordAsync = new ChangePassword(tbOldPassword.Text, m_newPassword = tbNewPassword1.Text);
                // The handler is attached before Start so a fast completion cannot be missed.
                m_changePasswordAsync.OperationCompleted += OnChangePasswordAsyncOperationCompleted;
                m_changePasswordAsync.Start();
            }
        } // OnBtnChangePasswordClick
        
        private void OnChangePasswordAsyncOperationCompleted(object sender, ThreadOperationCompletedEventArgs e)
        {
            // Detached at once so this operation instance cannot call back a second time.
            m_changePasswordAsync.OperationCompleted -= OnChangePasswordAsyncOperationCompleted;

            ChangePasswordArgs args = e as ChangePasswordArgs;

            // ProcessResult runs through Invoke, which blocks until the SMTP question is answered,
            // so ChangeSmtp is already set when CloseForm runs below.
            ProcessResult(args.Success);

            if (args.Success)
            {
                m_passwordChanged = true;
                CloseForm();
            }
            else
            {
                EnableForm(true);
            }
        } // OnChangePasswordAsyncOperationCompleted

        /// <summary>
        /// On success it asks the SMTP question and sets ChangeSmtp only on OK; on failure it shows
        /// the failure message in an info box.
        /// </summary>
        private void ProcessResult(bool result)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(s => ProcessResult(s)), new object[] { result });
                return;
            }

            if (result)
            {
                using (FormAskQuestion frmSmtpQuestion = new FormAskQuestion(Localizer.Instance.GetText("FRM_CHANGEPASS_CHANGE_SUCCESS_SMTP_CAPTION"),
                                                                             Localizer.Instance.GetText("FRM_CHANGEPASS_CHANGE_SUCCESS_SMTP"), true))
                {
                    if (frmSmtpQuestion.ShowDialog() == DialogResult.OK)
                    {
                        m_changeSmtp = true;
                    }
                }
            }
            else
            {
                DisplayResult(result);
            }
        } // ProcessResult

        private void DisplayResult(bool result)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(s => DisplayResult(s)), new object[] { result });
                return;
            }

            string caption  = Localizer.Instance.GetText("FRM_CHANGEPASS_CHANGE_CAPTION");
            string message  = result ? Localizer.Instance.GetText("FRM_CHANGEPASS_CHANGE_SUCCESS") : Localizer.Instance.GetText("FRM_CHANGEPASS_CHANGE_FAIL");
            
            using (FormInfoBox infoBox = new FormInfoBox(caption, message))
            {
                infoBox.ShowDialog();
            }
            
        } // DisplayResult

        private void CloseForm()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => CloseForm()));
                return;
            }

            Close();
        } // CloseForm

        /// <summary>
        /// Every check runs instead of stopping at the first failure, so all problems are shown at
        /// once; for example, an empty old password plus mismatched new ones shows three errors.
        /// </summary>
        private bool TextFieldsVerified()
        {
            string objectCannotBeEmpty = Localizer.Instance.GetText("FRM_CHANGEPASS_CANNOT_BE_EMPTY");
            string objectNotSameValues = Localizer.Instance.GetText("FRM_CHANGEPASS_NOT_SAME_VALUES");

            bool result = true;

            if (string.IsNullOrEmpty(tbOldPassword.Text))
            {
                result = false;
                tbOldPassword.ShowError(objectCannotBeEmpty);
            }
            // When the new values differ, the empty checks are skipped, so a mismatch is reported
            // alone; when both are equal and empty, both boxes show the empty error.
            if  (tbNewPassword1.Text != tbNewPassword2.Text)
            {
                tbNewPassword1.ShowError(objectNotSameValues);
                tbNewPassword2.ShowError(objectNotSameValues);
                result = false;
            }
            else
            {
                if (string.IsNullOrEmpty(tbNewPassword2.Text))
                {
                    result = false;
                    tbNewPassword2.ShowError(objectCannotBeEmpty);
                }
                if (string.IsNullOrEmpty(tbNewPassword1.Text))
                {
                    result = false;
                    tbNewPassword1.ShowError(objectCannotBeEmpty);
                }
            }

            return result;
        } // TextFieldsVerified
        #endregion Private methods
    } // class FormChangePassword
}
