/*
 * Carries a key event's code, data, modifiers and value plus Alt, Control and Shift flags; Handled
 * and SuppressKeyPress are the only members that can change.
 */
using System;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AtlasCore.Base.Input
{
	public class KeyEventArgs : EventArgs
	{
		/// <summary>
		/// The parameter order is control, alt, shift; the flags are stored as passed, not derived
		/// from modifiers.
		/// </summary>
		public KeyEventArgs(Keys keyData, Keys keyCode, Keys modifiers, int keyValue, bool control, bool alt, bool shift)
		{
			KeyData = keyData;
			KeyCode = keyCode;
			Modifiers = modifiers;
			KeyValue = keyValue;
			Alt = alt;
			Control = control;
			Shift = shift;
		}

		public bool Alt { get; }
		public bool Control { get; }
		public bool Handled { get; set; }
		public Keys KeyCode { get; }
		public int KeyValue { get; }
		public Keys KeyData { get; }
		public Keys Modifiers { get; }
		public virtual bool Shift { get; }
		public bool SuppressKeyPress { get; set; }
	}
}
