namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a Label atom.
	/// </summary>
	public class AtomLabelRef : AtomRef
	{
		public AtomLabelRef(PelteMex.Atom.Label atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a Label, else null.
		/// </summary>
		public static AtomLabelRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.Label typed = atom as PelteMex.Atom.Label;
			return typed == null ? null : new AtomLabelRef(typed);
		}
	}
}
