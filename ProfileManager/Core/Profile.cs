/*
 * Writes the installer's settings for one mail profile to disk in two forms. One is a "Key:Value"
 * text file in the install folder's Profiles subfolder. The other is a UTF-16 PRF file in the temp
 * folder, whose path is stored back into Installer.Instance.PrfFile. Static helpers reserve unique
 * temp files, check the current user's registry for a profile name regardless of case, and delete
 * the per-profile text files. CreatePrf drives a private open, write and close sequence over the
 * m_prfStream field, and every value comes from the Installer singleton, which must be filled in
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Win32;

namespace Setup.Core
{
    public class Profile
    {
    
        #region New Implementation

        /// <summary>
        /// Returns temporary file name
        /// </summary>
        /// <returns>string</returns>
        public static string GetTempFileName()
        {
            // Path.GetTempPath returns a path that ends in a directory separator, so the format
            // below joins it to the file name without adding one.
            string tempPath = Path.GetTempPath();
            string tmpFile;

            // Locking the static m_locker makes the exists check and the create one step for
            // threads in this process. Without it, two callers in the same tick could both pick
            // the same name. Other processes are not covered by this lock.
            lock (m_locker)
            {
                do
                {
                    // The name is the temp path, "iwc", the current tick count and ".tmp", for
                    // example "...\iwc638000000000000000.tmp". While that file already exists, the
                    // loop builds a new name from a later tick value.
                    tmpFile = String.Format("{0}iwc{1}.tmp", tempPath, DateTime.Now.Ticks);
                }
                while (File.Exists(tmpFile));

                // Creating and closing an empty file reserves the name before the lock is
                // released, so the next caller sees File.Exists true and moves on. CreatePrfFile
                // later opens this path again with File.Create, which truncates it.
                File.Create(tmpFile).Close();
            }

            return tmpFile;
        }

        /// <summary>
        /// Check if profile already exists
        /// </summary>
        public static bool ProfileExists(string profileName)
        {
            // The result stays false on every failure path: a missing key, no subkeys, or a caught
            // exception.
            bool exists = false;

            try
            {
                RegistryKey key;
                // OpenSubKey returns null when the per-user profile key does not exist, and the
                // null check below treats that as "not found".
                key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles");
                if (key != null)
                {
                    string[] subKeys = key.GetSubKeyNames();
                    if (subKeys != null) {
                        foreach (string subKey in subKeys) {
                            // Both sides are lowered with ToLowerInvariant, so "Work" matches a
                            // subkey named "WORK". A null profileName throws here, and the catch
                            // turns that into false.
                            exists = subKey.ToLowerInvariant() == profileName.ToLowerInvariant();

                            // Breaking keeps the true result; without it, the next subkey would
                            // overwrite exists with false.
                            if (exists) break;
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // The error is only logged, so a caller cannot tell "registry unreadable" apart
                // from "profile not found".
                Log.Instance.Write(e1.Message);
            }

            return exists;
        }

        /// <summary>
        /// Write to profile info (Main info is Version number)
        /// </summary>
        public static string WriteProfileInfo()
        {
            // The method returns the full path of the written file on success, and null on any
            // failure.
            string path = string.Empty;

            try
            {
                // The subfolder lives under the folder chosen in the installer; CreateDirectory
                // leaves an existing folder as is.
                string configFolder = String.Format(@"{0}\Profiles", Installer.Instance.SelectedFolder);
                Directory.CreateDirectory(configFolder);

                // There is one file per profile, named after OutlookProfile with the
                // ".zaltavexosp" extension that DeleteProfileInfo searches for. File.CreateText
                // replaces any earlier file for the same profile.
                path = String.Format(@"{0}\{1}.zaltavexosp", configFolder, Installer.Instance.OutlookProfile);
                StreamWriter writer = File.CreateText(path);
                if (writer != null)
                {
                    // Each setting goes on its own line as "Key:Value", with the value written as
                    // it stands. The version and install date come from static calls on
                    // ServerVersion.
                    writer.WriteLine(String.Format("DisplayVersion:{0}", ZaltaVex.OutlookConnectorTools.Version.ServerVersion.VersionStr));
                    writer.WriteLine(String.Format("InstallLocation:{0}", Installer.Instance.SelectedFolder));
                    writer.WriteLine(String.Format("InstallDate:{0}", ZaltaVex.OutlookConnectorTools.Version.ServerVersion.GetInstallDate()));
                    writer.WriteLine(String.Format("Lang:{0}", Installer.Instance.InstallLanguage));
                    writer.WriteLine(String.Format("ProfileName:{0}", Installer.Instance.OutlookProfile));
                    writer.WriteLine(String.Format("InUsername:{0}", Installer.Instance.InUsername));
                    // Both passwords pass through DataResponder.EncryptPassword before being
                    // written; every other field is written as the Installer holds it.
                    writer.WriteLine(String.Format("InPassword:{0}", DataResponder.EncryptPassword(Installer.Instance.InPassword)));
                    writer.WriteLine(String.Format("OutPassword:{0}", DataResponder.EncryptPassword(Installer.Instance.OutPassword)));
                    writer.WriteLine(String.Format("InHostname:{0}", Installer.Instance.InHostname));
                    writer.WriteLine(String.Format("EmailAddress:{0}", Installer.Instance.EmailAddress));
                    writer.WriteLine(String.Format("DisplayName:{0}", Installer.Instance.DisplayName));
                    writer.WriteLine(String.Format("InPort:{0}", Installer.Instance.InPort));
                    writer.WriteLine(String.Format("Pop3Port:{0}", Installer.Instance.PopPort));
                    // The security level is stored here as a string from LineSecurityLevelString,
                    // while the PRF file uses LineSecurityLevelInt for the outgoing level.
                    writer.WriteLine(String.Format("LineSecurityLevel:{0}", Installer.LineSecurityLevelString(Installer.Instance.InLineSecurityLevel)));
                    // The boolean is stored as 1 or 0.
                    writer.WriteLine(String.Format("GroupwareOnly:{0}", Installer.Instance.GroupwareOnlyProfile ? 1 : 0));
                    
                    // Flush and Close put the text on disk before the path is handed back to the
                    // caller.
                    writer.Flush();
                    writer.Close();
                    writer.Dispose();
                }
                else
                {
                    path = null;
                }
            }
            catch (Exception)
            {
                // Any exception, such as from creating the folder, opening the file or the version
                // calls, makes the method return null. Unlike the other helpers, nothing is logged
                // here.
                path = null;
            }

            return path;
        }

        /// <summary>
        /// Delete profile info
        /// </summary>
        public static void DeleteProfileInfo(string folder)
        {
            try
            {
                // The folder is expected to follow the layout used by WriteProfileInfo, with
                // profile files in a Profiles subfolder.
                string configFolder = String.Format(@"{0}\Profiles", folder);

                // GetFiles throws when the Profiles folder does not exist. The catch then logs the
                // error and the method returns without creating anything.
                string[] names = Directory.GetFiles(configFolder);

                foreach (string fileName in names)
                {
                    // Path.GetExtension keeps the dot, and == is an ordinal, case-sensitive
                    // comparison, so a file named "a.ZALTAVEXOSP" is left in place.
                    if (Path.GetExtension(fileName) == ".zaltavexosp")
                    {
                        Log.Instance.Write(String.Format("Delete profile: {0}", fileName));
                        File.Delete(fileName);
                    }
                }

                // The folder is listed again after deleting. If it is now empty, CreateDirectory
                // is called on a folder that still exists, so it stays unchanged and a log line
                // records it.
                names = Directory.GetFiles(configFolder);
                if (names == null || (names != null && names.Length == 0))
                {
                    Log.Instance.Write(String.Format("Create directory: {0}", configFolder));
                    Directory.CreateDirectory(configFolder);
                }

            }
            catch (Exception e1)
            {
                // The first failing delete ends the loop, so later matching files stay on disk;
                // only the exception message is logged.
                Log.Instance.Write(e1.Message);
            }
        }

        #endregion

        /// <summary>
        /// Static and shared by every call to GetTempFileName, so name reservation is serialized
        /// across all instances in the process.
        /// </summary>
        private static readonly object m_locker = new object();

        /// <summary>
        /// Non-null only between a successful CreatePrfFile and ClosePrfFile. The field belongs to
        /// the instance, so one instance must not run CreatePrf on two threads at once.
        /// </summary>
        private Stream m_prfStream;

        #region Initialization

        public void Initialize()
        {
        }

        public void Uninitialize()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes a fixed template with Installer values inserted as they stand. If the file cannot
        /// be created, nothing is written and the caller gets no signal. Results of WriteToPrfFile
        /// are ignored, so a line that fails is skipped and writing goes on.
        /// </summary>
        public void CreatePrf()
        {
          

            if (CreatePrfFile())
            {
                WriteToPrfFile(";Automatically generated PRF file from ZaltaVex Outlook Sync");
                WriteToPrfFile("");
                WriteToPrfFile("; **************************************************************");
                WriteToPrfFile("; Section 1 - Profile Defaults");
                WriteToPrfFile("; **************************************************************");
                WriteToPrfFile("");
                WriteToPrfFile("[General]");
                WriteToPrfFile("Custom=1");
                // This is the same OutlookProfile value that names the text file written by
                // WriteProfileInfo.
                WriteToPrfFile("ProfileName=" + Installer.Instance.OutlookProfile);
                WriteToPrfFile("DefaultProfile=Yes");
                WriteToPrfFile("OverwriteProfile=Yes");
                WriteToPrfFile("ModifyDefaultProfileIfPresent=FALSE");
                WriteToPrfFile("");
                WriteToPrfFile("; **************************************************************");
                WriteToPrfFile("; Section 2 - Services in Profile");
                WriteToPrfFile("; **************************************************************");
                WriteToPrfFile("");
                WriteToPrfFile("[Service List]");
                WriteToPrfFile(";ServiceX=Microsoft Outlook Client");
                WriteToPrfFile("Service1=Outlook Address Book");
                WriteToPrfFile("");
                WriteToPrfFile(";***************************************************************");
                WriteToPrfFile("; Section 3 - List of internet accounts");
                WriteToPrfFile(";***************************************************************");
                WriteToPrfFile("");
                WriteToPrfFile("[Internet Account List]");
                // "Connector_Mail" is also the header of the last section written below, so
                // renaming it here needs the same change there.
                WriteToPrfFile("Account1=Connector_Mail");
                WriteToPrfFile("");
                WriteToPrfFile(";***************************************************************");
                WriteToPrfFile("; Section 4 - Default values for each service.");
                WriteToPrfFile(";***************************************************************");
                WriteToPrfFile("");
                WriteToPrfFile(";[ServiceX]");
                WriteToPrfFile("");
                WriteToPrfFile("");
                // Every key under [Service1] is commented out with a semicolon, so this file
                // assigns it no values.
                WriteToPrfFile("[Service1]");
                WriteToPrfFile("");
                WriteToPrfFile(";FormDirectoryPage=");
                WriteToPrfFile(";-- The URL of Exchange Web Services Form Directory page used to create Web forms.");
                WriteToPrfFile(";WebServicesLocation=");
                WriteToPrfFile(";-- The URL of Exchange Web Services page used to display unknown forms.");
                WriteToPrfFile(";ComposeWithWebServices=");
                WriteToPrfFile(";-- Set to TRUE to use Exchange Web Services to compose forms.");
                WriteToPrfFile(";PromptWhenUsingWebServices=");
                WriteToPrfFile(";-- Set to TRUE to use Exchange Web Services to display unknown forms.");
                WriteToPrfFile(";OpenWithWebServices=");
                WriteToPrfFile(";-- Set to TRUE to prompt user before opening unknown forms when using Exchange Web Services.");
                WriteToPrfFile("");
                WriteToPrfFile("");
                WriteToPrfFile(";***************************************************************");
                WriteToPrfFile("; Section 5 - Values for each internet account.");
                WriteToPrfFile(";***************************************************************");
                WriteToPrfFile("");
                WriteToPrfFile("[Account1]");
                WriteToPrfFile("UniqueService=No");
                // Incoming settings are taken from the Pop* members (host, user name, port,
                // security level), while WriteProfileInfo records the In* members.
                WriteToPrfFile("AccountName=" + Installer.Instance.EmailAddress);
                WriteToPrfFile("POP3Server="+Installer.Instance.PopHostname);
                WriteToPrfFile("POP3UserName="+ Installer.Instance.PopUsername);
                WriteToPrfFile("POP3Port=" + Installer.Instance.PopPort);
                // "1" only when PopLineSecurityLevel equals LineSecurity.Tls; every other level
                // writes "0".
                WriteToPrfFile("POP3UseSSL=" + ((Installer.Instance.PopLineSecurityLevel == Installer.LineSecurity.Tls) ? "1" : "0"));
                WriteToPrfFile("LeaveOnServer=0x1");
                WriteToPrfFile("POP3UseSPA=0");
                WriteToPrfFile("SMTPServer=" + Installer.Instance.OutHostname);
                WriteToPrfFile("EmailAddress=" + Installer.Instance.EmailAddress);
                WriteToPrfFile("DisplayName=" + Installer.Instance.DisplayName);
                WriteToPrfFile("ReplyEmailAddress=");
                WriteToPrfFile("SMTPUseAuth=1");
                WriteToPrfFile("SMTPAuthMethod=1");
                WriteToPrfFile("ConnectionType=0");
                WriteToPrfFile("ConnectionOID=MyConnection");
                WriteToPrfFile("ServerTimeOut=60");
                // Outgoing settings use the Out* members; no password is written to this file.
                WriteToPrfFile("SmtpUserName=" + Installer.Instance.OutUsername);
                WriteToPrfFile("SMTPPort=" + Installer.Instance.OutPort);
                // SMTPUseSSL is always 1. The secure-connection value on the next line is the
                // integer from LineSecurityLevelInt for OutLineSecurityLevel.
                WriteToPrfFile("SMTPUseSSL=1");
                WriteToPrfFile("SMTPSecureConnection=" + Installer.LineSecurityLevelInt(Installer.Instance.OutLineSecurityLevel));
                WriteToPrfFile("");

                WriteToPrfFile(";***************************************************************");
                WriteToPrfFile("; Section 6 - Mapping for profile properties");
                WriteToPrfFile(";***************************************************************");
                WriteToPrfFile("");
                // From here to the end, every line is a constant mapping table written verbatim;
                // none of it depends on Installer values.
                WriteToPrfFile("[Microsoft Exchange Server]");
                WriteToPrfFile("ServiceName=MSEMS");
                WriteToPrfFile("MDBGUID=5494A1C0297F101BA58708002B2A2517");
                WriteToPrfFile("MailboxName=PT_STRING8,0x6607");
                WriteToPrfFile("HomeServer=PT_STRING8,0x6608");
                WriteToPrfFile("OfflineAddressBookPath=PT_STRING8,0x660E");
                WriteToPrfFile("OfflineFolderPath=PT_STRING8,0x6610");
                WriteToPrfFile("");
                WriteToPrfFile("[Exchange Global Section]");
                WriteToPrfFile("SectionGUID=13dbb0c8aa05101a9bb000aa002fc45a");
                WriteToPrfFile("MailboxName=PT_STRING8,0x6607");
                WriteToPrfFile("HomeServer=PT_STRING8,0x6608");
                WriteToPrfFile("RPCoverHTTPflags=PT_LONG,0x6623");
                WriteToPrfFile("RPCProxyServer=PT_UNICODE,0x6622");
                WriteToPrfFile("RPCProxyPrincipalName=PT_UNICODE,0x6625");
                WriteToPrfFile("RPCProxyAuthScheme=PT_LONG,0x6627");
                WriteToPrfFile("CachedExchangeConfigFlags=PT_LONG,0x6629");
                WriteToPrfFile("");
                WriteToPrfFile("[Microsoft Mail]");
                WriteToPrfFile("ServiceName=MSFS");
                WriteToPrfFile("ServerPath=PT_STRING8,0x6600");
                WriteToPrfFile("Mailbox=PT_STRING8,0x6601");
                WriteToPrfFile("Password=PT_STRING8,0x67f0");
                WriteToPrfFile("RememberPassword=PT_BOOLEAN,0x6606");
                WriteToPrfFile("ConnectionType=PT_LONG,0x6603");
                WriteToPrfFile("UseSessionLog=PT_BOOLEAN,0x6604");
                WriteToPrfFile("SessionLogPath=PT_STRING8,0x6605");
                WriteToPrfFile("EnableUpload=PT_BOOLEAN,0x6620");
                WriteToPrfFile("EnableDownload=PT_BOOLEAN,0x6621");
                WriteToPrfFile("UploadMask=PT_LONG,0x6622");
                WriteToPrfFile("NetBiosNotification=PT_BOOLEAN,0x6623");
                WriteToPrfFile("NewMailPollInterval=PT_STRING8,0x6624");
                WriteToPrfFile("DisplayGalOnly=PT_BOOLEAN,0x6625");
                WriteToPrfFile("UseHeadersOnLAN=PT_BOOLEAN,0x6630");
                WriteToPrfFile("UseLocalAdressBookOnLAN=PT_BOOLEAN,0x6631");
                WriteToPrfFile("UseExternalToHelpDeliverOnLAN=PT_BOOLEAN,0x6632");
                WriteToPrfFile("UseHeadersOnRAS=PT_BOOLEAN,0x6640");
                WriteToPrfFile("UseLocalAdressBookOnRAS=PT_BOOLEAN,0x6641");
                WriteToPrfFile("UseExternalToHelpDeliverOnRAS=PT_BOOLEAN,0x6639");
                WriteToPrfFile("ConnectOnStartup=PT_BOOLEAN,0x6642");
                WriteToPrfFile("DisconnectAfterRetrieveHeaders=PT_BOOLEAN,0x6643");
                WriteToPrfFile("DisconnectAfterRetrieveMail=PT_BOOLEAN,0x6644");
                WriteToPrfFile("DisconnectOnExit=PT_BOOLEAN,0x6645");
                WriteToPrfFile("DefaultDialupConnectionName=PT_STRING8,0x6646");
                WriteToPrfFile("DialupRetryCount=PT_STRING8,0x6648");
                WriteToPrfFile("DialupRetryDelay=PT_STRING8,0x6649");
                WriteToPrfFile("");
                WriteToPrfFile("[Personal Folders]");
                WriteToPrfFile("ServiceName=MSPST MS");
                WriteToPrfFile("Name=PT_STRING8,0x3001");
                WriteToPrfFile("PathToPersonalFolders=PT_STRING8,0x6700 ");
                WriteToPrfFile("RememberPassword=PT_BOOLEAN,0x6701");
                WriteToPrfFile("EncryptionType=PT_LONG,0x6702");
                WriteToPrfFile("Password=PT_STRING8,0x6703");
                WriteToPrfFile("");
                WriteToPrfFile("[Unicode Personal Folders]");
                WriteToPrfFile("ServiceName=MSUPST MS");
                WriteToPrfFile("Name=PT_UNICODE,0x3001");
                WriteToPrfFile("PathToPersonalFolders=PT_STRING8,0x6700 ");
                WriteToPrfFile("RememberPassword=PT_BOOLEAN,0x6701");
                WriteToPrfFile("EncryptionType=PT_LONG,0x6702");
                WriteToPrfFile("Password=PT_STRING8,0x6703");
                WriteToPrfFile("");
                WriteToPrfFile("[Outlook Address Book]");
                WriteToPrfFile("ServiceName=CONTAB");
                WriteToPrfFile("");
                WriteToPrfFile("[LDAP Directory]");
                WriteToPrfFile("ServiceName=EMABLT");
                WriteToPrfFile("ServerName=PT_STRING8,0x6600");
                WriteToPrfFile("UserName=PT_STRING8,0x6602");
                WriteToPrfFile("UseSSL=PT_BOOLEAN,0x6613");
                WriteToPrfFile("UseSPA=PT_BOOLEAN,0x6615");
                WriteToPrfFile("DisableVLV=PT_LONG,0x6616");
                WriteToPrfFile("DisplayName=PT_STRING8,0x3001");
                WriteToPrfFile("ConnectionPort=PT_STRING8,0x6601");
                WriteToPrfFile("SearchTimeout=PT_STRING8,0x6607");
                WriteToPrfFile("MaxEntriesReturned=PT_STRING8,0x6608");
                WriteToPrfFile("SearchBase=PT_STRING8,0x6603");
                WriteToPrfFile("");
                WriteToPrfFile("[Microsoft Outlook Client]");
                WriteToPrfFile("SectionGUID=0a0d020000000000c000000000000046");
                WriteToPrfFile("FormDirectoryPage=PT_STRING8,0x0270");
                WriteToPrfFile("WebServicesLocation=PT_STRING8,0x0271");
                WriteToPrfFile("ComposeWithWebServices=PT_BOOLEAN,0x0272");
                WriteToPrfFile("PromptWhenUsingWebServices=PT_BOOLEAN,0x0273");
                WriteToPrfFile("OpenWithWebServices=PT_BOOLEAN,0x0274");
                WriteToPrfFile("CachedExchangeMode=PT_LONG,0x041f");
                WriteToPrfFile("CachedExchangeSlowDetect=PT_BOOLEAN,0x0420");
                WriteToPrfFile("");
                WriteToPrfFile("[Personal Address Book]");
                WriteToPrfFile("ServiceName=MSPST AB");
                WriteToPrfFile("NameOfPAB=PT_STRING8,0x001e3001");
                WriteToPrfFile("Path=PT_STRING8,0x001e6600");
                WriteToPrfFile("ShowNamesBy=PT_LONG,0x00036601");
                WriteToPrfFile("");                
                WriteToPrfFile("; ************************************************************************");
                WriteToPrfFile("; Section 7 - Mapping for internet account properties.  DO NOT MODIFY.");
                WriteToPrfFile("; ************************************************************************");
                WriteToPrfFile("");
                // This header is the account name listed under [Internet Account List].
                // AccountType=POP3 matches the POP3 keys written under [Account1].
                WriteToPrfFile("[Connector_Mail]");
                WriteToPrfFile("AccountType=POP3");
                WriteToPrfFile(";--- POP3 Account Settings ---");
                WriteToPrfFile("AccountName=PT_UNICODE,0x0002");
                WriteToPrfFile("DisplayName=PT_UNICODE,0x000B");
                WriteToPrfFile("EmailAddress=PT_UNICODE,0x000C");
                WriteToPrfFile(";--- POP3 Account Settings ---");
                WriteToPrfFile("POP3Server=PT_UNICODE,0x0100");
                WriteToPrfFile("POP3UserName=PT_UNICODE,0x0101");
                WriteToPrfFile("POP3UseSPA=PT_LONG,0x0108");
                WriteToPrfFile("Organization=PT_UNICODE,0x0107");
                WriteToPrfFile("ReplyEmailAddress=PT_UNICODE,0x0103");
                WriteToPrfFile("POP3Port=PT_LONG,0x0104");
                WriteToPrfFile("POP3UseSSL=PT_LONG,0x0105");
                WriteToPrfFile("; --- SMTP Account Settings ---");
                WriteToPrfFile("SMTPServer=PT_UNICODE,0x0200");
                WriteToPrfFile("SMTPUseAuth=PT_LONG,0x0203");
                WriteToPrfFile("SMTPAuthMethod=PT_LONG,0x0208");
                WriteToPrfFile("SMTPUserName=PT_UNICODE,0x0204");
                WriteToPrfFile("SMTPUseSPA=PT_LONG,0x0207");
                WriteToPrfFile("ConnectionType=PT_LONG,0x000F");
                WriteToPrfFile("ConnectionOID=PT_UNICODE,0x0010");
                WriteToPrfFile("SMTPPort=PT_LONG,0x0201");
                WriteToPrfFile("SMTPUseSSL=PT_LONG,0x0202");
                WriteToPrfFile("ServerTimeOut=PT_LONG,0x0209");
                WriteToPrfFile("LeaveOnServer=PT_LONG,0x1000");

                // Runs only in the success branch, after the last line. The file's path stays in
                // Installer.Instance.PrfFile for later steps.
                ClosePrfFile();
            }
        }

        private bool CreatePrfFile()
        {
            try
            {
                // The assignment inside the call stores the reserved temp path in
                // Installer.Instance.PrfFile before File.Create opens it, and the "{0}" format
                // leaves the path unchanged. On an IOException, PrfFile still names the empty
                // reserved file. Exceptions of other types leave this method and reach CreatePrf's
                // caller.
                m_prfStream = File.Create(Installer.Instance.PrfFile = String.Format(@"{0}", GetTempFileName()));
                // Encoding.Unicode is UTF-16 little-endian, and its preamble is the two bytes FF
                // FE, written first so readers can detect the encoding. Every later line uses the
                // same encoding.
                byte[] bom = Encoding.Unicode.GetPreamble();
                m_prfStream.Write(bom, 0, bom.Length);
            }
            catch (IOException)
            {
                m_prfStream = null;
            }
            // True only when the stream was opened.
            return m_prfStream != null;
        }

        private bool WriteToPrfFile(String data)
        {            
            bool success = true;
            try
            {
                // Each call adds CRLF, so WriteToPrfFile("") writes a blank line. For example,
                // "[General]" becomes 11 characters, which is 22 bytes in UTF-16.
                data += "\r\n";
                byte[] val = Encoding.Unicode.GetBytes(data);
                // With no open stream, m_prfStream is null and Write throws; the catch turns that
                // into false.
                m_prfStream.Write(val, 0, val.Length);
            }
            catch (Exception)
            {
                // Any failure only sets the return value; no exception leaves this method.
                success = false;
            }
            return success;
        }

        private void ClosePrfFile()
        {
            // The null check makes a second call harmless. Resetting the field afterwards marks
            // that no PRF file is open.
            if (m_prfStream != null)
            {
                m_prfStream.Close();
                m_prfStream = null;
            }
        }

        #endregion
    }
}
