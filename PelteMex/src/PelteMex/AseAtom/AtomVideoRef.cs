namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a Video atom.
	/// </summary>
	public class AtomVideoRef : AtomRef
	{
		public AtomVideoRef(PelteMex.Atom.Video atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a Video, else null.
		/// </summary>
		public static AtomVideoRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.Video typed = atom as PelteMex.Atom.Video;
			return typed == null ? null : new AtomVideoRef(typed);
		}
	}
}
