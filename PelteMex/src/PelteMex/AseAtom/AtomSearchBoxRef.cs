namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a TextBox atom.
	/// </summary>
	public class AtomSearchBoxRef : AtomRef
	{
		public AtomSearchBoxRef(PelteMex.Atom.TextBox atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a TextBox, else null.
		/// </summary>
		public static AtomSearchBoxRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.TextBox typed = atom as PelteMex.Atom.TextBox;
			return typed == null ? null : new AtomSearchBoxRef(typed);
		}
	}
}
