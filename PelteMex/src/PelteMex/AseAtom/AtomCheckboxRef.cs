namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a Checkbox atom.
	/// </summary>
	public class AtomCheckboxRef : AtomRef
	{
		public AtomCheckboxRef(PelteMex.Atom.Checkbox atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a Checkbox, else null.
		/// </summary>
		public static AtomCheckboxRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.Checkbox typed = atom as PelteMex.Atom.Checkbox;
			return typed == null ? null : new AtomCheckboxRef(typed);
		}
	}
}
