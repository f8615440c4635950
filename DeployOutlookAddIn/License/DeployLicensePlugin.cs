/*
 * Manages the add-in's license. A locally stored XML record, loaded through LicenseActions and
 * keyed by a code from the first network interface, is parsed into m_licenseData. Verify evaluates
 * that record with StateTrialLicense, which checks with the licensing server at most once per day.
 * When no record exists, Verify tries legacy key files and then starts a fresh trial. Activate,
 * Deactivate and StateTrialLicense rewrite the record with XmlStringLicense. During a trial, a
 * ten-hour timer repeats the remaining-days reminder until Activate stops it.
 */
using DeployOutlookAddIn.Forms;
using Zaltavex.GarviTra.Log;
using Licensing.Zaltavex;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Xml;

namespace DeployOutlookAddIn.License
{
    public class LicensePlugin
    {
        /// <summary>
        /// Static, so every instance shares it. It must be set through Initialize before Deactivate
        /// runs, because Deactivate uses it to quit Outlook.
        /// </summary>
        private static Microsoft.Office.Interop.Outlook.Application m_application;

        public static Microsoft.Office.Interop.Outlook.Application Initialize
        {
            set { m_application = value; }
        }

        /// <summary>
        /// In-memory copy of the stored record, filled by Parse. After Parse, ExpiredDay holds the
        /// days remaining, not the stored value.
        /// </summary>
        internal class LicenseData
        {
            /// <summary>
            /// License derived variables
            /// </summary>
            public long CreateDate { get; set; }
            public int ExpiredDay { get; set; }
            public string Email { get; set; }
            public string Secret { get; set; }
            /// <summary>
            /// True when lastRunDate is today; StateTrialLicense then skips the server check.
            /// </summary>
            public bool IsRunToday { get; set; }
            public long LastRunDate { get; set; }
            public bool Active { get; set; }
        }

        /// <summary>
        /// Verdicts of StateTrialLicense. Ok means licensed. Trial means keep running, with the
        /// reminder timer when Verify starts it. Cancel makes Verify fail. End makes Verify offer
        /// activation. None is Verify's starting value.
        /// </summary>
        private enum StateTrial
        {
            Ok,
            Trial,
            Cancel,
            None,
            End
        }

        private LicenseData m_licenseData = new LicenseData();
        private string m_productCode;
        private bool m_started;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and can show modal dialogs. Verify
        /// starts it only for Trial, and Activate stops it.
        /// </summary>
        private Timer m_timer = new Timer();

        private ReferenceKeyIdentifier m_referenceKey;
        private ZaltavexLicensingClient m_licensingClient;

        /// <summary>
        /// ProductCode - is GUID first network interface
        /// </summary>
        public string ProductCode
        {
            get { return m_productCode; }
        }

        public bool IsActivated
        {
            get { return m_licenseData.Active; }
        }

        public int ExpiredDay
        {
            get
            {
                return m_licenseData.ExpiredDay;
            }
        }

        /// <summary>
        /// LicensePlugin - contructor
        /// </summary>
        public LicensePlugin()
        {
            // Computed once. The same code keys LicenseActions storage and the
            // ReferenceKeyIdentifier sent to the server.
            m_productCode = GetReferenceCode();

            m_referenceKey = new ReferenceKeyIdentifier(m_productCode);
            m_licensingClient = new ZaltavexLicensingClient(new System.Net.Http.HttpClient(), "", null, null);
        }

        private string GetReferenceCode()
        {
            // Parses the Id of whichever interface GetAllNetworkInterfaces lists first as a GUID
            // and returns it in upper-case.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault().Id;
            Guid guid;
            Guid.TryParse(networkInterface, out guid);
            return guid.ToString().ToUpper();
        }

