/*
 * Keeps variable-size binary records in one file, each behind a 7-byte header of version (short),
 * type byte (free or in use) and total size (int, header included), after a leading identifier
 * string and a subclass header. Open creates or validates the file. For an existing file,
 * DoInitialPass walks the records, handing in-use ones to InitObject and collecting free ones into
 * a size-sorted list. FileAllocate, FileReallocate and FileFree reuse, split, merge or append
 * records and return payload offsets just past the header. Damaged regions found while loading are
 * turned into free records or cut off by RecoverFromError.
 */
#region Using directives

using System;
using System.Collections;
using System.IO;
using System.Text;
using AtlasCore.Refactor.RubiconRefactorInterfaces;

#endregion

namespace PelteMex.LWData
{
	public abstract class FileObjectManager
	{
		public const string FileObjectId = "FileObjects";
		private const short CurrentVersionNumber = 1;

		/// <summary>
		/// Type-byte markers, written at RecordTypeOffset of each header.
		/// </summary>
		private const byte RecordFree = 15;
		private const byte RecordInUse = 126;
		/// <summary>
		/// The header is 2 + 1 + 4 = 7 bytes; RecordSizeOffset (3) and RecordTypeOffset (2) locate
		/// the size and type fields within it.
		/// </summary>
		const int RecordOverhead = sizeof(short) + sizeof(byte) + sizeof(int);
		const int RecordSizeOffset = sizeof(short) + sizeof(byte);
		const int RecordTypeOffset = sizeof(short);
		/// <summary>
		/// Smallest leftover, in bytes including its own header, that FileAllocate splits off as a
		/// separate free record.
		/// </summary>
		const int MinFreeRecordSalvage = 23;

		protected FileStream file;
		protected BinaryReader br;
		protected BinaryWriter bw;
		protected string filename;

		/// <summary>
		/// FreeRecord entries sorted by ascending total size; positions point at record headers,
		/// not payloads.
		/// </summary>
		private ArrayList freeRecords;
		protected TagManager tagManager;
		protected TagManager categoryManager;

		protected abstract bool ReadManagerSpecificHeader();
		protected abstract bool WriteManagerSpecificHeader();
		protected abstract bool InitObject();

		public string Filename => filename;

	    /// <summary>
	    /// Resets all state first, so a manager can be reopened; returns false and closes the
	    /// streams if the identifier, the subclass header or the record walk fails.
	    /// </summary>
	    public bool Open(string fname, TagManager tagMgr, TagManager categMgr)
		{
			freeRecords = new ArrayList();
			file = null;
			br = null;
			bw = null;
			tagManager = tagMgr;
			categoryManager = categMgr;
			filename = fname;

			try
			{
				if (!File.Exists(filename))
				{
					file = new FileStream(filename, FileMode.CreateNew, FileAccess.ReadWrite);
					// Reader and writer share one stream and its position, so the record methods
					// below seek before each read or write.
					br = new BinaryReader(file, Encoding.Unicode);
					bw = new BinaryWriter(file, Encoding.Unicode);
					// BinaryWriter writes the identifier length-prefixed in UTF-16, and the
					// existing-file branch and IsValid read it back with ReadString.
					bw.Write(FileObjectId);
					if (!WriteManagerSpecificHeader())
					{
						file.Close();
						br.Close();
						bw.Close();
						return false;
					}
					Flush();
				}
				else
				{
					file = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite);
					br = new BinaryReader(file, Encoding.Unicode);
					bw = new BinaryWriter(file, Encoding.Unicode);
					// Order matters: the subclass header follows the identifier, and the record
					// walk starts wherever ReadManagerSpecificHeader leaves the position.
					if (br.ReadString() != FileObjectId
						|| !ReadManagerSpecificHeader() || !DoInitialPass())
					{
						file.Close();
						br.Close();
						bw.Close();
						return false;
					}
				}
				return true;
			}
			catch (IOException)
			{
				// remove the messed-up files and try again
				CloseAll();
				// Deleting the file makes the recursive attempt take the create-new branch.
				File.Delete(filename);
				return Open(filename, tagMgr, categMgr);
			}
			catch (UnauthorizedAccessException)
			{
				// remove the messed-up files and try again
				CloseAll();
				File.Delete(filename);
				return Open(filename, tagMgr, categMgr);
			}
		}

