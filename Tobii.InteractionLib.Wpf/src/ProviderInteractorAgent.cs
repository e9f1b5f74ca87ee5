using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// An agent implementation making use of an interactor provider to fetch interactors.
    /// </summary>
    public class ProviderInteractorAgent<TProvider> : InteractorAgent where TProvider : IInteractorProvider
    {
        private const long DefaultCacheInvalidationTicks = 4000000; // 0.4s
        private const long InvalidatedCacheCollectionTicks = 300000000; // 30s

        /// <summary>
        /// Keyed by interactor Id, holding the checksum and the time it was last reported. It is a
        /// concurrent dictionary because the cleanup below runs on a separate task.
        /// </summary>
        private readonly ConcurrentDictionary<string, CachedInteractorInfo> _cachedInteractorInfos = new ConcurrentDictionary<string, CachedInteractorInfo>();

        private readonly long _cacheInvalidationTicks;
        private long _lastInvalidatedCacheCollectionTicks;

        /// <summary>
        /// The interactor provider.
        /// </summary>
        protected TProvider Provider { get; private set; }

        /// <summary>
        /// Creates an instance of the <see cref="ProviderInteractorAgent{TProvider}"/> class.
        /// </summary>
        /// <param name="provider">The interactor provider which should be used to fetch interactors.</param>
        /// <param name="cacheTimeout">Gets or sets the time the last interactor state is kept valid for reuse.</param>
        protected ProviderInteractorAgent(TProvider provider, TimeSpan? cacheTimeout = null)
        {
            Provider = provider;
            // A null timeout falls back to 0.4 s. A zero timeout makes every entry count as
            // expired, so every interactor is reported each time.
            _cacheInvalidationTicks = (cacheTimeout ?? TimeSpan.FromTicks(DefaultCacheInvalidationTicks)).Ticks;
        }

        /// <summary>
        /// Find interactors intersecting with the specified rectangle.
        /// </summary>
        /// <param name="rect">A rectangle being the boundaries.</param>
        /// <param name="cancellationToken">A token for cancelling the operation.</param>
        /// <returns>Returns all interactors that at least partly intersect with the given rectangle, and if none it will return an empty enumerable.</returns>
        public override async Task<IEnumerable<IInteractor>> FindInteractorsAsync(Rectangle rect, CancellationToken cancellationToken)
        {
            var interactors = await Provider.FindIntersectingAsync(rect, cancellationToken).ConfigureAwait(false);
            // Parents missing from the provider's result are fetched by Id. If any parent cannot
            // be found, the result is empty.
            return InteractorAgentHelper.BuildInteractorTree(interactors, TryGetInteractor);
        }

        /// <summary>
        /// Tries to get the interactor with the specified Id.
        /// </summary>
        /// <param name="id">The id of the interactor to get.</param>
        /// <param name="interactor">The interactor (out variable).</param>
        /// <returns>True if there is an interactor with the given Id, else false.</returns>
        protected internal override bool TryGetInteractor(string id, out IInteractor interactor)
        {
            return Provider.TryGet(id, out interactor);
        }

        private IEnumerable<IInteractor> FilterCachedInteractors(IEnumerable<IInteractor> interactors)
        {
            var now = DateTime.UtcNow.Ticks;

            // Collect changed or expired interactors
            var freshInteractors = new List<IInteractor>();

            foreach (var interactor in interactors)
            {
                var checksum = interactor.GetChecksum();

                CachedInteractorInfo cachedInteractorInfo;
                // An interactor is reported when it is unseen, its checksum changed, or its entry
                // is at least one timeout old. An unchanged interactor is therefore still re-sent
                // once per timeout.
                if (!_cachedInteractorInfos.TryGetValue(interactor.Id, out cachedInteractorInfo) ||
                    checksum != cachedInteractorInfo.Checksum ||
                    (now - cachedInteractorInfo.Tick) >= _cacheInvalidationTicks)
                {
                    freshInteractors.Add(interactor);

                    // A deleted interactor is reported once and its entry dropped, so a later
                    // interactor with the same Id counts as new.
                    if (!interactor.IsDeleted)
                    {
                        // Both factories write the same entry, which restarts the timeout for this
                        // Id.
                        _cachedInteractorInfos.AddOrUpdate(
                            interactor.Id, 
                            _ => new CachedInteractorInfo { Tick = now, Checksum = checksum }, 
                            (_, __) => new CachedInteractorInfo { Tick = now, Checksum = checksum });
                    }
                    else
                    {
                        CachedInteractorInfo _;
                        _cachedInteractorInfos.TryRemove(interactor.Id, out _);
                    }
                }
            }

            // Remove old cached interactors
            if ((now - _lastInvalidatedCacheCollectionTicks) > InvalidatedCacheCollectionTicks)
            {
                // Expired entries are pruned on a task that is not awaited, started at most once
                // per 30 s.
                Task.Factory.StartNew(() =>
                {
                    _cachedInteractorInfos
                        .Where((info) => (now - info.Value.Tick) >= _cacheInvalidationTicks)
                        .Select(info => info.Key)
                        .Do(interactorId => { CachedInteractorInfo _; _cachedInteractorInfos.TryRemove(interactorId, out _); });
                });

                // Set right after the task starts, so calls within the next 30 s do not start
                // another sweep.
                _lastInvalidatedCacheCollectionTicks = now;
            }

            return freshInteractors;
        }

        /// <summary>
        /// A struct, so each update stores a new value instead of changing a shared entry.
        /// </summary>
        private struct CachedInteractorInfo
        {
            public long Tick { get; set; }
            public int Checksum { get; set; }
        }
    }
}
