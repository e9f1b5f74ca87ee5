/*
 * Adapts the application manager's UI callbacks for a host. It keeps a table of application
 * strings indexed by AppStrId. It forwards page, exit, drag-drop and dialog notifications to C#
 * events that the host subscribes to, and it routes symbol and file queries to services given to
 * the constructor. The constructor stores the file path, symbol and file services and fills the
 * string table right away. The message box service arrives later through the internal registration
 * interface and is read only when a project version check has to ask the user. Both query methods
 * raise OnDialogOpened with true before awaiting their service and with false afterwards, even
 * when the service fails.
 */
using ProjectSys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.NetStandard;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Rubicon.Rubicon;
using PelteMex.LWData;

namespace PelteMex.Rubicon.AppManager
{
    public class AppManagerUI : IAppManagerUI, AppManagerUI.IAppManagerUiRegistration
    {
        /// <summary>
        /// Set only through InjectServices, not by the constructor, so it stays null until the
        /// registration call has been made.
        /// </summary>
        private IMessageBoxService _messageBoxService;
        private IFilePathService _filePathService;
        private IQuerySymbolService _querySymbolService;
        private IQueryFileService _queryFileService;

        /// <summary>
        /// Explicit implementation of a nested internal interface: only code in the same assembly
        /// that casts to IAppManagerUiRegistration can call this.
        /// </summary>
        void IAppManagerUiRegistration.InjectServices(IMessageBoxService messageBoxService)
        {
            _messageBoxService = messageBoxService;
        }

        /// <summary>
        /// The factory is built on the first Play-mode dialog request and never in other modes;
        /// Lazy's default thread-safety mode builds it only once, even under concurrent first
        /// calls.
        /// </summary>
        readonly Lazy<ISystemDialogFactory> _playModeDialogFactory = new Lazy<ISystemDialogFactory>(
            () => new SystemDialogFactory());
        /// <summary>
        /// Each notification method below raises its event with the null-conditional operator, so a
        /// call with no subscribers does nothing.
        /// </summary>
        public event Action OnPageUpdated;
        public event Action OnTryExitRun;
        public event Action<bool> OnExitApp;
        public event Action<bool> OnDialogOpened;
        public event Action<bool> OnDragDrop;

        /// <summary>
        /// Strings that are used for mapping string ids to strings used
        /// in PelteMex back-end code.
        /// </summary>
        public string[] AppStrings { get; private set; }

        public List<IMainWindowHost> OpenWindows { get; } = new List<IMainWindowHost>();
        public IMainWindowHost CurrentWindow { get; set; }

        public AppManagerUI(
            IFilePathService filePathService,
            IQuerySymbolService querySymbolService,
            IQueryFileService queryFileService)
        {
            _filePathService = filePathService;
            _querySymbolService = querySymbolService;
            _queryFileService = queryFileService;

            // Runs after the services are stored, because the dynamic path entries read
            // _filePathService.
            BuildAppStrings();
        }

        private void BuildAppStrings()
        {
            AppStrings = new string[(int)AppStrId.MaxStringId];

            // BuildApplicationStrings allocates a new array before filling it, so it has to run
            // first; any path written before it would be lost with the replaced array.
            BuildApplicationStrings();
            BuildDynamicStrings();
        }


        public QueryResult QuerySavePage(Page page, bool allowCancel)
        {
            // Answers No without asking, for any page and either value of allowCancel.
            return QueryResult.No;
        }

        /// <summary>
        /// Answers Cancel without asking and without reading or writing data.
        /// </summary>
        public QueryResult QueryPageName(Page page, bool saveAs, SavePageData data)
        {
            return QueryResult.Cancel;
        }

        public void PageAdded(Page page, int projectID)
        {
            throw new NotImplementedException();
        }

        public void PageUpdated(Page page)
        {
            OnPageUpdated?.Invoke();
        }

        /// <summary>
        /// Both overloads ignore their arguments, so subscribers learn only that some page changed,
        /// not which page or whether to reload it.
        /// </summary>
        public void PageUpdated(int pageId, bool reloadPage)
        {
            OnPageUpdated?.Invoke();
        }

        public void TryExitRun()
        {
            OnTryExitRun?.Invoke();
        }

        public void ExitApp(bool alwaysExit)
        {
            OnExitApp?.Invoke(alwaysExit);
        }

        public void DragDrop(bool isPending)
        {
            OnDragDrop?.Invoke(isPending);
        }

        public void OnEditStatusChanged(MainWindow mainWindow, bool bStatus)
        {
        }

