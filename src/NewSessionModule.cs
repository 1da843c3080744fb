/*
 * Turns two application events into a module activation and then does the work behind it. A
 * request carrying a product identifier creates a new temporary session. A request carrying a
 * download payload fetches a session file from a URL and imports it. Initialize subscribes to both
 * events, wraps each payload in NewSessionParameters tagged with its NewSessionType, and publishes
 * ActivateModule; the registered action GetView then dispatches on that tag. Both workers are
 * async void, so GetView returns a NewSessionView while they are still running. Each worker ends
 * by opening the resulting session view or showing an error popup, and then publishes CloseModule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Resources;
using Brimerel.MIP.UI.NewSessionModule.Views;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.UI.NewSessionModule
{
    /// <summary>
    /// The MEF export attribute lets the Prism MEF module catalog discover and construct this
    /// module.
    /// </summary>
    [ModuleExport(typeof(NewSessionModule))]
    public class NewSessionModule : ModuleBase
    {
        #region Constants/Fields

        private const string CLOUD_STORAGE_PATH = "Brimerel\\MIP\\Reader\\Sessions\\Cloud";
        /// <summary>
        /// Passed to the base class as the module identifier.
        /// </summary>
        private const string MODULE_ID = "0607D82F-8952-42BC-968E-CB5EAF7721AB";
        /// <summary>
        /// Source of every facade used here; session facades obtained from it are handed back
        /// through DisposeFacade.
        /// </summary>
        private IFacadeFactory _facadeFactory;
        private object locker = new object();

        #endregion

        #region Constructors and Destructor
      
        /// <summary>
        /// MEF supplies every argument. The factory is kept here, and the rest go to ModuleBase
        /// together with the module title and MODULE_ID.
        /// </summary>
        [ImportingConstructor]
        public NewSessionModule(IEventAggregator eventAggregator, ILog log, IFacadeFactory facadeFactory,
                                ApplicationVersion applicationVersion,
                                IAuthorization authorization) :
           base(AppWpf_UI_Common.ModuleTitle, MODULE_ID, eventAggregator, log, applicationVersion, authorization )
        {
           _facadeFactory = facadeFactory;
        }
        #endregion

        #region ModuleBase Overrides

        public override void Initialize()
        {
           // For download requests, the payload is forwarded unchanged and tagged Download, so
           // GetView routes it to DownloadNewSession.
           this.EventAggregator.GetEvent<DownloadNewSession>().Subscribe(downloadPayload =>
           {
              ModuleActionParameters parameter = new ModuleActionParameters
              {
                 ModuleId = ModuleId,
                 ViewId = ModuleId,
                 Description = AppWpf_UI_Common.ModuleTitle,
                 Parameters = new object[] { new NewSessionParameters() { NewType = NewSessionType.Download, Parameter = downloadPayload } }
              };
              this.EventAggregator.GetEvent<ActivateModule>().Publish(parameter);
           });
                               
           // For creation requests, the identifier is tagged New; GetView accepts it either as a
           // Tuple<string, string> or as a boxed short.
           this.EventAggregator.GetEvent<CreateNewSession>().Subscribe(identifier =>
           {
              ModuleActionParameters parameter = new ModuleActionParameters
                                                 {
                                                    ModuleId = ModuleId,
                                                    ViewId = ModuleId,
                                                    Description = AppWpf_UI_Common.ModuleTitle,
                                                    Parameters = new object[] { new NewSessionParameters() { NewType = NewSessionType.New, Parameter = identifier} }
                                                 };
              this.EventAggregator.GetEvent<ActivateModule>().Publish(parameter);
           });

           // Set module action
           Func<NewSessionParameters, UserControl> action = (parameters) =>
                                                  {
                                                     return GetView(parameters);
                                                  };
           // The action takes NewSessionParameters, the same type both subscriptions put into the
           // published Parameters array.
           ModuleInfo.SetAction(action);

           Func<IEnumerable<UserControl>> preloadAction = () =>
                                                              {
                                                                 return DoPreload();
                                                              };
           // Nothing is built ahead of activation, because DoPreload returns a new empty list.
           ModuleInfo.SetPreLoadAction(preloadAction);

           Func<bool> closeAction = () =>
                                    {
                                       return CloseView();
                                    };
           ModuleInfo.SetCloseAction(closeAction);

           base.Initialize();
        }
   

      public UserControl GetView(NewSessionParameters parameters)
      {
         // Dispatches on the request kind. Both workers are async void, so each runs only up to
         // its first await here and finishes after the view below has been returned.
         if ( parameters.NewType == NewSessionType.New)
         {
            var product = string.Empty;
            if (parameters.Parameter is Tuple<string, string>)
            {
               product = (parameters.Parameter as Tuple<string, string>).Item1;
            }
            else
            {
               // Any parameter that is not a tuple must be a boxed short. Unboxing any other type,
               // an int included, throws InvalidCastException out of GetView before any session
               // work starts.
               product = InstrumentIdentification.GetProduct((short)parameters.Parameter, "");
            }
            this.CreateNewSession(product);
         }
         else
         {
            // A payload of any other type becomes null here. DownloadNewSession then fails on
            // payload.Url inside its try block and shows the error popup.
            var payload = parameters.Parameter as DownloadNewSessionPayload;
            DownloadNewSession(payload);
            
         }
         // A new view is returned for every request, whether or not the session work later
         // succeeds.
         return new NewSessionView();
      }

      #endregion

        #region Action Methods
      public IEnumerable<UserControl> DoPreload()
        {
            return new List<UserControl>();
        }

        /// <summary>
        /// Holds no state to check before closing.
        /// </summary>
        private bool CloseView()
        {
           return true;
        }
        #endregion

        /// <summary>
        /// Async void, so a failure is caught here and shown as an error popup.
        /// </summary>
        private async void CreateNewSession(string product)
        {
           // Declared outside the try so the catch can dispose a facade that was obtained before a
           // failure.
           ISessionFacade sessionFacade = null;
           try
           {
              IInstrumentFacade instrumentFacade = _facadeFactory.GetInstrumentFacade();
              Instrument defInstrument = await _facadeFactory.GetSettingsFacade("").GetCurrentUserDefaultInstrument();
              short productId = 0;
         
              // With product "0_", the default instrument's product and ProductId are used. Any
              // other product string is kept, and productId stays 0.
              if (product == "0_")
              {
                 productId = defInstrument.InstrumentType.ProductId;
                 product = InstrumentIdentification.GetProduct(defInstrument.InstrumentType);
              } 

              sessionFacade = _facadeFactory.GetSessionFacade(product);
              var session = await sessionFacade.CreateNewSession(product);

              // After the "0_" case this always matches, so the session gets the default
              // instrument. Otherwise it matches only when the default instrument's ProductId is
              // 0.
              if (defInstrument.InstrumentType.ProductId == productId)
              {
                 session.Instrument = defInstrument;
              }
              else
              {
                 //select first connected instrument
                 var instruments = (await instrumentFacade.GetConnectedInstruments()).Where(i => InstrumentIdentification.IsSameInstrumentType(i.InstType, product));
                 // A connected instrument replaces the session's instrument only when at least one
                 // instrument of the product's type is connected and none of them has the
                 // session's current serial number. For example, connected serials A and B with
                 // session serial B leave B in place, while session serial C switches to A.
                 if (instruments.Any() && !instruments.Any(i => i.SerialNumber == session.Instrument.SerialNumber))
                 {
                    //assign connected instrument to session
                    var instrument = await instrumentFacade.GetInstrument(instruments.First().SerialNumber);
                    session.Instrument = instrument;
                 }
              }
           
              await sessionFacade.UpdateTemporarySession(session);
              _facadeFactory.DisposeFacade(sessionFacade);
              // Cleared so that a failure while publishing below does not make the catch dispose
              // the facade a second time.
              sessionFacade = null;
              EventAggregator.GetEvent<OpenSessionView>().Publish(new OpenSessionViewPayload() { Session = session });
           }
           catch (Exception)
           {
              if (sessionFacade != null)
              {
                 _facadeFactory.DisposeFacade(sessionFacade);
              }
              // Any exception raised above ends here and is swallowed after the generic error
              // popup, because an async void method would otherwise raise it on the calling
              // context.
              EventAggregator.GetEvent<SendMessage>().Publish(new SendMessagePayload() { SendMessageType = SendMessagePayload.MessageType.Error, IsPopUp = true, Caption = AppWpf_UI_Common.ModuleTitle, Message = AppWpf_UI_Common.NewSessionError });
           }
           finally
           {
              ModuleActionParameters parameter = new ModuleActionParameters {ModuleId = ModuleId, ViewId = ModuleId, Parameters = new object[] {}};
              // The module closes itself after handing the session to the session view, or after a failure.
              EventAggregator.GetEvent<CloseModule>().Publish(parameter);
           }
        }


        private async void DownloadNewSession(DownloadNewSessionPayload payload)
        {
           // A GUID-named folder under the system temp path keeps concurrent downloads apart. The
           // folder is created only after the download succeeds, which is why cleanup checks that
           // it exists.
           var tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
           try
           {
              // Download file and store on tempdir
              var bytes = await WebDownloader.DownloadFile(payload.Url);
              // Uses a fixed file name inside the unique folder.
              var tempFile = Path.Combine(tempPath, "cloudS");
              Directory.CreateDirectory(tempPath);      
              // FileMode.Create replaces any existing file of that name.
              using (Stream sourceStream = new MemoryStream(bytes))
              {
                 using (FileStream destinationStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                    sourceStream.CopyTo(destinationStream);
              }

              var sessionBrowser = _facadeFactory.GetSessionBrowserFacade();
              // The temp file is inspected here as a local file, while the import below is tagged
              // MobileCloud.
              var items = await sessionBrowser.GetImportItems(tempFile, ImportFileType.Local);

           
           
              // Only the first item decides the import path: a legacy item imports from the temp
              // folder, and any other item imports from its own FilePath. An empty item list
              // throws here and lands in the catch.
              var tempFilePath=  items.First().IsLegacy ? tempPath : items.First().FilePath;
               

              // All items are imported, attributed to payload.DownloadedBy and carrying
              // payload.Msg, but only the first returned session is opened in the view.
              var sessions = await sessionBrowser.ImportSessions(payload.DownloadedBy, tempFilePath, items, ImportFileType.MobileCloud, payload.Msg);

              //Add Online Session to View
              this.EventAggregator.GetEvent<OpenSessionView>().Publish(new OpenSessionViewPayload() { Session = sessions.First() });
           }
           catch (Exception)
           {
              EventAggregator.GetEvent<SendMessage>().Publish(new SendMessagePayload() { SendMessageType = SendMessagePayload.MessageType.Error, IsPopUp = true, Caption = AppWpf_UI_Common.OpenOnlineSessionErrorTitle, Message = AppWpf_UI_Common.OpenOnlineSessionError });
              // The finally block still runs after this return, so cleanup and CloseModule also
              // happen on failure.
              return;
           }
           finally
           {
              // Clear local storage tempdir, also after a failed import
              try
              {
                 // in legacy file delete original parent folder
                 if (Directory.Exists(tempPath))
                 {
                    // The delete is recursive, so the folder is removed together with the
                    // downloaded file inside it.
                    Directory.Delete(tempPath, true);
                 }
              }
              catch (Exception)
              {
                 // A cleanup failure is only written to the console and then swallowed, so
                 // CloseModule below is still published.
                 Console.WriteLine("Cannot clear temporary files from: {0}", tempPath);
              }
              ModuleActionParameters parameter = new ModuleActionParameters { ModuleId = ModuleId, ViewId = ModuleId, Parameters = new object[] { } };
              EventAggregator.GetEvent<CloseModule>().Publish(parameter);
           }

        }
    }
}
