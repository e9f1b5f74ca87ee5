/*
 * Checks that an eye tracker counts as available only when the stub stream engine lists a device
 * whose model matches a supported one; the lower-case spelling of the model is not accepted. The
 * test fills the engine's shared device list and calls Cleanup between checks.
 */
using PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza;
using StreamEngineInterop;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconElectron
{
	// Runs over the stand-in stream engine (stubs/StreamEngineInterop), which offers the devices listed here.
	public class EyeTrackingUtilTests
	{
		// The device generation flag that EyeTrackingUtil enumerates.
		private const uint Generation = 8;

		private static tobii_device_info_t Info(string model) => new tobii_device_info_t { model = model };

		[Fact]
		public void EyeTrackerIsAvailableOnlyWithASupportedModel()
		{
			var devices = StreamEngineInterop.StreamEngineInterop.LocalDevices;
			try
			{
				devices.Clear();
				Assert.False(EyeTrackingUtil.IsEyeTrackerAvailable());

				// Cleanup runs before each new device set, so the next availability check does not
				// start from the state the previous check left.
				EyeTrackingUtil.Cleanup();
				devices.Add(new StreamEngineDevice("tobii-ttp://unsupported", Generation, Info("is5_gibbon_gaze_13")));
				Assert.False(EyeTrackingUtil.IsEyeTrackerAvailable());

				EyeTrackingUtil.Cleanup();
				// The unsupported device is still listed, so this shows that one supported device
				// among several is enough.
				devices.Add(new StreamEngineDevice("tobii-ttp://supported", Generation, Info("IS5_Gibbon_Gaze_13")));
				Assert.True(EyeTrackingUtil.IsEyeTrackerAvailable());
			}
			finally
			{
				// The device list is process-wide, so it is emptied again even when an assert
				// fails, and other tests never see these devices.
				EyeTrackingUtil.Cleanup();
				devices.Clear();
			}
		}
	}
}
