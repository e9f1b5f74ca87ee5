/*
 * Options for XML node operations: what a delete removes, where an insert goes, and where a sort
 * puts nodes with no sort result.
 */
namespace PelteMex.AseCore.Engine
{
	public enum XmlNodeDeleteMethod
	{
		DeleteNode,
		DeleteChildren,
		DeleteAttributes,
		DeleteChildrenAndAttributes
	}

	public enum XmlNodeInsertMethod
	{
		InsertBefore,
		InsertAfter,
		AppendChild,
		PrependChild,
		ReplaceNode
	}

	public enum XmlSortNoResultBehavior
	{
		PlaceAtBeginning,
		PlaceAtEnd,
		Delete,
	}
}
