// Stand-in for ZaltaVexInterfaceContainer.exe, the outside program the add-in starts from its install folder
// (ZaltavexPlugin.PluginCall) to show the groupware server's own rules, forwarder and responder dialogs and to make its
// licence calls. That program is not in the sources and is not rebuilt here: this one shows no dialog and grants nothing.
//
// Usage, as the add-in calls it:
//   ZaltaVexInterfaceContainer.exe call <base64 of the plugincall XML> "<answer file>"
//
// It prints one line naming what was asked (never the password or the key):
//   plugincall <type>/<id> param=<param> host=<host> port=<port> usessl=<0|1> username=<username> email=<email>
// then writes its answer, 0 (no data), into the answer file and exits with 0. A licence call is thereby always refused.
// Exit code 2 for other arguments.
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Zaltavex.Stubs.InterfaceContainer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3 || args[0] != "call")
            {
                Console.Error.WriteLine("usage: ZaltaVexInterfaceContainer.exe call <base64 of the plugincall XML> \"<answer file>\"");
                return 2;
            }

            var xml = new XmlDocument();
            xml.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(args[1])));
            XmlElement source = xml.DocumentElement["source"];
            XmlElement server = xml.DocumentElement["imap_serversettings"];
            Console.Out.WriteLine("plugincall {0}/{1} param={2} host={3} port={4} usessl={5} username={6} email={7}",
                source["type"].InnerText, source["id"].InnerText, source["param"].InnerText, server["host"].InnerText,
                server["port"].InnerText, server["usessl"].InnerText, server["username"].InnerText, server["email"].InnerText);
            Console.Out.Flush();

            File.WriteAllText(args[2], "0");
            return 0;
        }
    }
}
