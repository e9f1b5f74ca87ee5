namespace Common.Base.XMLParsing
{
	/// <summary>
	/// Marks an object that reads and writes itself as XML.
	/// </summary>
	public interface IXmlSerializable
	{
	}
}
