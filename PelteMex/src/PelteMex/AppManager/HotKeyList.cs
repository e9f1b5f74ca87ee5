/*
 * Keeps a list of hot keys and finds one from a key event, a mouse event, a key and modifier pair,
 * or a system button. Each lookup walks the list in insertion order and returns the first match,
 * or null when none match, so an earlier entry hides any later one that would also match. Mouse
 * buttons are first turned into key codes, so they follow the same matching rule as keys.
 */
using System.Collections.Generic;

using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AppManager
{
  public class HotKeyList : List<HotKey>
	{
		#region Private Methods

		/// <summary>
		/// Maps a button only by exact equality, so any value not listed, a combination of buttons
		/// included, gives Keys.None.
		/// </summary>
		private PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys KeyFromMouseButton(PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons buttons)
		{
			if (buttons == PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Left)
				return PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.LButton;
			else if (buttons == PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Right)
				return PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.RButton;
			else if (buttons == PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Middle)
				return PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.MButton;
			else if (buttons == PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.XButton1)
				return PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.XButton1;
			else if (buttons == PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.XButton2)
				return PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.XButton2;

			return PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.None;
		}

		#endregion

		#region Public Methods

		public HotKey Add(PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys keyCode, PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys modifiers, SysButton sysBtn)
		{
			this.Add(new HotKey(keyCode, modifiers, sysBtn));
			// The new hot key was appended last, so the final element is the one just created.
			return (HotKey)this[Count - 1];
		}

		public HotKey Find(PelteMex.AtlasCore.Base.Input.KeyEventArgs e)
		{
			for (int lcv = 0; lcv < Count; lcv++)
			{
				HotKey hk = (HotKey)this[lcv];
				// Every modifier of the hot key must be held, and extra held modifiers still
				// match: a hot key with Control and an event with Control|Shift give
				// (Control|Shift) & Control == Control, a match.
				if ((e.KeyCode == hk.KeyCode) && (e.Modifiers & hk.Modifiers) == hk.Modifiers)
					return hk;  
			}
			return null;
		}

		public HotKey Find(PelteMex.AtlasCore.Base.Input.MouseEventArgs e)
		{
			PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys keyCode = KeyFromMouseButton(e.Button);
			// With no modifiers held, only hot keys whose Modifiers are None pass the mask test
			// below.
			PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys modifiers = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.None;

			for (int lcv = 0; lcv < Count; lcv++)
			{
				HotKey hk = (HotKey)this[lcv];
				if ((keyCode == hk.KeyCode) && (modifiers & hk.Modifiers) == hk.Modifiers)
					return hk;  
			}
			return null;
		}
  
		public HotKey Find(PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys keyCode, PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys modifiers)
		{
			for (int lcv = 0; lcv < Count; lcv++)
			{
				HotKey hk = (HotKey)this[lcv];
				if ((keyCode == hk.KeyCode) && (modifiers & hk.Modifiers) == hk.Modifiers)
					return hk;  
			}
			return null;
		}

		public HotKey Find(SysButton sysBtn)
		{
			for (int lcv = 0; lcv < Count; lcv++)
			{
				HotKey hk = (HotKey)this[lcv];
				if (sysBtn == hk.SysBtn)
					return hk;  
			}
			return null;
		}

		#endregion
	}
}
