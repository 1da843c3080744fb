/*
 * Stands in for the shell. It composes the module's assembly with MEF, adding hand-built services
 * as exported values, then initializes each exported module and prints how many views it preloads.
 * Next it turns the events the module raises into console lines and publishes one start request.
 * The process returns 0 once CloseModule has fired, or 1 after 30 seconds without it.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.NewSessionModule.Example
{
    /// <summary>Does the shell's part: loads the module with MEF and starts a new or a download session.</summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var eventAggregator = new EventAggregator();
            var facades = new FacadeFactory();
            facades.Settings.DefaultInstrument = new Instrument { InstrumentType = new InstrumentType { ProductId = 1 }, SerialNumber = "DEFAULT-1" };
            facades.Instruments.Devices.Add(new ConnectedInstrument { InstType = new InstrumentType { ProductId = 2 }, SerialNumber = "DEVICE-2" });

            var container = new CompositionContainer(new AssemblyCatalog(typeof(NewSessionModule).Assembly));
            container.ComposeExportedValue<IEventAggregator>(eventAggregator);
            container.ComposeExportedValue<ILog>(new Log());
            container.ComposeExportedValue<IFacadeFactory>(facades);
            container.ComposeExportedValue(new ApplicationVersion());
            container.ComposeExportedValue<IAuthorization>(new Authorization());
            // GetExportedValues creates the modules at this point, and Cast throws
            // InvalidCastException for any IModule export that does not derive from ModuleBase.
            var modules = container.GetExportedValues<IModule>().Cast<ModuleBase>().ToList();
            foreach (var module in modules)
            {
                module.Initialize();
                Console.WriteLine("Preloaded views: " + module.ModuleInfo.PreLoadAction().Count());
            }

            var closed = new ManualResetEvent(false);
            // First throws InvalidOperationException when an event names a module id that was not
            // loaded above.
            ModuleInfo Info(string moduleId) => modules.First(m => m.ModuleId == moduleId).ModuleInfo;
            // Action is an untyped Delegate, so DynamicInvoke spreads Parameters over its
            // arguments. A wrong count throws TargetParameterCountException and a wrong type
            // throws ArgumentException.
            eventAggregator.GetEvent<ActivateModule>().Subscribe(p => Console.WriteLine("View: " + Info(p.ModuleId).Action.DynamicInvoke(p.Parameters)));
            eventAggregator.GetEvent<CloseModule>().Subscribe(p =>
            {
                Console.WriteLine("Closed: " + Info(p.ModuleId).CloseAction());
                closed.Set();
            });
            eventAggregator.GetEvent<OpenSessionView>().Subscribe(p => Console.WriteLine($"Session: product {p.Session.Instrument.InstrumentType.ProductId}, serial {p.Session.Instrument.SerialNumber}"));
            eventAggregator.GetEvent<SendMessage>().Subscribe(p => Console.WriteLine($"{p.Caption}: {p.Message}"));

            if (args.Length == 2 && args[0] == "download")
            {
                eventAggregator.GetEvent<DownloadNewSession>().Publish(new DownloadNewSessionPayload { Url = args[1], DownloadedBy = Environment.UserName });
            }
            else
            {
                // A first argument that parses as a short is published as a boxed number, so "2"
                // becomes 2. Anything else, such as "2_", becomes a Tuple of it and an empty
                // string. With no arguments, args[0] throws IndexOutOfRangeException.
                eventAggregator.GetEvent<CreateNewSession>().Publish(short.TryParse(args[0], out var code) ? code : (object)Tuple.Create(args[0], ""));
            }
            // A CloseModule raised before this wait still counts, because a ManualResetEvent stays
            // set.
            return closed.WaitOne(TimeSpan.FromSeconds(30)) ? 0 : 1;
        }
    }
}
