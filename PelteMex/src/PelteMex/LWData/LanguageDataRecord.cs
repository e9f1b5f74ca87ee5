/*
 * Describes a language record whose record data holds only a version byte, while its content sits
 * in alternate stream 0. LoadData reads that stream into three static token managers shared by
 * every instance. LocalSenseBoss, LocalSymbolBoss and LocalLemmaBoss must be assigned before
 * LoadData runs, because the stream callback casts and calls them. The stream holds a length
 * integer, a header string, an optional date and option list, and then the sense, symbol and lemma
 * blocks.
 */
using System;
using System.IO;
using DataManager;
using System.Collections.Generic;
using Brevity;

namespace PelteMex.LWData
{
    public class LanguageDataRecord : DataManager.DataRecord
    {
        #region Constants

        private const byte _currentVersion = 1;

        #endregion // Constants
        #region Properties

        /// <summary>
        /// Static and shared: LoadData on any instance refills these same managers, replacing what
        /// an earlier call on another record loaded.
        /// </summary>
        public static SymbolBoss LocalSymbolBoss { get; set; }
        public static SenseBoss LocalSenseBoss { get; set; }
        public static LemmaBoss LocalLemmaBoss { get; set; }


        public override int ObjectTypeID
        {
            get { return (int)ObjectTypeEnum.LanguageDataRecord; }
        }

        public SymbolDataFolder SymbolFolder { get { return (SymbolDataFolder)base.ParentFolders[0]; } }

        #endregion // Properties

        public LanguageDataRecord() : base()
        {
        }

        public LanguageDataRecord(string name) : base(name)
        {
        }

        public override bool CopyOrClone(DataRecord sourceRecord, bool useCopy)
        {
            if (!(sourceRecord is LanguageDataRecord))
                return false;

            if (!base.CopyOrClone(sourceRecord, useCopy))
                return false;

            return true;
        }

        public override bool ReadData(System.IO.BinaryReader br)
        {
            if (!base.ReadData(br))
                return false;

            // Consumed only to keep the reader aligned with WriteData; the value is discarded.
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

        public bool SaveData()
        {
            return true;
        }

        public void LoadData()
        {
            // A record without alternate stream 0 has nothing stored, so loading quietly does
            // nothing.
            AltStream altIndex = GetAltStream(0);
            if (altIndex == null)
                return;

            altIndex.Load((br, param) =>
            {
                var serializationContext = new SerializationContext()
                {
                    UseKeysForTags = false,
                    LoadTagDefinitions = false,
                    IncludeTagDefinitions = false,
                    SortPartemes = false,
                };

                // Fields must be read in stored order, because each read, including each manager's
                // LoadFromBinary, continues from where the previous one stopped.
                int fileLength = br.ReadInt32();
                string boilerplate = br.ReadString();
                // The date and option strings are present only when the leading integer is at
                // least 9. With a smaller value the reader goes straight from the header string to
                // the sense block. Both are read only to advance the stream.
                if (fileLength >= 9)
                {
                    DateTime saveDate = new DateTime(br.ReadInt64()); 
                    int optionCount = br.ReadInt32();
                    var options = new List<string>();
                    for (int i = 0; i < optionCount; ++i)
                        options.Add(br.ReadString());
                }

                ((TokenBoss)LocalSenseBoss).LoadFromBinary(br, 1, serializationContext);
                ((TokenBoss)LocalSymbolBoss).LoadFromBinary(br, 1, serializationContext);
                ((TokenBoss)LocalLemmaBoss).LoadFromBinary(br, 1, serializationContext);
                
                return true;
            }, null);
        }
    } // class LanguageDataRecord
} // namespace PelteMex.LWData
