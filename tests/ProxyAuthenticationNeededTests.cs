/*
 * Runs a local HTTP server that answers two connection checks with 407, the proxy-authentication
 * status. It checks that a ProxyAuthenticationNeeded created beforehand sees the flag set while
 * raising PropertyChanged only once.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace SetupPagesLib.Tests
{
    [Collection("Bundle")]
    public class ProxyAuthenticationNeededTests
    {
        /// <summary>
        /// A server on this machine answers the connection check with 407 twice, so that
        /// ResolveExternalPayload.INSTANCE raises ProxyAuthenticationNeeded twice.
        /// </summary>
        [Fact]
        public async Task TheFirstProxyRequestSetsTheFlagAndNotifiesOnce()
        {
            // Binding to port 0 lets the system choose a free port, and the listener is stopped at
            // once so HttpListener can take that port.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            string address = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)portFinder.LocalEndpoint).Port);
            portFinder.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(address);
            server.Start();
            Task answers = Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = server.GetContext();
                    context.Response.StatusCode = 407;
                    context.Response.Close();
                }
            });
            // The connection check is pointed at the local server through the shared engine
            // variable before any request is made.
            BundleFixture.Model.SetStringVariable("BeConnectionCheckUrl", address);
            ProxyAuthenticationNeeded authentication = new ProxyAuthenticationNeeded();
            int notifications = 0;
            authentication.PropertyChanged += (sender, e) => notifications++;

            try
            {
                Assert.Throws<WebException>(() => WixInstallBA.ResolveExternalPayload.INSTANCE.TryBUDDIConnection(new NetworkCredential("user", "secret")));
                Assert.Throws<WebException>(() => WixInstallBA.ResolveExternalPayload.INSTANCE.TryBUDDIConnection(new NetworkCredential("user", "secret")));
                // Waiting on the answer loop with a ten-second limit confirms the server handled
                // both requests before the asserts, without hanging if one never arrived.
                Assert.Same(answers, await Task.WhenAny(answers, Task.Delay(10000)));
            }
            finally
            {
                // Closing the server in finally frees the port even when an assertion above fails.
                server.Close();
            }

            Assert.True(authentication.IsProxyAuthenticationNeeded);
            Assert.Equal(1, notifications);
        }
    }
}
