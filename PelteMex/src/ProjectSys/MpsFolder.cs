using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using DataManager;
using Common;
using PelteMex.Core;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AseCore;
using PelteMex.AseCore.Ast;

namespace ProjectSys
{
	/// <summary>
	/// Folders within project files.
	/// This is the main class for all content in an MPS project.
	/// Extends the generic data folder providing additional MPS project specific features.
	/// </summary>
	///
	public class MpsFolder : DataFolder
	{
		/// <summary>
		/// Records written with this version carry only the theme guid; anything newer also carries
		/// the property list.
		/// </summary>
		private const byte _versionNoProperties = 1;
		/// <summary>
		/// Always the version WriteData emits, so properties are always saved and ReadData loads
		/// them for any version above 1.
		/// </summary>
		private const byte _currentVersion = 2;

		/// <summary>
		/// An empty guid means "no theme set here", which makes GetThemeGuid keep searching up
		/// through the parents.
		/// </summary>
		public readonly Guid DEFAULT_THEME_GUID = Guid.Empty;

		protected MpsSystemFolder _macroFolder;
		protected MpsVariableStore _variableStore;
		protected Guid _themeGuid;

		protected ContentPropertyList _properties;

		#region constructors...

		public MpsFolder()
			:
			base()
		{
			Init();
		}

		public MpsFolder(string name)
			:
			base(name)
		{
			Init();
		}

		/// <summary>
		/// Every constructor path runs this, so Properties is never null after construction unless
		/// it is set to null later.
		/// </summary>
		private void Init()
		{
			_properties = new ContentPropertyList();
		}

		#endregion

		#region public methods...

		/// <summary>
		/// Type IDs 1010 and 1011 are treated as folders and only descended into when recurseTree
		/// is set; 1030 is a page. Records of any other type are skipped. The cast to DataFolder
		/// assumes that 1010 and 1011 records really are folders.
		/// </summary>
		public static IEnumerable<MpsPage> GetPages(DataFolder folder, bool recurseTree)
		{
			foreach (DataRecord dr in folder)
			{
				if(dr.ObjectTypeID == 1011 || dr.ObjectTypeID == 1010)
				{
					if(recurseTree)
					{
						foreach (MpsPage page in GetPages(dr as DataFolder, recurseTree))
							yield return page;
					}
				}
				else if(dr.ObjectTypeID == 1030)
				{
					MpsPage page = dr as MpsPage;
					if (page != null)
						yield return page;
				}
			}
		}

		/// <summary>
		/// Locate a page object within the sub tree relative to the path
		/// specified. 
		/// </summary>
		/// <param name="path">
		/// Path relative to this record.
		/// </param>
		/// <returns>
		/// Null if no matching page object was located.
		/// </returns>
		public virtual MpsPage GetRelativePage(string path)
		{
			return GetRecordRelative(path) as MpsPage;
		}

		/// <summary>
		/// Locate a project object within the sub tree relative to the path
		/// specified. 
		/// </summary>
		/// <param name="path">
		/// Path relative to this record.
		/// </param>
		/// <returns>
		/// Null if no matching project object was located.
		/// </returns>
		public virtual MpsProject GetRelativeProject(string path)
		{
			return GetRecordRelative(path) as MpsProject;
		}

		/// <summary>
		/// Locate a folder object within the sub tree relative to the path
		/// specified. 
		/// </summary>
		/// <param name="path">
		/// Path relative to this record.
		/// </param>
		/// <returns>
		/// Null if no matching folder object was located.
		/// </returns>
		public virtual MpsFolder GetRelativeFolder(string path)
		{
			return GetRecordRelative(path) as MpsFolder;
		}

		/// <summary>
		/// Returns true if this folder contains any variables.
		/// </summary>
		public bool HasVariables
		{
			get
			{
				return _variableStore != null && _variableStore.Count > 0;
			}
		}