		private void CloseAll()
		{
			if (file != null) file.Close();
			if (br != null) br.Close();
			if (bw != null) bw.Close();
		}

		/// <summary>
		/// Starts at the current position, just after the headers; each valid record advances loc
		/// by its stored size, e.g. a 40-byte record at 100 moves loc to 140. A wrong version, a
		/// size below 7 or an unknown type byte goes to RecoverFromError, which returns the
		/// position to resume at.
		/// </summary>
		private bool DoInitialPass()
		{
			int loc = (int) br.BaseStream.Position;
			while (loc < br.BaseStream.Length)
			{
				br.BaseStream.Seek(loc, SeekOrigin.Begin);
				if (br.ReadInt16() != CurrentVersionNumber)
				{
					ShowErrorPrompt("Error in data file version", loc);
					loc = RecoverFromError(loc);
					continue;
				}

				byte recType = br.ReadByte();
				int sz = br.ReadInt32();
				if (sz < RecordOverhead)
				{
					ShowErrorPrompt("Error in data file record size", loc);
					loc = RecoverFromError(loc);
					continue;
				}
				if (recType == RecordFree)
				{
					AddFreeRecord(loc, sz);
				}
				else if (recType == RecordInUse)
				{
					// InitObject is called with the stream positioned at the payload, right after
					// the size field.
					if (!InitObject())
					{
						ShowErrorPrompt("Error loading data object", loc);
						loc = RecoverFromError(loc);
						continue;
					}
				}
				else
				{
					ShowErrorPrompt("Error in data file record type", loc);
					loc = RecoverFromError(loc);
					continue;
				}
				loc += sz;
			}

			return true;
		}

		/// <summary>
		/// Scans forward one byte at a time from pos + 1 for a header with the current version, a
		/// known type, a size of at least 7 and an end within the file. On a hit, the gap from pos
		/// is written as a free record. Reading past the end throws EndOfStreamException, an
		/// IOException, which lands in the truncating branch.
		/// </summary>
		private int RecoverFromError(int pos)
		{
			int posSearch = pos + 1;
			try
			{
				for (; posSearch < br.BaseStream.Length; ++posSearch)
				{
					br.BaseStream.Seek(posSearch, SeekOrigin.Begin);
					short recVer = br.ReadInt16();
					byte recType = br.ReadByte();
					int sz = br.ReadInt32();
					if (recVer == CurrentVersionNumber
						&& (recType == RecordFree || recType == RecordInUse)
						&& sz >= RecordOverhead
						&& posSearch + sz <= br.BaseStream.Length)
					{
						// We seem to have found a valid record
						// set the erroneous section to a free record
						NewFreeRecord(pos, posSearch - pos);
						Flush();
						return posSearch;
					}
				}
				// no usable record found.
				// we'll cut the file off from this position (which errors at EOF)
		        file.SetLength(pos);
				Flush();
				return (int) br.BaseStream.Length;
			}
			catch (IOException)
			{
				// no usable record found.
				// we'll cut the file off from this position (which errors at EOF)
				file.SetLength(pos);
				Flush();
				return (int) br.BaseStream.Length;
			}
		}

		/// <summary>
		/// Builds a message such as "Error in data file version : name.dat (512)".
		/// </summary>
		private void ShowErrorPrompt(string prompt, int pos)
		{
			prompt += " : ";
			if (filename != null && filename.Length > 0)
			{
				FileInfo fileInfo = new FileInfo(filename);
				prompt += fileInfo.Name;
			}
			prompt += " (" + pos + ")";

			MessageBox.Show(prompt);
		}

		public void Close()
		{
			br.Close();
			bw.Close();
			file.Close();
		}

		public void Flush()
		{
			if (file != null) file.Flush();
		}

