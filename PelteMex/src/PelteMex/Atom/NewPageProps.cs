using System.Drawing;

using DataManager;
using ProjectSys;

namespace PelteMex.Atom
{
	/// <summary>
	/// What a new page is made with: its name and size and, for a page kept in a project, the
	/// project and the record it goes after.
	/// </summary>
	public class NewPageProps
	{
		public NewPageProps(string name, Size size)
			: this(null, null, name, size)
		{
		}

		public NewPageProps(MpsProject project, DataRecord afterRecord, string name, Size size)
		{
			Project = project;
			AfterRecord = afterRecord;
			Name = name;
			Size = size;
		}

		public MpsProject Project { get; }
		public DataRecord AfterRecord { get; }
		public string Name { get; }
		public Size Size { get; }
	}
}
