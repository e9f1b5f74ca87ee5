/*
 * Stores one symbol graphic as a data record. The record data holds the image type, pixel size and
 * count of monochrome frames, and each frame's image bytes live in a separate alternate stream.
 * Colour frames take the lower stream indexes and monochrome frames the last MonoFrameCount
 * indexes, so the frame counts and offset are all derived from the stream count. Images are added
 * either by copying a file's bytes into a stream or by letting an IImage write itself, and they
 * are read back through ImageFactory.
 */
using System;
using System.IO;
using DataManager;
using PelteMex.Atom.Render;

namespace PelteMex.LWData
{
    public class SymbolDataRecord : DataManager.DataRecord
    {
        #region Constants

        private const byte _currentVersion = 3;

        #endregion // Constants
        #region Properties

        public override int ObjectTypeID
        {
            get { return (int)ObjectTypeEnum.SymbolDataRecord; }
        }

        public SymbolImageType SymbolType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public byte MonoFrameCount { get; set; }

        public int FrameCount { get { return base.AltStreamCount; } }
        /// <summary>
        /// With 5 alternate streams and MonoFrameCount 2, ColorFrameCount is 3 and the mono frames
        /// start at index 3 (MonoFrameOffset).
        /// </summary>
        public int ColorFrameCount { get { return base.AltStreamCount - MonoFrameCount; } }
        public int MonoFrameOffset { get { return ColorFrameCount; } }

        public bool HasMonoImage { get { return MonoFrameCount > 0; } }

        /// <summary>
        /// Assumes the first parent folder is a SymbolDataFolder; SymbolManager depends on this
        /// cast.
        /// </summary>
        public SymbolDataFolder SymbolFolder { get { return (SymbolDataFolder)base.ParentFolders[0]; } }
        public SymbolDataManager SymbolManager { get { return SymbolFolder.SymbolManager; } }

        #endregion // Properties

        public SymbolDataRecord() : base()
        {
        }

        public SymbolDataRecord(string name) : base(name)
        {
        }

        public override bool CopyOrClone(DataRecord sourceRecord, bool useCopy)
        {
            // The as-cast rejects null and other record types. The four symbol fields are copied
            // only after the base copy succeeds.
            SymbolDataRecord sourceSymbol = sourceRecord as SymbolDataRecord;
            if (sourceSymbol == null)
                return false;

            if (!base.CopyOrClone(sourceRecord, useCopy))
                return false;

            SymbolType = sourceSymbol.SymbolType;
            Width = sourceSymbol.Width;
            Height = sourceSymbol.Height;
            MonoFrameCount = sourceSymbol.MonoFrameCount;
            return true;
        }

        public override bool ReadData(System.IO.BinaryReader br)
        {
            if (!base.ReadData(br))
                return false;

            byte ver = br.ReadByte();
            SymbolType = (SymbolImageType)br.ReadByte();
            Width = br.ReadInt32();
            Height = br.ReadInt32();
            // Version 1 has no mono field, so MonoFrameCount keeps its current value (0 on a new
            // record). Version 2 stored a flag, which is mapped to a count of 0 or 1. Version 3
            // and later store the count as a byte.
            if (ver == 2)
                MonoFrameCount = br.ReadBoolean() ? (byte)1 : (byte)0;
            else if (ver >= 3)
                MonoFrameCount = br.ReadByte();
            return true;
        }

        public override bool WriteData(System.IO.BinaryWriter bw)
        {
            if (!base.WriteData(bw))
                return false;

            // Always writes the current version, so MonoFrameCount is written and read back as a
            // byte count.
            bw.Write(_currentVersion);
            bw.Write((byte)SymbolType);
            bw.Write(Width);
            bw.Write(Height);
            bw.Write(MonoFrameCount);
            return true;
        }

        public IImage LoadImage()
        {
            return LoadImage(0);
        }

        public IImage LoadImage(int index)
        {
            // Returns null when the stream is missing, when the factory produces nothing, or when
            // the image reports itself invalid.
            AltStream altStream = GetAltStream(index);
            if (altStream == null)
                return null;

            IImage img = null;

            altStream.Load((br, tag) =>
            {
                img = ImageFactory.LoadFromReader(br);
                return true;
            }, null);

            if (img == null || !img.IsValid)
                return null;

            return img;
        }

        public bool SaveImage(string path, int streamIndex)
        {
            // A negative index appends: it becomes the current stream count, the next free slot.
            if (streamIndex < 0)
                streamIndex = base.AltStreams.Count;
            
            RecordCompressionEnum compressionType = RecordCompressionEnum.None;
            string ext = System.IO.Path.GetExtension(path).ToLower();
            // Metafiles (.wmf or .emf, matched case-insensitively) are stored zip-compressed;
            // every other extension is stored uncompressed.
            if (ext == ".wmf" || ext == ".emf")
                compressionType = RecordCompressionEnum.ZipLib;

            return SaveSpecificAltStream(streamIndex, (br, tag) =>
                {
                    // A missing file makes the callback return false before any bytes are written.
                    if (!System.IO.File.Exists(path))
                        return false;

                    FileInfo fi = new FileInfo(path);
                    System.IO.FileStream fsClassic = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    byte[] data = new byte[4096];
                    // Copies in 4096-byte chunks: a 10000-byte file goes as 4096, 4096 and 1808
                    // bytes. A short read ends the callback with false.
                    int bytesLeft = (int)fi.Length;
                    while (bytesLeft > 0)
                    {
                        int bytesToWrite = 4096;
                        if (bytesToWrite > bytesLeft)
                            bytesToWrite = bytesLeft;
                        if (fsClassic.Read(data, 0, bytesToWrite) != bytesToWrite)
                            return false;
                        br.Write(data, 0, bytesToWrite);
                        bytesLeft -= bytesToWrite;
                    }
                    fsClassic.Close();
                    return true;
                }, null, compressionType);
        }

        public bool SaveImage(string path)
        {
            // Targets stream 0, the first colour frame, rather than appending.
            return SaveImage(path, 0);
        }

        public bool SaveImage(IImage image, int streamIndex)
        {
            if (streamIndex < 0)
                streamIndex = base.AltStreams.Count;
            
            SymbolImageType? type;
            // The image writes its own stream. SymbolType changes only when the image reports a
            // type; otherwise the previous type is kept.
            bool rslt = image.SaveToDataManager(this, streamIndex, out type);
            if (type != null)
                SymbolType = type.Value;
            return rslt;
        }

        public bool SaveImage(IImage image)
        {
            return SaveImage(image, 0);
        }
    } // class SymbolDataRecord
} // namespace PelteMex.LWData
