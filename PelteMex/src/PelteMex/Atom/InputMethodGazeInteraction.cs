using System;

using PelteMex.LWData;

namespace PelteMex.Atom
{
	/// <summary>
	/// Selecting by looking: each item of the screen model becomes a gaze region of the host's eye
	/// tracking helper, which highlights and selects items back through this input method. The
	/// switches confirm a selection.
	/// </summary>
	public class InputMethodGazeInteraction : InputMethod
	{
		private readonly IGazeInteractionHelper _helper;

		/// <summary>
		/// Makes the host's eye tracking helper; without one the method selects nothing.
		/// </summary>
		public static Func<IGazeInteractionHelper> HelperFactory { get; set; }

		public InputMethodGazeInteraction(IInputHandler inputHandler, Atom atom)
			: base(inputHandler, atom)
		{
			_type = InputMethodType.EyeTracking;
			METHODNAME = "InputMethodGazeInteraction";
			_helper = HelperFactory?.Invoke();
			_helper?.Initialize(this, LWDataManager.Settings);
		}

		/// <summary>
		/// Builds the screen model again and hands its items to the helper as regions.
		/// </summary>
		public override void Reset(ScreenModelFlags flags)
		{
			base.Reset(flags);
			if (_helper == null)
			{
				return;
			}
			_helper.ClearAll();
			RebuildScreenModel(_mainWindow ?? _targetAtom, true, flags);
			lock (_screenModelLock)
			{
				foreach (IScreenModelItem item in _screenModel)
				{
					_helper.AddRegionForItem(item);
				}
			}
			_helper.Reset();
		}

		public override void OnSysButtonDown(SysButton eBtn)
		{
			if (IsSwitch(eBtn))
			{
				_helper?.SwitchPressed();
			}
		}

		public override void OnSysButtonUp(SysButton eBtn)
		{
			if (IsSwitch(eBtn))
			{
				_helper?.SwitchReleased();
			}
		}

		protected override void OnUpdate()
		{
			_helper?.Update();
		}

		private static bool IsSwitch(SysButton eBtn)
		{
			return eBtn == SysButton.ScanSelect1 || eBtn == SysButton.DeviceSwitch1 || eBtn == SysButton.ScanSelect2 || eBtn == SysButton.DeviceSwitch2;
		}
	}
}
