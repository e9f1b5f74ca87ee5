using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Diagnostics;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza.SecureDesktop;
using PelteMex.Rubicon.Input;
using Briteza.EyeTracking.RegionInteraction.Standard;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Activation;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Devices.Screen;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Feedbacks;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Gaze;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.Regions;
using Briteza.EyeTracking.RegionInteraction.Standard.Models.SecureDesktop;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Logging;
using Briteza.EyeTracking.RegionInteraction.Standard.Util.Settings;

namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
	/// <summary>
	/// Interface to BRITEZA Eye Tracking library
	/// </summary>
	/// <remarks>
	/// Most of the BRITEZA library calls are mirrored by equivalent calls here, with data 'translated'
	/// from PelteMex types to BRITEZA library equivalents.  Any 'n:1' type mapping (where use of fewer
	/// BRITEZA library calls is resultant from the data translation) is handled specifically for each
	/// item, instead of by a bulk routine, so as to avoid potential hidden inefficiencies.
	/// </remarks>
	class GazeInteractionHelper : IGazeInteractionHelper
	{
		private InputManager _manager;
		private InputMethodGazeInteraction _inputMethod;

		private IRegionInteraction _regionInteractionManager;
		private ILog _log;
		private GazeSettingsProvider _settingsProvider;
		private IScreenProvider _screenProvider;
		private SwitchInputRouter _switchInput;
		private ISecureDesktopWatcher _secureDesktopWatcher;

		private readonly Dictionary<IScreenModelItem, Region> _itemRegionMap = new Dictionary<IScreenModelItem, Region>();
		private readonly Dictionary<IScreenModelItem, ScreenItemGazeFeedback> _itemFeedbackMap = new Dictionary<IScreenModelItem, ScreenItemGazeFeedback>();
		private object _mapLock = new object();

		#region Constructor, Destructor

		/// <summary>
		/// Constructor
		/// </summary>
		internal GazeInteractionHelper()
		{
		}

		~GazeInteractionHelper()
		{
			// ClearAll runs on the finalizer thread and takes _mapLock, so it can wait on a thread
			// that is still inside Update or RemoveRegionForItem.
			this.ClearAll();

			// Unsubscribe

			if (_manager != null)
			{
				_manager.OnPositionChanged -= this.RecalcRegions;
				_manager.OnSizeChanged -= this.RecalcRegions;
			}

			EyeTrackingUtil.Cleanup();
		}

		#endregion

		#region IGazeInteractionHelper Interface

		/// <summary>
		/// Initializes the GazeInteractionHelper instance
		/// </summary>
		/// <param name="inputMethod">The Atom InputMethod subclass instance calling down to this module</param>
		/// <param name="settings">UserSettings instance (singleton provided by UserSettings service)</param>
		public void Initialize(InputMethodGazeInteraction inputMethod, UserSettings settings)
		{
			_inputMethod = inputMethod ?? throw new ArgumentNullException(nameof(inputMethod));

			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			// The InputManager must be obtained first, because ScreenProvider, the event
			// subscriptions and MapItemToScreen all use it.
			_manager = InputManagerFactory.Instance();

			_log = new GazeLoggerAdapter();
			_settingsProvider = new GazeSettingsProvider(EyeTrackingSettings.Factory(settings));

			// The subscription is made on the instance returned by the factory. Nothing here
			// removes it, so that instance keeps a reference to this helper.
			EyeTrackingSettings.Factory(settings).SettingsChanged += GazeInteractionHelper_SettingsChanged;

			_screenProvider = new ScreenProvider(_manager);
			_switchInput = new SwitchInputRouter();
			_secureDesktopWatcher = new SecureDesktopWatcher();

			// The library is built from the adapters created above. The fifth argument is passed
			// as null.
			_regionInteractionManager = new RegionInteraction(
				_log,
				_screenProvider,
				_settingsProvider,
				_switchInput,
				null,
				_secureDesktopWatcher);

			// In Atom these subscribes were originally not initiated until we started generating regions to track
			// gaze input. But that left a window open where the app window could be positioned before any atom
			// items were being tracked, thus never resulting in new regions computed to correspond to the new app
			// window bounds.  Thus moving the subscribe down here so we now stay subscribed for the lifetime
			// of the app running.

			_manager.OnPositionChanged += this.RecalcRegions;
			// The same handler is attached to both events. A move and a resize each reset the
			// input method, which rebuilds all regions.
			_manager.OnSizeChanged += this.RecalcRegions;

			_log?.Debug($"GazeInteractionHelper::Initialize(): app window bounds are {_manager.Bounds}'");
		}

		private void GazeInteractionHelper_SettingsChanged(EyeTrackingSettings settings)
		{
			// The input method reloads first, and then the library is notified through the
			// provider's events.
			_inputMethod?.ReloadSettings();
			_settingsProvider.DoSettingsChanged();
		}

		/// <summary>
		/// Lets caller know whether an eye tracker is available
		/// </summary>
		public bool EyeTrackingAvailable => EyeTrackingUtil.IsEyeTrackerAvailable();

		/// <summary>
		/// Resets gaze-interaction processing (called, for example, at end of device re-connect processing)
		/// </summary>
		/// <remarks>
		/// So that we can continue to make use of instance state stored in these local instance var objects,
		/// we just remove all references to items, but keep the RegionInteraction, ActivationHandler, and other
		/// instances themselves intact.
		/// </remarks>
		public void Reset()
		{
			// Tracked items are dropped before the screen is re-read. The library
			// instance itself is kept, so its settings and log adapters carry over.
			this.ClearAll();

			// The library keeps the provider it was built with, so the screen is re-read into that
			// same provider, which is what actually refreshes the monitor geometry read in
			// RubiconScreen.Factory.
			(_screenProvider as ScreenProvider)?.RefreshScreen();
		}

		/// <summary>
		/// Clears all regions currently being tracked
		/// </summary>
		public void ClearAll()
		{
			lock (_mapLock)
			{
				// The library is cleared inside the same lock as the maps, so no Update poll sees
				// feedback objects for regions that are gone.
				_regionInteractionManager?.Clear();

				_itemRegionMap.Clear();
				_itemFeedbackMap.Clear();
			}
		}

		/// <summary>
		/// Adds an Atom screen item to be gaze tracked, and register its activation callback
		/// </summary>
		/// <param name="item">An Atom parent screen item</param>
		public void AddRegionForItem(IScreenModelItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			var itemBounds = MapItemToScreen(item);

			_log?.Debug($"GazeInteractionHelper::AddRegionForItem(): adding region {itemBounds} for item '{item.AudioCue}'");

			var feedback = new ScreenItemGazeFeedback(_inputMethod, item, _log);
			// The region is registered with the library outside the lock. Only the callback
			// registration and the map updates are serialized with ClearAll, Remove and Update.
			var newRegion = _regionInteractionManager.Add(
				item, itemBounds, feedback, null);

			lock (_mapLock)
			{
				_regionInteractionManager.AddActivationCallback(
					item, (s, e) =>
					{
						// The closure passes the captured item as the sender. This is what makes
						// the type check in HandleActivation succeed. The library's own sender is
						// only forwarded as origsender.
						this.HandleActivation(item, s, EventArgs.Empty);
					});
				// Dictionary.Add throws on a duplicate key. Adding an item that is already tracked
				// fails here, after the library has already been given the second region and
				// callback.
				_itemRegionMap.Add(item, newRegion);
				_itemFeedbackMap.Add(item, feedback);
			}
		}

		/// <summary>
		/// Removes an Atom screen item from being gaze tracked, and unregister its activation callback
		/// </summary>
		/// <param name="item"></param>
		public void RemoveRegionForItem(IScreenModelItem item)
		{
			if (item == null)
			{
				return;
			}

			lock (_mapLock)
			{
				// The indexer throws KeyNotFoundException for an item that was never added or was
				// already removed. Nothing has been changed yet when it throws, so a failed call
				// leaves both maps and the library untouched.
				_ = _itemRegionMap[item];
				_itemRegionMap.Remove(item);
				_itemFeedbackMap.Remove(item);
				// The callback is removed before the region, the reverse of the order used in
				// AddRegionForItem.
				_regionInteractionManager.RemoveActivationCallback(item);
				_regionInteractionManager.Remove(item);
			}
		}

		/// <summary>
		/// note one of attached switch devices has been pressed (for future feature)
		/// </summary>
		public void SwitchPressed()
		{
			_switchInput.FirePressed();
		}

		/// <summary>
		/// note one of attached switch devices has been released (for future feature)
		/// </summary>
		public void SwitchReleased()
		{
			// A release is reported to the library as a release followed by an activation, in that
			// order.
			_switchInput.FireReleased();
			_switchInput.FireActivated();
		}

		/// <summary>
		/// Let's caller update 'pending selection' feedback indicator, when applicable for current settings.
		/// </summary>
		/// <remarks>
		/// This was formerly called within Atom OnPaint method.  Now that the client UI no longer calls Atom'r
		/// OnPaint method, this method will be called within an idle timer, to render gaze-based effects.
		/// </remarks>
		public void Update()
		{
			lock (_mapLock)
			{
				// Update polls every tracked item under the same lock that guards add, remove and
				// clear, so the collection cannot change during the enumeration.
				foreach (ScreenItemGazeFeedback feedback in _itemFeedbackMap.Values)
				{
					feedback.UpdatePendingSelectionState();
				}
			}
		}

		#endregion

		#region helpers

		// When app window bounds change, we need to recalc the Atom screen element position bounds that
		// surround each element

		void RecalcRegions(object sender, EventArgs e)
		{
			// A move or resize makes the input method reset, and that reset re-registers regions
			// against the new bounds.
			_inputMethod.Reset();
		}

		private void HandleActivation(object sender, object origsender, EventArgs eventArgs)
		{
			// Activations whose sender is not a screen item are ignored.
			if (!(sender is IScreenModelItem))
			{
				return;
			}

			var item = sender as IScreenModelItem;
			var centerBounds = item.BoundingBox;
			// The selection is reported as a left click at the centre of the item's unscaled
			// bounding box. For example, a box at X=100 with Width=41 gives ctrX = 100 + 20 = 120,
			// because the division is integer division.
			var ctrX = centerBounds.X + centerBounds.Width / 2;
			var ctrY = centerBounds.Y + centerBounds.Height / 2;

			_inputMethod.DoSelection(item, new MouseEventArgs(MouseButtons.Left, 0, ctrX, ctrY, 0));
		}

		/// <summary>
		/// Both offsets fall back to 0 when there is no manager, so they are usable before
		/// Initialize.
		/// </summary>
		private int MenuBarWidthPx => _manager?.ClientOffset.X ?? 0;

		private int TitleBarHeightPx => _manager?.ClientOffset.Y ?? 0;

		private Rectangle MapItemToScreen(IScreenModelItem item)
		{
			System.Drawing.Rectangle transformed = item.BoundingBox;
			Rectangle original = transformed;

			// Each value is scaled, then truncated toward zero by the int cast. For example, with
			// a factor of 1.5, a Width of 33 becomes 49.
			transformed.Width = (int)((float)transformed.Width * _manager.AtomScaleFactor);
			transformed.Height = (int)((float)transformed.Height * _manager.AtomScaleFactor);
			transformed.X = (int)((float)transformed.X * _manager.AtomScaleFactor);
			transformed.Y = (int)((float)transformed.Y * this._manager.AtomScaleFactor);

			// This conditional and its bounding statements are here b/c as of the time this was being done 2/2017,
			// atom starts out in separate 'sub' processes that are smaller than the app window, and we have to set
			// the offset so we start the regions in the region the parent window client window belongs to

			if (item is ScreenModelItem)
			{
				transformed.X = transformed.X + (int)((float)_manager.ClientOffset.X * _manager.AtomScaleFactor);
				transformed.Y = transformed.Y + (int)((float)_manager.ClientOffset.Y * _manager.AtomScaleFactor);

				_log?.Debug($"GazeInteractionHelper::MapItemToScreen(): mapped atom rect {original} to rect {transformed}");
			}

			// Map the parent window bounds on desktop, to elements inside the window.

			transformed.X = transformed.X + (int)((float)_manager.Bounds.X * _manager.AtomScaleFactor);
			transformed.Y = transformed.Y + (int)((float)_manager.Bounds.Y * this._manager.AtomScaleFactor);

			return (transformed);
		}

		#endregion
	}

	/// <summary>
	/// Adapts BRITEZA gaze library logging calls to our platform's API
	/// </summary>
	class GazeLoggerAdapter : ILog
	{
		public void Debug(string message)
		{
			DotnetLogger.WriteLine($"GAZE DEBUG: {message}");
		}
		public void Error(string message, Exception ex = null)
		{
			DotnetLogger.LogException($"GAZE ERROR: {message}", ex);
		}
		public void Fatal(string message, Exception ex = null)
		{
			DotnetLogger.LogException($"GAZE FATAL: {message}", ex);
		}
		public void Info(string message)
		{
			DotnetLogger.WriteLine($"GAZE INFO: {message}");
		}
		public void Trace(string message)
		{
			DotnetLogger.WriteLine($"GAZE TRACE: {message}");
		}
		public void Warn(string message, Exception ex = null)
		{
			DotnetLogger.LogException($"GAZE WARN: {message}", ex);
		}
	}

	/// <summary>
	/// Adapts our platform's gaze-interaction settings API to BRITEZA platform API
	/// </summary>
	class GazeSettingsProvider : ISettingsProvider
	{
		private EyeTrackingSettings _rubiconSettings;

		private bool _isPaused;

		private GazeSettingsProvider()
		{
		}

		internal GazeSettingsProvider(EyeTrackingSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			_rubiconSettings = settings;
		}

		public event EventHandler<SettingsChangedEventArgs<int>> GlobalInteractionDwellTimeChanged;
		public event EventHandler<SettingsChangedEventArgs<ActivationMethod>> GlobalActivationMethodChanged;
		public event EventHandler<SettingsChangedEventArgs<bool>> IsPausedChanged;
		public event EventHandler<SettingsChangedEventArgs<int>> GlobalSwitchClickRepeatDurationChanged;
		public event EventHandler<SettingsChangedEventArgs<int>> GlobalSwitchClickPressDurationChanged;
		public event EventHandler<SettingsChangedEventArgs<bool>> PauseOnRegionUpdateChanged;
		public event EventHandler<SettingsChangedEventArgs<bool>> ContinuousDwellActivationEnabledChanged;

		/**
		 * Logs all settings configuration.
		 */
		private void LogSettings()
		{
			this.LogSetting(nameof(this.IsPaused), this.IsPaused);
			this.LogSetting(nameof(this.GlobalInteractionDwellTime), this.GlobalInteractionDwellTime);
			this.LogSetting(nameof(this.ContinuousDwellActivationEnabled), this.ContinuousDwellActivationEnabled);
			this.LogSetting(nameof(this.GlobalActivationMethod), this.GlobalActivationMethod);
			this.LogSetting(nameof(this.GlobalSwitchClickRepeatDuration), this.GlobalSwitchClickRepeatDuration);
			this.LogSetting(nameof(this.GlobalSwitchClickPressDuration), this.GlobalSwitchClickPressDuration);
			this.LogSetting(nameof(this.PauseOnRegionUpdate), this.PauseOnRegionUpdate);
		}

		/**
		 * Logs a setting.
		 *
		 * @param[in]   settingName     Name of the setting.
		 * @param[in]   settingValue    Value of the setting.
		 */
		private void LogSetting(string settingName, object settingValue)
		{
			Console.WriteLine($"Gaze Interaction Setting '{settingName}' has value '{settingValue}'");
		}

		/// <summary>
		/// The isPaused property
		/// </summary>
		public bool IsPaused
		{
			get => _isPaused;
			set
			{
				// The event fires only on an actual change, so setting the same value twice raises
				// no notification.
				if (_isPaused != value)
				{
					_isPaused = value;
					this.IsPausedChanged?.Invoke(this, new SettingsChangedEventArgs<bool>(value));
				}
			}
		}

		/// <summary>
		/// The dwell time property:  how long the user must be looking at a screen element until firing UI action
		/// </summary>
		public int GlobalInteractionDwellTime
		{
			get => _rubiconSettings.GetDwellTime();
			set
			{
				// The value is compared with the stored setting before writing, so an unchanged
				// value causes neither a write nor an event.
				if (this.GlobalInteractionDwellTime != value)
				{
					_rubiconSettings.SetDwellTime(value);
					this.GlobalInteractionDwellTimeChanged?.Invoke(this, new SettingsChangedEventArgs<int>(value));
				}
			}
		}

		/// <summary>
		/// The Continuous dwell activation enabled property
		/// </summary>
		public bool ContinuousDwellActivationEnabled
		{
			get
			{
				// NOTE: not supported
				return false;
			}
			set
			{
				// NOTE: not supported
			}
		}

		/// <summary>
		/// The GlobalActivationMethod property (Dwell or Switch)
		/// </summary>
		public ActivationMethod GlobalActivationMethod
		{
			// The app's and the library's activation methods share their names.
			get => Enum.Parse<ActivationMethod>(_rubiconSettings.GetActivationMethod().ToString());
			set
			{
				if (this.GlobalActivationMethod != value)
				{
					_rubiconSettings.SetActivationMethod(Enum.Parse<EyeTrackingActivationMethod>(value.ToString()));
					this.GlobalActivationMethodChanged?.Invoke(this, new SettingsChangedEventArgs<ActivationMethod>(value));
				}
			}
		}

		/// <summary>
		/// The GlobalSwitchClickRepeatDuration property (backed by the switch wait time setting)
		/// </summary>
		public int GlobalSwitchClickRepeatDuration
		{
			get => _rubiconSettings.GetSwitchWaitTime();
			set
			{
				if (this.GlobalSwitchClickRepeatDuration != value)
				{
					_rubiconSettings.SetSwitchWaitTime(value);
					this.GlobalSwitchClickRepeatDurationChanged?.Invoke(this, new SettingsChangedEventArgs<int>(value));
				}
			}
		}

		/// <summary>
		/// The GlobalSwitchClickPressDuration property
		/// </summary>
		/// <remarks>
		/// Not supported; always zero.
		/// </remarks>
		public int GlobalSwitchClickPressDuration
		{
			get
			{
				// The press duration is fixed at zero, and any value written to it is discarded.
				return 0;
			}
			set
			{
			}
		}

		/// <summary>
		/// The PauseOnRegionUpdate property
		/// </summary>
		public bool PauseOnRegionUpdate
		{
			get
			{
				// NOTE: not supported
				return false;
			}
			set
			{
				if (this.PauseOnRegionUpdate != value)
				{
					// NOTE: not supported
				}
			}
		}

		/// <summary>
		/// Notify library of setting changed notifications (called when the eye-tracking settings change)
		/// </summary>
		public void DoSettingsChanged()
		{
			// All four supported settings are pushed to the library unconditionally, even if only
			// one of them changed. The paused and continuous-dwell events are not raised here.
			this.GlobalInteractionDwellTimeChanged?.Invoke(this, new SettingsChangedEventArgs<int>(GlobalInteractionDwellTime));
			this.GlobalActivationMethodChanged?.Invoke(this, new SettingsChangedEventArgs<ActivationMethod>(GlobalActivationMethod));
			this.GlobalSwitchClickPressDurationChanged?.Invoke(this, new SettingsChangedEventArgs<int>(GlobalSwitchClickPressDuration));
			this.GlobalSwitchClickRepeatDurationChanged?.Invoke(this, new SettingsChangedEventArgs<int>(GlobalSwitchClickRepeatDuration));
		}
	}

	/// <summary>
	/// Win32 native method access
	/// </summary>
	class NativeMethods
	{
		/*
		 * See SDK http://msdn.microsoft.com/en-us/library/windows/desktop/dd145064%28v=vs.85%29.aspx
		 */
		[DllImport("user32.dll")]
		public static extern IntPtr MonitorFromWindow(IntPtr hwnd,
													 uint dwFlags);

		/* 
		 * See SDK http://msdn.microsoft.com/en-us/library/dd144901%28v=VS.85%29.aspx
		 */
		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern bool GetMonitorInfo(IntPtr hmonitor, [In, Out]MONITORINFOEX info);

		// See SDK http://msdn.microsoft.com/en-us/library/windows/desktop/dd145064%28v=vs.85%29.aspx
		[DllImport("User32.dll", ExactSpelling = true)]
		public static extern IntPtr MonitorFromPoint([In] POINTSTRUCT pt,
													[In] Int32 flags);

		public static uint MONITOR_DEFAULTTNULL = 0x00000000;
		public static uint MONITOR_DEFAULTTOPRIMARY = 0x00000001;
		public static uint MONITOR_DEFAULTTONEAREST = 0x00000002;
	}

	// See SDK http://msdn.microsoft.com/en-us/library/dd162897%28v=VS.85%29.aspx
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 4)]
	class MONITORINFOEX
	{
		/// <summary>
		/// cbSize must be set to the managed size of the structure before the native call. The
		/// struct is laid out in sequence so the fields line up with the native layout.
		/// </summary>
		public int cbSize = Marshal.SizeOf(typeof(MONITORINFOEX));
		public RECT rcMonitor; // monitor size
		public RECT rcWork; // work area
		public int dwFlags;
		/// <summary>
		/// The device name is fixed at 32 chars. new string(char[]) keeps any trailing null
		/// characters in the result.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public char[] szDevice = new char[32];
	}

	// See SDK http://msdn.microsoft.com/en-us/library/dd145066%28v=VS.85%29.aspx
	internal struct POINTSTRUCT
	{
		public POINTSTRUCT(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public int x;
		public int y;
	}

	/// <summary>
	/// This class handles providing feedback to the user while s/he is looking at a screen item that
	/// might be activated.
	/// </summary>
	/// <remarks>
	/// The gaze library is given one of these feedback handlers for every screen item being tracked
	/// for gaze activity.  On GazeInteractionHelper instance reset, its map of these feedback handlers
	/// is cleared entirely, see GazeInteractionHelper::ClearAll().
	/// </remarks>
	class ScreenItemGazeFeedback
		: IDisposable
		, IFeedback
	{
		private InputMethodGazeInteraction _inputMethod;
		private IScreenModelItem _parentItem;

		private readonly ILog _log;

		private const int INVALID_STARTTIME = -1;

		/// <summary>
		/// INVALID_STARTTIME marks "not focused". TickCount can itself equal -1, and a focus
		/// started at that exact tick is treated as not focused.
		/// </summary>
		private int _focusBegunTick = INVALID_STARTTIME; // 'began' if currently focused
		private int _focusDuration;
		private int _lastPendingSelectionPercentage;

		#region Constructor, Destructor, IDispose

		private ScreenItemGazeFeedback()
		{
		}

		internal ScreenItemGazeFeedback(
			InputMethodGazeInteraction inputMethod,
			IScreenModelItem parentItem,
			ILog logger)
		{
			if (inputMethod == null)
			{
				throw new ArgumentNullException(nameof(inputMethod));
			}

			if (parentItem == null)
			{
				throw new ArgumentNullException(nameof(parentItem));
			}

			_parentItem = parentItem;
			_inputMethod = inputMethod;
			_log = logger;
		}

		// IDisposable

		#region IDisposable Support

		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion

		#endregion

		#region IFeedback Interface

		/// <summary>
		/// Provides 'activation' feedback to user (when used with the dwell activation method only)
		/// </summary>
		/// <remarks>
		/// GazeInteractionLibrary will call back with this method after the elapsed dwell time.
		///
		/// In the library, the 'focus' (next method call below) was started previously to invoking
		/// this method, but the feedback effect was stopped by the GazeInteractionLibrary first.
		///
		/// Nothing is done here, since this method is not called when options other than dwell
		/// activation are used.
		/// </remarks>
		public void StartActivationFeedback()
		{
			// Atom should normally be doing some feedback that is native to it
		}

		/// <summary>
		/// Provides 'pending selection' feedback to user, to show user is focused on item that might be activated
		/// </summary>
		/// <param name="duration">Time that elapses (in milliseconds) before invoking parent/atom selection on item</param>
		/// <param name="seekTime">Time already elapsed (in milliseconds) before the current focus moment blended the feedback, ignore as it's only needed for custom feedback management</param>
		/// <remarks>
		/// NOTE: We track a timer, so client can poll us about pending selection percentage.
		///
		///	NOTE: the seekTime var is unused.
		/// </remarks>
		public void StartFocusFeedback(int duration = 0, int seekTime = 0)
		{
			// The tick and duration are stored so that UpdatePendingSelectionState can turn
			// elapsed time into a percentage on later polls.
			_focusBegunTick = Environment.TickCount;
			_focusDuration = duration;

			if (_parentItem != null)
			{
				// A null argument is passed to get the settings instance that already exists. If
				// none is returned, the code falls through to always highlighting.
				EyeTrackingSettings settings = EyeTrackingSettings.Factory(null);
				
				if (settings != null)
				{
					EyeTrackingActivationMethod method = settings.GetActivationMethod();

					// The highlight effect is limited to the dwell method, and only for the matching feedback style,
					// so as not to distract the user.

					switch (method)
					{
						case EyeTrackingActivationMethod.Dwell:
							PendingSelectionStyle styleUsed = settings.GetFeedbackStyle();

							// Do not support do highlight if style is 'None'
							// This allows user to continue to have pending selection percentage feedback
							// provided via HighlightedFillBlockItem::PendingSelectionPercentage

							if (styleUsed == PendingSelectionStyle.HighlightSingleItem)
							{
								_inputMethod.DoHighlight(_parentItem, true);
							} 

							break;
						
						case EyeTrackingActivationMethod.Switch:
							// No highlight feedback for switch activation
							break;

						// With SwitchOrDwell the highlight is shown regardless of feedback style,
						// unlike plain Dwell.
						case EyeTrackingActivationMethod.SwitchOrDwell:
							_inputMethod.DoHighlight(_parentItem, true);
							break;
					}
				}
				else
				{
					_inputMethod.DoHighlight(_parentItem, true);
				}
			}
		}

		/// <summary>
		/// Stops both 'activation' and 'pending selection' focus feedback
		/// </summary>
		public void StopFeedback()
		{
			// Resetting the start tick stops Update from computing a percentage until focus starts
			// again.
			_focusBegunTick = INVALID_STARTTIME;

			if (_parentItem != null)
			{
				// The item and the cached value are both zeroed so the 5-point throttle compares
				// against the value actually shown.
				_parentItem.PendingSelectionPercentage = 0;
				_lastPendingSelectionPercentage = 0;
				_inputMethod.DoHighlight(_parentItem, false);
			}
		}

		#endregion

		/// <summary>
		/// Provides 'pending selection' percentage feedback
		/// </summary>
		/// <remarks>
		/// The percentage is computed by polling, from the time elapsed since focus began.
		/// </remarks>
		internal void UpdatePendingSelectionState()
		{
			if (_parentItem == null)
			{
				return;
			}

			// The start tick is only set by StartFocusFeedback and reset by StopFeedback. Items
			// that are not currently focused are therefore skipped on every Update poll.
			if (_focusBegunTick == INVALID_STARTTIME)
			{
				// Not initiated via eye tracking subsystem, see StartFocusFeedback()
				return;
			}

			int pendingSelectionPercent = 0;

			// Integer subtraction before the float conversion keeps the elapsed time correct
			// across a single TickCount wrap. The result only goes negative or zero when the start
			// tick was taken from a different wrap period, or the poll lands in the same
			// millisecond. Either way the percentage is forced to zero.
			float tickElapsed = Environment.TickCount - _focusBegunTick;

			// Remaining idle can cause TickCount to wrap around to zero, we want at these moments a pending
			// selection percentage of zero

			if (tickElapsed <= 0)
			{
				pendingSelectionPercent = 0;
			}

			// If moment is between the focus start and duration,we compute percentage

			else if (tickElapsed <= _focusDuration)
			{
				// The float division keeps the fraction. For example, 750 ms elapsed of a 1500 ms
				// duration gives 750 / 1500 * 100 = 50. With a zero duration this branch is only
				// reached when tickElapsed is also zero, and the first branch has already taken
				// that case.
				pendingSelectionPercent = (int)(tickElapsed / _focusDuration * 100);
			}
			else
			{
				// At end of duration, percentage is always 100%
				pendingSelectionPercent = 100;
			}

			// Writes to the item are throttled to changes of more than 5 points, so each poll does
			// not push a repaint. Going from 0 to 5 is not pushed, but 0 to 6 is. StopFeedback
			// resets both values to 0, so the next focus starts from a matching baseline.
			if (Math.Abs(_lastPendingSelectionPercentage - pendingSelectionPercent) > 5)
			{
				_parentItem.PendingSelectionPercentage = pendingSelectionPercent;
				_lastPendingSelectionPercentage = pendingSelectionPercent;
			}

			// Once started, always remove 'highlighting' effect, colors main screen text incorrectly at this moment

			if (0 < pendingSelectionPercent && pendingSelectionPercent < 100)
			{
				if (_parentItem.Highlighted)
				{
					_parentItem.Highlighted = false;
				}
			}
		}
	}

	/// <summary>
	/// Acts as a 'screen' service for the gaze tracking library
	/// </summary>
	/// <remarks>
	/// As an audit trail note, screen size and position are determined by 3rd-party
	/// method, using Window's 'screen' class.  This class is instantiated by the
	/// InputMethodGazeInteraction::Initialize() method, which he may call when
	/// Atom loads up (each Electron process running the atom host), or
	/// when eye-tracking initiated with negotiateEyeTracking().  It determines the
	/// screen dimensions at construction, and again on helper reset.  If for some reason we ever find us
	/// need to have this changing dynamically during an eye-tracking session, we
	/// can likely enhance this logic to support that.
	/// </remarks>
	class ScreenProvider : IScreenProvider
	{
		private InputManager _inputManager;
		private RubiconScreen _screen;

		#region Constructor, Destructor and IDisposable

		private ScreenProvider()
		{
		}

		internal ScreenProvider(InputManager manager)
		{
			if (manager == null)
			{
				throw new ArgumentNullException(nameof(manager));
			}

			_inputManager = manager;

			_screen = RubiconScreen.Factory();
		}

		internal void RefreshScreen()
		{
			_screen = RubiconScreen.Factory();
		}

		~ScreenProvider()
		{
		}

		#region IDisposable Support

		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		#endregion

		#endregion

		#region interface model

		/// <summary>
		/// The screen property expected by gaze tracking library for computing its region dimensions
		/// </summary>
		public IScreen Screen => _screen;

		/// <summary>
		/// Let's library determine screen size
		/// </summary>
		public Size DisplaySize => _screen == null ? new Size(0, 0) : _screen.Bounds.Size;

		/// <summary>
		/// An event notifying a change in display settings is going to happen
		/// </summary>
		public event EventHandler DisplaySettingsChanging;

		/// <summary>
		/// An event notifying a change in display settings is complete
		/// </summary>
		public event EventHandler<ScreenChangedEventArgs> DisplaySettingsChanged;

		/// <summary>
		/// An event notifying a change in display resolution has happened
		/// </summary>
		public event EventHandler<DisplaySizeChangedEventArgs> DisplaySizeChanged;

		#endregion
	}

	/// <summary>
	/// Child screen class used with library
	/// </summary>
	/// <remarks>
	/// Defines width height of 'usable' and absolute boundaries of our 'screen'
	///
	/// NOTE: if we find need for it later, we can add fields for these values
	/// (of type 'System.Windows.Forms.Screen')
	///
	///		PrimaryMonitorSize    - Dimensions of the primary display monitor.
	///		PrimaryMonitorMaximumWindowSize - Default maximized dimensions of the primary monitor.
	///		VirtualScreen - {X=-3840 Y=-815 Width=5760 Height=1835}
	///		WorkingArea - {X=0 Y=0 Width=1920 Height=1010} : Gets the working area of the screen.
	///		BitsPerPixel - 32
	///		DeviceName - "\\.\DISPLAY3"
	///		Bounds - {X=-3840 Y=-815 Width=1920 Height=1080}
	///		Primary – Gets whether or not a particular display is the primary monitor.
	/// 
	/// </remarks>
	public class RubiconScreen : IScreen
	{
		private RubiconScreen()
		{
		}

		/// <summary>
		/// Factory method in lieu of instantiating by default constructor (which we don't want)
		/// </summary>
		/// <param name="deviceName">Identifies graphics hardware, not used to set up dimensions, but save as info</param>
		/// <param name="workingArea">Useable area, not encroached by app window borders, or other menu bars, etc.</param>
		/// <param name="bounds">Outer bounds of physical screen, not encroached by app window borders, or other menu bars, etc.</param>
		/// <returns>A RubiconScreen instance</returns>
		static internal RubiconScreen Factory(string deviceName, Rectangle workingArea, Rectangle bounds)
		{
			// Both factories funnel through here. A failed monitor lookup that leaves the RECTs
			// all zero throws ArgumentException instead of producing an empty screen.
			if (workingArea.Width <= 0 || workingArea.Height <= 0)
			{
				throw new ArgumentException("Working area width and height must be greater than zero");
			}

			if (bounds.Width <= 0 || bounds.Height <= 0)
			{
				throw new ArgumentException("Bounds width and height must be greater than zero");
			}

			return new RubiconScreen()
			{
				DeviceName = deviceName,
				WorkingArea = workingArea,
				Bounds = bounds
			};
		}

		/// <summary>
		/// Factory method for use at root of our UI (that we don't want to have a main application window handle context for)
		/// </summary>
		/// <returns>A RubiconScreen instance</returns>
		static internal RubiconScreen Factory()
		{
			MONITORINFOEX info = new MONITORINFOEX();

			// The monitor containing the point (1, 1) is chosen. The flag 0 means a point outside
			// every monitor gets a null handle, and the result of GetMonitorInfo is ignored.
			_ = NativeMethods.GetMonitorInfo(NativeMethods.MonitorFromPoint(new POINTSTRUCT(1, 1), 0), info);

			// Win32 RECTs store edges, not sizes. For example, left=-1920 and right=0 give a width
			// of 1920.
			int width = info.rcMonitor.right - info.rcMonitor.left;
			int height = info.rcMonitor.bottom - info.rcMonitor.top;

			Rectangle bounds = new Rectangle(info.rcMonitor.left, info.rcMonitor.top, width, height);

			int workWidth = info.rcWork.right - info.rcWork.left;
			int workHeight = info.rcWork.bottom - info.rcWork.top;

			Rectangle workingBounds = new Rectangle(info.rcWork.left, info.rcWork.top, workWidth, workHeight);

			return Factory(new string(info.szDevice), workingBounds, bounds);
		}

		/// <summary>
		/// Factory method that supports the use of a specific app window handle
		/// </summary>
		/// <param name="appHandle">The backing app window containing the 'screen' we want to look at</param>
		/// <returns>A RubiconScreen instance</returns>
		/// <remarks>
		/// This gaze-tracking library uses values like this to compute the area eye gazes are tracked accross.
		/// </remarks>
		static internal RubiconScreen Factory(IntPtr appHandle)
		{
			MONITORINFOEX info = new MONITORINFOEX();

			// With the nearest-monitor flag, a window that lies off every monitor still resolves
			// to a monitor.
			_ = NativeMethods.GetMonitorInfo(NativeMethods.MonitorFromWindow(appHandle, NativeMethods.MONITOR_DEFAULTTONEAREST), info);

			int width = info.rcMonitor.right - info.rcMonitor.left;
			int height = info.rcMonitor.bottom - info.rcMonitor.top;

			Rectangle bounds = new Rectangle(info.rcMonitor.left, info.rcMonitor.top, width, height);

			int workWidth = info.rcWork.right - info.rcWork.left;
			int workHeight = info.rcWork.bottom - info.rcWork.top;

			Rectangle workingBounds = new Rectangle(info.rcWork.left, info.rcWork.top, workWidth, workHeight);

			return Factory(new string(info.szDevice), workingBounds, bounds);
		}

		/// <summary>
		/// The graphics hardware associated with this screen unit
		/// </summary>
		public string DeviceName { get; private set; }

		/// <summary>
		/// The offset and dimensions of this screen's area encroached by the menu bar, or dock, or borders of other app windows (doesn't move when app windows move); 'useable area'
		/// </summary>
		public Rectangle WorkingArea { get; private set; }

		/// <summary>
		/// The offset and dimensions of this screen, both width-wise and also the global coordinates of this screen relative to a virtual screen composed of multiple screens (moves when app windows move)
		/// </summary>
		public Rectangle Bounds { get; private set; }
	}
}
