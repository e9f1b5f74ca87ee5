namespace PelteMex.AseAtom
{
	/// <summary>
	/// A script's reference to a MultipleChoiceQuestion atom.
	/// </summary>
	public class AtomMultipleChoiceQuestionRef : AtomRef
	{
		public AtomMultipleChoiceQuestionRef(PelteMex.Atom.MultipleChoiceQuestion atom)
			: base(atom)
		{
		}

		/// <summary>
		/// A reference to atom when it is a MultipleChoiceQuestion, else null.
		/// </summary>
		public static AtomMultipleChoiceQuestionRef CreateFromAtom(PelteMex.Atom.Atom atom)
		{
			PelteMex.Atom.MultipleChoiceQuestion typed = atom as PelteMex.Atom.MultipleChoiceQuestion;
			return typed == null ? null : new AtomMultipleChoiceQuestionRef(typed);
		}
	}
}
