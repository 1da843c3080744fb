// Stand-ins for the desktop shell's services (facades, log, authorization), which this repository doesn't hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.NewSessionModule.Example
{
    public class FacadeFactory : IFacadeFactory
    {
        public InstrumentFacade Instruments { get; } = new InstrumentFacade();
        public SettingsFacade Settings { get; } = new SettingsFacade();
        public SessionFacade Sessions { get; } = new SessionFacade();

        public IInstrumentFacade GetInstrumentFacade() => Instruments;
        public ISettingsFacade GetSettingsFacade(string user) => Settings;
        public ISessionFacade GetSessionFacade(string product) => Sessions;
        public ISessionBrowserFacade GetSessionBrowserFacade() => new SessionBrowserFacade();
        public void DisposeFacade(object facade) => (facade as IDisposable)?.Dispose();
    }

    public class InstrumentFacade : IInstrumentFacade
    {
        public List<ConnectedInstrument> Devices { get; } = new List<ConnectedInstrument>();

        public Task<IEnumerable<ConnectedInstrument>> GetConnectedInstruments() => Task.FromResult<IEnumerable<ConnectedInstrument>>(Devices);

        public Task<Instrument> GetInstrument(string serialNumber) => Task.FromResult(Devices.Where(d => d.SerialNumber == serialNumber)
            .Select(d => new Instrument { InstrumentType = d.InstType, SerialNumber = d.SerialNumber }).FirstOrDefault());
    }

    public class SettingsFacade : ISettingsFacade
    {
        public Instrument DefaultInstrument { get; set; }

        public Task<Instrument> GetCurrentUserDefaultInstrument() => Task.FromResult(DefaultInstrument);
    }

    public class SessionFacade : ISessionFacade
    {
        public Session TemporarySession { get; private set; }

        public static Session ForProduct(string product) => new Session { Instrument = new Instrument { InstrumentType = new InstrumentType { ProductId = short.Parse(product.Split('_')[0]) } } };

        public Task<Session> CreateNewSession(string product) => Task.FromResult(ForProduct(product));

        public Task UpdateTemporarySession(Session session)
        {
            TemporarySession = session;
            return Task.CompletedTask;
        }
    }

    public class SessionBrowserFacade : ISessionBrowserFacade
    {
        public Task<IEnumerable<ImportItem>> GetImportItems(string path, ImportFileType fileType) => Task.FromResult<IEnumerable<ImportItem>>(new[] { new ImportItem { FilePath = path } });

        public Task<IEnumerable<Session>> ImportSessions(string downloadedBy, string path, IEnumerable<ImportItem> items, ImportFileType fileType, string msg) =>
            Task.FromResult<IEnumerable<Session>>(items.Select(i => SessionFacade.ForProduct(File.ReadAllText(i.FilePath))).ToList());
    }

    public class Log : ILog { }
    public class Authorization : IAuthorization { }
}
