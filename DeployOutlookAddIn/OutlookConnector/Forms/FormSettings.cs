/*
 * A Windows Forms settings dialog, written as one part of the partial class FormSettings. The
 * class declares the form's layout panels, tabs, labels, text boxes, combo boxes and buttons,
 * along with private state fields and default port numbers. The constructor runs
 * InitializeComponent, InitializeAppearance and Localize in that order, and only then stores the
 * SyncerCore it was given. InitializeAppearance reads control fields such as tbLogCredPassword and
 * tabAbout, so those fields must already be assigned when it runs. The parameterless constructor
 * chains to the other one with null, which leaves m_syncerCore null.
 */
using System.Web;

using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

using System.Security;
using Zaltavex.OutlookConnectorAddIn;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;

using DeployOutlookAddIn.Core;
using DeployOutlookAddIn.Core.Images;

namespace OutlookConnector.Forms
{
    /// <summary>
    /// Form managing connector settings.
    /// </summary>
    public partial class FormSettings : Form
    {
        /// <summary>
        /// Starts as null and is not assigned anywhere in this part of the class.
        /// </summary>
        LogPacker m_packer = null;
        /// <summary>
        /// Set only at the end of the parameterized constructor. It stays null when the form is
        /// built with the parameterless constructor, and during InitializeAppearance and Localize
        /// in either case.
        /// </summary>
        SyncerCore m_syncerCore = null;
        /// <summary>
        /// Holds a language value for the form and starts as null. It is not assigned in the code
        /// here.
        /// </summary>
        string m_originalLanguage = null;
        /// <summary>
        /// Read-receipt text for the form, null until something assigns it.
        /// </summary>
        string m_readReceiptText = null;
        /// <summary>
        /// Starts as false. It sits beside the cbAdvApplyThreshold check box, but this part of the
        /// class does not connect the two.
        /// </summary>
        bool m_applyThreshold = false;
        /// <summary>
        /// Takes only the first character of the current culture's decimal separator, at the moment
        /// the form instance is created. For a culture whose separator is "," it holds ','. A
        /// separator longer than one character is cut to its first character, and later culture
        /// changes are not picked up.
        /// </summary>
        char m_decimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator[0];

        /// <summary>
        /// Has no initializer, so it starts as false, the default for bool.
        /// </summary>
        private bool m_currentlyPlaying;
        /// <summary>
        /// Explicitly starts as false. Nothing here changes it.
        /// </summary>
        private bool m_sectionEntered = false;
        

        // default port numbers
        const int m_plainPort = 143;
        /// <summary>
        /// 143 and 993 are the standard IMAP ports, plain and over implicit TLS. They are consts,
        /// so they are compiled into every place that uses them and cannot change at run time.
        /// </summary>
        const int m_securePort = 993;
        /// <summary>
        /// 25 is the standard plain SMTP port, and 465 below is SMTP over implicit TLS.
        /// </summary>
        const int m_smtpPlainPort = 25;
        const int m_smtpSecurePort = 465;

