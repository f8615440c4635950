using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Text;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using Setup.Core;
using ZaltaVex.OutlookConnectorTools.Version;
using Zaltavex.GarviTra.Log;
using Redemption;

namespace Zaltavex.OutlookConnectorStorage
{
    /// <summary>
  /// Connector Settings - Singleton pattern!!
  /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1210:UsingDirectivesMustBeOrderedAlphabeticallyByNamespace", Justification = "Reviewed. Suppression is OK here.")]
  public class ConnectorSettings
  {
    /// <summary>
    /// Deadlock avoidance variable
    /// </summary>
    private readonly object m_locker          = new object();
    /// <summary>
    /// Deadlock avoidance variable
    /// </summary>
    private readonly object m_criticalSection = new object();
    /// <summary>
    /// Settings container.
    /// </summary>
    /// <remarks>
    /// ATTENTION! You have to edit database structure in updater module when you want to change this container.
    /// </remarks>
    private Dictionary<string, string> m_settings = new Dictionary<string, string>()
        {
          { "HOSTNAME", string.Empty },
          { "USESSO", "FALSE" },
          { "USERNAME", string.Empty },
          { "PASSWORD", string.Empty },
          { "PORT", "143" },
          { "USESSL", "FALSE" },
          { "ANTIVIRWARNING", string.Empty },
          { "RESOLUTION", "TRUE" },
          { "FULLSYNCTHRESHOLD", "1024" },
          { "PROCESSINGSLEEP", "20" },
          { "SYNCFORNDAYS", "0" },
          { "ISSYNCFOLDERFORNDAYS", "," },
          { "MESSAGESYNCTHRESHOLD", "4096" },
          { "MESSAGESYNCTHRESHOLDMULTI", "0.7" },
          { "IMAPAUTHENTICATIONTYPE", "CRAMMD5" },
          { "FIRSTRUN", "TRUE" },
          { "EMAIL", "@" },
          { "DISPLAYNAME", string.Empty },
          { "POP3PORT", "5110" },
          { "SMTPPORT", "5025" },
          { "SERVERSMTPPORT", "25" },
          { "SMTPUSESSL", "FALSE" },
          { "SYNCSELECTEDFOLDERS", "1" },
          { "SYNCSELECTEDFOLDERSSTANDARD", "60" }, //60 minutes
          { "SERVERPASSWORDEXPIRATION", "" },
          { "FOLDERSYNCINTERVAL", "60" },
          { "SYNCIMMEDIATELY", "TRUE" },
          { "SAVEPASSWORD", "TRUE" },
          { "KEEPCONNECTIONALIVE", "FALSE" },
          { "LANGUAGE", "en" },
          { "THRESHOLDSETTINGS", "CUSTOM" },
          { "USEOUTLOOKTIME", "FALSE" },
          { "LOGLEVEL", "HIGH" },
          { "PROTECTIONLEVEL", "2" },
          { "GROUPWAREONLY", "FALSE" },
          { "UPDATEVERSION", "0" },
          { "UPDATEREMIND", "0" },
          { "UPDATECHECK", "TRUE" },
          { "UPDATEDISMISSFOR", "10" },
          { "UPDATEDISMISSDATE", "0" },
          { "UPDATEDISMISSEDVERSION", "0" },
          { "UPDATEDISMISSED", "FALSE" },
          { "UPDATEURL", string.Empty },
          { "LOGENABLED", "TRUE" },
          { "TEMPFOLDERCREATED", "FALSE" },
          { "ALWAYSTRUST", "FALSE" },
          { "DISABLETNEF", "TRUE" },
          { "DELETELOGS", "TRUE" },
          { "DELETEAFTERDAYS", "5" },
          { "NEWMAILSOUNDPATH", string.Empty },
          { "NEWMAILPLAYSOUND", "TRUE" },
          { "NEWMAILSHOWNOTIFICATION", "TRUE" },
          { "NEWMAILNOTIFICATIONDELAY", "5" }, //s
          { "NEWMAILPLAYDEFAULTSOUND", "TRUE" },
          { "DOWNLOADFILESFULLY", "FALSE" },
          { "READRECEIPTHANDLE", "FALSE" },
          { "READRECEIPTSENDING", "ASK" },
          { "READRECEIPTCUSTOMTEXT", string.Empty },
          { "READRECEIPTSENDER", "OUTLOOK" },
          { "SYNCHRONIZEDRAFTSFOLDER", "FALSE" },
          { "DONOTSHOWPROGRESS", "FALSE" },
          { "DONOTSHOWLOGINERRORS", "FALSE" },
          { "DONOTSHOWCONNECTERRORS", "FALSE" },
          { "SKIPTRASHFOLDERCHECK", "FALSE" },
          { "DATABASEMODIFIER", string.Empty },
          { "SYNCHRONIZEGALS", "TRUE" },
          { "SETADDEDFOLDERSAUTOSYNC", "FALSE" },
          { "SETADDRESSBOOKSNAMES", "MANUAL" },
          { "AUTOREVERTOFREADONLYFOLDERS", "TRUE" },
          { "SECURELINELEVEL", "STARTTLS" },
          { "SMTPSECURELINELEVEL", "STARTTLS" },
          { "APPLYTHRESHOLD", "FALSE" },
          { "DATABASEVERSION", "10" },
          { "SYNCSIGNATURES", "FALSE" },
          { "REDEMPTION_OFF", "FALSE" }
        };
    /// <summary>
    /// Rijndael object (encrypt / decrypt AES128)
    /// </summary>
    private RijndaelManaged m_rijndael;
    /// <summary>
    /// Temporary password.. not to write to database
    /// </summary>
    private string m_temporaryPassword = string.Empty;
    /// <summary>
    /// Database instance.
    /// </summary>
    private Database m_database;
    /// <summary>
    /// Redemption pop3  account
    /// </summary>
    private RDOPOP3Account m_pop3Account;
    /// <summary>
    /// Version of Outlook currently used for syncing (can be different from version in registry in terms of backwards compatibility)
    /// </summary>
    private UInt32 m_outlookVersion;

    /// <summary>
    /// Prevents a default instance of the <see cref="ConnectorSettings" /> class from being created.
    /// Constructor
    /// </summary>
    private ConnectorSettings()
    {
    }

    /// <summary>
    /// Gets Instance - SINGLETON
    /// </summary>
    public static ConnectorSettings Instance
    {
      get
      {
        // The single instance is created by Nested's static field initializer, which the runtime
        // runs once, so no explicit locking is needed here.
        return Nested.instance;
      }
    }

    /// <summary>
    /// Gets locker (for deadlock avoidance)
    /// </summary>
    private object Locker
    {
      get
      {
        // All reads and writes of m_settings lock this object. C# locks are re-entrant for the
        // owning thread, so Save can set FirstRun and Update can call Save and Load while already
        // holding it.
        return m_locker;
      }
    }

    /// <summary>
    /// Gets critical section (for savestate)
    /// </summary>
    public object CriticalSection
    {
      get
      {
        // A separate lock from Locker; no method in this class takes it, so holding it does not
        // block settings access.
        return m_criticalSection;
      }
    }

