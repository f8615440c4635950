/*
 * Builds machine-identifying strings from the first network interface's id, the first physical
 * media serial and the operating system serial, the last two read through WMI.
 * CreateReferenceCodes passes each of the three strings, and their concatenation, to Crc32.Get and
 * joins the four hex results with dashes. GetCurrentReferenceCode returns only the interface id as
 * an uppercase GUID string. One shared instance is reached through Instance.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using ZaltaVexLicenseControl.Tools;
using Zaltavex.GarviTra.Log;

namespace OutlookLicense.Tools
{
    public class RefKeys
    {
        private RefKeys()
        {
        }

        /// <summary>
        /// The empty static constructor in Nested keeps the type from being marked beforefieldinit,
        /// so the instance is built only when Instance is first read.
        /// </summary>
        public static RefKeys Instance => Nested.instance;

        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly RefKeys instance = new RefKeys();
        }

        public string GetCurrentReferenceCode()
        {
            Guid currentId;
            NetworkInterface[] allInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            string faceId = allInterfaces.FirstOrDefault().Id;
            // If the id does not parse as a GUID, TryParse leaves currentId at its default value
            // and that is what gets returned.
            Guid.TryParse(faceId, out currentId);
            return (currentId.ToString()).ToUpper();
        }

        public string CreateReferenceCodes()
        {
            Crc32 crc32 = new Crc32();
            string mac = GetMacAddressCode();
            string hard = GetHardDriveCode();
            string win = GetWindowsIdCode();

            byte[] hardBytes = Encoding.ASCII.GetBytes(hard);
            byte[] macBytes = Encoding.ASCII.GetBytes(mac);
            byte[] winBytes = Encoding.ASCII.GetBytes(win);
            byte[] AllBytes = Encoding.ASCII.GetBytes(hard + mac + win);

            // ToString("X") gives uppercase hex with no leading zeros, so 0x00AB12CD prints as
            // AB12CD; a failed WMI read still adds a segment, hashed from an empty string.
            return crc32.Get(hardBytes).ToString("X") + "-"
                + crc32.Get(macBytes).ToString("X") + "-"
                + crc32.Get(winBytes).ToString("X") + "-"
                + crc32.Get(AllBytes).ToString("X");
        }

        private string GetWindowsIdCode()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Only the first result is used; e.g. "/AB/CD/" is trimmed to "AB/CD" and then
                    // becomes "AB-CD".
                    return queryObj["SerialNumber"].ToString().Trim(new char[] { '/' }).Replace("/", "-");
                }
            }
            catch
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("GetWindowsIdCode Error"));
            }

            return "";
        }

        /// <summary>
        /// Computes the same value as GetCurrentReferenceCode, so the second segment of
        /// CreateReferenceCodes hashes that interface GUID string.
        /// </summary>
        private string GetMacAddressCode()
        {
            Guid currentId;
            NetworkInterface[] allInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            string id = allInterfaces.FirstOrDefault().Id;
            Guid.TryParse(id, out currentId);
            return (currentId.ToString()).ToUpper();
        }

        private string GetHardDriveCode()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PhysicalMedia");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    return queryObj["SerialNumber"].ToString().Trim(new char[] { '/' }).Replace("/", "-");
                }
            }
            catch
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("ManagementObjectSearcher Error"));
            }

            return "";
        }

        public string GetMotherBoardCode()
        {
            // Unlike the other WMI readers, this has no try/catch, so query errors reach the
            // caller.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_BaseBoard");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                return queryObj["SerialNumber"].ToString().Trim(new char[] { '/' }).Replace("/", "-");
            }

            return "";
        }
    }
}