        /// <summary>
        /// Container for non-visual components the form owns, following the usual Windows Forms
        /// pattern.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The control fields from here on have no initializers. They are null until they are
        /// assigned, so any method that touches them must run after that assignment.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabLogin;
        private System.Windows.Forms.TabPage tabAdvanced;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.GroupBox gbLogCredLogin;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.GroupBox gbLogCredConnection;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.Label lbLogCredUsername;
        private System.Windows.Forms.Label lbLogCredPassword;
        private System.Windows.Forms.TextBox tbLogCredUsername;
        private System.Windows.Forms.TextBox tbLogCredPassword;
        private System.Windows.Forms.CheckBox cbLogCredRememberPassword;
        private System.Windows.Forms.Label lbLogCredHostname;
        private System.Windows.Forms.Label lbLogCredPort;
        private System.Windows.Forms.TextBox tbLogCredHostname;
        private System.Windows.Forms.TabPage tabLogs;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.GroupBox gbLogsAdministration;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private System.Windows.Forms.Label lbLogsLevelOfLogging;
        private System.Windows.Forms.ComboBox cbLogsLogLevel;
        private System.Windows.Forms.GroupBox gbLogsMaintenance;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.Label lbLogsShow;
        private System.Windows.Forms.Label lbLogsClearLogs;
        private System.Windows.Forms.Button btnLogsShowLogs;
        private System.Windows.Forms.Button btnLogsCleanLogs;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel9;
        private System.Windows.Forms.GroupBox gbAdvSynchronization;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel11;
        private System.Windows.Forms.Label lbAdvFullSyncThreshold;
        private System.Windows.Forms.Label lbAdvConflictResolution;
        private System.Windows.Forms.Label lbAdvThresholdFullDownload;
        private System.Windows.Forms.ComboBox comboAdvConflictResolution;
        private System.Windows.Forms.TabPage tabSubscription;
        private System.Windows.Forms.TabPage tabLicense;
        /// <summary>
        /// A control from the add-in's own Controls namespace, not a standard Windows Forms
        /// control.
        /// </summary>
        private DeployOutlookAddIn.Controls.Subscription folderSubscription;
        private System.Windows.Forms.GroupBox gbSubFoldersAutomatic;
        private System.Windows.Forms.GroupBox gbLicLicenseInformation;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel12;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel13;
        private System.Windows.Forms.Label lbLicExpiresOn;
        private System.Windows.Forms.Label lbLicLicense;
        private System.Windows.Forms.GroupBox gbLicLicenseDialog;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel14;
        private System.Windows.Forms.Label lbLicLicenseDialog;
        private System.Windows.Forms.Button btnLicOpenLicenseDialog;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Label lbLogCredEmailAddress;
        private System.Windows.Forms.TextBox tbLogCredEmailAddress;
        private System.Windows.Forms.GroupBox gbAdvPop3Server;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel15;
        private System.Windows.Forms.Label lbAdvServerPort;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel16;
        private System.Windows.Forms.Button btnAdvPopStart;
        private System.Windows.Forms.Button btnAdvPopStop;
        private System.Windows.Forms.TabPage tabAbout;
        private System.Windows.Forms.GroupBox gbAdvOutlookSettings;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel17;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel18;
        private System.Windows.Forms.TabPage tabLook;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel20;
        private System.Windows.Forms.GroupBox gbLookLanguage;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel22;
        private System.Windows.Forms.Label lbLookLanguage;
        private System.Windows.Forms.ComboBox cbLookLanguage;
        private System.Windows.Forms.Label lbAdvPauseBetweenProcessing;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel23;
        /// <summary>
        /// Combo-box partner of the tbAdvThresholdForFullDownload text box. This part of the class
        /// does not show how the two relate.
        /// </summary>
        private System.Windows.Forms.ComboBox cbAdvThresholdForDownload;
        private System.Windows.Forms.CheckBox cbDisableTnef;
        private System.Windows.Forms.CheckBox cbDeleteLogs;
        private System.Windows.Forms.Label lbDeleteLogs;
        private System.Windows.Forms.Button btnPrepare;
        private System.Windows.Forms.Label lbPrepare;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.GroupBox gbNewMail;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel24;
        private System.Windows.Forms.Label lbDisplayNotification;
        private System.Windows.Forms.Label lbSelectSound;
        private System.Windows.Forms.CheckBox cbNewMailShowNotification;
        private System.Windows.Forms.CheckBox cbNewMailPlaySound;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel25;
        private System.Windows.Forms.Button btnSelectSound;
        private System.Windows.Forms.TextBox tbNewMailSoundPath;
        private System.Windows.Forms.Button btnTestSound;
        private System.Windows.Forms.CheckBox cbNewMailPlayDefault;
        private System.Windows.Forms.CheckBox cbSubDownloadFilesFully;
        private System.Windows.Forms.GroupBox gbReadReceipts;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel26;
        private System.Windows.Forms.CheckBox cbHandleReadReceipts;
        private System.Windows.Forms.Label lbHandleReadReceiptsHow;
        private System.Windows.Forms.Label lbReadReceiptContent;
        private System.Windows.Forms.ComboBox comboReadReceiptSendingMethod;
        private System.Windows.Forms.Button btnReadReceiptContent;
        private System.Windows.Forms.GroupBox gbMailboxQuota;
        private System.Windows.Forms.ProgressBar pbMailboxQuota;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel27;
        private System.Windows.Forms.GroupBox gbUpdateCheck;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel29;
        private System.Windows.Forms.CheckBox cbLogCheckForUpdates;
        private System.Windows.Forms.Label lbCurrentVersionText;
        private System.Windows.Forms.Label lbCurrentVersionValue;
        private System.Windows.Forms.Button btnCheckForUpdate;
        private System.Windows.Forms.Button btnUpdateAction;
        private System.Windows.Forms.Label lbAvailableUpdateVersion;
        private System.Windows.Forms.ProgressBar pbUpdateStatus;
        private System.Windows.Forms.CheckBox cbLogDoNotShowLoginErrors;
        private System.Windows.Forms.CheckBox cbLogDoNotShowConnectErrors;
        private System.Windows.Forms.CheckBox cbAdvSkipTrashFolderCheck;
        private System.Windows.Forms.GroupBox gbAddressBooks;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel33;
        private System.Windows.Forms.Label lbAddressBooksNamesHandling;
        private System.Windows.Forms.ComboBox comboAddressBooksNamesHandling;
        private System.Windows.Forms.Label lbAvailableUpdateVersionText;
        private System.Windows.Forms.GroupBox gbAvailableUpdate;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel30;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel32;
        private System.Windows.Forms.ComboBox comboLineSecurityLevel;
        private System.Windows.Forms.Button btnChangePassword;
        private System.Windows.Forms.Button btnManageCertificates;
        private System.Windows.Forms.Button btnAdvOpenRulesDialog;
        /// <summary>
        /// One of the fields that sits next to m_applyThreshold. The two are not linked by any code
        /// here.
        /// </summary>
        private System.Windows.Forms.CheckBox cbAdvApplyThreshold;
        private System.Windows.Forms.ComboBox comboAuthenticationType;
        private System.Windows.Forms.Label lbLogCredAuthenticationType;
        private System.Windows.Forms.Label lbLogCredSmtpPort;
        private System.Windows.Forms.ComboBox comboSmtpLineSecurityLevel;
        private System.Windows.Forms.Label lbAdvSmtpPort;
        private System.Windows.Forms.TextBox tbLogCredSmtpPort;
        private System.Windows.Forms.TextBox tbLogCredPort;
        private System.Windows.Forms.TextBox tbAdvPop3Port;
        private System.Windows.Forms.TextBox tbAdvSmtpPort;
        private System.Windows.Forms.TextBox tbAdvPauseBetweenProcessing;
        private System.Windows.Forms.TextBox tbAdvFullSynchronizationThreshold;
        private System.Windows.Forms.TextBox tbAdvThresholdForFullDownload;
        private System.Windows.Forms.TextBox tbNewMailNotificationDelay;
        private System.Windows.Forms.TextBox tbDeleteLogs;
        private System.Windows.Forms.TextBox tbAdvSyncForNDays;
        private System.Windows.Forms.Label lbAdvSyncForNDays;
        private System.Windows.Forms.GroupBox gbSubSynchronizationExceptions;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel28;
        private System.Windows.Forms.CheckBox cbSubSynchronizeImmediately;
        private System.Windows.Forms.CheckBox cbSubDoNotShowProgress;
        private System.Windows.Forms.CheckBox cbSubSynchronizeGals;
        private System.Windows.Forms.CheckBox cbSubAutoRevertChangesInReadOnlyFolders;
        private System.Windows.Forms.GroupBox gbSubSynchronization;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel19;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel21;
        private System.Windows.Forms.TextBox tbSubNonDefaultSynchronizeInterval;
        private System.Windows.Forms.TextBox tbSubSynchronizeInterval;
        private System.Windows.Forms.TextBox tbSubSyncFolderStructure;
        private System.Windows.Forms.Label lbSubSyncFolderStruct;
        private System.Windows.Forms.Label lbSubSyncFolders;
        private System.Windows.Forms.Label lbSubSyncNonDefaultFolders;
        private System.Windows.Forms.CheckBox cbSubUseOutlookSyncTime;
        private System.Windows.Forms.GroupBox gbMailboxSettings;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel10;
        /// <summary>
        /// Last of the control fields. Its name keeps the spelling "Syb" and should be referred to
        /// exactly as written.
        /// </summary>
        private System.Windows.Forms.CheckBox cbSybSignatureSync;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public FormSettings()
            : this(null)
        {
        }


        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="syncerCore">Synchronization core used by the settings.</param>
        public FormSettings(SyncerCore syncerCore)
        {
            // Must run before InitializeAppearance. That method dereferences tbLogCredPassword and
            // tabAbout, and it would throw NullReferenceException if those fields were still null.
            InitializeComponent();
            InitializeAppearance();
            // Runs before m_syncerCore is assigned, so any localization step here cannot use the
            // synchronization core.
            Localize();
            // Assigned last, after all setup calls. Passing null, as the parameterless constructor
            // does, is accepted without a check.
            this.m_syncerCore = syncerCore;
        }


