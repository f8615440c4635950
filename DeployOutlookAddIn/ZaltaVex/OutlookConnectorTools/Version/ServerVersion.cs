/*
 * Reads build constants from BuildDate to form display version strings, and orders dotted version
 * strings. Compare splits each string at its first space into a version part and a trailing label.
 * It ranks a version whose fourth dot field is a positive number above one without, then compares
 * the packed numbers from VersionToNum, and on a tie compares the labels. CompareVersions maps
 * that integer onto the enum.
 */
using System;

namespace ZaltaVex.OutlookConnectorTools.Version
{
	/// <summary>
	/// Build version information and version string comparison.
	/// </summary>
	public class ServerVersion
	{
		/// <summary>
		/// VersionIsGreater shares AlessB's value and VersionsMatch shares AequalB's, so either
		/// name matches the same result.
		/// </summary>
		public enum ServerVersionResult
		{
			AlessB,
			AgreaterB,
			AequalB,
			VersionIsGreater = AlessB,
			VersionsMatch = AequalB
		}
      
		public static string Ver
		{
			get
			{
				string res = BuildDate.serverVersion.Trim();
				// Drops the first and last characters of the trimmed constant, so a value shorter
				// than two characters makes Substring throw.
				return res.Substring(1,res.Length-2);
			}
		}
		public static string RevNum
		{
			get
			{
				string res = BuildDate.svnRevision.Trim();
				// Takes the second space-separated token, or an empty string if there is none.
				return strIndex( res, 1, ' ' );
			}
		}
		public static bool IsRelease
		{
			get
			{
				string res = BuildDate.serverIsRelease.Trim();
				return res=="1";
			}
		}
		public static string VersionStr
		{
			get
			{
				if ( IsRelease )
				{
					return Ver + '.' + RevNum;
				}
				else
				{
					return String.Format( "{0}.{1} ({2})",Ver, RevNum, BuildDate.dateConstant );
				}
			}
		}
      
      
		static private string strIndex(string s,int i,char delim)
		{
			if ( String.IsNullOrEmpty(s) ) return "";
			string[] arr = s.Split(delim);
			if (i>=arr.Length) return "";
			return arr[i];
		}
      
		/// <summary>
		/// A token that is missing or not a valid Int32 yields 0 instead of throwing.
		/// </summary>
		static private long strNumIndex(string s,int i,char delim)
		{
			try
			{
				return Convert.ToInt32( ServerVersion.strIndex(s,i,delim) );
			}
			catch
			{
				return 0;
			}
		}
		
		static bool IsExtendedForm(string ver)
		{
			return ( ServerVersion.strNumIndex(ver, 3, '.')>0 );
		}

		/// <summary>
		/// Packs the fields into one long by weight. For example, "2.5.3-1.7" gives 2*10^11 +
		/// 5*10^9 + 3*10^7 + 1*10^5 + 7 = 205030100007.
		/// </summary>
		static long VersionToNum(string ver)
		{
			long res=0;
			try
			{
				res+= ServerVersion.strNumIndex(ver,0,'.')*100000000000;
				res+= ServerVersion.strNumIndex(ver,1,'.')*1000000000;
				// The third dot field may carry a dash, so its two halves are read separately.
				res+= ServerVersion.strNumIndex(ServerVersion.strIndex(ver,2,'.'),0,'-')*10000000;
				res+= ServerVersion.strNumIndex(ServerVersion.strIndex(ver,2,'.'),1,'-')*100000;
				res+= ServerVersion.strNumIndex(ver,3,'.');
			}
			catch
			{
				res = 0;
			}

			return res;
		}

		static public ServerVersionResult CompareVersions( string a,string b )
		{
			switch( Compare( a,b ) )
			{
				case -1 :
					return ServerVersionResult.AlessB;
				
				case 0 :
					return ServerVersionResult.AequalB;

				case 1:
					return ServerVersionResult.AgreaterB;

				// Any result other than -1, 0 or 1 is reported as equal.
				default :
					return ServerVersionResult.AequalB;
			}
		}

		public static int Compare(string a,string b)
		{
			return Compare(a,b,true);
		}

		public static int Compare(string a,string b,bool comparenb)
		{
			bool aext = ServerVersion.IsExtendedForm( ServerVersion.strIndex(a,0,' ') );
			bool bext = ServerVersion.IsExtendedForm( ServerVersion.strIndex(b,0,' ') );
			if ( aext!=bext )
			{
				// compare release-labs
				if ( aext )
				{
					return 1;
				}
				else
				{
					return -1;
				}
			} else
			{
				// label=release
				long anum = ServerVersion.VersionToNum( ServerVersion.strIndex(a,0,' ' ) );
				long bnum = ServerVersion.VersionToNum( ServerVersion.strIndex(b,0,' ' ) );
				// The label is consulted only when comparenb is set; otherwise equal numbers
				// return 0.
				if ( (comparenb) && (anum==bnum) )
				{
					// next compare - nb part
					string anb = ServerVersion.strIndex(a,1,' ' );
					string bnb = ServerVersion.strIndex(b,1,' ' );
					if (anb==bnb) return 0;
					// When the versions tie, a missing label ranks above any present one.
					if (anb=="") return 1;
					if (bnb=="") return -1;
					return String.Compare(anb,bnb);
				}
				else
				{
					// compare version..
					if (anum<bnum) return -1;
					if (anum>bnum) return 1;
					return 0;
				}
			}
		}

		public static string GetInstallDate()
		{
			DateTime dt = DateTime.Now;
			// Uses the local clock, not the build constants.
			return String.Format("{0:yyyy-MM-dd}",dt);
		}
	}
}
