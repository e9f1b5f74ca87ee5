using Briteza.EyeTracking.RegionInteraction.Standard.Models.SecureDesktop;

namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza.SecureDesktop
{
	/// <summary>
	/// The secure-desktop watcher handed to the BRITEZA gaze library; the library asks it for nothing
	/// that the application adds.
	/// </summary>
	class SecureDesktopWatcher : ISecureDesktopWatcher
	{
	}
}