        public T GetSystemDialog<T>(MainWindow mainWindow) where T: IAtomSystemDialog
        {
            // In Play mode the dialog factory gets the first chance, and a non-null dialog from it
            // is returned directly.
            if (mainWindow.Mode == ApplicationMode.Play)
            {
                var dialog = _playModeDialogFactory.Value.GetSystemDialog<T>(mainWindow, true);
                if (dialog != null)
                {
                    return dialog;
                }
            }

            // Reached in any other mode, or when the factory yields null for T. The user sees a
            // message naming T's type, through the in-app box in Play mode and the shared
            // MessageBox otherwise, and the call then throws NotImplementedException.
            var message = "GetSystemDialog not implemented, cannot show " + typeof(T).Name;
            if (mainWindow.Mode == ApplicationMode.Play)
            {
                AtomMessageBox.Show(mainWindow, message, "Close"); 
            }
            else
            {
                global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBox.Show(message, "Not Implemented", global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBoxButtons.OK, global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBoxIcon.Error);
            }

            throw new NotImplementedException();
        }

        public virtual bool CheckFileVersion(MpsManager _mpsProject)
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            // Example: app 3.4 against a content version of 3.2 gives a positive result and the
            // project opens silently. Against 3.6 the result is negative and the user is asked.
            // Equal strings give zero and fall through to true.
            var compareResult = version.ToString(2).CompareTo(_mpsProject.GetContentVersion()); // comparing <major>.<minor>

