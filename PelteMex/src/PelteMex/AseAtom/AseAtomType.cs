/*
 * Kinds of screen object an atom can be, with Unknown at the default value 0.
 */
namespace PelteMex.AseAtom
{
	public enum AseAtomType
	{
		Unknown,
		Button,
		GroupBox,
		Label,
		Line,
		MessageWindow,
		Page,
		Popup,
		Symbol,
		TabControl,
		Video,
		VocabularyListBox,
		MultipleChoiceQuestion,
		Checkbox
	}
}
