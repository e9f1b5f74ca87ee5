// Stand-in for the eye tracker maker's stream engine interop: one eye tracker attached to this machine, as
// given to StreamEngineInterop.LocalDevices.
namespace StreamEngineInterop
{
    public class StreamEngineDevice
    {
        /// <summary>
        /// info is the device-info struct that tobii_get_device_info hands back for this device.
        /// </summary>
        public StreamEngineDevice(string url, uint generation, object info)
        {
            Url = url;
            Generation = generation;
            Info = info;
        }

        public string Url { get; }

        /// <summary>
        /// The device's generation flag, matched against the mask given to the enumeration.
        /// </summary>
        public uint Generation { get; }

        public object Info { get; }
    }
}
