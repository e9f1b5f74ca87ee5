using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;

namespace DataManager
{
    /// <summary>
    /// Provides an extensible data file system. To create a specialized data manager object you may override
    /// CreateFileHeader(), CreateRootFolder() and CreateRecord(). CreateRecord accepts an object type id.
    /// You will need to replicate the functionality of DataRoot Folder as needed for your specific requirements.
    /// </summary>
    public class DataManager
    {
        private class DataRootFolder : DataFolder
        {
            private DataManager _dataManager;

            public override DataManager DataManager
            {
                get { return _dataManager; }
            }

            public override DataRecordType RecordType
            {
                get { return DataRecordType.RootFolder; }
            }

            public override int ObjectTypeID
            {
                get { return (int)DataRecordObjectTypes.RootFolder; }
            }

            public DataRootFolder(DataManager dataManager)
                : base("Root")
            {
                _dataManager = dataManager;
            }
        }

        private const int MinFreeRecordSalvage = 66;

        private DataFolder _rootFolder;
        private VFatFileHeader _fileHeader;
        private List<VFatRecord> _freeRecords;
        private string _fullPath;
        private bool _isOpen;

        protected Stream _fileStream;
        protected BinaryReader _fileReader;
        protected BinaryWriter _fileWriter;
        protected FileAccess _fileAccess;

        private MemoryStream _memStream;
        private BinaryReader _memReader;
        private BinaryWriter _memWriter;

        private MemoryStream _zipMemStream;
        private byte[] _zipBuffer;

        private SortedDictionary<int, DataRecord> _recordDictionary;

        private static readonly object MyInternalLocalRecordLock = new object();

        /// <summary>
        /// An object may override this method and return the correct VFatFileHeader for the
        /// subclasses internal data.
        /// </summary>
        /// <returns></returns>
        protected virtual VFatFileHeader CreateFileHeader()
        {
            return new VFatFileHeader();
        }

        /// <summary>
        /// If DefaultCreateRecord does not return a valid object, this method will be called to
        /// allow an overriden class to construct the object of type DataRecord.
        /// </summary>
        /// <param name="objectType">Internal Object type of created DataRecord</param>
        /// <returns>A valid instance of DataRecord</returns>
        protected virtual DataRecord CreateRecord(int objectType)
        {
            return null;
        }

        /// <summary>
        /// A DataManager must create its 'root' folder based off who (subclass) is asked.
        /// NOTE: Only DataRecords of type RootFolder do not have a parent folder.
        /// </summary>
        /// <param name="manager">DataManager the root folder will be associated to.</param>
        /// <returns>An instance of DataFolder that represents the 'root' of all DataFolders.</returns>
        protected virtual DataFolder CreateRootFolder(DataManager manager)
        {
            return new DataRootFolder(manager);
        }

        /// <summary>
        /// Retrieves the state of the current DataManager.
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
        }

        /// <summary>
        /// Retrieves the full path of the opened DataManager file.
        /// </summary>
        public string FullPath
        {
            get { return _fullPath; }
        }

        /// <summary>
        /// Retrieves or sets the entire root folder of the opened DataManager.
        /// </summary>
        public DataFolder RootFolder
        {
            get { return _rootFolder; }
            set { _rootFolder = value; }
        }

        /// <summary>
        /// Retrieves the DataFolder that new DataRecords should be placed to achieve fastest
        /// load times.
        /// </summary>
        public virtual DataFolder DefaultFolder
        {
            get { return _rootFolder; }
        }

        /// <summary>
        /// Constructor for DataManager.
        /// </summary>
        public DataManager()
        {
            _fileHeader = CreateFileHeader();
            _freeRecords = new List<VFatRecord>();

            _memStream = new MemoryStream(256 * 1024);
            _memReader = new BinaryReader(_memStream, Encoding.Unicode);
            _memWriter = new BinaryWriter(_memStream, Encoding.Unicode);

            _zipMemStream = new MemoryStream(256 * 1024);

            _recordDictionary = new SortedDictionary<int, DataRecord>();
        }

        /// <summary>
        /// Opens a file for the current DataManager in read/write access.
        /// </summary>
        /// <param name="fileName">Name and path of the file to open.</param>
        /// <returns>True for success, False otherwise.</returns>
        public bool Open(string fileName)
        {
            return Open(fileName, FileAccess.ReadWrite, true);
        }

        /// <summary>
        /// Opens a file for the current DataManager in ReadOnly access.
        /// </summary>
        /// <param name="fileName">Name and path of the file to open.</param>
        /// <returns>True for success, False otherwise.</returns>
        public bool OpenReadOnly(string fileName)
        {
            return Open(fileName, FileAccess.Read, true);
        }

        /// <summary>
        /// Opens a file for the current DataManager with the specified FileAccess.
        /// </summary>
        /// <param name="fileName">Name and path of the file to open.</param>
        /// <param name="fileAccess">Access rights to apply to the open file.</param>
        /// <returns>True for success, False otherwise.</returns>
        public bool Open(string fileName, FileAccess fileAccess)
        {
            return Open(fileName, fileAccess, true);
        }

        /// <summary>
        /// Opens a file for the current DataManager with the specified FileAccess.
        /// </summary>
        /// <param name="stream">Stream associated for opened file.</param>
        /// <param name="fileAccess">Access rights to apply to the open file.</param>
        /// <returns>True for success, False otherwise.</returns>
        public bool Open(Stream stream, FileAccess fileAccess)
        {
            return Open(stream, fileAccess, true, null, true);
        }

        /// <summary>
        /// Opens a file for the current DataManager with the specified access right and validate
        /// content flag.
        /// </summary>
        /// <param name="fileName">Name and path of the file to open.</param>
        /// <param name="fileAccess">Access rights to apply to the open file.</param>
        /// <param name="validateLoad">Flag instructs open to perform structural validation during open.</param>
        /// <returns>True for success, False otherwise.</returns>
        public bool Open(string fileName, FileAccess fileAccess, bool validateLoad)
        {
            return Open(fileName, fileAccess, validateLoad, null);
        }

        /// <summary>
        /// Opens a file for the current DataManager with the specified access right and validate
        /// content flag.
        /// </summary>
        /// <param name="fileName">Name and path of the file to open.</param>
        /// <param name="fileAccess">Access rights to apply to the open file.</param>
        /// <param name="validateLoad">Flag instructs open to perform structural validation during open.</param>
        /// <param name="typesToLoad">Array of object types associated with the objects you wish to load. If NULL,
        /// then all objects get loaded.</param>
        /// <returns>True for success, False otherwise.</returns>
        public bool Open(string fileName, FileAccess fileAccess, bool validateLoad, int[] typesToLoad)
        {
            if (_isOpen)
                return false;

            _fullPath = Path.GetFullPath(fileName);
            bool exists = File.Exists(_fullPath);

            FileStream fileStream = null;
            switch (fileAccess)
            {
                case FileAccess.Read:
                    fileStream = new FileStream(_fullPath, FileMode.Open, fileAccess, FileShare.Read, 4096, FileOptions.WriteThrough);
                    break;

                case FileAccess.ReadWrite:
                    fileStream = new FileStream(_fullPath, FileMode.OpenOrCreate, fileAccess, FileShare.Read, 4096, FileOptions.WriteThrough);
                    break;

                default:
                    throw new System.InvalidOperationException(string.Format("Unsupported file access mode ${0}", fileAccess));
            }

            return Open(fileStream, fileAccess, validateLoad, typesToLoad, exists);
        }

