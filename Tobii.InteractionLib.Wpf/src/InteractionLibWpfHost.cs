/*
 * Runs an interaction lib and a WPF binding together on a background loop. Two constructors create
 * the lib themselves, register every enumerated display and use the display at (0,0) as search
 * bounds; the third takes a caller's lib and bounds. On each pass a frame rate controller decides
 * whether the binding updates, and then the lib always gets a WaitAndUpdate(1000) call. Any result
 * other than Ok goes to a status observer. The observer and frame rate settings can be replaced
 * from other threads under their own locks. Dispose releases the binding, then the runner, then
 * the lib only if this host created it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DisplayEnumerationHelper;

namespace Tobii.InteractionLib.Wpf
{
    public class InteractionLibWpfHost : IDisposable
    {
        // Internals
        IInteractionLib _interactionLib;
        InteractionLibWpfBinding _wpfBinding;
        ThreadRunner _runner;
        FrameRateController _wpfUpdateController;
        /// <summary>
        /// True only in the two constructors that create the lib; Dispose uses it so a
        /// caller-supplied lib is left for its owner to dispose.
        /// </summary>
        readonly bool _createdInteractionLibInstance;

        // The UpdateWpfBindings call of InteractionLibWpfBinding.Update can
        // take the fine bounds for in order to speed up calculation of
        // Interactors that the gaze falls on. In general, we want to look for
        // Interactors which likely to share a window and therefore also a
        // display, so we universally pass origo and the bounds of the
        // virtual display at (0,0). (It's primary display, typically).
        Rectangle _interactorSearchBounds;
        
        // State
        bool _disposed;

        // A simple logging mechanism for the status feed from the interaction lib.
        // Ensure synchronization between the runner thread and the client
        // using the observer method.
        Action<Result> _interactionLibStatusObserver = _ => { };
        /// <summary>
        /// Held when the observer is replaced and when it is invoked, so once
        /// SetInteractionLibStatusObserver returns the old observer gets no further calls.
        /// </summary>
        readonly object _interactionLibStatusObserverSyncObject = new object();

        // Synchronization objects as well
        readonly object _wpfFrameRateSyncObject = new object();
        
        /// <summary>
        /// SetupDisplays runs before SetupBindingAndRunner because the runner thread starts at once
        /// and reads _interactorSearchBounds on its first pass.
        /// </summary>
        public InteractionLibWpfHost()
        {
            _createdInteractionLibInstance = true;
            _interactionLib = InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive);
            _wpfUpdateController = new FrameRateController(FrameRateSettings.DefaultWpf);
            SetupDisplays();
            SetupBindingAndRunner();
        }

        /// <summary>
        /// Same as the parameterless constructor, except the lib is created with the given logger
        /// at Info level.
        /// </summary>
        public InteractionLibWpfHost(LoggerCallback logger)
        {
            _createdInteractionLibInstance = true;
            _interactionLib = InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive, logger, LoggingLevel.Info);
            _wpfUpdateController = new FrameRateController(FrameRateSettings.DefaultWpf);
            SetupDisplays();
            SetupBindingAndRunner();
        }

        /// <summary>
        /// Registers no displays; if displayBounds is omitted, the search bounds are a default
        /// Rectangle.
        /// </summary>
        public InteractionLibWpfHost(IInteractionLib interactionLib, Rectangle displayBounds = default(Rectangle))
        {
            _interactionLib = interactionLib;
            _interactorSearchBounds = displayBounds;
            _wpfUpdateController = new FrameRateController(FrameRateSettings.DefaultWpf);
            SetupBindingAndRunner();
        }

        public IInteractionLib InteractionLib => _interactionLib;
        public IInteractionLibWpfBinding WpfBinding => _wpfBinding;

        /// <summary>
        /// A new controller has _nextUpdateMs of 0, so the next loop pass updates the binding at
        /// once, and any sampling count starts again.
        /// </summary>
        public void SetFrameRate(FrameRateSettings settings)
        {
            lock (_wpfFrameRateSyncObject) _wpfUpdateController = new FrameRateController(settings);
        }

        /// <summary>
        /// Called from the runner thread; the lock stops SetFrameRate from swapping the controller
        /// in the middle of an Update.
        /// </summary>
        bool LockedInvokeWpfUpdateController(long elapsedMs)
        {
            lock (_wpfFrameRateSyncObject) return _wpfUpdateController.Update(elapsedMs);
        }
        
        /// <summary>
        /// A null observer is replaced by a no-op, so the loop never has to check for null.
        /// </summary>
        public void SetInteractionLibStatusObserver(Action<Result> observer)
        {
            lock (_interactionLibStatusObserverSyncObject)
                _interactionLibStatusObserver = observer ?? (_ => { });
        }

        void LockedInvokeInteractionLibStatusObserver(Result result)
        {
            lock (_interactionLibStatusObserverSyncObject)
                _interactionLibStatusObserver.Invoke(result);
        }

        /// <summary>
        /// Each display's virtual width and height are passed for both size pairs, with its virtual
        /// position and monitor id. If no display sits at (0,0), FirstOrDefault leaves the search
        /// bounds as a default Rectangle.
        /// </summary>
        void SetupDisplays()
        {
            var screens = DisplayEnumerationHelper.DisplayEnumerationHelper.EnumerateDisplayAreas();
            screens.Do(da => _interactionLib.CoordinateTransformAddOrUpdateDisplayArea(
                da.wVirtual, da.hVirtual, da.wVirtual, da.hVirtual, da.xVirtual, da.yVirtual, da.monitorId));
            _interactionLib.CoordinateTransformSetOriginOffset(0, 0);
            _interactorSearchBounds = screens
                .Where(da => da.xVirtual == 0 && da.yVirtual == 0)
                .Select(da => new Rectangle(da.xVirtual, da.yVirtual, da.wVirtual, da.hVirtual))
                .FirstOrDefault();
        }
        
        /// <summary>
        /// The binding is assigned before the runner is built, because the thread's first pass
        /// already uses _wpfBinding. One stopwatch serves as the clock for every pass.
        /// </summary>
        void SetupBindingAndRunner()
        {
            _wpfBinding = new InteractionLibWpfBinding(_interactionLib, null);
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            _runner = new ThreadRunner(() => // This gets called repeatedly
            {
                Result result = Result.Ok;
                // The controller gets the total elapsed time, not a delta, and returns true only
                // when the next frame boundary has been reached.
                if (LockedInvokeWpfUpdateController(stopwatch.ElapsedMilliseconds))
                {
                    result = _wpfBinding.Update(_interactorSearchBounds).Result;
                    if (result != Result.Ok) LockedInvokeInteractionLibStatusObserver(result);
                }
                // Runs on every pass, whether or not the WPF update was due.
                result = _interactionLib.WaitAndUpdate(1000);
                if (result != Result.Ok) LockedInvokeInteractionLibStatusObserver(result);
            });
        }
        
        public (IInteractorAgent, string) GetWpfIdFromIntlibId(ulong intlibId)
        {
            return _wpfBinding.GetWpfIdFromIntlibId(intlibId);
        }

        public ulong GetIntlibIdFromWpfId(IInteractorAgent agent, string wpfId)
        {
            return _wpfBinding.GetIntlibIdFromWpfId(agent, wpfId);
        }

        /// Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
            
            if (!disposing)
                return;
            
            _wpfBinding?.Dispose();
            _runner?.Dispose();
            // A lib passed in through the third constructor is not disposed here.
            if (_createdInteractionLibInstance) _interactionLib?.Dispose();
        }

        ~InteractionLibWpfHost()
        {
            Dispose(false);
        }

        // Nested classes
        class FrameRateController
        {
            const long DefaultSampleSize = 100;

            readonly long _frameRateHz;
            readonly long _frameTimeMs;
            long _nextUpdateMs;
            FrameSampler _frameSampler;

            public FrameRateController(FrameRateSettings settings)
            {
                _frameRateHz = settings.Frequency;
                // Integer division, so 60 Hz gives 16 ms. A Frequency of 0 throws
                // DivideByZeroException here. A Frequency above 1000 gives 0 ms, and Update then
                // divides by that 0.
                _frameTimeMs = 1000 / settings.Frequency;
                _frameSampler = settings.Observer != null
                    ? new FrameSampler(DefaultSampleSize, settings.Observer)
                    : null;
            }

            public bool Update(long elapsedMs)
            {
                var updateNow = elapsedMs >= _nextUpdateMs;
                if (updateNow)
                {
                    // Moves to the next multiple of the frame time after elapsedMs. For example,
                    // at 16 ms with elapsedMs 35, it is (2+1)*16 = 48. Late passes therefore skip
                    // missed frames rather than catch up.
                    _nextUpdateMs =((elapsedMs / _frameTimeMs) + 1) * _frameTimeMs;
                    _frameSampler?.Sample(elapsedMs);
                }
                return updateNow;
            }
        }
    
        /// <summary>
        /// Counts calls and, on every _sampleSize-th one, reports the average frame time and rate
        /// since the previous report.
        /// </summary>
        class FrameSampler
        {
            readonly long _sampleSize;
            long _sampleCount;
            long _samplingStartTimeMs;
            readonly Action<FrameRateInfo> _sampleObserver;

            public FrameSampler(long sampleSize, Action<FrameRateInfo> sampleObserver)
            {
                _sampleSize = sampleSize;
                _sampleObserver = sampleObserver;
            }

            public void Sample(long timeMs)
            {
                // The pre-increment makes the report fire on the 100th call, not the 101st.
                if (++_sampleCount != _sampleSize) return;
                
                // The first window starts at 0, the stopwatch start. For example, 100 samples
                // ending at 1650 ms give 16 ms and 1000/16 = 62 Hz. An average under 1 ms
                // truncates to 0, and the next line then divides by zero.
                var averageTime = (timeMs - _samplingStartTimeMs) / _sampleSize;
                var averageRate = 1000 / averageTime;
        
                _sampleObserver(new FrameRateInfo
                {
                    Size = _sampleSize,
                    AverageFrameTimeMs = averageTime,
                    AverageFrameRateHz = averageRate
                });

                // The next window starts at this sample's time.
                _samplingStartTimeMs = timeMs;
                _sampleCount = 0;
            }
        }
    }
}
