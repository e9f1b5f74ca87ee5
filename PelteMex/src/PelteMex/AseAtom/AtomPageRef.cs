namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a Page atom.
	/// </summary>
	public class AtomPageRef : AtomRef
	{
		public AtomPageRef(PelteMex.Atom.Page atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a Page, else null.
		/// </summary>
		public static AtomPageRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.Page typed = atom as PelteMex.Atom.Page;
			return typed == null ? null : new AtomPageRef(typed);
		}
	}
}