        /// <summary>
        /// Opens a file for the current DataManager with the specified access right and validate
        /// content flag.
        /// </summary>
        /// <param name="fileSteam">Stream associated for opened file.</param>
        /// <param name="fileAccess">Access rights to apply to the open file.</param>
        /// <param name="validateLoad">Flag instructs open to perform structural validation during open.</param>
        /// <returns>True for success, False otherwise.</returns>
        public bool Open(Stream fileSteam, FileAccess fileAccess, bool validateLoad)
        {
            return Open(fileSteam, fileAccess, validateLoad, null, true);
        }

        /// <summary>
        /// Opens a file for the current DataManager with the specified access right and validate
        /// content flag.
        /// </summary>
        /// <param name="fileSteam">Stream associated for opened file.</param>
        /// <param name="fileAccess">Access rights to apply to the open file.</param>
        /// <param name="validateLoad">Flag instructs open to perform structural validation during open.</param>
        /// <param name="typesToLoad">Array of object types associated with the objects you wish to load. If NULL,
        /// then all objects get loaded.</param>
        /// <param name="exists">Flag indicates the stream already holds DataManager content to load.</param>
        /// <returns>True for success, False otherwise.</returns>
        public virtual bool Open(Stream fileSteam, FileAccess fileAccess, bool validateLoad, int[] typesToLoad, bool exists)
        {
            if (_isOpen)
                return false;

            _fileAccess = fileAccess;
            _fileStream = fileSteam;
            _fileReader = null;
            _fileWriter = null;

            try
            {
                _fileReader = new BinaryReader(_fileStream, Encoding.Unicode);
                if (_fileAccess != FileAccess.Read)
#pragma warning disable CA2000 // Dispose objects before losing scope
                    _fileWriter = new BinaryWriter(_fileStream, Encoding.Unicode);
            }
            catch (System.Exception)
            {
                return false;
            }
#pragma warning restore CA2000

            // A new stream gets a header and a saved root folder; an existing one is loaded.
            // _isOpen is set before any cleanup so that Close runs and releases the streams.
            bool cleanUp = false;
            if (_fileHeader == null)
                return false;
            else if (exists == true)
            {
                if (!LoadFile(validateLoad, typesToLoad))
                    cleanUp = true;
            }
            else
            {
                // A read-only stream without content cannot be initialized, so opening fails.
                if (_fileWriter == null || !_fileHeader.WriteData(_fileWriter))
                {
                    cleanUp = true;
                }
                else
                {
                    _rootFolder = CreateRootFolder(this);
                    _rootFolder.Save();
                    Flush();
                }
            }

            _isOpen = true;
            if (cleanUp)
                Close();

            return !cleanUp;
        }

        /// <summary>
        /// Closes the opened DataManager file.
        /// </summary>
        /// <returns>True for success, False otherwise.</returns>
        public virtual bool Close()
        {
            // Close flushes and disposes the streams, then clears in-memory state. The header
            // object is reset rather than recreated, so the instance can be reopened.
            if (!_isOpen)
                return false;

            Flush();

            if (_fileStream != null)
                _fileStream.Close();
            if (_fileReader != null)
                _fileReader.Close();
            if (_fileWriter != null)
                _fileWriter.Close();

            _recordDictionary.Clear();
            _freeRecords.Clear();

            _rootFolder = null;
            _fileHeader.Reset();

            _isOpen = false;
            return true;
        }

        /// <summary>
        /// Retrieved the current file bytes not used by any records.
        /// </summary>
        /// <returns>Number of bytes that are unused in the DataManager file.</returns>
        public int GetUnusedSpace()
        {
            if (!_isOpen)
                return 0;

            int freeSpace = 0;
            foreach (VFatRecord rec in _freeRecords)
                freeSpace += rec._recordSize;

            return freeSpace;
        }

        /// <summary>
        /// Retrieved the percentage of file bytes that are unused.
        /// </summary>
        /// <returns>Percentage of unused space.</returns>
        public float GetUnusedPercent()
        {
            if (!_isOpen || _fileStream == null)
                return 0.0f;
            // Percentage of the file length in free blocks. For example, 25,000 free bytes in a
            // 100,000-byte file gives 25.
            return 100.0f * ((float)GetUnusedSpace() / (float)_fileStream.Length);
        }

        /// <summary>
        /// Retrieves a DataRecord for the associated UID.
        /// </summary>
        /// <param name="recordUID">Record unique identifier.</param>
        /// <returns>An opened instance of DataRecord, null on failure.</returns>
        public DataRecord GetRecord(int recordUID)
        {
            DataRecord rec;
            if (!_recordDictionary.TryGetValue(recordUID, out rec))
                return null;

            return rec;
        }

        /// <summary>
        /// Retrieves a DataRecord instance for the specified path.
        /// </summary>
        /// <param name="recordPath">Specilized path to the record requested.</param>
        /// <returns>An instance of DataRecord on success, null otherwise.</returns>
        public DataRecord GetRecord(string recordPath)
        {
            if (_rootFolder == null)
                return null;
            return _rootFolder.GetRecordRelative(recordPath);
        }

        /// <summary>
        /// Compacts the file associated with the opened DataManager.
        /// </summary>
        /// <param name="reOpen">If file is originally openned, this flag will reopen the file again.</param>
        /// <returns>True for success, False otherwise.</returns>
        public bool CompactFile(bool reOpen)
        {
            // The open file is compacted into a temp file that replaces the original. If
            // compaction fails, the original stays untouched and open.
            string fileName = FullPath;
            FileStream openFileStream = _fileStream as FileStream;
            if (string.IsNullOrEmpty(fileName) || openFileStream == null || !string.Equals(Path.GetFullPath(openFileStream.Name), fileName, StringComparison.Ordinal))
                return false;
            string tempFile = Path.GetTempFileName();
            FileAccess access = _fileAccess;
            bool openFile = IsOpen;

            // This fails when no file is open, so Close and the file swap only run after a
            // successful copy.
            if (!CompactFile(tempFile))
                return false;

            Close();
            File.Delete(fileName);
            File.Copy(tempFile, fileName);
            File.Delete(tempFile);

            return (openFile == true && reOpen == true ? Open(fileName, access) : true);
        }

