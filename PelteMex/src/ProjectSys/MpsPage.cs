/*
 * Wraps one project page as a folder record. The page content is kept in alternate stream 0 and
 * its thumbnail in stream 1, and LoadPage and SavePage hand the content stream to a Page object to
 * read or write. The traversal methods walk the first parent folder's children to reach
 * neighbouring page records, skipping other record types. ReadData and WriteData add a version
 * byte and a reconfigure flag after the base record data, and ReadData still accepts the older
 * layouts.
 */
using System;
using System.IO;
using System.Windows;

using DataManager;
using PelteMex.Atom;
using PelteMex.AseCore.Engine;
using PelteMex.AseCore.Ast;
using PelteMex.Atom.Render;

using PelteMex.Core;


namespace ProjectSys
{
	public class MpsPage : MpsFolder
	{
		//
		// records can save different versions of their stuff to support backwards compatibility with older projects.
		//
		private const byte _versionHadProperties = 1;
		//
		// the reconfigures functionality was removed ... versions 1 and 2 need to deal with it still
		//
		private const byte _versionHadReconfigure = 3;
		//
		// which version do we wnat to save out now?
		//
		private const byte _currentVersion = _versionHadReconfigure;

		/// <summary>
		/// Stored as one byte after the version byte and read back only from version 3 records, so
		/// a record with an older version keeps the false set by Init.
		/// </summary>
		private bool _bReconfigure;
		
		// streams
		public const int PAGE_STREAM_INDEX = 0;
		public const int PAGE_THUMBNAIL_STREAM_INDEX = 1;
		/// <summary>
		/// Tells the base folder which alternate stream holds the thumbnail, which keeps it apart
		/// from the page content in stream 0.
		/// </summary>
		protected override int THUMBNAIL_STREAM_INDEX
		{
			get { return PAGE_THUMBNAIL_STREAM_INDEX; }
		}


		//
		// construction
		//
		public override int ObjectTypeID
		{
			get { return (int)MpsObjectType.Page; }
		}


		public bool InProjectFile
		{
			// A page counts as part of a project file once it is attached to a data manager.
			get { return DataManager != null; }
		}
	
		public int ProjectId
		{
			// Gives the record ID of the first parent folder.
			get { return FirstParent.RecordID; }
		}


		public MpsPage() 
		{
			Init();
		}
		public MpsPage(string name) : base(name)
		{	
			Init();
		}
		
		private void Init()
		{			
			_bReconfigure = false;
		}
		
		//
		// public interface
		//
		public bool HasPage()
		{
			return (GetAltStream(PAGE_STREAM_INDEX) != null);
		}
		
		public bool LoadPage(Page page)
		{
			if (page == null)
				return false;
			// Returns false when no content stream exists yet, the same check HasPage makes.
			AltStream pageStream = GetAltStream(PAGE_STREAM_INDEX);
			if (pageStream == null)
				return false;

			return pageStream.Load(delegate(BinaryReader reader, object tag)
			{ return page.Load(reader.BaseStream); });
		}
		
		public bool SavePage(Page page)
		{
			if (page == null)
				return false;
			// Page.Save writes directly into the stream's underlying stream with default
			// compression, and the result is whatever SaveSpecificAltStream reports.
			return SaveSpecificAltStream(PAGE_STREAM_INDEX, delegate(BinaryWriter writer, object tag)
			{ return page.Save(writer.BaseStream); }, null, RecordCompressionEnum.Default);
		}
		
		//
		// traversal
		//
		public MpsPage NextPage()
		{
			DataFolder parentFolder = FirstParent;
			if (parentFolder != null)
			{
				// Starts just past this record and walks forward, skipping non-page records, until
				// the parent's indexer yields null. For example, with children [this, table,
				// page], the walk skips the table at index 1 and returns the page at index 2.
				int i = parentFolder.IndexOf(this) + 1;
				DataRecord rec;
				while ((rec = parentFolder[i]) != null)
				{
					if (rec.ObjectTypeID == (int)MpsObjectType.Page)
						return rec as MpsPage;
					i++;
				}
			}
			return null;
		}
		public MpsPage PrevPage()
		{
			DataFolder parentFolder = FirstParent;
			if (parentFolder != null)
			{
				// Mirrors NextPage but walks backward, starting from the record before this one.
				int i = parentFolder.IndexOf(this) - 1;
				DataRecord rec;
				while ((rec = parentFolder[i]) != null)
				{
					if (rec.ObjectTypeID == (int)MpsObjectType.Page)
						return rec as MpsPage;
					i--;
				}
			}
			return null;
		}
		public MpsPage FirstPage()
		{
			DataFolder parentFolder = FirstParent;
			if (parentFolder != null)
			{
				int i = 0;
				DataRecord rec;
				while ((rec = parentFolder[i]) != null)
				{
					if (rec.ObjectTypeID == (int)MpsObjectType.Page)
						return rec as MpsPage;
					i++;
				}
			}
			return null;
		}
		public MpsPage LastPage()
		{
			DataFolder parentFolder = FirstParent;
			if (parentFolder != null)
			{
				// Scans backward from the last child, so the page nearest the end is returned.
				int i = parentFolder.Count - 1;
				DataRecord rec;
				while ((rec = parentFolder[i]) != null)
				{
					if (rec.ObjectTypeID == (int)MpsObjectType.Page)
						return rec as MpsPage;
					i--;
				}
			}
			return null;
		}
		
		public override MpsPage GetRelativePage(string path)
		{
			DataFolder parentFolder = FirstParent;
			if (parentFolder != null)
			{
				// The path is resolved from the parent folder, not from the page itself, and a
				// record of another type comes back as null.
				return parentFolder.GetRecordRelative(path) as MpsPage;
			}
			return null;
		}
		public override MpsProject GetRelativeProject(string path)
		{
			DataFolder parentFolder = FirstParent;
			if (parentFolder != null)
			{
				return parentFolder.GetRecordRelative(path) as MpsProject;
			}
			return null;
		}
		public override MpsFolder GetRelativeFolder(string path)
		{
			DataFolder parentFolder = FirstParent;
			if (parentFolder != null)
			{
				return parentFolder.GetRecordRelative(path) as MpsFolder;
			}
			return null;
		}

		//
		// overrides
		//
		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			if (!(srcRecord is MpsPage))
				return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			return true;
		}
		
		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			// The version byte follows the base record data. Version 1 carries a property list,
			// which is loaded and dropped. Version 2 carries neither extra field. Version 3
			// carries the reconfigure byte.
			byte version = reader.ReadByte();

			if (version <= _versionHadProperties)
			{
				// content properties are gone ... we now use variables
				ContentPropertyList props = new ContentPropertyList();
				// The list must still be read so that the reader ends up past it, even though its
				// contents are discarded.
				props.Load(reader);
			}
			if (version >= _versionHadReconfigure)
				_bReconfigure = reader.ReadByte() != 0;

			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;

			// Always writes the newest layout: version 3 followed by the flag byte.
			writer.Write(_currentVersion);
			writer.Write(_bReconfigure ? (byte) 1 : (byte) 0);
			
			return true;
		}

	}
}
