namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a Button atom.
	/// </summary>
	public class AtomButtonRef : AtomRef
	{
		public AtomButtonRef(PelteMex.Atom.Button atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a Button, else null.
		/// </summary>
		public static AtomButtonRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.Button typed = atom as PelteMex.Atom.Button;
			return typed == null ? null : new AtomButtonRef(typed);
		}
	}
}
