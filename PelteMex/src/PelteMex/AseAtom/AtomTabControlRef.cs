namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a TabControl atom.
	/// </summary>
	public class AtomTabControlRef : AtomRef
	{
		public AtomTabControlRef(PelteMex.Atom.TabControl atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a TabControl, else null.
		/// </summary>
		public static AtomTabControlRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.TabControl typed = atom as PelteMex.Atom.TabControl;
			return typed == null ? null : new AtomTabControlRef(typed);
		}
	}
}
