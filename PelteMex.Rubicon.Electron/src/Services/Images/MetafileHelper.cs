using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace PelteMex.Rubicon.Electron.Services.Images
{
    /// <summary>
    /// Helpers to move Windows vector picture files (WMF/EMF) between byte arrays and
    /// System.Drawing Metafile objects, and to read their headers.
    /// </summary>
    public class MetafileHelper
    {
        //	Useful consts
        public const uint EnhancedSignature = 1179469088;

        /// <summary>
        /// These handle parameters are declared as int, so handles are passed as 32-bit values.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32")]
        public static extern int GetEnhMetaFileBits(int hemf, int cbBuffer, [System.Runtime.InteropServices.Out] byte[] lpbBuffer);

        [System.Runtime.InteropServices.DllImport("gdi32")]
        public static extern int GetMetaFileBitsEx(int hmf, uint nSize, [System.Runtime.InteropServices.Out] byte[] lpvData);

        [System.Runtime.InteropServices.DllImport("gdi32")]
        public static extern int DeleteMetaFile(int hmf);

        [System.Runtime.InteropServices.DllImport("gdi32")]
        public static extern int DeleteEnhMetaFile(int hmf);

        public static void SaveMemoryStream(MemoryStream ms, string fileName)
        {
            // Create truncates the file. If the target already exists, none of its old bytes
            // remain after the written data.
            FileStream fs = File.Create(fileName);

            ms.WriteTo(fs);

            fs.Flush();
            fs.Close();
        }

        //	Convert a byte array containing Placeable or Non-Placeable Metafile into a Metafile
        public static Metafile GetMetafileFromData(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);
            ms.Seek(0, SeekOrigin.Begin);

            Metafile metafile = null;
            try
            {
                // Metafile needs the stream to stay readable for as long as it lives, so the
                // stream is not disposed here. If loading fails, null is returned.
                metafile = new Metafile(ms);
            }
            catch (Exception e)
            {
                    
            }
            return metafile;
        }

        // My the GetMetaFromData i could find online keeps the memory stream open forever. Start to crash VM's when they complete a sentence and play back a those saved metafiles over and over
        public static Metafile GetMetafileFromData(byte[] data, ref MemoryStream memoryStream)
        {
            // The caller receives the stream through the ref parameter and must dispose it once it
            // is done with the Metafile.
            memoryStream = new MemoryStream(data);

            return new Metafile(memoryStream);
        }

        //	Convert a metafile to an array of bytes - which could then be saved to disk
        public static byte[] GetDataFromMetafile(Metafile metafile)
        {
            byte[] data = null;

            if (metafile == null)
                return data;

            MetafileHeader header = metafile.GetMetafileHeader();
            // The handle is narrowed to int to match the gdi32 declarations above.
            int hEmf = metafile.GetHenhmetafile().ToInt32();
            if (header.IsWmf())
            {
                //	Get the size of the buffer we'll be using to store the data
                uint sizeOfBuffer = (uint)GetMetaFileBitsEx(hEmf, 0, null);

                if (header.IsWmfPlaceable())
                {
                    //	create a buffer to hold the data
                    byte[] bufferMetaFileBits = new byte[sizeOfBuffer];

                    //	store the metafile in our buffer
                    GetMetaFileBitsEx(hEmf, sizeOfBuffer, bufferMetaFileBits);

                    //	allocate a new data array of bytes
                    data = new byte[sizeOfBuffer + 22];

                    //	create a memory stream based on our data array
                    MemoryStream ms = new MemoryStream(data);

                    //	create an easy to use BinaryWriter
                    BinaryWriter writer = new BinaryWriter(ms);

                    //	insert the Placeable Metafile header
                    writer.Write(0x9AC6CDD7u);
                    // The header is 22 bytes in total: key 4 + handle 2 + four bounds of 2 each +
                    // dpi 2 + reserved 4 = 20, then a 2-byte checksum. This is why the data buffer
                    // is sizeOfBuffer + 22 and the file bits are copied in at offset 22.
                    writer.Write((ushort)0);
                    writer.Write((short)header.Bounds.Left);
                    writer.Write((short)header.Bounds.Top);
                    writer.Write((short)header.Bounds.Right);
                    writer.Write((short)header.Bounds.Bottom);
                    writer.Write((ushort)header.DpiX);
                    writer.Write((uint)0);

                    //	create the checksum (this probably isn't necessary, but...)
                    ushort checksum = 0;
                    // The checksum XORs the ten 16-bit words already written in bytes 0 to 19. It
                    // must be computed before the checksum itself is written at offset 20.
                    checksum ^= BitConverter.ToUInt16(data, 0);
                    checksum ^= BitConverter.ToUInt16(data, 2);
                    checksum ^= BitConverter.ToUInt16(data, 4);
                    checksum ^= BitConverter.ToUInt16(data, 6);
                    checksum ^= BitConverter.ToUInt16(data, 8);
                    checksum ^= BitConverter.ToUInt16(data, 10);
                    checksum ^= BitConverter.ToUInt16(data, 12);
                    checksum ^= BitConverter.ToUInt16(data, 14);
                    checksum ^= BitConverter.ToUInt16(data, 16);
                    checksum ^= BitConverter.ToUInt16(data, 18);
                    writer.Write(checksum);

                    // Closing the writer only closes the MemoryStream wrapper, and the data array
                    // stays valid, so the BlockCopy below can still fill it.
                    writer.Close();
                    ms.Close();

                    //	Copy in the metafile bits (avoid copying into our lovely new byte[] 
                    //	and writing another 13k)
                    Buffer.BlockCopy(bufferMetaFileBits, 0, data, 22, (int)sizeOfBuffer);
                }
                else
                {
                    data = new byte[sizeOfBuffer];
                    GetMetaFileBitsEx(hEmf, sizeOfBuffer, data);
                }

                // Each branch deletes the handle it used after copying the data.
                DeleteMetaFile(hEmf);
            }
            else if (header.IsEmfOrEmfPlus())
            {
                // Same two-call pattern as above: first ask for the size, then fill the buffer.
                int sizeOfBuffer = GetEnhMetaFileBits(hEmf, 0, null);

                data = new byte[sizeOfBuffer];
                GetEnhMetaFileBits(hEmf, sizeOfBuffer, data);

                DeleteEnhMetaFile(hEmf);
            }

            return data;
        }

        //	Determine whether the array of bytes is a Classic Metafile (Metafile v1)
        public static bool IsClassicMetafile(byte[] data)
        {
            if (data.Length < 6)
                return false;

            // Reads the version word at offset 4, the same field as mtVersion. Data under 6 bytes
            // is rejected first so this read stays in bounds.
            switch (BitConverter.ToUInt16(data, 4))
            {
                case 0x0100: //	Classic Metafile v1
                case 0x0300: //	Classic Metafile v3
                    return true;
            }

            return false;
        }

        //	Determine whether the array of bytes is an Enhanced Metafile (Metafile v2)
        public static bool IsEnhancedMetafile(byte[] data)
        {
            if (data.Length < 44)
                return false;

            // The signature is a 32-bit value at offset 40, the same field as dSignature. At least
            // 44 bytes are needed to read it.
            if (BitConverter.ToUInt32(data, 40) != EnhancedSignature)
                return false;

            return true;
        }

        //	Return the information contained in the Classic Metafile header
        public static MyClassicMetaHeader GetClassicMetafileHeader(byte[] data)
        {
            //	The data array of bytes has a fixed-length MetaHeader structure in the first 18 bytes
            //	By using a combination of GCHandle & Marshalling, we can pin the structure
            //	find the address of the marshal it into a new structure for us to use

            System.Runtime.InteropServices.GCHandle pinnedData = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
            // Marshal copies the header into a new struct, so the pin can be released right after.
            // The array must hold at least the size of the struct.
            MyClassicMetaHeader returnData = (MyClassicMetaHeader)System.Runtime.InteropServices.Marshal.PtrToStructure(pinnedData.AddrOfPinnedObject(), typeof(MyClassicMetaHeader));
            pinnedData.Free();

            // Accepts the same two versions as IsClassicMetafile.
            if (returnData.mtVersion != 0x0100 && returnData.mtVersion != 0x0300)
                throw new Exception("Metafile version mismatch");

            return returnData;
        }

        //	Return the information contained in the Enhanced Metafile header
        public static MyEnhancedMetaHeader GetEnhancedMetafileHeader(byte[] data)
        {
            //	The data array of bytes has a fixed-length MetaHeader structure in the first 88 bytes
            //	By using a combination of GCHandle & Marshalling, we can pin the structure
            //	find the address of the marshal it into a new structure for us to use

            System.Runtime.InteropServices.GCHandle pinnedData = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
            // This struct has no explicit layout, so sequential field order decides the offsets.
            // The array must be at least as long as the struct.
            MyEnhancedMetaHeader returnData = (MyEnhancedMetaHeader)System.Runtime.InteropServices.Marshal.PtrToStructure(pinnedData.AddrOfPinnedObject(), typeof(MyEnhancedMetaHeader));
            pinnedData.Free();

            if (returnData.dSignature != EnhancedSignature)
                throw new Exception("Metafile signature mismatch");

            return returnData;
        }

        //	Cycle through an enhanced metafile's records looking for comment records
        public static bool EnhancedHasComments(byte[] data)
        {
            // Offset 52 holds the record count (nRecords) and offset 4 holds the header size
            // (nSize). Record walking starts right after the header.
            uint records = BitConverter.ToUInt32(data, 52);

            int index = (int)BitConverter.ToUInt32(data, 4);

            // The last record is never visited. The lengths are not checked, so a short or
            // malformed array throws.
            for (int i = 0; i < records - 1; i++)
            {
                /*	META_COMMENT = 0x0046 */

                uint type = BitConverter.ToUInt32(data, index);
                index += 4;

                uint size = BitConverter.ToUInt32(data, index);
                index += 4;

                if (type == 0x0046)
                    return true;

                // Moves to the next record. The stored size includes the 8 bytes of type and size
                // already read.
                index += (int)size - 8;
            }

            return false;
        }

    }

    /// <summary>
    /// Byte layout of the classic header. The 4-byte fields at offsets 6 and 12 follow 2-byte
    /// fields, so Explicit layout is needed to keep them unpadded.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct MyClassicMetaHeader
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public UInt16 mtType;
        [System.Runtime.InteropServices.FieldOffset(2)]
        public UInt16 mtHeaderSize;
        [System.Runtime.InteropServices.FieldOffset(4)]
        public UInt16 mtVersion;
        [System.Runtime.InteropServices.FieldOffset(6)]
        public UInt32 mtSize;
        [System.Runtime.InteropServices.FieldOffset(10)]
        public UInt16 mtNoObjects;
        [System.Runtime.InteropServices.FieldOffset(12)]
        public UInt32 mtMaxRecord;
        [System.Runtime.InteropServices.FieldOffset(16)]
        public UInt16 mtNoParameters;
        public MyClassicMetaHeader(int dummy)
        {
            this.mtType = 0;
            this.mtHeaderSize = 0;
            this.mtVersion = 0;
            this.mtSize = 0;
            this.mtNoObjects = 0;
            this.mtMaxRecord = 0;
            this.mtNoParameters = 0;
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    struct MyPlaceableMetaHeader
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public UInt32 dwKey;
        [System.Runtime.InteropServices.FieldOffset(4)]
        public Int16 sHandle;
        [System.Runtime.InteropServices.FieldOffset(6)]
        public Int16 sLeft;
        [System.Runtime.InteropServices.FieldOffset(8)]
        public Int16 sTop;
        [System.Runtime.InteropServices.FieldOffset(10)]
        public Int16 sRight;
        [System.Runtime.InteropServices.FieldOffset(12)]
        public Int32 sBottom;
        [System.Runtime.InteropServices.FieldOffset(14)]
        public UInt16 wInch;
        [System.Runtime.InteropServices.FieldOffset(16)]
        public UInt32 dwReserved;
        [System.Runtime.InteropServices.FieldOffset(20)]
        public UInt16 wChecksum;

        public MyPlaceableMetaHeader(int dummy)
        {
            dwKey = 0x9AC6CDD7;
            sHandle = 0;
            sLeft = 0;
            sTop = 0;
            sRight = 0;
            sBottom = 0;
            // The key here is the same value that GetDataFromMetafile writes at the start of its
            // header.
            wInch = 288;
            dwReserved = 0;
            wChecksum = 0;
        }
    }

    public struct MyEnhancedMetaHeader
    {
        public UInt32 iType;
        public UInt32 nSize;
        public Int32 rclBoundLeft;
        public Int32 rclBoundTop;
        public Int32 rclBoundRight;
        public Int32 rclBoundBottom;
        public Int32 rclFrameLeft;
        public Int32 rclFrameTop;
        public Int32 rclFrameRight;
        public Int32 rclFrameBottom;
        public UInt32 dSignature;
        public UInt32 nVersion;
        public UInt32 nBytes;
        public UInt32 nRecords;
        public UInt16 nHandles;
        public UInt16 sReserved;
        public UInt32 nDescription;
        public UInt32 offDescription;
        public UInt32 nPalEntries;
        public Int32 szlDeviceX;
        public Int32 szlDeviceY;
        public Int32 szlMillimetersX;
        public Int32 szlMillimetersY;
        public UInt32 cbPixelFormat;
        public UInt32 offPixelFormat;
        public UInt32 bOpenGL;

        public MyEnhancedMetaHeader(int dummy)
        {
            this.iType = 0;
            this.nSize = 0;
            this.rclBoundLeft = 0;
            this.rclBoundTop = 0;
            this.rclBoundRight = 0;
            this.rclBoundBottom = 0;
            this.rclFrameLeft = 0;
            this.rclFrameTop = 0;
            this.rclFrameRight = 0;
            this.rclFrameBottom = 0;
            this.dSignature = 0;
            this.nVersion = 0;
            this.nBytes = 0;
            this.nRecords = 0;
            this.nHandles = 0;
            this.sReserved = 0;
            this.nDescription = 0;
            this.offDescription = 0;
            this.nPalEntries = 0;
            this.szlDeviceX = 0;
            this.szlDeviceY = 0;
            this.szlMillimetersX = 0;
            this.szlMillimetersY = 0;
            this.cbPixelFormat = 0;
            this.offPixelFormat = 0;
            this.bOpenGL = 0;
        }
    }
}
