/*
 * Holds a serialized Atom in alternate stream 0 and its thumbnail in stream 1, which moves the
 * thumbnail off the base folder's index 0. LoadGadget and SaveGadget pass the stream's underlying
 * Stream to the Atom's dynamic load and save. CreateGadget builds a new project file: it opens a
 * manager on a path that must not exist yet, tags the root project as a Gadget, adds one gadget
 * record with its thumbnail and Atom, and closes the file. ReadData and WriteData append a single
 * version byte after the base folder's data.
 */
using System;
using System.IO;
using PelteMex.Atom;
using DataManager;
using PelteMex.Atom.Render;

namespace ProjectSys
{
	public class MpsGadget : MpsFolder
	{
		private const byte		_currentVersion = 1;
		private const int		GADGET_STREAM_INDEX	= 0;

		/// <summary>
		/// Must differ from GADGET_STREAM_INDEX, otherwise the thumbnail and the gadget would
		/// overwrite each other.
		/// </summary>
		protected override int THUMBNAIL_STREAM_INDEX { get { return 1; } }
		public override int	ObjectTypeID { get { return 1035; } }

		public bool InProjectFile
		{
			// True only once the record is attached to a data manager.
			get { return (DataManager != null); }
		}

		public int ProjectId
		{
			// Throws NullReferenceException if the gadget has no parent.
			get { return FirstParent.RecordID; }
		}

		public MpsGadget()
		{
			Init();
		}

		public MpsGadget(string name) : base(name)
		{
			Init();
		}

		private void Init()
		{
		}

		public bool HasGadget()
		{
			return GetAltStream(GADGET_STREAM_INDEX) != null;
		}

		public Atom LoadGadget(MainWindow mainWnd)
		{
			DataRecord.AltStream stream = GetAltStream(GADGET_STREAM_INDEX);
			if (stream == null)
				return null;

			Atom gadget = null;
			stream.Load(
				delegate(BinaryReader reader, object tag)
				{
					// A null result makes the delegate report failure, and LoadGadget then returns
					// null.
					gadget = Atom.LoadDynamic(mainWnd, reader.BaseStream);
					if (gadget == null)
						return false;
					return true;
				},
				null
			);
			return gadget;
		}

		public bool SaveGadget(Atom gadget)
		{
			if (gadget == null)
				return false;

			return SaveSpecificAltStream(
				GADGET_STREAM_INDEX,
				delegate(BinaryWriter writer, object tag)
				{
					return gadget.SaveDynamic(writer.BaseStream);
				},
				null,
				RecordCompressionEnum.Default);
		}

		/// <summary>
		/// Copy/Clone
		/// </summary>
		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			if (!(srcRecord is MpsGadget))
				return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			return true;
		}

		/// <summary>
		/// Data load/save
		/// </summary>
		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			// The byte must be consumed so the reader stays aligned with what WriteData wrote.
			byte version = reader.ReadByte();//read version

			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;

			writer.Write(_currentVersion);//write version
			return true;
		}
		#region Gadget Creation

		public static bool CreateGadget(NewGadgetData data)
		{
			if (data == null || string.IsNullOrEmpty(data.DestFilename) || data.Atom == null)
				return false;

			// Refuses to overwrite an existing file.
			if(File.Exists(data.DestFilename))
				return false;

			MpsManager manager = new MpsManager();
			if (!manager.Open(data.DestFilename))
				return false;

			// Generated once and reused for the gadget record and, unless an override is given,
			// for the root project too.
			byte[] image = ThumbnailGeneratorFactory.Create().GenerateThumbnail(data.Atom);

			manager.RootProject.Properties = data.Properties.Clone();
			// The stored value is the enum member name of ProjectFileType.Gadget.
			manager.RootProject.Properties[ContentPropertyList.Type.ProjectFileType] = ProjectFileType.Gadget.ToString();
			manager.RootProject.Save();

			MpsGadget gadget = new MpsGadget();
			manager.RootProject.Add(gadget);
			gadget.SaveThumbnail(image);
			gadget.SaveGadget(data.Atom);

			// OverrideThumb is a file path, so this calls the SaveThumbnail overload that takes a
			// string.
			if (data.OverrideThumb != null)
				manager.RootProject.SaveThumbnail(data.OverrideThumb);
			else
				manager.RootProject.SaveThumbnail(image);

			manager.Close();
			return true;
		}
		#endregion
	}
}