        /// <summary>
        /// PARSE
        /// createDate
        /// expiredDay
        /// email
        /// secret
        /// </summary>
        /// <param name="license"></param>
        public void Parse(string license)
        {
            // A missing element or a malformed number throws into the catch, which only logs.
            // Fields already assigned keep their new values, and the rest keep their earlier ones.
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(license);

                XmlNodeList xnTmp =  xml.GetElementsByTagName("createDate");
                m_licenseData.CreateDate = Int64.Parse(xnTmp[0].InnerText);

                xnTmp = xml.GetElementsByTagName("expiredDay");
                m_licenseData.ExpiredDay = Int32.Parse(xnTmp[0].InnerText);

                xnTmp = xml.GetElementsByTagName("email");
                m_licenseData.Email = xnTmp[0].InnerText;

                xnTmp = xml.GetElementsByTagName("secret");
                m_licenseData.Secret = xnTmp[0].InnerText;

                xnTmp = xml.GetElementsByTagName("lastRunDate");
                m_licenseData.LastRunDate = Int64.Parse(xnTmp[0].InnerText);

                xnTmp = xml.GetElementsByTagName("active");
                m_licenseData.Active = (xnTmp[0].InnerText == "1");

                // ExpiredDay becomes the stored days minus the whole days since createDate. For
                // example, a stored 14 with createDate three days back gives 11.
                long diffDay = DateTime.Today.Ticks - m_licenseData.CreateDate;
                TimeSpan ts = new TimeSpan(diffDay);
                m_licenseData.ExpiredDay = m_licenseData.ExpiredDay - ts.Days;

                // Both dates are stored as midnight ticks, so the day difference is zero only when
                // lastRunDate is today.
                diffDay = DateTime.Today.Ticks - m_licenseData.LastRunDate;
                ts = new TimeSpan(diffDay);
                m_licenseData.IsRunToday = ts.Days == 0 ? true : false;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unexpected license XML Parse: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Verify License
        /// Dialoges
        ///     FormLicenseExpired - trial, invalid license
        ///     FormLicenseDialog - expired trial or missing license
        /// </summary>
        /// <returns></returns>
        public bool Verify(bool started = true)
        {
            // result stays true unless a dialog is cancelled, a Cancel verdict arrives, or
            // activation fails.
            StateTrial state = StateTrial.None;
            LicenseActions action = new LicenseActions(m_productCode);
            string licenseXML = action.LicenseXml;
            bool result = true;
            // StateTrialLicense and the timer read this flag; when it is false, the trial reminder
            // in StateTrialLicense is not shown.
            m_started = started;
            if (!String.IsNullOrEmpty(licenseXML)) // NOT NUL
            {
                state = StateTrialLicense(licenseXML);
                if (state == StateTrial.Cancel)
                {
                    Logger.Instance.WriteLog(LogLevel.Message, string.Format("Canceled trial license"));
                    result = false;
                }
                else if (state == StateTrial.End)
                {
                    Logger.Instance.WriteLog(LogLevel.Message, string.Format("Expired trial license"));
                    // At End the license dialog is offered. Any result other than Cancel calls
                    // Activate with m_productCode as the key, and Verify returns whether that call
                    // succeeded.
                    using (FormLicenseDialog form = new FormLicenseDialog())
                    {
                        if (form.ShowDialog() == DialogResult.Cancel)
                        {
                            result = false;
                        }
                        else
                        {
                            result = Activate(m_productCode, false);
                        }
                    }
                }
                else
                {
                    if (state == StateTrial.Trial)
                    {
                        m_timer.Tick += new System.EventHandler(timer_Tick);
                        // 3,600,000 ms is one hour, so the interval is 36,000,000 ms.
                        m_timer.Interval = 3600000*10; // 10 hours
                        m_timer.Start(); // 10 hours
                    }
                }
            }
            else // NULL
            {
                // With no stored record, legacy key files are tried first. A successful legacy
                // activation leaves result true and shows no dialog.
                if (!VerifyOldLicense())
                {
                    // A new 14-day inactive record is stored before the dialog. If the dialog is
                    // cancelled, that record is evaluated: it reads as run today with 14 days and
                    // no secret, so the trial reminder decides the result.
                    action.LicenseXml = XmlStringLicense();
                    using (FormLicenseDialog form = new FormLicenseDialog())
                    {
                        if (form.ShowDialog() == DialogResult.Cancel)
                        {
                            state = StateTrialLicense(action.LicenseXml);
                            if (state == StateTrial.Cancel)
                            {
                                result = false;
                            }
                        }
                    }
                }
            }

            return result;

        }

        /// <summary>
        /// Activate - activation / reactivation of license
        /// 
        /// </summary>
        /// <returns></returns>
        public bool Activate(string activationKey, bool oldActived = false)
        {
            int resultExpiredDay = -1;
            try
            {
                // Any exception from the server call or from converting ExpirationDate lands in
                // the catch, which returns false without writing the record.
                ZaltavexLicense MyLicense = m_licensingClient.Activate(m_referenceKey, activationKey);
                LicenseActions action = new LicenseActions(m_productCode);
                // Remaining whole days run from today to the expiration date. An expiry ten days
                // ahead stores 10 with createDate today, so Parse later subtracts the days that
                // have passed.
                long diffDay = Convert.ToDateTime(MyLicense.ExpirationDate).Ticks - DateTime.Today.Ticks;
                TimeSpan ts = new TimeSpan(diffDay);
                action.LicenseXml = XmlStringLicense(ts.Days, MyLicense.CustomerEmail, MyLicense.Secret, "1");
                Logger.Instance.WriteLog(LogLevel.Message, string.Format("License is activated"));

                // Stops any trial reminder that Verify started.
                m_timer.Stop();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Unexpected Server Response Exception: {0}", ex.Message));
                resultExpiredDay = m_licenseData.ExpiredDay;
                return false;
            }
            // VerifyOldLicense passes true, so legacy activations get no confirmation dialog.
            if (oldActived == false)
            {
                using (FormLicenseExpired form = new FormLicenseExpired(resultExpiredDay, "activate", true))
                {
                    form.ShowDialog();
                }
            }
            return true;
        }

        /// <summary>
        /// Deactivate
        /// </summary>
        public void Deactivate()
        {
            LicenseActions action = new LicenseActions(m_productCode);
            // Reloads the stored record so that the stored email and secret are sent to the
            // server.
            Parse(action.LicenseXml);
            try
            {
                bool deactivateResult;
                deactivateResult = m_licensingClient.Deactivate(m_referenceKey, m_licenseData.Email, m_licenseData.Secret);
                if (deactivateResult == true)
                {
                    // On server success the record is reset to zero days, empty credentials and
                    // inactive before Outlook quits. A false result leaves the record unchanged
                    // and shows nothing.
                    action.LicenseXml = XmlStringLicense(0, "", "", "0");
                    using (FormLicenseExpired form = new FormLicenseExpired(0, "deactivate"))
                    {
                        form.ShowDialog();
                    }
                    ((Microsoft.Office.Interop.Outlook._Application)m_application).Quit();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Could not deactivate license: {0}", ex.Message));
            }
        }

        // *******************************************************************
        // OLD LICENSE
        // Verify - xml license: Outlook-Connector.activation.key
        // Verify - txt license: Outlook-Connector.key
        private bool VerifyOldLicense()
        {
            bool licenseOk = false;
            string appDir = "";

            // The XML activation file takes precedence; the plain key file is checked only when
            // that file is absent.
            appDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZaltaVex\\Licenses\\Outlook-Connector.activation.key";
            if (File.Exists(appDir))
            {
                string activationKey = File.ReadAllText(appDir);
                licenseOk = Activate(activationKey, true);
                if (licenseOk == true)
                {
                    // Renaming the file after a successful activation stops it being activated
                    // again at the next start. A failed activation leaves the file in place.
                    File.Move(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZaltaVex\\Licenses\\Outlook-Connector.activation.key",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZaltaVex\\Licenses\\Outlook-Connector.activation-old.key");
                }
            }
            else
            {
                appDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZaltaVex\\Licenses\\Outlook-Connector.key";
                if (File.Exists(appDir))
                {
                    string activationKey = File.ReadAllText(appDir);
                    licenseOk = Activate(activationKey, true);
                    if (licenseOk == true)
                    {
                        File.Move(appDir,
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZaltaVex\\Licenses\\Outlook-Connector-old.key");
                    }
                }
            }
            return licenseOk;
        }

        /// <summary>
        /// Timer display expired days
        /// </summary>
        // *******************************************************************
        private void timer_Tick(object sender, EventArgs e)
        {
            // Shows the ExpiredDay value from the last Parse; the value is not recomputed on each
            // tick.
            using (FormLicenseExpired form = new FormLicenseExpired(m_licenseData.ExpiredDay, "trial", !m_started))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Create xml string license
        /// createDate
        /// expiredDay
        /// email
        /// secret
        /// lastRunDate
        /// active
        /// </summary>
        /// <returns></returns>
        private string XmlStringLicense(int expiredDay = 14, string email = "", string secret = "", string active = "0")
        {
            // With the defaults, this writes a new 14-day trial with empty credentials and active
            // set to 0. Both dates are today's midnight ticks, so a record written today parses as
            // run today with its day count unchanged.
            StringWriter sw = new StringWriter();
            XmlTextWriter xml = new XmlTextWriter(sw);
            xml.Formatting = System.Xml.Formatting.Indented;
            xml.WriteStartElement("license");

            // Create date key
            xml.WriteElementString("createDate", DateTime.Today.Ticks.ToString());

            // Expired day key - init 14
            xml.WriteElementString("expiredDay", expiredDay.ToString());

            // Email key
            xml.WriteElementString("email", email);

            // Secret key
            xml.WriteElementString("secret", secret);

            // Last run day key
            xml.WriteElementString("lastRunDate", DateTime.Today.Ticks.ToString());

            // Activate key
            xml.WriteElementString("active", active);

            xml.WriteEndElement();

            xml.Close();

            return sw.ToString();
        }

        /// <summary>
        /// StateTrialLicense - it is trial licesenced
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private StateTrial StateTrialLicense(string xml)
        {
            // Refreshes m_licenseData, which every branch below reads.
            Parse(xml);
            // The server is checked only for records that hold a secret and were not yet run
            // today. A successful check rewrites lastRunDate to today, so it happens once per day.
            if (m_licenseData.IsRunToday == false && String.IsNullOrEmpty(m_licenseData.Secret) == false)
            {
                try
                {
                    LicenseVerificationStatus resultstatus;
                    resultstatus = m_licensingClient.Verify(m_referenceKey, m_licenseData.Email, m_licenseData.Secret);
                    if (resultstatus == LicenseVerificationStatus.LicenseOK)
                    {
                        LicenseActions action = new LicenseActions(m_productCode);
                        // The rewrite resets createDate to today and keeps the already reduced day
                        // count, so the countdown continues. For example, 11 days stored today
                        // reads as 10 tomorrow.
                        action.LicenseXml = XmlStringLicense(m_licenseData.ExpiredDay, m_licenseData.Email, m_licenseData.Secret, "1");
                        return StateTrial.Ok;
                    }
                }
                catch (Exception ex)
                {
                    // When verification throws, the invalid dialog is shown and the add-in still
                    // runs as Trial.
                    using (FormLicenseExpired form = new FormLicenseExpired(-1, "invalid", !m_started, ex.Message))
                    {
                        form.ShowDialog();
                        return StateTrial.Trial;
                    }
                }
                // Any status other than LicenseOK ends the license, which makes Verify offer
                // activation.
                return StateTrial.End;
            }
            else
            {
                // This branch covers records already checked today or records without a secret;
                // zero or negative remaining days end them.
                if (m_licenseData.ExpiredDay <= 0)
                {
                    return StateTrial.End;
                }
                else
                {
                    // A record counts as a trial if it has no secret, is inactive, or has 14 or
                    // fewer days left. So an active record with 10 days left also gets the
                    // reminder.
                    if (String.IsNullOrEmpty(m_licenseData.Secret) ||
                        (m_licenseData.Active == false) ||
                        (m_licenseData.ExpiredDay <= 14))
                    {
                        using (FormLicenseExpired form = new FormLicenseExpired(m_licenseData.ExpiredDay, "trial", !m_started))
                        {
                            // The dialog appears only when started. Otherwise control falls
                            // through to the final return of Cancel.
                            if (m_started == true)
                            {
                                if (form.ShowDialog() == DialogResult.Cancel)
                                {
                                    return StateTrial.Cancel;
                                }
                                else
                                {
                                    if (m_started == false)
                                    {
                                        return StateTrial.None;
                                    }
                                    else
                                    {
                                        return StateTrial.Trial;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // More than 14 days left, a secret and the active flag together mean fully
                        // licensed.
                        if (m_licenseData.Active == true)
                        {
                            return StateTrial.Ok;
                        }
                    }
                    return StateTrial.Cancel;
                }
            }

        }


    }
}
