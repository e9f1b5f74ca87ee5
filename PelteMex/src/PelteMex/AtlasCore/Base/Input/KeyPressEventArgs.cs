/*
 * Carries one typed character; handlers can change both KeyChar and Handled.
 */
using System;

namespace PelteMex.AtlasCore.Base.Input
{
	public class KeyPressEventArgs : EventArgs
	{
		public KeyPressEventArgs(char keyChar) => KeyChar = keyChar;

		public char KeyChar { get; set; }
		public bool Handled { get; set; }
	}
}
