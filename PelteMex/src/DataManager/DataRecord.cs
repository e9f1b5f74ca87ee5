using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

using PelteMex.Core;

namespace DataManager
{
    #region DataRecord Class

    public partial class DataRecord
    {
        #region Private and Protected Data Members

        private const byte _currentVersion = 1;

		public const char DIR_SEPARATOR_CHAR = '\\';
		public const char DIR_ALT_SEPARATOR_CHAR = '/';
		public const string CURRENT_DIR_SINGLEDOT = ".";
		public const string PARENT_DIR_DOUBLEDOT = "..";

		private VFatRecord				_vfatRecord = null;
		private List<DataFolder>		_parentFolders = null;
		private DataRecord				_ownerRec = null;
		private List<InternalAltStreamRec> _altStreams = null;
		private string					_name = null;
		private ParentFolderCollection	_parentFolderCollection = null;
		private AltStreamCollection		_altStreamCollection = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// An alt stream takes its owner's manager. Any other record takes the manager of its first
        /// parent, and is null when it has none, meaning it is held in memory.
        /// </summary>
        public virtual DataManager DataManager
        {
			get
			{
				if (_ownerRec != null)
					return _ownerRec.DataManager;


				if (_parentFolders != null && _parentFolders.Count > 0)
					return _parentFolders[0].DataManager;

				return null;
			}
		}

		public int OwnerID		{ get { return _vfatRecord._ownerUID; } }
		public int RecordID		{ get { return _vfatRecord._recordUID; } }
		public virtual DataRecordType RecordType
		{
			get { return DataRecordType.File; }
		}
		/// <summary>
		/// Negative or zero stored sizes are both reported as 0.
		/// </summary>
		public int RecordSize
		{
			get
			{
				if (_vfatRecord._dataSize > 0)
				{
					return (int)_vfatRecord._dataSize;
				}

				return 0;
			}
		}
		public int RecordLocation { get { return _vfatRecord._recordLoc; } }

		public virtual int ObjectTypeID	{ get { return 0; } }

		public string Name { get { return _name; } }

		public ParentFolderCollection ParentFolders { get { return _parentFolderCollection; } }
		public DataFolder FirstParent
		{
			get
			{
				if (_parentFolders != null && _parentFolders.Count > 0)
				{
					return _parentFolders[0];
				}

				return null;
			}
		}

		public AltStreamCollection AltStreams { get { return _altStreamCollection; } }
		public int AltStreamCount
		{
			get
			{
				if (_altStreamCollection != null)
				{
					return _altStreamCollection.Count;
				}

				return 0;
			}
		}

        public object Tag { get; set; }

		public bool IsFolder
		{
			get
			{
				return (RecordType == DataRecordType.Folder || RecordType == DataRecordType.RootFolder);
			}
        }

        #endregion
        #region ctors

        /// <summary>
        /// The record type is read through a virtual property while constructing, so a derived alt
        /// stream class gets a SubBlock header.
        /// </summary>
        public DataRecord()
		{
			_vfatRecord = new VFatRecord(ObjectTypeID, RecordType == DataRecordType.AltStream
                                                            ? VFatBlockType.SubBlock
                                                            : VFatBlockType.Block);
		}
		public DataRecord(string name) : this()
		{
			_name = name;
		}

        #endregion

        #region Public virtuals

        /// <summary>
        /// The leading version byte is read and ignored. It has to be consumed to keep the stream
        /// aligned with WriteData.
        /// </summary>
        public virtual bool ReadData(BinaryReader reader)
		{
			reader.ReadByte();	// currently not used (used to support major version changes in the past)
			_name = reader.ReadString();
			return true;
		}

		public virtual bool WriteData(BinaryWriter writer)
		{
			writer.Write(DataRecord._currentVersion);
			// A null name is written as an empty string, so it reads back as empty, not null.
			writer.Write(_name != null ? _name : "");
			return true;
		}

		public virtual bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			_vfatRecord.CopyOrClone(srcRecord._vfatRecord, bCopy);
			_name = srcRecord._name;

			return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Needs a public parameterless constructor on the actual type. Otherwise it returns null.
        /// </summary>
        public DataRecord NewCopyOrClone(bool bCopy)
		{
			DataRecord newRec = null;
			ConstructorInfo ctor = GetType().GetConstructor(Type.EmptyTypes);
			if (ctor != null)
			{
				newRec = (ctor.Invoke(new object[] { }) as DataRecord);
				if (newRec != null)
				{
					newRec.CopyOrClone(this, bCopy);
				}
			}

			return newRec;
		}

