/*
 * Exposes the native interaction library's C entry points to managed code through P/Invoke, with
 * each public method forwarding its arguments to a matching private extern and casting the
 * returned int to Result. The shared state is an opaque native context handle: the
 * CreateInteractionLib overloads return it through an out parameter, every other method takes it
 * as its first argument, and DestroyInteractionLib hands it back to native code. The logger
 * overloads build a Logger struct in unmanaged memory that exists only while the create call runs.
 * Callback delegates are marshaled to function pointers, and this class stores no reference to any
 * of them.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.InteractionLib
{

    public class InteractionLibCImports
    {
        /// <summary>
        /// Module name shared by every DllImport below; the runtime adds the platform's usual
        /// prefix and extension when probing, so one name serves each platform.
        /// </summary>
        private const string intlib_c_lib = "tobii_interaction_lib_c";
        #region PInvokes
        /// <summary>
        /// Each import uses Cdecl to match the C exports; a mismatched convention would corrupt the
        /// stack on 32-bit x86. Every import returns a raw int that the public wrappers cast to
        /// Result.
        /// </summary>
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_CreateInteractionLib(out IntPtr intlib_context, FieldOfUse fieldOfUse);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_CreateInteractionLibWithLogger(out IntPtr intlib_context, FieldOfUse fieldOfUse, IntPtr logger);
        /// <summary>
        /// Logger and adapter table travel as raw pointers; the adapter-only wrapper passes
        /// IntPtr.Zero for the logger.
        /// </summary>
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_CreateInteractionLibWithAdapter(out IntPtr intlib_context, FieldOfUse fieldOfUse, IntPtr logger, IntPtr adapter_functions);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_DestroyInteractionLib(IntPtr intlib_context);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_SetAdapter(IntPtr intlib_context, IntPtr adapter_functions);

        /// <summary>
        /// The display area id is marshaled as a null-terminated single-byte ANSI copy that lives
        /// only for the duration of the call.
        /// </summary>
        [DllImport(intlib_c_lib, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_CoordinateTransformAddOrUpdateDisplayArea(IntPtr intlib_context, float widthUserUnits, float heightUserUnits, float widthVirtualUnits, float heightVirtualUnits, float xOriginVirtualUnits, float yOriginVirtualUnits, [MarshalAs(UnmanagedType.LPStr)]string virtualDisplayAreaId);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_CoordinateTransformSetOriginOffset(IntPtr intlib_context, float xOriginOffsetVirtualUnits, float yOriginOffsetVirtualUnits);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_CoordinateTransformSetDisplayDensity(IntPtr intlib_context, float xUnitsPerMm, float yUnitsPerMm);

        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_BeginInteractorUpdates(IntPtr intlib_context);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_CommitInteractorUpdates(IntPtr intlib_context);

        /// <summary>
        /// Rectangle is passed by value as four consecutive floats in its declared order x, y, w,
        /// h, so reordering its fields would change what native code reads.
        /// </summary>
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_AddOrUpdateInteractor(IntPtr intlib_context, ulong interactorId, Rectangle bounds, float z);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UpdateInteractorBounds(IntPtr intlib_context, ulong interactorId, Rectangle bounds);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UpdateInteractorZ(IntPtr intlib_context, ulong interactorId, float z);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_RemoveInteractor(IntPtr intlib_context, ulong interactorId);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_ClearInteractors(IntPtr intlib_context);

        /// <summary>
        /// The distribution types cross as a plain int; the public wrapper converts the enum to it.
        /// </summary>
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UpdateInteractorStandardWeightDistributionTypes(
            IntPtr context, ulong interactorId, int weightDistributionTypes);

        /// <summary>
        /// U1 makes each bool a single byte instead of the default four-byte Win32 BOOL. The ref
        /// byte hands native code the address of the caller's byte, so passing ref of an array's
        /// first element exposes the array from that point, pinned for the call only.
        /// </summary>
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_AddOrUpdateCustomWeightDistributionBitmap(
            IntPtr context, ulong weightDistributionId, [MarshalAs(UnmanagedType.U1)] bool isWeightDistribution, [MarshalAs(UnmanagedType.U1)] bool isStencilMap, Int32 bitmapColumns, Int32 bitmapRows, ref byte bitmap);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_RemoveCustomWeightDistributionBitmap(
            IntPtr context, ulong weightDistributionId);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_AddOrUpdateBindingToCustomWeightDistribution(
            IntPtr context, ulong interactorId, ulong weightDistributionId);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_RemoveBindingToCustomWeightDistribution(
            IntPtr context, ulong interactorId, ulong weightDistributionId);

        /// <summary>
        /// Each subscribe import takes a delegate, which is marshaled to a function pointer, and an
        /// opaque context pointer that this class never reads.
        /// </summary>
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_SubscribeGazeFocusEvents(IntPtr intlib_context, GazeFocusCallback callback, IntPtr callbackContext);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UnsubscribeGazeFocusEvents(IntPtr intlib_context);

        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_SubscribeGazePointData(IntPtr intlib_context, GazePointDataCallback callback, IntPtr callbackContext);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UnsubscribeGazePointData(IntPtr intlib_context);

        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_SubscribeGazeOriginData(IntPtr intlib_context, GazeOriginDataCallback callback, IntPtr callbackContext);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UnsubscribeGazeOriginData(IntPtr intlib_context);

        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_SubscribePresenceData(IntPtr intlib_context, PresenceDataCallback callback, IntPtr callbackContext);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UnsubscribePresenceData(IntPtr intlib_context);

        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_SubscribeHeadPoseData(IntPtr intlib_context, HeadPoseDataCallback callback, IntPtr callbackContext);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UnsubscribeHeadPoseData(IntPtr intlib_context);

        /// <summary>
        /// Native code fills capability through the out parameter.
        /// </summary>
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_GetDataStreamCapability(IntPtr intlib_context, StreamType streamType, out Capability capability);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_SubscribeDataStreamCapabilitiesChanged(IntPtr intlib_context, DataStreamCapabilitiesChangedCallback callback, IntPtr callbackContext);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UnsubscribeDataStreamCapabilitiesChanged(IntPtr intlib_context);

        /// <summary>
        /// The interval is an unsigned 64-bit millisecond count, so negative values cannot be
        /// expressed.
        /// </summary>
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_WaitAndUpdate(IntPtr intlib_context, UInt64 connectionIntervalMs);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_WaitForDeviceConnection(IntPtr intlib_context);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_Update(IntPtr intlib_context);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_WaitForDeviceDataAvailable(IntPtr intlib_context);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UpdateStreamingDataOutput(IntPtr context);
        [DllImport(intlib_c_lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int IL_UpdateInteraction(IntPtr context);
        #endregion

        #region Methods
        /// <summary>
        /// Simplest creation path, with no logger and no adapter; intlib_context is whatever native
        /// code writes, and the returned Result tells whether it is usable.
        /// </summary>
        public Result CreateInteractionLib(out IntPtr intlib_context, FieldOfUse fieldOfUse)
        {
            return (Result)IL_CreateInteractionLib(out intlib_context, fieldOfUse);
        }

        /// <summary>
        /// Wraps the logger callback and level in a Logger struct so native code receives one
        /// pointer instead of separate arguments.
        /// </summary>
        public Result CreateInteractionLib(out IntPtr intlib_context, FieldOfUse fieldOfUse,
            LoggerCallback loggerCallback, LoggingLevel level)
        {
            // The context field is always IntPtr.Zero here, so a logger registered this way gets
            // no per-caller context back.
            Logger loggerStruct = new Logger();

            loggerStruct.callback = loggerCallback;
            loggerStruct.level = level;
            loggerStruct.context = IntPtr.Zero;

            // Marshal.SizeOf gives the unmanaged size of the struct, with the delegate field
            // counted as a function pointer, which can differ from its managed size.
            IntPtr loggerStructPtr = Marshal.AllocHGlobal(Marshal.SizeOf(loggerStruct));
            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure whose references would need releasing.
            Marshal.StructureToPtr(loggerStruct, loggerStructPtr, false);
            int result = IL_CreateInteractionLibWithLogger(out intlib_context, fieldOfUse, loggerStructPtr);
            // The unmanaged copy is freed as soon as the native call returns, so its address is
            // not valid afterwards. The callback's function pointer depends on the delegate
            // staying reachable, which is up to the caller, since only the freed copy held it.
            Marshal.FreeHGlobal(loggerStructPtr);
            return (Result)result;
        }

        /// <summary>
        /// Adapter-only creation goes through the adapter entry point with a zero logger pointer
        /// instead of a separate import.
        /// </summary>
        public Result CreateInteractionLib(out IntPtr intlib_context, FieldOfUse fieldOfUse, IntPtr adapter_functions)
        {
            return (Result)IL_CreateInteractionLibWithAdapter(out intlib_context, fieldOfUse, IntPtr.Zero, adapter_functions);
        }

        /// <summary>
        /// Same marshaling steps as the logger overload above, with the adapter table pointer
        /// forwarded unchanged.
        /// </summary>
        public Result CreateInteractionLib(out IntPtr intlib_context, FieldOfUse fieldOfUse,
            LoggerCallback loggerCallback, LoggingLevel level,
            IntPtr adapter_functions)
        {
            Logger loggerStruct = new Logger();

            loggerStruct.callback = loggerCallback;
            loggerStruct.level = level;
            loggerStruct.context = IntPtr.Zero;

            IntPtr loggerStructPtr = Marshal.AllocHGlobal(Marshal.SizeOf(loggerStruct));
            Marshal.StructureToPtr(loggerStruct, loggerStructPtr, false);
            int result = IL_CreateInteractionLibWithAdapter(out intlib_context, fieldOfUse, loggerStructPtr, adapter_functions);
            Marshal.FreeHGlobal(loggerStructPtr);
            return (Result)result;
        }

        /// <summary>
        /// Hands the handle back to native code; the caller's copy of the IntPtr is left as it was,
        /// so it still holds the old value after destruction.
        /// </summary>
        public Result DestroyInteractionLib(IntPtr intlib_context)
        {
            return (Result)IL_DestroyInteractionLib(intlib_context);
        }

        /// <summary>
        /// Swaps the adapter table on an existing context; the pointer is forwarded unchanged.
        /// </summary>
        public Result SetAdapter(IntPtr intlib_context, IntPtr adapter_functions)
        {
            return (Result)IL_SetAdapter(intlib_context, adapter_functions);
        }

        /// <summary>
        /// Registers a display area by its size in user units and in virtual units plus its virtual
        /// origin, keyed by the string id; calling again with the same id goes to the same
        /// add-or-update entry point.
        /// </summary>
        public Result CoordinateTransformAddOrUpdateDisplayArea(IntPtr intlib_context, float widthUserUnits, float heightUserUnits, float widthVirtualUnits, float heightVirtualUnits, float xOriginVirtualUnits, float yOriginVirtualUnits, string virtualDisplayAreaId)
        {
            return (Result)IL_CoordinateTransformAddOrUpdateDisplayArea(intlib_context, widthUserUnits, heightUserUnits, widthVirtualUnits, heightVirtualUnits, xOriginVirtualUnits, yOriginVirtualUnits, virtualDisplayAreaId);
        }

        /// <summary>
        /// Offsets are given in virtual units, the same units as the display area origin above.
        /// </summary>
        public Result CoordinateTransformSetOriginOffset(IntPtr intlib_context, float xOriginOffsetVirtualUnits, float yOriginOffsetVirtualUnits)
        {
            return (Result)IL_CoordinateTransformSetOriginOffset(intlib_context, xOriginOffsetVirtualUnits, yOriginOffsetVirtualUnits);
        }

        /// <summary>
        /// Density is given per axis in units per millimetre, so x and y can differ.
        /// </summary>
        public Result CoordinateTransformSetDisplayDensity(IntPtr intlib_context, float xUnitsPerMm, float yUnitsPerMm)
        {
            return (Result)IL_CoordinateTransformSetDisplayDensity(intlib_context, xUnitsPerMm, yUnitsPerMm);
        }

        /// <summary>
        /// Begin and commit are exposed as a separate pair of calls, leaving it to the caller to
        /// place interactor edits between them.
        /// </summary>
        public Result BeginInteractorUpdates(IntPtr intlib_context)
        {
            return (Result)IL_BeginInteractorUpdates(intlib_context);
        }

        public Result CommitInteractorUpdates(IntPtr intlib_context)
        {
            return (Result)IL_CommitInteractorUpdates(intlib_context);
        }

        /// <summary>
        /// One call sets both bounds and z for an id; the two methods below change only one of
        /// those values.
        /// </summary>
        public Result AddOrUpdateInteractor(IntPtr intlib_context, ulong interactorId, Rectangle bounds, float z)
        {
            return (Result)IL_AddOrUpdateInteractor(intlib_context, interactorId, bounds, z);
        }

        public Result UpdateInteractorBounds(IntPtr intlib_context, ulong interactorId, Rectangle bounds)
        {
            return (Result)IL_UpdateInteractorBounds(intlib_context, interactorId, bounds);
        }

        public Result UpdateInteractorZ(IntPtr intlib_context, ulong interactorId, float z)
        {
            return (Result)IL_UpdateInteractorZ(intlib_context, interactorId, z);
        }

        /// <summary>
        /// Removes one interactor by id, while ClearInteractors below takes no id.
        /// </summary>
        public Result RemoveInteractor(IntPtr intlib_context, ulong interactorId)
        {
            return (Result)IL_RemoveInteractor(intlib_context, interactorId);
        }

        public Result ClearInteractors(IntPtr intlib_context)
        {
            return (Result)IL_ClearInteractors(intlib_context);
        }

        /// <summary>
        /// The enum value is cast to its underlying int and passed unchanged; no checking happens
        /// on the managed side.
        /// </summary>
        public Result UpdateInteractorStandardWeightDistributionTypes(IntPtr intlib_context, ulong interactorId, WeightDistributionType weightDistributionTypes)
        {
            return (Result)IL_UpdateInteractorStandardWeightDistributionTypes(
                intlib_context, interactorId, (int)weightDistributionTypes);
        }

        /// <summary>
        /// Registers or replaces a bitmap under weightDistributionId, with its size given as
        /// columns and rows and its bytes read from the ref argument.
        /// </summary>
        public Result AddOrUpdateCustomWeightDistributionBitmap(IntPtr intlib_context, UInt64 weightDistributionId, bool isWeightDistribution, bool isStencilMap, Int32 bitmapColumns, Int32 bitmapRows, ref byte bitmap)
        {
            return (Result)IL_AddOrUpdateCustomWeightDistributionBitmap(
                intlib_context, weightDistributionId, isWeightDistribution, isStencilMap, bitmapColumns, bitmapRows, ref bitmap);
        }

        /// <summary>
        /// Only the id is needed to remove a bitmap; interactor bindings are managed through the
        /// two methods below.
        /// </summary>
        public Result RemoveCustomWeightDistributionBitmap(IntPtr intlib_context, UInt64 weightDistributionId)
        {
            return (Result)IL_RemoveCustomWeightDistributionBitmap(
                intlib_context, weightDistributionId);
        }

         /// <summary>
         /// Links one interactor id to one custom bitmap id, the same id used when the bitmap was
         /// added.
         /// </summary>
         public Result AddOrUpdateBindingToCustomWeightDistribution(IntPtr intlib_context, ulong interactorId, ulong weightDistributionId)
        {
            return (Result)IL_AddOrUpdateBindingToCustomWeightDistribution(
                intlib_context, interactorId, weightDistributionId);
        }

        /// <summary>
        /// Needs both ids, so one call removes a single interactor-to-bitmap link.
        /// </summary>
        public Result RemoveBindingToCustomWeightDistribution(IntPtr intlib_context, ulong interactorId, UInt64 weightDistributionId)
        {
            return (Result)IL_RemoveBindingToCustomWeightDistribution(
                intlib_context, interactorId, weightDistributionId);
        }

        /// <summary>
        /// The callbackContext pointer is forwarded as given; the delegate must stay referenced by
        /// the caller while subscribed, because this wrapper keeps no reference and a collected
        /// delegate leaves native code holding a dangling pointer.
        /// </summary>
        public Result SubscribeGazeFocusEvents(IntPtr intlib_context, GazeFocusCallback callback, IntPtr callbackContext)
        {
            return (Result)IL_SubscribeGazeFocusEvents(intlib_context, callback, callbackContext);
        }

        /// <summary>
        /// Unsubscribing needs only the handle, which is why no delegate or context is passed here.
        /// </summary>
        public Result UnsubscribeGazeFocusEvents(IntPtr intlib_context)
        {
            return (Result)IL_UnsubscribeGazeFocusEvents(intlib_context);
        }

        /// <summary>
        /// Same subscription pattern and delegate lifetime rule as gaze focus events, for gaze
        /// point samples.
        /// </summary>
        public Result SubscribeGazePointData(IntPtr intlib_context, GazePointDataCallback callback, IntPtr callbackContext)
        {
            return (Result)IL_SubscribeGazePointData(intlib_context, callback, callbackContext);
        }

        public Result UnsubscribeGazePointData(IntPtr intlib_context)
        {
            return (Result)IL_UnsubscribeGazePointData(intlib_context);
        }

        /// <summary>
        /// Same pattern as above, for gaze origin samples.
        /// </summary>
        public Result SubscribeGazeOriginData(IntPtr intlib_context, GazeOriginDataCallback callback, IntPtr callbackContext)
        {
            return (Result)IL_SubscribeGazeOriginData(intlib_context, callback, callbackContext);
        }

        public Result UnsubscribeGazeOriginData(IntPtr intlib_context)
        {
            return (Result)IL_UnsubscribeGazeOriginData(intlib_context);
        }

        /// <summary>
        /// Same pattern as above, for presence samples.
        /// </summary>
        public Result SubscribePresenceData(IntPtr intlib_context, PresenceDataCallback callback, IntPtr callbackContext)
        {
            return (Result)IL_SubscribePresenceData(intlib_context, callback, callbackContext);
        }

        public Result UnsubscribePresenceData(IntPtr intlib_context)
        {
            return (Result)IL_UnsubscribePresenceData(intlib_context);
        }

        /// <summary>
        /// Same pattern as above, for head pose samples.
        /// </summary>
        public Result SubscribeHeadPoseData(IntPtr intlib_context, HeadPoseDataCallback callback, IntPtr callbackContext)
        {
            return (Result)IL_SubscribeHeadPoseData(intlib_context, callback, callbackContext);
        }

        public Result UnsubscribeHeadPoseData(IntPtr intlib_context)
        {
            return (Result)IL_UnsubscribeHeadPoseData(intlib_context);
        }

        /// <summary>
        /// Queries one stream type at a time; capability comes back through the out parameter
        /// alongside the Result.
        /// </summary>
        public Result GetDataStreamCapability(IntPtr intlib_context, StreamType streamType, out Capability capability)
        {
            return (Result)IL_GetDataStreamCapability(intlib_context, streamType, out capability);
        }

        /// <summary>
        /// Same delegate lifetime rule as the data subscriptions applies to this capability change
        /// callback.
        /// </summary>
        public Result SubscribeDataStreamCapabilitiesChanged(IntPtr intlib_context, DataStreamCapabilitiesChangedCallback callback, IntPtr callbackContext)
        {
            return (Result)IL_SubscribeDataStreamCapabilitiesChanged(intlib_context, callback, callbackContext);
        }

        public Result UnsubscribeDataStreamCapabilitiesChanged(IntPtr intlib_context)
        {
            return (Result)IL_UnsubscribeDataStreamCapabilitiesChanged(intlib_context);
        }

        /// <summary>
        /// Forwards the millisecond interval unchanged to the combined wait and update entry point.
        /// </summary>
        public Result WaitAndUpdate(IntPtr intlib_context, UInt64 connectionIntervalMs)
        {
            return (Result)IL_WaitAndUpdate(intlib_context, connectionIntervalMs);
        }

        /// <summary>
        /// Each wait and update step is exposed separately as well as through WaitAndUpdate above,
        /// so callers can run them one at a time.
        /// </summary>
        public Result WaitForDeviceConnection(IntPtr intlib_context)
        {
            return (Result)IL_WaitForDeviceConnection(intlib_context);
        }

        public Result Update(IntPtr intlib_context)
        {
            return (Result)IL_Update(intlib_context);
        }

        public Result WaitForDeviceDataAvailable(IntPtr intlib_context)
        {
            return (Result)IL_WaitForDeviceDataAvailable(intlib_context);
        }
        /// <summary>
        /// Streaming data output and interaction are split into two separate calls, so a caller can
        /// run either one on its own.
        /// </summary>
        public Result UpdateStreamingDataOutput(IntPtr intlib_context)
        {
            return (Result)IL_UpdateStreamingDataOutput(intlib_context);
        }
        /// <summary>
        /// Last of the split update steps; like every wrapper here it returns the native code cast
        /// to Result without throwing.
        /// </summary>
        public Result UpdateInteraction(IntPtr intlib_context)
        {
            return (Result)IL_UpdateInteraction(intlib_context);
        }
        #endregion

    }
}