		/// <summary>
		/// Seeks to the start, so any reader can be checked regardless of its position; a short or
		/// empty stream fails through the caught EndOfStreamException.
		/// </summary>
		public static bool IsValid(BinaryReader br)
		{
			try
			{
				br.BaseStream.Seek(0, SeekOrigin.Begin);
				if (br.ReadString() != FileObjectId)
				{
					return false;
				}
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the payload offset of a record able to hold nBytes; sizes in the list include
		/// the 7-byte header, so a request for 50 looks for 57.
		/// </summary>
		protected int FileAllocate(int nBytes)
		{
			nBytes += RecordOverhead;

			// first binary search for exact match.
			int lo = 0;
			int hi = freeRecords.Count - 1;
			int mid = 0;
			// Binary search for an exact size match, which is taken whole.
			while (lo <= hi)
			{
				mid = (lo + hi) / 2;
				int val = ((FreeRecord) freeRecords[mid]).size;

				if (nBytes < val) hi = mid - 1;
				else if (nBytes > val) lo = mid + 1;
				else
				{
					// we have a perfect fit
					int pos = ((FreeRecord) freeRecords[mid]).position;
					ConvertFreeToInUse(mid);
					Flush();
					return pos + RecordOverhead;
				}
			}

			// if we don't have a perfect fit, 
			// simply take the first fit that we can find.
			for (; mid < freeRecords.Count; ++mid)
			{
				// When the search fails, the first size above nBytes lies at mid or just after it,
				// so this scan takes the smallest larger free record.
				int sz = ((FreeRecord) freeRecords[mid]).size;
				if (sz > nBytes)
				{
					int pos = ((FreeRecord) freeRecords[mid]).position;
					ConvertFreeToInUse(mid);
					// Example: taking 57 bytes from a 100-byte record leaves 43, at least 23, so
					// the taken record's size is rewritten to 57 and a free record of 43 starts at
					// pos + 57. A leftover under 23 stays inside the in-use record as slack.
					if (sz - nBytes >= MinFreeRecordSalvage)
					{
						// we can salvage some of this record
						bw.BaseStream.Seek(pos + RecordSizeOffset, SeekOrigin.Begin);
						bw.Write(nBytes);
						int loc = pos + nBytes;
						int newSz = sz - nBytes;

						bw.BaseStream.Seek(loc, SeekOrigin.Begin);
						bw.Write((short) CurrentVersionNumber);
						bw.Write(RecordFree);
						bw.Write(newSz);
						AddFreeRecord(loc, newSz);
					}
					Flush();
					return pos + RecordOverhead;
				}
			}

			// we don't have room.  let's allocate some at the end
			int nPos = (int) file.Length;
			file.SetLength(nPos + nBytes);
			bw.BaseStream.Seek(nPos, SeekOrigin.Begin);
			bw.Write((short) CurrentVersionNumber);
			bw.Write(RecordInUse);
			bw.Write(nBytes);
			Flush();
			return nPos + RecordOverhead;
		}

		/// <summary>
		/// Removes the list entry and flips only the type byte on disk; the size field is left to
		/// the caller.
		/// </summary>
		private void ConvertFreeToInUse(int idx)
		{
			int pos = ((FreeRecord) freeRecords[idx]).position;
			freeRecords.RemoveAt(idx);

			bw.BaseStream.Seek(pos + RecordTypeOffset, SeekOrigin.Begin);
			bw.Write(RecordInUse);
		}

		/// <summary>
		/// oldLoc is a payload offset, so the int just before it is the record's total size. The
		/// record stays in place when it already holds nBytes plus the header; otherwise
		/// FileAllocate runs before FileFree, so it cannot hand back the old record.
		/// </summary>
		protected int FileReallocate(int oldLoc, int nBytes)
		{
			if (oldLoc < sizeof(int)) return -1;
			br.BaseStream.Seek(oldLoc - sizeof(int), SeekOrigin.Begin);
			int nOsz = br.ReadInt32();
			int nNloc;
			if (nOsz >= nBytes + RecordOverhead) nNloc = oldLoc;
			else if ((nNloc = FileAllocate(nBytes)) < 0)
				nNloc = -1;
			else FileFree(oldLoc);
			return nNloc;
		}

		/// <summary>
		/// Merges the freed record with a free record directly after it and with one directly
		/// before it, so adjacent free space stays a single entry; returns quietly if the size
		/// field cannot be read.
		/// </summary>
		protected void FileFree(int location)
		{
			int sz;
			try
			{
				br.BaseStream.Seek(location - sizeof(int), SeekOrigin.Begin);
				sz = br.ReadInt32();
			}
			catch (IOException)
			{
				return;
			}
			// Turns the payload offset back into the header position.
			location -= RecordOverhead;
			// first look to see if there's a free record that follows
			br.BaseStream.Seek(location + sz + RecordTypeOffset, SeekOrigin.Begin);
			// The stream is now at the following record's type byte; after ReadByte, the next
			// ReadInt32 reads that record's size.
			if (br.BaseStream.Position < br.BaseStream.Length						// and if we're not past EOF
				&& br.ReadByte() == RecordFree)			// is the record free?
			{
				RemoveFreeRecord(location + sz);
				sz += br.ReadInt32();
			}
			// now search the free records to see if this is right after one of them
			for (int i = 0; i < freeRecords.Count; ++i)
			{
				int loc = ((FreeRecord) freeRecords[i]).position;
				int freeSz = ((FreeRecord) freeRecords[i]).size;
				// When merging into the preceding record only its size field is rewritten, and the
				// freed header becomes part of its body.
				if (loc + freeSz == location)		// see if the free record ends where this freed one starts
				{
					sz += freeSz;					// we've consolidated the records into one larger one
					RemoveFreeRecord(loc);			// and don't register the other record
					AddFreeRecord(loc, sz);			// but register a new one
					bw.BaseStream.Seek(loc + RecordSizeOffset, SeekOrigin.Begin);
					bw.Write(sz);
					Flush();
					return;
				}
			}
			// no record before or after?  Can't consolidate.  Just register the record
			NewFreeRecord(location, sz);
		}

		private void NewFreeRecord(int location, int newSz)
		{
			AddFreeRecord(location, newSz);
			bw.BaseStream.Seek(location, SeekOrigin.Begin);
			bw.Write((short) CurrentVersionNumber);
			bw.Write(RecordFree);
			bw.Write(newSz);
			Flush();
		}

		/// <summary>
		/// Binary search for an insertion index that keeps the list sorted by size, with an equal
		/// size inserted before its match; e.g. into sizes [10, 20, 30], 25 probes 20 then 30 and
		/// lands at index 2.
		/// </summary>
		private void AddFreeRecord(int loc, int sz)
		{
			int lo = 0;
			int hi = freeRecords.Count - 1;
			int mid = 0;
			bool leftMore = true;
			while (lo <= hi)
			{
				mid = (lo + hi) / 2;
				int val = ((FreeRecord) freeRecords[mid]).size;
				if (sz < val)
				{
					hi = mid - 1;
					leftMore = true;
				}
				else if (sz > val)
				{
					lo = mid + 1;
					leftMore = false;
				}
				else
				{
					leftMore = true;
					break;
				}
			}
			if (!leftMore) ++mid;
			FreeRecord rec = new FreeRecord(loc, sz);
			freeRecords.Insert(mid, rec);
		}

		/// <summary>
		/// Linear scan by header position; does nothing when no entry matches.
		/// </summary>
		private void RemoveFreeRecord(int location)
		{
			for (int i = 0; i < freeRecords.Count; ++i)
			{
				if (((FreeRecord) freeRecords[i]).position == location)
				{
					freeRecords.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Moves the object if its new size no longer fits, then writes it at the payload offset;
		/// returns false when reallocation or Save fails.
		/// </summary>
		protected virtual bool ModifyObject(FileObject obj)
		{
			int oldLoc = obj.Location;
			int newLoc = FileReallocate(oldLoc, obj.GetSize());
			if (newLoc < 0) return false;
			obj.Location = newLoc;
			file.Seek(newLoc, SeekOrigin.Begin);
			return obj.Save(bw);
		}
	}
}