    /// <summary>
    /// Gets or sets warning for user about ANTIVIR.
    /// </summary>
    public string AntivirWarningText { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the login credentials change has already been called.
    /// </summary>
    public bool CredentialsChangeCalled { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the hostname change has already been called.
    /// </summary>
    public bool HostnameChangeCalled { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether private busy is available for the server.
    /// </summary>
    public bool CanDoPrivateBusy { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether TLS is available for the server.
    /// </summary>
    public bool CanDoStartTls { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether provisions is available for the server account.
    /// </summary>
    public bool CanDoProvisions { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether password can be changed on server.
    /// </summary>
    public bool CanDoPasswordChange { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether login has been disabled for the account.
    /// </summary>
    public bool LoginDisabled { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether private busy is enabled in the account.
    /// </summary>
    public bool PrivateBusyEnabled { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether application is aborting.
    /// </summary>
    public bool IsAborting { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether connection issues are ignored
    /// </summary>
    public bool IgnoreConnectionIssues { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether binding to new outlook profile.
    /// </summary>
    public bool BindingNewProfile { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the account has been quota'ed.
    /// </summary>
    public bool IsQuota { get; set; }
    /// <summary>
    /// Gets or sets the amount of disk space used on the server.
    /// </summary>
    public int UsedQuota { get; set; }
    /// <summary>
    /// Gets or sets the maximum amount of disk space allowed on the server.
    /// </summary>
    public int MaxQuota { get; set; }
    /// <summary>
    /// Gets or sets the path to the database file.
    /// </summary>
    public string DatabasePath { get; set; }
    /// <summary>
    /// Gets or sets which calendar type has been detected on the server.
    /// </summary>
    public CalendarType DetectedCalendarType { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the server is Sso-compatible.
    /// </summary>
    public bool CanDoSso { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the server is CramMD5-compatible.
    /// </summary>
    public bool CanDoCramMD5 { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the server is Login-compatible.
    /// </summary>
    public bool CanDoLogin { get; set; }
    /// <summary>
    /// Gets or sets connector's installation location.
    /// </summary>
    public string InstallLocation { get; set; }
    /// <summary>
    /// Gets or sets connector's installation date.
    /// </summary>
    public string InstallDate { get; set; }
    /// <summary>
    /// Gets or sets connector's registry location (HKLM (machine) or HKCU (user)).
    /// </summary>
    public RegistryOperations.Location RegistryLocation { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether user operating the connector is running as administrator.
    /// </summary>
    public bool HasAdministratorPrivilegesElevation { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether the user currently logged in is the user running an application
    /// </summary>
    public bool LoggedUserIsAdministrator { get; set; }

    /// <summary>
    /// Gets a value indicating whether the updates are possible.
    /// </summary>
    /// <returns>True if user is administrator or if RegistryLocation is HKLM(Machine) and Administrator privileges are not elevated - else false.</returns>
    public bool UpdatesArePossible
    {
      get 
      {
        Logger.Instance.WriteLog(LogLevel.DEBUG, string.Format("[UPDATES] Possibility of updates: ((Admin:{0} || Logged:{1}) && LocMach:{2}) || (Curr:{3})", this.LoggedUserIsAdministrator, this.HasAdministratorPrivilegesElevation, this.RegistryLocation == RegistryOperations.Location.Machine, this.RegistryLocation == RegistryOperations.Location.Current));
        // True for the per-user (Current) registry location regardless of rights; for the machine
        // location only when either administrator flag is set. In the log, Admin is
        // LoggedUserIsAdministrator and Logged is HasAdministratorPrivilegesElevation.
        return ((this.LoggedUserIsAdministrator || this.HasAdministratorPrivilegesElevation) && this.RegistryLocation == RegistryOperations.Location.Machine) || this.RegistryLocation == RegistryOperations.Location.Current; 
      }
    }

    /// <summary>
    /// Gets a value indicating whether language needs space.
    /// </summary>
    public bool LanguageNeedsSpace
    {
      get
      {
        // Exact, case-sensitive comparison against the untrimmed LANGUAGE value.
        return this.Language == "ru" || this.Language == "pt";
      }
    }

    /// <summary>
    /// Gets the custom notification sound to be played in case a new mail is received.
    /// </summary>
    public string NewMailPlaySoundLocation
    {
      get
      {
        string soundLocation;

        if (this.NewMailPlayDefaultSound)
        {
          // Relative to the installation folder, e.g. "C:\App\Sounds\newmail.wav"; with a null
          // InstallLocation the result is the relative path "Sounds\newmail.wav".
          soundLocation = string.Format("{0}{1}", this.InstallLocationBackslash, this.DefaultSoundFile);
        }
        else
        {
          soundLocation = this.NewMailSoundPath;
        }
        
        Logger.Instance.WriteLog(LogLevel.DEBUG, string.Format("Sound path: {0}", soundLocation));

        return soundLocation;
      }
    }

    /// <summary>
    /// Gets the default sound file location.
    /// </summary>
    public string DefaultSoundFile
    {
      get
      {
        return @"Sounds\newmail.wav";
      }
    }

    /// <summary>
    /// Gets a value indicating whether the thai calendar should be used.
    /// </summary>
    public static bool IsThaiCalendar
    {
      get
      {
        return CultureInfo.CurrentCulture.Name == @"th-TH";
      }
    }

    /// <summary>
    /// Gets the location of the help PDF file.
    /// </summary>
    public string HelpLocation
    {
      get
      {
        string fullName = @"ZaltaVex Outlook Sync.pdf";
        string languageFolder = @"en"; // EN is default

        // Only "fr" has its own folder; every other language, an empty value included, uses "en".
        switch (this.Language)
        {
          case "fr": languageFolder = @"fr"; break;
        }
        
        // With InstallLocation "C:\App" and language fr this gives "C:\App\Documentation\fr\"
        // followed by the file name.
        return string.Format(@"{0}Documentation\{1}\{2}", Instance.InstallLocationBackslash, languageFolder, fullName);
      }
    }

    /// <summary>
    /// Gets the installation location with backslash
    /// </summary>
    public string InstallLocationBackslash
    {
      get
      {
        string loc = InstallLocation;
        // A null InstallLocation stays null; the backslash is added only when missing, so "C:\App"
        // and "C:\App\" both become "C:\App\".
        if (loc != null && !loc.EndsWith(@"\")) 
        {
          loc += @"\";    
        }

        return loc;
      }
    }

    /// <summary>
    /// Gets custom read receipt text or default if custom is not set
    /// </summary>
    public string ReadReceiptText
    {
      get
      {
        string text = Instance.ReadReceiptCustomText;
        // An empty custom text falls back to the localised default, so the stored value never has
        // to hold the default text.
        if (string.IsNullOrEmpty(text))
        {
          text = ReadReceiptDefaultText;          
        }

        return text;
      }
    }

    /// <summary>
    /// Gets read receipt default text
    /// </summary>
    public string ReadReceiptDefaultText 
    {
      get
      {
        // %TO%, %SUBJECT%, %SENT% and %READ% stay literal for later substitution. {0} is the
        // platform newline, giving a heading, a blank line, three tab-indented fields, a blank
        // line and the closing sentence.
        return string.Format(
          "{1}{0}{0}" +
          "\t{2}: %TO%{0}" +
          "\t{3}: %SUBJECT%{0}" +
          "\t{4}: %SENT%{0}{0}" +
          "{5} %READ%.",

          /* 0 */System.Environment.NewLine,
          /* 1 */ Localizer.Instance.GetText("SET_APP_DEFAULT0_RR"),
          /* 2 */ Localizer.Instance.GetText("SET_APP_TO_RR"),
          /* 3 */ Localizer.Instance.GetText("SET_APP_SUBJECT_RR"),
          /* 4 */ Localizer.Instance.GetText("SET_APP_SENT_RR"),   
          /* 5 */ Localizer.Instance.GetText("SET_APP_DEFAULT1_RR"));
      }
    }

    /// <summary>
    /// Gets a value indicating whether public folder command subscribe is allowed
    /// </summary>
    public bool CommandSubscribeAllowed
    {
      get
      {
        // Any comparison result other than the two tested below denies the command.
        ServerVersion.ServerVersionResult result = ServerVersion.CompareVersions("11.0.0", ServerVersion.VersionStr); //// 11.0.0 is minimum version which supports subscribe/unsubscribe
    
        return result == ServerVersion.ServerVersionResult.VersionIsGreater || result == ServerVersion.ServerVersionResult.VersionsMatch; // 11.0.0 - yes, RTM, yes
      }
    }

    /// <summary>
    /// Gets 0.7
    /// </summary>
    public double MessageSyncThresholdMultiplierDefault
    {
      // Same value as the MESSAGESYNCTHRESHOLDMULTI default in m_settings; the two literals are
      // separate, so change them together.
      get { return 0.7; }
    }

    /// <summary>
    /// Gets 4096 = 1024 * 4
    /// </summary>
    public int MessageSyncThresholdDefault
    {
      // Same value as the MESSAGESYNCTHRESHOLD default in m_settings; change both together.
      get { return 4096; }
    }

    /// <summary>
    /// Gets or sets the hostname.
    /// Example: "mail.example"
    /// </summary>
    public string Hostname
    {
      get
      {
        return this.GetString(SettingsKeys.Hostname);
      }

      set
      {
        this.SetString(SettingsKeys.Hostname, value);
      }
    }
 
    /// <summary>
    /// Gets / sets a value indicating whether new mail should play the installation default sound.
    /// </summary>
    public bool NewMailPlayDefaultSound 
    {
      get 
      {
        return this.GetBool(SettingsKeys.NewMailPlayDefaultSound);
      }

      set 
      {
        this.SetBool(SettingsKeys.NewMailPlayDefaultSound, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the read-only folders should automatically be restored once unlocked
    /// </summary>
    public bool AutoRevertReadOnlyFolders
    {
      get
      {
        return this.GetBool(SettingsKeys.AutoRevertReadOnlyFolders);
      }

      set
      {
        this.SetBool(SettingsKeys.AutoRevertReadOnlyFolders, value);
      }
    }

    /// <summary>
    /// Gets / sets the notification delay in case of a new mail is received (in seconds)
    /// </summary>
    public int NewMailNotificationDelay
    {
      get
      {
        return this.GetInt(SettingsKeys.NewMailNotificationDelay);
      }

      set
      {
        this.SetInt(SettingsKeys.NewMailNotificationDelay, value);
      }
    }

    /// <summary>
    /// Gets / sets a value indicating whether new mail should show notification.
    /// </summary>
    public bool NewMailShowNotification
    {
      get
      {
        return this.GetBool(SettingsKeys.NewMailShowNotification);
      }

      set
      {
        this.SetBool(SettingsKeys.NewMailShowNotification, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether threshold should be applied to already existing mails.
    /// </summary>
    public bool ApplyThresholdToAlreadyExistingMails
    {
      get
      {
        return this.GetBool(SettingsKeys.ApplyThreshold);
      }

      set
      {
        this.SetBool(SettingsKeys.ApplyThreshold, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether "do not show progress" is enabled
    /// </summary>
    public bool DoNotShowProgress
    {
      get
      {
        return this.GetBool(SettingsKeys.DoNotShowProgress);
      }

      set
      {
        this.SetBool(SettingsKeys.DoNotShowProgress, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether "do not show connection error window" is enabled
    /// </summary>
    public bool DoNotShowConnectErrors
    {
      get
      {
        return this.GetBool(SettingsKeys.DoNotShowConnectErrors);
      }

      set
      {
        this.SetBool(SettingsKeys.DoNotShowConnectErrors, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether "do not show login error window" is enabled
    /// </summary>
    public bool DoNotShowLoginErrors
    {
      get
      {
        return this.GetBool(SettingsKeys.DoNotShowLoginErrors);
      }

      set
      {
        this.SetBool(SettingsKeys.DoNotShowLoginErrors, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether on startup trash folder checks for non accessible is enabled
    /// </summary>
    public bool SkipTrashFolderCheck
    {
      get
      {
        return this.GetBool(SettingsKeys.SkipTrashFolderCheck);
      }

      set
      {
        this.SetBool(SettingsKeys.SkipTrashFolderCheck, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether drafts folder is synchronized or not
    /// </summary>
    public bool SynchronizeDraftsFolder
    {
      get
      {
        return this.GetBool(SettingsKeys.SynchronizeDraftsFolder);
      }

      set
      {
        this.SetBool(SettingsKeys.SynchronizeDraftsFolder, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether all GALs should be synchronized or not
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "Reviewed. Suppression is OK here.")]
    public bool SynchronizeGals
    {
      get
      {
        return this.GetBool(SettingsKeys.SynchronizeGals);
      }

      set
      {
        this.SetBool(SettingsKeys.SynchronizeGals, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether all (sub)folders of added (sub)folder automaticallly synchronize newly added subfolders of newly added folder or not
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "Reviewed. Suppression is OK here.")]
    public bool SetAddedFolderAutoSync
    {
      get
      {
        return this.GetBool(SettingsKeys.SetAddedFolderAutoSync);
      }

      set
      {
        this.SetBool(SettingsKeys.SetAddedFolderAutoSync, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether read receipts should be handled
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool")]
    public bool ReadReceiptHandle
    {
      get { return this.GetBool(SettingsKeys.ReadReceiptHandle); }
      set { this.SetBool(SettingsKeys.ReadReceiptHandle, value); }
    }

    /// <summary>
    /// Gets or sets custom read receipt text
    /// </summary>
    public string ReadReceiptCustomText
    {
      // Read untrimmed because the stored text is Base64; an empty value stays empty and
      // ReadReceiptText then falls back to the default text.
      get { return this.DecodeBase64String(this.GetString(SettingsKeys.ReadReceiptCustomText, false)); }
      set { this.SetString(SettingsKeys.ReadReceiptCustomText, this.EncodeBase64String(value)); }
    }

    /// <summary>
    /// Gets or sets a database modifier
    /// </summary>
    public byte[] DatabaseModifier
    {
      get 
      {
        // Bytes travel as ASCII text, then UTF-16, then Base64. An empty stored value yields an
        // empty array, which NewProfilePassword treats like a missing modifier.
        string databaseModifierString = this.DecodeBase64String(this.GetString(SettingsKeys.DatabaseModifier, false));
        return System.Text.ASCIIEncoding.ASCII.GetBytes(databaseModifierString);
      }

      set 
      {
        this.SetString(SettingsKeys.DatabaseModifier, this.EncodeBase64String(System.Text.ASCIIEncoding.ASCII.GetString(value)));
      }
    }

    /// <summary>
    /// Gets or sets receiving line security level.
    /// </summary>
    public LineSecurity LineSecurityLevel
    {
      get
      {
        string type = this.GetValue(SettingsKeys.SecureLineLevel);

        switch (type)
        {
          case Values.SecureLineLevel_Plain: return LineSecurity.Plain;
          case Values.SecureLineLevel_StartTls: return LineSecurity.StartTls;
          case Values.SecureLineLevel_Tls: return LineSecurity.Tls;
          // Any unrecognised stored string reads as Tls, which also makes UseSsl true.
          default: return LineSecurity.Tls;
        }
      }

      set
      {
        LineSecurity type = value;
        // An enum value outside the three cases keeps the TLS string; aliases such as SSL or
        // Secure share underlying values and land in the matching case.
        string typeStr = Values.SecureLineLevel_Tls;

        switch (type)
        {
          case LineSecurity.Plain: typeStr = Values.SecureLineLevel_Plain; break;
          case LineSecurity.StartTls: typeStr = Values.SecureLineLevel_StartTls; break;
          case LineSecurity.Tls: typeStr = Values.SecureLineLevel_Tls; break;
        }
        this.SetValue(SettingsKeys.SecureLineLevel, typeStr);
      }
    }

    /// <summary>
    /// Gets or sets sending line security level.
    /// </summary>
    public LineSecurity SmtpLineSecurityLevel
    {
      get
      {
        string type = this.GetValue(SettingsKeys.SmtpSecureLineLevel);

        switch (type)
        {
          case Values.SecureLineLevel_Plain: return LineSecurity.Plain;
          case Values.SecureLineLevel_StartTls: return LineSecurity.StartTls;
          case Values.SecureLineLevel_Tls: return LineSecurity.Tls;
          // Same fallback to Tls as LineSecurityLevel, so it also makes SmtpUseSsl true.
          default: return LineSecurity.Tls;
        }
      }

      set
      {
        LineSecurity type = value;
        string typeStr = Values.SecureLineLevel_Tls;

        switch (type)
        {
          case LineSecurity.Plain: typeStr = Values.SecureLineLevel_Plain; break;
          case LineSecurity.StartTls: typeStr = Values.SecureLineLevel_StartTls; break;
          case LineSecurity.Tls: typeStr = Values.SecureLineLevel_Tls; break;
        }
        this.SetValue(SettingsKeys.SmtpSecureLineLevel, typeStr);
      }
    }

    /// <summary>
    /// Gets or sets read receipt handling
    /// </summary>
    public ReadReceiptHandling ReadReceiptSendingMethod
    {
      get
      {
        string type = this.GetValue(SettingsKeys.ReadReceiptSending);

        switch (type)
        {
          case Values.ReadReceiptSending_Ask: return ReadReceiptHandling.Ask;
          case Values.ReadReceiptSending_Always: return ReadReceiptHandling.SendAlways;
          case Values.ReadReceiptSending_Never: return ReadReceiptHandling.SendNever;
          // Unknown stored text reads as Ask, matching the setter's fallback.
          default: return ReadReceiptHandling.Ask;
        }
      }

      set
      {
        ReadReceiptHandling type = value;
        string typeStr = Values.ReadReceiptSending_Ask;

        switch (type)
        {
          case ReadReceiptHandling.Ask: typeStr = Values.ReadReceiptSending_Ask; break;
          case ReadReceiptHandling.SendAlways: typeStr = Values.ReadReceiptSending_Always; break;
          case ReadReceiptHandling.SendNever: typeStr = Values.ReadReceiptSending_Never; break;
          default: typeStr = Values.ReadReceiptSending_Ask; break;
        }
        this.SetValue(SettingsKeys.ReadReceiptSending, typeStr);
      }
    }

    /// <summary>
    /// Gets or sets read receipt sender handling
    /// </summary>
    public ReadReceiptHandler ReadReceiptSender
    {
      get
      {
        string type = this.GetValue(SettingsKeys.ReadReceiptSender);

        switch (type)
        {
          case Values.ReadReceiptSender_Outlook: return ReadReceiptHandler.Outlook;
          case Values.ReadReceiptSender_Sync: return ReadReceiptHandler.Sync;
          default: return ReadReceiptHandler.Outlook;
        }
      }

      set
      {
        ReadReceiptHandler type = value;
        string typeStr = Values.ReadReceiptSender_Outlook;

        switch (type)
        {
          case ReadReceiptHandler.Outlook: typeStr = Values.ReadReceiptSender_Outlook; break;
          case ReadReceiptHandler.Sync: typeStr = Values.ReadReceiptSender_Sync; break;
          default: typeStr = Values.ReadReceiptSender_Outlook; break;
          
        }
        this.SetValue(SettingsKeys.ReadReceiptSender, typeStr);
      }
    }

    /// <summary>
    /// Gets or sets how the names of the address books are handled
    /// </summary>
    public AddressBooksNamesHandling SelectedAddressBooksNamesHandling
    {
      get
      {
        string type = this.GetValue(SettingsKeys.AddressBooksNamesHandling);

        switch (type)
        {
          case Values.AddressBooksHandling_Hierarchical: return AddressBooksNamesHandling.Hierarchical;
          case Values.AddressBooksHandling_NamesOnly: return AddressBooksNamesHandling.NamesOnly;
          case Values.AddressBooksHandling_DisplayPath: return AddressBooksNamesHandling.DisplayPath;
          case Values.AddressBooksHandling_Manual: return AddressBooksNamesHandling.Manual;
          // Unknown stored text reads as Manual, which is also the default stored value.
          default: return AddressBooksNamesHandling.Manual;
        }          
      }

      set
      {
        AddressBooksNamesHandling type = value;
        string typeStr = Values.AddressBooksHandling_Manual;

        switch(type)
        {
          case AddressBooksNamesHandling.Hierarchical: typeStr = Values.AddressBooksHandling_Hierarchical; break;
          case AddressBooksNamesHandling.NamesOnly: typeStr = Values.AddressBooksHandling_NamesOnly; break;
          case AddressBooksNamesHandling.DisplayPath: typeStr = Values.AddressBooksHandling_DisplayPath; break;
          case AddressBooksNamesHandling.Manual: typeStr = Values.AddressBooksHandling_Manual; break;
        }

        this.SetValue(SettingsKeys.AddressBooksNamesHandling, typeStr);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether files should be downloaded fully instead of downloading only the beginning of e-mail This is also threshold revert task
    /// </summary>
    public bool DownloadFilesFully
    {
      get
      {
        return this.GetBool(SettingsKeys.DownloadFilesFully);
      }

      set
      {
        this.SetBool(SettingsKeys.DownloadFilesFully, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether signatures and markups should be synchronized or not
    /// </summary>
    public bool SyncSignatures
    {
      get
      {
        return this.GetBool(SettingsKeys.SyncSignatures);
      }

      set
      {
        this.SetBool(SettingsKeys.SyncSignatures, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether new mail should play a sound.
    /// </summary>
    public bool NewMailPlaySound
    {
      get
      {
        return this.GetBool(SettingsKeys.NewMailPlaySound);
      }

      set
      {
        this.SetBool(SettingsKeys.NewMailPlaySound, value);
      }
    }

    /// <summary>
    /// Gets or sets the version of the settings database.
    /// </summary>
    public int DatabaseVersion
    {
      get
      {
        return this.GetInt(SettingsKeys.DatabaseVersion);
      }

      set
      {
        this.SetInt(SettingsKeys.DatabaseVersion, value);
      }
    }

    /// <summary>
    /// Gets a value indicating whether using Redemption is disabled.
    /// </summary>
    public bool RedemptionOff
    {
      get
      {
        return this.GetBool(SettingsKeys.RedemptionOff);
      }
    }

    /// <summary>
    /// Gets or sets the custom notification sound path to be played in case a new mail is received.
    /// </summary>
    public string NewMailSoundPath
    {
      get
      {
        return this.GetString(SettingsKeys.NewMailSoundPath);
      }

      set
      {
        this.SetString(SettingsKeys.NewMailSoundPath, value);
      }
    }

    /// <summary>
    /// Gets or sets the URL where the current version of the connector can be found.
    /// </summary>
    public string UpdateUrl
    {
      get
      {
        return this.GetString(SettingsKeys.Updateurl);
      }

      set
      {
        this.SetString(SettingsKeys.Updateurl, value);
      }
    }

    /// <summary>
    /// Gets or sets the version that was dismissed by the end-user during the dismiss time for version.
    /// </summary>
    public string UpdateDismissedVersion
    {
      get
      {
        return this.GetString(SettingsKeys.UpdateDismissedVersion);
      }

      set
      {
        this.SetString(SettingsKeys.UpdateDismissedVersion, value);
      }
    }

    /// <summary>
    /// Gets or sets the date when the update notification for a version was dismissed by the end-user.
    /// </summary>
    public string UpdateDismissDate
    {
      get
      {
        return this.GetString(SettingsKeys.UpdateDismissDate);
      }

      set
      {
        this.SetString(SettingsKeys.UpdateDismissDate, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether is notified that update was performed.
    /// </summary>
    public bool UpdateDismissed
    {
      get
      {
        return this.GetBool(SettingsKeys.UpdateDismissed);
      }

      set
      {
        this.SetBool(SettingsKeys.UpdateDismissed, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the temp folder for attachments has been created.
    /// </summary>
    public bool TempFolderCreated
    {
      get
      {
        return this.GetBool(SettingsKeys.TempFolderCreated);
      }

      set
      {
        this.SetBool(SettingsKeys.TempFolderCreated, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether logs should be deleted after the number of days.
    /// </summary>
    public bool DeleteLogs
    {
      get
      {
        return this.GetBool(SettingsKeys.DeleteLogs);
      }

      set
      {
        this.SetBool(SettingsKeys.DeleteLogs, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether application should accept all certificates
    /// </summary>
    public bool AlwaysTrustCertificate
    {
      get
      {
        return this.GetBool(SettingsKeys.AlwaysTrust);
      }

      set
      {
        this.SetBool(SettingsKeys.AlwaysTrust, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether TNEF is disabled
    /// </summary>
    public bool DisableTnef
    {
      get
      {
        return this.GetBool(SettingsKeys.DisableTnef);
      }

      set
      {
        this.SetBool(SettingsKeys.DisableTnef, value);
      }
    }

    /// <summary>
    /// Gets or sets download threshold settings
    /// </summary>
    public ThresholdSettings DownloadThresholdSettings
    {
      get
      {
        string type = this.GetValue(SettingsKeys.ThresholdSettings);

        switch (type)
        {
          case Values.ThresholdSettings_Custom: return ThresholdSettings.Custom;
          case Values.ThresholdSettings_Headers: return ThresholdSettings.Headers;
          case Values.ThresholdSettings_Full: return ThresholdSettings.Full;
          // Unknown stored text reads as Custom, which is also the default.
          default: return ThresholdSettings.Custom;
        }          
      }

      set
      {
        ThresholdSettings type = value;
        string typeStr = Values.ThresholdSettings_Custom;

        switch(type)
        {
          case ThresholdSettings.Custom: typeStr = Values.ThresholdSettings_Custom; break;
          case ThresholdSettings.Headers: typeStr = Values.ThresholdSettings_Headers; break;
          case ThresholdSettings.Full: typeStr = Values.ThresholdSettings_Full; break;
          default: typeStr = Values.ThresholdSettings_Custom; break;
        }

        this.SetValue(SettingsKeys.ThresholdSettings, typeStr);
      }
    }

    /// <summary>
    /// Gets or sets the used authentication to IMAP server
    /// </summary>
    public ImapAuthentication ImapAuthenticationType
    {
      get
      {
        // Note: due to further (possible) implementation of other types of authentication - extended from string
        string type = this.GetValue(SettingsKeys.ImapAuthenticationType);

        switch (type)
        {
          case Values.ImapAuthenticationType_CramMd5:
            return ImapAuthentication.Cram;
          case Values.ImapAuthenticationType_Plain:
            return ImapAuthentication.Plain;
          default:
            // Unknown text reads as Cram. The string "PLAIN" is also used by the line-security
            // settings, but under a different key.
            return ImapAuthentication.Cram;
        }
      }

      set
      {
        string type = Values.ImapAuthenticationType_CramMd5;

        switch (value)
        {
          case ImapAuthentication.Cram:
            type = Values.ImapAuthenticationType_CramMd5;
            break;
          case ImapAuthentication.Plain:
            type = Values.ImapAuthenticationType_Plain;
            break;
          default:
            type = Values.ImapAuthenticationType_CramMd5;
            break;
        }

        this.SetValue(SettingsKeys.ImapAuthenticationType, type);
      }
    }

    /// <summary>
    /// Gets or sets the log level
    /// </summary>
    public Zaltavex.GarviTra.Log.LogLevel LogLevel
    {
      get
      {
        // Note: due to further (possible) implementation of other types of log level - extended from string
        string type = this.GetValue(SettingsKeys.LogLevel);

        switch (type)
        {
          case Values.LogLevel_Debug:
            return GarviTra.Log.LogLevel.DEBUG;
          case Values.LogLevel_Low:
            return GarviTra.Log.LogLevel.LOW;
          case Values.LogLevel_Normal:
            return GarviTra.Log.LogLevel.NORMAL;
          case Values.LogLevel_High:
            return GarviTra.Log.LogLevel.HIGH;
          default:
            // Unknown stored text reads as DEBUG, although the default stored value is HIGH.
            return GarviTra.Log.LogLevel.DEBUG;
        }
      }

      set
      {
        // An out-of-range LogLevel value is stored as DEBUG.
        string level = Values.LogLevel_Debug;

        switch (value)
        {
          case GarviTra.Log.LogLevel.DEBUG:
            level = Values.LogLevel_Debug;
            break;
          case GarviTra.Log.LogLevel.LOW:
            level = Values.LogLevel_Low;
            break;
          case GarviTra.Log.LogLevel.NORMAL:
            level = Values.LogLevel_Normal;
            break;
          case GarviTra.Log.LogLevel.HIGH:
            level = Values.LogLevel_High;
            break;
        }

        this.SetValue(SettingsKeys.LogLevel, level);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating selected language
    /// </summary>
    public string Language
    {
      get
      {
        // Untrimmed, so the exact comparisons in LanguageNeedsSpace and HelpLocation see the
        // stored text as it is.
        return this.GetString(SettingsKeys.Language, false);
      }

      set
      {
        this.SetString(SettingsKeys.Language, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether checking for updates is enabled/disabled.
    /// </summary>
    public bool CheckForUpdates
    {
      get
      {
        return this.GetBool(SettingsKeys.UpdateCheck);
      }

      set
      {
        this.SetBool(SettingsKeys.UpdateCheck, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether or not the log is enabled
    /// </summary>
    public bool LogEnabled
    {
      get
      {
        return this.GetBool(SettingsKeys.LogEnabled);
      }

      set
      {
        this.SetBool(SettingsKeys.LogEnabled, value);
      }
    }

    /// <summary>
    /// Gets or sets the minutes since 12:00 AM 1/1/1970 day of update notification.
    /// </summary>
    /// <value>
    /// The date stored as units of 1 mins since Epoch(00:00:00 UTC, January 1, 1970).
    /// </value>
    public string UpdateRemindOn
    {
      get
      {
        return this.GetString(SettingsKeys.UpdateRemind);
      }

      set
      {
        this.SetString(SettingsKeys.UpdateRemind, value);
      }
    }

    /// <summary>
    /// Gets or sets the version of the connector available for an update.
    /// </summary>
    /// <value>
    /// The string converted version.
    /// </value>
    public string UpdateVersion
    {
      get
      {
        return this.GetString(SettingsKeys.UpdateVersion);
      }

      set
      {
        this.SetString(SettingsKeys.UpdateVersion, value);
      }
    }

    /// <summary>
    /// Gets or sets the time for which the update notification for a version should be delayed.
    /// </summary>
    public int UpdateDismissFor
    {
      get
      {
        return this.GetInt(SettingsKeys.UpdateDismissFor);
      }

      set
      {
        this.SetInt(SettingsKeys.UpdateDismissFor, value);
      }
    }

    /// <summary>
    /// Gets or sets the time interval for synchronizing the high priority folders.
    /// </summary>
    public int SynchronizePrioritySyncInterval
    {
      get
      {
        return this.GetInt(SettingsKeys.SyncSelectedFolders);
      }

      set
      {
        this.SetInt(SettingsKeys.SyncSelectedFolders, value);
      }
    }

    /// <summary>
    /// Gets or sets the time interval for synchronizing a standard priority folders.
    /// </summary>
    public int SynchronizeStandardSyncInterval
    {
      get
      {
        return this.GetInt(SettingsKeys.SyncSelectedFoldersStandard);
      }

      set
      {
        this.SetInt(SettingsKeys.SyncSelectedFoldersStandard, value);
      }
    }

    /// <summary>
    /// Gets or sets the number of days after which the logs should be deleted.
    /// </summary>
    public int DeleteAfterDays
    {
      get
      {
        return this.GetInt(SettingsKeys.DeleteAfterDays);
      }

      set
      {
        this.SetInt(SettingsKeys.DeleteAfterDays, value);
      }
    }

    /// <summary>
    /// Gets or sets a protection level of the password.
    /// </summary>
    /// <value>
    /// The protection level.
    /// </value>
    private int ProtectionLevel
    {
      get
      {
        // Holds a DataResponder.PasswordProtectionLevels value as an integer; Update raises it and
        // Password reads it to choose the encryption.
        return this.GetInt(SettingsKeys.ProtectionLevel);
      }

      set
      {
        this.SetInt(SettingsKeys.ProtectionLevel, value);
      }
    }

    /// <summary>
    /// Gets or sets the time interval for folder structure sync.
    /// </summary>
    public int SynchronizeFolderStructureInterval
    {
      get
      {
        return this.GetInt(SettingsKeys.FolderSyncInterval);
      }

      set
      {
        this.SetInt(SettingsKeys.FolderSyncInterval, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to keep the connection alive.
    /// </summary>
    public bool KeepConnectionAlive
    {
      get
      {
        return this.GetBool(SettingsKeys.KeepConnectionAlive);
      }

      set
      {
        this.SetBool(SettingsKeys.KeepConnectionAlive, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to synchronize immediately.
    /// </summary>
    public bool SynchronizeImmediately
    {
      get
      {
        return this.GetBool(SettingsKeys.SyncImmediately);
      }

      set
      {
        this.SetBool(SettingsKeys.SyncImmediately, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to use Outlook Sync time.
    /// </summary>
    public bool UseOutlookSyncTime
    {
      get
      {
        return this.GetBool(SettingsKeys.UseOutlookTime);
      }

      set
      {
        this.SetBool(SettingsKeys.UseOutlookTime, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the first run of the connector.
    /// </summary>
    public bool FirstRun
    {
      get
      {
        return this.GetBool(SettingsKeys.FirstRun);
      }

      set
      {
        this.SetBool(SettingsKeys.FirstRun, value);
      }
    }

    /// <summary>
    /// Gets or sets warning for user about ANTIVIR.
    /// </summary>
    public string AntivirWarning
    {
      get
      {
        return this.GetString(SettingsKeys.AntivirWarning);
      }

      set
      {
        this.SetString(SettingsKeys.AntivirWarning, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to use SSO. If user has enough rights. Value defined from server.
    /// </summary>
    public bool UseSso
    {
      get
      {
        return this.GetBool(SettingsKeys.UseSso);
      }

      set
      {
        this.SetBool(SettingsKeys.UseSso, value);
      }
    }

    /// <summary>
    /// Gets or sets the IMAP port.
    /// </summary>
    /// <value>
    /// The IMAP port.
    /// </value>
    public int Port
    {
      get
      {
        return this.GetInt(SettingsKeys.Port);
      }

      set
      {
        this.SetInt(SettingsKeys.Port, value);
      }
    }

    /// <summary>
    /// Gets or sets the POP3 port.
    /// </summary>
    /// <value>
    /// The POP3 port.
    /// </value>
    public int Pop3Port
    {
      get
      {
        return this.GetInt(SettingsKeys.Pop3Port);
      }

      set
      {
        this.SetInt(SettingsKeys.Pop3Port, value);
      }
    }

    /// <summary>
    /// Gets or sets the SMTP port.
    /// </summary>
    /// <value>
    /// The SMTP port.
    /// </value>
    public int SmtpPort
    {
      get
      {
        return this.GetInt(SettingsKeys.SmtpPort);
      }

      set
      {
        this.SetInt(SettingsKeys.SmtpPort, value);
      }
    }

    /// <summary>
    /// Gets or sets the server SMTP port.
    /// </summary>
    public int ServerSmtpPort
    {
      get
      {
        return this.GetInt(SettingsKeys.ServerSmtpPort);
      }

      set
      {
        this.SetInt(SettingsKeys.ServerSmtpPort, value);
      }
    }

    /// <summary>
    /// Gets or sets the server password expiration.
    /// </summary>
    public string ServerPasswordExpiration
    {
      get
      {
        return this.GetString(SettingsKeys.ServerPasswordExpiration);
      }

      set
      {
        this.SetString(SettingsKeys.ServerPasswordExpiration, value);
      }
    }

    /// <summary>
    /// Gets a value indicating whether server password expiration is disabled.
    /// </summary>
    public bool IsServerPasswordExpirationDisabled
    {
      get
      {
        // Matches name=value pairs separated by '&'; "a=1&b=30" yields the values "1" and "30".
        MatchCollection matches = Regex.Matches(this.ServerPasswordExpiration, @"(([^&=]+)=([^&=#]*))", RegexOptions.Compiled);
        bool disabled = false;
        try 
        {
          // Every matched value is parsed before the first is tested, so the result is true only
          // when the first value is 1 and all values are integers: "a=1&b=30" is true, "b=30&a=1"
          // and "a=1&b=x" are false.
          if (matches.Cast<Match>().Select(match => int.Parse(match.Groups[3].Value)).ToList()[0] == 1)
          {
            disabled = true;
          }
        }
        catch
        {
          // An empty setting, which has no matches so index 0 throws, and any non-integer value
          // end here and read as not disabled.
          disabled = false;
        }

        return disabled;
      }
    }

    /// <summary>
    /// Gets a value indicating whether receiving line is secured.
    /// </summary>
    public bool LineSecured
    {
      get
      {
        // Goes through Instance, which is this same object because only Nested creates one.
        return (ConnectorSettings.Instance.LineSecurityLevel != LineSecurity.Plain);
      }
    }

    /// <summary>
    /// Gets a value indicating whether sending line is secured.
    /// </summary>
    public bool SmtpLineSecured
    {
      get
      {
        return (ConnectorSettings.Instance.SmtpLineSecurityLevel != LineSecurity.Plain);
      }
    }

    /// <summary>
    /// Gets a value indicating whether to use Ssl.
    /// </summary>
    public bool UseSsl
    { 
      get
      {
        // Only Tls counts; StartTls leaves this false, and ConstructCredentials passes this value
        // on.
        return (this.LineSecurityLevel == LineSecurity.Tls);
      }
    }

    /// <summary>
    /// Gets a value indicating whether send connection security level is set to TLS or not.
    /// </summary>
    public bool SmtpUseSsl
    {
      get
      {
        return (this.SmtpLineSecurityLevel == LineSecurity.Tls);
      }
    }    

    /// <summary>
    /// Gets or sets a value indicating whether client should be run in groupware only mode.
    /// </summary>
    public bool GroupwareOnly
    {
      get
      {
        return this.GetBool(SettingsKeys.GroupwareOnly);
      }

      set
      {
        this.SetBool(SettingsKeys.GroupwareOnly, value);
      }
    }

    /// <summary>
    /// Gets or sets the username.
    /// Example: "jsmith"
    /// </summary>
    public string Username
    {
      get
      {
        return this.GetString(SettingsKeys.Username);
      }

      set
      {
        this.SetString(SettingsKeys.Username, value);
      }
    }

    /// <summary>
    /// Gets or sets the email.
    /// Example: "jsmith@example.com"
    /// </summary>
    public string Email
    {
      get
      {
        return this.GetString(SettingsKeys.Email);
      }

      set
      {
        this.SetString(SettingsKeys.Email, value);
      }
    }

    /// <summary>
    /// Gets or sets the display name of the account.
    /// Example: "John Smith &lt;jsmith@example.com&gt;"
    /// </summary>
    public string DisplayName
    {
      get
      {
        return this.GetString(SettingsKeys.DisplayName);
      }

      set
      {
        this.SetString(SettingsKeys.DisplayName, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to remember password.
    /// </summary>
    public bool RememberPassword
    {
      get
      {
        return this.GetBool(SettingsKeys.SavePassword);
      }

      set
      {
        this.SetBool(SettingsKeys.SavePassword, value);
      }
    }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    public string Password
    {
      get
      {
        // When the password is not remembered, the value lives only in m_temporaryPassword and is
        // gone when the process ends.
        if (this.RememberPassword)
        {
          // Read untrimmed, since leading or trailing spaces may belong to an unprotected
          // password.
          string password = this.GetString(SettingsKeys.Password, false);
          
          // Decryption follows the stored PROTECTIONLEVEL; an unrecognised level returns the
          // stored text as it is.
          switch (this.ProtectionLevel)
          {
            case (int)DataResponder.PasswordProtectionLevels.Unprotected:
              return password;
            case (int)DataResponder.PasswordProtectionLevels.ProtectionWithStaticKey:
              return this.DecryptPassword(password);
            case (int)DataResponder.PasswordProtectionLevels.ProtectionWithConnectorSpecificKey:
              return DataResponder.DecryptPassword(password, this.DatabaseModifier);
            default:
              return password;
          }          
        }

        return this.m_temporaryPassword;
      }

      set
      {
        // RememberPassword must be set before Password, because this branch decides whether the
        // value is persisted or kept only in memory.
        if (this.RememberPassword)
        {
          string valueToStore = null;
          // Encryption follows the current PROTECTIONLEVEL, which is why Update writes the
          // password with SetString directly instead of through this setter.
          switch (this.ProtectionLevel)
          {
            case (int)DataResponder.PasswordProtectionLevels.Unprotected:
              {
                valueToStore = value;
                break;
              }

            case (int)DataResponder.PasswordProtectionLevels.ProtectionWithStaticKey:
              {
                valueToStore = this.EncryptPassword(value);
                break;
              }

            case (int)DataResponder.PasswordProtectionLevels.ProtectionWithConnectorSpecificKey:
              {
                // The connector-specific level encrypts with DatabaseModifier; NewProfilePassword
                // creates a modifier before calling this setter.
                valueToStore = DataResponder.EncryptPassword(value, this.DatabaseModifier);
                break;
              }
          }

          this.SetString(SettingsKeys.Password, valueToStore);
        }
        else
        {
          // Kept in memory only; Save also blanks the stored PASSWORD row when RememberPassword is
          // false.
          this.m_temporaryPassword = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether server wins in case of conflict.
    /// </summary>
    public bool ServerWins
    {
      get
      {
        return this.GetBool(SettingsKeys.Resolution);
      }

      set
      {
        this.SetBool(SettingsKeys.Resolution, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether is full sync offline threshold in MBytes.
    /// </summary>
    public int FullSyncThreshold
    {
      get
      {
        return this.GetInt(SettingsKeys.FullSyncThreshold);
      }

      set
      {
        this.SetInt(SettingsKeys.FullSyncThreshold, value);
      }
    }

    /// <summary>
    /// Gets or sets the processing thread sleep period.
    /// </summary>
    /// <value>
    /// The processing sleep.
    /// </value>
    public int ProcessingSleep
    {
      get
      {
        return this.GetInt(SettingsKeys.ProcessingSleep);
      }

      set
      {
        this.SetInt(SettingsKeys.ProcessingSleep, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether synchronize items is enabled in last n days. (0 = do not check)
    /// </summary>
    public int SyncForNDays
    {
      get
      {
        return this.GetInt(SettingsKeys.SyncForNDays);
      }

      set
      {
        this.SetInt(SettingsKeys.SyncForNDays, value);
      }
    }
    
    /// <summary>
    /// Checks whether the date lies within the last n synchronized days.
    /// </summary>
    /// <param name="date">Date to check</param>
    /// <returns>
    /// A value indicating whether the date is in the interval.
    /// </returns>
    public bool IsSyncForNDays(DateTime date)
    {
      // Only calendar dates count; the time of day is ignored and a future date gives a negative
      // count.
      int numberOfDays = (DateTime.Today - date.Date).Days;

      // With SyncForNDays 7, a date 6 days ago is inside and 7 days ago is outside; 0 turns the
      // limit off, and with a positive limit future dates are inside.
      return (numberOfDays < Instance.SyncForNDays || Instance.SyncForNDays == 0);
    }

    /// <summary>
    /// Gets or sets a value for synchronize items is enabled in last n days.
    /// </summary>
    public string ChangedSyncFolderForNDays
    {
      get
      {
        return this.GetString(SettingsKeys.IsSyncFolderForNDays);
      }

      set
      {
        this.SetString(SettingsKeys.IsSyncFolderForNDays, value);
      }
    }

    /// <summary>
    /// Gets an encoded value indicating if e-mail should be downloaded fully converted to bytes.
    /// </summary>
    public int MessageSyncThreshold
    {
      get
      {
        // The multiplier in megabytes is converted to bytes and truncated: 0.7 * 1024 * 1024 =
        // 734003.2 gives 734003. Multipliers of 2048 or more do not fit in an int.
        return (int)(Instance.MessageSyncThresholdMultiplier * 1024 * 1024);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating if e-mail should be downloaded fully converted to bytes.
    /// </summary>
    public double MessageSyncThresholdMultiplier
    {
      get
      {
        string valueStr = this.GetValue(SettingsKeys.MessageSyncThresholdMulti);

        // Accepts only digits and a decimal point in invariant form, so "0.7" parses but "0,7",
        // "-1" or "1E-05" throw FormatException.
        return double.Parse(valueStr, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
      }

      set
      {
        // Written in invariant form so the '.' separator holds under any UI culture. To read back,
        // the value must be non-negative and not below 0.0001, where it would format in exponent
        // notation.
        this.SetValue(SettingsKeys.MessageSyncThresholdMulti, value.ToString(CultureInfo.InvariantCulture));
      }
    }

    /// <summary>
    /// Gets a value indicating whether Settings are stored to back-end
    /// </summary>
    public bool IsSaved { get; private set; }

    /// <summary>
    /// Gets a value indicating whether Settings are loaded from the backend.
    /// </summary>
    public bool IsLoaded { get; private set; }

    /// <summary>
    /// Gets a value indicating whether database was set (Initial state)
    /// </summary>
    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Gets or sets ApplicationDataPath.
    /// </summary>
    public string ApplicationDataPath { get; set; }

    /// <summary>
    /// Gets a value indicating whether ribbon gui is used.
    /// </summary>
    public bool IsRibbonGui
    {
      get
      {
        OutlookVersion curVer = this.GetRuntimeOutlookVersion();
        // Because of that mapping, this is also true before the runtime version has been set.
        return (curVer == OutlookVersion.OUTLOOK_VERSION_2013 ||
               curVer == OutlookVersion.OUTLOOK_VERSION_2016 ||
               curVer == OutlookVersion.OUTLOOK_VERSION_NEWER);
      }
    }

    /// <summary>
    /// Sets the runtime version of Outlook
    /// </summary>
    /// <param name="version">The runtime version of Outlook</param>
    public void SetRuntimeOutlookVersion(UInt32 version)
    {
      // Stored raw; it is mapped to OutlookVersion on each call to GetRuntimeOutlookVersion.
      this.m_outlookVersion = version;
    }

    /// <summary>
    /// Gets the runtime version of Outlook
    /// </summary>
    /// <returns>OutlookVersion enum value</returns>
    public OutlookVersion GetRuntimeOutlookVersion()
    {
      // Every unlisted number maps to NEWER, including 13, the 0 held before
      // SetRuntimeOutlookVersion is called, and any later release; UNKNOWN is never returned.
      OutlookVersion ver = OutlookVersion.OUTLOOK_VERSION_UNKNOWN;
      switch (this.m_outlookVersion)
      {
        case 12:
          ver = OutlookVersion.OUTLOOK_VERSION_2007;
          break;
        case 14:
          ver = OutlookVersion.OUTLOOK_VERSION_2010;
          break;
        case 15:
          ver = OutlookVersion.OUTLOOK_VERSION_2013;
          break;
        case 16:
          ver = OutlookVersion.OUTLOOK_VERSION_2016;
          break;
        default:
          ver = OutlookVersion.OUTLOOK_VERSION_NEWER;
          break;
      }

      return ver;
    }
    
    /// <summary>
    /// Initializes the specified database.
    /// </summary>
    /// <param name="database">The database.</param>
    /// <param name="pop3Account">The pop3 account.</param>
    public void Initialize(Database database, RDOPOP3Account pop3Account)
    {
      lock (this.Locker)
      {
        // A null database leaves the instance untouched: IsInitialized stays false and no cipher
        // is created, so Load and Save do nothing and EncryptPassword has no cipher to use.
        if (database != null)
        {
          this.m_database = database;
          this.IsInitialized = true;
          this.m_pop3Account = pop3Account;

          // RIJNDAEL
          int keysize = 256;
          // The key and IV depend only on these constants, so values encrypted in an earlier run
          // still decrypt. Changing any of them makes stored static-key passwords unreadable, and
          // DecryptPassword then returns an empty string.
          string hashAlgorithm = @"SHA1";
          string passPhrase = @"PASSPHRASE_PLACEHOLDER";
          string saltValue = @"SALT_PLACEHOLDER";
          // The IV is the ASCII bytes of this string and must be exactly 16 characters, the
          // 128-bit Rijndael block; any other length makes the IV assignment throw.
          string initVector = @"IV_PLACEHOLDER16";

          // The key is derived with SHA1 and 2 iterations from the pass phrase and salt bytes; the
          // same inputs always give the same key.
          PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, System.Text.Encoding.ASCII.GetBytes(saltValue), hashAlgorithm, 2);
          
          // 256 / 8 = 32 key bytes, so the cipher runs with a 256-bit key and the default 128-bit
          // block.
          byte[] rijndaelKeyGennerated = password.GetBytes(keysize / 8);
          // Padding stays at the RijndaelManaged default, PKCS7; EncryptPassword and
          // DecryptPassword share this object and so this padding.
          this.m_rijndael = new RijndaelManaged
          {
              Mode = CipherMode.CBC,
              IV = System.Text.Encoding.ASCII.GetBytes(initVector),
              Key = rijndaelKeyGennerated
          };
        }
      }
    }

    /// <summary>
    /// Constructs the credentials.
    /// </summary>
    /// <returns>
    /// The connection credentials.
    /// </returns>
    public OutlookConnectorObjects.Objects.LoginCredentials ConstructCredentials()
    {
      // The Password getter may decrypt here, so with static-key protection Initialize must
      // already have run.
      return new OutlookConnectorObjects.Objects.LoginCredentials
      {
        Username = this.Username,
        Password = this.Password,
        Hostname = this.Hostname,
        Port = this.Port,
        UseSsl = this.UseSsl
      };
    }

    /// <summary>
    /// Loads this instance.
    /// </summary>
    public void Load()
    {
      lock (this.Locker)
      {
        if (this.IsInitialized)
        {
          try
          {
            // Set before reading, so a failure part-way leaves IsLoaded false while the rows read
            // so far stay applied over the defaults.
            this.IsLoaded = true;
            foreach (object[] row in this.m_database.LoadSettingsRows())
            {
              // Column 0 is the key and column 1 the value. A non-string cell becomes null, and a
              // null key makes ContainsKey throw, which ends the load with IsLoaded false.
              string newkey = row[0] as string;
              string newval = row[1] as string;

              this.LogSettings(newkey, newval);

              // Stored rows override the defaults, and keys not among the defaults are added, so
              // GetValue accepts them afterwards.
              if (!this.m_settings.ContainsKey(newkey))
              {
                this.m_settings.Add(newkey, newval);
              }
              else
              {
                this.m_settings[newkey] = newval;
              }
            }
          }
          catch (Exception)
          {
            // Exceptions are not rethrown; IsLoaded is the only sign of failure.
            this.IsLoaded = false;
          }
        }
      }
    }

    /// <summary>
    /// Updates settings to latest version. Make sure, that this is executed on startup.
    /// </summary>
    public void Update()
    {
      // Expects Initialize and Load to have run; without Initialize the Save and Load calls below
      // do nothing and migrated values stay in memory only.
      lock (this.Locker)
      {
        // Password protection is migrated one level per block: unprotected to static key, then
        // static key to connector-specific key. The second check re-reads PROTECTIONLEVEL, so an
        // unprotected password passes through both steps in one call.
        if (this.RememberPassword) 
        {
          string password = null;
          if (this.ProtectionLevel == ((int)DataResponder.PasswordProtectionLevels.Unprotected))
          {            
            password = this.GetString(SettingsKeys.Password, false);

            // Written through SetString rather than the Password setter, because the setter would
            // encrypt according to the level still stored, not the level being migrated to.
            this.SetString(SettingsKeys.Password, this.EncryptPassword(password));

            this.SetInt(SettingsKeys.ProtectionLevel, (int)DataResponder.PasswordProtectionLevels.ProtectionWithStaticKey);

            // The new ciphertext and the new PROTECTIONLEVEL go to the database in the same save,
            // and the reload makes memory match what was written before the next stage starts.
            this.Save();
            this.Load();            
          }

          if (this.ProtectionLevel == (int)DataResponder.PasswordProtectionLevels.ProtectionWithStaticKey)
          {
            // A new modifier replaces any existing one; the password is decrypted with the static
            // key and re-encrypted with this modifier, so the modifier and the password must be
            // saved together.
            this.DatabaseModifier = DataResponder.GenerateEntropy();
            password = this.DecryptPassword(this.GetString(SettingsKeys.Password, false));

            this.SetString(SettingsKeys.Password, DataResponder.EncryptPassword(password, this.DatabaseModifier));

            this.SetInt(SettingsKeys.ProtectionLevel, (int)DataResponder.PasswordProtectionLevels.ProtectionWithConnectorSpecificKey);

            this.Save();
            this.Load();
          }
        }

        // One-time migration to database version 10. A fresh install skips it, because the
        // in-memory default for DATABASEVERSION is already "10" until a stored row says otherwise.
        if (this.DatabaseVersion < 10)
        {
          // Logging is forced on, and LOW or NORMAL is raised to HIGH; DEBUG stays as it is.
          if (!this.LogEnabled)
          {
            this.LogEnabled = true;
            this.LogLevel = GarviTra.Log.LogLevel.HIGH; 
          }
          else if (this.LogLevel == GarviTra.Log.LogLevel.LOW || this.LogLevel == GarviTra.Log.LogLevel.NORMAL)
          {
            this.LogLevel = GarviTra.Log.LogLevel.HIGH; 
          }

          // The old boolean USESSL and SMTPUSESSL entries become the new level settings: true
          // gives Tls, false gives StartTls; this migration never produces Plain.
          if (this.GetBool("USESSL"))
          {
            this.LineSecurityLevel = LineSecurity.Tls;
          }
          else
          {
            this.LineSecurityLevel = LineSecurity.StartTls;
          }

          if (this.GetBool("SMTPUSESSL"))
          {
            this.SmtpLineSecurityLevel = LineSecurity.Tls;
          }
          else
          {
            this.SmtpLineSecurityLevel = LineSecurity.StartTls;
          }

          // Stamping the version makes the block run once; the Save and Load below persist the
          // migrated values and read them back.
          this.DatabaseVersion = 10;

          this.Save();
          this.Load();
        }
      }
    }

    /// <summary>
    /// Saves the update version and url.
    /// </summary>
    public void SaveUpdateVersion()
    {
      lock (this.Locker)
      {
        // Writes just these two rows immediately, without touching IsSaved and without the filter
        // in Save that leaves UPDATEVERSION out.
        if (this.IsInitialized)
        {
          string keyStr;
          string valStr;

          // The assignments inside the argument list set keyStr and valStr, so the same pair is
          // logged and then written.
          this.LogSettings(keyStr = SettingsKeys.UpdateVersion, valStr = Instance.UpdateVersion);
          this.SaveSingleValue(keyStr, valStr);

          this.LogSettings(keyStr = SettingsKeys.Updateurl, valStr = Instance.UpdateUrl);
          this.SaveSingleValue(keyStr, valStr);
        }
      }
    }

    // Used to update selected settings in database immediately 
    private void SaveSingleValue(string key, string value)
    {
      // No lock and no IsInitialized check here; every caller holds Locker and has checked
      // IsInitialized, since m_database is null before Initialize.
      this.m_database.SaveSettingsRow(key, value);
    }

    /// <summary>
    /// Saves this instance.
    /// </summary>
    public void Save()
    {
      lock (this.Locker)
      {
        if (this.IsInitialized)
        {
          // Each call clears FIRSTRUN in memory before writing, whether or not the write then
          // succeeds.
          try
          {
            // Erase FirstRun flag
            this.FirstRun = false;

            if (!this.RememberPassword)
            {
              // With no remembered password the stored row is blanked at once, because the bulk
              // write below leaves PASSWORD out.
              this.SaveSingleValue(SettingsKeys.Password, string.Empty);
            }

            Dictionary<string, string> row = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in this.m_settings)
            {
              // UPDATEVERSION is never part of the bulk write; only SaveUpdateVersion stores it.
              if (pair.Key != SettingsKeys.UpdateVersion)
              {
                if (pair.Key != SettingsKeys.Password || this.RememberPassword)
                {
                  // Password and modifier are written but kept out of the log.
                  if (pair.Key != SettingsKeys.Password && pair.Key != SettingsKeys.DatabaseModifier)
                  {
                    this.LogSettings(pair.Key, pair.Value);
                  }
                  
                  row.Add(pair.Key, pair.Value);
                }
              }
            }

            this.m_database.SaveSettingsRows(row);

            // Any later SetValue resets IsSaved, even one that stores an unchanged value.
            this.IsSaved = true;
          }
          catch (Exception)
          {
            // Failures are not rethrown; callers learn of them only through IsSaved.
            this.IsSaved = false;
          }
        }
      }
    }

    /// <summary>
    /// Gets folders database sync Tree
    /// </summary>
    /// <returns> Folder tree </returns>
    public Folder GetDBSyncList()
    {
      lock (this.Locker)
      {
        return this.m_database.GetFoldersTree();
      }
    }

    /// <summary>
    /// Stores folders database sync Tree
    /// </summary>
    /// <param name="sFolder"> Folder root </param>
    public void SetDBSyncList(Folder sFolder)
    {
      lock (this.Locker)
      {
        List<Folder> folders = this.m_database.GetFolders();
        if (folders != null)
        {
          Dictionary<string, Folder> hashId = new Dictionary<string, Folder>();
          // The dialog tree is flattened into hashId; stored folders are then looked up by their
          // OutlookId.
          sFolder.ToHash(hashId);

          foreach (Folder iFolder in folders)
          {
            Folder dialogFolder;
            // Stored folders missing from the dialog tree are left unchanged, and only folders
            // whose sync or special flags differ are written back.
            if (hashId.TryGetValue(iFolder.OutlookId, out dialogFolder))
            {
              if (dialogFolder.IsAutomaticallySynchronized != iFolder.IsAutomaticallySynchronized ||
                  dialogFolder.SyncAllSubFolders != iFolder.SyncAllSubFolders ||
                  dialogFolder.SpecialFlags != iFolder.SpecialFlags)
              {
                this.m_database.UpdateFolderAutoSyncAndSpecialFlags(dialogFolder);
              }
            }
          }
        }

        // Recomputed from the database after the updates, so it must stay after the loop; it also
        // runs when GetFolders returns null.
        this.SetAddedFolderAutoSync = this.m_database.IsAllFoldersAutoSync();
      }
    }

    /// <summary>
    /// Sets new profile password
    /// </summary>
    /// <param name="password">User password</param>
    public void NewProfilePassword(string password)
    {
      lock (this.Locker)
      {
        // A modifier is generated only when none exists, so passwords already encrypted with the
        // current one stay decryptable.
        if (this.DatabaseModifier == null || this.DatabaseModifier.Length == 0)
        {
          this.DatabaseModifier = DataResponder.GenerateEntropy();
        }

        // Must follow the modifier assignment, because the connector-specific protection level
        // encrypts with DatabaseModifier.
        this.Password = password;
      }

      // Outside the lock, but Save and Load each take Locker themselves; Load then re-reads every
      // setting from the database.
      this.Save();
      this.Load();
    } 

    /// <summary>
    /// Channels for a boolean getter
    /// </summary>
    /// <param name="name">Setting name</param>
    /// <returns>Setting value</returns>
    private bool GetBool(string name)
    {
      // Exact, case-sensitive match against "TRUE"; "true", an empty string or any other text
      // reads as false.
      return this.GetValue(name) == Values.True;
    }

    /// <summary>
    /// Channels for a boolean setter
    /// </summary>
    /// <param name="name">Setting name</param>
    /// <param name="value">Setting value</param>
    private void SetBool(string name, bool value)
    {
      this.SetValue(name, value ? Values.True : Values.False);
    }

    /// <summary>
    /// Channels for a integer getter
    /// </summary>
    /// <param name="name">Setting name</param>
    /// <returns> Setting value </returns>
    private int GetInt(string name)
    {
      // Parsed with the current culture; an empty or non-numeric stored value throws
      // FormatException, so every integer setting needs a numeric default in m_settings.
      return int.Parse(this.GetValue(name));
    }

    /// <summary>
    /// Channels for a integer setter
    /// </summary>
    /// <param name="name"> Setting name </param>
    /// <param name="value"> Setting value </param>
    private void SetInt(string name, int value)
    {
      // Written with the current culture, matching the parse in GetInt.
      this.SetValue(name, value.ToString());
    }

    /// <summary>
    /// Channels for a string getter
    /// </summary>
    /// <param name="name">Setting name</param>
    /// <returns> Setting value </returns>
    private string GetString(string name)
    {
      // Trims by default; the password, language and Base64-encoded settings are read with
      // trimming off.
      return this.GetString(name, true);
    }

    /// <summary>
    /// Channels for a string getter
    /// </summary>
    /// <param name="name">Setting name</param>
    /// <param name="trim">Setting value trim</param>
    /// <returns> Setting value </returns>
    private string GetString(string name, bool trim)
    {
      string value = this.GetValue(name);
      if (!trim)
      {
        return value;
      }

      return this.Trim(value);
    }

    /// <summary>
    /// Channels for a string setter
    /// </summary>
    /// <param name="name"> Setting name </param>
    /// <param name="value"> Setting value </param>
    private void SetString(string name, string value)
    {
      this.SetValue(name, value);
    }

    /// <summary>
    /// Gets string setting value
    /// </summary>
    /// <param name="name">Setting name</param>
    /// <returns> Setting value </returns>
    private string GetValue(string name)
    {
      lock (this.Locker)
      {
        // Every key read here must exist in the m_settings initializer or in a loaded row,
        // otherwise the indexer throws KeyNotFoundException. A new SettingsKeys constant needs a
        // default entry too.
        return this.m_settings[name];
      }
    }

    /// <summary>
    /// Sets string setting value
    /// </summary>
    /// <param name="name"> Setting name </param>
    /// <param name="value"> Setting value </param>
    private void SetValue(string name, string value)
    {
      lock (this.Locker)
      {
        // The indexer adds a missing key, so a value set here is written by Save even without a
        // default entry.
        this.m_settings[name] = value;
        // Marked unsaved on every call, even when the value is unchanged.
        this.IsSaved = false;
      }
    }

    /// <summary>
    /// Encode string base 64
    /// </summary>
    /// <param name="value"> Source string </param>
    /// <returns> Encoded string </returns>
    private string EncodeBase64String(string value)
    {
      // Text becomes UTF-16 (Encoding.Unicode) bytes before Base64, e.g. "Hi" is stored as
      // "SABpAA=="; null and empty pass through unchanged.
      if (!string.IsNullOrEmpty(value))
      {
        ////// Encode string to bytes
        return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(value));
      }

      return value;
    }

    /// <summary>
    /// Decode string from base 64
    /// </summary>
    /// <param name="value"> Source string </param>
    /// <returns> Decoded string </returns>
    private string DecodeBase64String(string value)
    {
      if (!string.IsNullOrEmpty(value))
      {
        // Mirrors EncodeBase64String with UTF-16 bytes; a stored value that is not valid Base64
        // throws FormatException to the caller.
        return System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(value));
      }

      return value;
    }

    /// <summary>
    /// Log settings (exludes password and database modifier)
    /// </summary>
    /// <param name="name"> setting name </param>
    /// <param name="value"> setting value </param>
    private void LogSettings(string name, string value)
    {
      // Password and database modifier never reach the log; Save applies the same filter before
      // calling here.
      if (name != SettingsKeys.Password && name != SettingsKeys.DatabaseModifier)
      {
        Logger.Instance.WriteLog(string.Format("SETTINGS: {0}:{1}", name, value));
      }
    }

    /// <summary>
    /// Trim string value
    /// </summary>
    /// <param name="value">String to trim</param>
    /// <returns> Trimmed string </returns>
    private string Trim(string value)
    {
      string trimmedValue = value;
      if (!string.IsNullOrEmpty(value))
      {
        // Only space, newline, tab and carriage return are removed; other whitespace, such as a
        // non-breaking space, stays.
        trimmedValue = value.Trim(new char[] { ' ', '\n', '\t', '\r' });
      }

      return trimmedValue;
    }

    /// <summary>
    /// Encrypts password using the Rijndael in-place procedure.
    /// </summary>
    /// <param name="password">Password to encrypt.</param>
    /// <returns>
    /// Encrypted password.
    /// </returns>
    private string EncryptPassword(string password)
    {
      // An empty password is stored as an empty string rather than ciphertext, and DecryptPassword
      // maps empty back to empty.
      if (string.IsNullOrEmpty(password))
      {
        return string.Empty;
      }

      // UTF-8 here must match the UTF-8 decode in DecryptPassword.
      byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(password);
      byte[] cipherTextBytes;

      using (ICryptoTransform encryptor = this.m_rijndael.CreateEncryptor())
      {
        using (MemoryStream memoryStream = new MemoryStream())
        {
          using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
          {
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock writes the PKCS7 padding of the last block. Example: a 5-byte
            // password pads to one 16-byte block, 24 Base64 characters; a 16-byte password pads to
            // 32 bytes, 44 characters.
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();
          }

          cipherTextBytes = memoryStream.ToArray();
          memoryStream.Close();
        }
      }

      return Convert.ToBase64String(cipherTextBytes);
    }

    /// <summary>
    /// Decrypts password using the Rijndael in-place procedure.
    /// </summary>
    /// <param name="password">Password to decrypt.</param>
    /// <returns>
    /// Decrypted password.
    /// </returns>
    private string DecryptPassword(string password)
    {
      if (string.IsNullOrEmpty(password))
      {
        return string.Empty;
      }

      try
      {
        byte[] cipherTextBytes = Convert.FromBase64String(password);
        // Plaintext is never longer than the ciphertext, so a buffer of the ciphertext length is
        // enough; decryptedByteCount gives the real length after the padding is removed.
        byte[] plainTextBytes = new byte[cipherTextBytes.Length];
        int decryptedByteCount;

        using (ICryptoTransform decryptor = this.m_rijndael.CreateDecryptor())
        {
          using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
          {
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            {
              decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
              cryptoStream.Close();
            }

            memoryStream.Close();
          }
        }

        return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
      }
      catch (Exception)
      {
        // Bad Base64, a different key or broken padding all end here, so an empty result can mean
        // an empty or an unreadable password.
        return string.Empty;
      }
    }
    #region Enum

    /// <summary>
    /// Handling of select address books
    /// </summary>
    public enum AddressBooksNamesHandling
    {
      /// <summary>
      /// Use hierarchical names handling
      /// </summary>
      Hierarchical,
      
      /// <summary>
      /// Use names only handling 
      /// </summary>
      NamesOnly,
      
      /// <summary>
      /// Use display path handling
      /// </summary>
      DisplayPath,
    
      /// <summary>
      /// Use manual handling
      /// </summary>
      Manual,

      /// <summary>
      /// Aliases share the underlying value of the member they name, so a switch lists only the
      /// primary members; an alias as an extra case label would not compile.
      /// </summary>
      INDEXANDMAILBOX = Hierarchical,
      abhFirstAndLastName = Hierarchical,
      USEDEFAULTNAME = NamesOnly,
      DisplayNames = NamesOnly,
      abhSimple = NamesOnly,
      DISPLAYPATH = DisplayPath,
      Path = DisplayPath,
      abhLeaveAsIs = DisplayPath,
      USEORIGINALNAMES = Manual,
      abhUnknown = Manual
    }

    /// <summary>
    /// Line security
    /// </summary>
    public enum LineSecurity
    {
      /// <summary>
      /// Line is not secured
      /// </summary>
      Plain,
      
      /// <summary>
      /// Line is secured by STARTTLS
      /// </summary>
      StartTls,
      
      /// <summary>
      /// Line is secured by TLS
      /// </summary>
      Tls,

      /// <summary>
      /// Encrypted and Secure alias StartTls, not Tls, so UseSsl is false for them.
      /// </summary>
      STARTTLS = StartTls,
      SSL = Tls,
      Encrypted = StartTls,
      Secure = StartTls
    }

    /// <summary>
    /// Read receipt sender handling
    /// </summary>
    public enum ReadReceiptHandler
    {
      /// <summary>
      /// Read Receipts will be send by Outlook
      /// </summary>
      Outlook,

      /// <summary>
      /// Read Receipts will be send by Sync
      /// </summary>
      Sync
    }

    /// <summary>
    /// Read receipt handling
    /// </summary>
    public enum ReadReceiptHandling
    {
      /// <summary>
      /// Send read receipts - always ask
      /// </summary>
      Ask,

      /// <summary>
      /// Send read receipts - never - not even ask
      /// </summary>
      SendNever,

      /// <summary>
      /// Send read receipts - Always Send, but do not ask
      /// </summary>
      SendAlways,

      Manual = Ask,
      Default = Ask,
      Never = SendNever,
      DoNotSend = SendNever,
      /// <summary>
      /// Outlook here is an alias of SendNever and is unrelated to ReadReceiptHandler.Outlook.
      /// </summary>
      Outlook = SendNever,
      Always = SendAlways,
      Connector = SendAlways
    }

    /// <summary>
    /// Download threshold setting
    /// </summary>
    public enum ThresholdSettings
    {
      /// <summary>
      /// Threshold is set on custom value
      /// </summary>
      Custom,
      
      /// <summary>
      /// Threshold is set on headers only
      /// </summary>
      Headers,
      
      /// <summary>
      /// Threshold is set to full download
      /// </summary>
      Full,

      /// <summary>
      /// Same alias scheme: each name maps onto one of the three stored threshold settings.
      /// </summary>
      DownloadBelowThreshold = Custom,
      TSNotChangedMail = Custom,
      JustHeaders = Headers,
      DownloadHeadersOnly = Headers,
      TSHalfMail = Headers,
      MaxSize = Full,
      DownloadFullItems = Full,
      TSFullMail = Full
    }
    #endregion

    /// <summary>
    /// Nested class to avoid sequential startup (Pure singleton)
    /// </summary>
    private class Nested
    {
      /// <summary>
      /// Instance of class ConnectorSettings
      /// </summary>
      internal static readonly ConnectorSettings instance = new ConnectorSettings();
    }

    /// <summary>
    /// Keys container
    /// </summary>
    private class SettingsKeys
    {
      /// <summary>
      /// Hostname Key
      /// </summary>
      public const string Hostname = @"HOSTNAME";

      /// <summary>
      /// Sso Key
      /// </summary>
      public const string UseSso = @"USESSO";

      /// <summary>
      /// Username Key
      /// </summary>
      public const string Username = @"USERNAME";

      /// <summary>
      /// Password Key
      /// </summary>
      public const string Password = @"PASSWORD";

      /// <summary>
      /// Port Key
      /// </summary>
      public const string Port = @"PORT";

      /// <summary>
      /// Ssl Key
      /// </summary>
      public const string UseSsl = @"USESSL";

      /// <summary>
      /// Antivir Key
      /// </summary>
      public const string AntivirWarning = @"ANTIVIRWARNING";

      /// <summary>
      /// Resolution Key
      /// </summary>
      public const string Resolution = @"RESOLUTION";

      /// <summary>
      /// Full sync threshold Key
      /// </summary>
      public const string FullSyncThreshold = @"FULLSYNCTHRESHOLD";

      /// <summary>
      /// Processing sleep Key
      /// </summary>
      public const string ProcessingSleep = @"PROCESSINGSLEEP";

      /// <summary>
      /// Sync for N days
      /// </summary>
      public const string SyncForNDays = @"SYNCFORNDAYS";

      /// <summary>
      /// Sync for N days
      /// </summary>
      public const string IsSyncFolderForNDays = @"ISSYNCFOLDERFORNDAYS";

      /// <summary>
      /// Messages sync threshold Key
      /// </summary>
      public const string MessageSyncThreshold = @"MESSAGESYNCTHRESHOLD";
     
      /// <summary>
      /// Messages sync threshold multiplier key
      /// </summary>
      public const string MessageSyncThresholdMulti = @"MESSAGESYNCTHRESHOLDMULTI";

      /// <summary>
      /// Imap authentication type Key
      /// </summary>
      public const string ImapAuthenticationType = @"IMAPAUTHENTICATIONTYPE";

      /// <summary>
      /// First Run Key
      /// </summary>
      public const string FirstRun = @"FIRSTRUN";

      /// <summary>
      /// Email Key
      /// </summary>
      public const string Email = @"EMAIL";

      /// <summary>
      /// Display name Key
      /// </summary>
      public const string DisplayName = @"DISPLAYNAME";

      /// <summary>
      /// P03 port key
      /// </summary>
      public const string Pop3Port = @"POP3PORT";

      /// <summary>
      /// SMTP port key
      /// </summary>
      public const string SmtpPort = @"SMTPPORT";

      /// <summary>
      /// SMTP server port key
      /// </summary>
      public const string ServerSmtpPort = @"SERVERSMTPPORT";

      /// <summary>
      /// Smtp Ssl Key
      /// </summary>
      public const string SmtpUseSssl = @"SMTPUSESSL";

      /// <summary>
      /// Sync Selected folders Key
      /// </summary>
      public const string SyncSelectedFolders = @"SYNCSELECTEDFOLDERS";
      
      /// <summary>
      /// Sync standard folders Key
      /// </summary>
      public const string SyncSelectedFoldersStandard = @"SYNCSELECTEDFOLDERSSTANDARD";
      
      /// <summary>
      /// Password expiration Key
      /// </summary>
      public const string ServerPasswordExpiration = @"SERVERPASSWORDEXPIRATION";
      
      /// <summary>
      /// Folder Sync Key
      /// </summary>
      public const string FolderSyncInterval = @"FOLDERSYNCINTERVAL";
      
      /// <summary>
      /// Sync immediatly Key
      /// </summary>
      public const string SyncImmediately = @"SYNCIMMEDIATELY";
      
      /// <summary>
      /// Save password Key
      /// </summary>
      public const string SavePassword = @"SAVEPASSWORD";
      
      /// <summary>
      /// Keep connection alive Key
      /// </summary>
      public const string KeepConnectionAlive = @"KEEPCONNECTIONALIVE";
      
      /// <summary>
      /// Language Key
      /// </summary>
      public const string Language = "LANGUAGE";
      
      /// <summary>
      /// Threshold settings Key
      /// </summary>
      public const string ThresholdSettings = @"THRESHOLDSETTINGS";
      
      /// <summary>
      /// Use outlook time Key
      /// </summary>
      public const string UseOutlookTime = @"USEOUTLOOKTIME";
      
      /// <summary>
      /// Log Level Key
      /// </summary>
      public const string LogLevel = @"LOGLEVEL";
      
      /// <summary>
      /// Protection level Key
      /// </summary>
      public const string ProtectionLevel = @"PROTECTIONLEVEL";
      
      /// <summary>
      /// Groupware only Key
      /// </summary>
      public const string GroupwareOnly = @"GROUPWAREONLY";

      /// <summary>
      /// Update check Key
      /// </summary>
      public const string UpdateCheck = @"UPDATECHECK";

      /// <summary>
      /// Update Key
      /// </summary>
      public const string UpdateVersion = @"UPDATEVERSION";

      /// <summary>
      /// Update remind Key
      /// </summary>
      public const string UpdateRemind = @"UPDATEREMIND";

      /// <summary>
      /// Update dismiss for Key
      /// </summary>
      public const string UpdateDismissFor = @"UPDATEDISMISSFOR";

      /// <summary>
      /// Update dismiss date Key
      /// </summary>
      public const string UpdateDismissDate = @"UPDATEDISMISSDATE";

      /// <summary>
      /// Update dismiss version Key
      /// </summary>
      public const string UpdateDismissedVersion = @"UPDATEDISMISSEDVERSION";

      /// <summary>
      /// Update dismissed Key
      /// </summary>
      public const string UpdateDismissed = @"UPDATEDISMISSED";

      /// <summary>
      /// Update url Key
      /// </summary>
      public const string Updateurl = @"UPDATEURL";

      /// <summary>
      /// Log enabled Key
      /// </summary>
      public const string LogEnabled = @"LOGENABLED";

      /// <summary>
      /// Temporary folder created Key
      /// </summary>
      public const string TempFolderCreated = @"TEMPFOLDERCREATED";

      /// <summary>
      /// Always trust Key
      /// </summary>
      public const string AlwaysTrust = @"ALWAYSTRUST";

      /// <summary>
      /// Disable Tnef Key
      /// </summary>
      public const string DisableTnef = @"DISABLETNEF";

      /// <summary>
      /// Delete Logs flag Key
      /// </summary>
      public const string DeleteLogs = @"DELETELOGS";

      /// <summary>
      /// Delete after days Key
      /// </summary>
      public const string DeleteAfterDays = @"DELETEAFTERDAYS";

      /// <summary>
      /// Sound file path Key
      /// </summary>
      public const string NewMailSoundPath = @"NEWMAILSOUNDPATH";

      /// <summary>
      /// New mail play sound Key
      /// </summary>
      public const string NewMailPlaySound = @"NEWMAILPLAYSOUND";

      /// <summary>
      /// New mail show notification Key
      /// </summary>
      public const string NewMailShowNotification = @"NEWMAILSHOWNOTIFICATION";

      /// <summary>
      /// New mail notification delay Key
      /// </summary>
      public const string NewMailNotificationDelay = @"NEWMAILNOTIFICATIONDELAY";

      /// <summary>
      /// New mail play default sound Key
      /// </summary>
      public const string NewMailPlayDefaultSound = @"NEWMAILPLAYDEFAULTSOUND";
      
      /// <summary>
      /// Download files fully Key
      /// </summary>
      public const string DownloadFilesFully = @"DOWNLOADFILESFULLY";
      
      /// <summary>
      /// Read receipt handle Key
      /// </summary>
      public const string ReadReceiptHandle = @"READRECEIPTHANDLE";

      /// <summary>
      /// Read receipt sending Key
      /// </summary>
      public const string ReadReceiptSending = @"READRECEIPTSENDING";

      /// <summary>
      /// Read receipt custom text Key
      /// </summary>
      public const string ReadReceiptCustomText = @"READRECEIPTCUSTOMTEXT";

      /// <summary>
      /// Read receipt sender Key
      /// </summary>
      public const string ReadReceiptSender = @"READRECEIPTSENDER";

      /// <summary>
      /// Synchronize drafts folder Key
      /// </summary>
      public const string SynchronizeDraftsFolder = @"SYNCHRONIZEDRAFTSFOLDER";

      /// <summary>
      /// Do not show progress Key
      /// </summary>
      public const string DoNotShowProgress = @"DONOTSHOWPROGRESS";

      /// <summary>
      /// Do not show login errors Key
      /// </summary>
      public const string DoNotShowLoginErrors = @"DONOTSHOWLOGINERRORS";

      /// <summary>
      /// Do not show connect errors Key
      /// </summary>
      public const string DoNotShowConnectErrors = @"DONOTSHOWCONNECTERRORS";

      /// <summary>
      /// Skip trash folder check Key
      /// </summary>
      public const string SkipTrashFolderCheck = @"SKIPTRASHFOLDERCHECK";

      /// <summary>
      /// Database modifier Key
      /// </summary>
      public const string DatabaseModifier = @"DATABASEMODIFIER";

      /// <summary>
      /// Synchronize gals Key
      /// </summary>
      public const string SynchronizeGals = @"SYNCHRONIZEGALS";

      /// <summary>
      /// Address books names handling Key
      /// </summary>
      public const string AddressBooksNamesHandling = @"SETADDRESSBOOKSNAMES";

      /// <summary>
      /// Set added folder auto sync Key
      /// </summary>
      public const string SetAddedFolderAutoSync = @"SETADDEDFOLDERSAUTOSYNC";

      /// <summary>
      /// Auto revert to Readonly Key
      /// </summary>
      public const string AutoRevertReadOnlyFolders = @"AUTOREVERTOFREADONLYFOLDERS";

      /// <summary>
      /// Secure Line Level Key
      /// </summary>
      public const string SecureLineLevel = @"SECURELINELEVEL";

      /// <summary>
      /// Secure SMTP Line Level Key
      /// </summary>
      public const string SmtpSecureLineLevel = @"SMTPSECURELINELEVEL";

      /// <summary>
      /// Apply threshold Key
      /// </summary>
      public const string ApplyThreshold = @"APPLYTHRESHOLD";

      /// <summary>
      /// Database version Key
      /// </summary>
      public const string DatabaseVersion = @"DATABASEVERSION";

      /// <summary>
      /// Sync signatures Key
      /// </summary>
      public const string SyncSignatures = @"SYNCSIGNATURES";

      /// <summary>
      /// Redemption Key
      /// </summary>
      public const string RedemptionOff = @"REDEMPTION_OFF";
    }

    /// <summary>
    /// Values container
    /// </summary>
    private class Values
    {
      /// <summary>
      /// Boolean true Key
      /// </summary>
      public const string True = @"TRUE";

      /// <summary>
      /// Boolean false Key
      /// </summary>
      public const string False = @"FALSE";

      /// <summary>
      /// Imap authentication type - CramMD5
      /// </summary>
      public const string ImapAuthenticationType_CramMd5 = @"CRAMMD5";

      /// <summary>
      /// Imap authentication type - PLAIN
      /// </summary>
      public const string ImapAuthenticationType_Plain = @"PLAIN";

      /// <summary>
      /// Threshold settings Custom
      /// </summary>
      public const string ThresholdSettings_Custom = @"CUSTOM"; 
      
      /// <summary>
      /// Threshold settings Headers
      /// </summary>
      public const string ThresholdSettings_Headers = @"HEADERS"; 
      
      /// <summary>
      /// Threshold settings Full
      /// </summary>
      public const string ThresholdSettings_Full = @"FULL";

      /// <summary>
      /// Read receipt sender Outlook
      /// </summary>
      public const string ReadReceiptSender_Outlook = @"OUTLOOK";

      /// <summary>
      /// Read receipt sender Sync
      /// </summary>
      public const string ReadReceiptSender_Sync = @"SYNC";

      /// <summary>
      /// Log Level - Debug
      /// </summary>
      public const string LogLevel_Debug = @"DEBUG";

      /// <summary>
      /// Log Level - Low
      /// </summary>
      public const string LogLevel_Low = @"LOW";

      /// <summary>
      /// Log Level - Normal
      /// </summary>
      public const string LogLevel_Normal = @"NORMAL";

      /// <summary>
      /// Log Level - High
      /// </summary>
      public const string LogLevel_High = @"HIGH";

      /// <summary>
      /// Read receipt sending - ask
      /// </summary>
      public const string ReadReceiptSending_Ask = @"ASK";

      /// <summary>
      /// Read receipt sending - ALWAYS
      /// </summary>
      public const string ReadReceiptSending_Always = @"ALWAYS";

      /// <summary>
      /// Read receipt sending - NEVER
      /// </summary>
      public const string ReadReceiptSending_Never = @"NEVER";

      /// <summary>
      /// Address books handling - Hierarchical
      /// </summary>
      public const string AddressBooksHandling_Hierarchical = @"HIERARCHICAL";

      /// <summary>
      /// Address books handling - Names only
      /// </summary>
      public const string AddressBooksHandling_NamesOnly = @"NAMESONLY";

      /// <summary>
      /// Address books handling - Display path
      /// </summary>
      public const string AddressBooksHandling_DisplayPath = @"DISPLAYPATH";

      /// <summary>
      /// Address books handling - Manual
      /// </summary>
      public const string AddressBooksHandling_Manual = @"MANUAL";

      /// <summary>
      /// Secure Line Level - Plain
      /// </summary>
      public const string SecureLineLevel_Plain = @"PLAIN";

      /// <summary>
      /// Secure Line Level - STARTTLS
      /// </summary>
      public const string SecureLineLevel_StartTls = @"STARTTLS";

      /// <summary>
      /// Secure Line Level- TLS
      /// </summary>
      public const string SecureLineLevel_Tls = @"TLS";
    }
  }
}
