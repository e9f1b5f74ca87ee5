/*
 * Describes one record in a block file and serialises its 50-byte header. The header holds an int
 * token, a version byte, a type byte, six ints (object type, UID, record size, data size, owner
 * UID, reference count), flags as a uint, and four reserved zero ints. Record data starts right
 * after the header. The location is not serialised.
 */
using System;
using System.IO;
using Common;

namespace DataManager
{
	public class VFatRecord
	{
		[Flags]
		public enum Flags : uint
		{
			CompressedUsingDotNet = 1u,
			CompressedUsingZipLib = 2u,
			CompressedAllFlags = 255u
		}

		public const int RecordToken = 1413563990;

		public const byte CurrentVersion = 1;

		public const int HdrSize = 50;

		public VFatBlockType _type;

		public int _objectTypeID;

		public int _recordUID;

		public int _recordSize;

		public int _dataSize;

		public int _ownerUID;

		public int _refCount;

		public VFatRecord.Flags _flags;

		public int _recordLoc;

        /// <summary>
        /// True when an owner UID is set; Reset's -1 means none.
        /// </summary>
        public bool IsAltStream => this._ownerUID >= 0;

        /// <summary>
        /// Example: a record at 1000 has its data starting at 1050.
        /// </summary>
        public int DataLocation => this._recordLoc + 50;

        public bool IsCompressed => (this._flags & (VFatRecord.Flags.CompressedUsingZipLib | VFatRecord.Flags.CompressedUsingDotNet)) != (VFatRecord.Flags)0u;

        public bool IsCompressedUsingDotNet => (this._flags & VFatRecord.Flags.CompressedUsingDotNet) > (VFatRecord.Flags)0u;

        public bool IsCompressedUsingZipLib => (this._flags & VFatRecord.Flags.CompressedUsingZipLib) > (VFatRecord.Flags)0u;

        public VFatRecord()
		{
			this.Reset();
		}

		public VFatRecord(VFatBlockType type, int recordLoc, int recordSize) : this()
		{
			this.Set(type, recordLoc, recordSize);
		}

		public VFatRecord(int objectType, VFatBlockType blockType) : this()
		{
			this._type = blockType;
			this._objectTypeID = objectType;
		}

		public void Set(VFatBlockType type, int recordLoc, int recordSize)
		{
			this._type = type;
			this._recordLoc = recordLoc;
			this._recordSize = recordSize;
		}

		/// <summary>
		/// Keeps only location and size and wipes every other field, so the slot can be reused as a
		/// free block.
		/// </summary>
		public void SetAsFree()
		{
			int recordLoc = this._recordLoc;
			int recordSize = this._recordSize;
			this.Reset();
			this.Set(VFatBlockType.FreeBlock, recordLoc, recordSize);
		}

		/// <summary>
		/// Clears the low eight flag bits first. ZipLib then sets flag value 2, DotNet and Default
		/// both set value 1, and any other value leaves the record uncompressed.
		/// </summary>
		public void SetCompression(RecordCompressionEnum compression)
		{
			this._flags &= ~VFatRecord.Flags.CompressedAllFlags;
			if (compression == RecordCompressionEnum.ZipLib)
			{
				this._flags |= VFatRecord.Flags.CompressedUsingZipLib;
			}
			else if (compression == RecordCompressionEnum.DotNet)
			{
				this._flags |= VFatRecord.Flags.CompressedUsingDotNet;
			}
			else if (compression == RecordCompressionEnum.Default)
			{
				this._flags |= VFatRecord.Flags.CompressedUsingDotNet;
			}
		}

		public void SetCompression(VFatRecord.Flags flags)
		{
			this._flags &= ~VFatRecord.Flags.CompressedAllFlags;
			// Only bits inside CompressedAllFlags are taken from the argument; higher bits of the
			// current flags are kept.
			this._flags |= (flags & VFatRecord.Flags.CompressedAllFlags);
		}

		/// <summary>
		/// CopyOrClone returns true in every case, so this returns a new record, never null.
		/// </summary>
		public VFatRecord NewCopyOrClone(bool bCopy)
		{
			VFatRecord vFatRecord = new VFatRecord();
			if (!vFatRecord.CopyOrClone(this, bCopy))
			{
				return null;
			}
			return vFatRecord;
		}

		public bool CopyOrClone(VFatRecord srcRecord, bool bCopy)
		{
			this._type = srcRecord._type;
			this._objectTypeID = srcRecord._objectTypeID;
			this._dataSize = srcRecord._dataSize;
			this._refCount = srcRecord._refCount;
			this._flags = srcRecord._flags;
			// A copy keeps identity and placement. A clone gets -1 for UID, location and owner,
			// with size 0, so it describes the same content but needs a new slot and UID.
			if (bCopy)
			{
				this._recordUID = srcRecord._recordUID;
				this._recordLoc = srcRecord._recordLoc;
				this._recordSize = srcRecord._recordSize;
				this._ownerUID = srcRecord._ownerUID;
			}
			else
			{
				this._recordUID = -1;
				this._recordLoc = -1;
				this._recordSize = 0;
				this._ownerUID = -1;
			}
			return true;
		}

		public void Reset()
		{
			this._type = VFatBlockType.Unknown;
			this._objectTypeID = 0;
			this._recordUID = -1;
			this._recordSize = 0;
			this._dataSize = 0;
			this._ownerUID = -1;
			this._refCount = 0;
			this._flags = (VFatRecord.Flags)0u;
			this._recordLoc = -1;
		}

		/// <summary>
		/// Fields are read in the order WriteData writes them. A wrong token or version returns
		/// false before any field changes, while a stream ending mid-header returns false with some
		/// fields already overwritten.
		/// </summary>
		public bool ReadData(BinaryReader reader)
		{
			try
			{
				int token = reader.ReadInt32();
				if (token != RecordToken)
				{
					return false;
				}
				byte version = reader.ReadByte();
				if (version != 1)
				{
					return false;
				}
				this._type = (VFatBlockType)reader.ReadByte();
				this._objectTypeID = reader.ReadInt32();
				this._recordUID = reader.ReadInt32();
				this._recordSize = reader.ReadInt32();
				this._dataSize = reader.ReadInt32();
				this._ownerUID = reader.ReadInt32();
				this._refCount = reader.ReadInt32();
				this._flags = (VFatRecord.Flags)reader.ReadUInt32();
				reader.ReadInt32();
				reader.ReadInt32();
				reader.ReadInt32();
				reader.ReadInt32();
			}
			catch
			{
				return false;
			}
			return true;
		}

		public bool WriteData(BinaryWriter writer)
		{
			try
			{
				writer.Write(RecordToken);
				writer.Write((byte)1);
				writer.Write((byte)this._type);
				writer.Write(this._objectTypeID);
				writer.Write(this._recordUID);
				writer.Write(this._recordSize);
				writer.Write(this._dataSize);
				writer.Write(this._ownerUID);
				writer.Write(this._refCount);
				writer.Write((uint)this._flags);
				int val = 0;
				writer.Write(val);
				writer.Write(val);
				writer.Write(val);
				writer.Write(val);
			}
			catch
			{
				return false;
			}
			return true;
		}
	}
}
