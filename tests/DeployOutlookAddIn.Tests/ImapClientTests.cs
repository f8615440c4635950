using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zaltavex.OutlookConnectorCommunication.Imap;
using Zaltavex.OutlookConnectorCommunication.RequestResults;
using Zaltavex.OutlookConnectorDefs.Enums;
using Zaltavex.OutlookConnectorObjects.Objects;
using Zaltavex.OutlookConnectorStorage;

namespace DeployOutlookAddIn.Tests
{
    [Collection("Settings")]
    public class ImapClientTests : IClassFixture<GroupwareServerFixture>, IDisposable
    {
        private readonly GroupwareServerFixture m_server;
        private readonly ConnectorSession m_session;
        private readonly ImapClient m_client = new ImapClient(ImapClient.ClientMode.Sync);

        public ImapClientTests(GroupwareServerFixture server)
        {
            m_server = server;
            m_session = new ConnectorSession(server);
            m_client.Start();
        }

        public void Dispose()
        {
            m_client.GoOffline();
            m_client.Stop();
            m_client.Dispose();
            m_session.Dispose();
        }

        [Fact]
        public void LogsInAndPassesTheVersionGate()
        {
            GetFoldersResult folders = m_client.GetFolders();

            Assert.NotNull(folders);
            Assert.Empty(m_session.GuiCalls);
        }
    }
}
