/*
 * Checks how ZaltavexLicensingClient behaves when its licence endpoint is unreachable and when it
 * answers with a refusal. Both tests aim the client at a loopback port taken from FreePort. The
 * first leaves that port unbound and expects exceptions. The second serves a single 403 reply and
 * expects an Invalid status instead of an exception.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Licensing.Zaltavex;
using Xunit;

namespace DeployOutlookAddIn.Tests
{
    public class LicensingClientTests
    {
        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused loopback port; stopping the listener releases it
            // so the test can use that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void VerifyFailsWhenNoLicenceServerAnswers()
        {
            var client = new ZaltavexLicensingClient(new HttpClient(), "", "http://127.0.0.1:" + FreePort() + "/license-api");
            var uid = new ReferenceKeyIdentifier("REF");

            // Nothing listens on the freed port, so the connection is refused; both Verify and
            // Activate must report that as ZaltavexLicensingException.
            Assert.Throws<ZaltavexLicensingException>(() => client.Verify(uid, "user@example.test", "secret"));
            Assert.Throws<ZaltavexLicensingException>(() => client.Activate(uid, "KEY"));
        }

        [Fact]
        public void RefusingServerMakesLicenceInvalid()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Serves exactly one request on a background thread, answering 403 with an XML error
            // body.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes("<response><error>zaltavex:license:error:inactive</error></response>");
                context.Response.StatusCode = 403;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                var client = new ZaltavexLicensingClient(new HttpClient(), "", "http://127.0.0.1:" + port + "/license-api");
                Assert.Equal(LicenseVerificationStatus.Invalid, client.Verify(new ReferenceKeyIdentifier("REF"), "user@example.test", "secret"));
            }
            finally
            {
                // Stopping releases the port and ends a GetContext still waiting if the client
                // never connected.
                listener.Stop();
            }
        }
    }
}
