using System;

namespace PelteMex.Atom
{
	/// <summary>
	/// Tells the host to show a message window's symbol pop-up, or to hide it when smartSym is null.
	/// </summary>
	public class SymbolWindowEventArgs : EventArgs
	{
		public string atomId;
		public SmartSym smartSym;
	}
}
