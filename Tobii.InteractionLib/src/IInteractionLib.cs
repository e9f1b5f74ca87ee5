/*
 * Declares the public contract for the interaction library. It covers adapter setup, coordinate
 * transforms for display areas, and a scene of interactors with bounds, depth and weight
 * distributions. It also covers streaming and gaze-focus events, and the calls that wait for a
 * device and dispatch updates. Operations report a Result; in the implementation only the event
 * accessors and constructors turn failures into exceptions. Dispose, from IDisposable, destroys
 * the native object in the implementation.
 */
using System;

namespace Tobii.InteractionLib
{
    public interface IInteractionLib : IDisposable
    {
        #region General

        Result SetAdapter(IntPtr adapterFunctions);

        #endregion

        #region Coordinate transform

        /// <summary>
        /// Default values on an interface apply only to calls made through an IInteractionLib
        /// reference. The implementing class declares none, so calls made on it directly must pass
        /// every argument.
        /// </summary>
        Result CoordinateTransformAddOrUpdateDisplayArea(float widthUserUnits, float heightUserUnits,
            float widthVirtualUnits = 0, float heightVirtualUnits = 0, float xOriginVirtualUnits = 0,
            float yOriginVirtualUnits = 0, string virtualDisplayAreaId = "");

        Result CoordinateTransformSetOriginOffset(float xOriginOffsetVirtualUnits,
            float yOriginOffsetVirtualUnits);

        Result CoordinateTransformSetDisplayDensity(float xUnitsPerMm, float yUnitsPerMm);

        #endregion

        #region Scene building

        Result BeginInteractorUpdates();

        Result CommitInteractorUpdates();

        /// <summary>
        /// interactorId is the key reused by the bounds, depth, removal and weight-distribution
        /// binding methods.
        /// </summary>
        Result AddOrUpdateInteractor(ulong interactorId, Rectangle bounds, float z);

        Result UpdateInteractorBounds(ulong interactorId, Rectangle bounds);

        Result UpdateInteractorZ(ulong interactorId, float z);

        Result RemoveInteractor(ulong interactorId);

        Result ClearInteractors();

        #endregion

        #region Weight distribution

        Result UpdateInteractorStandardWeightDistributionTypes(ulong interactorId,
            WeightDistributionType weightDistributionTypes);

        /// <summary>
        /// weightDistributionId is the key later passed to the binding and removal methods. The
        /// implementation copies bitmap, so the caller may reuse its array afterwards.
        /// </summary>
        Result AddOrUpdateCustomWeightDistributionBitmap(ulong weightDistributionId, bool isWeightDistribution,
            bool isStencilMap, int bitmapColumns, int bitmapRows, byte[] bitmap);

        Result RemoveCustomWeightDistributionBitmap(ulong weightDistributionId);

        /// <summary>
        /// Links an interactor id to a bitmap id previously registered through
        /// AddOrUpdateCustomWeightDistributionBitmap.
        /// </summary>
        Result AddOrUpdateBindingToCustomWeightDistribution(ulong interactorId, ulong weightDistributionId);

        Result RemoveBindingToCustomWeightDistribution(ulong interactorId, ulong weightDistributionId);

        #endregion

        #region Callbacks

        event GazeFocusCallback GazeFocusEvent;
        event GazePointDataCallback GazePointDataEvent;
        event GazeOriginDataCallback GazeOriginDataEvent;
        event PresenceDataCallback PresenceDataEvent;
        event HeadPoseDataCallback HeadPoseDataEvent;

        /// <summary>
        /// Polling counterpart to DataStreamCapabilitiesChangedEvent, whose callback carries no
        /// data.
        /// </summary>
        Result GetDataStreamCapability(StreamType streamType, out Capability capability);
        event DataStreamCapabilitiesChangedCallback DataStreamCapabilitiesChangedEvent;

        #endregion

        // Service connection and dispatching

        Result WaitAndUpdate(ulong connectionIntervalMs = 1000);

        Result WaitForDeviceConnection();

        Result Update();

        Result WaitForDeviceDataAvailable();

        Result UpdateStreamingDataOutput();

        Result UpdateInteraction();
    }
}