		/// <summary>
		/// Returns true if this folder or any it's sub-folders contains any
		/// variables with setup flags set.
		/// </summary>
		public bool HasSetupVariables(bool recurse)
		{
			// Only this folder's own variables are checked here; sub-folders are checked below
			// when recurse is true.
			if (_variableStore != null && _variableStore.Count > 0)
			{
				foreach (MpsVariable mpsVar in _variableStore)
				{
					if (mpsVar.HasFlag(MpsVarFlags.Setup))
						return true;
				}
			}

			if (recurse)
			{
				foreach (DataRecord record in this)
				{
					MpsFolder folder = record as MpsFolder;
					if (folder != null)
					{
						if (folder.HasSetupVariables(recurse))
							return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true if any macros exist within this folder. The tree is
		/// not traversed.
		/// </summary>
		public bool HasMacros
		{
			get { return _macroFolder != null && _macroFolder.Count > 0; }
		}

		//Thumbnails are currently in index 0 of folders containing MPS resources.
		//If this changes add them here.
		protected virtual int THUMBNAIL_STREAM_INDEX { get { return 0; } }

		/// <summary>
		/// Gadgets override the index to 1, so this checks their stream 1 and not stream 0.
		/// </summary>
		public bool HasThumbnail()
		{
			return GetAltStream(THUMBNAIL_STREAM_INDEX) != null;
		}

		/// <summary>
		/// A stream that exists but cannot be decoded falls back the same way as a missing one.
		/// </summary>
		public IImage LoadThumbnail()
		{
			var stream = GetAltStream(THUMBNAIL_STREAM_INDEX);
			if (stream != null) {
				var result = stream.LoadImage();
				if (result != null)
					return result;
			}

			return LoadFallbackThumbnail();
		}

		public virtual IImage LoadFallbackThumbnail()
		{
			return null;
		}

		public byte[] LoadThumbnailRaw()
		{
			var stream = GetAltStream(THUMBNAIL_STREAM_INDEX);
			if (stream != null) {
				byte[] rawBytes = null;
				// Reads the whole stream, so the thumbnail length is the stream length and must
				// fit in an int.
				stream.Load(
					delegate(BinaryReader reader, object tag)
					{
						rawBytes = reader.ReadBytes((int)reader.BaseStream.Length);
						return true;
					},
					null
				);
				if (rawBytes != null)
					return rawBytes;
			}

			return LoadFallbackThumbnailRaw();
		}

		public virtual byte[] LoadFallbackThumbnailRaw()
		{
			return null;
		}

		public bool SaveThumbnail(byte[] image)
		{
			// A null image returns false and never creates an empty stream.
			if (image == null)
				return false;

			// Thumbnails are stored without compression.
			return SaveSpecificAltStream(
				THUMBNAIL_STREAM_INDEX,
				delegate(BinaryWriter writer, object tag)
				{
					writer.Write(image);
					return true;
				},
				null,
				RecordCompressionEnum.None
			);
		}

		public bool SaveThumbnail(string file)
		{
			if (string.IsNullOrEmpty(file))
				return false;

			return SaveSpecificAltStream(THUMBNAIL_STREAM_INDEX, file, RecordCompressionEnum.None);
		}

		public bool ClearThumbnail()
		{
			return RemoveAltStream(THUMBNAIL_STREAM_INDEX);
		}

		/// <summary>
		/// Reading this property creates and attaches an empty store when none exists, so use
		/// HasVariables to test without side effects.
		/// </summary>
		public MpsVariableStore VariableStore
		{
			get
			{
				//create new variable store if it doesn't exist
				if (_variableStore == null)
				{
					_variableStore = new MpsVariableStore();
					_variableStore.AddTo(this);
				}

				return _variableStore;
			}
		}

		/// <summary>
		/// Reading this property inserts an empty Macros folder when none exists; HasMacros does
		/// not.
		/// </summary>
		public MpsSystemFolder MacroStore
		{
			get
			{
				if (_macroFolder == null)
				{
					//create new macro folder if it doesn't exist
					_macroFolder = new MpsSystemFolder(SysFolderType.Macros, "Macros");
					Insert(_macroFolder, null);
				}

				return _macroFolder;
			}
		}

		public string GetRefPath()
		{
			return "\\R" + RecordID.ToString();
		}

		public Guid ThemeGuid
		{
			get
			{
				return _themeGuid;
			}
		}

		/// <summary>
		/// Get the theme guid associated with this record. If the guid is
		/// empty this function will search up the parent tree looking for a
		/// valid guid to return.
		/// </summary>
		/// <returns>
		/// Empty guid if one cannot be found in this record or it's parents.
		/// </returns>
		public Guid GetThemeGuid()
		{
			// The search starts with this folder's own guid; the first non-empty guid met on the
			// way to the root wins.
			if (_themeGuid != DEFAULT_THEME_GUID)
				return _themeGuid;

			//search up the tree for a non-empty guid
			DataFolder parent = FirstParent;
			while (parent != null)
			{
				MpsFolder mpsParent = parent as MpsFolder;
				if (mpsParent != null && mpsParent._themeGuid != DEFAULT_THEME_GUID)
					return mpsParent._themeGuid;

				parent = parent.FirstParent;
			}

			//give up and return an empty guid
			return DEFAULT_THEME_GUID;
		}

		public void SetThemeGuid(Guid themeGuid)
		{
			_themeGuid = themeGuid;
			// Changing the theme saves the record at once.
			Save();
		}

		public ContentPropertyList Properties
		{
			get{ return _properties; }
			set{ _properties = value;}
		}

		/// <summary>
		/// macros
		/// </summary>
		public void AddMacro(MpsMacro macro)
		{
			// This is permissible since we use GetMacros to aggregate all macros that apply in a given context.
			// We will simply use the closest one that occurs in the folder hierarchy
			if (macro == null)
				return;

			// A macro with the same name as one in a parent folder is allowed; GetMacro returns
			// the one in the nearest folder.
			MacroStore.Add(macro);
		}

		public MpsMacro GetMacro(string name)
		{
			// The search starts at this folder and walks up, so the nearest folder's macro hides
			// any of the same name further up.
			DataFolder parent = this;

			while (parent != null)
			{
				MpsFolder mpsFolder = parent as MpsFolder;
				if (mpsFolder != null && mpsFolder._macroFolder != null)
				{
					DataRecord record = mpsFolder._macroFolder.GetRecord(name);
					if (record != null)
						return record as MpsMacro;
				}

				parent = parent.FirstParent;
			}

			return null;
		}

		//tree will work its way up to the root and aggregate all macros,
		//ignoring duplicate names...with one caveat, if the tree is ignored
		//only the macros in the current folder are included
		//we ignore the standard MpsMacro type parameterization constraints for MPS projects
		//since there is no other type of Macro
		public List<MpsMacro> GetMacros(bool traverseTree, bool ignoreDuplicates)
		{
			List<MpsMacro> macros = new List<MpsMacro>();

			DataFolder parent = this;
			while (parent != null)
			{
				MpsFolder mpsFolder = parent as MpsFolder;
				if (mpsFolder != null && mpsFolder._macroFolder != null)
				{
					foreach (var record in mpsFolder._macroFolder)
					{
						if(record is MpsMacro mpsMacro)
						{
							//check for duplicates
							if (!traverseTree || !ignoreDuplicates || macros.Find(
								macro =>
								{
									if (String.Equals(macro.Name, record.Name))
										return true;
									else
										return false;
								}) == null)
							{
								macros.Add(mpsMacro);
							}
						}
					}
				}

				//don't look at parents if we aren't getting the whole tree
				if (!traverseTree)
					break;

				parent = parent.FirstParent;
			}

			return macros;
		}

		/// <summary>
		/// enums
		/// </summary>
		public bool AddEnum(AseEnum enumItem)
		{
			if (enumItem == null || string.IsNullOrEmpty(enumItem.Name))
				return false;

			// An enum with the same name is replaced, not duplicated.
			VariableStore.Enums[enumItem.Name] = enumItem;

			return true;
		}

		public bool RenameEnum(string curName, string newName)
		{
			if (string.IsNullOrEmpty(curName) || string.IsNullOrEmpty(newName))
				return false;

			if (_variableStore == null || _variableStore.Enums == null)
				return false;

			AseEnum enumItem;
			if (!_variableStore.Enums.TryGetValue(curName, out enumItem))
				return false;

			// The entry is removed and then re-added under the new name. If an enum already uses
			// newName, it is overwritten.
			_variableStore.Enums.Remove(curName);
			enumItem.Name = newName;
			return AddEnum(enumItem);
		}

		public bool RemoveEnum(AseEnum enumItem)
		{
			if (enumItem == null || string.IsNullOrEmpty(enumItem.Name))
				return false;

			return VariableStore.Enums.Remove(enumItem.Name);
		}

		public AseEnum GetEnum(string name)
		{
			return GetEnum(name, true);
		}

		public AseEnum GetEnum(string name, bool traverseTree)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			//recurse up the tree
			DataFolder parent = this;
			while (parent != null)
			{
				MpsFolder mpsFolder = parent as MpsFolder;
				if (mpsFolder != null &&
					mpsFolder._variableStore != null &&
					mpsFolder._variableStore.Enums != null)
				{
					AseEnum enumItem;
					if (mpsFolder._variableStore.Enums.TryGetValue(name, out enumItem))
						return enumItem;
				}

				if (!traverseTree)
					break;

				parent = parent.FirstParent;
			}

			return null;
		}

		public List<AseEnum> GetEnums(bool traverseTree, bool ignoreDuplicates, bool sort)
		{
			// The capacity is based on this folder's own enums only; the list can still grow while
			// parents are walked.
			List<AseEnum> enums = new List<AseEnum>(
				_variableStore != null && _variableStore.Enums != null ? _variableStore.Enums.Count : 0);
			//recurse up the tree
			DataFolder parent = this;
			while (parent != null)
			{
				MpsFolder mpsFolder = parent as MpsFolder;
				if (mpsFolder != null &&
					mpsFolder._variableStore != null &&
					mpsFolder._variableStore.Enums != null)
				{
					foreach (KeyValuePair<string, AseEnum> kv in mpsFolder._variableStore.Enums)
					{
						// As with macros, the name check is case-sensitive and the nearest
						// folder's enum is kept.
						if (!traverseTree || !ignoreDuplicates ||
							enums.Find(enumItem =>
							{
								if (String.Equals(enumItem.Name, kv.Key))
									return true;
								else
									return false;
							}) == null)
						{
							enums.Add(kv.Value);
						}
					}
				}

				if (!traverseTree)
					break;

				parent = parent.FirstParent;
			}

			if (sort)
			{
				enums.Sort(
					(AseEnum a, AseEnum b) =>
					{
						// Sorting uses culture-sensitive CompareTo and throws if any enum Name is
						// null.
						return a.Name.CompareTo(b.Name);
					}
				);
			}

			return enums;
		}

		/// <summary>
		/// variables
		/// </summary>
		public AseVarRef GetSharedVariable(string withVarName, out IAseVariableStore varStore)
		{
			AseVarRef var;
			DataFolder parent = this;

			// Returns the first folder, from this one upwards, whose store has the name, and
			// reports that store through varStore.
			while (parent != null)
			{
				MpsFolder mpsFolder = parent as MpsFolder;
				if (mpsFolder != null)
				{
					if (mpsFolder._variableStore != null)
					{
						var = mpsFolder._variableStore.GetVariable(withVarName);
						if (var != null)
						{
							varStore = mpsFolder._variableStore;
							return var;
						}
					}

				}

				parent = parent.FirstParent;
			}

			varStore = null;
			return null;
		}

		public IEnumerable<AseVarRef> GetSharedVariablesEnumerator()
		{
			Dictionary<string, AseVarRef> dict = new Dictionary<string, AseVarRef>();

			DataFolder parent = this;

			while (parent != null)
			{
				MpsFolder mpsFolder = parent as MpsFolder;
				if (mpsFolder != null)
				{
					if (mpsFolder._variableStore != null)
					{
						foreach (MpsVariable var in mpsFolder._variableStore)
						{
							// Names are compared in lower case here, so "Score" in a child folder
							// hides "score" in a parent. Iteration order follows the dictionary,
							// not the tree.
							string lowerName = var.Name.ToLower();
							if (!dict.ContainsKey(lowerName))
							{
								dict[lowerName] =
									new AseVarRef(
										mpsFolder._variableStore,
										var.Name, var.CurrentValue);
							}
						}
					}

				}

				parent = parent.FirstParent;
			}

			foreach (var pair in dict)
			{
				yield return pair.Value;
			}
		}

		public void SavePersistentVariables()
		{
			if (_variableStore != null)
				_variableStore.SavePersistentVariables();
		}

		//THIS USES RECURSION FOR ITS IMPLEMENTATION...
		public void SaveAllPersistentVariables()
		{
			SavePersistentVariables();
			// Walks the whole subtree depth-first, so a very deep tree can exhaust the stack.
			foreach (DataRecord record in this)
			{
				MpsFolder mpsFolder = record as MpsFolder;
				if (mpsFolder != null)
					mpsFolder.SaveAllPersistentVariables();
			}
		}

		public void ResetVariables(bool resetSavedVars)
		{
			if (_variableStore != null)
				_variableStore.ResetVariables(resetSavedVars);
		}

		//THIS USES RECURSION FOR ITS IMPLEMENTATION...
		public void ResetAllVariables(bool resetSavedVars)
		{
			ResetVariables(resetSavedVars);
			foreach (DataRecord record in this)
			{
				MpsFolder mpsFolder = record as MpsFolder;
				if (mpsFolder != null)
					mpsFolder.ResetAllVariables(resetSavedVars);
			}
		}

		public void ResetVariables(MpsUserDataStore userData, bool resetSavedVars)
		{
			if (_variableStore != null)
				_variableStore.ResetVariables(userData, resetSavedVars);
		}

		//THIS USES RECURSION FOR ITS IMPLEMENTATION...
		public void ResetAllVariables(MpsUserDataStore userData, bool resetSavedVars)
		{
			ResetVariables(userData, resetSavedVars);
			foreach (DataRecord record in this)
			{
				MpsFolder mpsFolder = record as MpsFolder;
				if (mpsFolder != null)
					mpsFolder.ResetAllVariables(userData, resetSavedVars);
			}
		}

		#endregion

		#region DataFolder overrides...

		/// <summary>
		/// Copy/Clone
		/// </summary>
		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			MpsFolder mpsSrcRecord = srcRecord as MpsFolder;
			if (mpsSrcRecord == null)
				return false;

			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;

			// A copy shares the same macro folder and variable store objects as the source, but a
			// clone keeps its own. Properties are always duplicated.
			if (bCopy)
			{
				_macroFolder = mpsSrcRecord._macroFolder;
				_variableStore = mpsSrcRecord._variableStore;
			}

			_properties = mpsSrcRecord._properties.Clone();
			_themeGuid = mpsSrcRecord._themeGuid;

			return true;
		}


		/// <summary>
		/// Data load/save
		/// </summary>
		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			// The version byte has to be read before the guid, because it decides whether a
			// property list follows the guid.
			byte version = reader.ReadByte(); //read version
			_themeGuid = ReadWriteHelper.ReadGuid(reader);
			if (version > _versionNoProperties)
				_properties.Load(reader);

			return true;
		}

		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;

			writer.Write((byte)_currentVersion); //write version
			ReadWriteHelper.WriteGuid(writer, _themeGuid);
			_properties.Save(writer);

			return true;
		}

		protected override void OnAdd(DataRecord record)
		{
			//update common shortcuts when child folders are loaded/added/removed

			if (record.ObjectTypeID == 1020)
			{
				MpsSystemFolder sysFolder = record as MpsSystemFolder;
				if (sysFolder != null && sysFolder.FolderType == SysFolderType.Macros)
				{
					_macroFolder = sysFolder;
				}
			}
			else if (record.ObjectTypeID == 1033)
			{
				_variableStore = record as MpsVariableStore;
			}

			// The shortcuts are set before the base handler runs.
			base.OnAdd(record);
		}

		protected override void OnRemove(DataRecord record)
		{
			// Keeps the shortcuts from pointing at a removed child, so the lazy getters create a
			// new one when next used.
			if (record == _macroFolder)
			{
				_macroFolder = null;
			}
			else if (record == _variableStore)
			{
				_variableStore = null;
			}

			base.OnRemove(record);
		}

		#endregion
	}
}
