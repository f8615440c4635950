/*
 * Checks two conversions: mailbox names to and from the modified UTF-7 form that IMAP uses, and
 * server version strings compared part by part as numbers.
 */
using Xunit;
using Zaltavex.GarviTra.Parsers;
using ZaltaVex.OutlookConnectorTools.Version;

namespace DeployOutlookAddIn.Tests
{
    public class ConversionsTests
    {
        [Fact]
        public void MailboxNamesUseModifiedUtf7BothWays()
        {
            // A non-ASCII letter is carried in a "&...-" run, and a literal "&" is written as
            // "&-".
            Assert.Equal("Entw&APw-rfe/A&-B", Conversions.EncodeModifiedBase64("Entwürfe/A&B"));
            Assert.Equal("Entwürfe/A&B", Conversions.GetMailboxName("Entw&APw-rfe/A&-B"));
            Assert.Equal("日本語", Conversions.GetMailboxName(Conversions.EncodeModifiedBase64("日本語")));
        }

        [Fact]
        public void ServerVersionsCompareByNumberNotText()
        {
            // As text, "10.4.5" would sort after "10.10.0". As numbers, 4 < 10, so A is less.
            Assert.Equal(ServerVersion.ServerVersionResult.AlessB, ServerVersion.CompareVersions("10.4.5", "10.10.0"));
            Assert.Equal(ServerVersion.ServerVersionResult.AequalB, ServerVersion.CompareVersions("11.0.0", "11.0.0"));
            Assert.Equal(ServerVersion.ServerVersionResult.AgreaterB, ServerVersion.CompareVersions("11.0.1", "11.0.0"));
        }
    }
}
