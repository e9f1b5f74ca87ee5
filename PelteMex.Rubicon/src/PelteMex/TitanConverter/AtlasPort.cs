/*
 * Converts activity boards, either single board files or .zbp/.zip packages that may hold further
 * packages, into pages of an MpsProject on a BackgroundWorker thread. ConvertActivity runs
 * Initialize to reset state and options, then Import starts the worker. worker_DoWork resolves the
 * target folder and unpacks packages into a temp folder. It then makes several passes over the
 * sorted board list, reloading each board every time: it registers page names, collects popup
 * targets, sets board flags and exports macros, and finally exports each page. The text helpers
 * turn brace-delimited embedded variables into either inline code markup or string-concatenation
 * expressions.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using PelteMex.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing;
using DataRecord = DataManager.DataRecord;
using MpsProject = ProjectSys.MpsProject;

namespace PelteMex.TitanConverter
{
    public partial class AtlasPort : IAtlasPort
    {
        #region constants
        public const double TextWidthFactor = 0.15;
        public const double TextHeightFactor = 0.15;
        public const ushort UnknownID = 0;
        public const int ExplosionLimit = 15;
        #endregion

        #region private stuff
        /// <summary>
        /// Set by Import and read by Cancel and worker_DoWork; it stays null until a conversion has
        /// been started.
        /// </summary>
        private BackgroundWorker _worker;
        private List<string> _boardPathList;
        /// <summary>
        /// Nested package paths already expanded during the current unpack. It is cleared before
        /// each unpack so that ExpandFile's recursion expands each nested package only once.
        /// </summary>
        private List<string> extractedFolders = new List<string>();
        private MpsProject _importProject;
        private string _folderName;
        private ITextMeasurementService _textMeasurementService;
        /// <summary>
        /// Built by Initialize from the caller's progress handler and used from the worker thread,
        /// so Initialize must run before Import.
        /// </summary>
        private Progress _progress;
        private ConvertActivityCompletionHandler _onComplete;
        #endregion

        #region options that are passed into the converter
        public double Scale { get; set; }
        public int FidelityLevel { get; set; }
        public int SymbolateFidelityLevel { get; set; }
        public int WarningThreshold { get; set; }
        #endregion

        #region C#-only options and working vars
        public List<AtlasWarning> WarningList { get; set; }
        public List<string> BoardPathList { get; set; }
        public string CurrentBoardPath { get; set; }
        public List<TitanBlockEnum> TitanBlockList { get; set; }
        public MpsProject ParentProject { get; set; }
        public MpsProject TitanProject { get; set; }
        public MainWindow LocalMainWindow { get; set; }
        public ProjectSys.MpsMediaCacheManager LocalMediaManager { get; set; }
        public Page CurrentAtlasPage { get; set; }
        public Atom.Atom CurrentAtlasAtom { get; set; }
        public AtomOpen CurrentAtlasParent { get; set; }
        public Button CurrentAtlasButton { get; set; }
        public bool AllowLayoutCoercion { get; set; }
        /// <summary>
        /// Maps each board path to the project-relative page path that EstablishPath builds for it.
        /// Every board gets an entry before any page is exported, so link targets can be resolved.
        /// </summary>
        public Dictionary<string, string> PageDictionary { get; set; }
        public Dictionary<string, string> SymbolDictionary { get; set; }
        public Dictionary<string, string> AudioDictionary { get; set; }
        public Dictionary<string, string> VideoDictionary { get; set; }
        public Dictionary<string, string> TextDictionary { get; set; }
        public Dictionary<string, bool> EmbeddedVariableDictionary { get; set; }
        public bool NeedsVariableRefresh { get; set; }
        public TitanSnapbackEnum SnapbackMethod { get; set; }
        public string TitanHomeFolderPath { get; set; }
        public string AtlasHomeFolder { get; set; }
        public bool UseGlobalMacros { get; set; }
        public bool UseProjectVariables { get; set; }
        public bool ExportingBitmaps { get; set; }
        public bool ExportingMetafiles { get; set; }
        #endregion

        #region block parsing managers
        /// <summary>
        /// TitanBlockList works as a stack of open blocks, and the properties below read only its
        /// last entry.
        /// </summary>
        public bool InAnyBlock      { get { return (TitanBlockList.Count > 0); } }
        /// <summary>
        /// An empty list reports TitanBlockEnum.Null rather than throwing.
        /// </summary>
        public TitanBlockEnum BlockTail       { get { if (TitanBlockList.Count == 0)  return TitanBlockEnum.Null;  else  return TitanBlockList[TitanBlockList.Count - 1]; } }
        /// <summary>
        /// True when the innermost open block is either random block kind, with or without option;
        /// InOptionBlock narrows this to the with-option kind.
        /// </summary>
        public bool InDangerousBlock { get { if ((BlockTail == TitanBlockEnum.RandomWithoutOption) || (BlockTail == TitanBlockEnum.RandomWithOption))  return true;  else  return false; } }
        public bool InOptionBlock     { get { if (BlockTail == TitanBlockEnum.RandomWithOption)  return true;  else  return false; } }
        #endregion

        #region method block
        /// <summary>
        /// Only the text measurement service is stored here; everything else is set per conversion
        /// by Initialize.
        /// </summary>
        public AtlasPort(ITextMeasurementService textMeasurementService)
        {
            _textMeasurementService = textMeasurementService;
        }

        /// <summary>
        /// Resets all per-run state: block stack, warnings, lookup dictionaries and main window. It
        /// assigns hard-coded defaults first, then overrides three of them from stored settings.
        /// </summary>
        private void Initialize(MpsProject parentProject, IAppMngr appManager, ConvertActivityProgressHandler onProgress, ConvertActivityCompletionHandler onComplete)
        {
            _progress = new Progress(onProgress);
            // Initial step count for progress reporting; worker_DoWork replaces it with the board
            // count plus 6 once a package has been unpacked.
            _progress.Steps = 11;
            _onComplete = onComplete;
            TitanBlockList = new List<TitanBlockEnum>();
            ExportingBitmaps = true;
            ExportingMetafiles = true;
            AllowLayoutCoercion = true;
            WarningThreshold = 5;
            FidelityLevel = 99;
            SymbolateFidelityLevel = 25;
            UseGlobalMacros = false;
            UseProjectVariables = false;

            WarningList = new List<AtlasWarning>();
            PageDictionary = new Dictionary<string, string>();
            SymbolDictionary = new Dictionary<string, string>();
            AudioDictionary = new Dictionary<string, string>();
            VideoDictionary = new Dictionary<string, string>();
            TextDictionary = new Dictionary<string, string>();
            EmbeddedVariableDictionary = new Dictionary<string, bool>();
            CreateMainWindow(appManager, parentProject);
            ParentProject = parentProject;

            // Values stored in settings win over the defaults set above. FidelityLevel falls back
            // to 0 and SymbolateFidelityLevel to 50 when no setting exists, not to the 99 and 25
            // assigned earlier.
            WarningThreshold = LWDataManager.Settings.GetInteger("ConverterWarningThreshold", 5);
            FidelityLevel = LWDataManager.Settings.GetInteger("ConverterFidelityLevel", 0);
            SymbolateFidelityLevel = LWDataManager.Settings.GetInteger("ConverterSymbolateFidelityLevel", 50);
        }

        /// <summary>
        /// Main entry point: it always converts exactly one file, which may be a package, and
        /// returns at once while the work continues on the worker thread.
        /// </summary>
        public void ConvertActivity(string file, IAppMngr appManager, MpsProject parentProject, ConvertActivityProgressHandler onProgress, ConvertActivityCompletionHandler onComplete)
        {
            Initialize(parentProject, appManager, onProgress, onComplete);

            List<string> boardList = new List<string>();
            boardList.Add(file);
            string folderName = Path.GetFileNameWithoutExtension(file);

            // parentProject is passed as the import project, so worker_DoWork takes its else
            // branch: pages go straight into parentProject and AtlasHomeFolder stays empty.
            this.Import(boardList, parentProject, folderName);
        }

        /// <summary>
        /// For a package, the board list comes from the package itself. For any other file, the
        /// list holds only that file's name, without its folder.
        /// </summary>
        public List<string> ListBoards(string file)
        {
            List<string> boardPathList;

            // The extension test is case-insensitive because the name is lowercased first.
            if (file.ToLower().EndsWith(".zbp") || file.ToLower().EndsWith(".zip"))
                boardPathList = TitanPackager.GetBoardList(file);
            else
            {
                boardPathList = new List<string>();
                boardPathList.Add(Path.GetFileName(file));
            }

            // Sorted with the same comparer worker_DoWork uses, so numbered boards appear in
            // numeric order.
            boardPathList.Sort(BoardPathSorter);
            return boardPathList;
        }

        /// <summary>
        /// Only asks for cancellation; worker_DoWork checks the flag between boards in its final
        /// export pass, so a board being exported still finishes.
        /// </summary>
        public void Cancel()
        {
            if (_worker != null)
                _worker.CancelAsync();
        }

        /// <summary>
        /// Builds the MainWindow and media manager that the conversion works against. Both are left
        /// null when either argument is missing.
        /// </summary>
        public void CreateMainWindow(IAppMngr appManager, MpsProject parentProject)
        {
            if (appManager == null || parentProject == null)
            {
                LocalMainWindow = null;
                LocalMediaManager = null;
                return;
            }

            // The window gets a context wrapping the project's data manager and the application's
            // script engine, a null window host, and an AtomDC that measures text with the same
            // service used for board scaling.
            this.LocalMainWindow = new MainWindow(appManager, new ProjectSys.MpsContext(parentProject.DataManager as ProjectSys.MpsManager, (AseEngine)appManager.ScriptEngine, null), new NullMainWndHost(), new AtomDC(_textMeasurementService));
            this.LocalMediaManager = this.LocalMainWindow.MediaManager;
        }
        #endregion

        /// <summary>
        /// Stores the arguments for the worker and starts it; the conversion itself runs on the
        /// BackgroundWorker thread.
        /// </summary>
        public MpsProject Import(List<string> boardPathList, 
          MpsProject importProject, 
          string folderName)
        {
            _boardPathList = boardPathList;
            _importProject = importProject;
            _folderName = folderName;

            // A new BackgroundWorker is created on every call, so Cancel affects only the most
            // recent run.
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += worker_DoWork;            
            _worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            _worker.RunWorkerAsync();

            // TitanProject is read right after the worker starts, while worker_DoWork assigns it
            // on the other thread, so this returns the value held at that moment. It returns null
            // when that value equals ParentProject.
            if (TitanProject != ParentProject)
                return TitanProject;
            else
                return null;
        }

        #region Background thread logic
        /// <summary>
        /// Four passes over the board list run in order. EstablishPath registers every page name
        /// first. Popup targets are collected second. Flags are set and global macros exported
        /// third. Pages are exported last, once all boards are known.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string tempFolder = null;
            string unpackedFolderName = "";
            // True when any listed path ends in .zbp or .zip.
            bool fromPackage = HasPackage(_boardPathList);

            // This throw sits outside the try, so it is not turned into a warning;
            // BackgroundWorker captures it in RunWorkerCompletedEventArgs.Error instead.
            if (fromPackage && _boardPathList.Count > 1)
                throw new Exception("Multiple packages or mixed boards and packages");
            _progress.Report("preparing");
            try
            {
                if (fromPackage)
                {
                    // get the name of the pack
                    unpackedFolderName = TitanPackager.GetFolderName(_boardPathList[0]);
                    // A null folder name from the packager is treated as empty, so the unpack goes
                    // straight into the temp folder.
                    if (unpackedFolderName == null)
                        unpackedFolderName = "";
                }
                
                // With no import project, a new child folder is created under ParentProject. A
                // name that already exists is replaced by a generated unique one, and "Imported
                // Pages" is used when no folder name was given.
                if (_importProject == null)
                {
                    if (string.IsNullOrEmpty(_folderName))
                        _folderName = "Imported Pages";

                    // create a container folder
                    AtlasHomeFolder = _folderName;
                    if (ParentProject != null && ParentProject.Contains(_folderName))
                        AtlasHomeFolder = ParentProject.GenerateUniqueName(_folderName);
                    TitanProject = ParentProject.AddRelativeProject(AtlasHomeFolder);
                    AtlasHomeFolder = TitanProject.GetFullPathName();
                    // A full path of just a separator means the project root, so it is stored as
                    // empty; EstablishPath then builds page paths without a prefix.
                    if (AtlasHomeFolder == "\\" || AtlasHomeFolder == "/")
                        AtlasHomeFolder = "";
                }
                else
                {
                    // Importing into an existing project puts pages at its root.
                    TitanProject = _importProject;
                    AtlasHomeFolder = "";
                }

                string lowerTitanHomeFolder;
                if (fromPackage)
                {
                    // decide where to unpack the package
                    _progress.Report("unpacking");
                    tempFolder = Path.Combine(Path.GetTempPath(), "Boardmaker Studio");
                    // A fresh GUID subfolder keeps concurrent or repeated runs from sharing
                    // unpacked files, and the whole folder is deleted when the run finishes or
                    // fails.
                    tempFolder = Path.Combine(tempFolder, Guid.NewGuid().ToString());
                    extractedFolders.Clear();
                    _boardPathList = ExpandFile(_boardPathList[0], tempFolder, unpackedFolderName);
                    // One step per board plus six fixed stages, replacing the 11 set by
                    // Initialize.
                    _progress.Steps = _boardPathList.Count + 6;
                    TitanHomeFolderPath = tempFolder;
                }
                else
                {
                    // For loose boards, the first board's folder becomes the base that
                    // EstablishPath strips from every board path.
                    TitanHomeFolderPath = Path.GetDirectoryName(_boardPathList[0]);
                }

                // Sorting happens after unpacking, because the unpacked list replaces the package
                // path.
                _boardPathList.Sort(BoardPathSorter);
                lowerTitanHomeFolder = TitanHomeFolderPath.ToLower();

                _progress.Report("analyzing");
                // create all the pages so link actions will work, and assign scale and colors
                foreach (string boardPath in _boardPathList)
                    EstablishPath(boardPath, lowerTitanHomeFolder);

                // Filled with lowercased popup target paths by AddPopups, then matched by file
                // name alone in IsBoardPathInList.
                List<string> popupBoardPathList = new List<string>();

                // first go through and find out if any boards are popups of other boards
                // because we'll need this data when we export the boards
                foreach (string boardPath in _boardPathList)
                {
                    // Boards are reloaded from disk in every pass; a board that fails to load is
                    // skipped silently here and reported only in the export pass.
                    TitanBoard titanBoard = TitanHelper.LoadBoard(boardPath);
                    if (titanBoard != null)
                        AddPopups(titanBoard, popupBoardPathList);
                }

                // next go through and populate other fields in the board
                foreach (string boardPath in _boardPathList)
                {
                    // Kept current so that warnings raised while exporting macros, and the catch
                    // block, can refer to the board being handled.
                    CurrentBoardPath = boardPath;

                    TitanBoard titanBoard = TitanHelper.LoadBoard(boardPath);
                    if (titanBoard != null)
                    {
                        titanBoard.IsPopup = IsBoardPathInList(boardPath, popupBoardPathList);
                        // The flags are set again on the fresh copy loaded in the export pass,
                        // because these loaded boards are not kept.
                        titanBoard.HasQuickMode = HasSpecificAction(titanBoard, TitanActionEnum.AnyQuickMode);
                        titanBoard.HasQuickPicture = HasSpecificAction(titanBoard, TitanActionEnum.QuickPicture);
                        titanBoard.HasPreviewDisplay = HasPreviewDisplay(titanBoard);
                        ResetScale(titanBoard);
                        ExportGlobalMacros(titanBoard);
                    }
                }

                // One-based counter for the "importingBoard" progress message; it advances even
                // for boards that fail to load.
                int index = 1;
                foreach (string boardPath in _boardPathList)
                {
                    // Cancellation is checked only here, before each board, and removes the
                    // unpacked files before the run ends as cancelled.
                    if (_worker != null && _worker.CancellationPending)
                    {
                        if (fromPackage)
                            Directory.Delete(tempFolder, true);
                        e.Cancel = true;
                        return;
                    }

                    _progress.Report("importingBoard", new Dictionary<string, string>() {
                        { "index", (index++).ToString() }, 
                        { "count", _boardPathList.Count.ToString() }, 
                        { "fileName", Path.GetFileNameWithoutExtension(boardPath) } });
                    CurrentBoardPath = boardPath;

                    // A board that cannot be loaded becomes an InvalidBoard warning and the loop
                    // continues with the next board.
                    TitanBoard titanBoard = TitanHelper.LoadBoard(boardPath);
                    if (titanBoard == null)
                        AddWarning(WarningTypeEnum.InvalidBoard, boardPath);
                    else
                    {
                        titanBoard.IsPopup = IsBoardPathInList(boardPath, popupBoardPathList);
                        titanBoard.HasQuickMode = HasSpecificAction(titanBoard, TitanActionEnum.AnyQuickMode);
                        titanBoard.HasQuickPicture = HasSpecificAction(titanBoard, TitanActionEnum.QuickPicture);
                        titanBoard.HasPreviewDisplay = HasPreviewDisplay(titanBoard);
                        ResetScale(titanBoard);
                        ExportPage(titanBoard);
                    }
                }

                if (fromPackage && tempFolder != null)
                {
                    _progress.Report("removingTemporaryFiles");
                    Directory.Delete(tempFolder, true);
                }
                _progress.Finish();
            }
            catch (Exception ex)
            {
                // On failure the temp unpack folder is removed so a package run leaves no files
                // behind in the temp path, and the failure is passed on as an invalid board.
                if (tempFolder != null && Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);
                AddWarning(WarningTypeEnum.InvalidBoard, CurrentBoardPath);
                if (string.IsNullOrEmpty(CurrentBoardPath))
                    ex.StackTrace.ToString();
                else
                    string.Format("{0}\r\n\r\n{1}", CurrentBoardPath, ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Passes the cancel flag and the collected warning keys to the callback given to
        /// ConvertActivity; BackgroundWorker raises this event after DoWork returns or throws.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _onComplete(e.Cancelled, GetWarningKeys().ToArray());
        }
        #endregion

        /// <summary>
        /// Expands one package into targetFolderPath, then recursively expands any .zip or .zbp
        /// files found at the top of that folder. Nested packages unpack into the same folder, so
        /// their boards join one combined list.
        /// </summary>
        public List<string> ExpandFile(string sourcePath, string targetFolderPath, string baseFolderName)
        {
            Dictionary<string, string> substitutions = new Dictionary<string, string>();
            substitutions.Add("fileName", Path.GetFileName(sourcePath));
            _progress.Report("expanding", substitutions);

            // The packager returns the board paths it unpacked; a missing target folder afterwards
            // means there is nothing nested to look for.
            List<string> boardPathList = TitanPackager.ExpandFile(sourcePath, targetFolderPath, baseFolderName);
            if (Directory.Exists(targetFolderPath))
            {
                // check for embedded packages
                foreach (string file in GetFiles(targetFolderPath, "*.zip|*.zbp", SearchOption.TopDirectoryOnly))
                {
                    // Without this guard, a nested package would be found again on every recursive
                    // search of the same folder and expanded endlessly.
                    if (!extractedFolders.Contains(file))
                    {
                        extractedFolders.Add(file);
                        boardPathList.AddRange(ExpandFile(file, targetFolderPath, baseFolderName));
                    }
                }
            }
            // Distinct removes boards reported by more than one expansion, which also keeps
            // EstablishPath's dictionary Add from seeing duplicate keys.
            return boardPathList.Distinct().ToList();
        }

        /// <summary>
        /// Each pattern in the '|'-separated list is searched separately and the results are
        /// merged; Distinct drops files that match more than one pattern.
        /// </summary>
        private static IEnumerable<string> GetFiles(string sourceFolder, string filters, SearchOption searchOption)
        {
            return filters.Split('|').SelectMany(filter => Directory.GetFiles(sourceFolder, filter, searchOption)).Distinct().ToArray();
        }

        /// <summary>
        /// True as soon as any path has a .zbp or .zip extension in any letter case; an empty list
        /// gives false.
        /// </summary>
        public static bool HasPackage(List<string> boardPathList)
        {
            foreach (string boardPath in boardPathList)
            {
                string extension = Path.GetExtension(boardPath).ToLower();
                if (extension == ".zbp" || extension == ".zip")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Orders boards by lowercased path, except that two files in the same folder whose names
        /// differ only in a trailing number compare numerically. For example, "page2" and "page10"
        /// both have core "page" with values 2 and 10, so this returns -1 and page2 sorts first,
        /// where plain comparison would put page10 first.
        /// </summary>
        public static int BoardPathSorter(string path1, string path2)
        {
            string filePath1 = path1.ToLower();
            string filePath2 = path2.ToLower();

            string directory1 = Path.GetDirectoryName(filePath1);
            string directory2 = Path.GetDirectoryName(filePath2);
            // Files in different folders are never compared numerically, only by their whole
            // paths.
            if (string.CompareOrdinal(directory1, directory2) != 0)
                return string.Compare(filePath1, filePath2);

            string fileName1 = Path.GetFileNameWithoutExtension(filePath1);
            string fileName2 = Path.GetFileNameWithoutExtension(filePath2);

            int value1;
            string coreName1 = GetCoreName(fileName1, out value1);
            int value2;
            string coreName2 = GetCoreName(fileName2, out value2);
            // The numeric order applies only when both names end in digits (value >= 0) and share
            // the same core; equal numbers fall through to the path comparison.
            if ((string.CompareOrdinal(coreName1, coreName2)  == 0) && value1 >= 0 && value2 >= 0)
            {
                if (value1 < value2)
                    return -1;
                else if (value1 > value2)
                    return 1;
            }
            return string.Compare(filePath1, filePath2);
        }

        /// <summary>
        /// Splits a name into its text part and trailing digit run: "page12" gives "page" with
        /// value 12, "page" gives "page" with -1, and "123" gives "" with 123. Null or empty text
        /// returns unchanged with -1.
        /// </summary>
        public static string GetCoreName(string text, out int value)
        {
            value = -1;
            if (string.IsNullOrEmpty(text))
                return text;

            // Scans backwards to find where the trailing digits start.
            for (int index = text.Length - 1; index >= 0; --index)
            {
                if (!char.IsDigit(text[index]))
                {
                    // A name whose last character is not a digit has no number, so value stays -1.
                    if (index == text.Length - 1)
                        return text;

                    // Convert.ToInt32 throws OverflowException when the digit run exceeds the int
                    // range.
                    value = Convert.ToInt32(text.Substring(index + 1));
                    return text.Substring(0, index + 1);
                }
            }
            // Reached only when every character is a digit, so the whole text is the number and
            // the core is empty.
            value = Convert.ToInt32(text);
            return "";
        }

        #region intialize and prepare for export
        /// <summary>
        /// Maps a board path to its page path inside the project: the location under
        /// TitanHomeFolderPath without extension, prefixed with AtlasHomeFolder. For example,
        /// &lt;home&gt;\sub\Menu.* with AtlasHomeFolder "Imported" gives Imported\sub\Menu.
        /// </summary>
        private void EstablishPath(string boardPath, string lowerTitanHomeFolder)
        {
            CurrentBoardPath = boardPath;
            string localPath;
            // The +1 also strips the separator after the home folder path, leaving a path relative
            // to it.
            string fullPath = boardPath.Substring(TitanHomeFolderPath.Length + 1);
            if (Path.GetDirectoryName(fullPath) == "")
            {
                if (AtlasHomeFolder.Length > 0)
                    localPath = Path.Combine(AtlasHomeFolder, Path.GetFileNameWithoutExtension(boardPath));
                else
                    localPath = Path.GetFileNameWithoutExtension(boardPath);
            }
            else
            {
                if (AtlasHomeFolder.Length > 0)
                    localPath = Path.Combine(AtlasHomeFolder, Path.GetDirectoryName(fullPath), Path.GetFileNameWithoutExtension(fullPath));
                else
                    localPath = Path.Combine(Path.GetDirectoryName(fullPath), Path.GetFileNameWithoutExtension(fullPath));
            }
            // Dictionary.Add throws ArgumentException if the same board path is registered twice.
            PageDictionary.Add(boardPath, localPath);
        }

        /// <summary>
        /// True when any button on the board is of the Preview type; a board with no buttons gives
        /// false.
        /// </summary>
        private bool HasPreviewDisplay(TitanBoard titanBoard)
        {
            foreach (TitanButton titanButton in titanBoard)
            {
                if (titanButton.ButtonType == TitanButtonType.Preview)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses a fixed scale for every board and recalculates its view coordinates with the shared
        /// text measurement service; this has to happen on each freshly loaded copy before it is
        /// used.
        /// </summary>
        public void ResetScale(TitanBoard titanBoard)
        {
            Scale = 0.00096;
            
            titanBoard.RecalculateViewCoordinates(Scale, _textMeasurementService);
        }
        #endregion

        #region helper logic

        /// <summary>
        /// True when text has a '{' followed later by a '}' with at least one character between
        /// them. "{a}" gives true; "{}" gives false, because the search for '}' starts two
        /// characters past the '{'.
        /// </summary>
        public bool ContainsVariable(string text)
        {
            int index = text.IndexOf("{");
            if (index < 0)
                return false;

            if (text.IndexOf("}", index + "{".Length + 1) < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Same test for doubled braces: "{{a}}" gives true, "{{}}" gives false.
        /// </summary>
        public bool ContainsLiveVariable(string text)
        {
            int index = text.IndexOf("{{");
            if (index < 0)
                return false;

            if (text.IndexOf("}}", index + "{{".Length + 1) < 0)
                return false;

            return true;

        }

        public string StripLiveVariable(string text)
        {
            throw new Exception("Unimplemented");
        }


        /// <summary>
        /// Any name of two or more characters starting with "sv" in any letter case counts as a
        /// system variable.
        /// </summary>
        public bool IsSystemVariable(string variable)
        {
            if (variable.Length < 2)
                return false;

            string check = variable.Substring(0, 2).ToLower();
            if (check.StartsWith("sv"))
                return true;
            return false;
        }

        /// <summary>
        /// Collects the names of the user variables referenced in braces, dropping any "::default"
        /// suffix and skipping system variables. For example, "Hi {name::Bob} {svTime}" yields only
        /// the cleaned form of "name".
        /// </summary>
        public List<string> GetVariableListFromEmbedded(string embeddedText)
        {
            List<string> variableList = new List<string>();

            int index = embeddedText.IndexOf("{");
            if (index < 0)
                return variableList;

            int lastIndex = 0;
            while (index >= 0)
            { 
                // A '{' with no later '}' ends the scan; the names found so far are returned.
                int endVariableIndex = embeddedText.IndexOf("}", index + "{".Length);
                if (endVariableIndex < 0)
                    return variableList;

                string name = embeddedText.Substring(index + "{".Length, endVariableIndex - index - "{".Length);
                int defaultIndex = name.IndexOf("::");
                if (defaultIndex >= 0)
                    name = name.Substring(0, defaultIndex);

                // A name that contains a nested '{' is skipped past using brace counting and never
                // added to the list. If the braces never balance, the scan resumes after the first
                // '}'.
                if (name.Contains("{"))
                {
                    // apparently, this ${gemmitline{xxx} happens, with no final brace.  sigh
                    int openCount = 1;
                    for (int checkIndex = index + 1; checkIndex < embeddedText.Length; checkIndex++)
                    {
                        if (embeddedText[checkIndex] == '{')
                            openCount++;
                        else if (embeddedText[checkIndex] == '}')
                            openCount--;
                        if (openCount == 0)
                        {
                            endVariableIndex = checkIndex;
                            name = embeddedText.Substring(index + "{".Length, endVariableIndex - index - "{".Length);
                            break;
                        }
                    }
                }
                else if (!IsSystemVariable(name))
                {
                    name = CleanVariableName(name);
                    variableList.Add(name);
                }
                // The next search starts just after the closing brace, so text between variables
                // is ignored.
                lastIndex = endVariableIndex + "}".Length;
                index = embeddedText.IndexOf("{", lastIndex);
            }
            return variableList;
        }

        /// <summary>
        /// Accepts an optional leading '-' followed by decimal digits only. "-12" is true, while
        /// "-" alone, "1.5" and "" are false.
        /// </summary>
        public bool IsNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            if (text[0] == '-')
                text = text.Substring(1);
            return IsPositiveNumber(text);
        }

        /// <summary>
        /// True only for a non-empty run of characters that char.IsDigit accepts; there is no sign
        /// or decimal point.
        /// </summary>
        public bool IsPositiveNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            foreach (char c in text)
            {
                if (!char.IsDigit(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Requires a '-' followed by at least one digit, so "-" and "5" both give false.
        /// </summary>
        public bool IsNegativeNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            if (text.Length < 2)
                return false;

            if (text[0] != '-')
                return false;

            return IsPositiveNumber(text.Substring(1));
        }



        public string ConvertSystemVariableToExpression(string variable, TitanBoard titanBoard)
        {
            string allVariable = "thisObject";
            int index = variable.IndexOf('@');
            // The index must be greater than 0, so a leading '@' is not treated as a target.
            // "svButtonText@Btn1" gives GetText("Btn1").
            if (index > 0)
            {
                allVariable = string.Format("\"{0}\"", variable.Substring(index + 1));
                variable = variable.Substring(0, index);
                // A second '@' adds a warning and is cut off: "svButtonText@Btn1@Other" first
                // yields "\"Btn1@Other\"", then "\"Btn1\"".
                int remoteIndex = allVariable.IndexOf('@');
                if (remoteIndex > 0)
                {
                    AddWarning(WarningTypeEnum.RemoterVariable, titanBoard);
                    allVariable = allVariable.Substring(0, remoteIndex) + "\"";
                }
            }

            string lowerVariable = variable.ToLower();
            // The argument is taken from the lowercased text after the prefix, so "svRandom10"
            // gives RandomNumber(10).
            if (lowerVariable.StartsWith("svrandom"))
            {
                string randomArg = lowerVariable.Substring("svrandom".Length);
                return string.Format("RandomNumber({0})", randomArg);
            }
            // Matching is on the lowercased name, so the system variable names are
            // case-insensitive.
            switch (lowerVariable)
            {
                case "svbuttontext": return string.Format("GetText({0})", allVariable);
                case "svbuttonname": return string.Format("GetName({0})", allVariable);
                case "svbuttonsymbol": return string.Format("GetSymbol({0})", allVariable);

                case "svbuttonposition": return string.Format("GetPosition({0})", allVariable);
                case "svbuttonpositionx": return string.Format("GetXpos({0})", allVariable);
                case "svbuttonpositiony": return string.Format("GetYpos({0})", allVariable);
                case "svbuttoncenter": return string.Format("NewPosition(GetXpos({0}) + GetWidth({0})/2, GetYpos({0}) + GetHeight({0})/2)", allVariable);
                case "svbuttoncenterx": return string.Format("GetXpos({0}) + GetWidth({0})/2", allVariable);
                case "svbuttoncentery": return string.Format("GetYpos({0}) + GetHeight({0})/2", allVariable);
                case "svbuttonwidth": return string.Format("GetWidth({0})", allVariable);
                case "svbuttonheight": return string.Format("GetHeight({0})", allVariable);

                case "svboardname": return "GetName(GetCurrentPage())";

                case "svsecond": return "GetSecond(Now())";
                case "svminute": return "GetMinute(Now())";
                case "svhour": return "GetHour(Now())";
                case "svhour12": return "GetHour(Now())";
                case "svhour24": return "GetHour(Now())";
                case "svday": return "CurrentDay()";
                case "svdaynumber": return "GetDayOfWeek(Now())";
                case "svdayofmonth": return "GetDay(Now())";
                case "svmonth": return "CurrentMonth()";
                case "svmonthnumber": return "GetMonth(Now())";
                case "svyear": return "CurrentYear()";
                case "svtime": return "CurrentTime12()";
                case "svdate": return "CurrentMonth() + \" \" + GetDay(Now()) + \", \" + CurrentYear()";
                case "svtimer": return "SystemTic() * 1000";

                case "svmovable": return "GetName(dragObject)";
                case "svmovableexists": return "(dragObject != NULL)";
                case "svdestination": return "GetName(targetObject)";
                case "svdestinationexists": return "(targetObject != NULL)";
                case "svsource": return "GetName(targetObject)";
                case "svsourceexists": return "(dragObject != NULL)";
                case "svlostmovable": return "GetName(dragObject)";
                case "svlostmovableexists": return "(dragObject != NULL)";

                case "svplatformname": return "Windows";
                case "svdisplaytext": return "GetMessageWindowText()";
                case "svselectedtext": return "GetSelectedText()";
                case "svclipboardtext": return "GetClipboardText()";

                case "svboardpath": return "GetCurrentPagePath()";
                case "svmessagefile": return "GetMessageFileName()";

                // formatting escapes, no longer implemented
                case "svformattexttop": return "<@T>";
                case "svformattextcenter": return "<@C>";
                case "svformattextbottom": return "<@B>";
                case "svformattextsmart": return "<@X>";


                // for use in the output field, no longer implemented
                case "svexplodeword": return "<#>";

                // The returned name no longer has its "@" target part.
                default: AddWarning(WarningTypeEnum.SystemVariable, titanBoard); return variable;
            }
        }


        /// <summary>
        /// Prefixes every double quote with '~', so He said "hi" becomes He said ~"hi~". The
        /// converters apply this before building quoted expression literals.
        /// </summary>
        public string AddAtlasEscapes(string text)
        {
            return text.Replace("\"", "~\"");
        }

        public string ConvertReturnsToMarkup(string text)
        {
            return ConvertReturnsToMarkup(text, false);
        }

        /// <summary>
        /// "\r\n" is replaced first so that a CRLF pair becomes one break, not two. Every break
        /// then becomes a left-justified paragraph markup tag, with a space before it when addSpace
        /// is set.
        /// </summary>
        public string ConvertReturnsToMarkup(string text, bool addSpace)
        {
            text = text.Replace("\r\n", "\r").Replace("\n", "\r");
            if (addSpace)
                text = text.Replace("\r", " {:p just=left indent=0 linelead=1 paralead=10}");
            else
                text = text.Replace("\r", "{:p just=left indent=0 linelead=1 paralead=10}");
            return text;
        }

        public string ConvertReturnsToSpaces(string text)
        {
            text = text.Replace("\r\n", "\r").Replace("\n", "\r");
            text = text.Replace("\r", " ");
            return text;
        }

        /// <summary>
        /// Turns each literal two-character "\r" sequence into a real CRLF and removes spaces
        /// before line ends, then converts the embedded variables in place.
        /// </summary>
        public string ConvertTitanTextToAtlasText(string titanText, TitanButton titanButton, TitanBoard titanBoard)
        {
            // Replace works in a single pass, so the loop that follows is needed to remove a run
            // of several spaces before a CRLF one space at a time.
            titanText = titanText.Replace("\\r", "\r\n");
            // this next blocks fixes an oddity with some boards
            // in which many labels have a space character before the final CR/LF
            // for some reason this causes Atlas to leave an empty bullet point instead of wordwrapping
            while (titanText.Contains(" \r\n"))
                titanText = titanText.Replace(" \r\n", "\r\n");
            return ConvertEmbeddedToEmbedded(titanText, titanButton, titanBoard);
        }

        /// <summary>
        /// Expression form with quotes escaped, for use where a script value is expected.
        /// </summary>
        public string ConvertEmbeddedToExpression(string embeddedText, TitanButton titanButton, TitanBoard titanBoard)
        {
            return ConvertEmbeddedToX(AddAtlasEscapes(embeddedText), titanButton, titanBoard, false, false);
        }

        public string ConvertEmbeddedToEmbedded(string embeddedText, TitanButton titanButton, TitanBoard titanBoard)
        {
            return ConvertEmbeddedToX(embeddedText, titanButton, titanBoard, true, false);
        }


        /// <summary>
        /// The useEmbedded mode comes from UseEmbeddedTextForActions; in that mode the markup text
        /// is wrapped in quotes so that the action receives a string.
        /// </summary>
        public string ConvertEmbeddedToAction(string embeddedText, TitanButton titanButton, TitanBoard titanBoard)
        {
            string text = ConvertEmbeddedToX(AddAtlasEscapes(embeddedText), titanButton, titanBoard, UseEmbeddedTextForActions, false);
            if (UseEmbeddedTextForActions)
                return string.Format("\"{0}\"", text);
            else
                return text;
        }

        /// <summary>
        /// Variable mode, in which plain text parts are passed through CleanVariableName.
        /// </summary>
        public string ConvertEmbeddedToVariable(string embeddedText, TitanButton titanButton, TitanBoard titanBoard)
        {
            return ConvertEmbeddedToX(embeddedText, titanButton, titanBoard, false, true);
        }

        /// <summary>
        /// Core converter for text with brace-delimited variables. In embedded mode, static text is
        /// kept and each variable becomes {:code='...'} markup. Otherwise it builds an expression
        /// joining quoted literals, bare numbers and variable expressions with " + ". For example,
        /// "Hello {name}!" gives "\"Hello \" + N + \"!\"" in expression mode, where N is the
        /// cleaned name, and "Hello {:code='N'}!" in embedded mode.
        /// </summary>
        public string ConvertEmbeddedToX(string embeddedText, TitanButton titanButton, TitanBoard titanBoard, bool useEmbedded, bool isVariable)
        {
            StringBuilder stringBuilder = new StringBuilder(2 * embeddedText.Length);
            int lastIndex = 0;
            int beginVariableIndex = embeddedText.IndexOf("{");
            // Text without any '{' is returned as-is, as a bare number, as a cleaned name, or as
            // one quoted literal, depending on the mode.
            if (beginVariableIndex < 0)
            {
                if (useEmbedded)
                    return embeddedText;
                if (IsNumber(embeddedText))
                    return embeddedText;
                if (isVariable)
                    return CleanVariableName(embeddedText);
                return string.Format("\"{0}\"", embeddedText);
            }

            while (beginVariableIndex >= 0)
            {
                // An unmatched '{' stops the loop, and the trailing-text step below then appends
                // everything from lastIndex, including that brace, as static text.
                int endVariableIndex = embeddedText.IndexOf("}", beginVariableIndex + "{".Length);
                if (endVariableIndex < 0)
                    break;

                string variableName = embeddedText.Substring(beginVariableIndex + "{".Length, endVariableIndex - beginVariableIndex - "{".Length);
                // A "::default" value adds a DefaultVariable warning and is dropped; only the name
                // is converted.
                int defaultIndex = variableName.IndexOf("::");
                if (defaultIndex >= 0)
                {
                    AddWarning(WarningTypeEnum.DefaultVariable, titanBoard);
                    variableName = variableName.Substring(0, defaultIndex);
                }

                if (variableName.Contains("{"))
                {
                    // apparently, this ${gemmitline{xxx} happens, with no final brace.  sigh
                    int openCount = 1;
                    // Brace counting finds the matching close. A balanced nested name is converted
                    // again in variable mode and re-wrapped in braces. An unbalanced one has its
                    // braces replaced with 'X'.
                    for (int checkIndex = beginVariableIndex + 1; checkIndex < embeddedText.Length; checkIndex++)
                    {
                        if (embeddedText[checkIndex] == '{')
                            openCount++;
                        else if (embeddedText[checkIndex] == '}')
                            openCount--;
                        if (openCount == 0)
                        {
                            endVariableIndex = checkIndex;
                            variableName = embeddedText.Substring(beginVariableIndex + "{".Length, endVariableIndex - beginVariableIndex - "{".Length);
                            break;
                        }
                    }
                    // if openCount != 0 then openBraces are illegal - this happens in boards where 
                    // the DivRemLgGoodByeDad and setDivRemLgGoodByeDad variables are used to store an unmatched ${
                    if (openCount != 0)
                        variableName = variableName.Replace("}", "X").Replace("{", "X");
                    // second pass processing of embedded variables
                    else
                        variableName = string.Format("{{{0}}}", ConvertEmbeddedToX(variableName, titanButton, titanBoard, false, true));
                }
                else if (IsSystemVariable(variableName))
                    variableName = ConvertSystemVariableToExpression(variableName, titanBoard);
                else
                    variableName = CleanVariableName(variableName);

                // Static text before this variable is emitted first: quoted unless it is a number.
                // The " + " joiner is used only when something was already written, and embedded
                // mode appends it raw.
                if (beginVariableIndex > lastIndex)
                {
                    string staticText = embeddedText.Substring(lastIndex, beginVariableIndex - lastIndex);
                    if (stringBuilder.Length == 0)
                    {
                        if (useEmbedded)
                            stringBuilder.Append(staticText);
                        else if (IsNumber(staticText))
                            stringBuilder.Append(staticText);
                        else if (isVariable)
                            stringBuilder.AppendFormat("\"{0}\"", CleanVariableName(staticText));
                        else
                            stringBuilder.AppendFormat("\"{0}\"", staticText);
                    }
                    else
                    {
                        if (useEmbedded)
                            stringBuilder.Append(staticText);
                        else if (IsNumber(staticText))
                            stringBuilder.AppendFormat(" + {0}", staticText);
                        else if (isVariable)
                            stringBuilder.AppendFormat(" + \"{0}\"", CleanVariableName(staticText));
                        else
                            stringBuilder.AppendFormat(" + \"{0}\"", staticText);
                    }
                }

                // lastIndex moves past the closing brace found above, which is the matching one
                // when nested braces were counted.
                lastIndex = endVariableIndex + "}".Length;
                beginVariableIndex = embeddedText.IndexOf("{", lastIndex);

                if (useEmbedded)
                    stringBuilder.AppendFormat("{{:code='{0}'}}", variableName);
                else if (stringBuilder.Length == 0)
                {
                    // A variable that starts the expression is wrapped in ToString(...) under
                    // UseTypeCoercion, so that later " + " joins concatenate strings. It stays
                    // bare when it is the entire remaining text, meaning nothing follows it.
                    if (UseTypeCoercion)
                    {
                        if ((beginVariableIndex < 0) && (embeddedText.Length == lastIndex))
                            stringBuilder.Append(variableName);
                        else
                            stringBuilder.AppendFormat("ToString({0})", variableName);
                    }
                    else
                        stringBuilder.Append(variableName);
                }
                else
                    stringBuilder.AppendFormat(" + {0}", variableName);
            }

            // Text after the last closing brace is appended here; it is joined with " + "
            // when the loop has already written something.
            if (embeddedText.Length > lastIndex)
            {
                string staticText = embeddedText.Substring(lastIndex);
                string join = stringBuilder.Length == 0 ? "" : " + ";
                if (useEmbedded)
                    stringBuilder.Append(staticText);
                else if (IsNumber(staticText))
                    stringBuilder.AppendFormat("{0}{1}", join, staticText);
                else if (isVariable)
                    stringBuilder.AppendFormat("{0}\"{1}\"", join, CleanVariableName(staticText));
                else
                    stringBuilder.AppendFormat("{0}\"{1}\"", join, staticText);
            }

            // The builder starts at twice the input length as room for added quotes and joiners.
            return stringBuilder.ToString();
        }
        #endregion

        #region sub-boards
        /// <summary>
        /// Records the target of every pop-up board action as a lowercased path. Targets containing
        /// a brace variable cannot be known before run time, so they are skipped; duplicates are
        /// added once.
        /// </summary>
        public void AddPopups(TitanBoard titanBoard, List<string> popupBoardPathList)
        {
            foreach (TitanAction titanAction in GetSpecificActionList(titanBoard, TitanActionEnum.PopUpBoard))
            {
                string boardPath = titanAction.GetString().ToLower();
                if (ContainsVariable(boardPath))
                    continue;
                if (!popupBoardPathList.Contains(boardPath))
                    popupBoardPathList.Add(boardPath);
            }
        }

        /// <summary>
        /// Matches by file name alone, without extension or folder, so any listed popup with the
        /// same name marks the board as a popup.
        /// </summary>
        public bool IsBoardPathInList(string boardPath, List<string> popupBoardPathList)
        {
            // Only the board's name is lowercased here; popup paths were already lowercased by
            // AddPopups.
            string dbString = Path.GetFileNameWithoutExtension(boardPath).ToLower();
            foreach (string popupBoardPath in popupBoardPathList)
            {
                string boardString = Path.GetFileNameWithoutExtension(popupBoardPath);
                if (dbString == boardString)
                    return true;
            }

            return false;
        }
        #endregion
    }
}