		/// <summary>
		/// True when the folder is a parent but not the first one. The first parent counts as the
		/// record's real home.
		/// </summary>
		public bool IsShortcut(DataFolder folder)
		{
			if (folder != null && _parentFolders != null && _parentFolders.Contains(folder) && _parentFolders[0] != folder)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Fails when any parent already holds the new name. The name is checked after FixupName,
		/// so a name that only fixes up to the current one is a no-op. A record with no manager is
		/// renamed in memory only.
		/// </summary>
		public bool Rename(string newName)
		{
			PelteMex.Core.NameValidator.Type validationType = PelteMex.Core.NameValidator.Type.RecordName;

			newName = PelteMex.Core.NameValidator.FixupName(validationType, newName);
			if (string.Equals(_name, newName))
			{
				// same name, don't do anything...
				return true;
			}

			if (_parentFolders != null)
			{
				foreach (DataFolder parentFolder in _parentFolders)
				{
					if (parentFolder.Contains(newName))
						return false;
				}
			}

			string oldName = _name;
			_name = newName;
            if (_parentFolders != null)
            {
                foreach (DataFolder parentFolder in _parentFolders)
                {
                    parentFolder.InternalOnRenameChildRecord(this, oldName);
                }
            }

            if (DataManager != null)
            {
                return Save();
            }

            return true;
        }

        public bool ValidateName(string name)
        {
            PelteMex.Core.NameValidator.Type validationType = PelteMex.Core.NameValidator.Type.RecordName;

            return PelteMex.Core.NameValidator.NameIsValid(validationType, name);
        }

        public string GetFullPathName()
		{
			return GetFullPathName(true);
		}
		public string GetFullPath()
		{
			return GetFullPathName(false);
		}
		/// <summary>
		/// Walks the first-parent chain and stops at the root or the manager's default folder,
		/// which shows up as a leading empty part. Example: a record in A\B under root gives
		/// "\A\B\name". The default folder itself gives "\". With no parents the bare name is
		/// returned.
		/// </summary>
		private string GetFullPathName(bool includeName)
		{
			// build our full path name
			if (_parentFolders != null && _parentFolders.Count > 0)
			{
				List<string> pathNames = new List<string>(20);
				int pathLength = 0;

				DataManager mngr = DataManager;
				DataFolder defaultFolder = (mngr != null ? mngr.DefaultFolder : null);
				
				// defaultFolder == null means this is most like a client's record
				// where we don't care where to find it, just want to know
				// where the client says it is
				DataFolder parent = null;
				if (this == defaultFolder)
				{
					return DIR_SEPARATOR_CHAR.ToString();
				}

				parent = FirstParent;

				if (includeName)
				{
					pathNames.Add(_name);
					pathLength += _name.Length;
				}
				for (; parent != null; parent = parent.FirstParent)
				{
					// where we need to stop at the root or default folder 
					// since we don't want to  have a mount point listed or 
					// path that goes higher than the default folder
					if ((parent.RecordType == DataRecordType.RootFolder) || (parent == defaultFolder))
					{
						pathNames.Add("");
						break;
					}

					pathNames.Add(parent.Name);
					pathLength += parent.Name.Length;

				}

				// appoximate length of the string builder
				pathLength += (pathNames.Count - 1);

				StringBuilder pathName = new StringBuilder(pathLength);
				for (int inx = (pathNames.Count - 1); inx >= 0; inx--)
				{
                    pathName.Append(pathNames[inx]);
					if (inx > 0)
					{
						pathName.Append(DIR_SEPARATOR_CHAR);
					}
				}

				return pathName.ToString();
			}

            return _name;
        }

        /// <summary>
        /// With a null fromFolder the name is added after the full folder path. An empty relative
        /// result means the same folder, so only the name is returned.
        /// </summary>
        public string GetRelativePathName(DataFolder fromFolder)
		{
			string fullPath = GetFullPath();

            if (fromFolder == null)
            {
                // don't know from where, just return the path
				return (fullPath + DataRecord.DIR_SEPARATOR_CHAR + _name);
            }

            string fromPath = fromFolder.GetFullPathName();

            string relativePath = DataRecord.GetPathRelativeTo(fullPath, fromPath);

            if (!string.IsNullOrEmpty(relativePath))
            {
                return (relativePath + DataRecord.DIR_SEPARATOR_CHAR + _name);
            }

            return _name;
		}

        /// <summary>
        /// Case-insensitive. Takes the shared leading parts, adds ".." for each remaining non-empty
        /// part of pathFrom, then the rest of path. Example: "\A\B" from "\A\C" gives "..\B".
        /// </summary>
        static private string GetPathRelativeTo(string path, string pathFrom)
        {
            if (string.Compare(pathFrom, path, true) == 0)
            {
                return "";
            }

            List<string> relDirs = new List<string>();
			string[] fromParts = pathFrom.Split(new char[] { DIR_SEPARATOR_CHAR, DIR_ALT_SEPARATOR_CHAR });
			string[] parts = path.Split(new char[] { DIR_SEPARATOR_CHAR, DIR_ALT_SEPARATOR_CHAR });
            int smallestLength = Math.Min(fromParts.Length, parts.Length);
            int mismatch = -1;

            for (int inx = 0; inx < smallestLength; inx++)
            {
                if (string.Compare(fromParts[inx], parts[inx], true) != 0)
                {
                    break;
                }

                mismatch = inx;
            }

            // need to back up one
            for (int inx = (mismatch + 1); inx < fromParts.Length; inx++)
            {
                if (fromParts[inx].Length > 0)
                {
                    relDirs.Add(PARENT_DIR_DOUBLEDOT);
                }
            }

            // then go forward in path from there
            for (int inx = (mismatch + 1); inx < parts.Length; inx++)
            {
                relDirs.Add(parts[inx] );
            }

            string glue = DataRecord.DIR_SEPARATOR_CHAR.ToString();
            string[] components = new string[relDirs.Count];
            relDirs.CopyTo(components);
            string fullPath = string.Join(glue, components);

            return fullPath;
        }

		/// <summary>
		/// Like GetFullPathName, but joins RecordIDs, each with idPrefix in front. A record with no
		/// parent returns just its prefixed ID. The default folder gives an empty string.
		/// </summary>
		public string GetRecordIdPath(string idPrefix)
		{
			bool hasPrefix = (string.IsNullOrEmpty(idPrefix) == false);

			DataFolder parent = FirstParent;

			if (parent == null)
			{
				return (idPrefix + RecordID.ToString());
			}

			List<int> pathIds = new List<int>(20);
			DataManager mngr = DataManager;
			DataFolder defaultFolder = (mngr != null ? mngr.DefaultFolder : null);

			// defaultFolder == null means this is most like a client's record
			// where we don't care where to find it, just want to know
			// where the client says it is
			parent = (this == defaultFolder ? (DataFolder)this : FirstParent);
			if (this != defaultFolder)
			{
				pathIds.Add(RecordID);
				for (; parent != null; parent = parent.FirstParent)
				{
					// where we need to stop at the root or default folder 
					// since we don't want to  have a mount point listed or 
					// path that goes higher than the default folder
					if ((parent.RecordType == DataRecordType.RootFolder) || (parent == defaultFolder))
					{
						break;
					}

					pathIds.Add(parent.RecordID);

				}
			}

			int pathLength = (hasPrefix ? idPrefix.Length : 0);
            // Only a capacity guess of about 4 digits per ID plus a separator. Longer IDs still
            // fit.
            StringBuilder pathName = new StringBuilder(pathIds.Count * (pathLength + 4 + 1 /* 4 chars per ID value + '\' */));

			for (int inx = (pathIds.Count - 1); inx >= 0; inx--)
			{
				if (hasPrefix)
				{
                    pathName.Append(idPrefix);
				}
                pathName.Append(pathIds[inx].ToString());
				if (inx > 0)
				{
					pathName.Append(DIR_SEPARATOR_CHAR);
				}
			}

			return pathName.ToString();
		}

        public virtual bool Save()
		{
			DataManager mngr = DataManager;

			using (new SyncAutoLock(mngr))
            {
			    return InternalSave(mngr);
            }
		}
		/// <summary>
		/// newMe is null when the save failed.
		/// </summary>
		public bool SaveAll(SaveRecurseType recurseType)
		{
			DataManager mngr = DataManager;

			DataRecord newMe;

			using (new SyncAutoLock(mngr))
            {
			    newMe = InternalSaveAll(mngr, mngr, recurseType, false, null);
			}
            
            return (newMe != null);
		}
		/// <summary>
		/// The root folder can never be deleted.
		/// </summary>
		public bool Delete()
		{
			if (RecordType == DataRecordType.RootFolder)
			{
				return false;
			}

			DataManager mngr = DataManager;

			using (new SyncAutoLock(mngr))
			{
			return InternalDelete(mngr, false);
		}
		}

		public DataRecord AddTo(DataFolder folder)
		{
			return InternalAddMoveCopyTo(folder, AddTask.Add);
		}
		/// <summary>
		/// The new record is placed after afterRecord only once the add has worked.
		/// </summary>
		public DataRecord InsertInto(DataFolder folder, DataRecord afterRecord)
		{
			DataRecord newMe = InternalAddMoveCopyTo(folder, AddTask.Add);
			if (newMe == null)
				return null;

			if (folder != null)
			{
				folder.SetOrderOf(newMe, afterRecord, true);
			}

            return newMe;
        }
		public DataRecord CopyTo(DataFolder folder)
		{
			return InternalAddMoveCopyTo(folder, AddTask.Copy);
		}
		public DataRecord MoveTo(DataFolder folder)
		{
			return InternalAddMoveCopyTo(folder, AddTask.Move);
		}

		public bool RemoveFrom(DataFolder folder)
		{
			return RemoveFrom(folder, true);
		}
		/// <summary>
		/// The root folder can never be removed from a folder.
		/// </summary>
		public bool RemoveFrom(DataFolder folder, bool deleteIfLastRef)
		{
			if (RecordType == DataRecordType.RootFolder)
			{
				// cannot remove the root record of a manager
				return false;
			}

			DataManager mngr = DataManager;

			using (new SyncAutoLock(mngr))
			{
				return InternalRemoveFrom(mngr, folder, deleteIfLastRef, false);
			}
		}

		public bool RemoveFromAllExcept(DataFolder folder)
		{
			if (RecordType == DataRecordType.RootFolder)
			{
				// cannot remove the root record of a manager
				return false;
			}

			DataManager mngr = DataManager;

			using (new SyncAutoLock(mngr))
			{
			return InternalClearAllReferences(mngr, folder, false);
		}
		}

		public bool SaveSpecificAltStream(int streamIndex, DataWriterDelegate writer, object tag,
			RecordCompressionEnum compression)
		{
            if (streamIndex < 0)
            {
                return false;
            }

			// An index past the end pads the gap with placeholder streams cut to 128 bytes, then
			// appends the real stream. Example: 1 existing stream and index 3 adds placeholders at
			// 1 and 2, then the data at 3.
			if ((_altStreams == null || (streamIndex >= _altStreams.Count)))
			{
				CreateAltStreamList();
				for (int inx = _altStreams.Count; inx < streamIndex; inx++)
				{
					AddAltStream((BinaryWriter localWriter, object localTag) =>
						{
							// trim file so we don't end up with a big file!
							// minimum file size is 128 bytes
							localWriter.BaseStream.SetLength(128);
							return true;
						},
						null, compression);
				}

				if (-1 != AddAltStream(writer, tag, compression))
				{
					return true;
				}

				return false;
			}
			else
			{
				if (-1 != SaveAltStream(streamIndex, writer, tag, compression))
				{
                    return true;
				}
			}

            return false;
        }

		public bool SaveSpecificAltStream(int streamIndex, string fileName,
			RecordCompressionEnum compression)
		{
            if (streamIndex < 0)
            {
                return false;
            }

			// Pads the same way as the writer overload, then appends the stream read from the
			// file.
			if ((_altStreams == null || (streamIndex >= _altStreams.Count)))
			{
				CreateAltStreamList();
				for (int inx = _altStreams.Count; inx < streamIndex; inx++)
				{
					AddAltStream((BinaryWriter localWriter, object localTag) =>
						{
							// trim file so we don't end up with a big file!
							// minimum file size is 128 bytes
							localWriter.BaseStream.SetLength(128);
							return true;
						},
						null, compression);
				}

				if (-1 != AddAltStream(fileName, compression))
				{
                    return true;
				}

				return false;
			}
			else
			{
				if (-1 != SaveAltStream(streamIndex, fileName, compression))
				{
                    return true;
				}
			}

            return false;
        }

		/// <summary>
		/// An index with no stream appends a new one. The returned index can then differ from
		/// streamIndex.
		/// </summary>
		public int SaveAltStream(int streamIndex, DataWriterDelegate writer, object tag,
			RecordCompressionEnum compression)
		{
			DataRecord.AltStream stream = GetAltStream(streamIndex);
			if (stream == null)
			{
				return AddAltStream(writer, tag, compression);
			}
			else
			{
				if (stream.Save(writer, tag) == false)
				{
					return -1;
				}
			}

			return streamIndex;
		}
		public int SaveAltStream(int streamIndex, string fileName,
			RecordCompressionEnum compression)
		{
			DataRecord.AltStream stream = GetAltStream(streamIndex);
			if (stream == null)
			{
				return AddAltStream(fileName, compression);
			}
			else
			{
				if (stream.Save(fileName) == false)
				{
					return -1;
				}
			}

			return streamIndex;
		}

		/// <summary>
		/// Returns the new stream's index, or -1 when there is no manager, no writer, or the save
		/// fails. A stream whose save fails is detached and never listed.
		/// </summary>
		public int AddAltStream(DataWriterDelegate writer, object tag, 
			RecordCompressionEnum compression)
		{
			DataManager mngr = DataManager;
			if (mngr == null || writer == null)
				return -1;

			using (new SyncAutoLock(mngr))
			{
				InternalAltStreamRec newAltStream = new InternalAltStreamRec();

				newAltStream._ownerRec = this;
				newAltStream._vfatRecord._ownerUID = _vfatRecord._recordUID;
				newAltStream._vfatRecord.SetCompression(compression);
				if (newAltStream.InternalSaveWith(mngr, writer, tag) == false)
				{
					newAltStream._ownerRec = null;
					newAltStream._vfatRecord._ownerUID = -1;
					return -1;
				}

				CreateAltStreamList();
				_altStreams.Add(newAltStream);

				return (_altStreams.Count - 1);
			}
		}
		public int AddAltStream(string fileName, RecordCompressionEnum compression)
		{
			DataManager mngr = DataManager;
			if (mngr == null || string.IsNullOrEmpty(fileName))
				return -1;

			using (new SyncAutoLock(mngr))
			{
				InternalAltStreamRec newAltStream = new InternalAltStreamRec();

				newAltStream._ownerRec = this;
				newAltStream._vfatRecord._ownerUID = _vfatRecord._recordUID;
				newAltStream._vfatRecord.SetCompression(compression);
				if (newAltStream.InternalSaveWith(mngr, fileName) == false)
				{
					newAltStream._ownerRec = null;
					newAltStream._vfatRecord._ownerUID = -1;
					return -1;
				}

				CreateAltStreamList();
				_altStreams.Add(newAltStream);

				return (_altStreams.Count - 1);
			}
		}
		/// <summary>
		/// Copies the stream to this record, which may use another manager. The result is the new
		/// index or -1.
		/// </summary>
		public int AddAltStream(DataRecord.AltStream fromstream)
		{
			if (fromstream == null)
				return -1;

				return fromstream.CopyTo(this);
			}

		public bool RemoveAltStream(int streamIndex)
		{
			DataManager mngr = DataManager;

			using (new SyncAutoLock(mngr))
			{
				InternalAltStreamRec stream = InternalGetAltStream(streamIndex);
				if (stream == null)
					return false;

				return InternalRemoveAltStream(mngr, stream);
			}
		}
		public bool RemoveAltStreamByID(int streamId)
		{
			DataManager mngr = DataManager;

			using (new SyncAutoLock(mngr))
			{
				InternalAltStreamRec stream = FindAltStream(streamId);
			if (stream == null)
				return false;

				return InternalRemoveAltStream(mngr, stream);
			}
		}
		public bool RemoveAltStream(AltStream altStream)
		{
            if (altStream == null)
            {
                return false;
            }

            return RemoveAltStreamByID(altStream.RecordID);
        }

		public AltStream GetAltStream(int streamIndex)
		{
			using (new SyncAutoLock(DataManager))
			{
				InternalAltStreamRec stream = InternalGetAltStream(streamIndex);
				if (stream == null)
				{
					return null;
				}

				AltStream altStream = new AltStream(stream);

				return altStream;
			}
		}

		public virtual bool RecursiveHasAltStreams()
		{
			if (_altStreams != null && _altStreams.Count > 0)
			{
				return true;
			}

            return false;
        }

        #endregion
        #region Private and Internal Methods

        private void CreateParentList()
        {
			if (_parentFolders == null)
			{
				_parentFolders = new List<DataFolder>();
				_parentFolderCollection = new ParentFolderCollection(this);
			}
		}

		private void CreateAltStreamList()
		{
			if (_altStreams == null)
			{
				_altStreams = new List<InternalAltStreamRec>();
				_altStreamCollection = new AltStreamCollection(this);
			}
		}

		private InternalAltStreamRec InternalGetAltStream(int streamIndex)
		{
            if (_altStreams == null || streamIndex < 0 || streamIndex >= _altStreams.Count)
				return null;

			return _altStreams[streamIndex];
		}
		/// <summary>
		/// A negative ID picks the first stream, or null when there are none.
		/// </summary>
		private InternalAltStreamRec FindAltStream(int streamId)
		{
			if (_altStreams == null)
				return null;

			if (streamId < 0)
			{
				if (_altStreams.Count > 0)
					return _altStreams[0];
				else
				return null;
			}

			foreach (InternalAltStreamRec altStream in _altStreams)
			{
				if (altStream._vfatRecord._recordUID == streamId)
					return altStream;
			}

			return null;
		}

		protected bool InternalLoadWith(DataManager mngr, DataReaderDelegate reader, object tag)
		{
			if (mngr == null)
				return false;

			return mngr.InternalLoadRecord(_vfatRecord, this, reader, tag);
		}

		private bool InternalSave(DataManager mngr)
		{
			if (mngr == null)
				return false;

			return mngr.InternalSaveRecord(_vfatRecord, this, null, null);
		}

		protected bool InternalSaveWith(DataManager mngr, DataWriterDelegate writer, object tag)
		{
			if (mngr == null)
				return false;

			return mngr.InternalSaveRecord(_vfatRecord, this, writer, tag);
		}

		protected bool InternalSaveWith(DataManager mngr, string fileName)
		{
			if (mngr == null)
				return false;

			return mngr.InternalSaveRecord(_vfatRecord, this, fileName);
		}

		protected bool InternalExport(DataManager mngr, string fileName)
		{
			if (mngr == null)
				return false;

			return mngr.InternalExportRecord(_vfatRecord, this, fileName);
		}

		/// <summary>
		/// An alt stream cannot be cloned as a tree on its own, since it must stay in its owner's
		/// data file. Passing no owner means the stream is saved through its own path.
		/// </summary>
		protected virtual DataRecord InternalSaveAll(DataManager fromMngr, DataManager toMngr,
													SaveRecurseType recurseType, bool cloneTree,
													DataFolder parentRec)
		{
			// cloneTree cannot be true if this is an alt stream, since the alt stream must be in 
			// the same data file as it's owner.
			if (_ownerRec != null && cloneTree)
				return null;

			// call without the owner container so that the AltStream will
			// processed for save if it isn't an explicit owner container
			return InternalSave(fromMngr, toMngr, cloneTree, null, parentRec);
		}

		private DataRecord InternalSave(DataManager fromMngr, DataManager toMngr, bool cloneTree,
								DataRecord ownerRec,
								DataFolder parentRec)
		{
			// let the record itself determine how to save the clone
			DataRecord newRec = (cloneTree ? NewCopyOrClone(false) : this);
			if (InternalSave(fromMngr, toMngr, newRec, ownerRec, parentRec) == false)
				return null;

			return newRec;
		}

		/// <summary>
		/// newMe differing from this means a clone is being written. A cloned alt stream is
		/// attached to ownerRec and its data copied between managers. A cloned ordinary record is
		/// linked to parentRec before its save so the ref count is set. The alt streams are then
		/// cloned under newMe.
		/// </summary>
		protected bool InternalSave(DataManager fromMngr, DataManager toMngr,
									DataRecord newMe,
									DataRecord ownerRec, DataFolder parentRec)
		{
			if (fromMngr == null)
				fromMngr = toMngr;

			if (newMe == null)
				newMe = this;

			bool clone = (newMe != this);

			if (RecordType == DataRecordType.AltStream)
			{
				if (clone && ownerRec != null)
				{
					// alt streams must have owners.  The owner must be in the same data file
					// so setting the owner will also set the alt stream's manager
					ownerRec.CreateAltStreamList();
					ownerRec._altStreams.Add(newMe as InternalAltStreamRec);

					newMe._vfatRecord._ownerUID = ownerRec._vfatRecord._recordUID;
					newMe._ownerRec = ownerRec;

					if (toMngr != null)
					{
						if (fromMngr.InternalCopyAltStream(_vfatRecord, toMngr, newMe._vfatRecord, newMe) == false)
							return false;
					}
				}
			}
			else
			{
				if (clone)
				{
					// call this here since the refcount might need to get set
					if (parentRec != null)
						newMe.AddRefToFolder(parentRec);
				}

				if (toMngr != null)
				{
					if (newMe.InternalSave(toMngr) == false)
						return false;
				}
			}

			// process alt streams
			if (toMngr != null && clone && _altStreams != null)
			{
				foreach (InternalAltStreamRec altRec in _altStreams)
				{
					if (altRec.InternalSave(fromMngr, toMngr, clone, newMe, null) == null)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Alt streams are deleted in batch mode because this record's references are already
		/// cleared.
		/// </summary>
		protected virtual bool InternalDelete(DataManager mngr, bool inBatch)
		{
			if (mngr == null)
				return false;

			if (inBatch == false)
			{
				// clean up after ourselves
				InternalClearAllReferences(mngr, null, true);
			}

			if (_altStreams != null)
			{
				foreach (InternalAltStreamRec altRec in _altStreams)
				{
					altRec.InternalDelete(mngr, true);
				}
			}

			return mngr.InternalRemoveRecord(_vfatRecord, this);
		}

		/// <summary>
		/// Alt stream records (those with an owner) and the root folder can never be added, moved
		/// or copied. A null folder is refused as well.
		/// </summary>
		private DataRecord InternalAddMoveCopyTo(DataFolder folder, AddTask task)
		{
			if (_ownerRec != null)
				return null;

			// can't ADD, MOVE, or COPY root record
			if (RecordType == DataRecordType.RootFolder || folder == null)
				return null;

			DataManager folderMngr = folder.DataManager;
			DataManager thisMngr = DataManager;

			// if this has a manager and the folders manager doesn't
			// ; we have to signal if our record has alt streams that we cannot
			// perform the operation
			if ((thisMngr != null) && (folderMngr == null) && RecursiveHasAltStreams())
				return null;

			// Locks the target manager first, then the source manager only when it differs, so the
			// same manager is never locked twice.
			using (new SyncAutoLock(folderMngr))
			{
				using (new SyncAutoLock((folderMngr != thisMngr) ? thisMngr : null))
				{
					// if moving, clear all referenes (except the target folder, which we'll add below)
					if (task == AddTask.Move && thisMngr != null)
					{
						InternalClearAllReferences(thisMngr, null, true);
					}

					DataRecord newMe = InternalAddTo(thisMngr, folderMngr, folder, task);
					if (newMe == null)
						return null;

					// if moving and the mngr's are not the same then delete the source record
					if (task == AddTask.Move && folderMngr != thisMngr && thisMngr != null)
					{
						InternalDelete(thisMngr, false);
					}

					return newMe;
                }
            }
        }

		/// <summary>
		/// Keeps _refCount equal to the parent count and tells the folder about its new child.
		/// </summary>
		private void AddRefToFolder(DataFolder folder)
		{
			CreateParentList();

			_parentFolders.Add(folder);
			_vfatRecord._refCount = _parentFolders.Count;

			folder.InternalAddToFolder(this);
		}

		private void RemoveRefFromFolder(DataFolder folder)
		{
			_parentFolders.Remove(folder);
			_vfatRecord._refCount = _parentFolders.Count;

			folder.InternalRemoveFromFolder(this);
        }

		/// <summary>
		/// Decides whether the record itself is linked to the folder (copy, or neither flag set) or
		/// a new clone is built by InternalSaveAll. Memory to memory: Move links this record; Add
		/// links it when it has no parents yet and clones it otherwise. Same file manager: Add and
		/// Move link this record and rewrite its header. File to memory: Add clones, Move links
		/// this record. File to a different file: always clones. Copy always clones.
		/// </summary>
		private DataRecord InternalAddTo(DataManager mngr, DataManager folderMngr,
										DataFolder folder, AddTask task)
		{
			DataRecord newMe = this;
			bool failed = false;
			bool clone = false;
			bool copy = false;	// if true, manager might have to be fixed up.
								// if false, record's parent folder always has the same manager
								// as record itself.

			if (task == AddTask.Copy)
			{
				clone = true;
			}

			if (mngr == folderMngr)
			{
				if (mngr == null)
				{
					// may have to clone from memory to memory
					if (task == AddTask.Move)
					{
						copy = true;
					}
					else if (task == AddTask.Add)
					{
						if (_parentFolders != null && _parentFolders.Count > 0)
						{
							// needs to be cloned since already has parents
							clone = true;
						}
						else
						{
							copy = true;
						}
					}
				}
				else
				{
					// mngr & folderMngr not null, but same...

					// go ahead and save if started in file not memory
					if (task != AddTask.Copy)
					{
						copy = true;
					}
				}
			}
			else
			{
				if (mngr != null)
				{
					// started in a file, but need to be memory
					// need to clone this and all the children and 
					// make a new tree out of memory from the file.
					if (folderMngr == null)
					{
						if (task == AddTask.Add)
						{
							clone = true;
						}
						else if (task == AddTask.Move)
						{
							copy = true;
						}
					}
					else
					{
						// both in a file but different folders
						clone = true;
					}
				}
			}

			// folders for memory records must be forced to have their parent
			//    manager be the same as their record manager
			if (copy || clone == false)
			{
				// clone has to hook up parents folder below since we need to transparently
				// add a "root" of both "."'s
				AddRefToFolder(folder);
			}

			if (copy)
			{
				// also update ownerId to be same as folder's ownerId
				if (folderMngr != null)
				{
					if (folderMngr.InternalSaveRecordHeader(_vfatRecord) == false)
						failed = true;
				}
			}
			else
			{
				newMe = InternalSaveAll(mngr, folderMngr, SaveRecurseType.All, clone, folder);
				if (newMe == null)
					failed = true;
			}

			// On failure the caller gets back null, not a half-built clone, so a failed
			// call never hands out a new record.
			if (failed)
			{
				if (copy || clone == false)
				{
					RemoveRefFromFolder(folder);
				}

				// "undo" new clone
				newMe = null;
			}
			else
			{
				// save the folder
				if (folderMngr != null)
					folder.Save();
			}

			return newMe;
		}

		/// <summary>
		/// The delete check works on a predicted count. Example: _refCount 1 and folder is a parent
		/// gives 0, so with deleteIfLastRef the record is deleted before it is unlinked. In batch
		/// mode no delete is attempted and no header is written.
		/// </summary>
		private bool InternalRemoveFrom(DataManager mngr, DataFolder folder, bool deleteIfLastRef, bool inBatch)
		{
			// if this record is an AltStream it cannot be in a folder
			if (_ownerRec != null)
				return false;

			if (folder == null || _parentFolders == null)
				return false;

			if (inBatch == false)
			{
				int refCount = _vfatRecord._refCount;
				if (_parentFolders.Contains(folder))
					--refCount;

				// A deletion already counted (refCount <= 0) skips saving the header.
				if (deleteIfLastRef && refCount <= 0)
					InternalDelete(mngr, true);
			}
			// Returns false when the record was not in this folder. A delete done just above still
			// stands.
			if (_parentFolders.Remove(folder) == false)
				return false;

			// The stored ref count always follows the number of parent folders, so the saved
			// header matches the links in memory.
			_vfatRecord._refCount = _parentFolders.Count;
			if (mngr != null && inBatch == false && _vfatRecord._refCount >= 0)
			{
			    mngr.InternalSaveRecordHeader(_vfatRecord);
			}

			folder.InternalRemoveFromFolder(this);

			// need to save after updating the refcount to recover correctly 
			// from being in just the wharehouse (refcount=-1)...
			folder.Save();

			return true;
		}

		/// <summary>
		/// Detaches the stream from its owner before deleting it, so the manager sees it with no
		/// owner (ownerUID -1) and can remove it from the data file.
		/// </summary>
		private bool InternalRemoveAltStream(DataManager mngr, InternalAltStreamRec record)
		{
			if (mngr == null)
				return false;

			_altStreams.Remove(record);

			// must reset owner since we might be doing a move.  By resetting the owner
			// we allow the new owner to set its.  We must delete after we have updated our
			// ownerID since we might have to physically delete the record from a disk file
			// as it doesn't have any owners anymore...
			record._ownerRec = null;
			record._vfatRecord._ownerUID = -1;

			return record.InternalDelete(mngr, true);
		}

		private bool InternalClearAllReferences(DataManager mngr, DataFolder exceptFolder, bool inBatch)
		{
			if (mngr == null)
				return false;

			if (_parentFolders == null || _parentFolders.Count == 0)
				return true;	// no folders parents to remove

			// create a copy of the list because we going to manipulate it while looping over it
			List<DataFolder> folders = new List<DataFolder>(_parentFolders);
			foreach (DataFolder folder in folders)
			{
				if (folder != exceptFolder)
				{
					// Runs in batch mode, so per-folder header saves and deletes are skipped. The
					// single header save follows below.
					InternalRemoveFrom(mngr, folder, false, true);
				}
			}

			if (inBatch == false)
			mngr.InternalSaveRecordHeader(_vfatRecord);

			return true;
		}

		/// <summary>
		/// Writes only the record UIDs, in list order.
		/// </summary>
		protected bool InternalWriteRecordList(BinaryWriter writer, List<DataRecord> recList)
        {
            if (writer == null || recList == null)
            {
                return false;
            }

            foreach (DataRecord rec in recList)
            {
                writer.Write(rec._vfatRecord._recordUID);
            }

            return true;
        }

		protected bool InternalSaveAllInRecordList(DataManager fromMngr, DataManager toMngr, 
												   List<DataRecord> recList,
												   SaveRecurseType recurseType,
												   bool cloneTree,
												   DataFolder parentRec)
		{
			DataRecord[] newRecs;

			return InternalSaveAllInRecordList(fromMngr, toMngr, recList,
												recurseType, cloneTree, parentRec,
												out newRecs);
		}
		/// <summary>
		/// Stops at the first record that fails. newRecs then holds the records saved so far, with
		/// nulls after them.
		/// </summary>
		protected bool InternalSaveAllInRecordList(DataManager fromMngr, DataManager toMngr,
												   List<DataRecord> recList,
												   SaveRecurseType recurseType,
												   bool cloneTree,
												   DataFolder parentRec,
												   out DataRecord[] newRecs)
		{
			if (recList == null)
			{
				newRecs = null;
				return false;
			}

			newRecs = new DataRecord[recList.Count];

			int inx = 0;
			foreach (DataRecord rec in recList)
			{
				DataRecord newRec = rec.InternalSaveAll(fromMngr, toMngr, recurseType,
														cloneTree,
														parentRec);
				if (newRec == null)
					return false;

				newRecs[inx++] = newRec;
			}

			return true;
		}


		protected virtual bool InternalRemoveFromFolder(DataRecord record)
		{
			// return false since the default folder doesn't track records internally
            // ; like standard folders do
            return false;
        }

		protected virtual bool InternalAddToFolder(DataRecord record)
		{
			return false;
		}

        protected virtual bool InternalOnRenameChildRecord(DataRecord record, string oldName)
        {
            // default implementation doesn't care. Folders might.
            return true;
        }
        #endregion

        #region Internal Methods

        internal virtual void OnLoad()
        {
        }

		/// <summary>
		/// Rejects a header whose object type ID does not match this class. The header is copied
		/// because the given instance may be shared, such as a static object in a derived class.
		/// </summary>
		internal bool InternalSetHeaderOnLoad(VFatRecord vfatRecord)
		{
			if (vfatRecord == null || vfatRecord._objectTypeID != ObjectTypeID)
				return false;

			// must make a copy before filling in the new value since this could
			// be a static object defined in the derived (e.g. Folder)
			_vfatRecord = vfatRecord.NewCopyOrClone(true);

			return true;
		}

		/// <summary>
		/// Loading can repeat a parent link, so a folder already listed is accepted without being
		/// added again. The ref count is left as loaded.
		/// </summary>
		internal bool InternalAddToOnLoad(DataFolder folder)
		{
			// this can only be set here on load if our owner is null
			// we cannot add an AltStream record directly to a folder
			if (_ownerRec != null)
				return false;

			if (folder == null)
				return false;

			if (_parentFolders != null && _parentFolders.Contains(folder))
				return true;

			CreateParentList();
			_parentFolders.Add(folder);

			return folder.InternalAddToFolder(this);
		}

		/// <summary>
		/// A stream that already has parent folders was not made by loading and is refused. A
		/// stream already owned by this record is accepted and not added a second time.
		/// </summary>
		internal bool InternalAddAltStreamOnLoad(InternalAltStreamRec record)
		{
			// only set a AltStreamRecord while loading
			if (record == null)
				return false;

			// inverse case, if AltStreamRecord already has a FolderRecord,
			// we were not created during loading...
			if (record._parentFolders != null && record._parentFolders.Count > 0)
				return false;

			// it has already been set...
			if (record._ownerRec != null)
			{
				// can only be one owner for an AltStreamRecord
				if (record._ownerRec != this)
				    return false;
			}

			CreateAltStreamList();
			if (record._ownerRec == null)
			{
				record._vfatRecord._ownerUID = _vfatRecord._recordUID;
				record._ownerRec = this;
				_altStreams.Add(record);
			}

			return true;
		}
		#endregion
    }

    #endregion

    #region ParentFolderCollection Class

    public partial class DataRecord
    {
        public class ParentFolderCollection : IEnumerable
        {
            # region Private and Protected Data Members

            private DataRecord _owner = null;

            #endregion

            #region Public Properties
            /// <summary>
            /// Throws if the owner never created a parent list. The collection is only built along
            /// with that list.
            /// </summary>
            public int Count { get { return _owner._parentFolders.Count; } }
            public DataFolder this[int index] { get { return _owner._parentFolders[index]; } }
            #endregion

            #region ctors, dtors

            private ParentFolderCollection()
            {
            }

            public ParentFolderCollection(DataRecord owner)
            {
                _owner = owner;
            }

            #endregion

            #region Public Methods

            // this all has to do with the List<DataFolder> _parentFolders data member which
            // is really all that is being accessed in these methods.  This is a do nothing class...

            public IEnumerator GetEnumerator()
            {
                return _owner._parentFolders.GetEnumerator();
            }
            public bool Contains(DataFolder folder)
            {
                return _owner._parentFolders.Contains(folder);
            }

            #endregion
        }
    }

    #endregion

    #region AltSteamCollection Class

    public partial class DataRecord
    {
        public class AltStreamCollection : IEnumerable<AltStream>
        {
            #region Private and Protected Data Members

            private DataRecord _owner = null;

            #endregion

            #region Public Properties

            /// <summary>
            /// Built only with the alt stream list, so _altStreams is set whenever this collection
            /// exists.
            /// </summary>
            public int Count { get { return _owner._altStreams.Count; } }
			public AltStream this[int index] { get { return (_owner.GetAltStream(index)); } }

            #endregion

            #region ctors, dtors

            private AltStreamCollection()
            {
            }

            public AltStreamCollection(DataRecord owner)
            {
                _owner = owner;
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Builds a new AltStream wrapper for each index on every pass.
            /// </summary>
            public IEnumerator<AltStream> GetEnumerator()
            {
				if (_owner._altStreams == null)
					yield break;

				for (int inx = 0; inx < _owner._altStreams.Count; inx++)
				{
					yield return _owner.GetAltStream(inx);
				}
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }
    }

    #endregion

    #region AltStream Class

    public partial class DataRecord
    {
        public partial class AltStream
        {
            #region Private and Protected Data Members

            private InternalAltStreamRec _record;

            #endregion

            #region Public Properties

            public int RecordID
            {
                get { return (_record.RecordID); }
            }
            public int OwnerID
            {
                get { return (_record.OwnerID); }
			}
			public int RecordSize
			{
				get { return (_record.RecordSize); }
            }
			public int RecordLocation
			{
				get { return (_record.RecordLocation); }
            }

			public AltStreamCollection AltStreams
			{
				get { return (_record.AltStreams); }
			}

			public DataManager DataManager
			{
				get { return (_record.DataManager); }
			}

			public int DataLocation
			{
				get { return _record._vfatRecord.DataLocation; }
			}
			public int DataLength
			{
				get { return _record._vfatRecord._dataSize; }
			}
			#endregion

			#region ctors, dtors

			private AltStream()
			{
			}

			/// <summary>
			/// A record that is not an internal alt stream leaves _record null, and the methods
			/// then return false.
			/// </summary>
			public AltStream(DataRecord record)
			{
				_record = (record as DataRecord.InternalAltStreamRec);
			}

			#endregion

			#region Public Methods

			public bool Load(DataReaderDelegate reader, object tag = null)
			{
				if (reader == null || _record == null)
					return false;

				if (_record.LoadStream(reader, tag) == false)
					return false;

				return true;
			}

			public bool Save(DataWriterDelegate writer, object tag)
			{
				if (writer == null || _record == null)
					return false;

				if (_record.SaveStream(writer, tag) == false)
					return false;

				return true;
			}
			public bool Save(string fileName)
			{
    			if (_record == null)
					return false;

				if (_record.SaveStream(fileName) == false)
					return false;

				return true;
			}
			public bool Export(string fileName)
			{
				if (_record == null)
					return false;

				if (_record.ExportStream(fileName) == false)
					return false;

				return true;
			}

			/// <summary>
			/// Locks the target manager, then the source manager when it differs. Compression flags
			/// are copied from the source stream. The result is the new index in the target record,
			/// or -1.
			/// </summary>
			public int CopyTo(DataRecord record)
			{
				if (record == null)
					return -1;

				DataManager myMngr = DataManager;
				DataManager hismngr = record.DataManager;
				if (myMngr == null || hismngr == null)
					return -1;

				using (new SyncAutoLock(hismngr))
				{
					using (new SyncAutoLock((hismngr != myMngr) ? myMngr : null))
					{
						InternalAltStreamRec newAltStream = new InternalAltStreamRec();
						newAltStream._ownerRec = record;
						newAltStream._vfatRecord._ownerUID = record._vfatRecord._recordUID;
						newAltStream._vfatRecord.SetCompression(_record._vfatRecord._flags);
						if (myMngr.InternalCopyAltStream(_record._vfatRecord, hismngr,
															newAltStream._vfatRecord,
															newAltStream) == false)
						{
							return -1;
						}

						record.CreateAltStreamList();
						record._altStreams.Add(newAltStream);

						return (record._altStreams.Count - 1);
					}
				}
			}

			#endregion
		}
	}

    #endregion

    #region InternalAltStreamRec Class

    public partial class DataRecord
    {
        internal class InternalAltStreamRec : DataRecord
        {
            #region Internal Properties

            public override DataRecordType RecordType
            {
                get { return DataRecordType.AltStream; }
            }
            public override int ObjectTypeID { get { return 3; } }

            #endregion

            #region ctors, dtors

            public InternalAltStreamRec()
            {
            }


            #endregion

            #region Public Methods

            public bool LoadStream(DataReaderDelegate reader, object tag)
            {
                DataManager mngr = DataManager;
                using (new SyncAutoLock(mngr))
                {
			        return InternalLoadWith(mngr, reader, tag);
                }
			}

			public bool SaveStream(DataWriterDelegate writer, object tag)
			{
				DataManager mngr = DataManager;
				using (new SyncAutoLock(mngr))
				{
				    return InternalSaveWith(mngr, writer, tag);
				}
			}

			public bool SaveStream(string fileName)
			{
				DataManager mngr = DataManager;

				using (new SyncAutoLock(mngr))
				{
				return InternalSaveWith(mngr, fileName);
			}
			}

			public bool ExportStream(string fileName)
			{
				DataManager mngr = DataManager;

				using (new SyncAutoLock(mngr))
				{
				return InternalExport(mngr, fileName);
			}
			}

			#endregion
		}
	}

    #endregion

	#region Miscellaneous Stuff
	public partial class DataRecord
	{
		private enum AddTask
		{
			Add,
			Move,
			Copy
		}

		public enum SaveRecurseType
		{
			None,
			OneLevel,
			All
		}
	}
	#endregion
}
