using System;
using System.Management;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Zaltavex.GarviTra.Log;
using OutlookLicense.Tools;
using Microsoft.Win32;

namespace OutlookLicense.License
{
    /// <summary>
    /// Stores a license XML document in the registry with its "license" element encrypted, and
    /// reads it back decrypted. Both directions use the RSA key kept in a named key container for
    /// the product.
    /// </summary>
    public class LicenseActions
    {
        private string m_licenseDirectory = string.Empty;
        private string m_keyContainer;
        /// <summary>
        /// These two fields are static, so a later instance or the ProductCode setter changes the
        /// value name and key used by every instance. The container name stays the one set in this
        /// instance's constructor.
        /// </summary>
        private static string m_productCode;
        private static RegistryKey m_registryKey;
        public LicenseActions(string productCode)
        {
            Registers registers = new Registers();
            m_registryKey = registers.ReferenceKey;
            m_productCode = productCode;
            // Reading back must use the same container name, because the session key can only be
            // unwrapped with the RSA key persisted under that name.
            m_keyContainer = "ZALTAVEX_" + productCode;
        }

        public string ProductCode
        {
            set { m_productCode = value; }
        }

        public string LicenseXml
        {
            get { return GetLicenseXml();  }
            set { CreateLicenseXml(value); }
        }

        private void CreateLicenseXml(string xml)
        {
            XmlDocument license = new XmlDocument();

            CspParameters parm = new CspParameters();
            parm.KeyContainerName = m_keyContainer;

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parm);
            try
            {
                license.LoadXml(xml);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }            
            try
            {
                Encrypt(license, "license", "EncryptedElement", rsa, "rsaKey");
                // The value name is the product code, so each product keeps its own license value
                // under the same registry key.
                m_registryKey.SetValue(m_productCode, license.OuterXml, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                rsa.Clear();
            }            
        }

        private static string GetEncriptLicense()
        {
            // GetValue returns null when the value is absent. ToString then throws, and
            // GetLicenseXml turns that into an empty result.
            return m_registryKey.GetValue(m_productCode).ToString();
        }

        /// <summary>
        /// Returns the decrypted license XML. Returns an empty string when the value is missing, is
        /// not XML, or cannot be decrypted. Failures are logged, not thrown.
        /// </summary>
        private string GetLicenseXml()
        {
            XmlDocument license = new XmlDocument();
            CspParameters parm = new CspParameters();
            parm.KeyContainerName = m_keyContainer;
            
            try
            {
                license.LoadXml(GetEncriptLicense());
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Do not exists valid license: {0}",ex.Message));
                return string.Empty;
            }

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parm);
            try
            {
                // Decryption works in place on license, so OuterXml afterwards holds the plain
                // element again.
                Decrypt(license, rsa, "rsaKey");
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Do not exists valid license: {0}", ex.Message));
                return string.Empty;
            }
            finally
            {
                rsa.Clear();
            }
            return license.OuterXml;
        }

        private static void Encrypt(XmlDocument Doc, string ElementToEncrypt, string EncryptionElementID, RSA Alg, string KeyName)
        {
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (ElementToEncrypt == null)
                throw new ArgumentNullException("ElementToEncrypt");
            if (EncryptionElementID == null)
                throw new ArgumentNullException("EncryptionElementID");
            if (Alg == null)
                throw new ArgumentNullException("Alg");
            if (KeyName == null)
                throw new ArgumentNullException("KeyName");

            // Only the first element with this tag is encrypted; any later ones stay in plain
            // text.
            XmlElement elementToEncrypt = Doc.GetElementsByTagName(ElementToEncrypt)[0] as XmlElement;

            if (elementToEncrypt == null)
            {
                throw new XmlException("The specified element was not found");
            }

            RijndaelManaged sessionKey = null;

            try
            {
                // Create a new Rijndael key.
                sessionKey = new RijndaelManaged();
                // A 256-bit key matches the AES-256 method URI written into EncryptionMethod
                // below. Changing one without the other leaves the stored metadata wrong.
                sessionKey.KeySize = 256;

                EncryptedXml eXml = new EncryptedXml();

                // false encrypts the whole element, tags included, not only its content.
                // ReplaceElement below must be given the same flag.
                byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, sessionKey, false);


                // Construct an EncryptedData object and populate
                // it with the desired encryption information.
                EncryptedData edElement = new EncryptedData();
                // The element type tells DecryptDocument to restore a whole element in place of
                // the EncryptedData.
                edElement.Type = EncryptedXml.XmlEncElementUrl;
                edElement.Id = EncryptionElementID;

                // Create an EncryptionMethod element so that the 
                // receiver knows which algorithm to use for decryption.
                edElement.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);


                // Encrypt the session key and add it to an EncryptedKey element.
                EncryptedKey ek = new EncryptedKey();

                // false selects PKCS#1 v1.5 padding instead of OAEP, which matches the RSA15 URI
                // set on the EncryptedKey.
                byte[] encryptedKey = EncryptedXml.EncryptKey(sessionKey.Key, Alg, false);

                ek.CipherData = new CipherData(encryptedKey);

                ek.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);

                // Create a new DataReference element
                // for the KeyInfo element.  This optional
                // element specifies which EncryptedData 
                // uses this key.  An XML document can have
                // multiple EncryptedData elements that use
                // different keys.
                DataReference dRef = new DataReference();

                // Specify the EncryptedData URI.
                dRef.Uri = "#" + EncryptionElementID;

                // Add the DataReference to the EncryptedKey.
                ek.AddReference(dRef);
                // Add the encrypted key to the
                // EncryptedData object.

                edElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));

                // Set the KeyInfo element to specify the
                // name of the RSA key.

                // Create a new KeyInfoName element.
                KeyInfoName kin = new KeyInfoName();

                // Specify a name for the key.
                kin.Value = KeyName;

                // Add the KeyInfoName element to the
                // EncryptedKey object.
                ek.KeyInfo.AddClause(kin);

                // Set the CipherData element to the encrypted XML elemnt.
                edElement.CipherData.CipherValue = encryptedElement;

                // Replace the element from the original XmlDocument
                // object with the EncryptedData element.
                EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
            }
            catch (Exception ex)
            {
                // Re-throw the exception so that the caller can know
                // something went horribly wrong
                throw ex;
            }
            finally
            {
                // The plain session key is wiped; only its RSA-wrapped copy remains in the
                // document.
                if (sessionKey != null)
                {
                    sessionKey.Clear();
                }
            }
        }

        /// <summary>
        /// Depends on the KeyInfoName written by Encrypt. KeyName must equal the name used there
        /// ("rsaKey"), or the mapping cannot find the RSA key.
        /// </summary>
        private static void Decrypt(XmlDocument Doc, RSA Alg, string KeyName)
        {
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (Alg == null)
                throw new ArgumentNullException("Alg");
            if (KeyName == null)
                throw new ArgumentNullException("KeyName");

            // Create a new EncryptedXml object.
            EncryptedXml exml = new EncryptedXml(Doc);


            // Add a key-name mapping.
            // This method can only decrypt documents
            // that present the specified key name.
            exml.AddKeyNameMapping(KeyName, Alg);

            // Decrypt the element.
            exml.DecryptDocument();
        }
    }
}
