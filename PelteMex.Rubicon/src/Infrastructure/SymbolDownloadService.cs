using System;
using System.Threading.Tasks;
using PelteMex.LWData;
using ProjectSys;

namespace PelteMex.Rubicon.Infrastructure
{
    /// <summary>
    /// Brings the symbol the front end's symbol search picked into a project: the picked id is
    /// taken as a reference in the project's media cache, whose images come from the symbol
    /// library the data manager reads. A blank id (nothing picked) or a reference the caller does
    /// not accept gives null.
    /// </summary>
    public class SymbolDownloadService
    {
        /// <summary>
        /// Where a picked symbol goes: the media cache of the project asking for it.
        /// </summary>
        public class EmbedLink
        {
            public EmbedLink(MpsMediaCacheManager cacheManager)
            {
                CacheManager = cacheManager;
            }

            public MpsMediaCacheManager CacheManager { get; }
        }

        public EmbedLink CreatePlaceholderEmbed(MpsMediaCacheManager cacheManager)
        {
            return new EmbedLink(cacheManager);
        }

        public Task<SymbolReference> ResolveReference(Func<SymbolReference, bool> accept, string symbolId, EmbedLink embedLink)
        {
            if (string.IsNullOrEmpty(symbolId))
            {
                return Task.FromResult<SymbolReference>(null);
            }
            var symbolRef = new SymbolReference(symbolId, 0, embedLink.CacheManager);
            return Task.FromResult(accept(symbolRef) ? symbolRef : null);
        }
    }
}
