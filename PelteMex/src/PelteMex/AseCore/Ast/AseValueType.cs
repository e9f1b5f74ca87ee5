/*
 * Types a script value can have; STRING and INTEGER are aliases of Text and Number.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AseValueType
	{
		Object,
		Text,
		Number,
		Boolean,
		List,
		Table,
		Symbol,
		Audio,
		Video,
		Font,
		Color,
		Size,
		Position,
		Rectangle,
		DateTime,
		DropList,
		XmlNode,
		STRING = Text,
		INTEGER = Number
	}
}
