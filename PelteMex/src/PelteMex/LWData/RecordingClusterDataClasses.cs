using System;
using System.Collections.Generic;
using System.IO;


namespace PelteMex.LWData
{
    /// <summary>
    /// Serialized layout: version byte, recording count byte, then each recording in order.
    /// </summary>
    public class HeritageRecordingCluster
    {
        #region Variables
        private const byte CurrentVersion = 1;
        #endregion
        #region Properties
        /// <summary>
        /// Because a recording cluster is stored in a symbol, every recording cluster must have a word
        /// that it represents as well
        /// </summary>
        public string Word { get; set; }
        public List<HeritageRecording> RecordingList { get; set; }
        /// <summary>
        /// Returns the number of recordings within the cluster
        /// </summary>
        public Int32 RecordingCount 
        { 
            get
            { 
                if (RecordingList != null)
                {
                    return RecordingList.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adds a recording to this cluster
        /// </summary>
        /// <param name="recording"></param>
        public void AddRecording(HeritageRecording recording)
        {
            if (RecordingList == null)
            {
                RecordingList = new List<HeritageRecording>();
            }

            RecordingList.Add(recording);
        }
        #endregion
        #region Read/Write Methods
        /// <summary>
        /// Saves a cluster to a binary writer
        /// </summary>
        public bool Save(BinaryWriter bw)
        {
            bw.Write(CurrentVersion);

            // Write the RecordingCount
            bw.Write((byte)RecordingCount);
            
            // Write the recording items
            if (RecordingCount > 0)
            {
                foreach (HeritageRecording recording in RecordingList)
                {
                    recording.Save(bw);
                }
            }

            return true;
        }

        /// <summary>
        /// Loads a cluster from a binary reader
        /// </summary>
        public bool Load(BinaryReader br)
        {
            // The version is read but not used to choose a layout.
            byte version = br.ReadByte();

            byte recordingCount = br.ReadByte();
            RecordingList = new List<HeritageRecording>(recordingCount);
            for (byte byteRecord = 0; byteRecord < recordingCount; ++byteRecord)
            {
                HeritageRecording recording = new HeritageRecording();
                recording.Load(br);
                RecordingList.Add(recording);
            }
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Serialized layout: version byte, CompositePOS and Word as length-prefixed strings, then an
    /// Int32 byte count followed by the bytes.
    /// </summary>
    public class HeritageRecording
    {
        #region Variables
        private const byte CurrentVersion = 1;
        #endregion
        #region Properties
        public string CompositePOS { get; set; }
        public string Word{ get; set; }
        public byte[] Buffer { get; set; }

        /// <summary>
        /// Returns null or empty unchanged, so callers must still check for null.
        /// </summary>
        public string LowerCompositePOS
        { 
            get 
            { 
                if (!string.IsNullOrEmpty(CompositePOS))
                {
                    return CompositePOS.ToLower();
                }
                return CompositePOS;
            }
        }

        public bool HasWord { get { return !string.IsNullOrEmpty(this.Word); } }
        #endregion

        #region Read/Write Methods
        /// <summary>
        /// Saves a recording to a binary writer
        /// </summary>
        public bool Save(BinaryWriter bw)
        {
            bw.Write(CurrentVersion);
            // BinaryWriter throws on a null string, so CompositePOS must be set before saving.
            bw.Write(CompositePOS);

            // MSTTS-914: possibly had issues with null strings when trying to saving binary recording data.  null string is no different than empty string
            if (Word == null)
            {
                bw.Write(String.Empty);
            }
            else
            {
                bw.Write(Word);
            }

            // Write the buffer
            bw.Write(Buffer.Length);
            bw.Write(Buffer);
            return true;
        }

        /// <summary>
        /// loads a recording from a binary reader
        /// </summary>
        public bool Load(BinaryReader br)
        {
            byte version = br.ReadByte();
            CompositePOS = br.ReadString();
            Word = br.ReadString();

            int bufferSize = br.ReadInt32();

            // ReadBytes returns fewer bytes than asked for if the stream ends early, so a cut-off
            // recording loads short without an error.
            Buffer = br.ReadBytes(bufferSize);
            return true;
        }
        #endregion

    }
}
