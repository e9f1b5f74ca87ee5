namespace PelteMex.Atom
{
	/// <summary>
	/// A message window placed on a page as an entry field; it edits and saves as a message window
	/// but is a type of its own, which the renderer and the designer tell apart.
	/// </summary>
	public class TextBox : MessageWindow
	{
		public TextBox(MainWindow mainWindow)
			: base(mainWindow)
		{
		}

		public override string FriendlyObjectName
		{
			get { return "Text Box"; }
		}
	}
}
