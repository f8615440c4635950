/*
 * Stores a license XML document in the current user's registry with its license element encrypted,
 * and reads it back decrypted. Setting LicenseXml parses the text and encrypts the first license
 * element with a fresh AES-256 session key. That session key is wrapped by an RSA key from a named
 * key container, and the result is written as a string value named after the product code. Reading
 * LicenseXml loads that value, decrypts it with the same container's key, and returns the plain
 * XML, or an empty string on failure. The registry key and product code are static, so each new
 * instance replaces them for all instances.
 */
using Zaltavex.GarviTra.Log;
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace DeployOutlookAddIn.License
{
	public class LicenseActions
	{
		/// <summary>
		/// Named CSP key container. Using the same name in both directions lets the read side find
		/// the RSA key pair that wrapped the session key.
		/// </summary>
		private string m_keyContainer;
		private static string m_productCode;
		private string m_licenseDirectory = string.Empty;
		/// <summary>
		/// Opened writable by InitializeRegistryKey; static and shared by all instances.
		/// </summary>
		private static RegistryKey m_registryKey;

		public string LicenseXml
		{
			get
			{
				return GetLicenseXml();
			}
			set
			{
				CreateLicenseXml(value);
			}
		}

		public LicenseActions(string productCode)
		{
			InitializeRegistryKey();
			// Also the registry value name under which the encrypted license is stored.
			m_productCode = productCode;
			m_keyContainer = $"ZALTAVEX_{ productCode}";
		}

		private static void InitializeRegistryKey()
		{
			RegistryKey key;
			var path = @"Software\\Microsoft\\Windows NT\\CurrentVersion";
			// Opened with write access because CreateLicenseXml writes through this same key; the
			// key is created when it does not exist.
			key = Registry.CurrentUser.OpenSubKey(path, true);
			if (key == null)
				key = Registry.CurrentUser.CreateSubKey(path);
			m_registryKey = key;
		}

		private void CreateLicenseXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			CspParameters cspParams = new CspParameters();

			cspParams.KeyContainerName = m_keyContainer;
			RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams);

			try
			{
				// A parse failure is only printed. The empty document then makes Encrypt throw
				// because no license element exists, that exception is caught below, and nothing
				// is written.
				doc.LoadXml(xml);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}

			try
			{
				Encrypt(doc, "license", "EncryptedElement", rsaProvider, "rsaKey");
				// Writes the whole document, which now holds the EncryptedData element in place of
				// license.
				m_registryKey.SetValue(m_productCode, doc.OuterXml, RegistryValueKind.String);

			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			finally
			{
				rsaProvider.Clear();
			}
				
		}

		private static string GetEncriptLicense()
		{
			// A missing value makes GetValue return null and ToString throw; GetLicenseXml catches
			// that and returns an empty string.
			return m_registryKey.GetValue(m_productCode).ToString();
		}

		private string GetLicenseXml()
		{
			string result = string.Empty;
			XmlDocument doc = new XmlDocument();
			CspParameters cspParams;

			cspParams = new CspParameters();
			cspParams.KeyContainerName = m_keyContainer;
			RSACryptoServiceProvider rsaProvider;

			try
			{
				doc.LoadXml(GetEncriptLicense());

			}
			catch (Exception e)
			{
				Logger.Instance.WriteLog(LogLevel.Fatal,$"Do not exists valid license: {e.Message}");
				return string.Empty;
			}

			rsaProvider = new RSACryptoServiceProvider(cspParams);
			try
			{
				// Decrypts in place, so OuterXml below yields the plain license document.
				Decrypt(doc, rsaProvider, "rsaKey");
			}
			catch (Exception e)
			{
				Logger.Instance.WriteLog(LogLevel.Fatal, $"Do not exists valid license: {e.Message}");
				return string.Empty;
			}
			finally
			{
				rsaProvider.Clear();
			}

			result = doc.OuterXml;
			return result;
		}
		private static void Encrypt(XmlDocument Doc, string ElementToEncrypt, string EncryptionElementID, RSA Alg,
			string KeyName)
		{
			EncryptedXml eXml;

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

			// Only the first matching element is encrypted; an empty match list yields null here.
			var elementToEncrypt = Doc.GetElementsByTagName(ElementToEncrypt)[0] as XmlElement;
			if (elementToEncrypt == null)
				throw new XmlException("The specified element was not found");

			// A fresh random 256-bit session key is made on each call; only its RSA-wrapped form
			// is stored in the document.
			var sessionKey = new RijndaelManaged { KeySize = 256 };

			try
			{
				eXml = new EncryptedXml();

				// false encrypts the whole element, tags included, not only its content.
				var encryptedData = eXml.EncryptData(elementToEncrypt, sessionKey, false);

				var edElement = new EncryptedData { Type = "http://www.w3.org/2001/04/xmlenc#Element", Id = EncryptionElementID };

				edElement.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#aes256-cbc");

				var encryptedKey = new EncryptedKey();
				// false selects PKCS#1 v1.5 padding instead of OAEP, matching the rsa-1_5 method
				// URI set on the key.
				byte[] encryptedKeyBytes = EncryptedXml.EncryptKey(sessionKey.Key, Alg, false);

				encryptedKey.CipherData = new CipherData(encryptedKeyBytes);
				encryptedKey.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-1_5");

				var dRef = new DataReference { Uri = $"#{EncryptionElementID}" };

				encryptedKey.AddReference(dRef);
				edElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));

				// The key name lets Decrypt resolve the RSA key through AddKeyNameMapping with the
				// same name.
				var kin = new KeyInfoName { Value = KeyName };

				encryptedKey.KeyInfo.AddClause(kin);
				edElement.CipherData.CipherValue = encryptedData;
				// false replaces the element itself, not just its content, with the EncryptedData.
				EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				sessionKey.Clear();
			}
		}

		private static void Decrypt(XmlDocument Doc, RSA Alg, string KeyName)
		{
			if (Doc == null)
				throw new ArgumentNullException("Doc");
			if (Alg == null)
				throw new ArgumentNullException("Alg");
			if (KeyName == null)
				throw new ArgumentNullException("KeyName");

			// Mono's CryptoConfig does not map the XML encryption URI of the session key algorithm used by Encrypt
			CryptoConfig.AddAlgorithm(typeof(RijndaelManaged), EncryptedXml.XmlEncAES256Url);
			var xmlEncryptedXml = new EncryptedXml(Doc);

			// Maps the KeyName recorded by Encrypt to this RSA key so the wrapped session key can
			// be unwrapped.
			xmlEncryptedXml.AddKeyNameMapping(KeyName, Alg);

			// Replaces every EncryptedData element in Doc with its decrypted XML; a wrong key or
			// altered cipher data throws.
			xmlEncryptedXml.DecryptDocument();
		}
	}
}
