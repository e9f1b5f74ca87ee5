namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a SmartSym atom.
	/// </summary>
	public class AtomSymbolRef : AtomRef
	{
		public AtomSymbolRef(PelteMex.Atom.SmartSym atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a SmartSym, else null.
		/// </summary>
		public static AtomSymbolRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.SmartSym typed = atom as PelteMex.Atom.SmartSym;
			return typed == null ? null : new AtomSymbolRef(typed);
		}
	}
}