        /// <summary>
        /// Compacts the file associated with the opened DataManager.
        /// </summary>
        /// <param name="toFileName">Filename of filename to copy open file to.</param>
        /// <returns>True for success, False otherwise.</returns>
        public bool CompactFile(string toFileName)
        {
            if (!_isOpen)
                return false;

            try
            {
                FileStream fileStream = new FileStream(toFileName, FileMode.Create, FileAccess.ReadWrite);
                BinaryWriter writer = new BinaryWriter(fileStream, Encoding.Unicode);
                bool earlyExit = true;

                // Copies the header and then every non-free record, trimmed to exactly 50 header
                // bytes plus _dataSize. Free blocks are dropped, so the output has no gaps. Record
                // UIDs and contents are kept.
                if (Seek(0) && _fileHeader.ReadData(_fileReader) && _fileHeader.WriteData(writer))
                {
                    earlyExit = false;
                    int readPos = (int)_fileStream.Position;
                    int writePos = (int)fileStream.Position;
                    int eof = (int)_fileStream.Length;

                    VFatRecord vfatRec = new VFatRecord();
                    while (readPos < eof)
                    {
                        // Record sizes must be positive and stay within the file, otherwise the
                        // walk could loop forever or run past the end.
                        if (!Seek(readPos) || !vfatRec.ReadData(_fileReader) || vfatRec._recordSize <= 0 || vfatRec._recordSize > eof - readPos)
                        {
                            System.Console.WriteLine("ERROR: CompactFile(1) reading record at {0}", readPos);
                            if (!RecoverFromLoadError(ref readPos))
                            {
                                earlyExit = true;
                                break;
                            }
                        }

                        int oldrecsize = vfatRec._recordSize;
                        if (vfatRec._type != VFatBlockType.FreeBlock)
                        {
                            if (vfatRec._dataSize < 0 || vfatRec._dataSize > oldrecsize - 50)
                            {
                                System.Console.WriteLine("ERROR: CompactFile(2) copying record at {0}", readPos);
                                earlyExit = true;
                                break;
                            }
                            vfatRec._recordSize = 50 + vfatRec._dataSize;
                            vfatRec.WriteData(writer);
                            // The header was already written at writePos, so the payload goes
                            // right after it.
                            if (!CopyBlock(_fileStream, readPos + 50, vfatRec._dataSize, fileStream, writePos + 50))
                            {
                                System.Console.WriteLine("ERROR: CompactFile(2) copying record at {0}", readPos);
                                earlyExit = true;
                                break;
                            }
                            writePos += vfatRec._recordSize;
                        }
                        readPos += oldrecsize;
                    }
                }

                fileStream.Flush();
                if (fileStream != null)
                    fileStream.Close();
                if (writer != null)
                    writer.Close();

                // A partly written copy is deleted so it cannot be mistaken for a valid compacted
                // file.
                if (earlyExit)
                    File.Delete(toFileName);

                return !earlyExit;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the contents of the opened file and creates a DataRecord for each VFat Record found.
        /// </summary>
        /// <param name="validateLoad">Flag instructs the routine to structurally validate the contents of the opended DataManager file.</param>
        /// <param name="typesToLoad">Array of object types associated with the objects you wish to load. If NULL,
        /// then all objects get loaded.</param>
        /// <returns></returns>
        private bool LoadFile(bool validateLoad, int[] typesToLoad)
        {
            int readPos;
            DataRecord dataRec = null;
            bool earlyExit = false;

            // Walks the file record by record from just after the header, using each record's size
            // to find the next one. Free blocks go into the free list; other records are built and
            // registered by UID when typesToLoad allows.
            if (!Seek(0) || !_fileHeader.ReadData(_fileReader))
                return false;

            // Cant use _fileStream.Position until after Seek has been called
            readPos = (int)_fileStream.Position;
            int eof = (int)_fileStream.Length;

            VFatRecord vfatRec = new VFatRecord();
            while (readPos < eof)
            {
                if (!Seek(readPos) || !vfatRec.ReadData(_fileReader) || vfatRec._recordSize <= 0 || vfatRec._recordSize > eof - readPos)
                {
                    System.Console.WriteLine("ERROR: LoadFile(1) reading record {0}", readPos);
                    if (!RecoverFromLoadError(ref readPos))
                    {
                        earlyExit = true;
                        break;
                    }
                }

                vfatRec._recordLoc = readPos;
                if (vfatRec._type == VFatBlockType.FreeBlock)
                    AddFreeRecordToList(new VFatRecord(VFatBlockType.FreeBlock, vfatRec._recordLoc, vfatRec._recordSize));
                else if (typesToLoad == null || System.Linq.Enumerable.Contains(typesToLoad, vfatRec._objectTypeID))
                {
                    // Built-in types are tried first, so a subclass's CreateRecord only sees ids
                    // that DefaultCreateRecord returns null for.
                    dataRec = DefaultCreateRecord(vfatRec._objectTypeID);
                    if (dataRec == null)
                        dataRec = CreateRecord(vfatRec._objectTypeID);

                    if (dataRec != null && dataRec.InternalSetHeaderOnLoad(vfatRec))
                    {
                        // Sub blocks were loaded by one of the parial records.
                        if (vfatRec._type != VFatBlockType.SubBlock)
                        {
                            if (!InternalLoadRecord(vfatRec, dataRec, null, null))
                            {
                                System.Console.WriteLine("ERROR: LoadFile(2) reading record {0} at {1}", vfatRec._recordUID, vfatRec._recordLoc);
                                // An unreadable root folder makes the whole load fail. Other
                                // unreadable records are turned into free space only when
                                // validating, but they still go into the dictionary.
                                if (dataRec.RecordType == DataRecordType.RootFolder)
                                    return false;
                                else if (validateLoad == true)
                                    NewAndWriteFreeRecord(vfatRec._recordLoc, vfatRec._recordSize);
                            }
                            else if (dataRec.RecordType == DataRecordType.RootFolder)
                                _rootFolder = (DataFolder)dataRec;
                        }

                        try
                        {
                            // A duplicate UID makes Add throw; the message is logged and the first
                            // record loaded is kept.
                            _recordDictionary.Add(vfatRec._recordUID, dataRec);
                        }
                        catch
                        {
                            System.Console.WriteLine("ERROR: LoadFile(3) reading record {0} at {1}", vfatRec._recordUID, vfatRec._recordLoc);
                        }
                    }
                    else
                        System.Console.WriteLine("ERROR: LoadFile(4) reading record {0} at {1}", vfatRec._recordUID, vfatRec._recordLoc);
                }
                readPos += vfatRec._recordSize;
            }

            // The load fails without a root folder, since every other record hangs from it.
            if (earlyExit || _rootFolder == null)
                return false;

            Flush();
            return ResolveRecords(validateLoad);
        }

        /// <summary>
        /// Called when the file attempts to open and finds a read error.
        /// </summary>
        /// <param name="curPos">Position in the stream the current record is at.</param>
        /// <returns>True to attempt recovery.</returns>
        private bool RecoverFromLoadError(ref int curPos)
        {
            return false;
        }

        /// <summary>
        /// Forms a tree structure with the loaded DataRecords. For instance, Alternate Streams
        /// are added to the parent record and all DataRecords are added to the default folder.
        /// </summary>
        /// <param name="validateLoad">Flag instructs the routine to structurally validate the contents of the opended DataManager file.</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool ResolveRecords(bool validateLoad)
        {
            // The first pass links folders and attaches alternate streams to their owners. When
            // validating, orphaned streams are collected and deleted after the loop, because
            // deleting inside the foreach would change the dictionary being enumerated.
            List<DataRecord> deleteRecs = new List<DataRecord>();
            DataFolder defFolder;

            foreach (KeyValuePair<int, DataRecord> pair in _recordDictionary)
            {
                DataRecord dataRec = pair.Value;
                DataRecordType type = dataRec.RecordType;

                if (type == DataRecordType.RootFolder || type == DataRecordType.Folder)
                    ((DataFolder)dataRec).InternalResolveLoad(this, validateLoad);
                else if (type == DataRecordType.AltStream)
                {
                    DataRecord parentRec = null;
                    if (_recordDictionary.TryGetValue(dataRec.OwnerID, out parentRec))
                        parentRec.InternalAddAltStreamOnLoad((DataRecord.InternalAltStreamRec)dataRec);
                    else if (validateLoad == true)
                        deleteRecs.Add(dataRec);
                }
            }

            if (validateLoad == true)
            {
                foreach (DataRecord dataRec in deleteRecs)
                    dataRec.Delete();
            }

            defFolder = DefaultFolder;
            if (defFolder == null)
                defFolder = _rootFolder;

            foreach (KeyValuePair<int, DataRecord> pair in _recordDictionary)
            {
                DataRecord dataRec = pair.Value;
                DataRecordType type = dataRec.RecordType;

                if (type == DataRecordType.AltStream || type == DataRecordType.RootFolder)
                    continue;

                // When validating, a record with no parent folder is placed in the default folder
                // so it stays reachable. OnLoad runs on every record except alternate streams and
                // the root.
                if (validateLoad == true && (dataRec.ParentFolders == null || dataRec.ParentFolders.Count <= 0))
                    defFolder.Add(dataRec);

                dataRec.OnLoad();
            }

            return true;
        }

        /// <summary>
        /// Attempts to create an instance of a DataRecord based off the object type specified.
        /// </summary>
        /// <param name="objectType">VFat object type id to create DataRecord.</param>
        /// <returns>An instance of DataRecord (or sub class of DataRecord) on success, Null otherwise.</returns>
        private DataRecord DefaultCreateRecord(int objectType)
        {
            if (objectType == (int)DataRecordObjectTypes.BasicRecord)
                return new DataRecord();
            else if (objectType == (int)DataRecordObjectTypes.DataFolder)
                return new DataFolder();
            else if (objectType == (int)DataRecordObjectTypes.RootFolder)
            {
                // Only one root folder is allowed. A second root record yields null here and falls
                // through to CreateRecord.
                if (_rootFolder != null)
                    return null;
                return CreateRootFolder(this);
            }
            else if (objectType == (int)DataRecordObjectTypes.AltStream)
                return new DataRecord.InternalAltStreamRec();
            else if (objectType == (int)DataRecordObjectTypes.SortedDataFolder)
                return new SortedDataFolder();

            return null;
        }

        /// <summary>
        /// Flushes (forces writing) of the underlying file stream.
        /// </summary>
        /// <returns>True for success, False otherwise.</returns>
        private bool Flush()
        {
            if (_fileStream == null)
                return false;

            try
            {
                _fileStream.Flush();
            }
            catch (System.Exception oops)
            {
                System.Console.WriteLine("Exception: Attempt to flush a file." + oops);
            }
            return true;
        }

        /// <summary>
        /// Seeks the position in the stream associated with the currently open DataManager.
        /// </summary>
        /// <param name="pos">Location to seek in the stream.</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool Seek(int pos)
        {
            return SeekStream(_fileStream, pos);
        }

        /// <summary>
        /// Seeks the position in a stream.
        /// </summary>
        /// <param name="stream">Valid stream object to seek in.</param>
        /// <param name="pos">Location to seek in the stream.</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool SeekStream(Stream stream, int pos)
        {
            try
            {
                long cur = stream.Seek(pos, SeekOrigin.Begin);
                // A seek that lands anywhere other than pos is treated as failure.
                if (cur != pos)
                    return false;
            }
            catch
            {
                System.Console.WriteLine("ERROR: Seek to pos: {0}", pos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Seeks the position in the stream for the given VFat record.
        /// </summary>
        /// <param name="vfatRec">VFatRecord with a valid internal position in the stream.</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool SeekRecordHeader(VFatRecord vfatRec)
        {
            if (vfatRec == null || !Seek(vfatRec._recordLoc))
                return false;
            return true;
        }

        /// <summary>
        /// Checks to see if the specified VFatRecord is large enough to hold the requested size.
        /// </summary>
        /// <param name="vfatRec">VFatRecord of existing record to check.</param>
        /// <param name="reqSize">Requested size (in bytes) to validate.</param>
        /// <returns>True if the record contains enough space for the requested size, False otherwise.</returns>
        private bool RecordLargeEnough(VFatRecord vfatRec, int reqSize)
        {
            return (vfatRec._recordSize >= reqSize);
        }

        /// <summary>
        /// Attempts to reallocate the size of the specified record. The current record is
        /// freed then a new allocation is made for the requested size.
        /// </summary>
        /// <param name="vfatRec">VFatRecord of record to resize.</param>
        /// <param name="reqSize">Requested size (in bytes) to allocate.</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool RecordRealloc(VFatRecord vfatRec, int reqSize)
        {
            if (vfatRec == null)
                return false;
            else if (RecordLargeEnough(vfatRec, reqSize))
                return true;

            int recLoc = vfatRec._recordLoc;
            int recSize = vfatRec._recordSize;
            if (!RecordAlloc(vfatRec, reqSize))
            {
                System.Console.WriteLine("ERROR: Realloc record {0} to {1} bytes", vfatRec._recordUID, reqSize);
                return false;
            }
            return BlockFree(recLoc, recSize);
        }

        /// <summary>
        /// Attempts to allocate space for the specified record.
        /// </summary>
        /// <param name="vfatRec">VFatRecord of record to allocated.</param>
        /// <param name="reqSize">Requested size (in bytes) to allocate.</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool RecordAlloc(VFatRecord vfatRec, int reqSize)
        {
            int recordLoc;
            int recordSize;

            if (vfatRec == null || !BlockAlloc(reqSize, out recordLoc, out recordSize))
                return false;

            vfatRec._recordLoc = recordLoc;
            vfatRec._recordSize = recordSize;

            return InternalSaveRecordHeader(vfatRec);
        }

        /// <summary>
        /// Frees the specifed record by placing it back on the free list for re-use.
        /// </summary>
        /// <param name="vfatRec">VFatRecord of record to free.</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool RecordFree(VFatRecord vfatRec)
        {
            if (vfatRec == null)
                return false;
            else if (BlockFree(vfatRec._recordLoc, vfatRec._recordSize))
            {
                vfatRec.Reset();
                return true;
            }

            System.Console.WriteLine("ERROR: Free record {0}", vfatRec._recordUID);
            return false;
        }

        /// <summary>
        /// Attempst to allocate a specified amount of space in the file stream.
        /// </summary>
        /// <param name="reqSize">Requested size (in bytes) to allocate.</param>
        /// <param name="recordLoc">Actual allocated location that was found to be set.</param>
        /// <param name="recordSize">Actual allocated size (in bytes).</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool BlockAlloc(int reqSize, out int recordLoc, out int recordSize)
        {
            // Allocation strategy. First an exact size match is found by binary search over the
            // size-sorted free list. Failing that, the scan moves upward from the search point for
            // a block to split or take whole. Failing that, the file is extended by reqSize.
            // recordSize may come back larger than requested when a whole block is taken.
            recordLoc = -1;
            recordSize = reqSize;

            int lower = 0;
            int upper = _freeRecords.Count - 1;
            int mid = 0;
            while (lower <= upper)
            {
                mid = (lower + upper) / 2;
                int curSize = _freeRecords[mid]._recordSize;

                if (reqSize < curSize)
                    upper = mid - 1;
                else if (reqSize > curSize)
                    lower = mid + 1;
                else
                {
                    recordLoc = _freeRecords[mid]._recordLoc;
                    _freeRecords.RemoveAt(mid);
                    return true;
                }
            }

            // Check if record is found, but we have some salvageable space left over
            for (; mid < _freeRecords.Count; mid++)
            {
                VFatRecord freeRec = _freeRecords[mid];
                int freeRecPos = freeRec._recordLoc;

                // Splitting hands out the front reqSize bytes and returns the tail to the free
                // list as a new free block. It requires at least 66 bytes to be left over.
                if (CanSplitFreeRecord(freeRec, reqSize) == true && SplitAndWriteFreeRecord(mid, reqSize) == true)
                {
                    recordLoc = freeRecPos;
                    return true;
                }

                // Too small to split but still larger: the whole block is handed out, so up to 65
                // bytes of slack stay inside the record.
                if (freeRec._recordSize > reqSize)
                {
                    recordLoc = freeRecPos;
                    recordSize = freeRec._recordSize;
                    _freeRecords.RemoveAt(mid);

                    return true;
                }
            }

            // Free record not found, allocated a new one
            int eof = (int)_fileStream.Length;
            try
            {
                // Extending the stream reserves the space, and the header is written by the
                // caller.
                _fileStream.SetLength(eof + reqSize);
            }
            catch
            {
                System.Console.WriteLine("ERROR: BlockAlloc set stream length to {0} bytes", (eof + reqSize));
                return false;
            }
            recordLoc = eof;

            return true;
        }

        /// <summary>
        /// Attempts to free the specified amount of space in the file stream. The record found is coelesced
        /// with adjoining blocks in they themselves free.
        /// </summary>
        /// <param name="recordLoc">Actual allocated location that was found to be set.</param>
        /// <param name="recordSize">Actual allocated size (in bytes).</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool BlockFree(int recordLoc, int recordSize)
        {
            // Coalesces the freed range with a free block ending exactly at its start and with one
            // starting exactly at its end. The merged range is then written back as a single free
            // block. A negative location or a non-positive size means there is nothing to free.
            if (recordLoc < 0 || recordSize <= 0)
                return true;

            int tstPos = recordLoc;
            int tstSize = recordSize;
            int curPos = tstPos + tstSize;

            int lowIdx = -1;
            int highIdx = -1;

            for (int i = 0; i < _freeRecords.Count; i++)
            {
                VFatRecord freeRec = _freeRecords[i];
                int curFreePos = freeRec._recordLoc + freeRec._recordSize;

                if (freeRec._recordLoc == curPos)
                {
                    highIdx = i;
                    if (lowIdx >= 0)
                        break;
                }
                else if (curFreePos == tstPos)
                {
                    lowIdx = i;
                    if (highIdx >= 0)
                        break;
                }
            }

            // Zeroes the 50-byte header that would otherwise sit inside the merged block, so a
            // stale header does not remain in the middle of it.
            byte[] buffer = new byte[50];
            if (lowIdx >= 0)
            {
                VFatRecord lowRec = _freeRecords[lowIdx];
                if (Seek(tstPos))
                    _fileStream.Write(buffer, 0, buffer.Length);

                tstPos -= lowRec._recordSize;
                tstSize += lowRec._recordSize;
                _freeRecords.RemoveAt(lowIdx);

                // Removing the lower entry shifts every later index down by one, so highIdx is
                // adjusted to keep pointing at the same record.
                if (highIdx >= 0 && highIdx > lowIdx)
                    highIdx--;
            }

            if (highIdx >= 0)
            {
                VFatRecord highRec = _freeRecords[highIdx];
                tstSize += highRec._recordSize;
                if (Seek(highRec._recordLoc))
                    _fileStream.Write(buffer, 0, buffer.Length);

                try
                {
                    _freeRecords.RemoveAt(highIdx);
                }
                catch (System.Exception oops)
                {
                    System.Console.WriteLine("Attempt to free memory falied" + oops);
                }
            }

            if (NewAndWriteFreeRecord(tstPos, tstSize) < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Checks to see if a free record is large enough to split off and 'salvage' the remaining space.
        /// </summary>
        /// <param name="freeRec">VFatRecord record instance for a free block.</param>
        /// <param name="reqSize">Requested Size (in bytes) to allocate.</param>
        /// <returns></returns>
        private bool CanSplitFreeRecord(VFatRecord freeRec, int reqSize)
        {
            // Leaves room for at least a 50-byte header plus some space in the salvaged tail. For
            // example, a 200-byte free block for a 120-byte request leaves 80 bytes, enough to
            // split.
            return ((freeRec._recordSize - reqSize) >= MinFreeRecordSalvage);
        }

        /// <summary>
        /// Attempts to 'salvage' a portion of the specified free record and add (coelessced) it
        /// back to the free list.
        /// </summary>
        /// <param name="freeRecIdx">Index into the list of records.</param>
        /// <param name="reqSize">Requested Size (in bytes) to allocate.</param>
        /// <returns>True for success, False otherwise.</returns>
        private bool SplitAndWriteFreeRecord(int freeRecIdx, int reqSize)
        {
            VFatRecord oldFreeRec = _freeRecords[freeRecIdx];
            int freeRecPos = oldFreeRec._recordLoc;
            int newFreeRecSize = oldFreeRec._recordSize - reqSize;
            int newFreeRecPos = freeRecPos + reqSize;
            int newFreeRecIdx = NewAndWriteFreeRecord(newFreeRecPos, newFreeRecSize);

            if (newFreeRecIdx < 0)
            {
                System.Console.WriteLine("ERROR: SplitAndWriteFreeRecord writing free record at {0} of {1} bytes", newFreeRecPos, newFreeRecSize);
                return false;
            }

            // The new tail was inserted into the sorted list. If it landed at or before the old
            // block, the old block's index has moved up by one.
            if (newFreeRecIdx <= freeRecIdx)
                freeRecIdx++;
            _freeRecords.RemoveAt(freeRecIdx);

            return true;
        }

        /// <summary>
        /// Creates and writes a new free record.
        /// </summary>
        /// <param name="recordLoc">Record location (in bytes).</param>
        /// <param name="recordSize">Record size (in bytes).</param>
        /// <returns>Index to the created record, -1 for failure.</returns>
        private int NewAndWriteFreeRecord(int recordLoc, int recordSize)
        {
            VFatRecord newFreeRec = new VFatRecord(VFatBlockType.FreeBlock, recordLoc, recordSize);
            int idx = AddFreeRecordToList(newFreeRec);
            if (idx < 0)
            {
                System.Console.WriteLine("ERROR: NewAndWriteFreeRecord create free record");
                return -1;
            }

            // Cant really call Save on the object, because its not a DataRecord
            // *** WORK AROUND ***
            if (!InternalSaveRecordHeader(newFreeRec))
            {
                System.Console.WriteLine("ERROR: NewAndWriteFreeRecord at {0} of {1} bytes", recordLoc, recordSize);
                try
                {
                    _freeRecords.RemoveAt(idx);
                }
                catch (System.Exception)
                {
                    System.Console.WriteLine("Error: Attempt to remove an entry from the free records list that does not exist!");
                }
                return -1;
            }

            Flush();
            return idx;
        }

        /// <summary>
        /// Add a free record to the list of free records.
        /// </summary>
        /// <param name="newRec"></param>
        /// <returns>Index to the added record, -1 for failure.</returns>
        private int AddFreeRecordToList(VFatRecord newRec)
        {
            int recordSize = newRec._recordSize;
            int lower = 0;
            int upper = _freeRecords.Count - 1;
            int mid = 0;
            bool set = true;

            while (lower <= upper)
            {
                mid = (lower + upper) / 2;
                int curSize = _freeRecords[mid]._recordSize;

                if (recordSize < curSize)
                {
                    upper = mid - 1;
                    set = true;
                }
                else if (recordSize > curSize)
                {
                    lower = mid + 1;
                    set = false;
                }
                else
                {
                    set = true;
                    break;
                }
            }

            // The last comparison found the new size larger, so the insertion goes after mid.
            if (!set)
                mid++;
            if (mid < 0)
            {
                System.Console.WriteLine("ERROR: AddFreeRecordToList found index {0}", mid);
                return -1;
            }

            _freeRecords.Insert(mid, newRec);
            return mid;
        }

        /// <summary>
        /// Removes the specified record from the list of free records.
        /// </summary>
        /// <param name="recordLoc"></param>
        private void RemoveFreeRecordFromList(int recordLoc)
        {
            for (int i = 0; i < _freeRecords.Count; i++)
            {
                if (_freeRecords[i]._recordLoc == recordLoc)
                {
                    _freeRecords.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Increments the system record counter (Number of records in the DataManager) and writes
        /// it out to the file.
        /// </summary>
        /// <returns>True for success, False otherwise.</returns>
        private bool IncrementRecordCounter()
        {
            // The header counter cannot be written on a read-only file.
            if (_fileAccess == FileAccess.Read)
                return false;
            return _fileHeader.IncrementRecordCounter(_fileWriter, 0);
        }

        /// <summary>
        /// Loads the record associated with the given vfat data.
        /// </summary>
        /// <param name="vfatRec">VFat header indicating where the record is (as well as the record UID).</param>
        /// <param name="record">Specific type of record to load into.</param>
        /// <returns>True for success, False otherwise.</returns>
        internal bool InternalLoadRecord(VFatRecord vfatRec, DataRecord record, DataReaderDelegate reader, object tag)
        {
            // The lock is static, so loads serialize across every DataManager instance, because
            // all of them share the seek-then-read pattern on their streams. The memory buffer is
            // per instance.
            lock (MyInternalLocalRecordLock)
            {
                bool ret = true;

                try
                {
                    if (vfatRec == null || record == null)
                        return false;

                    int dataSize = vfatRec._dataSize;
                    // Rejects a data size that cannot fit behind the 50-byte header, so a corrupt
                    // header cannot make the code read past its record.
                    if (dataSize < 0 || dataSize > vfatRec._recordSize - 50)
                        return false;
                    if (!Seek(vfatRec.DataLocation))
                        return false;

                    int bytesRead = 0;
                    int origSize = 0;
                    // Compressed records begin with a 4-byte uncompressed length, which is counted
                    // inside _dataSize. An origSize of 0 means compression did not pay off and the
                    // bytes are stored raw.
                    if (vfatRec.IsCompressed == true)
                    {
                        origSize = _fileReader.ReadInt32();
                        dataSize -= sizeof(Int32);
                    }

                    if (vfatRec.IsCompressed == true && origSize > 0)
                    {
                        int zippedSize = dataSize;
                        // Deflate cannot expand data by more than 1032:1.
                        if (zippedSize <= 0 || (long)origSize > (long)zippedSize * 1032L)
                            return false;
                        dataSize = origSize;
                        // Sizes the shared buffer so GetBuffer has room for origSize bytes before
                        // decompression writes into it.
                        _memStream.SetLength(origSize);

                        if (vfatRec.IsCompressedUsingDotNet == true)
                        {
                            DeflateStream decompression = new DeflateStream(_fileStream, CompressionMode.Decompress, true);
                            bytesRead = decompression.ReadAtLeast(new Span<byte>(_memStream.GetBuffer(), 0, origSize), origSize, false);
                            decompression.Close();
                        }
                        else if (vfatRec.IsCompressedUsingZipLib == true)
                        {
                            ICSharpCode.SharpZipLib.Zip.Compression.Inflater inflater = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater();
                            byte[] buffer = new byte[zippedSize];
                            _fileStream.Read(buffer, 0, zippedSize);
                            inflater.SetInput(buffer);

                            byte[] memBuffer = _memStream.GetBuffer();
                            bytesRead = 0;

                            while (!inflater.IsFinished)
                            {
                                // Inflate may stop short of origSize, so each call asks for the
                                // space still left after what is already read.
                                int read = inflater.Inflate(memBuffer, bytesRead, origSize - bytesRead);
                                bytesRead += read;
                                if (bytesRead == origSize)
                                {
                                    if (inflater.IsFinished == false)
                                        inflater.Inflate(memBuffer, 0, 0);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        _memStream.SetLength(dataSize);
                        bytesRead = _fileStream.Read(_memStream.GetBuffer(), 0, dataSize);
                    }

                    // After decompression, dataSize equals origSize, so any size mismatch, raw or
                    // compressed, fails the load.
                    if (bytesRead != dataSize)
                    {
                        System.Console.WriteLine("ERROR: InternalLoadRecord {0} at {1} of {2} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
                        return false;
                    }

                    _memStream.Seek(0, SeekOrigin.Begin);
                    ret = (reader != null ? reader(_memReader, tag) : record.ReadData(_memReader));
                    // Empties the shared buffer after every load so the next user starts from
                    // length zero.
                    _memStream.SetLength(0);
                }
                catch (System.Exception oops)
                {
                    System.Console.WriteLine("Error Attempting To Read VFat Record: " + oops);
                    ret = false;
                }

                return ret;
            }
        }

        /// <summary>
        /// Writes a VFat header.
        /// </summary>
        /// <param name="vfatRec"></param>
        /// <returns></returns>
        internal bool InternalSaveRecordHeader(VFatRecord vfatRec)
        {
            if (_fileAccess == FileAccess.Read)
                return false;

            if (!SeekRecordHeader(vfatRec))
                return false;

            bool ret = vfatRec.WriteData(_fileWriter);
            if (!ret)
                System.Console.WriteLine("ERROR: InternalSaveRecordHeader {0} at {1} of {2} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);

            Flush();
            return ret;
        }

        /// <summary>
        /// Write a record, using the delegate if provided, and the VFat header others wise.
        /// </summary>
        /// <param name="vfatRec">VFatRecord header that indicates the record data requested to save.</param>
        /// <param name="record">DataRecord object who's state is to be saved.</param>
        /// <param name="writer">Optional DataWriterDelegate to call instead of the default write from the DataRecord.</param>
        /// <returns>True for success, False otherwise.</returns>
        internal bool InternalSaveRecord(VFatRecord vfatRec, DataRecord record, DataWriterDelegate writer, object tag)
        {
            // Serializes the record into the shared memory buffer, compresses it if its flags ask,
            // and then writes header and data through MaybeAllocRec.
            if (_fileHeader == null || vfatRec == null || record == null || _fileAccess == FileAccess.Read)
                return false;

            _memStream.SetLength(0);
            _zipMemStream.SetLength(0);
            _memStream.Seek(0, SeekOrigin.Begin);

            if (writer != null)
            {
                if (writer(_memWriter, tag) == false)
                {
                    System.Console.WriteLine("ERROR: InternalSaveRecord(1) {0} at {1} of {2} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
                    return false;
                }
            }
            else if (record.WriteData(_memWriter) == false)
            {
                System.Console.WriteLine("ERROR: InternalSaveRecord(2) {0} at {1} of {2} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
                return false;
            }

            int dataSize = (int)_memStream.Length;
            int origSize = (int)_memStream.Length;
            MemoryStream readStream = _memStream;

            if (vfatRec.IsCompressed == true)
            {
                if (vfatRec.IsCompressedUsingDotNet == true)
                {
                    DeflateStream compression = new DeflateStream(_zipMemStream, CompressionMode.Compress, true);
                    _memStream.WriteTo(compression);
                    compression.Close();
                }
                else if (vfatRec.IsCompressedUsingZipLib == true)
                {
                    if (_zipBuffer == null)
                        _zipBuffer = new byte[65535];

                    ICSharpCode.SharpZipLib.Zip.Compression.Deflater compresser = new ICSharpCode.SharpZipLib.Zip.Compression.Deflater();
                    compresser.SetLevel(6);
                    compresser.SetInput(_memStream.ToArray());
                    compresser.Finish();

                    while (!compresser.IsFinished)
                    {
                        int count = compresser.Deflate(_zipBuffer, 0, _zipBuffer.Length);
                        _zipMemStream.Write(_zipBuffer, 0, count);
                    }
                }

                // Compressed output is kept only when it is smaller. Otherwise the raw bytes are
                // stored and origSize is written as 0, which the loader reads as uncompressed.
                if (_zipMemStream.Length < _memStream.Length)
                {
                    readStream = _zipMemStream;
                    dataSize = (int)_zipMemStream.Length;
                }
                else
                    origSize = 0;
                // Reserves room for the 4-byte origSize prefix written just before the data.
                dataSize += sizeof(Int32);
            }

            bool added = false;
            if (!MaybeAllocRec(this, vfatRec, dataSize, out added))
                return false;

            // This writes at the data start that MaybeAllocRec seeked to, so nothing may move the
            // stream position between that call and this one.
            if (vfatRec.IsCompressed == true)
                _fileWriter.Write(origSize);

            readStream.WriteTo(_fileStream);
            // Only a newly created record bumps the header counter and enters the dictionary.
            // Resaving an existing one leaves both untouched.
            if (added == true)
            {
                IncrementRecordCounter();
                _recordDictionary.Add(vfatRec._recordUID, record);
            }

            Flush();
            return true;
        }

        /// <summary>
        /// Writes the specified file as data associated with the specified record.
        /// </summary>
        /// <param name="vfatRec">VFatRecord header that indicates the record data requested to save.</param>
        /// <param name="record">DataRecord object who's state is to be saved.</param>
        /// <param name="fileName">Path to source file to write.</param>
        /// <returns>True for success, False otherwise.</returns>
        internal bool InternalSaveRecord(VFatRecord vfatRec, DataRecord record, string fileName)
        {
            if (vfatRec == null || record == null || string.IsNullOrEmpty(fileName) || _fileAccess == FileAccess.Read)
                return false;

            FileStream copyFile;
            try
            {
                copyFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.SequentialScan);
            }
            catch
            {
                return false;
            }
            int dataSize = (int)copyFile.Length;
            // Imported files are always stored raw, so the compressed flag is cleared before the
            // header is written.
            vfatRec._flags &= ~VFatRecord.Flags.CompressedAllFlags;

            bool added = false;
            if (!MaybeAllocRec(this, vfatRec, dataSize, out added))
                return false;

            int writePos = vfatRec.DataLocation;
            bool ret = CopyBlock(copyFile, 0, dataSize, _fileStream, writePos);

            copyFile.Close();
            if (added == true)
            {
                IncrementRecordCounter();
                _recordDictionary.Add(vfatRec._recordUID, record);
            }

            Flush();
            if (ret == false)
                System.Console.WriteLine("ERROR: InternalCopyFileToAltStream(4) {0} at {1} of {2} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
            return ret;
        }

        /// <summary>
        /// Writes (exports) the specified record as data to a file.
        /// </summary>
        /// <param name="vfatRec">VFatRecord header that indicates the record data requested to get and save.</param>
        /// <param name="record">DataRecord object who's data is requested to save</param>
        /// <param name="fileName">Path to source file save requested record's data to.</param>
        /// <returns>True for success, False otherwise.</returns>
        internal bool InternalExportRecord(VFatRecord vfatRec, DataRecord record, string fileName)
        {
            if (vfatRec == null || record == null || string.IsNullOrEmpty(fileName))
                return false;

            FileStream file;
            try
            {
                file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            }
            catch
            {
                return false;
            }

            // The delegate receives the loaded (decompressed) bytes in the shared memory stream
            // and copies them out. CopyBlock then reuses that same buffer as both source and
            // scratch space.
            bool ret = InternalLoadRecord(vfatRec, record, delegate (BinaryReader reader, object tag)
                {
                    int recordLength = (int)reader.BaseStream.Length;
                    return CopyBlock(reader.BaseStream, 0, recordLength, file, 0);
                }
            , null);

            file.Close();
            return ret;
        }

        /// <summary>
        /// Frees the data space for this record, and removes it from the overall list of DataRecords it contains.
        /// </summary>
        /// <param name="vfatRec">VFatRecord header that indicates the record data requested to free and remove.</param>
        /// <param name="record">DataRecord object who's is requested to free and remove.</param>
        /// <returns></returns>
        internal bool InternalRemoveRecord(VFatRecord vfatRec, DataRecord record)
        {
            if (record == null)
                return false;

            // The UID is saved first because RecordFree resets vfatRec.
            int recUID = vfatRec._recordUID;
            if (!RecordFree(vfatRec))
            {
                System.Console.WriteLine("ERROR: InternalRemoveRecord {0} at {1} of {2} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
                return false;
            }
            Flush();

            return _recordDictionary.Remove(recUID);
        }

        /// <summary>
        /// Copies a single AltStream between two DataManagers
        /// </summary>
        /// <param name="vfatRec"></param>
        /// <param name="toManager"></param>
        /// <param name="vfatNew"></param>
        /// <param name="recNew"></param>
        /// <returns></returns>
        internal bool InternalCopyAltStream(VFatRecord vfatRec, DataManager toManager, VFatRecord vfatNew, DataRecord recNew)
        {
            if (vfatRec == null || toManager == null || vfatNew == null || recNew == null || toManager._fileAccess == FileAccess.Read)
                return false;

            // Copies the whole old payload area, record size minus header, not just _dataSize. Any
            // slack in the source record therefore carries over, and the stored bytes are copied
            // without recompression.
            int headerSize = 50;
            int fromRecSize = vfatRec._recordSize;
            int dataSize = fromRecSize - headerSize;

            bool added = false;
            if (!MaybeAllocRec(toManager, vfatNew, dataSize, out added))
                return false;

            int readPos = vfatRec._recordLoc + headerSize;
            int writePos = vfatNew._recordLoc + headerSize;
            bool ret = CopyBlock(this._fileStream, readPos, dataSize, toManager._fileStream, writePos);

            if (added == true)
            {
                toManager.IncrementRecordCounter();
                toManager._recordDictionary.Add(vfatNew._recordUID, recNew);
            }

            toManager.Flush();
            if (ret == false)
                System.Console.WriteLine("ERROR: InternalCopyAltStream(4) {0} at {1} of {2} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
            return ret;
        }

        /// <summary>
        /// Gives vfatRec enough space in mngr's file for a 50-byte header plus dataLen bytes, then
        /// leaves the stream positioned at the data start, ready for the caller to write. A
        /// negative UID marks a new record: it receives the header's next UID and added is set, so
        /// the caller must bump the counter and register it. On failure a freshly assigned UID is
        /// set back to -1.
        /// </summary>
        private bool MaybeAllocRec(DataManager mngr, VFatRecord vfatRec, int dataLen, out bool added)
        {
            added = false;
            if (mngr == null || vfatRec == null)
                return false;

            int headerSize = 50;
            int recLen = headerSize + dataLen;

            if (vfatRec._recordUID < 0)
            {
                vfatRec._recordUID = mngr._fileHeader.NextRecordUID + 1;
                // A zero size forces RecordLargeEnough to fail, so a new record always gets fresh
                // space.
                vfatRec._recordSize = 0;
                added = true;
            }
            vfatRec._dataSize = dataLen;

            // The existing slot is reused whenever it is at least recLen long, so records never
            // shrink in place. Only the header (with its new _dataSize) is rewritten.
            if (vfatRec._recordLoc < 0 || !mngr.RecordLargeEnough(vfatRec, recLen))
            {
                if (!mngr.RecordRealloc(vfatRec, recLen))
                {
                    if (added == true)
                        vfatRec._recordUID = -1;  /* reset the uid that we create */
                    System.Console.WriteLine("ERROR: MAybeAllocRec(2) {0} at {1} of {2} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
                    return false;
                }

                // This seeks this manager's stream rather than mngr's. The caller then writes the
                // data at that position.
                if (!Seek(vfatRec._recordLoc + headerSize))
                    return false;
            }
            else
            {
                if (!mngr.InternalSaveRecordHeader(vfatRec))
                {
                    if (added == true)
                        vfatRec._recordUID = -1;  /* reset the uid that we create */
                    System.Console.WriteLine("ERROR: MAybeAllocRec(3) {0} at {1} of {2} bytes", vfatRec._recordUID, vfatRec._recordLoc, vfatRec._recordSize);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies inLength bytes in chunks no larger than the capacity of the shared memory buffer,
        /// which is 256 KB at construction. It reuses _memStream's backing array, so it must not
        /// run while that buffer holds record data. When both streams are the same, it seeks before
        /// each read and each write because the two positions interleave.
        /// </summary>
        private bool CopyBlock(Stream inStream, int inLoc, int inLength, Stream outStream, int outLoc)
        {
            int bufferSize = _memStream.Capacity;
            byte[] buffer = _memStream.GetBuffer();
            int blockSize = bufferSize;
            int recordSize = inLength;
            int curSize = 0;
            bool ret = true;
            bool sameStream = (inStream == outStream);

            // For a single stream only the output seek is done here, since the loop re-seeks the
            // input before every read.
            if ((sameStream == false && SeekStream(inStream, inLoc) == false) || SeekStream(outStream, outLoc) == false)
                return false;

            // Sets the length so WriteTo emits exactly blockSize bytes of the shared buffer. The
            // last chunk shrinks it to the remainder; for example, 600 KB copied in 256 KB chunks
            // gives 256, 256 and 88 KB.
            _memStream.SetLength(blockSize);
            while (curSize < recordSize)
            {
                if (blockSize > (recordSize - curSize))
                {
                    blockSize = recordSize - curSize;
                    _memStream.SetLength(blockSize);
                }

                if (sameStream == true && SeekStream(inStream, inLoc) == false)
                {
                    ret = false;
                    break;
                }

                // A short read counts as failure, so a truncated source never produces a partial
                // copy that reports success.
                if (inStream.Read(buffer, 0, blockSize) != blockSize)
                {
                    ret = false;
                    break;
                }

                if (sameStream == true && SeekStream(outStream, outLoc) == false)
                {
                    ret = false;
                    break;
                }

                try
                {
                    _memStream.WriteTo(outStream);
                }
                catch
                {
                    ret = false;
                    break;
                }

                inLoc += blockSize;
                outLoc += blockSize;
                curSize += blockSize;
            }

            return ret;
        }
    }
}
