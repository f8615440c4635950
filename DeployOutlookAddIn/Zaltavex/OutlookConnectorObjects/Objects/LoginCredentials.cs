/*
 * A plain mutable holder for a server login: user name and password, together with host, port and
 * whether SSL is used. Nothing is validated or given a default here.
 */
namespace Zaltavex.OutlookConnectorObjects.Objects
{
    public class LoginCredentials
    {
        public string Username
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public string Hostname
        {
            get;
            set;
        }
        
        public int Port
        {
            get;
            set;
        }

        public bool UseSsl
        {
            get;
            set;
        }
    }
}
