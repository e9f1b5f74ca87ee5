// Stand-in for the eye tracker maker's stream engine interop, which needs the maker's native library and an
// eye tracker. It answers from the devices given in LocalDevices, none by default, so a machine without an eye
// tracker is told that there is none. Only the calls the application makes. The device-info struct is declared
// by the application itself, so tobii_get_device_info takes its type as a type argument and hands back the info
// given with the device.
using System;
using System.Collections.Generic;

namespace StreamEngineInterop
{
    public static class StreamEngineInterop
    {
        private static readonly object _lock = new object();
        private static readonly HashSet<IntPtr> _apis = new HashSet<IntPtr>();
        private static readonly Dictionary<IntPtr, StreamEngineDevice> _devices = new Dictionary<IntPtr, StreamEngineDevice>();
        private static long _lastHandle;

        /// <summary>
        /// The eye trackers attached to this machine: empty unless a caller adds some.
        /// </summary>
        public static List<StreamEngineDevice> LocalDevices { get; } = new List<StreamEngineDevice>();

        public static tobii_error_t tobii_api_create(out IntPtr api, object custom_log)
        {
            lock (_lock)
            {
                api = new IntPtr(++_lastHandle);
                _apis.Add(api);
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            }
        }

        public static tobii_error_t tobii_api_destroy(IntPtr api)
        {
            lock (_lock)
            {
                return _apis.Remove(api) ? tobii_error_t.TOBII_ERROR_NO_ERROR : tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            }
        }

        /// <summary>
        /// Lists the URLs of the local devices whose generation is in the mask device_generations.
        /// </summary>
        public static tobii_error_t tobii_enumerate_local_device_urls_ex(IntPtr api, out List<string> urls, uint device_generations)
        {
            lock (_lock)
            {
                urls = new List<string>();
                if (!_apis.Contains(api))
                {
                    return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                }

                foreach (var device in LocalDevices)
                {
                    if ((device.Generation & device_generations) != 0)
                    {
                        urls.Add(device.Url);
                    }
                }

                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            }
        }

        public static tobii_error_t tobii_device_create(IntPtr api, string url, tobii_field_of_use_t field_of_use, out IntPtr device)
        {
            lock (_lock)
            {
                device = IntPtr.Zero;
                if (!_apis.Contains(api))
                {
                    return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                }

                var found = LocalDevices.Find(d => d.Url == url);
                if (found == null)
                {
                    return tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
                }

                device = new IntPtr(++_lastHandle);
                _devices.Add(device, found);
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            }
        }

        public static tobii_error_t tobii_get_device_info<T>(IntPtr device, out T device_info) where T : struct
        {
            lock (_lock)
            {
                device_info = default;
                if (!_devices.TryGetValue(device, out var found) || !(found.Info is T info))
                {
                    return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                }

                device_info = info;
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            }
        }

        public static tobii_error_t tobii_device_destroy(IntPtr device)
        {
            lock (_lock)
            {
                return _devices.Remove(device) ? tobii_error_t.TOBII_ERROR_NO_ERROR : tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            }
        }
    }
}
