using System;

namespace PelteMex.AtlasCore.Base.RubiconRefactorInterfaces
{
	/// <summary>
	/// Values match the Windows Forms mouse bits, keeping casts between the two types lossless.
	/// </summary>
	[Flags]
	public enum MouseButtons
	{
		None = 0,
		/// <summary>
		/// The left mouse button was pressed.
		/// </summary>
		Left = 0x100000,
		/// <summary>
		/// The right mouse button was pressed.
		/// </summary>
		Right = 0x200000,
		/// <summary>
		/// The middle mouse button was pressed.
		/// </summary>
		Middle = 0x400000,
		/// <summary>
		/// The first XButton was pressed.
		/// </summary>
		XButton1 = 0x800000,
		/// <summary>
		/// The second XButton was pressed.
		/// </summary>
		XButton2 = 0x1000000
	}
}
