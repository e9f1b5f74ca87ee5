namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a Line atom.
	/// </summary>
	public class AtomLineRef : AtomRef
	{
		public AtomLineRef(PelteMex.Atom.Line atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a Line, else null.
		/// </summary>
		public static AtomLineRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.Line typed = atom as PelteMex.Atom.Line;
			return typed == null ? null : new AtomLineRef(typed);
		}
	}
}
