/*
 * Tests Http.GetAsync<T> against a loopback HttpListener that each test class instance starts in
 * its constructor and closes in Dispose. The background Serve loop answers requests and counts
 * them in the shared requests field. AssertEachForm asks for string, byte[], Stream and
 * HttpResponseMessage results through Get, either one-off or with a caller-owned client. The last
 * test checks that an int result type fails before any request is sent.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ObdaRo.Tests
{
    /// <summary>
    /// Each test has its own server on loopback: it answers "body of " and the path, 404 for
    /// /missing, and counts the requests.
    /// </summary>
    public class HttpTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUri;
        private int requests;

        public HttpTests()
        {
            // Port 0 lets the OS pick a free port; it is read, then released so the HttpListener
            // can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            baseUri = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end in a slash.
            listener.Prefixes.Add(baseUri + "/");
            listener.Start();
            // The task is discarded so the constructor returns while the loop keeps waiting for
            // requests.
            _ = Serve();
        }

        // Ends with an exception, which nothing awaits, once the listener is closed.
        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                requests++;
                string path = context.Request.Url.AbsolutePath;
                context.Response.StatusCode = path == "/missing" ? 404 : 200;
                context.Response.Close(Encoding.UTF8.GetBytes("body of " + path), false);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        // The one-off overload when httpClient is null, else the caller-owned one.
        private Task<T> Get<T>(string path, HttpClient httpClient)
        {
            return httpClient == null ? Http.GetAsync<T>(baseUri + path) : Http.GetAsync<T>(baseUri + path, httpClient);
        }

        private async Task AssertEachForm(HttpClient httpClient)
        {
            Assert.Equal("body of /a", await Get<string>("/a", httpClient));
            Assert.Equal(Encoding.UTF8.GetBytes("body of /b"), await Get<byte[]>("/b", httpClient));
            // The Stream form is read to the end and disposed by the using block.
            using (StreamReader reader = new StreamReader(await Get<Stream>("/a", httpClient)))
            {
                Assert.Equal("body of /a", await reader.ReadToEndAsync());
            }
            // A 404 comes back as a response with its status and body rather than as a thrown
            // error.
            using (HttpResponseMessage response = await Get<HttpResponseMessage>("/missing", httpClient))
            {
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Equal("body of /missing", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task OneOffGetReturnsEachForm()
        {
            await AssertEachForm(null);
        }

        [Fact]
        public async Task CallerOwnedClientReturnsEachFormAndStaysUsable()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                await AssertEachForm(httpClient);
                // A request after AssertEachForm shows that the caller's client is still usable.
                Assert.Equal("body of /b", await httpClient.GetStringAsync(baseUri + "/b"));
            }
        }

        [Fact]
        public async Task UnsupportedTypeThrowsWithoutRequest()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                Assert.Equal("Unexpected Type", (await Assert.ThrowsAsync<Exception>(() => Get<int>("/a", null))).Message);
                Assert.Equal("Unexpected Type", (await Assert.ThrowsAsync<Exception>(() => Get<int>("/a", httpClient))).Message);
            }
            // No request reached the server, so the type check happens before anything is sent.
            Assert.Equal(0, requests);
        }
    }
}
