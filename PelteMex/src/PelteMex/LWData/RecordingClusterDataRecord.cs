/*
 * Stores a HeritageRecordingCluster inside a DataRecord by routing the cluster's binary Save and
 * Load through the record's alternate stream at slot 0. Saving passes the cluster's Save as a
 * callback to SaveSpecificAltStream with ZipLib compression. Loading fetches the same slot and
 * hands its reader to the cluster's Load. Both paths return false for a null cluster, and loading
 * also returns false when the record has no stream at that slot.
 */
using DataManager;
using System.Diagnostics;


namespace PelteMex.LWData
{
    public class RecordingClusterDataRecord : DataRecord
    {
        #region Variables
        private const byte _currentVersion = 1;
        #endregion

        #region DataRecord Implementation

        /// <summary>
        /// Load and save must use the same slot, or a saved cluster would not be found when read
        /// back.
        /// </summary>
        private const int WAV_RECORDING_INDEX = 0;
        public override int ObjectTypeID
        {
            get { return 2031; }
        }

        #endregion

        #region Constructor
        public RecordingClusterDataRecord() : base()
        {
        }

        public RecordingClusterDataRecord(string name):base(name)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a fresh cluster and returns it only when loading reported success; otherwise the
        /// caller gets null rather than a possibly partly filled cluster.
        /// </summary>
        public HeritageRecordingCluster LoadRecordingCluster()
        {
            HeritageRecordingCluster recordingCluster = new HeritageRecordingCluster();
            if (LoadRecordingCluster(recordingCluster))
            {
                return recordingCluster;
            }
            return null;
        }

        public bool LoadRecordingCluster(HeritageRecordingCluster recordingCluster)
        {
            if (recordingCluster == null)
            {
                Debug.WriteLine("(RecordingClusterDataRecord.LoadRecordingCluster) - Pointer to recording passed is null");
                return false;
            }

            AltStream altStream = GetAltStream(WAV_RECORDING_INDEX);
            if (altStream == null)
            {
                return false;
            }

            // The callback ignores the tag and reads the cluster straight from the reader; the
            // method returns whatever the stream's Load reports.
            return altStream.Load((reader, tag) => recordingCluster.Load(reader), null);
        }

        public bool SaveRecordingCluster(HeritageRecordingCluster recordingCluster)
        {
            if (recordingCluster == null)
            {
                Debug.WriteLine("(RecordingDataRecord.SaveRecording) - Pointer to recording passed is null");
                return false;
            }
            
            return SaveSpecificAltStream(WAV_RECORDING_INDEX, (writer, tag) => recordingCluster.Save(writer), null, RecordCompressionEnum.ZipLib);
        }
       
        #endregion
    }
}
