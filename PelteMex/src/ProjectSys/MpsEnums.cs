using System;

namespace ProjectSys
{
	/// <summary>
	/// Object type ids of the records in a project file; the data manager's own records use the
	/// ids below 1000.
	/// </summary>
	public enum MpsObjectType
	{
		RootProject = 1010,
		Project = 1011,
		SystemFolder = 1020,
		Page = 1030,
		Table = 1031,
		Macro = 1032,
		VariableStore = 1033,
		MediaRecord = 1034,
		Gadget = 1035
	}

	/// <summary>
	/// What a project file holds; stored by name in the root project's properties.
	/// </summary>
	public enum ProjectFileType
	{
		Project,
		ProjectTemplate,
		Gadget,
		Activity,
		Assessment
	}

	/// <summary>
	/// The role of a system folder inside a project.
	/// </summary>
	public enum SysFolderType
	{
		Macros,
		Media
	}

	/// <summary>
	/// How a project variable behaves: Setup variables are asked for when an activity is set up,
	/// SaveToUser ones are kept with the user's data.
	/// </summary>
	[Flags]
	public enum MpsVarFlags
	{
		None = 0,
		Setup = 1,
		SaveToUser = 2
	}

	/// <summary>
	/// How CreateEmbeddedLink treats a file that is already embedded: None embeds it again, Default
	/// reuses the embedded copy of the same file.
	/// </summary>
	public enum EmbeddingLinkCreateOptions
	{
		None,
		Default
	}

	/// <summary>
	/// Object type ids of project records, as numbers to compare with a record's ObjectTypeID.
	/// </summary>
	public static class ManagerItemType
	{
		public const int Page = (int)MpsObjectType.Page;
	}
}
