using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace DataManager
{
    /// <summary>
    /// A record that holds other records in order. Its data is its name and the UIDs of its
    /// children; on load the UIDs are turned back into records by InternalResolveLoad. Names are
    /// compared without regard to case.
    /// </summary>
    public class DataFolder : DataRecord, IEnumerable<DataRecord>
    {
        private const byte _currentVersion = 1;

        private List<DataRecord> _records = new List<DataRecord>();
        private List<int> _loadedRecordIDs = null;

        public override DataRecordType RecordType
        {
            get { return DataRecordType.Folder; }
        }

        public override int ObjectTypeID
        {
            get { return (int)DataRecordObjectTypes.DataFolder; }
        }

        public int Count
        {
            get { return _records.Count; }
        }

        /// <summary>
        /// Null outside the folder's range, which the record walks stop on.
        /// </summary>
        public DataRecord this[int index]
        {
            get { return index >= 0 && index < _records.Count ? _records[index] : null; }
        }

        /// <summary>
        /// The records that are not folders, in folder order.
        /// </summary>
        public IEnumerable<DataRecord> FileCollection
        {
            get
            {
                foreach (DataRecord record in _records.ToArray())
                {
                    if (!record.IsFolder)
                        yield return record;
                }
            }
        }

        public DataFolder()
        {
        }

        public DataFolder(string name)
            : base(name)
        {
        }

        public IEnumerator<DataRecord> GetEnumerator()
        {
            return ((IEnumerable<DataRecord>)_records.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds the record to this folder and saves both when the folder is in a file. Returns the
        /// record the folder now holds, or null when the record cannot be added.
        /// </summary>
        public DataRecord Add(DataRecord record)
        {
            if (record == null)
                return null;

            return record.AddTo(this);
        }

        /// <summary>
        /// Removes the record from this folder; a record left in no folder is deleted.
        /// </summary>
        public bool Remove(DataRecord record)
        {
            if (record == null)
                return false;

            return record.RemoveFrom(this);
        }

        public virtual bool Contains(string name)
        {
            return GetRecord(name) != null;
        }

        public bool Contains(DataRecord record)
        {
            return _records.Contains(record);
        }

        public int IndexOf(DataRecord record)
        {
            return _records.IndexOf(record);
        }

        /// <summary>
        /// The child with this name, or null.
        /// </summary>
        public virtual DataRecord GetRecord(string name)
        {
            if (name == null)
                return null;

            foreach (DataRecord record in _records)
            {
                if (string.Equals(record.Name, name, StringComparison.OrdinalIgnoreCase))
                    return record;
            }

            return null;
        }

        /// <summary>
        /// The name itself when no child has it, else its base name (without a trailing number)
        /// followed by the first free number from 2: "Page" gives "Page 2", "Page 2" gives "Page 3".
        /// </summary>
        public string GenerateUniqueName(string name)
        {
            if (!Contains(name))
                return name;

            string baseName = PelteMex.Core.NameValidator.BaseName(name);
            for (int number = 2; ; number++)
            {
                string candidate = baseName + " " + number;
                if (!Contains(candidate))
                    return candidate;
            }
        }

        /// <summary>
        /// Adds the record after afterRecord, or first when afterRecord is null.
        /// </summary>
        public DataRecord Insert(DataRecord record, DataRecord afterRecord)
        {
            return record == null ? null : record.InsertInto(this, afterRecord);
        }

        /// <summary>
        /// Copies every child into destFolder. newRecs holds the copies made, in order; it stops at
        /// the first child that cannot be copied.
        /// </summary>
        public bool CopyContentsTo(DataFolder destFolder, out DataRecord[] newRecs)
        {
            DataRecord[] records = _records.ToArray();
            newRecs = new DataRecord[records.Length];
            if (destFolder == null)
                return false;

            for (int inx = 0; inx < records.Length; inx++)
            {
                newRecs[inx] = records[inx].CopyTo(destFolder);
                if (newRecs[inx] == null)
                    return false;
            }

            return true;
        }

        public DataFolder GetFolder(string name)
        {
            return GetRecord(name) as DataFolder;
        }

        /// <summary>
        /// The child folders in order; with recurse each is followed by its own folders.
        /// </summary>
        public List<DataFolder> GetFolders(bool recurse)
        {
            List<DataFolder> folders = new List<DataFolder>();
            foreach (DataRecord record in _records)
            {
                DataFolder folder = record as DataFolder;
                if (folder == null)
                    continue;

                folders.Add(folder);
                if (recurse)
                    folders.AddRange(folder.GetFolders(true));
            }

            return folders;
        }

        /// <summary>
        /// Follows a path of names separated by '\' or '/' from this folder. "." stays, ".."
        /// goes to the first parent, and a leading separator starts at the manager's default
        /// folder (or the top of this tree when it has no manager).
        /// </summary>
        public DataRecord GetRecordRelative(string recordPath)
        {
            if (recordPath == null)
                return null;

            DataRecord current = this;
            if (recordPath.Length > 0 && (recordPath[0] == DIR_SEPARATOR_CHAR || recordPath[0] == DIR_ALT_SEPARATOR_CHAR))
            {
                DataManager mngr = DataManager;
                if (mngr != null && mngr.DefaultFolder != null)
                    current = mngr.DefaultFolder;
                else
                {
                    while (current.FirstParent != null)
                        current = current.FirstParent;
                }
            }

            string[] parts = recordPath.Split(new char[] { DIR_SEPARATOR_CHAR, DIR_ALT_SEPARATOR_CHAR });
            foreach (string part in parts)
            {
                if (part.Length == 0 || part == CURRENT_DIR_SINGLEDOT)
                    continue;

                DataFolder folder = current as DataFolder;
                if (folder == null)
                    return null;

                current = (part == PARENT_DIR_DOUBLEDOT) ? folder.FirstParent : folder.GetRecord(part);
                if (current == null)
                    return null;
            }

            return current;
        }

        /// <summary>
        /// Moves record to just after afterRecord, or to the front when afterRecord is null, and
        /// saves the folder when asked and it is in a file.
        /// </summary>
        public bool SetOrderOf(DataRecord record, DataRecord afterRecord, bool save)
        {
            int index = _records.IndexOf(record);
            if (index < 0 || record == afterRecord)
                return false;

            _records.RemoveAt(index);
            int newIndex = (afterRecord == null) ? 0 : _records.IndexOf(afterRecord) + 1;
            if (afterRecord != null && newIndex == 0)
            {
                _records.Insert(index, record);
                return false;
            }
            _records.Insert(newIndex, record);

            if (save && DataManager != null)
                return Save();

            return true;
        }

        public override bool ReadData(BinaryReader reader)
        {
            if (!base.ReadData(reader))
                return false;

            reader.ReadByte();
            int count = reader.ReadInt32();
            if (count < 0)
                return false;

            _loadedRecordIDs = new List<int>(count);
            for (int inx = 0; inx < count; inx++)
                _loadedRecordIDs.Add(reader.ReadInt32());

            return true;
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (!base.WriteData(writer))
                return false;

            writer.Write(_currentVersion);
            writer.Write(_records.Count);
            return InternalWriteRecordList(writer, _records);
        }

        public override bool RecursiveHasAltStreams()
        {
            if (base.RecursiveHasAltStreams())
                return true;

            foreach (DataRecord record in _records)
            {
                if (record.RecursiveHasAltStreams())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Called as a child joins the folder, before it is in the list; the base puts it at the
        /// end.
        /// </summary>
        protected virtual void OnAdd(DataRecord record)
        {
            _records.Add(record);
        }

        /// <summary>
        /// Called as a child leaves the folder; the base takes it out of the list.
        /// </summary>
        protected virtual void OnRemove(DataRecord record)
        {
            _records.Remove(record);
        }

        protected override bool InternalAddToFolder(DataRecord record)
        {
            if (record == null || _records.Contains(record))
                return false;

            OnAdd(record);
            return true;
        }

        protected override bool InternalRemoveFromFolder(DataRecord record)
        {
            if (record == null || !_records.Contains(record))
                return false;

            OnRemove(record);
            return true;
        }

        /// <summary>
        /// Saves this folder, then its children (one level or the whole tree), then the folder
        /// again, now that its children have their UIDs.
        /// </summary>
        protected override DataRecord InternalSaveAll(DataManager fromMngr, DataManager toMngr,
                                                      SaveRecurseType recurseType, bool cloneTree,
                                                      DataFolder parentRec)
        {
            DataRecord newMe = base.InternalSaveAll(fromMngr, toMngr, recurseType, cloneTree, parentRec);
            DataFolder newFolder = newMe as DataFolder;
            if (newFolder == null || recurseType == SaveRecurseType.None)
                return newMe;

            SaveRecurseType childRecurse = (recurseType == SaveRecurseType.OneLevel) ? SaveRecurseType.None : recurseType;
            if (!InternalSaveAllInRecordList(fromMngr, toMngr, new List<DataRecord>(_records), childRecurse,
                                             cloneTree, newFolder))
                return null;

            if (toMngr != null && newFolder.Count > 0 && !newFolder.InternalSaveWith(toMngr, null, null))
                return null;

            return newMe;
        }

        /// <summary>
        /// Takes every child out first; a child that was only here is deleted with the folder.
        /// </summary>
        protected override bool InternalDelete(DataManager mngr, bool inBatch)
        {
            foreach (DataRecord record in _records.ToArray())
                record.RemoveFrom(this, true);

            return base.InternalDelete(mngr, inBatch);
        }

        /// <summary>
        /// Links the children read by ReadData. A UID with no loaded record is dropped.
        /// </summary>
        internal bool InternalResolveLoad(DataManager mngr, bool validateLoad)
        {
            if (_loadedRecordIDs == null)
                return true;

            foreach (int recordID in _loadedRecordIDs)
            {
                DataRecord record = mngr.GetRecord(recordID);
                if (record != null && record != this)
                    record.InternalAddToOnLoad(this);
            }

            _loadedRecordIDs = null;
            return true;
        }
    }
}
