using PelteMex.Core;

namespace PelteMex.Atom
{
	/// <summary>
	/// Container atom with no script events that can be moved and is dynamic.
	/// </summary>
	public class PlaceholderAtom : AtomOpen
	{
		public override ScriptEventType SupportedEventTypes { get { return ScriptEventType.None; } }

		/// <summary>
		/// Construct a PlaceholderAtom.
		/// </summary>
		/// <param name="mainWindow">The main window.</param>
		public PlaceholderAtom(MainWindow mainWindow)
			: base(mainWindow)
		{
			Capabilities = Capability.Movable | Capability.Dynamic;
		}
	}
}
