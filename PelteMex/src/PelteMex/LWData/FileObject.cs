/*
 * Abstract base for records kept in a binary file, plus helpers for data written with BinaryReader
 * and BinaryWriter. Subclasses supply Load, Write and GetSize, Save flushes only after Write
 * succeeds, and Location holds the record's offset. The static helpers size, read and write
 * counted string arrays and copy byte ranges between streams, while FreeRecord pairs a position
 * with a size.
 */
using System.IO;

namespace PelteMex.LWData {
	public abstract class FileObject {
		private int location;

		public abstract bool Load(BinaryReader br);
		public abstract bool Write(BinaryWriter bw);

		public bool Save(BinaryWriter bw) {
			if (!Write(bw))
				return false;

			bw.Flush();
			return true;
		}

		public abstract int GetSize();

		public int Location {
			get { return location; }
			set { location = value; }
		}

		/// <summary>
		/// Size of a string as BinaryWriter stores it: the byte count plus a 7-bit length prefix of
		/// 1 to 4 bytes. For example, 100 characters give 200 bytes, which needs a 2-byte prefix,
		/// so 202.
		/// </summary>
		public static int GetStringSize(string str)
		{
			// the string itself stored as Unicode, 2 bytes per character
			int size = str.Length * 2;

			// length of a string in BinaryWriter's format
			if (size <= 127)
				size++;	// 1 byte
			else if (size <= 16383)
				size += 2;	// 2 bytes
			else if (size <= 2097151)
				size += 3;	// 3 bytes
			else
				size += 4;	// 4 bytes

			return size;
		}

		public static bool ReadStringArray(BinaryReader br, out string[] tags) {
			bool returnVal = true;
			try {
				int nStrings = br.ReadInt32();
	            
				// A count of 0 yields null, so an empty array that is written out reads back as
				// null.
				if (nStrings == 0) {
					tags = null;
				}
				else {
					tags = new string[nStrings];
					for (int i = 0; i < nStrings; i++)
						tags[i] = br.ReadString();
				}
			}
			catch (IOException) {
				tags = null;
				returnVal = false;
			}
            
			return returnVal;
		}

		public static bool WriteStringArray(BinaryWriter bw, string[] tags)  {
			try {
				int nStrings;
				if (tags == null) {
					nStrings = 0;
					bw.Write(nStrings);
				}
				else {
					nStrings = tags.Length;
					bw.Write(nStrings);
					for (int i = 0; i < nStrings; i++)  {
						bw.Write(tags[i]);
					}
				}
				return true;
			}
			catch (IOException) {
				return false;
			}
        }

		public static int GetStringArraySize(string[] tags)  {
			int size = 0;
			// 4 bytes for the Int32 count.
			size += 4;
			if (tags != null) {
				for (int i = 0; i < tags.Length; i++) {
					size += GetStringSize(tags[i]);
				}
			}
			return size;
		}

		public static bool CopyFileChunk(BinaryReader br, int readLoc, BinaryWriter bw, int writeLoc, int nBytes)
		{
			const int kBufSize = 8192;
			byte[] buf = new byte[kBufSize];
			
			// Copies in chunks of up to 8192 bytes, so 20000 bytes go as 8192, 8192 and 3616. Both
			// streams seek to absolute offsets for each chunk. A short read returns false after
			// the earlier chunks are already written.
			while (nBytes > 0)  {
				// Determine how many bytes to copy
				int toRead;
				if (nBytes > kBufSize )
					toRead = kBufSize;
				else
					toRead = nBytes;
				try {
					// Read data chunk
					br.BaseStream.Seek(readLoc, SeekOrigin.Begin);
					if ( br.Read(buf, 0, toRead) != toRead )
						return false;
                
					// Write data chunk
					bw.BaseStream.Seek(writeLoc, SeekOrigin.Begin);
					bw.Write(buf, 0, toRead);
				}
				catch (IOException) {
					return false;
				}

				// Make necessary bookkeeping
				nBytes -= toRead;
				readLoc += toRead;
				writeLoc += toRead;
			}

			return true;
		}
    }

	public class FreeRecord {
		public int position;
		public int size;

		public FreeRecord(int pos, int sz) {
			position = pos;
			size = sz;
		}
	}
}
