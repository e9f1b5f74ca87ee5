using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AppManager
{
	/// <summary>
	/// A key, with its modifiers, bound to a system button.
	/// </summary>
	public class HotKey
	{
		public HotKey(Keys keyCode, Keys modifiers, SysButton sysBtn)
		{
			KeyCode = keyCode;
			Modifiers = modifiers;
			SysBtn = sysBtn;
		}

		public Keys KeyCode { get; }
		public Keys Modifiers { get; }
		public SysButton SysBtn { get; }
	}
}
