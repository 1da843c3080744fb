/*
 * Drives NewSessionModule's non-public CreateNewSession and DownloadNewSession handlers by
 * reflection, using stub facades seeded with a default instrument (product 1) and one connected
 * device (product 2). Subscribers set up in the constructor collect opened sessions, sent messages
 * and CloseModule counts, and each assertion reads those after a handler runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Tests;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.NewSessionModule.Example;
using Xunit;

namespace Brimerel.MIP.UI.NewSessionModule.Tests
{
    public class NewSessionModuleTests
    {
        private readonly EventAggregator _events = new EventAggregator();
        private readonly FacadeFactory _facades = new FacadeFactory();
        private readonly List<Session> _opened = new List<Session>();
        private readonly List<SendMessagePayload> _messages = new List<SendMessagePayload>();
        /// <summary>
        /// TrySetResult completes this only on the first CloseModule and ignores later calls, while
        /// _closes keeps counting every one.
        /// </summary>
        private readonly TaskCompletionSource<int> _closed = new TaskCompletionSource<int>();
        private int _closes;
        private readonly NewSessionModule _module;

        /// <summary>
        /// xUnit builds a new instance for each test, so the module, facades and collected lists
        /// start empty every time.
        /// </summary>
        public NewSessionModuleTests()
        {
            _facades.Settings.DefaultInstrument = new Instrument { InstrumentType = new InstrumentType { ProductId = 1 }, SerialNumber = "DEFAULT-1" };
            _facades.Instruments.Devices.Add(new ConnectedInstrument { InstType = new InstrumentType { ProductId = 2 }, SerialNumber = "DEVICE-2" });
            _module = new NewSessionModule(_events, new Log(), _facades, new ApplicationVersion(), new Authorization());
            _events.GetEvent<OpenSessionView>().Subscribe(p => _opened.Add(p.Session));
            _events.GetEvent<SendMessage>().Subscribe(_messages.Add);
            _events.GetEvent<CloseModule>().Subscribe(p => _closed.TrySetResult(++_closes));
        }

        /// <summary>
        /// GetMethod returns null when the name or binding flags don't match, so Invoke then throws
        /// NullReferenceException. Exceptions from the handler itself arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        private void Run(string job, object argument) =>
            typeof(NewSessionModule).GetMethod(job, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_module, new[] { argument });

        [Fact]
        public void CreateNewSessionOpensTheTemporarySessionOrShowsAnErrorAndCloses()
        {
            // "0_" must yield a session on the default instrument, and "2_" one on the connected
            // device DEVICE-2. Each opened session must also be the one stored as temporary.
            Run("CreateNewSession", "0_");
            Assert.Equal("DEFAULT-1", _opened[0].Instrument.SerialNumber);
            Assert.Same(_opened[0], _facades.Sessions.TemporarySession);
            Run("CreateNewSession", "2_");
            Assert.Equal("DEVICE-2", _opened[1].Instrument.SerialNumber);
            Assert.Same(_opened[1], _facades.Sessions.TemporarySession);
            Assert.Empty(_messages);
            // Once the default instrument is cleared, "0_" must open nothing and raise a single
            // pop-up message. By this point CloseModule has fired once for each of the three runs.
            _facades.Settings.DefaultInstrument = null;
            Run("CreateNewSession", "0_");
            Assert.Equal(2, _opened.Count);
            Assert.True(_messages.Single().IsPopUp);
            Assert.Equal(3, _closes);
        }

        [Fact]
        public async Task DownloadNewSessionOpensTheImportedSessionAndCloses()
        {
            // The server answers one request with body "3_". The stub import reads that file text
            // as a product name, so the session should get ProductId 3.
            await PlatformTests.Serve("3_", 1, async url =>
            {
                Run("DownloadNewSession", new DownloadNewSessionPayload { Url = url + "file" });
                // The handler may still be running after Run returns, so the test waits up to 10
                // seconds for CloseModule and fails if the delay finishes first.
                Assert.Same(_closed.Task, await Task.WhenAny(_closed.Task, Task.Delay(10000)));
            });
            Assert.Equal(3, _opened.Single().Instrument.InstrumentType.ProductId);
            Assert.Empty(_messages);
            // Requires that no subdirectory of the temp folder is left holding a file named
            // "cloudS" after the download.
            Assert.DoesNotContain(Directory.GetDirectories(Path.GetTempPath()), d => File.Exists(Path.Combine(d, "cloudS")));
        }
    }
}
