/*
 * Stores a symbol library folder's metadata (flags, family, group and library names, version,
 * stamp, description, composite names) and writes it after the base folder data in a versioned
 * binary layout. ReadData must read the fields in the order WriteData writes them, and the leading
 * version byte decides which optional fields are present. Close finds the symbol behind each
 * SymbolDataRecord and saves all of them into one custom language record.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Brevity;

namespace PelteMex.LWData
{
    public class SymbolDataFolder : DataManager.SortedDataFolder
    {
        #region Private static data
        /// <summary>
        /// Written as the first byte after the base data; ReadData compares it with 2, 3 and 4 to
        /// know which fields the stream holds.
        /// </summary>
        private const byte _currentVersion = 4;
        #endregion Private static data


        #region Public static methods
        #endregion Public static methods


        #region Public methods

        #region Public Properties

        /// <summary>
        ///  Gets the type of the object to save.
        /// </summary>
        public override int ObjectTypeID { get { return 2036; } }

        public Boolean IsReadOnly { get; set; }
        /// <summary>
        /// SymbolDataManager.Close saves and closes the folder only when it is outdated and not
        /// read-only.
        /// </summary>
        public Boolean IsOutdated { get; set; }

        public string FamilyName { get; set; }
        public string GroupName { get; set; }
        public string LibraryName { get; set; }
        public int LibraryVersion { get; set; }
        public string LibraryStamp { get; set; }
        public string LibraryDescription { get; set; }

        public List<string> CompositeNameList { get; set; }
        #endregion properties
        #endregion Public methods

        #region Protected methods
        #endregion Protected methods

        #region private methods
        #endregion private methods
        #region public methods
        #endregion public methods

        /// <summary>
        /// SymbolDataManager.CreateRecord uses this constructor. It starts read-only with GroupName
        /// "\", and ReadData keeps those values when an older stream lacks the fields.
        /// </summary>
        public SymbolDataFolder()
        {
            this.IsReadOnly = true;
            this.CompositeNameList = new List<string>();
            this.GroupName = @"\";
        }

        /// <summary>
        /// Leaves IsReadOnly false and GroupName null.
        /// </summary>
        public SymbolDataFolder(string name, bool isCaseSensitive) : base(name, isCaseSensitive)
        {
            this.CompositeNameList = new List<string>();
        }

        public void Close()
        {
            // Save the language data for the custom culture boss.

            List<Symbol> symbolList = new List<Symbol>();

            foreach (DataManager.DataRecord dataRecord in this.FileCollection)
            {
                SymbolDataRecord symbolRecord = dataRecord as SymbolDataRecord;

                if (symbolRecord == null)
                    continue;
                
                // Throws if a record's name has no symbol, or if a symbol is not linked to exactly
                // one sense that has exactly one symbol; nothing is saved in either case.
                Symbol symbol = LWDataManager.LanguageManager.GetSymbol(symbolRecord.Name);

                if (symbol == null)
                    throw new Exception("Trouble finding symbol. Name: " + symbolRecord.Name);
                
                symbolList.Add(symbol);

                // This is a sanity check - a place to put a Breakpoint in Debug.
                if (symbol.SenseCount != 1 || symbol.DefaultSense.SymbolCount != 1)
                    throw new Exception("Illegal sense-symbol combination");
            }

            // Now save the custom data object.
            CustomLanguageDataRecord customData = (CustomLanguageDataRecord)this.GetRecord("Language");

            // An existing Language record is used first, then CustomLanguage, so only one custom
            // record is kept.
            if (customData == null)
                customData = (CustomLanguageDataRecord)this.GetRecord("CustomLanguage"); // Old file might still be floating around. Don't want a dupilcated record.

            if (customData == null)
            {
                customData = new CustomLanguageDataRecord("CustomLanguage");
                this.Add(customData);
            }

            customData.SaveData(symbolList);
        }

        public override bool WriteData(System.IO.BinaryWriter bw)
        {
            if (!base.WriteData(bw))
                return false;

            bw.Write(_currentVersion);
            bw.Write(this.IsReadOnly);

            // BinaryWriter.Write(string) throws on null, so null or empty values are written as
            // "", and a null comes back as an empty string after a round trip.
            bw.Write(String.IsNullOrEmpty(FamilyName) ? "" : FamilyName);
            bw.Write(String.IsNullOrEmpty(GroupName) ? "" : GroupName);
            bw.Write(String.IsNullOrEmpty(LibraryName) ? "" : LibraryName);
            bw.Write(LibraryVersion);
            bw.Write(String.IsNullOrEmpty(LibraryStamp) ? "" : LibraryStamp);
            bw.Write(String.IsNullOrEmpty(LibraryDescription) ? "" : LibraryDescription);

            bw.Write(CompositeNameList.Count);
            foreach (string item in CompositeNameList)
                bw.Write(item);

            // Runs after the write, so it changes only the in-memory FamilyName; the stream keeps
            // the empty value.
            if (string.IsNullOrEmpty(this.FamilyName))
                this.FamilyName = this.LibraryName;

            return true;
        }

        public override bool ReadData(System.IO.BinaryReader br)
        {
            if (!base.ReadData(br))
                return false;

            // Example: a version 2 stream has no IsReadOnly or GroupName, so those keep their
            // constructor values while FamilyName is read; a version 1 stream also skips
            // FamilyName.
            Byte version = br.ReadByte();

            if (version >= 3)
                IsReadOnly = br.ReadBoolean();

            if (version >= 2)
                FamilyName = br.ReadString();

            if (version >= 4)
                GroupName = br.ReadString();

            LibraryName = br.ReadString();
            LibraryVersion = br.ReadInt32();
            LibraryStamp = br.ReadString();
            LibraryDescription = br.ReadString();

            // A negative count fails the read and leaves the earlier CompositeNameList in place.
            int nCount = br.ReadInt32();
            if (nCount < 0)
                return false;

            CompositeNameList = new List<string>();
            for (int idx = 0; idx < nCount; ++idx)
                CompositeNameList.Add(br.ReadString());

            return true;
        }

        public SymbolDataManager SymbolManager { get { return (SymbolDataManager)DataManager; } }
    }
}