        /// <summary>
        /// This is a field initializer, so it runs before the body of FormSettings(SyncerCore),
        /// even though it is declared below the constructors. When the parameterless constructor is
        /// used, it runs once, through the chained call.
        /// </summary>
        MediaInterfaceControl m_testMedia = new MediaInterfaceControl();

        /// <summary>
        /// Adjusts the form width, password masking, about panel and icon.
        /// </summary>
        private void InitializeAppearance()
        {
            // The width changes only when the current language is flagged as needing more space.
            // Otherwise the form keeps whatever width it already had.
            if (ConnectorSettings.Instance.LanguageNeedsSpace)
            {
                // A fixed 710 pixels, set in code after the controls exist, so it replaces any
                // width set earlier.
                this.Width = 710;
            }
            

            // Masks the password box with the operating system's password character, so the text
            // typed there is never shown in clear.
            tbLogCredPassword.UseSystemPasswordChar = true;

            // The about panel is created in code and docked to fill the About tab, so it resizes
            // with the tab. Each call adds a new panel, so this method is meant to run once per
            // form instance.
            this.tabAbout.Controls.Add(new DeployOutlookAddIn.Controls.AboutPanel{Dock = DockStyle.Fill});
            // Uses the form variant of the sync icon from ImageProvider as the window icon.
            this.Icon = ImageProvider.GetSyncIcon(ImageProvider.SyncIcon.Form);
        }
    }
}
