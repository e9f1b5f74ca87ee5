/*
 * Drag-and-drop effect bits; All is Scroll, Copy and Move (0x80000003), without Link.
 */
using System;

namespace PelteMex.AtlasCore.Base.Input
{
	[Flags]
	public enum DragDropEffects
	{
		Scroll = -2147483648,
		All = -2147483645,
		None = 0,
		Copy = 1,
		Move = 2,
		Link = 4		
	}
}
