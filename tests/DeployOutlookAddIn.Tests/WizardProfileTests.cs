using System;
using System.IO;
using System.Reflection;
using System.Text;
using Setup.Core;
using Xunit;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorStorage;
using Zaltavex.OutlookConnectorStorage.Settings;

namespace DeployOutlookAddIn.Tests
{
    /// <summary>
    /// A new profile made by the profile manager (ProfileManager.exe --newprofile) as the add-in's first start with that
    /// profile reads it: the wizard's pages fill the Installer, its progress page runs the new-profile chain (OutlookProfile
    /// writes the PRF for Outlook and &lt;install&gt;\Profiles\&lt;profile&gt;.zaltavexosp), and SyncerCore.ParseProfileFile puts
    /// the profile file into ConnectorSettings.
    /// </summary>
    [Collection("Settings")]
    public sealed class WizardProfileTests : IDisposable
    {
        /// <summary>
        /// a fresh folder per run: format "N" gives 32 hex digits without hyphens
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "zwizard" + Guid.NewGuid().ToString("N"));
        private readonly string m_install;
        private readonly Database m_database = new Database();

        public WizardProfileTests()
        {
            m_install = Path.Combine(m_root, "install");
            Directory.CreateDirectory(m_install);
            // the database lies under m_root, so Dispose removes it with the folder
            m_database.Initialize(Path.Combine(m_root, "anna.ocsql.db"));
            Assert.True(m_database.Open());
        }

        public void Dispose()
        {
            // closed before m_root is deleted so its file is no longer held open
            m_database.Close();
            // the PRF is deleted by its own path, apart from m_root
            if (!string.IsNullOrEmpty(Installer.Instance.PrfFile))
            {
                File.Delete(Installer.Instance.PrfFile);
            }
            // the setup's backslash paths name files beside the install folder under Mono: all of them are in m_root
            Directory.Delete(m_root, true);
        }

        [Fact]
        public void NewProfileFromTheWizardBecomesTheAddInSettings()
        {
            // Program.Main with --newprofile
            Installer installer = Installer.Instance;
            // "en" here is the Language asserted after the profile file is read
            installer.Initialize("en", Installer.OutlookType.Outlook2016_64);
            installer.CreateNewProfile();
            Assert.Equal(Installer.Initialization.NewProfile, installer.InitializeAs);
            // the Profiles folder with the .zaltavexosp file is made under this folder
            installer.SelectedFolder = m_install; // the installed product's location, from the registry

            // what PageSmartDiscover / PageProfile and PageCredentials capture
            installer.OutlookProfile = "anna";
            installer.EmailAddress = "anna@example.test";
            installer.DisplayName = "Anna Example";
            installer.GroupwareOnlyProfile = false;
            installer.CreateOutlookProfile = true;
            installer.InHostname = "mail.example.test";
            installer.InUsername = "anna@example.test";
            installer.InPassword = "in s3cret";
            installer.InPort = 993;
            installer.InLineSecurityLevel = Installer.LineSecurity.Tls;
            installer.OutHostname = "smtp.example.test";
            installer.OutUsername = "anna@example.test";
            installer.OutPassword = "out s3cret";
            installer.OutPort = 465;
            installer.OutLineSecurityLevel = Installer.LineSecurity.Tls;
            // PageProgress takes the local POP3 port from FindFreePort (whose probe listener stays open: not run here)
            installer.PopPort = 5117;

            // PageProgress: the new-profile chain
            installer.Install(false);
            Assert.Equal(InstallationResult.Success, installer.Installation.Result);

            // Outlook's account points at the connector's local POP3 server
            string prf = File.ReadAllText(installer.PrfFile, Encoding.Unicode);
            Assert.Contains("ProfileName=anna\r\n", prf);
            // Outlook gets the local POP3 server and user "Connector", never the IMAP host or its
            // login
            Assert.Contains("POP3Server=127.0.0.1\r\n", prf);
            Assert.Contains("POP3UserName=Connector\r\n", prf);
            Assert.Contains("POP3Port=5117\r\n", prf);
            Assert.Contains("SMTPServer=smtp.example.test\r\n", prf);
            Assert.Contains("SMTPPort=465\r\n", prf);

            // the add-in's first start with the profile (SyncerCore.InitializeDatabaseAndSettings)
            string profileFile = string.Format("{0}\\Profiles\\{1}.zaltavexosp", m_install, "anna");
            Assert.True(File.Exists(profileFile));
            // the incoming password must not appear in plain text in the profile file
            Assert.DoesNotContain("in s3cret", File.ReadAllText(profileFile));
            // a singleton shared by the tests of the "Settings" collection, which xUnit does not
            // run in parallel
            ConnectorSettings settings = ConnectorSettings.Instance;
            settings.Initialize(m_database, null);
            settings.Load();
            // the second slot is the out parameter that receives the SMTP password
            var arguments = new object[] { profileFile, null };
            // ParseProfileFile is a non-public instance method, so it is reached by reflection
            typeof(SyncerCore).GetMethod("ParseProfileFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new SyncerCore(), arguments);

            Assert.Equal("out s3cret", arguments[1]);
            Assert.Equal("in s3cret", settings.Password);
            Assert.Equal("mail.example.test", settings.Hostname);
            Assert.Equal(993, settings.Port);
            Assert.Equal(ConnectorSettings.LineSecurity.Tls, settings.LineSecurityLevel);
            Assert.Equal("anna@example.test", settings.Username);
            Assert.Equal("anna@example.test", settings.Email);
            Assert.Equal("Anna Example", settings.DisplayName);
            Assert.Equal("en", settings.Language);
            Assert.Equal(5117, settings.Pop3Port);
            Assert.False(settings.GroupwareOnly);
        }
    }
}
