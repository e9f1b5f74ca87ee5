namespace PelteMex.Atom
{
	/// <summary>
	/// Older names of the application modes.
	/// </summary>
	public static class ModeType
	{
		public const ApplicationMode Build = ApplicationMode.Design;
	}
}
