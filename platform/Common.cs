/*
 * Declares the platform contracts that the module reaches through IFacadeFactory: instrument
 * lookup, user settings, session creation and session import, each returning a Task. It also adds
 * two helpers, one that builds and compares product names and one that downloads bytes over HTTP.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Platform.Common
{
    public interface ILog
    {
    }

    public interface IFacadeFactory
    {
        IInstrumentFacade GetInstrumentFacade();
        ISettingsFacade GetSettingsFacade(string user);
        ISessionFacade GetSessionFacade(string product);
        ISessionBrowserFacade GetSessionBrowserFacade();
        void DisposeFacade(object facade);
    }

    public interface IInstrumentFacade
    {
        Task<IEnumerable<ConnectedInstrument>> GetConnectedInstruments();
        Task<Instrument> GetInstrument(string serialNumber);
    }

    public interface ISettingsFacade
    {
        Task<Instrument> GetCurrentUserDefaultInstrument();
    }

    public interface ISessionFacade
    {
        Task<Session> CreateNewSession(string product);
        Task UpdateTemporarySession(Session session);
    }

    public interface ISessionBrowserFacade
    {
        Task<IEnumerable<ImportItem>> GetImportItems(string path, ImportFileType fileType);
        Task<IEnumerable<Session>> ImportSessions(string downloadedBy, string path, IEnumerable<ImportItem> items, ImportFileType fileType, string msg);
    }

    /// <summary>Names a product as "productId_suffix"; "0_" stands for the user's default instrument.</summary>
    public static class InstrumentIdentification
    {
        /// <summary>
        /// Plain concatenation: (12, "x") gives "12_x", and a negative id keeps its sign, so (-3,
        /// "x") gives "-3_x".
        /// </summary>
        public static string GetProduct(short productId, string suffix) => productId + "_" + suffix;

        public static string GetProduct(InstrumentType instrumentType) => GetProduct(instrumentType.ProductId, "");

        /// <summary>
        /// Only the text before the first underscore is compared, as a whole string. Type 12
        /// matches "12_x" but not "120_" or "1_", and a name without '_' is compared in full.
        /// </summary>
        public static bool IsSameInstrumentType(InstrumentType instrumentType, string product) => product.Split('_')[0] == instrumentType.ProductId.ToString();
    }

    public static class WebDownloader
    {
        public static async Task<byte[]> DownloadFile(string url)
        {
            // The WebClient is disposed whether the download succeeds or fails. An HTTP error
            // status surfaces from the await as a WebException.
            using (var client = new WebClient())
            {
                return await client.DownloadDataTaskAsync(url);
            }
        }
    }
}
