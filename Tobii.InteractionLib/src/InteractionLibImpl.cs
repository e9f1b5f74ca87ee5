/*
 * Wraps a native interaction library handle behind IInteractionLib. Each constructor creates the
 * native object into _interaction_lib_obj, and most methods forward that handle and their
 * arguments to _intlibCImports, returning the Result unchanged. Data comes back through callback
 * delegates created once in the private constructor. Each public event keeps its handlers in a
 * private multicast event under _eventLock, subscribes natively on add, and unsubscribes when its
 * last handler is removed. Custom weight-distribution bitmaps are copied into pinned arrays held
 * in _weightDistributions. Dispose or the finalizer destroys the native object once.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;

namespace Tobii.InteractionLib
{
    /// <summary>
    /// Every constructor is private or internal, and each non-private one throws IL_Exception when
    /// native creation does not return Ok.
    /// </summary>
    internal class InteractionLibImpl : IInteractionLib
    {
        // We don't want these to be garbage-collected, so they are instance fields
        private readonly GazeFocusCallback _gazeFocusCallback;
        private readonly GazePointDataCallback _gazePointDataCallback;
        private readonly GazeOriginDataCallback _gazeOriginDataCallback;
        private readonly PresenceDataCallback _presenceDataCallback;
        private readonly HeadPoseDataCallback _headPoseDataCallback;
        private readonly DataStreamCapabilitiesChangedCallback _dataStreamCapabilitiesChangedCallback;

        /// <summary>
        /// Wrapper used for every native call. It is assigned in the private constructor and not
        /// replaced afterwards.
        /// </summary>
        private InteractionLibCImports _intlibCImports;
        /// <summary>
        /// Written only through the out parameter of CreateInteractionLib. It is passed as the
        /// first argument of every forwarding call and to DestroyInteractionLib in Dispose.
        /// </summary>
        private IntPtr _interaction_lib_obj;  // The instance for the interactionLib

        /// <summary>
        /// Serializes the add and remove accessors so a handler list and its native subscribe or
        /// unsubscribe call change together. One lock covers all six events.
        /// </summary>
        private readonly object _eventLock = new object();
        /// <summary>
        /// Guards Dispose(bool) so DestroyInteractionLib runs at most once per instance, whether it
        /// is reached from Dispose or from the finalizer.
        /// </summary>
        private bool _isDisposed;

        // We don't want to let the buffer containing the weight distribution being garbage-collected 
        // as long as it is possible the IL is going to access it.
        // So we keep a copy of it here in a dictionary, allocated pinned so that a compacting
        // collection never moves it away from the address the IL holds.
        ConcurrentDictionary<ulong, byte[]> _weightDistributions = new ConcurrentDictionary<ulong, byte[]>();

        /// <summary>
        /// Shared setup chained by every internal constructor through this(). It creates the
        /// imports wrapper and the callback delegates before the native object exists, so both are
        /// ready when an event is first subscribed.
        /// </summary>
        private InteractionLibImpl()
        {
            _intlibCImports = new InteractionLibCImports();
            // Each method group becomes one delegate instance stored in a readonly field. The
            // accessors pass that same instance on every subscribe, so native code always gets the
            // pointer of a delegate this object keeps referenced.
            _gazeFocusCallback = OnGazeFocus;
            _gazePointDataCallback = OnGazePointData;
            _gazeOriginDataCallback = OnGazeOriginData;
            _presenceDataCallback = OnPresenceData;
            _headPoseDataCallback = OnHeadPoseData;
            _dataStreamCapabilitiesChangedCallback = OnDataStreamCapabilitiesChanged;
        }

        internal InteractionLibImpl(FieldOfUse fieldOfUse) : this()
        {
            // On success the native handle is written straight into _interaction_lib_obj.
            Result result = _intlibCImports.CreateInteractionLib(out _interaction_lib_obj, fieldOfUse);
            // Any Result other than Ok, including a positive warning code, aborts construction
            // with an IL_Exception carrying that code.
            if (result != Result.Ok)
            {
                throw new IL_Exception(result);
            }
        }

        /// <summary>
        /// Same as the fieldOfUse-only constructor, but also hands the logger delegate and logging
        /// level to native creation.
        /// </summary>
        internal InteractionLibImpl(FieldOfUse fieldOfUse, LoggerCallback logger, LoggingLevel level) : this()
        {
            Result result = _intlibCImports.CreateInteractionLib(out _interaction_lib_obj, fieldOfUse, logger,
                level);
            if (result != Result.Ok)
            {
                throw new IL_Exception(result);
            }
        }

        /// <summary>
        /// Supplies the adapter pointer at creation rather than through a later SetAdapter call.
        /// </summary>
        internal InteractionLibImpl(FieldOfUse fieldOfUse, IntPtr adapter_functions) : this()
        {
            Result result = _intlibCImports.CreateInteractionLib(out _interaction_lib_obj, fieldOfUse, adapter_functions);
            if (result != Result.Ok)
            {
                throw new IL_Exception(result);
            }
        }

        /// <summary>
        /// Combines the logger and adapter variants in a single native creation call.
        /// </summary>
        internal InteractionLibImpl(FieldOfUse fieldOfUse, LoggerCallback logger, LoggingLevel level,
            IntPtr adapter_functions) : this()
        {
            Result result = _intlibCImports.CreateInteractionLib(out _interaction_lib_obj, fieldOfUse, logger,
                level, adapter_functions);
            if (result != Result.Ok)
            {
                throw new IL_Exception(result);
            }
        }

        #region General

        /// <summary>
        /// Forwards the adapter pointer unchanged. A zero pointer is not checked here, so its
        /// handling is left to native code.
        /// </summary>
        public Result SetAdapter(IntPtr adapter_functions)
        {
            return _intlibCImports.SetAdapter(_interaction_lib_obj, adapter_functions);
        }

        #endregion

        #region Coordinate transform

        /// <summary>
        /// Declares no default values of its own. Inside the assembly, a call through an
        /// InteractionLibImpl reference must pass all seven arguments, while a call through
        /// IInteractionLib gets the interface defaults.
        /// </summary>
        public Result CoordinateTransformAddOrUpdateDisplayArea(float widthUserUnits, float heightUserUnits,
            float widthVirtualUnits, float heightVirtualUnits, float xOriginVirtualUnits,
            float yOriginVirtualUnits, string virtualDisplayAreaId)
        {
            return _intlibCImports.CoordinateTransformAddOrUpdateDisplayArea(_interaction_lib_obj, widthUserUnits,
                heightUserUnits, widthVirtualUnits, heightVirtualUnits, xOriginVirtualUnits, yOriginVirtualUnits,
                virtualDisplayAreaId);
        }

        public Result CoordinateTransformSetOriginOffset(float xOriginOffsetVirtualUnits,
            float yOriginOffsetVirtualUnits)
        {
            return _intlibCImports.CoordinateTransformSetOriginOffset(_interaction_lib_obj, xOriginOffsetVirtualUnits,
                yOriginOffsetVirtualUnits);
        }

        public Result CoordinateTransformSetDisplayDensity(float xUnitsPerMm, float yUnitsPerMm)
        {
            return _intlibCImports.CoordinateTransformSetDisplayDensity(_interaction_lib_obj, xUnitsPerMm, yUnitsPerMm);
        }

        #endregion

        #region Scene building

        /// <summary>
        /// This class keeps no transaction state. Whether begin and commit are paired correctly is
        /// reported, if at all, by the native Result.
        /// </summary>
        public Result BeginInteractorUpdates()
        {
            return _intlibCImports.BeginInteractorUpdates(_interaction_lib_obj);
        }

        public Result CommitInteractorUpdates()
        {
            return _intlibCImports.CommitInteractorUpdates(_interaction_lib_obj);
        }

        /// <summary>
        /// Rectangle and z are forwarded by value with the handle. No managed record of interactors
        /// is kept, unlike the weight-distribution bitmaps below.
        /// </summary>
        public Result AddOrUpdateInteractor(ulong interactorId, Rectangle bounds, float z)
        {
            return _intlibCImports.AddOrUpdateInteractor(_interaction_lib_obj, interactorId, bounds, z);
        }

        public Result UpdateInteractorBounds(ulong interactorId, Rectangle bounds)
        {
            return _intlibCImports.UpdateInteractorBounds(_interaction_lib_obj, interactorId, bounds);
        }

        public Result UpdateInteractorZ(ulong interactorId, float z)
        {
            return _intlibCImports.UpdateInteractorZ(_interaction_lib_obj, interactorId, z);
        }

        public Result RemoveInteractor(ulong interactorId)
        {
            return _intlibCImports.RemoveInteractor(_interaction_lib_obj, interactorId);
        }

        public Result ClearInteractors()
        {
            return _intlibCImports.ClearInteractors(_interaction_lib_obj);
        }

        #endregion

        #region Weight distribution

        /// <summary>
        /// Forwarded as one integer. For example, LeftWeighted | TopWeighted reaches native code as
        /// 2 | 8 = 10.
        /// </summary>
        public Result UpdateInteractorStandardWeightDistributionTypes(ulong interactorId,
            WeightDistributionType weightDistributionTypes)
        {
            return
                _intlibCImports.UpdateInteractorStandardWeightDistributionTypes(_interaction_lib_obj, interactorId,
                    weightDistributionTypes);
        }

        /// <summary>
        /// Native code receives only a reference to the first byte. The bytes must therefore stay
        /// at a fixed address for as long as native code may read them, which the pinned copy
        /// stored in _weightDistributions provides.
        /// </summary>
        public Result AddOrUpdateCustomWeightDistributionBitmap(ulong weightDistributionId, bool isWeightDistribution,
            bool isStencilMap, int bitmapColumns, int bitmapRows, byte[] bitmap)
        {
            // Null is rejected with ArgumentNullException before anything is stored or sent to
            // native code.
            ArgumentNullException.ThrowIfNull(bitmap);
            // Copies the caller's array into a new pinned array. Later changes to bitmap do not
            // reach native code, and the caller keeps its own array.
            var map = GC.AllocateArray<byte>(bitmap.Length, pinned: true);
            bitmap.CopyTo(map, 0);
            // The add path and the update delegate both yield map, so currentMap is always the new
            // copy. Updating an existing id, for example 7, drops the earlier array for 7 from the
            // dictionary.
            var currentMap =
                this._weightDistributions.AddOrUpdate(weightDistributionId, map, (ulong _, byte[] __) => map);

            // ref currentMap[0] passes the address of the first element. With an empty bitmap,
            // this indexing throws IndexOutOfRangeException after the zero-length copy has already
            // been stored.
            return _intlibCImports.AddOrUpdateCustomWeightDistributionBitmap(_interaction_lib_obj, weightDistributionId,
                isWeightDistribution, isStencilMap, bitmapColumns, bitmapRows, ref currentMap[0]);
        }

        /// <summary>
        /// Native removal runs first, so the managed copy is dropped only after native code has
        /// been asked to release it. The copy is kept while native code refuses because the bitmap
        /// is still bound, and an unknown id leaves the dictionary unchanged.
        /// </summary>
        public Result RemoveCustomWeightDistributionBitmap(ulong weightDistributionId)
        {
            Result result =
                _intlibCImports.RemoveCustomWeightDistributionBitmap(_interaction_lib_obj, weightDistributionId);
            // Every result other than ErrorCustomWeightDistributionInUse, including Ok and other
            // errors, drops the managed copy.
            if (result != Result.ErrorCustomWeightDistributionInUse)
                _weightDistributions.TryRemove(weightDistributionId, out var _);

            return result;
        }

        public Result AddOrUpdateBindingToCustomWeightDistribution(ulong interactorId, ulong weightDistributionId)
        {
            return
                _intlibCImports.AddOrUpdateBindingToCustomWeightDistribution(_interaction_lib_obj, interactorId,
                    weightDistributionId);
        }

        public Result RemoveBindingToCustomWeightDistribution(ulong interactorId, ulong weightDistributionId)
        {
            return
                _intlibCImports.RemoveBindingToCustomWeightDistribution(_interaction_lib_obj, interactorId,
                    weightDistributionId);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Holds the managed subscribers. The public GazeFocusEvent accessors edit it and
        /// OnGazeFocus raises it.
        /// </summary>
        private event GazeFocusCallback GazeFocusEventInternal;

        /// <summary>
        /// Target of _gazeFocusCallback, called by native code with the struct by value. The
        /// null-conditional call does nothing when no handler is attached.
        /// </summary>
        private void OnGazeFocus(GazeFocus data)
        {
            GazeFocusEventInternal?.Invoke(data);
        }

        public event GazeFocusCallback GazeFocusEvent
        {
            add
            {
                // Adding the handler and subscribing natively happen under one lock, so a
                // concurrent remove cannot unsubscribe between the two steps.
                lock (_eventLock)
                {
                    GazeFocusEventInternal += value;
                    // The native subscribe call is repeated on every add, not only the first,
                    // always with the same stored delegate and a zero context pointer.
                    Result result =
                        _intlibCImports.SubscribeGazeFocusEvents(_interaction_lib_obj, _gazeFocusCallback, IntPtr.Zero);
                    // A non-Ok result, warnings included, surfaces as an IL_Exception from the
                    // caller's += expression.
                    if (result != Result.Ok)
                    {
                        throw new IL_Exception(result);
                    }
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    // Removing a handler that was never added leaves the multicast delegate
                    // unchanged.
                    GazeFocusEventInternal -= value;
                    // While any handler remains, the native subscription stays. Only removing the
                    // last handler reaches the unsubscribe call.
                    if (GazeFocusEventInternal != null)
                        return;

                    // The unsubscribe Result is discarded because a remove accessor cannot return
                    // a value.
                    _intlibCImports.UnsubscribeGazeFocusEvents(_interaction_lib_obj);
                }
            }
        }

        /// <summary>
        /// Same add and remove scheme as GazeFocusEvent, applied to gaze point samples delivered to
        /// OnGazePointData.
        /// </summary>
        private event GazePointDataCallback GazePointDataEventInternal;

        private void OnGazePointData(GazePointData data)
        {
            GazePointDataEventInternal?.Invoke(data);
        }

        public event GazePointDataCallback GazePointDataEvent
        {
            add
            {
                lock (_eventLock)
                {
                    GazePointDataEventInternal += value;
                    Result result =
                        _intlibCImports.SubscribeGazePointData(_interaction_lib_obj, _gazePointDataCallback,
                            IntPtr.Zero);
                    if (result != Result.Ok)
                    {
                        throw new IL_Exception(result);
                    }
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    GazePointDataEventInternal -= value;
                    if (GazePointDataEventInternal != null)
                        return;

                    _intlibCImports.UnsubscribeGazePointData(_interaction_lib_obj);
                }
            }
        }

        /// <summary>
        /// Same scheme again, for per-eye origin samples delivered to OnGazeOriginData.
        /// </summary>
        private event GazeOriginDataCallback GazeOriginDataEventInternal;

        private void OnGazeOriginData(GazeOriginData data)
        {
            GazeOriginDataEventInternal?.Invoke(data);
        }

        public event GazeOriginDataCallback GazeOriginDataEvent
        {
            add
            {
                lock (_eventLock)
                {
                    GazeOriginDataEventInternal += value;
                    Result result =
                        _intlibCImports.SubscribeGazeOriginData(_interaction_lib_obj, _gazeOriginDataCallback,
                            IntPtr.Zero);
                    if (result != Result.Ok)
                    {
                        throw new IL_Exception(result);
                    }
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    GazeOriginDataEventInternal -= value;
                    if (GazeOriginDataEventInternal != null)
                        return;

                    _intlibCImports.UnsubscribeGazeOriginData(_interaction_lib_obj);
                }
            }
        }

        /// <summary>
        /// Same scheme, for presence samples delivered to OnPresenceData.
        /// </summary>
        private event PresenceDataCallback PresenceDataEventInternal;

        private void OnPresenceData(PresenceData data)
        {
            PresenceDataEventInternal?.Invoke(data);
        }

        public event PresenceDataCallback PresenceDataEvent
        {
            add
            {
                lock (_eventLock)
                {
                    PresenceDataEventInternal += value;
                    Result result = _intlibCImports.SubscribePresenceData(_interaction_lib_obj, _presenceDataCallback,
                        IntPtr.Zero);
                    if (result != Result.Ok)
                    {
                        throw new IL_Exception(result);
                    }
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    PresenceDataEventInternal -= value;
                    if (PresenceDataEventInternal != null)
                        return;

                    _intlibCImports.UnsubscribePresenceData(_interaction_lib_obj);
                }
            }
        }

        /// <summary>
        /// Same scheme, for head pose samples delivered to OnHeadPoseData.
        /// </summary>
        private event HeadPoseDataCallback HeadPoseDataEventInternal;

        private void OnHeadPoseData(HeadPoseData data)
        {
            HeadPoseDataEventInternal?.Invoke(data);
        }

        public event HeadPoseDataCallback HeadPoseDataEvent
        {
            add
            {
                lock (_eventLock)
                {
                    HeadPoseDataEventInternal += value;
                    Result result = _intlibCImports.SubscribeHeadPoseData(_interaction_lib_obj, _headPoseDataCallback,
                        IntPtr.Zero);
                    if (result != Result.Ok)
                    {
                        throw new IL_Exception(result);
                    }
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    HeadPoseDataEventInternal -= value;
                    if (HeadPoseDataEventInternal != null)
                        return;

                    _intlibCImports.UnsubscribeHeadPoseData(_interaction_lib_obj);
                }
            }
        }

        /// <summary>
        /// capability is filled through the out parameter by native code. Check the Result before
        /// relying on its value.
        /// </summary>
        public Result GetDataStreamCapability(StreamType streamType, out Capability capability)
        {
            return _intlibCImports.GetDataStreamCapability(_interaction_lib_obj, streamType, out capability);
        }

        private event DataStreamCapabilitiesChangedCallback DataStreamCapabilitiesChangedEventInternal;

        /// <summary>
        /// Invoked by native code with no arguments. Handlers learn which stream changed only by
        /// calling GetDataStreamCapability for each StreamType.
        /// </summary>
        private void OnDataStreamCapabilitiesChanged()
        {
            DataStreamCapabilitiesChangedEventInternal?.Invoke();
        }

        public event DataStreamCapabilitiesChangedCallback DataStreamCapabilitiesChangedEvent
        {
            add
            {
                lock (_eventLock)
                {
                    DataStreamCapabilitiesChangedEventInternal += value;
                    // As with the data events, every add re-subscribes natively with the single
                    // stored delegate.
                    Result result = _intlibCImports.SubscribeDataStreamCapabilitiesChanged(_interaction_lib_obj,
                        _dataStreamCapabilitiesChangedCallback, IntPtr.Zero);
                    if (result != Result.Ok)
                    {
                        throw new IL_Exception(result);
                    }
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    DataStreamCapabilitiesChangedEventInternal -= value;
                    if (DataStreamCapabilitiesChangedEventInternal != null)
                        return;

                    _intlibCImports.UnsubscribeDataStreamCapabilitiesChanged(_interaction_lib_obj);
                }
            }
        }

        #endregion

        // Service connection and dispatching

        public Result WaitAndUpdate(ulong connectionIntervalMs)
        {
            // Forwards the interval unchanged. The 1000 ms default exists only on the interface.
            return _intlibCImports.WaitAndUpdate(_interaction_lib_obj, connectionIntervalMs);
        }

        public Result WaitForDeviceConnection()
        {
            return _intlibCImports.WaitForDeviceConnection(_interaction_lib_obj);
        }

        public Result Update()
        {
            return _intlibCImports.Update(_interaction_lib_obj);
        }

        public Result WaitForDeviceDataAvailable()
        {
            return _intlibCImports.WaitForDeviceDataAvailable(_interaction_lib_obj);
        }

        public Result UpdateStreamingDataOutput()
        {
            return _intlibCImports.UpdateStreamingDataOutput(_interaction_lib_obj);
        }

        public Result UpdateInteraction()
        {
            return _intlibCImports.UpdateInteraction(_interaction_lib_obj);
        }

        #region IDisposable Support

        /// <summary>
        /// Helper function for dispose.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless. disposing is not consulted, because
            // the native object is released the same way on both paths.
            if (!_isDisposed)
            {
                // The null-conditional covers a finalizer running on an object whose private
                // constructor failed before _intlibCImports was assigned.
                _intlibCImports?.DestroyInteractionLib(_interaction_lib_obj);
                _isDisposed = true;
            }
        }

        /// <summary>
        /// To implement better Dispose behaviour.
        /// </summary>
        ~InteractionLibImpl()
        {
            // Finalizer path, reached only when Dispose was never called, since Dispose suppresses
            // finalization.
            Dispose(false);
        }
        
        /// <summary>
        /// To implement better Dispose behaviour.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once the native object is destroyed the finalizer has nothing left to do, so it is
            // skipped.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
