/*
 * Keeps a name-to-record dictionary in step with the folder's children, so finding a child by name
 * is one dictionary search. Children enter and leave the index through the add, remove and rename
 * hooks. SetCaseSensitive rebuilds the whole index whenever a constructor, CopyOrClone or ReadData
 * sets the case flag. The flag is saved in a versioned block written after the base folder's data.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DataManager
{
    /// <summary>
    /// A folder that keeps its children's names in a sorted index, so finding a child by name
    /// does not walk the list. The children keep the order the folder gives them. Names are
    /// compared without regard to case unless the folder is made case-sensitive; that choice is
    /// saved with the folder.
    /// </summary>
    public class SortedDataFolder : DataFolder
    {
        private const byte _currentVersion = 1;

        private bool _isCaseSensitive;
        private SortedDictionary<string, DataRecord> _index;

        public override int ObjectTypeID
        {
            get { return (int)DataRecordObjectTypes.SortedDataFolder; }
        }

        public bool IsCaseSensitive
        {
            get { return _isCaseSensitive; }
        }

        public SortedDataFolder()
            : this(null, false)
        {
        }

        public SortedDataFolder(string name)
            : this(name, false)
        {
        }

        public SortedDataFolder(string name, bool isCaseSensitive)
            : base(name)
        {
            // Every constructor runs this, so _index exists before GetRecord or the hooks use it.
            SetCaseSensitive(isCaseSensitive);
        }

        public override DataRecord GetRecord(string name)
        {
            DataRecord record;
            // In a case-insensitive folder with two children differing only in case, the index
            // holds the one added or renamed last.
            if (name == null || !_index.TryGetValue(name, out record))
                return null;

            return record;
        }

        public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            // Only a sorted source carries a case flag; any other source leaves this folder's
            // setting unchanged.
            SortedDataFolder folder = srcRecord as SortedDataFolder;
            if (folder != null)
                SetCaseSensitive(folder._isCaseSensitive);

            return base.CopyOrClone(srcRecord, bCopy);
        }

        public override bool ReadData(BinaryReader reader)
        {
            if (!base.ReadData(reader))
                return false;

            // Skips the version byte written by WriteData without checking it.
            reader.ReadByte();
            SetCaseSensitive(reader.ReadBoolean());
            return true;
        }

        public override bool WriteData(BinaryWriter writer)
        {
            if (!base.WriteData(writer))
                return false;

            writer.Write(_currentVersion);
            writer.Write(_isCaseSensitive);
            return true;
        }

        protected override void OnAdd(DataRecord record)
        {
            base.OnAdd(record);
            // Unnamed children stay in the folder but are never indexed, so GetRecord cannot find
            // them.
            if (record.Name != null)
                _index[record.Name] = record;
        }

        protected override void OnRemove(DataRecord record)
        {
            base.OnRemove(record);
            RemoveFromIndex(record, record.Name);
        }

        protected override bool InternalOnRenameChildRecord(DataRecord record, string oldName)
        {
            // Drops the old key first, then indexes the record under its new name.
            RemoveFromIndex(record, oldName);
            if (record.Name != null)
                _index[record.Name] = record;

            return true;
        }

        private void RemoveFromIndex(DataRecord record, string name)
        {
            DataRecord indexed;
            // Removes the entry only when it points at this record, so removing one of two
            // same-named children keeps the other findable.
            if (name != null && _index.TryGetValue(name, out indexed) && indexed == record)
                _index.Remove(name);
        }

        private void SetCaseSensitive(bool isCaseSensitive)
        {
            _isCaseSensitive = isCaseSensitive;
            // With OrdinalIgnoreCase, "Data" and "DATA" are one key.
            SortedDictionary<string, DataRecord> index = new SortedDictionary<string, DataRecord>(
                isCaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
            foreach (DataRecord record in this)
            {
                if (record.Name != null)
                    index[record.Name] = record;
            }
            _index = index;
        }
    }
}
