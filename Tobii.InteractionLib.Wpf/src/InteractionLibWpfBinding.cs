/*
 * Connects WPF windows to an IInteractionLib instance. AddWindow gives each window one agent.
 * Update queries every agent for interactors inside a rectangle, ranks them by window stacking,
 * nesting depth and their own Z, and sends adds, updates and removals to the library in one
 * Begin/Commit batch. Two dictionaries map each (agent, string id) pair to a ulong library id and
 * back. Update fills and prunes them, and gaze focus events from the library are mapped back
 * through them to the owning agent. An int flag taken through NonLock lets only one Update run at
 * a time, and Dispose takes it and keeps it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    public class InteractionLibWpfBinding : IInteractionLibWpfBinding
    {
        private readonly ConcurrentDictionary<Window, IInteractorAgent> _agents = new ConcurrentDictionary<Window, IInteractorAgent>();
        /// <summary>
        /// This map and the reverse one below are changed together in Update, so a library id found
        /// in either can be resolved in the other.
        /// </summary>
        private readonly ConcurrentDictionary<(IInteractorAgent, string), ulong> _interactorIdsToIntlibIds = new ConcurrentDictionary<(IInteractorAgent, string), ulong>();
        private readonly ConcurrentDictionary<ulong, (IInteractorAgent, string)> _intlibIdsToInteractorIds = new ConcurrentDictionary<ulong, (IInteractorAgent, string)>();
        private IInteractionLib _interactionLib = null;
        /// <summary>
        /// Passed to every agent query in Update and cancelled by Dispose.
        /// </summary>
        private CancellationTokenSource _updateCancellationTokenSource = new CancellationTokenSource();
        private IWpfBindingCoordinateConverter _coordinateConverter = null;
        /// <summary>
        /// Incremented before use, so the first library id handed out is 1.
        /// </summary>
        private long _interactorIdCounter = 0;
        /// <summary>
        /// 0 means idle and 1 means an update is running or the binding is disposed; only NonLock
        /// changes it.
        /// </summary>
        private int _updating = 0;
        private NonLock _lock;
        private bool _disposed = false;
        /// <summary>
        /// Set by Dispose and checked both before taking the flag and again after the agent queries
        /// finish.
        /// </summary>
        private bool _stopped = false;

        public InteractionLibWpfBinding(IInteractionLib interactionLib, IWpfBindingCoordinateConverter coordinateConverter = null)
        {
            _interactionLib = interactionLib;
            // When no converter is given, the default WpfBindingCoordinateConverter is used.
            _coordinateConverter = coordinateConverter ?? new WpfBindingCoordinateConverter();
            _lock = new NonLock(this);

            _interactionLib.GazeFocusEvent += HandleGazeFocusEvent;
        }

        public async Task<Result> Update(Rectangle interactorSearchBounds)
        {
            // Lock only succeeds for the caller that changes the flag from 0 to 1. A call made
            // while another update runs, or after disposal, returns OK at once without doing any
            // work.
            if (_stopped || !_lock.Lock())
            {
                return Result.OK;
            }

            // Seeded with OK so the reduction at the end always has at least one value.
            var results = new System.Collections.Generic.List<Result>() { Result.OK };

            // Disposing NonLock resets the flag on every exit from this block, including the early
            // return and any exception.
            using (_lock)
            {
                // All agents are queried at the same time. ConfigureAwait(false) lets the rest of
                // the method continue off the calling thread.
                var interactors = await Task.WhenAll(_agents.Select(async pair =>
                {
                    var agent = pair.Value;
                    var result = await agent.FindInteractorsAsync(interactorSearchBounds, _updateCancellationTokenSource.Token).ConfigureAwait(false);
                    return (agent: agent, interactors: result);
                })).ConfigureAwait(false);

                // Dispose may have run while the queries were awaited, so nothing is sent to the
                // library in that case.
                if (_stopped)
                {
                    return Result.OK;
                }

                var interactorihWndTuples = interactors.SelectMany(agentWithInteractor => agentWithInteractor.interactors, (agentWithInteractor, interactor) => (agent: agentWithInteractor.agent, interactor)).ToList();
                // WindowId must parse as an int handle, or int.Parse throws. Windows are ranked in
                // descending enumeration order. For example, EnumWindows indexes A at 0 and B at
                // 5, which gives B rank 0 and A rank 1. A handle never reported keeps index -1 and
                // gets the highest rank.
                var windowZOrders = GetZOrder(interactorihWndTuples.Select(agentWithInteractor => int.Parse(agentWithInteractor.interactor.WindowId)).Distinct().ToArray()).OrderByDescending(data => data.index).Select((data, index) => (data.hWnd, index)).ToDictionary(data => data.hWnd, data => data.index);
                // The seeded Stack object is shared across every step. It holds the chain of
                // parent ids from the root, and its Count minus one is used as the current
                // interactor's nesting depth.
                var processedInteractors = interactorihWndTuples.Scan((stack: new System.Collections.Generic.Stack<string>(new string[] { Literals.RootId }), interactor: (IInteractor)null, agent: (IInteractorAgent)null, computedZOffset: 0L), (data, agentWithInteractor) =>
                {
                    if (agentWithInteractor.interactor.IsDeleted)
                    {
                        // Deleted interactors leave the stack alone and get offset 0, so they sort
                        // among the lowest.
                        return (data.stack, agentWithInteractor.interactor, agentWithInteractor.agent, 0L);
                    }

                    if (agentWithInteractor.interactor.ParentId != data.stack.Peek())
                    {
                        // A parent already in the stack means returning up the tree. For example,
                        // with stack root,A,B and parent A, one pop leaves A on top. An unknown
                        // parent is pushed as one level deeper.
                        if (data.stack.Contains(agentWithInteractor.interactor.ParentId))
                        {
                            do
                            {
                                data.stack.Pop();
                            } while (data.stack.Peek() != agentWithInteractor.interactor.ParentId && data.stack.Count > 1);
                            if (agentWithInteractor.interactor.ParentId != data.stack.Peek())
                            {
                                data.stack.Push(agentWithInteractor.interactor.ParentId);
                            }
                        }
                        else
                        {
                            data.stack.Push(agentWithInteractor.interactor.ParentId);
                        }
                    }

                    // Worked example: Z 5 at depth 2 in a window of rank 1 gives 5 + 2,000,000 +
                    // 100,000,000 = 102,000,005. After sorting, the offsets are replaced by their
                    // positions, so the library receives dense z values 0 to n-1.
                    return (data.stack, agentWithInteractor.interactor, agentWithInteractor.agent, (long)agentWithInteractor.interactor.Z + 1000000 * (data.stack.Count - 1) + windowZOrders[int.Parse(agentWithInteractor.interactor.WindowId)] * 100000000);
                }).OrderBy(data => data.computedZOffset).Select((data, index) => (data.interactor, data.agent, z: index));

                results.Add(_interactionLib.BeginInteractorUpdates());
                foreach (var interactor in processedInteractors)
                {
                    if (interactor.interactor.IsDeleted)
                    {
                        // Removal happens only when a mapping exists. A deleted interactor that
                        // was never sent is skipped without a library call.
                        if (_interactorIdsToIntlibIds.TryRemove((interactor.agent, interactor.interactor.Id), out var intlibId))
                        {
                            _intlibIdsToInteractorIds.TryRemove(intlibId, out _);
                            results.Add(_interactionLib.RemoveInteractor(intlibId));
                        }

                        continue;
                    }

                    if (!_interactorIdsToIntlibIds.TryGetValue((interactor.agent, interactor.interactor.Id), out var id))
                    {
                        // If TryAdd loses to a concurrent add for the same key, the id held by the
                        // other caller is read back and this counter value goes unused.
                        var nextId = (ulong)Interlocked.Increment(ref _interactorIdCounter);
                        if (_interactorIdsToIntlibIds.TryAdd((interactor.agent, interactor.interactor.Id), nextId))
                        {
                            _intlibIdsToInteractorIds.TryAdd(nextId, (interactor.agent, interactor.interactor.Id));
                            id = nextId;
                        }
                        else
                        {
                            _interactorIdsToIntlibIds.TryGetValue((interactor.agent, interactor.interactor.Id), out id);
                        }
                    }

                    results.Add(_interactionLib.AddOrUpdateInteractor(
                        id,
                        interactor.interactor.GetBounds().ToRect(),
                        interactor.z));

                    // An interactor with no behaviors is given the Flat standard weight
                    // distribution.
                    if (!interactor.interactor.Behaviors.Any())
                    {
                        results.Add(_interactionLib.UpdateInteractorStandardWeightDistributionTypes(id, WeightDistributionType.Flat));
                    }
                }
                results.Add(_interactionLib.CommitInteractorUpdates());
            }

            results = results.Distinct().ToList();

            // Duplicates were removed first. If any result is not OK, the first negative result
            // wins over positive ones. For example, OK, 3, -2 returns -2, and OK, 3 returns 3.
            return results.Any(res => res != Result.OK) ? results.Any(res => res != Result.OK && res < Result.OK) ? results.First(res => res != Result.OK && res < Result.OK) : results.First(res => res != Result.OK && res > Result.OK) : Result.OK;
        }

        /// <summary>
        /// Signature of the EnumWindows callback; returning false stops the enumeration.
        /// </summary>
        public delegate bool CallBackPtr(int hwnd, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int EnumWindows(CallBackPtr callPtr, int lPar);

        /// <summary>
        /// Returns each handle paired with its position among all top-level windows reported by
        /// EnumWindows, or -1 if it was not reported. Enumeration stops once every handle is found.
        /// With an empty input, the whole list is walked and an empty array is returned.
        /// </summary>
        private (int hWnd, int index)[] GetZOrder(params int[] hWnds)
        {
            var winZInfo = new (int, int)[hWnds.Length];

            for (int i = 0; i < hWnds.Length; i++)
            {
                winZInfo[i] = (hWnds[i], -1);
            }

            int index = 0;
            int numRemaining = hWnds.Length;

            EnumWindows((int wnd, int param) =>
            {
                int wndIndex = Array.IndexOf(hWnds, wnd);
                if (wndIndex != -1)
                {
                    winZInfo[wndIndex] = (wnd, index);
                    if (--numRemaining == 0)
                    {
                        return false;
                    }
                }

                index++;
                return true;
            }, 0);

            return winZInfo;
        }

        public WpfInteractorAgent AddWindow(Window window)
        {
            // A second call for the same window returns the stored agent. The as-cast gives null
            // if that agent is not a WpfInteractorAgent.
            if (_agents.TryGetValue(window, out var existing))
            {
                return existing as WpfInteractorAgent;
            }

            var wpfAgent = new WpfInteractorAgent(new WpfInteractorProvider(), window);

            _agents.TryAdd(window, wpfAgent);

            return wpfAgent;
        }
        public (IInteractorAgent agent, string interactorId) GetWpfIdFromIntlibId(ulong intlibId)
        {
            if (_intlibIdsToInteractorIds.TryGetValue(intlibId, out var tuple))
            {
                return tuple;
            }

            // Unknown library ids give a null agent and an empty string.
            return (null, string.Empty);
        }

        public ulong GetIntlibIdFromWpfId(IInteractorAgent agent, string wpfId)
        {
            if (_interactorIdsToIntlibIds.TryGetValue((agent, wpfId), out var intlibId))
            {
                return intlibId;
            }

            // Returns ulong.MaxValue - 1 when the pair has no mapping.
            return ulong.MaxValue - 1;
        }

        private void HandleGazeFocusEvent(GazeFocus gazeFocusEvent)
        {
            // Focus events for library ids with no mapping, such as removed interactors, are
            // ignored.
            if (!_intlibIdsToInteractorIds.TryGetValue(gazeFocusEvent.interactorId, out var tuple))
            {
                return;
            }

            var (agent, wpfId) = tuple;
            // Builds an event carrying the WPF id, the library's timestamp_us, and a single
            // gaze-aware behavior with the focus flag, then passes it to the agent that owns the
            // interactor.
            var interactionEvent = new InteractionEvent
            {
                InteractorId = wpfId,
                Timestamp = gazeFocusEvent.timestamp_us,
                BehaviorEvents = new System.Collections.Generic.List<IBehaviorEvent>()
                {
                    new GazeAwareBehaviorEvent
                    {
                        HasGaze = gazeFocusEvent.hasFocus
                    }
                }
            };

            agent.HandleEvent(interactionEvent);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Set first so repeated calls, including the finalizer's, do nothing. The finalizer
            // path only sets this flag.
            _disposed = true;

            if (disposing)
            {
                // Set before cancelling, so new Update calls return at once and a running one
                // stops at its next check.
                _stopped = true;
                _updateCancellationTokenSource.Cancel();
                // Takes the flag, waiting for a running update to release it, and keeps it, so no
                // update can start and use the token source after it is disposed.
                SpinWait.SpinUntil(() => _lock.Lock());

                _updateCancellationTokenSource.Dispose();
                _interactionLib = null;
            }
        }

        ~InteractionLibWpfBinding()
        {
            Dispose(false);
        }

        /// <summary>
        /// Non-blocking try-acquire over the binding's _updating field. Lock never waits, and
        /// Dispose clears the flag whoever set it.
        /// </summary>
        private class NonLock : IDisposable
        {
            private readonly InteractionLibWpfBinding _binding;

            public NonLock(InteractionLibWpfBinding binding)
            {
                _binding = binding;
            }

            public bool Lock()
            {
                return Interlocked.CompareExchange(ref _binding._updating, 1, 0) == 0;
            }

            public bool IsLocked => _binding._updating == 1;

            public void Dispose()
            {
                Interlocked.Exchange(ref _binding._updating, 0);
            }
        }
    }
}
