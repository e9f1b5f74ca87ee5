namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a GroupBox atom.
	/// </summary>
	public class AtomGroupBoxRef : AtomRef
	{
		public AtomGroupBoxRef(PelteMex.Atom.GroupBox atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a GroupBox, else null.
		/// </summary>
		public static AtomGroupBoxRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.GroupBox typed = atom as PelteMex.Atom.GroupBox;
			return typed == null ? null : new AtomGroupBoxRef(typed);
		}
	}
}
