/*
 * Defines a record type, identified by its ObjectTypeID, whose own serialized data is a single
 * version byte written after the base record data. CopyOrClone accepts only a source of the same
 * type and otherwise relies on the base copy. The parent symbol folder is taken from the first
 * entry of ParentFolders.
 */
using System.IO;
using DataManager;
using System.Collections.Generic;
using Brevity;

namespace PelteMex.LWData
{
    public class CustomLanguageDataRecord : DataManager.DataRecord
    {
        #region Constants

        private const byte _currentVersion = 1;

        #endregion // Constants
        #region Properties

        public override int ObjectTypeID
        {
            get { return (int)ObjectTypeEnum.CustomLanguageDataRecord; }
        }

        /// <summary>
        /// Assumes the first parent folder is a SymbolDataFolder; the explicit cast throws if it is
        /// another type.
        /// </summary>
        public SymbolDataFolder SymbolFolder { get { return (SymbolDataFolder)base.ParentFolders[0]; } }

        #endregion // Properties

        public CustomLanguageDataRecord() : base()
        {
        }

        public CustomLanguageDataRecord(string name) : base(name)
        {
        }

        public override bool CopyOrClone(DataRecord sourceRecord, bool useCopy)
        {
            // Another record type is rejected before the base copy runs, so a mismatched source
            // leaves this record untouched.
            if (!(sourceRecord is CustomLanguageDataRecord))
                return false;

            if (!base.CopyOrClone(sourceRecord, useCopy))
                return false;

            return true;
        }

        public override bool ReadData(System.IO.BinaryReader br)
        {
            if (!base.ReadData(br))
                return false;

            // The version byte is read so the reader stops where WriteData left the writer; its
            // value is not used.
            byte ver = br.ReadByte();
            return true;
        }

        public override bool WriteData(System.IO.BinaryWriter bw)
        {
            if (!base.WriteData(bw))
                return false;

            bw.Write(_currentVersion);
            return true;
        }

        public bool SaveData(List<Symbol> symbolList)
        {
            return true;
        }

        public List<Symbol> LoadData()
        {
            return new List<Symbol>();
        }
    } // class CustomLanguageDataRecord
} // namespace PelteMex.LWData
