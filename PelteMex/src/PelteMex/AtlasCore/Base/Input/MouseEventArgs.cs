/*
 * Carries a mouse event's button, click count, position and delta, all fixed at construction.
 */
using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AtlasCore.Base.Input
{
	public class MouseEventArgs : EventArgs
	{
		public MouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
		{
			Button = button;
			Clicks = clicks;
			X = x;
			Y = y;
			Delta = delta;
		}

		public MouseButtons Button { get; }

		public int Clicks { get; }

		public int X { get; }

		public int Y { get; }

		public int Delta { get; }

		/// <summary>
		/// Built from X and Y on each read, so it always matches them.
		/// </summary>
		public Point Location
		{
			get
			{
				return new Point(X, Y);
			}
		}
	}
}
