/*
 * Scans project directories for project, template or gadget files and builds an in-memory folder
 * tree of ProjectCacheRecords that a registered search provider can browse and search. Rebuild
 * runs either on the caller's thread or on a CacheBuilder worker; until that worker finishes,
 * IsLoaded is false and the search entry points return nothing. Each file is opened read-only to
 * read its properties and page count, then placed in an all-projects folder and under the root,
 * either directly or in nested folders named by its backslash-separated categories. Disposing
 * aborts any running build and unregisters the search provider if the constructor registered one.
 */
namespace PelteMex.AtlasCore.NetStandard.LWData
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ProjectSys;
    using PelteMex.Core;
    using PelteMex.Interfaces;
    using PelteMex.LWData;
    using Common.NetStandard;
    using System.IO;

    public class ProjectCache : ISearchable, IDisposable
    {
        /// <summary>
        /// Completed with true by the worker's WorkFinished event and canceled when a new rebuild
        /// replaces the worker; WaitForLoad awaits it.
        /// </summary>
        TaskCompletionSource<bool> _workCompleted;
        private DataManager.DataFolder _rootFolder;
        private DataManager.DataFolder _allProjectsFolder;
        private DataManager.DataFolder _recentProjectsFolder;
        /// <summary>
        /// GetMatches and GetRootDirectory start from this folder; Rebuild resets it to the root
        /// folder.
        /// </summary>
        private DataManager.DataFolder _searchRoot;

        /// <summary>
        /// Set only while an asynchronous build is in use; it is null after a synchronous rebuild
        /// or Dispose, which IsLoaded treats as loaded.
        /// </summary>
        private CacheBuilder _cacheBuilder;

        private string[] _projectDirs;
        private ProjectFileType _projType;
        /// <summary>
        /// Set when the constructor registered a search provider, so that Dispose unregisters it
        /// once.
        /// </summary>
        private bool _unregisterSearch;
        private bool _disposed;

        /// <summary>
        /// The worker runs the full overridable Rebuild off the caller's thread, including any
        /// subclass override.
        /// </summary>
        private class CacheBuilder : Worker
        {
            private ProjectCache _projCache;

            public CacheBuilder(ProjectCache projCache) : base(System.Threading.ThreadPriority.Normal)
            {
                _projCache = projCache;
            }

            protected override void DoWork()
            {
                _projCache.Rebuild();
                base.DoWork();
            }
        }

        public DataManager.DataFolder RootFolder
        {
            get { return _rootFolder; }
        }

        public DataManager.DataFolder AllProjectsFolder
        {
            get { return _allProjectsFolder; }
        }

        public DataManager.DataFolder RecentProjectsFolder
        {
            get { return _recentProjectsFolder; }
        }

        public DataManager.DataFolder SearchRoot
        {
            get { return _searchRoot; }
        }

        /// <summary>
        /// Registration happens before the first build starts; the IsLoaded checks keep search
        /// calls empty until an asynchronous build finishes.
        /// </summary>
        public ProjectCache(ProjectFileType projType,
            string[] projectDirs,
            bool registerForSearch,
            bool async)
        {
            _projType = projType;
            _projectDirs = projectDirs;

            if (registerForSearch)
            {
                SearchHelper.RegisterAvailableSearchProvider(new SearchProvider(this, SearchTypeFromProjectType(projType), ""));

                _unregisterSearch = true;
            }

            // Rebuild is virtual, so a subclass override runs here before the subclass constructor
            // body; with async set, it runs on the worker instead.
            Rebuild(async);
        }

        /// <summary>
        /// The finalizer path only marks the cache disposed; aborting the worker and unregistering
        /// the search provider happen only through Dispose().
        /// </summary>
        ~ProjectCache()
        {
            Dispose(false);
        }

        /// <summary>
        /// True when no worker exists, that is after a synchronous build, after Dispose, or once
        /// the worker has finished.
        /// </summary>
        public bool IsLoaded()
        {
            if (_cacheBuilder == null)
                return true;

            return _cacheBuilder.Finished;
        }

        /// <summary>
        /// Returns at once if nothing is building. If a rebuild replaces the worker in the
        /// meantime, the awaited task is canceled and the await throws TaskCanceledException.
        /// </summary>
        public async Task WaitForLoad()
        {
            if (_cacheBuilder != null && !_cacheBuilder.Finished && _workCompleted != null)
                await _workCompleted.Task;
        }

        /// <summary>
        /// Any running worker is aborted and its completion source canceled before a new build
        /// starts. With async false, the build runs on the caller's thread and _cacheBuilder stays
        /// null.
        /// </summary>
        public void Rebuild(bool async)
        {
            if (_cacheBuilder != null)
            {
                _cacheBuilder.Abort();
                _cacheBuilder = null;
                _workCompleted?.TrySetCanceled();
            }

            if (async == true)
            {
                _cacheBuilder = new CacheBuilder(this);
                _workCompleted = new TaskCompletionSource<bool>();
                _cacheBuilder.Start();
                _cacheBuilder.WorkFinished += () => _workCompleted.SetResult(true);
            }
            else
                Rebuild();
        }

        /// <summary>
        /// Ignored while loading. Null or the all-projects folder selects the all-projects folder;
        /// any other folder, Recent included, becomes the search root as given.
        /// </summary>
        public void SetSearchRoot(DataManager.DataFolder folder)
        {
            if (!IsLoaded())
                return;

            if (folder == null || folder == _allProjectsFolder)
            {
                _searchRoot = _allProjectsFolder;
                return;
            }
            else if (folder == _recentProjectsFolder)
            {
                _searchRoot = _recentProjectsFolder;
            }

            _searchRoot = folder;
        }

        /// <summary>
        /// Opens the manifest read-only to build a record named after the file without its
        /// extension; a failed open or any exception returns null and adds nothing. Otherwise the
        /// virtual AddProject receives the record and the page count, which TemplateCache uses.
        /// </summary>
        public ProjectCacheRecord AddProject(string project)
        {
            ProjectCacheRecord projRec = null;
            int numPages = -1;

            // There is no need to raise an exception in this function (and Rebuild) if the manifest
            // cannot be opened as this function is called directly from the UI for the Open Blank 
            // Project Page and has its own logic for dealing with a manifet that cannot be opened.
            try
            {
                MpsManager mpsManager = new MpsManager();
                if (!mpsManager.Open(project, FileAccess.Read))
                    return null;

                projRec = new ProjectCacheRecord(project, Path.GetFileNameWithoutExtension(project), mpsManager.RootProject.Properties.Clone());
                numPages = mpsManager.GetTotalNumPages();
                mpsManager.Close();
            }
            catch { return null; }

            AddProject(projRec, numPages);

            return projRec;
        }

        /// <summary>
        /// With no directories it returns false and leaves the folders as they were, so before any
        /// successful build they stay null.
        /// </summary>
        protected virtual bool Rebuild()
        {
            if (_projectDirs == null || _projectDirs.Length == 0)
                return false;

            // Fresh folders replace the old ones before scanning, so every rebuild starts from an
            // empty tree; the all-projects and Recent folders are not added under the root.
            _rootFolder = new DataManager.DataFolder("Root");

            string allProjDirName;
            if (_projType == ProjectFileType.ProjectTemplate)
                allProjDirName = "All Templates";
            else if (_projType == ProjectFileType.Gadget)
                allProjDirName = "All Gadgets";
            else
                allProjDirName = "All Projects";

            _allProjectsFolder = new DataManager.DataFolder(allProjDirName);
            _recentProjectsFolder = new DataManager.DataFolder("Recent");

            _searchRoot = _rootFolder;

            // Missing directories are skipped; each existing one is scanned together with all its
            // subdirectories.
            foreach (string projectDir in _projectDirs)
            {
                if (!Directory.Exists(projectDir))
                    continue;

                AddProjects(projectDir, true);
            }

            return true;
        }

        protected virtual void AddProject(ProjectCacheRecord projRec, int numPages)
        {
            AddProject(projRec, _allProjectsFolder, _rootFolder);
        }

        /// <summary>
        /// Every record goes into allProjectsFolder. One with no categories also goes straight into
        /// rootFolder; otherwise it goes into the folder that each category path names. A null
        /// record or folder adds nothing.
        /// </summary>
        protected void AddProject(ProjectCacheRecord projRec,
                                  DataManager.DataFolder allProjectsFolder,
                                  DataManager.DataFolder rootFolder)
        {
            if (projRec == null ||
                allProjectsFolder == null ||
                rootFolder == null)
                return;

            string[] projCategories = projRec.PropertyList.GetCategories();

            allProjectsFolder.Add(projRec);
            if (projCategories == null || projCategories.Length == 0)
            {
                rootFolder.Add(projRec);
            }
            else
            {
                // A record with several categories is added to several folders.
                for (int catIdx = 0; catIdx < projCategories.Length; catIdx++)
                {
                    // A category such as Games\Cards splits into Games and Cards; the walk below
                    // finds or creates Games under the root, then Cards under Games, and adds the
                    // record to Cards.
                    string[] splitCategories = projCategories[catIdx].Split(new string[1] { @"\" }, StringSplitOptions.None);
                    if (splitCategories == null || splitCategories.Length == 0)
                        continue;

                    DataManager.DataFolder parentFolder = rootFolder;
                    foreach (string category in splitCategories)
                    {
                        DataManager.DataFolder curFolder = parentFolder.GetFolder(category);
                        if (curFolder != null)
                        {
                            parentFolder = curFolder;
                        }
                        else
                        {
                            DataManager.DataFolder newFolder = new DataManager.DataFolder(category);
                            parentFolder.Add(newFolder);
                            parentFolder = newFolder;
                        }
                    }

                    if (parentFolder != null)
                        parentFolder.Add(projRec);
                }
            }
        }

        /// <summary>
        /// Maps the cache's project type to a file type; any other type falls back to Project.
        /// </summary>
        protected virtual string GetProjectExtension()
        {
            FileType fileType = FileType.Project;
            if (_projType == ProjectFileType.Project)
                fileType = FileType.Project;
            else if (_projType == ProjectFileType.ProjectTemplate)
                fileType = FileType.ProjectTemplate;
            else if (_projType == ProjectFileType.Gadget)
                fileType = FileType.Gadget;

            return FileExtensionManager.GetDefaultExtension(fileType);
        }

        #region ISearchable Members

        public TagRefType GetTagRefType()
        {
            return TagRefType.ProjectTag;
        }

        /// <summary>
        /// Null while loading, or when no search root exists, for example when no project
        /// directories were given.
        /// </summary>
        public object GetRootDirectory()
        {
            if (!IsLoaded())
                return null;
            if (_searchRoot == null)
                return null;

            return _searchRoot;
        }


        /// <summary>
        /// Searches recursively from the current search root, and does nothing while loading.
        /// </summary>
        public void GetMatches(List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
        {
            if (!IsLoaded())
                return;
            if (_searchRoot == null)
                return;

            GetMatches(_searchRoot, resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
        }


        /// <summary>
        /// Lists the children of startDir, or of the search root when startDir is not a DataFolder.
        /// Folders are always listed and project records only when getFiles is set; subfolders are
        /// descended only when getFiles and recurseFiles are both set.
        /// </summary>
        public void GetDirectories(List<SearchResult> resultList, object startDir, bool getFiles, bool recurseFiles, Comparison<SearchResult> CompareResults)
        {
            if (!IsLoaded())
                return;

            DataManager.DataFolder rootFolder = startDir as DataManager.DataFolder;
            if (rootFolder == null)
            {
                rootFolder = _searchRoot;
                if (rootFolder == null)
                    return;
            }

            foreach (DataManager.DataRecord record in rootFolder)
            {
                if (record.IsFolder == true)
                {
                    AddFolder(resultList, record, CompareResults);

                    if (getFiles && recurseFiles)
                        GetDirectories(resultList, record, getFiles, recurseFiles, CompareResults);
                }
                else if (getFiles)
                {
                    ProjectCacheRecord projRec = record as ProjectCacheRecord;
                    if (projRec != null)
                        AddProject(resultList, projRec, CompareResults);
                }
            }
        }

        #endregion

        /// <summary>
        /// Depth-first: the files in the directory come first, then each subdirectory with the same
        /// recursion.
        /// </summary>
        private void AddProjects(string directory,
                                 bool recurse)
        {
            if (string.IsNullOrEmpty(directory))
                return;

            AddProjects(directory);

            if (recurse == false)
                return;

            string[] subDirs = Directory.GetDirectories(directory);
            foreach (string subDir in subDirs)
            {
                AddProjects(subDir, recurse);
            }
        }

        private void AddProjects(string directory)
        {
            if (string.IsNullOrEmpty(directory))
                return;

            string searchPattern = GetProjectExtension();
            if (string.IsNullOrEmpty(searchPattern))
                return;

            // For example, the extension .b?tf becomes the pattern *.b?tf.
            searchPattern = searchPattern.Insert(0, "*");
            string[] projects = Directory.GetFiles(directory, searchPattern);
            if (projects == null || projects.Length == 0)
                return;

            foreach (string project in projects)
            {
                AddProject(project);
            }
        }

        private void AddProject(List<SearchResult> resultList, ProjectCacheRecord projRec, Comparison<SearchResult> CompareResults)
        {
            AddResult(resultList, projRec, projRec.FriendlyName, false, true, CompareResults);
        }

        private void AddFolder(List<SearchResult> resultList, DataManager.DataRecord record, Comparison<SearchResult> CompareResults)
        {
            AddResult(resultList, record, record.Name, true, false, CompareResults);
        }

        /// <summary>
        /// Builds a result of origin CurrentTagMatch carrying the record's ID. Project results use
        /// the friendly name and ask SearchHelper.AddResult to check duplicates; folder results use
        /// the folder name and do not.
        /// </summary>
        private void AddResult(List<SearchResult> resultList, DataManager.DataRecord record, string bestName, bool isFolder, bool checkDups, Comparison<SearchResult> CompareResults)
        {
            SearchResultType resultType = isFolder ? SearchResultType.Folder : SearchResultType.Project;
            SearchResult result = new SearchResult(record, resultType);
            result.ResultOrigin = ResultOriginEnum.CurrentTagMatch;
            result.BestString = bestName;
            result.ID = record.RecordID.ToString();
            SearchHelper.AddResult(resultList, result, checkDups, CompareResults);
        }

        /// <summary>
        /// Each folder is tested as a result itself and then searched inside, so matches are
        /// collected at any depth.
        /// </summary>
        private void GetMatches(DataManager.DataFolder folder, List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
        {
            if (folder == null)
                return;

            foreach (DataManager.DataRecord record in folder)
            {
                string recName = record.Name.ToLower();

                if (record is ProjectCacheRecord)
                {
                    TryAddResult(record, SearchResultType.Project, resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
                }
                else if (record is DataManager.DataFolder)
                {
                    TryAddResult(record, SearchResultType.Folder, resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
                    GetMatches(record as DataManager.DataFolder, resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
                }
            }
        }

        /// <summary>
        /// Folders match on their lower-cased name alone, while projects go through
        /// SearchHelper.IsFolderRecordMatch with their property list as well. A match is scored
        /// from the lower-cased and the original names and shown under the friendly name for
        /// projects; here the duplicate flag is set for folders rather than projects.
        /// </summary>
        private void TryAddResult(DataManager.DataRecord record, SearchResultType type, List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
        {
            if (record == null)
                return;

            string name = record.Name.ToLower();

            bool match = false;
            ProjectCacheRecord projRec = record as ProjectCacheRecord;
            string recName = record.Name;
            if (projRec == null)
            {
                match = IsSearchMatch(name, searchEntry);
            }
            else
            {
                match = SearchHelper.IsFolderRecordMatch(name, projRec.PropertyList, searchEntry, IsSearchMatch);
                recName = projRec.FriendlyName;
            }

            if (match)
            {
                SearchResult result = new SearchResult(record, type);
                result.ResultOrigin = ResultOriginEnum.NameMatch;
                result.BestString = recName;
                result.MatchScore = ScoreText(name, record.Name, searchEntry.SearchTerm, searchEntry.LiteralSearchTerm);

                SearchHelper.AddResult(resultList, result, type == SearchResultType.Folder, CompareResults);
            }
        }

        /// <summary>
        /// Dispose calls this too, so it unregisters the same search type the constructor
        /// registered; unlisted types map to SearchType.Project.
        /// </summary>
        private SearchType SearchTypeFromProjectType(ProjectFileType type)
        {
            switch (type)
            {
                case ProjectFileType.Gadget:
                    return SearchType.Gadget;
                case ProjectFileType.ProjectTemplate:
                    return SearchType.ProjectTemplate;
                case ProjectFileType.Project:
                    return SearchType.Project;
            }

            return SearchType.Project;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The body runs once; the managed cleanup happens only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (_cacheBuilder != null)
                    {
                        _cacheBuilder.Abort();
                        _cacheBuilder = null;
                    }

                    if (_unregisterSearch)
                    {
                        SearchHelper.UnRegisterAvailableSearchProvider(SearchTypeFromProjectType(_projType));

                        _unregisterSearch = false;
                    }
                }

                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Each file in the list is opened read-only; files that fail to open are skipped, and the
        /// rest are added only to the Recent folder, with no category placement.
        /// _recentProjectsFolder is created by Rebuild, so a build must have run first.
        /// </summary>
        public void AddRecentProjects(RecentFileList recentTemplates)
        {
            string projFileName;

            // Get each manifest from the Recent list
            IEnumerator iterator = recentTemplates.GetEnumerator();
            while (iterator.MoveNext())
            {
                projFileName = (string)iterator.Current;

                // Build the project record
                MpsManager mpsManager = new MpsManager();
                if (!mpsManager.Open(projFileName, FileAccess.Read))
                    continue;

                ProjectCacheRecord projRecord = new ProjectCacheRecord(projFileName, Path.GetFileNameWithoutExtension(projFileName), mpsManager.RootProject.Properties.Clone());
                int TotalNumPages = mpsManager.GetTotalNumPages();
                mpsManager.Close();

                // Add the record to the recent project database
                _recentProjectsFolder.Add(projRecord);
            }

        }

        /// <summary>
        /// Adds a record named Blank with an empty property list through the same category
        /// placement as scanned projects; if the folders were never built, nothing is added.
        /// </summary>
        public void AddBlankProject()
        {
            // Create an "empty" project cache record
            ContentPropertyList projProps = new ContentPropertyList();
            ProjectCacheRecord emptyRec = new ProjectCacheRecord("Blank", "Blank", projProps);

            // Add the record to the project database
            AddProject(emptyRec, _allProjectsFolder, _rootFolder);
        }

    }
}
