namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a MessageWindow atom.
	/// </summary>
	public class AtomMessageWindowRef : AtomRef
	{
		public AtomMessageWindowRef(PelteMex.Atom.MessageWindow atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a MessageWindow, else null.
		/// </summary>
		public static AtomMessageWindowRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.MessageWindow typed = atom as PelteMex.Atom.MessageWindow;
			return typed == null ? null : new AtomMessageWindowRef(typed);
		}
	}
}
