namespace PelteMex.Atom
{
	/// <summary>
	/// The message window that edits a label's text in place; a spelling check in it leaves the
	/// label's own words alone.
	/// </summary>
	public class LabelEditor : MessageWindow
	{
		public LabelEditor(MainWindow mainWindow)
			: base(mainWindow)
		{
		}
	}
}
