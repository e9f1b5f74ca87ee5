/*
 * A disposable shape for drawing, exposing its draw type.
 */
using System;


namespace PelteMex.Atom
{
	public interface IDrawShape : IDisposable
	{
		ShapeDrawType Type
		{
			get;			
		}
	}
}
