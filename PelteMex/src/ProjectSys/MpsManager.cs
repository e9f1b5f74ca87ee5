using System;
using System.IO;
using System.Reflection;
using DataManager;

namespace ProjectSys
{
	/// <summary>
	/// A project file: the data manager that knows the project records, with the root project
	/// under its root folder and the project's media.
	/// </summary>
	public class MpsManager : DataManager.DataManager
	{
		private MpsRootProject _rootProject;
		private readonly MpsMediaCacheManager _mediaManager;

		public MpsManager()
		{
			_mediaManager = new MpsMediaCacheManager(this);
		}

		public MpsRootProject RootProject
		{
			get { return _rootProject; }
		}

		public MpsMediaCacheManager MediaManager
		{
			get { return _mediaManager; }
		}

		/// <summary>
		/// New records and records found in no folder go into the root project.
		/// </summary>
		public override DataFolder DefaultFolder
		{
			get { return (DataFolder)_rootProject ?? RootFolder; }
		}

		protected override DataRecord CreateRecord(int objectType)
		{
			switch ((MpsObjectType)objectType)
			{
				case MpsObjectType.RootProject: return new MpsRootProject();
				case MpsObjectType.Project: return new MpsProject();
				case MpsObjectType.SystemFolder: return new MpsSystemFolder();
				case MpsObjectType.Page: return new MpsPage();
				case MpsObjectType.Table: return new MpsTable();
				case MpsObjectType.Macro: return new MpsMacro();
				case MpsObjectType.VariableStore: return new MpsVariableStore();
				case MpsObjectType.Gadget: return new MpsGadget();
			}
			return null;
		}

		/// <summary>
		/// After the file opens, finds its root project; a new file that can be written gets one,
		/// named after the file. A file without a root project does not open.
		/// </summary>
		public override bool Open(Stream fileSteam, FileAccess fileAccess, bool validateLoad, int[] typesToLoad, bool exists)
		{
			if (!base.Open(fileSteam, fileAccess, validateLoad, typesToLoad, exists))
				return false;

			foreach (DataRecord rec in RootFolder)
			{
				_rootProject = rec as MpsRootProject;
				if (_rootProject != null)
					break;
			}
			if (_rootProject == null && !exists && fileAccess != FileAccess.Read)
			{
				_rootProject = RootFolder.Add(new MpsRootProject(Path.GetFileName(FullPath ?? "Project"))) as MpsRootProject;
				if (_rootProject != null)
				{
					_rootProject.Properties[ContentPropertyList.Type.ContentVersion] = typeof(MpsManager).Assembly.GetName().Version.ToString(2);
					_rootProject.Save();
				}
			}
			if (_rootProject == null)
			{
				Close();
				return false;
			}
			return true;
		}

		public override bool Close()
		{
			_rootProject = null;
			_mediaManager.ClearAllReferences();
			return base.Close();
		}

		/// <summary>
		/// Reads the root project and its streams, for its properties and thumbnail, and the records
		/// of its projects, pages and gadgets (not their content), where a missing thumbnail falls back to.
		/// </summary>
		public bool OpenForProjectPropertiesReadOnly(string fileName)
		{
			return Open(fileName, FileAccess.Read, false, new[] {
				(int)DataRecordObjectTypes.RootFolder, (int)DataRecordObjectTypes.AltStream, (int)MpsObjectType.RootProject,
				(int)MpsObjectType.Project, (int)MpsObjectType.Page, (int)MpsObjectType.Gadget });
		}

		/// <summary>
		/// The "major.minor" version of the program that made the file, or an empty string.
		/// </summary>
		public string GetContentVersion()
		{
			return (_rootProject != null ? _rootProject.Properties[ContentPropertyList.Type.ContentVersion] : null) ?? string.Empty;
		}

		public int GetTotalNumPages()
		{
			return _rootProject != null ? _rootProject.GetTotalNumPages() : 0;
		}

		public MpsPage FindFirstPage(bool recurse)
		{
			return _rootProject != null ? _rootProject.FirstPage(recurse) : null;
		}

		public void ImportMedia(MpsManager from)
		{
			if (from != null)
				_mediaManager.ImportMedia(from.MediaManager);
		}

		/// <summary>
		/// Adds the other project's enums that this one does not have by name.
		/// </summary>
		public void ImportEnums(MpsManager from)
		{
			if (from == null || from.RootProject == null || _rootProject == null)
				return;
			foreach (var enumItem in from.RootProject.GetEnums(false, false, false))
			{
				if (_rootProject.GetEnum(enumItem.Name, false) == null)
					_rootProject.AddEnum(enumItem);
			}
		}

		/// <summary>
		/// Makes a new project file, from a copy of the source file when one is given, and returns
		/// it open; null when the file cannot be made.
		/// </summary>
		public static MpsManager CreateProjecManager(NewProjectData data)
		{
			if (data == null || string.IsNullOrEmpty(data.DestFilename) || File.Exists(data.DestFilename))
				return null;
			if (!string.IsNullOrEmpty(data.SrcFilename))
			{
				if (!File.Exists(data.SrcFilename))
					return null;
				File.Copy(data.SrcFilename, data.DestFilename);
			}

			MpsManager manager = new MpsManager();
			if (!manager.Open(data.DestFilename))
				return null;
			manager.RootProject.Properties[ContentPropertyList.Type.ProjectFileType] = data.Type.ToString();
			manager.RootProject.Save();
			return manager;
		}
	}
}
