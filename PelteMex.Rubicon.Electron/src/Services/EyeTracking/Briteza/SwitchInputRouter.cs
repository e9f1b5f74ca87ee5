using System;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Activation;

namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
	/// <summary>
	/// Routes the switch presses and releases that Atom reports to the BRITEZA gaze library
	/// </summary>
	class SwitchInputRouter : ISwitchInput
	{
		public event EventHandler Pressed;
		public event EventHandler Released;
		public event EventHandler Activated;

		internal void FirePressed()
		{
			Pressed?.Invoke(this, EventArgs.Empty);
		}

		internal void FireReleased()
		{
			Released?.Invoke(this, EventArgs.Empty);
		}

		internal void FireActivated()
		{
			Activated?.Invoke(this, EventArgs.Empty);
		}
	}
}
