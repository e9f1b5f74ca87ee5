/*
 * Searches symbols by text against a media cache manager; InjectServices hands over a
 * SymbolDownloadService apart from each QuerySymbol call.
 */
using PelteMex.AppManager;
using PelteMex.Rubicon.Infrastructure;
using ProjectSys;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Rubicon
{
    public interface IQuerySymbolService
    {
        void InjectServices(SymbolDownloadService downloader);
        Task<QuerySymbolResult> QuerySymbol(string searchText, MpsMediaCacheManager cacheManager);
    }
}
