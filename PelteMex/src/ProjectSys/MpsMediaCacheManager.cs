using System;
using System.Collections.Generic;
using System.IO;
using DataManager;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;

namespace ProjectSys
{
	/// <summary>
	/// The media a project file carries, in the Media system folder of its root project (the
	/// manager's default folder), one record per item named by
	/// its identifier: "FILE:" for embedded files, "IMAGE:" for linked images, and "SYM:" for
	/// library symbols copied in because the project refers to them. It also counts which record
	/// paths refer to which media.
	/// </summary>
	public class MpsMediaCacheManager
	{
		[Flags]
		public enum CommitResult
		{
			None = 0,
			Added = 1
		}

		public const string SymbolPrefix = "SYM:";
		public const string ImagePrefix = "IMAGE:";
		public const string FilePrefix = "FILE:";

		private readonly DataManager.DataManager _manager;
		private readonly Dictionary<string, HashSet<string>> _references = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// While set, CommitReferences does nothing, so many reference changes commit at once.
		/// </summary>
		public bool PendCommits { get; set; }

		/// <summary>
		/// When set, each media item a commit copies in is written to it.
		/// </summary>
		public StreamWriter LogWriter { get; set; }

		public MpsMediaCacheManager(DataManager.DataManager manager)
		{
			_manager = manager;
		}

		private MpsSystemFolder GetMediaFolder(bool create)
		{
			DataFolder root = _manager.DefaultFolder;
			if (root == null || root == _manager.RootFolder)
				return null;
			foreach (DataRecord rec in root)
			{
				MpsSystemFolder folder = rec as MpsSystemFolder;
				if (folder != null && folder.FolderType == SysFolderType.Media)
					return folder;
			}
			return create ? root.Add(new MpsSystemFolder(SysFolderType.Media, "Media")) as MpsSystemFolder : null;
		}

		private DataRecord GetMediaRecord(string id)
		{
			MpsSystemFolder folder = string.IsNullOrEmpty(id) ? null : GetMediaFolder(false);
			return folder != null ? folder.GetRecord(id) : null;
		}

		private DataRecord AddMediaRecord(string prefix, string name)
		{
			MpsSystemFolder folder = GetMediaFolder(true);
			return folder == null ? null : folder.Add(new DataRecord(folder.GenerateUniqueName(prefix + name)));
		}

