using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

using PelteMex.AtlasCore.Base.Input;
using PelteMex.LWData;

namespace PelteMex.Atom
{
	/// <summary>
	/// A way of selecting atoms other than pointing at them directly (scanning, say). It keeps a
	/// screen model of the atoms that can be selected under its target, highlights them, and hands
	/// a selection to the input handler as a press and release at the item's centre. The host feeds
	/// it switch presses and regular updates.
	/// </summary>
	public abstract class InputMethod : InputHandler, IDisposable
	{
		protected MainWindow _mainWindow;
		protected InputMethodType _type;
		protected ScreenModelFlags _modelFlags = ScreenModelFlags.Selectable;
		protected readonly List<IScreenModelItem> _screenModel = new List<IScreenModelItem>();
		protected readonly object _screenModelLock = new object();
		protected HighlightInfo _highlightInfo = new HighlightInfo(HighlightStyle.Outline, Color.Yellow);
		protected string METHODNAME = "InputMethod";

		// Names of the settings that hold the keys acting as switches 1 and 2.
		protected const string SETTING_SWITCH1KEY = "Switch1Key";
		protected const string SETTING_SWITCH2KEY = "Switch2Key";

		// Names of the settings that hold the highlight's style and color.
		protected string Setting_HighlightStyle;
		protected string Setting_HighlightColor;

		private readonly List<IScreenModelItem> _injected = new List<IScreenModelItem>();

		protected InputMethod(IInputHandler inputHandler, Atom atom)
		{
			SetTarget(inputHandler, atom);
		}

		/// <summary>
		/// The input method for type, or null where atoms are pointed at directly.
		/// </summary>
		public static InputMethod Factory(InputMethodType type, IInputHandler inputHandler, MainWindow mainWindow)
		{
			switch (type)
			{
				case InputMethodType.Scanning:
					return new InputMethodScanning(inputHandler, mainWindow);
				case InputMethodType.EyeTracking:
					return new InputMethodGazeInteraction(inputHandler, mainWindow);
				default:
					return null;
			}
		}

		public InputMethodType Type
		{
			get { return _type; }
		}

		public bool IsSuspended { get; private set; }

		/// <summary>
		/// The style and color items are highlighted with.
		/// </summary>
		public HighlightInfo HighlightInfo
		{
			get { return _highlightInfo; }
		}

		/// <summary>
		/// While true, the injected items are the whole screen model.
		/// </summary>
		public bool IsVirtualScreenModelModal { get; set; }

		/// <summary>
		/// Whether highlights follow the model as it is rebuilt; off while a scan step moves them itself.
		/// </summary>
		protected bool AutoUpdateHighlight { get; set; } = true;

		public override void SetTarget(IInputHandler inputHandler, Atom atom)
		{
			base.SetTarget(inputHandler, atom);
			_mainWindow = atom?.MainWindow;
		}

		/// <summary>
		/// Takes down the highlights and the screen model when the host replaces this method.
		/// </summary>
		public virtual void Dispose()
		{
			UnhighlightAll();
			ClearScreenModel();
		}

		public void Reset()
		{
			Reset(_modelFlags);
		}

		public virtual void Reset(ScreenModelFlags flags)
		{
			_modelFlags = flags;
			UnhighlightAll();
			ClearScreenModel();
		}

		public void Suspend()
		{
			IsSuspended = true;
			UnhighlightAll();
		}

		public void Resume(bool rebuild)
		{
			IsSuspended = false;
			if (rebuild)
			{
				Reset();
			}
		}

		/// <summary>
		/// Called by the host on its timer; does nothing while suspended.
		/// </summary>
		public void Update()
		{
			if (!IsSuspended)
			{
				OnUpdate();
			}
		}

		protected virtual void OnUpdate()
		{
		}

		public virtual void ReloadSettings()
		{
			if (Setting_HighlightStyle != null)
			{
				_highlightInfo.Style = LWDataManager.Settings.GetEnum(Setting_HighlightStyle, HighlightStyle.Outline);
			}
			if (Setting_HighlightColor != null)
			{
				_highlightInfo.Color = Color.FromArgb(LWDataManager.Settings.GetInteger(Setting_HighlightColor, Color.Yellow.ToArgb()));
			}
		}

		public override void OnSysButtonDown(SysButton eBtn)
		{
		}

		public override void OnSysButtonUp(SysButton eBtn)
		{
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
		}

		/// <summary>
		/// Passes a selection on to the input handler.
		/// </summary>
		public override void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
		{
			(_inputHandler ?? _mainWindow)?.OnSelect(type, selected, id, e);
		}

		/// <summary>
		/// Selects item: a press and a release at e's point, or the item's own action when injected.
		/// </summary>
		public void DoSelection(IScreenModelItem item, MouseEventArgs e)
		{
			if (item == null)
			{
				return;
			}
			if (item.IsInjected)
			{
				item.DoExternalSelection();
				return;
			}
			OnSelect(OnSelectType.Down, item.TargetAtom, item.Identifier, e);
			OnSelect(OnSelectType.Up, item.TargetAtom, item.Identifier, e);
		}

		public void DoHighlight(IScreenModelItem item, bool highlight)
		{
			HighlightItem(item, highlight, true);
		}

		/// <summary>
		/// Turns item's highlight on or off, and lets its atom know (running its highlight script
		/// when doHighlightEvent is set).
		/// </summary>
		protected virtual void HighlightItem(IScreenModelItem item, bool highlight, bool doHighlightEvent, bool isZoomed = false, bool suppressAudioCue = false)
		{
			if (item == null)
			{
				return;
			}
			item.Zoomed = isZoomed;
			// A subclass may have turned it on or off already; the screen is told once.
			if (item.Highlighted != highlight)
			{
				item.Highlighted = highlight;
			}
			if (doHighlightEvent && item.TargetAtom != null)
			{
				item.TargetAtom.OnHighlight(highlight, false, item, suppressAudioCue);
			}
		}

		protected void UnhighlightAll()
		{
			lock (_screenModelLock)
			{
				foreach (IScreenModelItem item in _screenModel)
				{
					if (item.Highlighted)
					{
						HighlightItem(item, false, false);
					}
				}
			}
		}

		protected void ClearScreenModel()
		{
			lock (_screenModelLock)
			{
				_screenModel.Clear();
			}
		}

		/// <summary>
		/// Builds the screen model again from the atoms under topAtom that flags allow, followed by the
		/// injected items (or only those, while they are modal).
		/// </summary>
		protected void RebuildScreenModel(Atom topAtom, bool includeAllChildren, ScreenModelFlags flags)
		{
			if (!includeAllChildren)
			{
				flags |= ScreenModelFlags.GroupScan;
			}
			lock (_screenModelLock)
			{
				_screenModel.Clear();
				if (!IsVirtualScreenModelModal && topAtom != null)
				{
					topAtom.AddToScreenModel(topAtom, _screenModel, new List<Atom>(), Capability.None, flags, null);
				}
				_screenModel.AddRange(_injected);
			}
		}

		public void InjectScreenModelItem(IScreenModelItem item)
		{
			_injected.Add(item);
		}

		public void RemoveInjectedScreenModelItem(IScreenModelItem item)
		{
			_injected.Remove(item);
		}

		public void ClearInjectedScreenModel()
		{
			_injected.Clear();
		}

		protected void UpdateScreen()
		{
			_mainWindow?.MainWindowHost?.Update();
		}

		protected void Log(string message)
		{
			Debug.WriteLine(METHODNAME + ": " + message);
		}
	}
}
