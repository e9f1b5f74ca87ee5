/*
 * A plain data folder with object type ID 1021 and no other behavior.
 */
using DataManager;

namespace ProjectSys
{
	public class MpsUserFolder : DataFolder
	{
		public override int ObjectTypeID { get { return 1021; } }

		public MpsUserFolder()
			: base()
		{
		}
	}
}
