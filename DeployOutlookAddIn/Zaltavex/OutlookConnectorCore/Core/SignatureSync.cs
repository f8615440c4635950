/*
 * Downloads signature definitions as XML from the configured host's webmail endpoint and writes
 * each one as an .htm file into the user's Outlook Signatures folder under AppData. Constructing
 * the class runs the whole sync. Initialize copies host, email and password from ConnectorSettings
 * and builds the folder path and file prefix. Start then checks the sync setting, fetches and
 * parses the XML, and passes each signature's name and rewritten body to CreateHTMFile. Start
 * returns false when sync is disabled or the download fails, and true otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorStorage;

namespace Zaltavex.OutlookConnectorCore.Core {

  internal class SignatureSync {

    public enum SignatureName {
      Default
    }

    private string m_signaturePath;
    private string m_hostname;
    private string m_email;
    private string m_password;
    private string m_prefix;

    /// <summary>
    /// ParseXml fills this with the signature children of the response root. If parsing fails the
    /// list keeps its earlier value, which is empty on a new instance, so Start writes nothing.
    /// </summary>
    private List<XElement> m_signatures = new List<XElement>();

    public SignatureSync( ) {
      Initialize();
      Start();
    }

    private void Initialize() {
      m_hostname   = ConnectorSettings.Instance.Hostname;
      m_email      = ConnectorSettings.Instance.Email;
      m_password   = ConnectorSettings.Instance.Password;
      // The trailing separator lets GetSignatureFilePath append file names by plain concatenation.
      m_signaturePath =
        Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "Microsoft", "Signatures" ) +
        Path.DirectorySeparatorChar;
      m_prefix = "ZaltaVex - " + m_email;
    }

    private string GetUrl() {
      return string.Format(
        "{0}://{1}/webmail/server/signature.php?email={2}",
        "https",
        m_hostname,
        m_email
      );
    }

    private void ParseXml(string xml) {
      try {
        XElement xmlElement      = XElement.Parse( xml );
        m_signatures = xmlElement.Elements( "signature" ).ToList();
      } catch ( Exception e ) {
        Logger.Instance.WriteLog( LogLevel.ERROR, string.Format(
          "Do not exists any signature: {0}",
          e.Message
        ) );
      }
    }

    private Dictionary<string, string> GetSignaturesData( XElement signature ) {
      Dictionary<string, string> data = new Dictionary<string, string>();
      data["name"] = signature.Attribute( "name" ).Value;
      data["text"] = AssignValue( signature.Value );
      return data;
    }

    private void CreateHTMFile( string name, string value ) {
      string path = GetSignatureFilePath( name );
      // Only files whose resolved directory equals the signature folder are written. A
      // server-supplied name containing a path separator lands in another directory, so it is
      // logged and skipped.
      if ( !IsInSignatureFolder( path ) ) {
        Logger.Instance.WriteLog( LogLevel.ERROR, string.Format(
          "Signature name is not a valid file name: {0}",
          name
        ) );
        return;
      }
      if ( File.Exists( path ) ) {
        File.Delete( path );
      }

      byte[] utf8EncodeBytes = Encoding.Default.GetBytes( value );
      value = Encoding.UTF8.GetString( utf8EncodeBytes );

      // Encoding.Unicode makes this a UTF-16 file with a byte order mark, and WriteLine adds a
      // newline after the body.
      using ( StreamWriter writer =
        new StreamWriter(
          new FileStream(
            path,
            FileMode.Create,
            FileAccess.ReadWrite
          ),
          Encoding.Unicode
        )
      ) {
        writer.WriteLine( value );
      }
    }

    private bool IsInSignatureFolder( string path ) {
      // Trimming trailing separators makes the base comparable to GetDirectoryName output, which
      // never ends in one.
      string baseDir = Path.GetFullPath( m_signaturePath )
        .TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
      string fileDir = Path.GetDirectoryName( Path.GetFullPath( path ) );
      return fileDir != null &&
        string.Equals( fileDir, baseDir, StringComparison.OrdinalIgnoreCase );
    }

    private string GetSignatureFilePath( string name ) {
      string path = m_signaturePath;
      // With email x, the name Default gives "ZaltaVex - x.htm" and the name Work gives "ZaltaVex
      // - x - Work.htm". The match is case-sensitive, so "default" takes the second form.
      if ( name.Equals( SignatureName.Default.ToString() ) ) {
        path += m_prefix + ".htm";
      } else {
        path += m_prefix + " - " + name + ".htm";
      }
      return path;
    }

    private string AssignValue( string text ) {
      // Every src="data:F;base64, prefix is rewritten to an image/jpg data URI, while the base64
      // payload and all other attributes stay as they are.
      Regex rx = new Regex( @"src=\""data:F;base64,", RegexOptions.Compiled );

      return rx.Replace( text, match => {
        return "src=\"data:image/jpg;base64,";
      } );
    }

    private bool ValidityCheck() {
      bool status = true;

      if ( !ConnectorSettings.Instance.SyncSignatures ) {
        Logger.Instance.WriteLog( "Signature sync is disabled in settings." );
        status = false;
      }
      return status;
    }

    public bool Start() {
      if ( ValidityCheck() ) {
        string url          = GetUrl();
        string xml          = string.Empty;
        NetworkCredential credentials;
        // Credentials are sent unless both values are empty strings; in that case the request goes
        // out without credentials.
        if ( m_email == string.Empty && m_password == string.Empty ) {
          credentials = null;
        } else {
          credentials = new NetworkCredential(
            m_email,
            m_password
          );
        }

        using ( WebClient wc = new WebClient() ) {
          wc.Credentials  = credentials;
          wc.CachePolicy  = new System.Net.Cache.HttpRequestCachePolicy(
            System.Net.Cache.HttpRequestCacheLevel.Default
          );
          try {
            xml              = wc.DownloadString( url );
          } catch ( Exception e ) {
            Logger.Instance.WriteLog( LogLevel.ERROR, string.Format(
              "Signature XML file: {0}",
              e.Message
            ) );
            return false;
          }
        }

        // No file is deleted except the one being rewritten, so signatures removed on the server
        // keep their old files.
        ParseXml( xml );

        foreach ( XElement signature in m_signatures ) {
          Dictionary<string, string> signatureData = GetSignaturesData( signature );

          if ( signatureData.ContainsKey( "name" ) && signatureData.ContainsKey( "text" ) ) {
            CreateHTMFile( signatureData["name"], signatureData["text"] );
          }
        }

        Logger.Instance.WriteLog( "Signatures Sync: Finished!" );
        return true;
      }
      return false;
    }

  }

}
