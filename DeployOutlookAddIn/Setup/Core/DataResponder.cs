/*
 * Turns password strings into Base64 text protected by Windows DPAPI under the current user's
 * scope, and back again. Optional entropy bytes must be identical on both calls or unprotecting
 * fails. On null or empty input, and on any exception (which is logged), both directions return
 * their input unchanged instead of throwing. GenerateEntropy gives 16 random bytes from one shared
 * static generator, which a caller can keep and pass to both calls.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Zaltavex.GarviTra.Log;

namespace Setup.Core
{
	public class DataResponder
	{
		/// <summary>
		/// How a stored password is protected; the value is stored as int.
		/// </summary>
		public enum PasswordProtectionLevels
		{
			Unprotected = 0,
			ProtectionWithStaticKey = 1,
			ProtectionWithConnectorSpecificKey = 2
		}

		/// <summary>
		/// Byte count of each array GenerateEntropy returns.
		/// </summary>
		private const int c_entropySize = 16;
		private static RNGCryptoServiceProvider m_cryptoProvider = new RNGCryptoServiceProvider();

        public static string EncryptPassword(string password)
        {
            return EncryptPassword(password, null);
        }

        public static string EncryptPassword(string password, byte[] entropy)
        {
            try
            {
                if (!string.IsNullOrEmpty(password))
                {
                    byte[] clearBytes = Encoding.UTF8.GetBytes(password);
                    byte[] encryptedBytes = ProtectedData.Protect(clearBytes, entropy, DataProtectionScope.CurrentUser);

                    return Convert.ToBase64String(encryptedBytes);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEx("Failed to encrypt password", ex);
            }

            // Reached for null or empty input and after a logged failure, so the caller gets back
            // exactly what it passed in.
            return password;
        }

        public static string DecryptPassword(string password)
        {
            return DecryptPassword(password, null);
        }

        public static string DecryptPassword(string password, byte[] entropy)
        {
            try
            {
                if (!string.IsNullOrEmpty(password))
                {
                    // Text that is not valid Base64 throws here and is caught below, so stored
                    // plain text comes back as is.
                    byte[] encryptedBytes = Convert.FromBase64String(password);
                    // Unprotect only succeeds for the same Windows user and the same entropy bytes
                    // (or null) used when protecting.
                    byte[] encodedBytes = ProtectedData.Unprotect(encryptedBytes, entropy, DataProtectionScope.CurrentUser);

                    return Encoding.UTF8.GetString(encodedBytes);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEx("Failed to decrypt password", ex);
            }

            return password;
        }

		public static byte[] GenerateEntropy()
		{
			byte[] entropy = new byte[c_entropySize];
			m_cryptoProvider.GetBytes(entropy);
			return entropy;
		}
	}
}
