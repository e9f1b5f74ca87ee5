/*
 * Reads and writes a 29-byte file header: an 8-byte token, a version byte, the next-record UID
 * counter at byte 9, and four reserved zero ints. ReadData accepts only a matching token and
 * version 1. IncrementRecordCounter rewrites just the counter, in place, at the header's base
 * offset plus 9.
 */
using System.IO;
using System.Runtime.CompilerServices;

using Common;

namespace DataManager
{
	public class VFatFileHeader
	{
		private const long FileToken = 4993446653257139798L;

		private const byte CurrentVersion = 1;

		private const int RecordCounterOfs = 9;

		private int _nextRecordUID;

        public int NextRecordUID => this._nextRecordUID;

        /// <summary>
        /// Only a failed seek returns false, and the counter is then left unchanged. Example:
        /// baseOfs 100 puts the write at byte 109.
        /// </summary>
        public bool IncrementRecordCounter(BinaryWriter writer, uint baseOfs)
		{
			try
			{
				writer.BaseStream.Seek(baseOfs + 9, SeekOrigin.Begin);
			}
			catch
			{
				return false;
			}
			this._nextRecordUID++;
			writer.Write(this._nextRecordUID);
			return true;
		}

		public virtual void Reset()
		{
			this._nextRecordUID = 0;
		}

		public virtual bool ReadData(BinaryReader reader)
		{
			try
			{
				long token = reader.ReadInt64();
				if (token != FileToken)
				{
					return false;
				}
				byte version = reader.ReadByte();
				if (version != 1)
				{
					return false;
				}
				this._nextRecordUID = reader.ReadInt32();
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

		public virtual bool WriteData(BinaryWriter writer)
		{
			try
			{
				writer.Write(FileToken);
				writer.Write((byte)1);
				writer.Write(this._nextRecordUID);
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