            if (compareResult > 0) // app version is newer than file version
            {
                return true;
            }
            if (compareResult < 0) // app version is older than file version
            {
                // Needs InjectServices to have run first, because _messageBoxService is set
                // nowhere else. Only an explicit No rejects the project; any other answer returns
                // true.
                var result = _messageBoxService.Show(string.Format("The project you selected was created with a newer version of the software ({0}). The activity may not function as intended.\nDo you want to open this project?", _mpsProject.GetContentVersion())
                    , "Version Mismatch", global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBoxButtons.YesNo, global::AtlasCore.Refactor.RubiconRefactorInterfaces.MessageBoxIcon.Error);
                if (result == DialogReturn.No)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the fixed entries. Any AppStrId slot assigned neither here nor in
        /// BuildDynamicStrings stays null, and so does every slot from a custom id added at the end
        /// of the enum until code sets it.
        /// </summary>
        private void BuildApplicationStrings()
        {
            /* DO NOT MODIFY THIS ARRAY !!! 
             * IT HAS BEEN BUILT TO MATCH AppStringTable.
             * ANY MODIFICATIONS WILL CORRUPT PELTEMEX.
             * INSERT CUSTOM STRINGS THAT ARE RELATIVE 
             * TO YOUR IMPLEMENTATION AT END OF ARRAY.
             */

            AppStrings = new string[(int)AppStrId.MaxStringId];

            AppStrings[(int)AppStrId.ApplicationName] = "Boardmaker Studio";
            AppStrings[(int)AppStrId.RegistryClientName] = "Tobii Peltemex";
            AppStrings[(int)AppStrId.WindowTitle] = "Boardmaker Studio";
            AppStrings[(int)AppStrId.PlayMode] = "Boardmaker Studio";
            AppStrings[(int)AppStrId.BoardmakerConnect] = "Boardmaker Connect";
            AppStrings[(int)AppStrId.HelpURL] = "https://support.example/blogs/knowledge-base/software-boardmaker_studio";                     

            AppStrings[(int)AppStrId.RemoteAppMutex] = "BoardmakerStudioConnect";
            AppStrings[(int)AppStrId.RemoteApp] = "BoardmakerStudioConnect.exe";
            AppStrings[(int)AppStrId.RegistryAppName] = "Boardmaker Studio Shared";

            AppStrings[(int)AppStrId.RecentProjectTemplatesKeyword] = "RecentProjectTemplates";
            AppStrings[(int)AppStrId.RecentPageTemplatesKeyword] = "RecentPageTemplates";
            AppStrings[(int)AppStrId.RecentProjectsKeyword] = "RecentProjects";
            AppStrings[(int)AppStrId.MosbyCopyright] = "Copyright © 2018 Tobii Peltemex.  All rights reserved.";

            // Worked out once at construction from the process's current directory, so it points
            // to wherever the working directory was at that moment.
            AppStrings[(int)AppStrId.HTMLUserGuide] = "file://" + System.IO.Path.Combine(Environment.CurrentDirectory, "BMS.chm");
            AppStrings[(int)AppStrId.PdfUserGuide] = "BoardmakerStudio_SoftwareGuide.pdf";
        }

        private void BuildDynamicStrings()
        {
            // Without a file path service every path entry stays null and only the fixed strings
            // are filled.
            if(_filePathService == null)
            {
                return;
            }

            // Each path is read from the service once, here; later changes in the service do not
            // update the table.
            AppStrings[(int)AppStrId.UserDataPath] = _filePathService.UserDataPath;
            AppStrings[(int)AppStrId.UserTemplatesPath] = _filePathService.UserTemplatesPath;
            AppStrings[(int)AppStrId.UserProjectsPath] = _filePathService.UserProjectsPath;
            AppStrings[(int)AppStrId.UserGadgetsPath] = _filePathService.UserGadgetsPath;
            AppStrings[(int)AppStrId.UserRecordingsPath] = _filePathService.UserRecordingsPath;
            AppStrings[(int)AppStrId.UserTextFilesPath] = _filePathService.UserTextFilesPath;

            AppStrings[(int)AppStrId.SharedDataPath] = _filePathService.SharedDataPath;
            AppStrings[(int)AppStrId.SharedTemplatesPath] = _filePathService.SharedTemplatesPath;
            AppStrings[(int)AppStrId.SharedGadgetsPath] = _filePathService.SharedGadgetsPath;
            AppStrings[(int)AppStrId.SharedDocsPath] = _filePathService.SharedDocsPath;
            AppStrings[(int)AppStrId.SharedSoundsPath] = _filePathService.SharedSoundsPath;
            AppStrings[(int)AppStrId.SharedVideosPath] = _filePathService.SharedVideosPath;
        }

        public float DPI { get; }

        public QueryResult QueryNewPage(NewPageData data, NewPageQueryType type)
        {
            throw new NotImplementedException();
        }

        public async Task<QuerySymbolResult> QuerySymbol(string symbolText, MpsMediaCacheManager cacheManager)
        {
            try
            {
                // The finally raises false after the awaited call completes, faults or is
                // cancelled, so every true seen by listeners is followed by a false.
                OnDialogOpened?.Invoke(true);
                return await _querySymbolService.QuerySymbol(symbolText, cacheManager);
            }
            finally
            {
                OnDialogOpened?.Invoke(false);
            }
        }

        public async Task<string> QueryFile(FilePickerOperation dialogType, string prompt, string defaultPath, FileExtInfo[] filters)
        {
            try
            {
                OnDialogOpened?.Invoke(true);

                // Built inside the try, so a null filters array, which makes LINQ's Select throw
                // ArgumentNullException, still leads to OnDialogOpened(false).
                var queryFileOptions = new QueryFileServiceOptions()
                {
                    DialogType = dialogType == FilePickerOperation.SaveFile ? QueryFileServiceType.Save : QueryFileServiceType.Open,
                    Title = prompt,
                    DefaultPath = defaultPath,
                    Filters = filters.Select(filter => new QueryFileServiceFilter()
                    {
                        Name = filter.FriendlyName,
                        Extensions = filter.ExtensionList.Select(ex => ex.IndexOf('.') != -1?
                            ex.Substring(ex.IndexOf('.') + 1):
                            ex).ToArray()
                    }).ToArray()
                };

                return await _queryFileService.QueryFile(queryFileOptions);
            }
            finally
            {
                OnDialogOpened?.Invoke(false);
            }
        }

        public void SetStatusText(string statusText, StatusTextType type)
        {
        }

        public bool EditActionScript(List<IScriptEventOwner> eventOwnerList, ScriptEvent editEvent, bool isDifScripts)
        {
            throw new NotImplementedException();
        }

        public SymbolReference EditSymbolImage(SymbolReference symRef, bool saveToProject = false)
        {
            throw new NotImplementedException();
        }

        public void TryCreateGadget(Atom.Atom atom)
        {
            throw new NotImplementedException();
        }

        public bool OpenProjectDlg(out string filename)
        {
            throw new NotImplementedException();
        }

        public void OnEnvironmentChanged(ProductType environment)
        {
            throw new NotImplementedException();
        }

        public void OnModeChanged(IMainWindowHost appWindow, ApplicationMode oldMode, ApplicationMode newMode)
        {
        }

        public void OnUndoChanged(IMainWindowHost appWindow)
        {
        }

        public void OnProjectChanged()
        {
            throw new NotImplementedException();
        }

        public void OnProjectSetup()
        {
            throw new NotImplementedException();
        }

        public void ShowPageTabs(bool show)
        {
        }

        public void ShowRulers(bool show)
        {
        }

        public void OnUnitTypeChanged(UnitType newUnitType)
        {
        }

        public void OnChildTransformChanged(IMainWindowHost appWin, Atom.Atom child, AtomTransformType type)
        {
            throw new NotImplementedException();
        }

        public void OnAppWinMouseMove(MouseEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void ToggleLoginText()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Keeps service injection off the public IAppManagerUI surface; only this assembly can see
        /// the interface.
        /// </summary>
        internal interface IAppManagerUiRegistration
        {
            void InjectServices(IMessageBoxService messageBoxService);
        }
    }
}
