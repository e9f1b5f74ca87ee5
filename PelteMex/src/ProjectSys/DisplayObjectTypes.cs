namespace ProjectSys
{
	/// <summary>
	/// Type ids under which records are stored; each matches the id the project's data manager
	/// builds the record back from.
	/// </summary>
	public static class DisplayObjectTypes
	{
		public enum DvTypes
		{
			ActionMacro = (int)MpsObjectType.Macro,
		}
	}
}
