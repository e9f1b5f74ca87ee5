/*
 * Stores a single HeritageRecording in a DataRecord's alternate stream at slot 0. SaveRecording
 * passes the recording's binary Save as a callback to SaveSpecificAltStream with ZipLib
 * compression, and LoadRecording reads that slot back through the recording's Load. A null
 * recording, or on load a missing stream, yields false.
 */
using DataManager;
using System.Diagnostics;

namespace PelteMex.LWData
{
    public class RecordingDataRecord : DataRecord
    {
        #region Variables
        private const byte _currentVersion = 1;
        #endregion
        #region DataRecord Implementation

        private const int WAV_RECORDING_INDEX = 0;
        public override int ObjectTypeID
        {
            get { return 2030; }
        }

        #endregion
        #region Constructor
        public RecordingDataRecord() : base()
        {
            
        }

        public RecordingDataRecord(string name)
            : base(name)
        {
        }
        #endregion
        #region Public Methods
        public bool LoadRecording(HeritageRecording recording)
        {
            if (recording == null)
            {
                Debug.WriteLine("(RecordingDataRecord.LoadRecording) - Pointer to recording passed is null");
                return false;
            }

            // This is the same slot SaveRecording writes to. When it comes back null there is
            // nothing to read, so the recording is left untouched and false is returned.
            AltStream altStream = GetAltStream(WAV_RECORDING_INDEX);
            if (altStream == null)
            {
                return false;
            }

            return altStream.Load((reader, tag) => recording.Load(reader), null);
        }

        public bool SaveRecording(HeritageRecording recording)
        {
            if (recording == null)
            {
                Debug.WriteLine("(RecordingDataRecord.SaveRecording) - Pointer to recording passed is null");
                return false;
            }

            return SaveSpecificAltStream(WAV_RECORDING_INDEX, (writer, tag) => recording.Save(writer), null, RecordCompressionEnum.ZipLib);
        }

        #endregion
    }
}
