/*
 * Tests the platform helpers: product naming and matching, and WebDownloader against a short-lived
 * HttpListener on the loopback address. Serve is shared with the module tests. It returns only
 * after the client callback and the expected number of requests have both finished.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Xunit;

namespace Brimerel.MIP.Platform.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void InstrumentIdentificationNamesAndMatchesProducts()
        {
            var type = new InstrumentType { ProductId = 12 };
            Assert.Equal("0_", InstrumentIdentification.GetProduct(0, ""));
            Assert.Equal("12_x", InstrumentIdentification.GetProduct(12, "x"));
            Assert.Equal("12_", InstrumentIdentification.GetProduct(type));
            Assert.True(InstrumentIdentification.IsSameInstrumentType(type, "12_x"));
            Assert.False(InstrumentIdentification.IsSameInstrumentType(type, "1_"));
            // "120_" starts with the digits of 12 but must not match, because the whole prefix is
            // compared.
            Assert.False(InstrumentIdentification.IsSameInstrumentType(type, "120_"));
        }

        [Fact]
        public async Task WebDownloaderGetsTheBytesAndThrowsOnAnError()
        {
            // Two requests are served, one to /file and one to /missing, which gets a 404.
            await Serve("5_", 2, async url =>
            {
                Assert.Equal("5_", Encoding.UTF8.GetString(await WebDownloader.DownloadFile(url + "file")));
                // The 404 response still carries the body, but WebClient turns the error status
                // into a WebException.
                await Assert.ThrowsAsync<WebException>(() => WebDownloader.DownloadFile(url + "missing"));
            });
        }

        /// <summary>Serves body at /file on a free 127.0.0.1 port, 404 elsewhere, for the given number of requests while client runs.</summary>
        internal static async Task Serve(string body, int requests, Func<string, Task> client)
        {
            // Binding to port 0 lets the OS choose a free port. Its number is read, then released
            // so HttpListener can bind the same URL.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var server = Task.Run(async () =>
            {
                // Exactly this many requests are handled. If the client makes fewer, awaiting
                // server below never completes.
                for (var i = 0; i < requests; i++)
                {
                    var context = await listener.GetContextAsync();
                    var bytes = Encoding.UTF8.GetBytes(body);
                    // Any path other than /file gets 404, and the body is written in either case.
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/file" ? 200 : 404;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            // The client runs while the server loop is waiting. Awaiting server afterwards
            // rethrows any exception from that loop before the listener is stopped.
            await client(url);
            await server;
            listener.Stop();
        }
    }
}
