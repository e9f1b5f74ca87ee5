/*
 * Acts as the single process-wide input hub. It holds an application input interface, built lazily
 * around a virtual main window host, and an optional current interface that overrides it. It keeps
 * a registry of injected virtual screen model items and re-injects them into whichever input
 * method is active whenever the interface or input method changes. It also stores scan menu items
 * keyed by action, raises scan menu events, tracks window bounds, client offset and scale, and
 * exposes the eye-tracking settings.
 */
using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Input.DragHandlers;
using PelteMex.Rubicon.Rubicon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelteMex.Rubicon.Input
{
	[RubiconObjectProxyable]
	public sealed class InputManager : IInputCommander, IDisposable
	{
		/// <summary>
		/// Created once by the static constructor; the private constructor prevents other
		/// instances.
		/// </summary>
		private static readonly InputManager instance;
		private IInputInterface _currentInterface;
        private IInputInterface _appInterface;
        private VirtualMainWindowHost _virtualMainWindowHost;
        private bool _isVirtualScreenModelModal=false;

		static InputManager()
		{
			instance = new InputManager();
		}

		/// <summary>
		/// Initialization only succeeds if AppMngr has already been set; otherwise it is retried on
		/// each InputInterface access.
		/// </summary>
		private InputManager()
		{
			TryInitialization();
		}

		public static InputManager Instance => instance;

		/// <summary>
		/// Must be set before the application interface can be created.
		/// </summary>
		public static AppMngr AppMngr { get; set; }

        public IInputInterface GetInputInterface()
        {
            return InputInterface;
        }

        internal IInputInterface InputInterface
        {
            // Retries lazy initialization first, then prefers the current interface and falls back
            // to the application interface. The result is null only while neither exists.
            get
            {
                TryInitialization();
                return _currentInterface ?? _appInterface;
            }
            // Assigning null reverts reads to the application interface. A non-null value is
            // subscribed to and has the stored virtual items injected before InputInterfaceChanged
            // fires.
            set
            {
                _currentInterface = value;
                if (_currentInterface != null)
                {
                    _currentInterface.InputMethodChanged += HandleInputMethodChanged;
                    ReloadInjectedScreenModelItems();
                }
                InputInterfaceChanged?.Invoke();
            }
        }

        public void Dispose()
        {
        }

        public void SysButtonDown(SysButton e)
        {
            this.InputInterface?.SysButtonDown(e);
        }

        public void SysButtonUp(SysButton e)
        {
            this.InputInterface?.SysButtonUp(e);
        }

        public string GetDeviceSwitch1Key()
        {
            return PelteMex.AtlasCore.NetStandard.Platform.BRITEZAPlatformIntegration.Service.Switch1Hotkey.ToString();
        }

	    public string GetDeviceSwitch2Key()
	    {
	        return PelteMex.AtlasCore.NetStandard.Platform.BRITEZAPlatformIntegration.Service.Switch2Hotkey.ToString();
	    }

        public void ReloadInjectedScreenModelItems()
        {
            // Clears the active input method's injected items, reapplies the stored modality and
            // injects every stored item again, so the dictionary decides what the method ends up
            // with.
            if ( this.InputInterface != null && this.InputInterface.CurrentInputMethod != null )
            {
                this.InputInterface?.CurrentInputMethod.ClearInjectedScreenModel();
                this.InputInterface.CurrentInputMethod.IsVirtualScreenModelModal = _isVirtualScreenModelModal;

                foreach (VirtualScreenModelItem item in _virtualScreenItems.Values)
                {
                    this.InputInterface.CurrentInputMethod.InjectScreenModelItem(item);
                }
            }
        }

        /// <summary>
        /// Empties both the active input method and the stored registry, so a later reload injects
        /// nothing.
        /// </summary>
        public void ClearInjectedScreenModel()
        {
            this.InputInterface?.CurrentInputMethod?.ClearInjectedScreenModel();
            _virtualScreenItems.Clear();
        }

        public VirtualScreenModelItem AddInjectedScreenModelItem(int x, int y, int width, int height, string externalId, string audioCue)
        {
            Rectangle rect = new Rectangle(x, y, width, height);

            // Updating an existing ScreenModelItem:
            if (_virtualScreenItems.ContainsKey(externalId))
            {
                // An existing id keeps its object; only its box and audio cue change, and it is
                // not injected again.
                VirtualScreenModelItem existingItem = _virtualScreenItems[externalId] as VirtualScreenModelItem;
                existingItem.BoundingBox = rect;
                existingItem.AudioCue = audioCue;
                return existingItem;
            }

            // Creating a new screenmodelitem.
            VirtualScreenModelItem item = CreateInjectedScreenModelItem(x, y, width, height, externalId, audioCue);
            // Add cannot hit a duplicate here because the key was checked above. The new item is
            // stored before injection so that a later reload includes it.
            _virtualScreenItems.Add(externalId, item);
            this.InputInterface?.CurrentInputMethod?.InjectScreenModelItem(item);
            return item;
        }

        private VirtualScreenModelItem CreateInjectedScreenModelItem(int x, int y, int width, int height, string externalId, string audioCue)
        {
            Rectangle rect = new Rectangle(x, y, width, height);

            // Environment.TickCount is passed at creation, and every injected item is flagged as a
            // window widget.
            VirtualScreenModelItem item = new VirtualScreenModelItem(rect, Environment.TickCount, externalId, audioCue, ScreenModelItemFlags.IsWindowWidget);
            return item;
        }

        public void RemoveInjectedScreenModelItem(string externalId)
        {
            VirtualScreenModelItem item;
            // The item is removed from both interfaces' input methods because it may have been
            // injected into either one; unknown ids are ignored.
            if (_virtualScreenItems.TryGetValue(externalId, out item))
            {
                _appInterface?.CurrentInputMethod?.RemoveInjectedScreenModelItem(item);
                _currentInterface?.CurrentInputMethod?.RemoveInjectedScreenModelItem(item);
                _virtualScreenItems.Remove(item.ExternalId);
            }
        }

        public void SetVirtualScreenModelModality(bool isModal)
        {
            // Stored first so that a later reload reapplies it even if no input method is active
            // now.
            _isVirtualScreenModelModal = isModal;
            if (this.InputInterface != null && this.InputInterface.CurrentInputMethod != null)
            {
                this.InputInterface.CurrentInputMethod.IsVirtualScreenModelModal = isModal;
            }
        }

        #region Helpers
        /// <summary>
        /// Succeeds at most once: it returns early once the virtual host exists or while AppMngr is
        /// unset. The application interface gets fresh trackers and no drag item handlers.
        /// </summary>
        private void TryInitialization()
        {
            if (_virtualMainWindowHost != null)
            {
                return;
            }

            if (AppMngr == null)
            {
                return;
            }

            _virtualMainWindowHost = new VirtualMainWindowHost(AppMngr);
            _appInterface = new InputInterface(_virtualMainWindowHost, new KeyboardStateTracker(), new MouseStateTracker(), Array.Empty<IDragItemHandler>());

            _appInterface.InputMethodChanged += HandleInputMethodChanged;
        }

        private void HandleInputMethodChanged(InputMethod method)
        {
            // A null method is ignored; any other change re-injects the stored items into the new
            // method.
            if (method != null)
            {
                ReloadInjectedScreenModelItems();
            }
        }
        #endregion

        #region Scan Menu
        public event ShowScanMenuHandler ShowScanMenu;
		public event InputInterfaceChangedHandler InputInterfaceChanged;

		private Dictionary<string, VirtualScreenModelItem> _virtualScreenItems = new Dictionary<string, VirtualScreenModelItem>();
		private Dictionary<InputMethodScanning.ScanAction, VirtualScreenModelItem> _scanMenuItems = new Dictionary<InputMethodScanning.ScanAction, VirtualScreenModelItem>();

        public event Action<InputMethodScanning.ScanAction> OnScanMenuAction;

		/// <summary>
		/// Registers/Updates a scan menu item given the action and a bounding box and audio cue.
		/// </summary>
		/// <returns>Virtual Atom Item</returns>
		public VirtualScreenModelItem RegisterScanMenuItem(InputMethodScanning.ScanAction action, int x, int y, int width, int height, string externalId, string audioCue)
		{
			// A new item is created on every call and replaces any earlier one for the same
			// action. Scan menu items are not injected into the input method.
			VirtualScreenModelItem scanMenuItem = CreateInjectedScreenModelItem(x, y, width, height, externalId, audioCue);
			
			if (_scanMenuItems.ContainsKey(action))
			{
				_scanMenuItems[action] = scanMenuItem;
			}
			else
			{
				_scanMenuItems.Add(action, scanMenuItem);
			}

			return scanMenuItem;
		}

		/// <summary>
		/// Gets the screen model item given a action that was previously registered by
		/// RegisterScanMenuItem
		/// </summary>
		/// <returns>Virtual Atom Item</returns>
		public VirtualScreenModelItem GetScanMenuItem(InputMethodScanning.ScanAction scanAction)
		{
			if (_scanMenuItems.ContainsKey(scanAction))
			{
				return _scanMenuItems[scanAction];
			}

			// Returns null for an action that was never registered.
			return null;
		}

		/// <summary>
		/// Asks the scan menu handlers to show the scan menu at the given position,
		/// with the back, reset and cancel options as requested.
		/// </summary>
		public void ToggleScanMenu(bool showBack, bool showReset, bool showCancel, int xPos, int yPos)
		{
			// Does nothing when no handler is subscribed.
			if (ShowScanMenu != null)
			{
				ShowScanMenu(showBack, showReset, showCancel, xPos, yPos);
			}
		}

        public void DoScanMenuBack()
        {
            // Back maps to the Up scan action.
            OnScanMenuAction?.Invoke(InputMethodScanning.ScanAction.Up);
        }

        public void DoScanMenuReset()
        {
            OnScanMenuAction?.Invoke(InputMethodScanning.ScanAction.Reset);
        }

        public void DoScanMenuCancel()
        {
            OnScanMenuAction?.Invoke(InputMethodScanning.ScanAction.Cancel);
        }

		#endregion
		#region Layout and Scaling
		private Rectangle _bounds = new Rectangle(0, 0, 0, 0);
		private Size _Screen = new Size(0, 0);
		private double _Scale = 1;
		private Point _clientOffset = new Point(0, 0);

        public void SetWindowLayout(int width, int height, int xPos, int yPos)
        {
            // Location and size are compared separately, so moving from (0,0) to (10,0) at the
            // same size raises only OnPositionChanged. The first call, starting from the empty
            // bounds, raises whichever parts differ from zero.
            Rectangle oldBounds = _bounds;
            _bounds = new Rectangle(xPos, yPos, width, height);
            if (!oldBounds.Location.Equals(_bounds.Location))
            {
                OnPositionChanged?.Invoke(this, EventArgs.Empty);
            }

            if (!oldBounds.Size.Equals(_bounds.Size))
            {
                OnSizeChanged?.Invoke(this, EventArgs.Empty);
            }

            // Update the virtual main window host with any sizes/location so that the input code that
            // converts from pixels to DIUs can adapt
            if (_virtualMainWindowHost != null)
            {
                // Only the size is passed to the virtual host, and its drawing is suspended during
                // the change.
                using (_virtualMainWindowHost.MainWindow.DoSuspendDrawing(true))
                {
                    _virtualMainWindowHost.OnSizeChange(new Size(width, height));
                }
            }
        }

		/// <summary>
		/// Sets the client offset used for input conversion.
		/// </summary>
		public void SetClientOffset(int menubarWidth, int titlebarHeight)
		{
			// Mutates the field in place; ClientOffset returns a copy because Point is a value
			// type.
			_clientOffset.X = menubarWidth;
			_clientOffset.Y = titlebarHeight;
		}

		public double AtomScaleFactor => _Scale;

        public void SetAtomScaleFactor(double scale)
		{
			_Scale = scale;
		}

		public Point ClientOffset => _clientOffset;

        public Rectangle Bounds => _bounds;

        public Size ScreenSize => _Screen;

		#endregion

		#region OnSizeChanged and OnPositionChanged

		public event EventHandler OnSizeChanged;
		public event EventHandler OnPositionChanged;
		#endregion

        #region EyeTracker

        public bool HasEyeTracker()
        {
            // A new helper is requested on each call, and a missing helper counts as no eye
            // tracker.
            IGazeInteractionHelper eyeTrackingHelper = GazeInteractionHelperFactory.Create();
            return (eyeTrackingHelper != null && eyeTrackingHelper.EyeTrackingAvailable);
        }

		public EyeTrackingSettings EyeTrackingSettings()
		{
			// Returns the shared settings instance; the store argument only matters if this is the
			// first request.
			return PelteMex.Rubicon.Input.EyeTrackingSettings.Factory(PelteMex.LWData.LWDataManager.Settings);
		}
		#endregion

	    public void ReloadSettings()
	    {
	        // Both interfaces reload, since the application one stays alive while a current
	        // interface overrides it.
	        _appInterface?.CurrentInputMethod?.ReloadSettings();
	        _currentInterface?.CurrentInputMethod?.ReloadSettings();
	    }

        public void SetVirtualWindowInputMethod(InputMethodType inputType)
        {
            // Ignored until initialization has created the virtual host.
            if (_virtualMainWindowHost == null)
            {
                return;
            }
            _virtualMainWindowHost.InputType = inputType;
        }
    }
}
