/*
 * Turns a password into Base64 text protected by Windows DPAPI for the current user account, and
 * back again. Callers can mix in extra entropy, such as the 16 random bytes from GenerateEntropy.
 * DecryptPassword must then get the same entropy that EncryptPassword used. Both directions catch
 * every exception and return the input unchanged, so a failed call looks the same as an untouched
 * value.
 */
namespace Setup.Core
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	public class DataResponder
	{
		private const int c_entropySize = 0x10;
		private static RNGCryptoServiceProvider m_cryptoProvider = new RNGCryptoServiceProvider();

		public static string EncryptPassword(string password)
		{
			return EncryptPassword(password, null);
			}

		public static string EncryptPassword(string password, byte[] entropy)
		{
			string resultPassword = password;
			try
			{
				if (!string.IsNullOrEmpty(password))
				{
					byte[] encryptedBuffer = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), entropy, DataProtectionScope.CurrentUser);
					resultPassword = Convert.ToBase64String(encryptedBuffer);
				}
			}
			catch (Exception)
			{
			}

			return resultPassword;
		}

		public static string DecryptPassword(string password)
		{
			return DecryptPassword(password, null);
		}

		public static string DecryptPassword(string password, byte[] entropy)
		{
			string decryptedPassword = password;

			try
			{
				if (!string.IsNullOrEmpty(password))
				{
					// Base64 decoding or Unprotect throws on text not produced by EncryptPassword
					// for this user with this entropy, and the input then comes back as is.
					byte[] unencryptedBuffer = ProtectedData.Unprotect(Convert.FromBase64String(password), entropy, DataProtectionScope.CurrentUser);

					decryptedPassword = Encoding.UTF8.GetString(unencryptedBuffer);
				}
			}
			catch(Exception)
			{
			}
			return decryptedPassword;
		}

		public static byte[] GenerateEntropy()
		{
			byte[] buffer = new byte[c_entropySize];
			m_cryptoProvider.GetBytes(buffer);
			return buffer;
		}
	}
}
