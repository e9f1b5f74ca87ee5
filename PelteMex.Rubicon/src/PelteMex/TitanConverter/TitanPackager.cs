/*
 * Reads Titan data archives and picks the format by extension: ".zbp" files are a custom package,
 * and any other file is read as a zip through SharpZipLib's ZipInputStream. A package starts with
 * a format byte; the value 1 means an ASCII base folder name follows, prefixed by a uint32 length.
 * Then come a uint32 entry count, a table of name and size pairs, and one length-prefixed
 * compressed blob per kept entry, which ExpandPackageFile inflates with Inflater. GetFolderName,
 * GetBoardList and ExpandFile dispatch to the format-specific methods. Names pass through
 * CleanPath, ".bm2" files are collected as boards, and IsInsideFolder limits writes to the target
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace PelteMex.TitanConverter
{
	public class TitanPackager
	{
		/// <summary>
		/// Chunk size used both for copying zip entry data and for inflating package blobs.
		/// </summary>
		public const int BufferSize = 4096;

		/// <summary>
		/// The extension match ignores case, so ".ZBP" is also treated as a package.
		/// </summary>
		public static String GetFolderName(String sourcePath)
		{
			if (Path.GetExtension(sourcePath).ToLower() == ".zbp")
				return GetPackageFolderName(sourcePath);
			else
				return GetZipFolderName(sourcePath);
		}

		/// <summary>
		/// Finds the folder shared by every file entry and returns only its last component. A
		/// missing file gives an empty string, and an archive whose only file entries are under
		/// "__macosx" gives null.
		/// </summary>
		public static String GetZipFolderName(String sourcePath)
		{
			if (!File.Exists(sourcePath))
				return String.Empty;

			String commonFolderName = null;

			FileStream fs = new FileStream(sourcePath, FileMode.Open);

			// Registers the code-page encodings so code page 437 is available for entry names.
			// ZipStrings.CodePage is a shared static, so the finally block restores the previous
			// value.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			int saveCodePage = ZipStrings.CodePage;
			try
			{
				ZipStrings.CodePage = 437;

				ZipInputStream zis = new ZipInputStream(fs);
				ZipEntry entry;
				while ((entry = zis.GetNextEntry()) != null)
				{
					if (entry.IsFile)
					{
						String dirName = Path.GetDirectoryName(TitanPackager.CleanPath(entry.Name));
						if (String.IsNullOrEmpty(dirName))
							dirName = "";

						String entryFolder = dirName;
						entryFolder = TitanPackager.CleanPath(entryFolder);

						// The check runs after CleanPath and lowercasing, so macOS resource-fork
						// folders are skipped whatever their case.
						if (entryFolder.ToLower().StartsWith("__macosx"))
							continue;

						// The first file entry seeds the common folder. A file at the archive root
						// seeds it as "", and the length check below keeps it "" from then on.
						if (commonFolderName == null)
						{
							// 초기값 셋팅
							commonFolderName = entryFolder;
						}
						else if (commonFolderName.Length > 0)
						{
							if (commonFolderName != entryFolder)
							{
								// A subfolder of the current common folder leaves it unchanged;
								// for example, common "Game" and entry "Game/img" still give
								// "Game". The separator check stops "Game2" from counting as
								// inside "Game".
								if (entryFolder.StartsWith(commonFolderName) && entryFolder.Length > commonFolderName.Length && entryFolder[commonFolderName.Length] == Path.DirectorySeparatorChar)
								{
									// do nothing
								}
								else
								{
									// Otherwise the common folder is rebuilt from the path
									// components that are equal at the same index. For example,
									// "Game/a" and "Game/b" give "Game", and "A" and "B" give "".
									String[] nameArray = commonFolderName.Split(new Char[] { Path.DirectorySeparatorChar });
									String[] childArray = entryFolder.Split(new Char[] { Path.DirectorySeparatorChar });

									commonFolderName = "";

									for (int i = 0; i < nameArray.Length && i < childArray.Length; i++)
									{
										if (String.CompareOrdinal(nameArray[i], childArray[i]) == 0)
										{
											if (commonFolderName.Length == 0)
												commonFolderName = nameArray[i];
											else
												commonFolderName = Path.Combine(commonFolderName, nameArray[i]);
										}
									}
								}
							}
						}

					}
				}

				fs.Close();

				if (!String.IsNullOrEmpty(commonFolderName))
				{
					// Only the last component is returned, so "Root/Game" becomes "Game". The
					// index > 0 test leaves a name that starts with a separator as it is.
					int index = commonFolderName.LastIndexOf(Path.DirectorySeparatorChar);
					if (index > 0)
						commonFolderName = commonFolderName.Substring(index + 1);
				}

				return commonFolderName;
			}
			finally { ZipStrings.CodePage = saveCodePage; }
		}

		/// <summary>
		/// For format 1 the package folder name is the stored base name; otherwise it is the
		/// package file name without its extension, so "Quiz.zbp" gives "Quiz".
		/// </summary>
		public static String GetPackageFolderName(String sourcePath)
		{
			if (!File.Exists(sourcePath))
				return "";

			String commonFolderName = "";

			FileStream fs = new FileStream(sourcePath, FileMode.Open);
			BinaryReader br = new BinaryReader(fs);

			// The first byte is the format flag and is consumed in either branch.
			if (br.ReadByte() == 1)
			{
				int idLength = (int)br.ReadUInt32();
				commonFolderName = Encoding.ASCII.GetString(br.ReadBytes(idLength));
				commonFolderName = TitanPackager.CleanPath(commonFolderName);
			}
			else
			{
				commonFolderName = Path.GetFileNameWithoutExtension(sourcePath);
				commonFolderName = TitanPackager.CleanPath(commonFolderName);
			}

			br.Close();
			fs.Close();

			return commonFolderName;
		}

		/// <summary>
		/// For zips, board paths are made relative to the folder that GetZipFolderName finds;
		/// packages are listed without their root folder.
		/// </summary>
		public static List<String> GetBoardList(String sourcePath)
		{
			if (Path.GetExtension(sourcePath).ToLower() == ".zbp")
				return GetPackageBoardList(sourcePath, false);
			else
			{
				String baseFolderName = GetZipFolderName(sourcePath);
				return GetZipBoardList(sourcePath, baseFolderName);
			}
		}

		// Package의 경우는 baseFolderName은 항상 포함되어 있다
		public static List<String> GetPackageBoardList(String sourcePath, Boolean includeRoot)
		{
			// Reads only the header table and never the compressed data, because the table comes
			// before all blobs.
			List<String> boardList = new List<String>();

			if (!File.Exists(sourcePath))
				return boardList;

			String targetFolderPath = "";
			FileStream fs = new FileStream(sourcePath, FileMode.Open);
			BinaryReader br = new BinaryReader(fs);
			if (br.ReadByte() == 1)
			{
				int idLength = (int)br.ReadUInt32();
				targetFolderPath = Encoding.ASCII.GetString(br.ReadBytes(idLength));
				targetFolderPath = TitanPackager.CleanPath(targetFolderPath);
				// With includeRoot false, the base name is read only to move past it, and the
				// listed names stay relative.
				if (!includeRoot)
					targetFolderPath = "";
			}

			// Each table entry is a uint32 name length, the ASCII name and a uint32 size. The size
			// is read only to reach the next entry.
			Int32 count = (int)br.ReadUInt32();
			for (int i = 0; i < count; i++)
			{
				int length = (int)br.ReadUInt32();
				String fileName = Encoding.ASCII.GetString(br.ReadBytes(length));
				fileName = TitanPackager.CleanPath(fileName);

				int extractSize = (int)br.ReadUInt32();

				String fileFullName = targetFolderPath.Length == 0 ? String.Format("{0}", fileName) : Path.Combine(targetFolderPath, fileName);
				// Boards are ".bm2" names shorter than 248 characters. Unlike ExpandPackageFile,
				// this list keeps entries whose size is 0.
				if (Path.GetExtension(fileFullName).ToLower() == ".bm2" && fileFullName.Length < 248)
					boardList.Add(fileFullName);
			}
			br.Close();
			fs.Close();
			return boardList;
		}

		/// <summary>
		/// Lists ".bm2" entries and strips baseFolderName plus the separator after it. For example,
		/// base "Game" and entry "Game/boards/a.bm2" give "boards/a.bm2"; other names are kept
		/// whole.
		/// </summary>
		public static List<String> GetZipBoardList(String sourcePath, String baseFolderName)
		{
			List<String> boardNames = new List<string>();

			if (!File.Exists(sourcePath))
				return boardNames;

			FileStream fs = new FileStream(sourcePath, FileMode.Open);

			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			int saveCodePage = ZipStrings.CodePage;
			try
			{
				ZipStrings.CodePage = 437;

				ZipInputStream zis = new ZipInputStream(fs);
				ZipEntry entry;
				while ((entry = zis.GetNextEntry()) != null)
				{
					// This check uses the raw entry name, before CleanPath.
					if (entry.Name.ToLower().StartsWith("__macosx"))
						continue;

					String fileName = TitanPackager.CleanPath(entry.Name);

					if (entry.IsFile)
					{
						String targetFolderPath;
						if (baseFolderName.Length > 0 && fileName.StartsWith(baseFolderName))
							targetFolderPath = String.Format("{0}", fileName.Substring(baseFolderName.Length + 1));
						else
							targetFolderPath = String.Format("{0}", fileName);

						if (Path.GetExtension(targetFolderPath).ToLower() == ".bm2")
							boardNames.Add(targetFolderPath);
					}
				}

				fs.Close();
			}
			finally { ZipStrings.CodePage = saveCodePage; }
			return boardNames;
		}

		/// <summary>
		/// When baseFolderName matches the archive's root folder, that folder level is dropped and
		/// files land directly in targetFolderPath.
		/// </summary>
		public static List<String> ExpandFile(String sourcePath, String targetFolderPath, String baseFolderName)
		{
			if (Path.GetExtension(sourcePath).ToLower() == ".zbp")
				return ExpandPackageFile(sourcePath, targetFolderPath, baseFolderName);
			else
				return ExpandZipFile(sourcePath, targetFolderPath, baseFolderName);
		}

		/// <summary>
		/// 타이탄 데이터 파일을 지정한 경로에 압축을 푼다.
		/// </summary>
		/// <param name="sourcePath">원본 데이터 파일 경로</param>
		/// <param name="targetFolderPath">압축을 풀어놓을 경로</param>
		/// <param name="baseFolderName">패키지의 기본 폴더 명과 같으면 기본 폴더를 생성하지 않는다</param>
		/// <returns>압축을 푼 보드 파일 경로 목록</returns>
		public static List<String> ExpandPackageFile(String sourcePath, String targetFolderPath, String baseFolderName)
		{
			List<String> boardNames = new List<string>();
			if (!File.Exists(sourcePath))
				return boardNames;

			byte[] buffer = new byte[TitanPackager.BufferSize];

			String basePath = string.Empty;
			FileStream fs = new FileStream(sourcePath, FileMode.Open);

			// An empty file returns before the format byte is read.
			if (fs.Length == 0)// Fix 0 byte file crash
			{
				return new List<string>();
			}

			BinaryReader br = new BinaryReader(fs);
			//포맷 구분( 0 = 이전 버전, 1 = 신버전 )
			if (br.ReadByte() == 1)
			{
				//1일 경우 베이스 폴더 명을 알 수 있음
				int idLength = (int)br.ReadUInt32();
				basePath = Encoding.ASCII.GetString(br.ReadBytes(idLength));
				basePath = TitanPackager.CleanPath(basePath);
			}
			// The whole table is read before any data, because the blobs follow it in the same
			// order as the kept entries.
			int count = (int)br.ReadUInt32();
			List<String> fileList = new List<string>(count);
			for (int i = 0; i < count; i++)
			{
				// A read past the end of the stream is swallowed, so a truncated table yields
				// fewer entries instead of an exception.
				try
				{
					//파일 명과 사이즈 기록
					int length = (int)br.ReadUInt32();
					String fileName = Encoding.ASCII.GetString(br.ReadBytes(length));
					fileName = TitanPackager.CleanPath(fileName);

					int extractSize = (int)br.ReadUInt32();
					//압축된 크기가 0인 파일은 존재하지 않는 파일이기 때문에 패스
					if (extractSize > 0) fileList.Add(fileName);
				}
				catch
				{
				}
			}

			// Example: with package base "Game" and baseFolderName "Game", entry "a.bm2" goes to
			// targetFolderPath/a.bm2 rather than targetFolderPath/Game/a.bm2.
			if (basePath.Length > 0 && basePath == baseFolderName) basePath = string.Empty;

			for (int i = 0; i < fileList.Count; i++)
			{
				//폴더 생성 후 파일 쓰기
				string fileName = basePath.Length > 0 ? Path.Combine(targetFolderPath, basePath, fileList[i]) : Path.Combine(targetFolderPath, fileList[i]);

				// An over-long path still has its blob length and bytes read, which keeps the
				// reader aligned on the next blob. The entry is then dropped, and i steps back
				// because the list has shifted.
				if (fileName.Length > 248)
				{
					try
					{
						int skipSize = (int)br.ReadUInt32();
						if (skipSize > 0) br.ReadBytes(skipSize);
					}
					catch
					{
					}
					fileList.Remove(fileList[i]);
					i--;
				}
				else
				{
					// Entries that resolve outside the target, for example through ".." segments,
					// are still read and inflated so the stream stays aligned. They are neither
					// written nor listed as boards.
					bool insideTarget = TitanPackager.IsInsideFolder(targetFolderPath, fileName);

					string ext = Path.GetExtension(fileName) ?? string.Empty;
					if (insideTarget && ext.ToLower() == ".bm2")
						boardNames.Add(fileName);

					string directoryName = Path.GetDirectoryName(fileName) ?? string.Empty;
					if (insideTarget && !Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);

					int size = 0;
					try
					{
						size = (int)br.ReadUInt32();
					}
					catch
					{
						// If the blob length cannot be read, the entry stays in fileList and the
						// loop moves on to the next one.
						continue;
					}

					if (size > 0)
					{
						using (MemoryStream ms = new MemoryStream())
						{
							try
							{
								//파일 압축 해제 후 파일 저장
								Inflater extracter = new Inflater();
								extracter.SetInput(br.ReadBytes(size));
								while (!extracter.IsFinished)
								{
									// Inflates the whole blob into memory in BufferSize chunks. A
									// step that produces no bytes while the inflater still needs
									// input or a dictionary means the blob cannot be decoded, and
									// the thrown InvalidDataException is handled by the catch
									// below.
									int extractSize = extracter.Inflate(buffer, 0, TitanPackager.BufferSize);
									if (extractSize == 0 && (extracter.IsNeedingInput || extracter.IsNeedingDictionary))
										throw new InvalidDataException();
									ms.Write(buffer, 0, extractSize);
								}

								if (insideTarget)
								{
									FileStream wfs = File.Create(fileName);
									// GetBuffer can return an array longer than the data, so only
									// ms.Length bytes are copied.
									wfs.Write(ms.GetBuffer(), 0, (int)ms.Length);
									wfs.Close();
								}
							}
							catch (Exception)
							{//Maybe there are some corrupted image.							
								// A failed entry is removed from both lists. Because the file is
								// written only after full inflation, no file is created for it.
								if (ext.ToLower() == ".bm2")
									boardNames.Remove(fileName);

								fileList.Remove(fileList[i]);
								i--;
							}
						}
					}
					else
					{
						//폴더 압축 해제
						if (ext.ToLower() == ".bm2")
							boardNames.Remove(fileName);

						// A blob length of zero marks a folder entry: nothing is written, and the
						// entry leaves both lists.
						fileList.Remove(fileList[i]);
						i--;
					}
					GC.Collect(); //Collect garbage to handle out of memory
				}
			}
			br.Close();
			fs.Close();

			return boardNames;
		}

		/// <summary>
		/// Streams each zip entry to disk under targetFolderPath and returns the board paths. A
		/// failure inside one entry drops only that board, while an error outside the per-entry try
		/// returns an empty list.
		/// </summary>
		public static List<String> ExpandZipFile(String sourcePath, String targetFolderPath, String baseFolderName)
		{
			String targetFullName = String.Empty;
			String dir;

			List<String> boardNames = new List<string>();
			if (!File.Exists(sourcePath))
				return boardNames;

			byte[] buffer = new byte[TitanPackager.BufferSize];

			FileStream fs = new FileStream(sourcePath, FileMode.Open);
			if (fs.Length == 0)// 0 바이트 파일에 대한 대응
			{
				return new List<String>();
			}
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			int saveCodePage = ZipStrings.CodePage;
			try
			{
				ZipStrings.CodePage = 437;

				ZipInputStream zis = new ZipInputStream(fs);
				ZipEntry entry;
				while ((entry = zis.GetNextEntry()) != null)
				{
					try
					{
						if (entry.Name.ToLower().StartsWith("__macosx"))
							continue;

						String fileName = TitanPackager.CleanPath(entry.Name);

						if (entry.IsFile)
						{
							// 파일
							long size = entry.Size;
							// Strips the prefix the same way GetZipBoardList does, so board paths
							// equal that list's entries prefixed with targetFolderPath.
							if (baseFolderName.Length > 0 && fileName.StartsWith(baseFolderName))
								targetFullName = Path.Combine(targetFolderPath, fileName.Substring(baseFolderName.Length + 1));
							else
								targetFullName = Path.Combine(targetFolderPath, fileName);

							// Targets longer than 248 characters and targets outside the folder
							// are skipped without any report.
							if (targetFullName.Length > 248)
								continue;

							if (!TitanPackager.IsInsideFolder(targetFolderPath, targetFullName))
								continue;

							// The board is listed before the file is written, and the catch below
							// removes it again if writing fails.
							if (Path.GetExtension(targetFullName).ToLower() == ".bm2")
								boardNames.Add(targetFullName);

							dir = Path.GetDirectoryName(targetFullName);
							if (!Directory.Exists(dir))
								Directory.CreateDirectory(dir);

							FileStream wfs = File.Create(targetFullName);

							// A negative Size means the entry header did not give the uncompressed
							// size, so data is copied until Read returns 0.
							if (size < 0)
							{
								long bufferSize = 1;
								while (bufferSize > 0)
								{
									bufferSize = zis.Read(buffer, 0, TitanPackager.BufferSize);
									wfs.Write(buffer, 0, (int)bufferSize);
								}
							}
							else
							{
								while (size > 0)
								{
									// Otherwise at most BufferSize bytes are requested per read
									// until the declared size is used up; for example, 10000 bytes
									// are read as 4096, 4096 and 1808.
									int transferSize = size > TitanPackager.BufferSize ? TitanPackager.BufferSize : (int)size;
									long bufferSize = zis.Read(buffer, 0, transferSize);

									wfs.Write(buffer, 0, (int)bufferSize);
									size -= bufferSize;
								}
							}
							wfs.Close();
						}
						else
						{
							// 폴더
							if (baseFolderName.Length > 0 && fileName.StartsWith(baseFolderName))
							{
								// The entry for the base folder itself is skipped, because its
								// contents are written straight into targetFolderPath.
								if (fileName.Length > baseFolderName.Length)
									dir = Path.Combine(targetFolderPath, fileName.Substring(baseFolderName.Length + 1));
								else
									continue;
							}
							else
								dir = Path.Combine(targetFolderPath, fileName);

							if (!TitanPackager.IsInsideFolder(targetFolderPath, dir))
								continue;

							if (!Directory.Exists(dir))
								Directory.CreateDirectory(dir);
						}
					}
					catch (Exception)
					{//Maybe there are some corrupted image.
						// Drops the board for the entry whose processing failed, then moves on to
						// the next entry.
						if (Path.GetExtension(targetFullName).ToLower() == ".bm2")
							boardNames.Remove(targetFullName);
					}
				}

				fs.Close();

				return boardNames;
			}
			catch
			{
				return new List<String>();
			}
			finally { ZipStrings.CodePage = saveCodePage; }
		}

		/// <summary>
		/// Resolves both paths to absolute form and appends a separator, so the folder itself
		/// counts as inside and a sibling such as "out2" does not match "out". For example, folder
		/// "/out" and path "/out/../etc/x" give "/etc/x/", which is rejected. The ordinal
		/// comparison is case-sensitive, and any exception while resolving paths counts as outside.
		/// </summary>
		private static bool IsInsideFolder(string folderPath, string path)
		{
			try
			{
				string basePath = Path.GetFullPath(String.IsNullOrEmpty(folderPath) ? "." : folderPath);
				if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
					basePath += Path.DirectorySeparatorChar;

				string fullPath = Path.GetFullPath(path) + Path.DirectorySeparatorChar;
				return fullPath.StartsWith(basePath, StringComparison.Ordinal);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Turns both kinds of slash into the platform separator and strips every other character
		/// the platform rejects in file names. ".." segments remain, so extraction also checks
		/// IsInsideFolder.
		/// </summary>
		public static string CleanPath(string sourcePath)
		{
			if (String.IsNullOrEmpty(sourcePath))
				return String.Empty;
			else
			{
				sourcePath = sourcePath.Replace('/', Path.DirectorySeparatorChar);
				sourcePath = sourcePath.Replace('\\', Path.DirectorySeparatorChar);

				// 불필요한 문자 치환
				foreach (char c in Path.GetInvalidFileNameChars())
				{
					// The separator is itself in the invalid set on every platform, so it is
					// excluded here; otherwise all folder structure would be lost.
					if (c != Path.DirectorySeparatorChar)
						sourcePath = sourcePath.Replace(c.ToString(), String.Empty);
				}

				return sourcePath;
			}
		}
	}
}
