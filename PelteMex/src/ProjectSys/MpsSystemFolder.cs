using System;
using System.IO;
using DataManager;

namespace ProjectSys
{
	/// <summary>
	/// Sorted data folders within project files.
	/// </summary>
	//
	public class MpsSystemFolder : SortedDataFolder
	{
		/// <summary>
		/// MpsFolder.OnAdd relies on this ID to detect the Macros folder.
		/// </summary>
		public override int ObjectTypeID { get { return 1020; } }
		public SysFolderType FolderType { get; private set; }

		/**********/
		/* Public */
		/**********/

		//called when loading
		public MpsSystemFolder()
			:
			base()
		{
		}

		//called when creating a new folder
		public MpsSystemFolder(SysFolderType folderType, string name)
			:
			base(name)
		{
			FolderType = folderType;
		}

		/// <summary>
		/// Copy/Clone
		/// </summary>
		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			MpsSystemFolder mpsSrcRecord = srcRecord as MpsSystemFolder;
			if (mpsSrcRecord == null)
				return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			FolderType = mpsSrcRecord.FolderType;

			return true;
		}

		/// <summary>
		/// Data load/save
		/// </summary>
		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			// The folder type is read as an Int32 after the base data, in the same order WriteData
			// writes it.
			FolderType = (SysFolderType)reader.ReadInt32();

			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;

			writer.Write((Int32)FolderType);

			return true;
		}

	}
}
