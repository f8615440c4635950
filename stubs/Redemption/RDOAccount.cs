// Stand-in for Redemption's accounts (RDOAccount, RDOPOP3Account).
namespace Redemption
{
    public interface RDOAccount
    {
        string Name { get; }

        void Save();
    }

    public interface RDOPOP3Account : RDOAccount
    {
        string POP3_UserName { get; set; }

        string POP3_Password { get; set; }

        string POP3_Server { get; set; }

        int POP3_Port { get; set; }

        bool POP3_RememberPassword { get; set; }

        string SMTPAddress { get; set; }

        string SMTP_Server { get; set; }

        int SMTP_Port { get; set; }

        string SMTP_Password { get; set; }
    }
}
