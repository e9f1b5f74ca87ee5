/*
 * Represents a project folder holding pages, gadgets, system folders and nested projects, along
 * with script events that are saved as XML after the base record data. Lookup helpers count or
 * find children by object type, and some of them recurse into nested projects. Import and
 * Duplicate copy records into this project through DoImport, sharing an ImportInfo that builds a
 * script context and main window. Their finally blocks re-walk the whole root folder with
 * IncrementRefs and then commit media references, whether or not the copy succeeded.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.IO.Compression;

using ICSharpCode.SharpZipLib.Zip;

using DataManager;
using PelteMex.Atom;
using PelteMex.AseCore.Engine;
using PelteMex.AseCore.Ast;
using PelteMex.Atom.Render;

using PelteMex.Core;
using PelteMex.AppManager;


namespace ProjectSys
{
	//
	// this represents a single project
	// 
	public class MpsProject : MpsFolder, IScriptEventOwner
	{
		/// <summary>
		/// Name of the root element that Save writes; Load receives that element and looks only at
		/// its children.
		/// </summary>
		public const string XmlNode_Root = "MpsProject";

		//
		// records can save different versions of their stuff to support backwards compatibility with older projects.
		//
		private const byte _versionNoEvents = 1;
		//
		// which version do we wnat to save out now?
		//
		private const byte _currentVersion = 2;

		// events
		private ScriptEvents _events;
		
		//
		// Project interface
		//
		public override int ObjectTypeID
		{
			get { return (int)MpsObjectType.Project; }
		}

		public MpsProject() : this(null)
		{
			_events = new ScriptEvents(this);
		}
		public MpsProject(string name) : base(name)
		{
			_events = new ScriptEvents(this);
		}

		//
		// browsing
		//
		public ScriptEvents Events
		{
			get { return _events; }
		}

		public MpsPage GetPage(int pageID)
		{
			// Looks the ID up through the data manager rather than among this folder's children,
			// and returns null when the record is detached or isn't a page.
			return DataManager?.GetRecord(pageID) as MpsPage;
		}
		public MpsPage GetPage(string pageName)
		{
			return GetRecord(pageName) as MpsPage;
		}
		public MpsPage GetPageRelative(string pageName)
		{
			return GetRecordRelative(pageName) as MpsPage;
		}
		public MpsProject GetProjectRelative(string pageName)
		{
			return GetRecordRelative(pageName) as MpsProject;
		}
		public MpsProject GetProject(int projectID)
		{
			return DataManager?.GetRecord(projectID) as MpsProject;
		}

		public MpsPage FirstPage()
		{
			return FirstPage(false);
		}
		public MpsPage FirstPage(bool recurse)
		{
			return FirstRecordOfType(MpsObjectType.Page, recurse) as MpsPage;
		}
		public MpsPage LastPage()
		{
			return LastrecordOfType(MpsObjectType.Page) as MpsPage;
		}

		/// <summary>
		/// Counts direct children only; GetTotalNumPages also descends into child projects.
		/// </summary>
		public int PageCount()
		{
			int n = 0;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ObjectTypeID == (int)MpsObjectType.Page)
					n++;
			}

			return n;
		}

		public int ProjectCount()
		{
			int n = 0;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ObjectTypeID == (int)MpsObjectType.Project)
					n++;
			}

			return n;
		}
		
		/// <summary>
		/// Adds up pages at any depth of nested projects. For example, two pages here plus a child
		/// project holding three gives 5, while PageCount gives 2. Children typed as a root project
		/// are not descended into.
		/// </summary>
		public int GetTotalNumPages()
		{
			int total = 0;
			
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ObjectTypeID == (int)MpsObjectType.Page)
					total++;
				else if (this[i].ObjectTypeID == (int)MpsObjectType.Project)
					total += ((MpsProject)this[i]).GetTotalNumPages();
			}
			
			return total;
		}
		
		public MpsGadget FirstGadget()
		{
			return FirstGadget(false);
		}

		public MpsGadget FirstGadget(bool recurse)
		{
			return FirstRecordOfType(MpsObjectType.Gadget, recurse) as MpsGadget;
		}

		public override IImage LoadFallbackThumbnail()
		{
			return GetFallbackThumbnailSource()?.LoadThumbnail();
		}

		public override byte[] LoadFallbackThumbnailRaw()
		{
			return GetFallbackThumbnailSource()?.LoadThumbnailRaw();
		}

		/// <summary>
		/// Picks a record whose thumbnail stands in for the project's own. It takes the first page
		/// found anywhere below, or else, when the ProjectFileType property parses to Gadget, the
		/// first top-level gadget. It returns null when the property is missing or empty, fails to
		/// parse, or names another type.
		/// </summary>
		private MpsFolder GetFallbackThumbnailSource()
		{
			// no thumbnail, use a page
			MpsPage page = FirstPage(true);
			if (page != null)
			{
				return page;
			}

			if ((Properties[ContentPropertyList.Type.ProjectFileType] ?? "") == "")
			{
				return null;
			}

			ProjectFileType fileType = ProjectFileType.Project;
			try
			{
				// Enum.Parse is case-sensitive here and throws on an unknown name, which the catch
				// turns into no thumbnail.
				fileType = (ProjectFileType)Enum.Parse(typeof(ProjectFileType), Properties[ContentPropertyList.Type.ProjectFileType]);
			}
			catch
			{
				return null;
			}

			if (fileType == ProjectFileType.Gadget)
			{
				MpsGadget gadget = FirstGadget();
				if (gadget != null)
					return gadget;
			}

			return null;
		}
		
		
		public void IncrementReferences(MpsContext context)
		{
			_events.IncrementReferences(context);
		}
		
		

		//
		// overrides
		//
		public override bool CopyOrClone(DataRecord srcRecord, bool bCopy)
		{
			// Events are cloned only after the base copy succeeds, and the clone is given this
			// project.
			MpsProject srcProject = srcRecord as MpsProject;
			if (srcProject == null)
				return false;
			
			if (!base.CopyOrClone(srcRecord, bCopy))
				return false;
	
			// events			
			_events = srcProject._events.Clone(this);
				
			return true;
		}


		public override bool ReadData(BinaryReader reader)
		{
			if (!base.ReadData(reader))
				return false;

			// A version 1 record ends at the version byte and keeps the events created by the
			// constructor. Newer versions follow the byte with an XML document that Load reads.
			// The result of LoadXml is not checked, so this method returns true either way.
			byte version = reader.ReadByte();
			if (version > _versionNoEvents)
			{
				MpsRecord.LoadXml(reader.BaseStream, Load);
			}
			return true;
		}
		
		public override bool WriteData(BinaryWriter writer)
		{
			if (!base.WriteData(writer))
				return false;
				
			writer.Write(_currentVersion);
			// The events XML goes into the same stream directly after the version byte, which is
			// the layout ReadData expects.
			return MpsRecord.SaveXml(writer.BaseStream, Save);
		}

		protected bool Load(XPathNavigator node)
		{
			// Each child element named events, in any letter case, replaces the current event set,
			// so when there are several the last one wins. Other elements are ignored.
			foreach (XPathNavigator childNode in node.SelectChildren(XPathNodeType.Element))
			{
				if (String.Equals(childNode.Name, "events", StringComparison.OrdinalIgnoreCase))
				{
					_events = new ScriptEvents(this, childNode);
				}
			}
			return true;
		}

		public bool Save(XmlWriter writer)
		{
			writer.WriteStartElement(MpsProject.XmlNode_Root);
			_events.Save(writer);
			writer.WriteEndElement(); // MpsProject
			return true;
		}

		#region IScriptEventOwner Members

		public string FriendlyObjectName
		{
			get { return Name; }
		}

		public ScriptEventType SupportedEventTypes
		{
			get
			{
				return ScriptEventType.ProjectClose |
					   ScriptEventType.ActivityOpen |
					   ScriptEventType.ActivityClose |
					   ScriptEventType.WordListArrival |
					   ScriptEventType.Configure;
			}
		}

		public ScriptEventType DefaultEventType
		{
			get { return ScriptEventType.ActivityOpen; }
		}

		public MpsFolder ProjectFolder
		{
			get { return this; }
		}
		#endregion

		public MpsProject AddRelativeProject(string recordPath)
		{
			// recordPath must be non-empty because its first character is read. A leading slash or
			// backslash starts the walk from the data manager's default folder, which must be a
			// project.
			bool absolutePath = ((recordPath[0] == '\\') || (recordPath[0] == '/'));

			string[] pathElements = recordPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);

			MpsProject relativeProject = this;
			if (absolutePath)
			{
				DataManager.DataManager manager = DataManager;
				if (manager == null)
					return null;
				relativeProject = manager.DefaultFolder as MpsProject;
				if (relativeProject == null)
					return null;
			}

			// Each path element is resolved against the current project. '.' stays put, '..' moves
			// to the first parent, an existing project is entered, and a missing name creates an
			// empty project. For example, 'a/../b' from P enters or creates P/a, returns to P,
			// then enters or creates P/b. A name held by a non-project record returns null, and
			// projects created earlier in the walk remain in place.
			foreach (string name in pathElements)
			{
				if (String.Equals(name, "."))
				{
					continue;
				}
				else if (String.Equals(name, PARENT_DIR_DOUBLEDOT))
				{
					DataRecord.ParentFolderCollection parents = relativeProject.ParentFolders;
					// With no parents the walk stays where it is, so '..' at the top has no
					// effect; a parent that isn't a project yields null.
					if ((parents != null) && (parents.Count > 0))
						relativeProject = parents[0] as MpsProject;
					if (relativeProject == null)
						return null;
				}
				else
				{
					DataRecord record = relativeProject.GetRecord(name);
					if (record is MpsProject)
					{
						relativeProject = (MpsProject)record;
						continue;
					}
					else if (record == null)
					{
						MpsProject newFolder = new MpsProject(name);
						relativeProject.Add(newFolder);
						relativeProject = newFolder;
						continue;
					}
					return null; // it exists but is not a project
				}
			}
			return relativeProject;
		}
		//
		// import - import a given record into this container
		//

		public bool Import(IAppMngr appMngr, IAtomDC dc, DataRecord srcRec, string preferredName, out DataRecord newRec)
		{
			return Import(appMngr, dc, srcRec, preferredName, out newRec, null);
		}
		/// <summary>
		/// When forceImportMediaFrom is given, the source manager's media and enums are pulled into
		/// this manager before any record is copied, and media commits are held until the finally
		/// block.
		/// </summary>
		public bool Import(IAppMngr appMngr, IAtomDC dc, DataRecord srcRec, string preferredName, out DataRecord newRec, MpsRootProject forceImportMediaFrom)
		{
			newRec = null;
			if (srcRec == null)
				return false;

			using (ImportInfo info = new ImportInfo(appMngr, DataManager as MpsManager, dc))
			{
				MpsManager manager = (MpsManager)DataManager;

				try
				{
					// if we're bringing in a whole project, consolidate all its media
					if (forceImportMediaFrom != null)
					{
						manager.MediaManager.PendCommits = true;
						manager.ImportMedia((MpsManager)forceImportMediaFrom.DataManager);
						manager.ImportEnums((MpsManager)forceImportMediaFrom.DataManager);
					}
					if (srcRec.ObjectTypeID == (int)MpsObjectType.RootProject)
					{
						MpsRootProject srcProject = srcRec as MpsRootProject;
						if (srcProject == null)
							return false;
						// A root project becomes a new child project. It is named by
						// preferredName, or, when that is null or empty, by the source name
						// without its extension, passed through GenerateUniqueName. For example, a
						// source named 'Lesson.dat' yields 'Lesson'.
						MpsProject newProj = new MpsProject(GenerateUniqueName((preferredName == null) || (preferredName.Length == 0) ? Path.GetFileNameWithoutExtension(srcProject.Name) : preferredName));

						newProj._events = srcProject._events.Clone(newProj);

						Add(newProj);
						newRec = newProj;

						// Source system folders are merged by type into the new project; every
						// other child is copied in order, and the first failure ends the import
						// with false.
						foreach (DataRecord rec in srcProject)
						{
							if (rec.ObjectTypeID == (int)MpsObjectType.SystemFolder)
							{
								if (!newProj.ImportSystemFolder(info, rec as MpsSystemFolder, null))
									return false;
							}
							else
							{
								if (newProj.DoImport(info, rec, newProj, null, null) == null)
									return false;
							}
						}
					}
					else if (srcRec.ObjectTypeID == (int)MpsObjectType.SystemFolder)
					{
						return ImportSystemFolder(info, srcRec as MpsSystemFolder, preferredName);
					}
					else if (srcRec.ObjectTypeID == (int)MpsObjectType.Macro)
					{
						newRec = DoImport(info, srcRec, MacroStore, preferredName);
					}
					else if (srcRec.ObjectTypeID == (int)MpsObjectType.Page)
					{
						// Pages are placed after the current last page and projects after the last
						// project; when there is none, DoImport appends to the end of the folder.
						newRec = DoImport(info, srcRec, this, preferredName, LastPage());
					}
					else if (srcRec.ObjectTypeID == (int)MpsObjectType.Project)
					{
						newRec = DoImport(info, srcRec, this, preferredName, LastrecordOfType(MpsObjectType.Project));
					}
					else
						return false;
				}
				finally
				{
					// Runs even on failure or early return. It rebuilds references for every
					// record under the root folder without regenerating page thumbnails, then
					// releases held media commits and commits them.
					IncrementRefs(info, manager.RootFolder, false);
					
					manager.MediaManager.PendCommits = false;
					manager.MediaManager.CommitReferences();								
				}
			}

			return (newRec != null);
		}

		private DataRecord DoImport(ImportInfo info, DataRecord rec, DataFolder folder, string preferredName)
		{
			return DoImport(info, rec, folder, preferredName, null);
		}
		private DataRecord DoImport(ImportInfo info, DataRecord rec, DataFolder folder, string preferredName, DataRecord afterRec)
		{
			if ((rec == null) || (folder == null))
				return null;

			// The unique name is chosen from the target folder before the copy is placed there,
			// and applied to the copy afterwards.
			string name = folder.GenerateUniqueName((preferredName == null) || (preferredName.Length == 0) ? rec.Name : preferredName);

			// if inserting after a record, use InsertInto. Otherwise copy to the end of folder.
			rec = (afterRec != null) ? rec.InsertInto(folder, afterRec) : rec.CopyTo(folder);
			if (rec == null)
				return null;
	
			rec.Rename(name);

			return rec;
		}

		public bool Duplicate(IAppMngr appMngr, IAtomDC dc, DataRecord srcRec, string preferredName, out DataRecord newRec)
		{
			newRec = null;
			if (srcRec == null)
				return false;

			using (ImportInfo info = new ImportInfo(appMngr, DataManager as MpsManager, dc))
			{
				MpsManager manager = (MpsManager)DataManager;

				try
				{
					newRec = DoImport(info, srcRec, this, preferredName);
				}
				finally
				{
					IncrementRefs(info, manager.RootFolder, false);

					manager.MediaManager.PendCommits = false;
					manager.MediaManager.CommitReferences();
				}
			}

			return (newRec != null);
		}

		private bool ImportSystemFolder(ImportInfo info, MpsSystemFolder srcFolder, string preferredName)
		{
			if (srcFolder == null)
				return false;

			bool ok = false;
			MpsSystemFolder destFolder = FindSystemFolder(srcFolder.FolderType);
			if (destFolder != null)
			{
				DataRecord []newRecs;
				// If this project already has a system folder of the same type, that folder
				// receives copies of the source's contents; otherwise the whole folder is imported
				// under its own name.
				ok = srcFolder.CopyContentsTo(destFolder, out newRecs);
			}
			else
			{
				if (DoImport(info, srcFolder, this, null) != null)
					ok = true;
			}
			return ok;
		}

		protected bool IncrementRefs(ImportInfo info, DataRecord rec)
        {
            return IncrementRefs(info, rec, true);
        }

		protected bool IncrementRefs(ImportInfo info, DataRecord rec, bool regenPageThumbnail)
		{
		 	// Resets or rebuilds references according to the record type, then recurses into any
		 	// folder, so parents are handled before their children.
		 	if (rec.ObjectTypeID == (int)MpsObjectType.VariableStore)
				((MpsVariableStore)rec).ResetReferences();
		 	else if (rec.ObjectTypeID == (int)MpsObjectType.Macro)
			{
				MpsMacro macro = rec as MpsMacro;
				if (macro != null)
					macro.ResetReferences(info.Context);
			}
			else if (rec.ObjectTypeID == (int)MpsObjectType.Page)
				Page.IncrementReferences(info.MainWindow, rec as MpsPage, regenPageThumbnail);
			if (rec.IsFolder)
			{
				DataFolder folder = (DataFolder)rec;
				for (int i = 0; i < folder.Count; i++)
					IncrementRefs(info, folder[i], regenPageThumbnail);
			}
			
			return true;
		}
		
		
		private DataRecord FirstRecordOfType(MpsObjectType type, bool recurse)
		{
			// Top-level children are checked first, so a match here beats one inside a nested
			// project even when that project comes earlier.
			DataRecord rec;

			// looking at the top level hierarchy
			for (int i = 0; (rec = this[i]) != null; i++)
			{
				if (rec.ObjectTypeID == (int)type)
				{
					return rec;
				}
			}
			// if we didnt find anything, and we are doing a recursive search, look in next level hierarhcies
			if (recurse)
			{
				// Only children typed as Project are searched, depth-first and in order, and the
				// first hit at any depth is returned.
				for (int i = 0; (rec = this[i]) != null; i++)
				{
					if (rec.ObjectTypeID == (int)MpsObjectType.Project)
					{
						MpsProject proj = rec as MpsProject;
						if (proj != null)
						{
							DataRecord recRecur = proj.FirstRecordOfType(type, recurse);
							if (recRecur != null)
							{
								return recRecur;
							}
						}
					}
				}
			}
			return null;
		}
		
		public DataRecord LastrecordOfType(MpsObjectType type)
		{
			DataRecord rec;

			for (int i = this.Count-1; (rec = this[i]) != null; i--)
			{
				if (rec.ObjectTypeID == (int)type)
					return rec;
			}
			return null;
		}
		
		private MpsSystemFolder FindSystemFolder(SysFolderType type)
		{
			foreach (DataRecord rec in this)
			{
				if (rec.ObjectTypeID == (int)MpsObjectType.SystemFolder)
				{
					MpsSystemFolder folder = rec as MpsSystemFolder;
					if ((folder != null) && (folder.FolderType == type))
						return folder;
				}
			}
			return null;
		}

		//
		// MpsProject.ImportInfo - manages extra state for the import operation
		//
		protected class ImportInfo : IDisposable
		{
			public MpsContext Context;
			public MainWindow MainWindow;
			public IMainWindowHost MainWindowHost;

			public ImportInfo(IAppMngr appMngr, MpsManager mpsMngr, IAtomDC dc)
			{
				// just for the sake of finding shared variables, we need to create
				// the underlying MainWindow objects
				this.Context = new MpsContext(mpsMngr, (AseEngine)appMngr.ScriptEngine, null);

		
				// The host and the window refer to each other, so the window is built with the
				// host and then assigned back to it.
				PelteMex.AtlasCore.NetStandard.AppManager.BasicMainWndHost basicWndHost =
					new PelteMex.AtlasCore.NetStandard.AppManager.BasicMainWndHost() as PelteMex.AtlasCore.NetStandard.AppManager.BasicMainWndHost;
				MainWindow = new MainWindow(appMngr, Context, basicWndHost,
					                                dc);
				basicWndHost.MainWindow = MainWindow;

				this.MainWindowHost = basicWndHost;
			}
			
			public void Dispose()
			{
				// Disposing the host is the only cleanup; the using blocks in Import, Duplicate
				// and ReReferenceProject reach it after their finally blocks run.
				MainWindowHost.Dispose();
			}
			
		} // ImportInfo
	} // MpsProject


}
