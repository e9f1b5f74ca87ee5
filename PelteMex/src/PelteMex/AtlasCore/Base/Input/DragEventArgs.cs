/*
 * Carries one drag-and-drop step: the data, the key state, X and Y, and the allowed effect. Only
 * Effect can be changed after construction, so handlers can set it.
 */
using PelteMex.LWData;
using System;

namespace PelteMex.AtlasCore.Base.Input
{
	public class DragEventArgs : EventArgs
	{
		public DragEventArgs(IDataObjectHelper data, int keyState, int x, int y, DragDropEffects allowedEffect, DragDropEffects effect)
		{
			Data = data;
			KeyState = keyState;
			X = x;
			Y = y;
			AllowedEffect = allowedEffect;
			Effect = effect;
		}

		public IDataObjectHelper Data { get; }
		public int KeyState { get; }
		public int X { get; }
		public int Y { get; }
		public DragDropEffects AllowedEffect { get; }
		public DragDropEffects Effect { get; set; }
	}
}
