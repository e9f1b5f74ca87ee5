/*
 * Checks whether a supported eye tracker is attached, using the Stream Engine interop. A lazily
 * created API context lists the local device URLs. For each URL a device is created, and its
 * reported model is checked against a fixed list. The context and every created device handle live
 * in static fields shared by all callers. Both public methods are synchronized on the type, so a
 * check and a Cleanup never run at the same time. Devices stay open after the check, and only
 * Cleanup releases them and resets the state for the next check.
 */
using System;
using System.Collections.Generic;
using StreamEngineInterop;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
    public class EyeTrackingUtil
    {
        /// <summary>
        /// Native API handle. IntPtr.Zero means it has not been created yet or Cleanup has
        /// destroyed it, and IsEyeTrackerAvailable tests exactly that to decide whether to create
        /// it.
        /// </summary>
        private static IntPtr _apiContext = IntPtr.Zero;
        /// <summary>
        /// Holds every device handle that IsEyeTrackerAvailable successfully created, across all
        /// calls, so that Cleanup can destroy them. A device whose info query or model check fails
        /// still stays in this list.
        /// </summary>
        private static readonly List<IntPtr> _devices = new List<IntPtr>();
        /// <summary>
        /// Passed to the URL enumeration as its generation filter.
        /// </summary>
        private static uint TOBII_DEVICE_GENERATION_IS4 = 8;

        /// <summary>
        /// Returns true at the first URL whose device is created, reports its info and has a
        /// supported model. A failure at any of these steps is logged and the loop moves on to the
        /// next URL, so false means no URL passed all three. Each call creates its devices anew and
        /// appends them to _devices.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool IsEyeTrackerAvailable()
        {
            tobii_error_t result;

            // Initialize the Tobii Stream Engine API interface
            if (_apiContext == IntPtr.Zero)
            {
                // The API context is created once, on the first call, and reused by every later
                // call until Cleanup.
                result = StreamEngineInterop.StreamEngineInterop.tobii_api_create(out IntPtr apiContext, null);
                // On failure _apiContext stays zero, so the next call tries to create the context
                // again.
                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    return false;
                }
                _apiContext = apiContext;
            }

            // Enumerate and resolve the URLs, limited to this process context and supported eye trackers
            var urls = new List<string>();
            // urls is an out argument, so the list made above is replaced by the one the call
            // assigns.
            result = StreamEngineInterop.StreamEngineInterop.tobii_enumerate_local_device_urls_ex(
                _apiContext,
                out urls,
                TOBII_DEVICE_GENERATION_IS4);

            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                Log($"EyeTrackingUtil.IsEyeTrackerAvailable(): failed to enumerate local devices with result={result}");
                return false;
            }

            if (urls.Count == 0)
            {
                Log($"EyeTrackingUtil.IsEyeTrackerAvailable(): no urls for supported eye trackers were found");
                return false;
            }

            foreach (var url in urls)
            {
                Log($"EyeTrackingUtil.IsEyeTrackerAvailable(): found eye tracker with url '{url}'");

                // Create local instance of the stream engine device
                var device = IntPtr.Zero;
                result = StreamEngineInterop.StreamEngineInterop.tobii_device_create(
                    _apiContext,
                    url,
                    StreamEngineInterop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE,
                    out device);

                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    Log($"EyeTrackingUtil.IsEyeTrackerAvailable(): failed to get stream engine device with result {result} for url '{url}'");
                    continue;
                }
                // The handle is stored before the info query, so Cleanup still destroys it when a
                // later check skips this URL.
                _devices.Add(device);

                tobii_device_info_t deviceInfo;
                result = StreamEngineInterop.StreamEngineInterop.tobii_get_device_info(
                    device,
                    out deviceInfo);

                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    Log($"EyeTrackingUtil.IsEyeTrackerAvailable(): failed to get device info with result {result} for url '{url}'");
                    continue;
                }

                if (!IsSupportedEyeTrackerModel(deviceInfo.model))
                {
                    Log($"EyeTrackingUtil.IsEyeTrackerAvailable(): device model '{deviceInfo.model}' is unsupported");
                    continue;
                }

                // Returning here means devices for the remaining URLs are not created on this
                // call.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Destroys the devices and the API context that IsEyeTrackerAvailable created; the next call creates them
        /// anew. Helpers call it from their finalizer, so it is synchronized with IsEyeTrackerAvailable.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Cleanup()
        {
            foreach (var device in _devices)
            {
                StreamEngineInterop.StreamEngineInterop.tobii_device_destroy(device);
            }
            _devices.Clear();

            if (_apiContext != IntPtr.Zero)
            {
                StreamEngineInterop.StreamEngineInterop.tobii_api_destroy(_apiContext);
                _apiContext = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Matches the exact model string, case-sensitive. Any other value, including null, falls
        /// to default and returns false.
        /// </summary>
        private static bool IsSupportedEyeTrackerModel(string model)
        {
            switch (model)
            {
                case "IS5_Gibbon_Gaze_13":
                case "IS5_Gibbon_Gaze_15":
                case "IS4_Large_Peripheral":
                case "IS5_Large_PC_Eye_5":
                    return true;
                default:
                    return false;
            }
        }

        private static void Log(string msg)
        {
            // Debug.WriteLine calls are dropped unless DEBUG is defined at compile time, so these
            // messages appear only in debug builds.
            Debug.WriteLine(msg);
        }
    }
}
