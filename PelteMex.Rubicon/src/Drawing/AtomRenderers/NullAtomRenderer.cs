using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
	/// <summary>
	/// Atom.Draw() no longer does any paint at all.  Usually unnecessary
	/// as most atoms don't need one.  However, there are odd cases like
	/// MessageWindow, which MainWindow needs to access information from
	/// before the draw is actually complete.  To simplify Painter, it
	/// makes all Atoms virtual.
	/// </summary>
	internal class NullAtomRenderer : AtomRendererBase<PelteMex.Atom.Atom>
	{
		#region Fields

		private readonly PelteMex.Atom.Atom _atom;

		#endregion

		#region Constructor

		public NullAtomRenderer(PelteMex.Atom.Atom atom) : base(atom)
		{
			_atom = atom;
		}

		#endregion

		#region Methods

		public override PelteMex.Atom.Atom.DrawResult Draw(AtomDC dc)
		{
			return PelteMex.Atom.Atom.DrawResult.Done;
		}

		protected override void OnDraw(AtomDC dc)
		{
			return;
		}

		#endregion
	}
}
