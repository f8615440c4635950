/*
 * Holds static strings naming the product in full and short form, its vendor, web page and build
 * year, plus two labels whose values equal their own names.
 */
using System.Security.Cryptography;

namespace Setup.Core
{
	public static class Constants
	{
		public static string FullSyncName = "ZaltaVex Outlook Sync";
		public static string ShortSyncName = "Outlook Sync";
		public static string CompanyName = "ZaltaVex Ltd";
		public static string CompanyWebPage = "http://www.zaltavex.example";
		public static string BuildYear = "2018";
		public static string LocalMachine = "LocalMachine";
		public static string CurrentUser = "CurrentUser";
	} // end class
} // end namespace