		public bool IsSymbolReference(string id)
		{
			return id != null && id.StartsWith(SymbolPrefix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The media record of the identifier; dataRootRelativeFilePath is its path in the file.
		/// </summary>
		public DataRecord GetRecordByRefName(string refName, out string dataRootRelativeFilePath)
		{
			DataRecord rec = GetMediaRecord(refName);
			dataRootRelativeFilePath = rec != null ? rec.GetFullPath() : null;
			return rec;
		}

		#region creating media

		public string CreateEmbeddedLink(string sourcePath, string name)
		{
			return CreateEmbeddedLink(sourcePath, name, null, EmbeddingLinkCreateOptions.Default);
		}

		public string CreateEmbeddedLink(string sourcePath, string name, EmbeddingLinkCreateOptions options)
		{
			return CreateEmbeddedLink(sourcePath, name, null, options);
		}

		/// <summary>
		/// Copies the file into the project and returns its identifier, or null when the file
		/// cannot be read. With Default, a file already embedded under the name is used again.
		/// </summary>
		public string CreateEmbeddedLink(string sourcePath, string name, string refPath, EmbeddingLinkCreateOptions options)
		{
			if (string.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath))
				return null;
			if (string.IsNullOrEmpty(name))
				name = Path.GetFileName(sourcePath);

			DataRecord rec = options == EmbeddingLinkCreateOptions.Default ? GetMediaRecord(FilePrefix + name) : null;
			if (rec == null)
			{
				rec = AddMediaRecord(FilePrefix, name);
				if (rec == null || !rec.SaveSpecificAltStream(0, sourcePath, RecordCompressionEnum.None))
					return null;
			}
			if (!string.IsNullOrEmpty(refPath))
				AddReference(rec.Name, refPath);
			return rec.Name;
		}

		public string CreateEmbeddedDataLink(byte[] data, FileType type)
		{
			if (data == null)
				return null;
			DataRecord rec = AddMediaRecord(FilePrefix, "Data" + FileExtensionManager.GetDefaultExtension(type));
			if (rec == null || !rec.SaveSpecificAltStream(0, (writer, tag) => { writer.Write(data); return true; }, null, RecordCompressionEnum.None))
				return null;
			return rec.Name;
		}

		/// <summary>
		/// Stores the image in the project under a new "IMAGE:" identifier and returns it.
		/// </summary>
		public string CreateLinkedImage(IImage image, string name)
		{
			if (image == null)
				return null;
			DataRecord rec = AddMediaRecord(ImagePrefix, string.IsNullOrEmpty(name) ? "Image" : name);
			SymbolImageType? type;
			if (rec == null || !image.SaveToDataManager(rec, 0, out type))
				return null;
			return rec.Name;
		}

		/// <summary>
		/// The identifier of the image already stored under the name, else that of a new one.
		/// </summary>
		public string CreateLinkedImageIfNecessary(IImage image, string name)
		{
			DataRecord rec = GetMediaRecord(ImagePrefix + name);
			return rec != null ? rec.Name : CreateLinkedImage(image, name);
		}

		#endregion

		#region reading media

		public bool HasImageAvailable(string id)
		{
			if (GetMediaRecord(id) != null)
				return true;
			return IsSymbolReference(id) && LWDataManager.LanguageManager != null && LWDataManager.LanguageManager.HasSymbolRecord(id);
		}

		/// <summary>
		/// The pictures stored in the project under the identifier, or null.
		/// </summary>
		public IImage[] LoadImages(string id)
		{
			DataRecord rec = GetMediaRecord(id);
			if (rec == null || rec.AltStreams.Count == 0)
				return null;
			var images = new List<IImage>();
			foreach (DataRecord.AltStream stream in rec.AltStreams)
			{
				IImage image = stream.LoadImage();
				if (image != null)
					images.Add(image);
			}
			return images.Count > 0 ? images.ToArray() : null;
		}

		public IImage LoadImage(string id)
		{
			IImage[] images = LoadImages(id);
			if (images == null && IsSymbolReference(id) && LWDataManager.LanguageManager != null)
				images = LWDataManager.LanguageManager.GetImages(id);
			return images != null && images.Length > 0 ? images[0] : null;
		}

		/// <summary>
		/// Embedded media are written to a file in the temporary folder, whose path is returned;
		/// any other identifier is taken to be a path already and is returned as it is.
		/// </summary>
		public string GetEmbeddedFileName(string id)
		{
			DataRecord rec = GetMediaRecord(id);
			if (rec == null || rec.GetAltStream(0) == null)
				return id;
			string fileName = Path.Combine(Path.GetTempPath(), "media-" + Path.GetFileNameWithoutExtension(_manager.FullPath) + "-" + rec.RecordID + Path.GetExtension(rec.Name));
			if (!File.Exists(fileName) && !rec.GetAltStream(0).Export(fileName))
				return null;
			return fileName;
		}

		#endregion

		#region references

		public void AddReference(string id, string refPath)
		{
			if (string.IsNullOrEmpty(id) || refPath == null)
				return;
			HashSet<string> paths;
			if (!_references.TryGetValue(id, out paths))
				_references[id] = paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			paths.Add(refPath);
		}

		/// <summary>
		/// Drops every reference made from the path or from below it.
		/// </summary>
		public void RemoveReferenceBranch(string refPath)
		{
			if (string.IsNullOrEmpty(refPath))
				return;
			foreach (HashSet<string> paths in _references.Values)
				paths.RemoveWhere(p => p.Equals(refPath, StringComparison.OrdinalIgnoreCase) || p.StartsWith(refPath + "\\", StringComparison.OrdinalIgnoreCase));
		}

		public void ClearAllReferences()
		{
			_references.Clear();
		}

		public bool CommitReferences()
		{
			CommitResult result;
			return CommitReferences(out result);
		}

		/// <summary>
		/// Copies into the project every referred library symbol it does not hold yet. Added is
		/// set when one was copied.
		/// </summary>
		public bool CommitReferences(out CommitResult result)
		{
			result = CommitResult.None;
			if (PendCommits)
				return false;
			foreach (KeyValuePair<string, HashSet<string>> reference in _references)
			{
				if (reference.Value.Count == 0 || !IsSymbolReference(reference.Key) || GetMediaRecord(reference.Key) != null)
					continue;
				IImage[] images = LWDataManager.LanguageManager != null ? LWDataManager.LanguageManager.GetImages(reference.Key) : null;
				if (images == null)
					continue;
				DataRecord rec = GetMediaFolder(true).Add(new DataRecord(reference.Key));
				SymbolImageType? type;
				for (int i = 0; i < images.Length; i++)
					images[i].SaveToDataManager(rec, i, out type);
				result |= CommitResult.Added;
				if (LogWriter != null)
					LogWriter.WriteLine("Embedded " + reference.Key);
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Copies in the media of another project that this one does not hold yet.
		/// </summary>
		public void ImportMedia(MpsMediaCacheManager from)
		{
			MpsSystemFolder source = from != null ? from.GetMediaFolder(false) : null;
			if (source == null)
				return;
			MpsSystemFolder dest = GetMediaFolder(true);
			foreach (DataRecord rec in source)
			{
				if (dest.GetRecord(rec.Name) == null)
					rec.CopyTo(dest);
			}
		}
	}
}
