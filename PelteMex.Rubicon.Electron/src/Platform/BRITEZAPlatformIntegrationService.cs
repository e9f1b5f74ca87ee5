/*
 * Reports platform facts to the rest of the program: the running OS, the machine name, the key
 * bound to each of two switches for the current device type, and whether an application string can
 * be opened and how to open it. Opening and the handler lookup only do anything on Windows.
 * OpenApplication hands the string to the shell. CanOpenApplication looks for a matching key under
 * HKEY_CLASSES_ROOT, so a true result means the shell should find a handler for the same string.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Platform;
using Microsoft.Win32;

namespace PelteMex.Rubicon.Electron.Platform
{
    public partial class BRITEZAPlatformIntegrationService : ITDXPlatformIntegrationService
    {
        /// <summary>
        /// Returns F12 on a RubiconI28 and FN_F1 on a Lyric. Any other device type gets 0, meaning
        /// no key is bound.
        /// </summary>
        public Keys Switch1Hotkey
        {
            get {
                switch(CurrentDeviceType){
                    case DeviceType.RubiconI28:
                        return Keys.F12;
                    case DeviceType.Lyric:
                        return Keys.FN_F1;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Same mapping as Switch1Hotkey, one key further: F13 on a RubiconI28 and FN_F2 on a
        /// Lyric, otherwise 0.
        /// </summary>
        public Keys Switch2Hotkey
        {
            get {
                switch (CurrentDeviceType){
                    case DeviceType.RubiconI28:
                        return Keys.F13;
                    case DeviceType.Lyric:
                        return Keys.FN_F2;
                    default:
                        return 0;
                }
            }
        }
        
        private DeviceType? _deviceType;
        /// <summary>
        /// Platforms are tested in a fixed order, Windows, then macOS, then Linux. Any is returned
        /// when none of them matches.
        /// </summary>
        public RuntimeOS CurrentOS
        {
            get {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    return RuntimeOS.Windows;

                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    return RuntimeOS.Mac;

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    return RuntimeOS.Linux;

                return RuntimeOS.Any;
            }
        }

        /// <summary>
        /// With UseShellExecute the string may be a document path or a URI, and Windows opens it
        /// with its registered handler. On other platforms the call returns without doing anything.
        /// </summary>
        public void OpenApplication(string application)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                Process.Start(new ProcessStartInfo(application) { UseShellExecute = true });
        }

        /// <summary>
        /// Determines if there is a file association for the application pointer or a protocol handler for the application
        /// </summary>
        public bool CanOpenApplication(string application)
        {
            // macOS and Linux report false before any registry access, which matches
            // OpenApplication doing nothing there.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return false;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return false;

            // Any failure while opening the registry keys is swallowed and reported as false, the
            // same answer as a missing handler.
            try
            {
                var handlerName = application;

                // A string that parses as an absolute URI is looked up by its scheme, for a protocol
                // handler. Otherwise the raw string is used as the key name, for example ".txt".
                if (System.Uri.TryCreate(application, UriKind.Absolute, out System.Uri applicationUri))
                    handlerName = applicationUri.Scheme;

                using (var classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
                using (var handlerKey = classesRoot.OpenSubKey(handlerName))
                {
                    // The key must exist and hold at least one value. A key that only has subkeys
                    // counts as no handler.
                    if (handlerKey != null && handlerKey.ValueCount > 0)
                        return true;
                }
            }
            catch {}

            return false;
        }

        public string DeviceName => Environment.MachineName;
    }
}
