/*
 * Runs a helper program from the install directory for license and rules requests, passing it an
 * XML request built from the connector settings and reading its reply from a temp file. Each
 * public entry point fills in the request type and flags, logs a copy of the XML with secrets
 * masked, and calls PluginCall under one shared lock. The lock serializes calls across threads.
 * The m_isInvoked flag makes a nested call on the same thread, which the reentrant lock lets
 * through, return without starting the helper. Most entry points return null or an error message;
 * ActivateLicense returns a success flag, and CheckLicense also hands back the parsed license.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorStorage;
using ZaltaVex.OutlookConnectorTools;
using Microsoft.Win32;

namespace DeployOutlookAddIn
{
    public static class ZaltavexPlugin
    {
        /// <summary>
        /// Set while the helper runs, and reset on normal exit and in each catch so that an
        /// exception does not block later calls.
        /// </summary>
        private static volatile bool m_isInvoked;
        private static readonly object m_locker = new object();

        private static string GetXmlAndLogIt(string type, string id, string param, string guid, string key, bool isModal, bool isSilent, string windowHandle, string host, bool useSsl, int port, string username, string password, string email, string language, string languageFile, string buildDate, string installDate)
        {
            // Masked copy for the log: a non-empty key and the password are replaced, while an
            // empty or null key passes through since there is nothing to hide.
            string xml = ConstructXml(type, id, param, guid, string.IsNullOrEmpty(key) ? key : "*** ERASED ***", isModal, isSilent, windowHandle, host, useSsl, port, username, "*** ERASED ***", email, language, languageFile, buildDate, installDate);
            Logger.Write(LogLevel.Detail, $"Plugin call: {xml}");
            // The returned XML carries the real key and password.
            return ConstructXml(type, id, param, guid, key, isModal, isSilent, windowHandle, host, useSsl, port, username, password, email, language, languageFile, buildDate, installDate);
        }
        private static string ConstructXml(string type, string id, string param, string guid, string key, bool isModal, bool isSilent, string windowHandle, string host, bool useSsl, int port, string username, string password, string email, string language, string languageFile, string buildDate, string installDate)
        {
            var string_writer = new StringWriter();
            var xml_text_writer = new XmlTextWriter(string_writer) { Formatting = Formatting.Indented };

            // Writes the XML declaration naming UTF-8, which matches the UTF-8 bytes PluginCall
            // encodes.
            xml_text_writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

            // The plugincall root holds the source, gui and imap_serversettings groups, then
            // language, languagefile, builddate and installdate directly under it; booleans are
            // written as 1 or 0.
            xml_text_writer.WriteStartElement("plugincall");
            xml_text_writer.WriteStartElement("source");
            xml_text_writer.WriteElementString("type", type);
            xml_text_writer.WriteElementString("id", id);
            xml_text_writer.WriteElementString("param", param);
            xml_text_writer.WriteElementString("guid", guid);
            xml_text_writer.WriteElementString("key", key);
            xml_text_writer.WriteEndElement();

            xml_text_writer.WriteStartElement("gui");
            xml_text_writer.WriteElementString("modal", isModal ? "1" : "0");
            xml_text_writer.WriteElementString("silent", isSilent ? "1" : "0");
            xml_text_writer.WriteElementString("windowhandle", windowHandle);
            xml_text_writer.WriteEndElement();

            xml_text_writer.WriteStartElement("imap_serversettings");
            xml_text_writer.WriteElementString("host", host);
            xml_text_writer.WriteElementString("usessl", useSsl ? "1" : "0");
            xml_text_writer.WriteElementString("port", port.ToString());

            xml_text_writer.WriteElementString("username", username);
            xml_text_writer.WriteElementString("password", password);
            xml_text_writer.WriteElementString("email", email);
            xml_text_writer.WriteEndElement();

            xml_text_writer.WriteElementString("language", language);
            xml_text_writer.WriteElementString("languagefile", languageFile);
            xml_text_writer.WriteElementString("builddate", buildDate);
            xml_text_writer.WriteElementString("installdate", installDate);

            // Closes plugincall.
            xml_text_writer.WriteEndElement();

            return string_writer.ToString();
        }

        public static string OpenRulesDialog(string lang, string installDate, string installLocation)
        {
            // Overload that sends an empty param.
            return OpenRulesDialog(lang, installDate, installLocation, "");
        }
        public static string OpenRulesDialog(string lang, string installDate, string installLocation, string param)
        {
            string sErr = null;

            try
            {
                lock (m_locker)
                {
                    // Skipped, returning null, when a call is already running on this thread.
                    if (m_isInvoked == false)
                    {
                        m_isInvoked = true;

                        // The language element is fixed to en_US; the requested language travels
                        // only as the lang.xml path from ConstructRegistryPluginLang.
                        string xml = GetXmlAndLogIt("toolbar", "buttonid", param, "", "", true, false, "-1", ConnectorSettings.Instance.Hostname, ConnectorSettings.Instance.LineSecured, ConnectorSettings.Instance.Port, ConnectorSettings.Instance.Username, ConnectorSettings.Instance.Password, ConnectorSettings.Instance.Email, "en_US", ConstructRegistryPluginLang(installLocation, lang), ZaltaVex.OutlookConnectorTools.Version.BuildDate.Date, installDate);
                        PluginCall(installLocation, xml);

                        m_isInvoked = false;
                    }
                }
            }
            catch (Exception e)
            {
                m_isInvoked = false;
                sErr = e.Message;
            }

            return sErr;
        }
        public static string CheckLicense(string lang, string installDate, string installLocation, out LicenseStructure license)
        {
            license = null;
            string sErr = null;
            try
            {
                DoNoSetupLog($"[LICENSE] Entry point");
                // The XML is built and logged before the lock is taken, unlike the other entry
                // points.
                string xml = GetXmlAndLogIt("license", "info", "Outlook-Connector", "", "", true, true, "-1", ConnectorSettings.Instance.Hostname, ConnectorSettings.Instance.LineSecured, ConnectorSettings.Instance.Port, ConnectorSettings.Instance.Username, ConnectorSettings.Instance.Password, ConnectorSettings.Instance.Email, "en_US", ConstructRegistryPluginLang(installLocation, lang), ZaltaVex.OutlookConnectorTools.Version.BuildDate.Date, installDate);

                lock (m_locker)
                {
                    DoNoSetupLog($"[LICENSE] Lock acquired");

                    if (m_isInvoked == false)
                    {
                        m_isInvoked = true;

                        license = null;

                        try
                        {

                            DoNoSetupLog($"[LICENSE] Calling plugin");

                            var result = PluginCall(installLocation, xml);
                            // An empty or null reply, or the text 0, counts as no license and
                            // leaves license null.
                            if (!string.IsNullOrEmpty(result) && result != "0")
                            {
                                // Malformed reply XML throws here and is reported through sErr.
                                license = new LicenseStructure(result);
                            }
                            else
                            {
                                DoNoSetupLog($"[LICENSE] Plugin returned no data");
                            }
                        }
                        catch (Exception e)
                        {
                            DoNoSetupLog($"[LICENSE] Exception target invocation error");
                            sErr = e.Message;
                        }

                        // Reached even when the plugin call failed, because the inner catch
                        // absorbs the exception.
                        m_isInvoked = false;
                    }
                }
                DoNoSetupLog($"[LICENSE] Exit point");

            }
            catch (Exception e)
            {
                DoNoSetupLog($"[LICENSE] Exception occured");
                m_isInvoked = false;
                sErr = e.Message;
            }

            return sErr;
        }

        public static string ShowLicenseDialog(string lang, string installDate, string installLocation)
        {
            string sErr = null;

            try
            {
                lock (m_locker)
                {
                    if (m_isInvoked == false)
                    {
                        m_isInvoked = true;

                        // Same request shape as CheckLicense, but with id dialog and silent off,
                        // so the helper shows its window.
                        string xml = GetXmlAndLogIt("license", "dialog", "Outlook-Connector", "0", "", true, false, "-1", ConnectorSettings.Instance.Hostname, ConnectorSettings.Instance.LineSecured, ConnectorSettings.Instance.Port, ConnectorSettings.Instance.Username, ConnectorSettings.Instance.Password, ConnectorSettings.Instance.Email, "en_US", ConstructRegistryPluginLang(installLocation, lang), ZaltaVex.OutlookConnectorTools.Version.BuildDate.Date, installDate);
                        PluginCall(installLocation, xml);

                        m_isInvoked = false;
                    }
                }
            }
            catch (Exception e)
            {
                m_isInvoked = false;
                sErr = e.Message;
            }

            return sErr;
        }

        public static bool ActivateLicense(string lang, string installDate, string installLocation, string key)
        {
            string sErr = null;
            string sRes = "";
            try
            {
                lock (m_locker)
                {
                    if (m_isInvoked == false)
                    {
                        m_isInvoked = true;

                        string xml = GetXmlAndLogIt("license", "activate", "Outlook-Connector", "0", key, true, true, "-1", ConnectorSettings.Instance.Hostname, ConnectorSettings.Instance.LineSecured, ConnectorSettings.Instance.Port, ConnectorSettings.Instance.Username, ConnectorSettings.Instance.Password, ConnectorSettings.Instance.Email, "en_US", ConstructRegistryPluginLang(installLocation, lang), ZaltaVex.OutlookConnectorTools.Version.BuildDate.Date, installDate);

                        // The reply is expected to be the text 1 on success.
                        sRes = PluginCall(installLocation, xml);
                        m_isInvoked = false;
                    }
                }
            }
            catch (Exception e)
            {
                m_isInvoked = false;
                sErr = e.Message;
            }

            // True only for the reply 1; a skipped call, an exception or any other reply gives
            // false.
            return sRes == "1";
        }

        public static string ConstructRegistryPluginLang(string installLocation, string lang)
        {
            // English and a missing install location both yield an empty path; for example,
            // install location X and language de give X\PluginLang\de\lang.xml.
            if (lang == "en" || string.IsNullOrEmpty(installLocation))
            {
                return String.Empty;
            }
            return installLocation + "\\PluginLang\\" + lang + "\\lang.xml";
        }

        #region COM Plugin entries
        private static void DoNoSetupLog(string log)
        {
            Logger.Instance.WriteLog(log);
        }

        private static string PluginCall(string installPath, string input)
        {
            // With no install path, no helper is run and callers see a null reply.
            if (string.IsNullOrEmpty(installPath))
            {
                Logger.Write("Install Path is empty");
                return null;
            }

            string temp = Zaltavex.GarviTra.Other.CustomPath.GetTempFileName();
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = Path.Combine(installPath, "ZaltaVexInterfaceContainer.exe");
                    // The request is Base64 of its UTF-8 bytes so quotes and line breaks survive
                    // the command line; for example, <a/> becomes PGEvPg==. The temp path is
                    // quoted as the second argument and receives the reply.
                    process.StartInfo.Arguments = $"call {Convert.ToBase64String(Encoding.UTF8.GetBytes(input))} \"{temp}\"";
                    // Shell execute requires output redirection to be off, so the reply comes back
                    // through the temp file instead.
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.RedirectStandardOutput = false;

                    process.Start();
                    // Blocks until the helper exits while still holding m_locker, so every other
                    // entry point waits.
                    process.WaitForExit();
                    process.Close();
                }

                // Reads the helper's reply as UTF-8 text.
                return Zaltavex.GarviTra.Other.QuickFile.LoadFileToUTF8String(temp);
            }
            finally
            {
                // Removes the temp file whether the helper call succeeded or threw.
                File.Delete(temp);
            }
        }
        #endregion
    }
}
