namespace DataManager
{
    /// <summary>
    /// Kind of block a VFat header describes; stored as one byte.
    /// </summary>
    public enum VFatBlockType : byte
    {
        Unknown = 0,
        FreeBlock = 1,
        Block = 2,
        SubBlock = 3
    }

    /// <summary>
    /// The role a DataRecord plays in the tree.
    /// </summary>
    public enum DataRecordType
    {
        File,
        Folder,
        RootFolder,
        AltStream,
        Project
    }

    /// <summary>
    /// Object type ids of the records the DataManager builds itself; subclasses use ids from 1000
    /// up.
    /// </summary>
    public enum DataRecordObjectTypes
    {
        BasicRecord = 0,
        DataFolder = 1,
        RootFolder = 2,
        AltStream = 3,
        SortedDataFolder = 4
    }

    /// <summary>
    /// How a record's data is compressed when saved. Default and UseDefault choose the .NET
    /// deflater.
    /// </summary>
    public enum RecordCompressionEnum
    {
        None,
        Default,
        UseDefault = Default,
        DotNet,
        ZipLib
    }

    public delegate bool DataReaderDelegate(System.IO.BinaryReader reader, object tag);

    public delegate bool DataWriterDelegate(System.IO.BinaryWriter writer, object tag);
}
