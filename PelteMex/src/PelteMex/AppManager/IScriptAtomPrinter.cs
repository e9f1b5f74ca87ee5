namespace PelteMex.AppManager
{
	/// <summary>
	/// Prints atoms for the script engine; the host registers the implementation with
	/// ScriptAtomPrinterFactory.
	/// </summary>
	public interface IScriptAtomPrinter
	{
	}
}
