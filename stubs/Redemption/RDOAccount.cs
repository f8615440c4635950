// Stand-in for Redemption's accounts (RDOAccounts, RDOAccount, RDOPOP3Account).
using System.Collections;

namespace Redemption
{
    public interface RDOAccounts : IEnumerable
    {
        int Count { get; }

        RDOAccount get__Item(object Index);
    }

    public interface RDOAccount
    {
        rdoAccountType AccountType { get; }

        string Name { get; }

        void Save();
    }

    public interface RDOPOP3Account : RDOAccount
    {
        RDOStore DeliverToStore { get; set; }

        string POP3_UserName { get; set; }

        string POP3_Password { get; set; }

        string POP3_Server { get; set; }

        int POP3_Port { get; set; }

        bool POP3_RememberPassword { get; set; }

        string SMTPAddress { get; set; }

        string SMTP_Server { get; set; }

        int SMTP_Port { get; set; }

        string SMTP_UserName { get; set; }

        string SMTP_Password { get; set; }

        bool SMTP_UseAuth { get; set; }

        bool SMTP_UseSSL { get; set; }

        rdoConnectionEncryptionType SMTP_EncryptionType { get; set; }

        rdoSMTPLogonKind SMTP_LogonKind { get; set; }
    }
}

namespace RedemptionStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using OfficeStandIn.Mapi;
    using Redemption;

    internal sealed class StandInRdoAccounts : RDOAccounts
    {
        private readonly MapiSession m_session;

        public StandInRdoAccounts(MapiSession session)
        {
            m_session = session;
        }

        public int Count
        {
            get { return m_session.Accounts.Count; }
        }

        public RDOAccount get__Item(object Index)
        {
            List<MapiAccount> accounts = m_session.Accounts;
            if (Index is string name)
            {
                return Wrap(accounts.Find(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)));
            }
            return Wrap(accounts[Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1]);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var account in m_session.Accounts)
            {
                yield return Wrap(account);
            }
        }

        private static RDOAccount Wrap(MapiAccount account)
        {
            if (account == null)
            {
                return null;
            }
            return account.AccountType == (int)rdoAccountType.olPop3 ? new StandInPop3Account(account) : (RDOAccount)new StandInRdoAccount(account);
        }
    }

    internal class StandInRdoAccount : RDOAccount
    {
        private readonly MapiAccount m_account;

        public StandInRdoAccount(MapiAccount account)
        {
            m_account = account;
        }

        protected MapiAccount Account
        {
            get { return m_account; }
        }

        public rdoAccountType AccountType
        {
            get { return (rdoAccountType)m_account.AccountType; }
        }

        public string Name
        {
            get { return m_account.Name; }
        }

        /// <summary>
        /// Save has an empty body in this stub, so no account change is written anywhere. In
        /// Redemption, Save stores the account's changed settings in the profile.
        /// </summary>
        public void Save()
        {
        }
    }

    internal sealed class StandInPop3Account : StandInRdoAccount, RDOPOP3Account
    {
        public StandInPop3Account(MapiAccount account)
            : base(account)
        {
        }

        public RDOStore DeliverToStore
        {
            get { return Account.DeliverToStore == null ? null : new StandInRdoStore(Account.DeliverToStore); }
            set { Account.DeliverToStore = value == null ? null : ((StandInRdoStore)value).Store; }
        }

        public string POP3_UserName
        {
            get { return Account.Pop3UserName; }
            set { Account.Pop3UserName = value; }
        }

        public string POP3_Password
        {
            get { return Account.Pop3Password; }
            set { Account.Pop3Password = value; }
        }

        public string POP3_Server
        {
            get { return Account.Pop3Server; }
            set { Account.Pop3Server = value; }
        }

        public int POP3_Port
        {
            get { return Account.Pop3Port; }
            set { Account.Pop3Port = value; }
        }

        public bool POP3_RememberPassword
        {
            get { return Account.Pop3RememberPassword; }
            set { Account.Pop3RememberPassword = value; }
        }

        public string SMTPAddress
        {
            get { return Account.SmtpAddress; }
            set { Account.SmtpAddress = value; }
        }

        public string SMTP_Server
        {
            get { return Account.SmtpServer; }
            set { Account.SmtpServer = value; }
        }

        public int SMTP_Port
        {
            get { return Account.SmtpPort; }
            set { Account.SmtpPort = value; }
        }

        public string SMTP_UserName
        {
            get { return Account.SmtpUserName; }
            set { Account.SmtpUserName = value; }
        }

        public string SMTP_Password
        {
            get { return Account.SmtpPassword; }
            set { Account.SmtpPassword = value; }
        }

        public bool SMTP_UseAuth
        {
            get { return Account.SmtpUseAuth; }
            set { Account.SmtpUseAuth = value; }
        }

        public bool SMTP_UseSSL
        {
            get { return Account.SmtpUseSsl; }
            set { Account.SmtpUseSsl = value; }
        }

        public rdoConnectionEncryptionType SMTP_EncryptionType
        {
            get { return (rdoConnectionEncryptionType)Account.SmtpEncryptionType; }
            set { Account.SmtpEncryptionType = (int)value; }
        }

        public rdoSMTPLogonKind SMTP_LogonKind
        {
            get { return (rdoSMTPLogonKind)Account.SmtpLogonKind; }
            set { Account.SmtpLogonKind = (int)value; }
        }
    }
}
