/*
 * Platform facts and actions: the current device and OS, the two switch hotkeys, the device name,
 * and checking and opening applications by name.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AtlasCore.NetStandard.Platform
{
    public interface ITDXPlatformIntegrationService
    {
        DeviceType CurrentDeviceType { get; }
        RuntimeOS CurrentOS { get; }
        void OpenApplication(string application);
        bool CanOpenApplication(string application);
        Keys Switch1Hotkey { get; }
        Keys Switch2Hotkey { get; }
        string DeviceName { get; }
    }
}
