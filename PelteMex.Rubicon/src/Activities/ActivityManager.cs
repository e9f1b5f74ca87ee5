/*
 * Opens an activity file through an MpsManager and builds a child Autofac lifetime scope for it.
 * That scope holds the manager, its project context, main window host, open-page manager, media
 * manager and one handler per application mode. The editor and input interfaces are resolved from
 * that scope once per load and cached in fields for the getters. Page navigation, page and project
 * edits, content-type detection and property load/save all work on the opened manager's root
 * project and the host's main window. Most members use `_manager`, `_projectContext`,
 * `_mainWindowHost` or `_currentActivityScope` without null checks, so an activity must be loaded
 * first. AppUI exit and drag-drop events are re-raised as this class's own events.
 */
using System;
using PelteMex.Rubicon.Atoms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using DataManager;
using PelteMex.AppManager;
using PelteMex.AseAtom;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Activities.ActivityBrowser;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.AtomScripts;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Input.DragHandlers;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.RichText;
using Microsoft.Extensions.Logging;
using ProjectSys;

namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// Owns one loaded activity at a time; each call to LoadActivityFromManager replaces the window
    /// host, scope and cached interfaces of the previous activity, and Dispose tears them down and
    /// closes the manager.
    /// </summary>
    [RubiconObjectProxyable]
    public class ActivityManager
    {
        /// <summary>
        /// Static, yet assigned in every constructor call, so all instances share whichever AppMngr
        /// was passed most recently.
        /// </summary>
        private static PelteMex.Rubicon.AppManager.AppMngr _appMngr;
        private readonly IActivityTreeNodeBuilder _activityTreeNodeBuilder;
        /// <summary>
        /// Parent scope for each activity scope; the translation and popup-menu services for the
        /// window host are also resolved from it.
        /// </summary>
        private readonly ILifetimeScope _rootScope;
        /// <summary>
        /// Scope of the currently loaded activity; disposed and replaced on every load and disposed
        /// again in Dispose, so anything resolved from it is tied to that activity.
        /// </summary>
        private ILifetimeScope _currentActivityScope;
        private ILogger<ActivityManager> _logger;
        /// <summary>
        /// Null until the first LoadActivity; after that the same instance is closed and reopened
        /// for each later file unless LoadActivityFromManager is handed a different one.
        /// </summary>
        private MpsManager _manager = null;
        private MainWindowHost _mainWindowHost = null;
        private MpsContext _projectContext = null;
        private OpenPageManager _openPageManager = null;
        /// <summary>
        /// These five interface fields stay null until the first load and are overwritten on each
        /// later load; the getters below return them as they stand.
        /// </summary>
        private ActivityDrawingSurfaceInterface _drawingSurfaceInterface;
        private DesignerInterface _designerInterface;
        private AtomScriptInterface _atomScriptInterface;
        private SymbolEditorInterface _symbolEditorInterface;
        private IInputInterface _inputInterface;
        private ActivityConverterInterface _activityConverterInterface;

        /// <summary>
        /// The three AppUI subscriptions made here only forward to this class's events and are
        /// removed again in Dispose.
        /// </summary>
        public ActivityManager(AppMngr appMngr, IActivityTreeNodeBuilder activityTreeNodeBuilder, ILifetimeScope rootScope, ILogger<ActivityManager> logger)
        {
            _appMngr = appMngr;
            _activityTreeNodeBuilder = activityTreeNodeBuilder;
            _rootScope = rootScope;

            _appMngr.AppUI.OnTryExitRun += AppUI_OnTryExitRun;
            _appMngr.AppUI.OnExitApp += AppUI_OnExitApp;
            _appMngr.AppUI.OnDragDrop += AppUI_OnDragDrop;

            _logger = logger;
        }

        /// <summary>
        /// Raised with TryExitRun from OnTryExitRun, and with ExitApp or ExitAppAlwaysExit from
        /// OnExitApp depending on its flag.
        /// </summary>
        public event Action<ExitRequestType> ExitRequest;
        public event Action<bool> DragDrop;
        /// <summary>
        /// Raised after the main window's PostPageChanged, which is subscribed for every newly
        /// created main window.
        /// </summary>
        public event Action PageChange;

        /// <summary>
        /// Null when no host, no window or no page exists yet, so navigation helpers can test it
        /// before reading PageId.
        /// </summary>
        private Page CurrentPage => _mainWindowHost?.MainWindow?.CurrentPage;

        public ActivityDrawingSurfaceInterface GetDrawingSurfaceInterface()
        {
            return _drawingSurfaceInterface;
        }

        public DesignerInterface GetDesignerInterface()
        {
            return _designerInterface;
        }

        public AtomScriptInterface GetAtomScriptInterface()
        {
            return _atomScriptInterface;
        }

        /// <summary>
        /// Resolved from the current activity scope on every call instead of being cached, so it
        /// follows whichever activity is loaded now; before any load the scope is null and this
        /// call fails.
        /// </summary>
        public ProjectVariableInterface GetProjectVariableInterface()
        {
            return _currentActivityScope.Resolve<ProjectVariableInterface>();
        }

        public SymbolEditorInterface GetSymbolEditorInterface()
        {
            return _symbolEditorInterface;
        }

        /// <summary>
        /// Like GetProjectVariableInterface, resolved per call from the current activity scope and
        /// only usable after a load.
        /// </summary>
        public RichTextEditorInterface GetRichTextEditorInterface()
        {
            return _currentActivityScope.Resolve<RichTextEditorInterface>();
        }

        public IInputInterface GetInputInterface()
        {
            return _inputInterface;
        }

        public ActivityConverterInterface GetActivityConverterInterface()
        {
            return _activityConverterInterface;
        }

        /// <summary>
        /// Opens the file with read-write access when editable and read-only otherwise; design mode
        /// is passed to Open only when both editable and Design hold. For example, editable false
        /// with mode Design gives FileAccess.Read and isDesign false.
        /// </summary>
        public void LoadActivity(string fileName, ApplicationMode mode, bool editable = true)
        {
            _logger.LogInformation("Loading Activity fileName: {fileName}, ApplicationMode: {mode}, editable: {editable}", 
                fileName, 
                mode, 
                editable);
            var sw = new Stopwatch();
            sw.Start();
            // The first load creates the manager; later loads close the file already open in it
            // before reopening the same instance.
            if (_manager == null)
            {
                _manager = new MpsManager();
            }
            else
            {
                _manager.Close();
            }
            var fileAccess = editable ? FileAccess.ReadWrite : FileAccess.Read;
            var isDesign = editable && mode == ApplicationMode.Design;
            // A failed Open logs and throws a plain Exception; by then the previous file has
            // already been closed, while the old window host and scope are still in place.
            if (!_manager.Open(fileName, fileAccess, isDesign))
            {
                _logger.LogError("Could not load activity {fileName}", fileName);
                throw new Exception("Could not load activity " + fileName);
            }
            LoadActivityFromManager(_manager, mode);
            sw.Stop();
            _logger.LogInformation("LoadActivity took: {Elapsed}", sw.Elapsed.TotalMilliseconds);
        }

        /// <summary>
        /// Can also be called directly with a manager that is already open. The old host is taken
        /// out of the open-window list, its page-changed handler detached and the host disposed
        /// before the old scope is disposed, and only then is the new scope built.
        /// </summary>
        public void LoadActivityFromManager(MpsManager manager, ApplicationMode mode)
        {
            _logger.LogInformation("Loading activity from manager FullPath: {FullPath}, RootProjectName: {projectName}, ApplicationMode: {mode}",
                manager.FullPath,
                manager.RootProject.Name,
                mode);

            _manager = manager;
            if (_mainWindowHost != null)
            {
                _appMngr.AppUI.OpenWindows.Remove(_mainWindowHost);
                if (_mainWindowHost.MainWindow != null)
                {
                    _mainWindowHost.MainWindow.PostPageChanged -= MainWindow_PostPageChanged;
                }
                _mainWindowHost.Dispose();
            }
            // Disposing the old scope releases its registrations, which includes calling StopAll
            // on the previous project context.
            _currentActivityScope?.Dispose();
            // The configuration lambda runs while the scope is being built, so the context,
            // open-page manager and host fields receive their new instances at that moment, before
            // any Resolve below.
            _currentActivityScope = _rootScope.BeginLifetimeScope(builder =>
            {
                _projectContext = new MpsContext(_manager, _appMngr.ScriptEngine, null);
                _openPageManager = new OpenPageManager(_manager);

                _mainWindowHost = new MainWindowHost(_manager, _appMngr, _appMngr.DesignManager, _openPageManager, _rootScope.Resolve<ITranslationService>(), _rootScope.Resolve<IPopupMenuService>());

                // Register the AppModeHandler instance of each mode
                foreach (var kvp in _mainWindowHost.AppModeHandlers)
                {
                    builder.RegisterInstance(kvp.Value).AsSelf().SingleInstance();
                }

                builder.RegisterInstance(_manager).AsSelf().SingleInstance();
                // OnRelease makes disposal of this scope call StopAll on the context; this is how
                // the previous activity's context is stopped on reload or Dispose.
                builder.RegisterInstance(_projectContext).AsSelf().SingleInstance().OnRelease(r => r.StopAll());
                // The one host instance is exposed under four service types, so components asking
                // for any of them share it.
                builder.RegisterInstance(_mainWindowHost)
                    .AsSelf()
                    .As<IMainWindowHost>()
                    .As<MainWindowHostBase>()
                    .As<IAtomLookup>()
                    .SingleInstance();
                builder.RegisterInstance(_openPageManager).AsSelf().SingleInstance();
                builder.RegisterInstance(_manager.MediaManager).AsSelf().SingleInstance();
                // Registered as a type rather than an instance, so it is constructed from this
                // scope's registrations when resolved below.
                builder.RegisterType<ActivityConverterInterface>();
            });
            // Resolved once per load and cached, so the getters keep returning the same instances
            // until the next load.
            _drawingSurfaceInterface = _currentActivityScope.Resolve<ActivityDrawingSurfaceInterface>();
            _designerInterface = _currentActivityScope.Resolve<DesignerInterface>();
            _atomScriptInterface = _currentActivityScope.Resolve<AtomScriptInterface>();
            _symbolEditorInterface = _currentActivityScope.Resolve<SymbolEditorInterface>();
            _activityConverterInterface = _currentActivityScope.Resolve<ActivityConverterInterface>();

            // InputHelper holds these as static members, so only the most recently loaded
            // activity's commander is used by it.
            InputHelper.AtomCommander = _currentActivityScope.Resolve<IAtomCommander>();
            InputHelper.InputCommander = InputManagerFactory.Instance();

            // This fits the page prior to width/height setting in the base class which then re-fits
            _mainWindowHost.CreateMainWindow(_projectContext, _currentActivityScope.Resolve <ITextMeasurementService> (), _currentActivityScope.Resolve<IAtomCommander>(), mode);

            _drawingSurfaceInterface.OnMainWindowCreated();
            // Subscribes PostPageChanged on the window just created; the matching unsubscribe
            // happens on the next load before the host is disposed.
            OnMainWindowCreated();

            // The input interface gets the host, both state trackers and every registered
            // drag-item handler from this scope, then is published on the shared input manager so
            // input goes to this activity.
            _inputInterface = new InputInterface(_mainWindowHost, _currentActivityScope.Resolve<IKeyboardStateTracker>(), _currentActivityScope.Resolve<IMouseStateTracker>(), _currentActivityScope.Resolve<IEnumerable<IDragItemHandler>>());

            InputManagerFactory.Instance().InputInterface = _inputInterface;

            // The window becomes current and its page is fitted before it is added to the
            // open-window list.
            _appMngr.AppUI.CurrentWindow = _mainWindowHost;
            _mainWindowHost.MainWindow.FitCurrentPage();
            _logger.LogInformation("Opening window for {page}", CurrentPage?.Name);
            _appMngr.AppUI.OpenWindows.Add(_mainWindowHost);
            // The lambda reads `_currentActivityScope` when it is invoked, not when it is
            // registered, so it always resolves from the scope that is current at print time.
            ScriptAtomPrinterFactory.Register(() => _currentActivityScope.Resolve<IScriptAtomPrinter>());
        }

        /// <summary>
        /// Both input calls do nothing before the first load, when `_inputInterface` is still null.
        /// </summary>
        public void SuspendInput()
        {
            _inputInterface?.SuspendInput();
        }

        public void ResumeInput()
        {
            _inputInterface?.ResumeInput();
        }

        /// <summary>
        /// Cancels pending async tasks if a tracker is registered, then, with drawing suspended,
        /// shuts down the current window, switches the host's mode and optionally opens a page.
        /// Shutdown raises ActivityClose only when leaving Run mode.
        /// </summary>
        public void SetApplicationMode(ApplicationMode mode, int? changeToPageId = null)
        {
            _logger.LogInformation("Setting application mode to mode: {mode}, changeToPageId: {changeToPageId}", mode, changeToPageId);
            try
            {
                //When changing mode, stop waiting for MessageBox, etc to complete
                if (_currentActivityScope.TryResolve<IAsyncTaskTracker>(out IAsyncTaskTracker taskTracker))
                {
                    taskTracker.CancelPendingTasks();
                }
                using (_mainWindowHost.MainWindow.DoSuspendDrawing())
                {
                    ShutdownMainWindow();
                    _mainWindowHost.ChangeApplicationMode(mode);
                    // With no page id the host keeps whatever page ChangeApplicationMode leaves
                    // current.
                    if (changeToPageId != null)
                    {
                        OpenPageInternal(changeToPageId.Value);
                    }
                }
            }
            finally
            {
                //DoSuspendDrawing sometimes causes an unmatched Resume.
                while (_mainWindowHost.MainWindow.IsDrawingSuspended())
                {
                    _mainWindowHost.MainWindow.ResumeDrawing(false);
                }
            }
        }

        public string GetFileName()
        {
            return _manager.FullPath;
        }
        
        public string GetName()
        {
            return _manager.RootProject.Name;
        }

        /// <summary>
        /// Uses the stored ContentType property when it is "Onscreen" or "Print" and loads pages
        /// only when the property is missing or unrecognised. For example, a stored "Print" returns
        /// Print without opening any page, while an empty value falls through to DetectContentType.
        /// </summary>
        public ActivityContentType GetContentType()
        {
            var contentType = GetContentTypeFromProperties();
            if (contentType == ActivityContentType.NotSet)
            {
                contentType = DetectContentType();
            }

            _logger.LogInformation("ContentType: {contentType}", contentType);
            return contentType;
        }

        private ActivityContentType GetContentTypeFromProperties()
        {
            // Mapping from string to enum is in DetermineActivityContentType, so anything other
            // than the two exact names reads as NotSet.
            return DetermineActivityContentType(_manager.RootProject.Properties[ContentPropertyList.Type.ContentType]);
        }

        /// <summary>
        /// Always re-detects from the pages, ignoring the stored value, and writes the property and
        /// saves the root project only when they differ. The enum's ToString gives "Onscreen" or
        /// "Print", the exact strings DetermineActivityContentType accepts, so the value
        /// round-trips.
        /// </summary>
        public ActivityContentType SetContentType()
        {
            var projectContentType = DetectContentType();
            _logger.LogInformation("Setting content type {contentType} for project {projectName}", projectContentType, _projectContext.RootProject.Name);
            if (GetContentTypeFromProperties() != projectContentType)
            {
                var rootProject = _projectContext.RootProject;
                rootProject.Properties[ContentPropertyList.Type.ContentType] = projectContentType.ToString();
                rootProject.Save();
            }
            return projectContentType;
        }

        /// <summary>
        /// Loads each page record of the root project into a temporary Page bound to the main
        /// window and stops at the first page that has an interactive action script. Pages that
        /// throw while loading are skipped. With no pages, or none interactive, the result is
        /// Print; for three pages where the second fails to load and the third is interactive, the
        /// result is Onscreen.
        /// </summary>
        public ActivityContentType DetectContentType()
        {
            _logger.LogInformation("Detecting ContentType");
            bool isInteractive = false;
            foreach (var pageRecord in MpsFolder.GetPages(_projectContext.RootProject, true))
            {
                var page = new Page(_mainWindowHost.MainWindow);
                try
                {
                    pageRecord.LoadPage(page);
                }
                catch (Exception)
                {
                    continue;
                }
                if (page.HasInteractiveActionScript(true))
                {
                    isInteractive = true;
                    break;
                }
            }

            var contentType = isInteractive ? ActivityContentType.Onscreen : ActivityContentType.Print;
            _logger.LogInformation("Detected ContentType: {ContentType}", contentType);
            return contentType;
        }

        public bool Rename(string newName)
        {
            _logger.LogInformation("Renaming project {oldName} to {newName}", _manager.RootProject.Name, newName);
            return _manager.RootProject.Rename(newName);
        }

        /// <summary>
        /// Any exception from the builder is logged and turns into a null result; the finally block
        /// logs elapsed time on both paths.
        /// </summary>
        public ActivityTreeNode GetActivityTree(bool includeThumbnails = true)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                return _activityTreeNodeBuilder.BuildTree(_projectContext.RootProject, false, includeThumbnails);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetActivityTreeNode error: {Message}", ex.Message);
                return null;
            }
            finally
            {
                sw.Stop();
                _logger.LogInformation("GetActivityTreeNode took: {total}", sw.Elapsed.TotalMilliseconds);
            }
        }

        public int ImportActivity(ActivityImportOptions options)
        {
            _logger.LogInformation("Import Activity for FromFileName: {FromFileName}, NewActivityName: {NewActivityName}, ToProjectId: {ToProjectId}",
                                       options.FromFileName,
                                       options.NewActivityName,
                                       options.ToProjectId);
            // After the import, SetContentType re-detects from all pages, so the stored content
            // type reflects the pages now present; ImportPage and RemoveProject do the same.
            var newPageId = _currentActivityScope.Resolve<IProjectImporter>().ImportActivity(options);
            SetContentType();
            return newPageId;
        }

        public void RemoveProject(int projectId)
        {
            _logger.LogInformation("Removing project {projectId}", projectId);
            _currentActivityScope.Resolve<IPageRecordService>().RemoveProject(projectId);
            SetContentType();
        }

        public int DuplicateProject(int projectId)
        {
            _logger.LogInformation("Duplicating project {projectId}", projectId);
            return _currentActivityScope.Resolve<IProjectRecordService>().DuplicateProject(projectId);
        }

        public bool RenameProject(int folderId, string newName)
        {
            _logger.LogInformation("Renaming project for folderId {folderId} to {newName}", folderId, newName);
            return _projectContext.GetProject(folderId).Rename(newName);
        }

        public int ImportPage(PageImportOptions options)
        {
            _logger.LogInformation("Importing page for NewPageName: {NewPageName}, FromPageId: {FromPageId}, ToProjectId: {ToProjectId}, NewPageName: {NewPageName}",
                options.NewPageName, 
                options.FromPageId, 
                options.ToProjectId, 
                options.NewPageName);

            var pageId = _currentActivityScope.Resolve<IProjectImporter>().ImportPage(options);
            SetContentType();
            return pageId;
        }

        /// <summary>
        /// Returns true when a page with this id was found, including when it was already current.
        /// Drawing is suspended with true while the page changes, and the input method and injected
        /// screen-model items are reloaded on every call.
        /// </summary>
        public bool OpenPage(int pageId)
        {
            _logger.LogInformation("Opening page {pageId}", pageId);
            try
            {
                //When suspended, don't kick off transition.  It should happen automatically when we resume
                using (_mainWindowHost.MainWindow.DoSuspendDrawing(true))
                {
                    var sw = new Stopwatch();
                    sw.Start();
                    var page = OpenPageInternal(pageId) != null;
                    sw.Stop();
                    _logger.LogInformation("OpenPage took: {total}", sw.Elapsed.TotalMilliseconds);
                    _mainWindowHost.ReloadInputMethod();
                    InputManagerFactory.Instance().ReloadInjectedScreenModelItems();
                    return page;
                }
            }
            catch (Exception ex)
            {
                //If exception is thrown when opening page, DoSuspendDrawing() is never exited, leaving
                //the drawingSurface disabled in this instance of RubiconXaml.
                //This hack will at least allow the app to continue running.
                while (_mainWindowHost.MainWindow.IsDrawingSuspended())
                {
                    _mainWindowHost.MainWindow.ResumeDrawing(true);
                }

                _logger.LogError("Error opening page: {ex}", ex);
                // The exception is rethrown after drawing is resumed and it is logged, so callers
                // still see the failure.
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Changes the window's page only when the open-page manager returns a page and it differs
        /// from the current one; in design mode that page is also added to the selection. The page
        /// is returned either way, and null when none was found.
        /// </summary>
        internal Page OpenPageInternal(int pageId)
        {
            _logger.LogInformation("Opening page internal: {pageId}", pageId);
            var page = _openPageManager.OpenPage(_mainWindowHost.MainWindow, pageId);
            if (page != null && page != _mainWindowHost.MainWindow.CurrentPage)
            {
                _mainWindowHost.MainWindow.ChangePage(page, false);
                if (_mainWindowHost.CurrentModeHandler is DesignMode dm)
                {
                    dm.SelectionAdd(page, false, true);
                }
            }

            return page;
        }

        /// <summary>
        /// Previous and next are found from the current page's id within the root project's page
        /// list, in the order GetPages returns.
        /// </summary>
        private MpsPage GetNextPage()
        {
            if (CurrentPage == null)
            {
                return null;
            }

            return GetNextPage(_projectContext.RootProject, CurrentPage.PageId);
        }

        private MpsPage GetNextPage(DataFolder folder, int pageId)
        {
            if (folder == null)
            {
                return null;
            }

            // SkipWhile drops pages before the current one and Skip(1) drops the current page
            // itself. With page ids 5, 8, 12: current 8 gives 12, current 12 gives null, and an id
            // not in the list consumes everything and gives null.
            return MpsFolder.GetPages(folder, true)
                .SkipWhile(page => page.RecordID != pageId)
                .Skip(1)
                .FirstOrDefault();
        }

        private MpsPage GetPreviousPage()
        {
            if (CurrentPage == null)
            {
                return null;
            }

            return GetPreviousPage(_projectContext.RootProject, CurrentPage.PageId);
        }

        private MpsPage GetPreviousPage(DataFolder folder, int pageId)
        {
            if (folder == null)
            {
                return null;
            }

            // TakeWhile keeps only pages before the current one and LastOrDefault picks the
            // nearest. With ids 5, 8, 12: current 8 gives 5 and current 5 gives null, but an id
            // not in the list keeps all three and gives 12.
            return MpsFolder.GetPages(folder, true)
                .TakeWhile(page => page.RecordID != pageId)
                .LastOrDefault();
        }

        /// <summary>
        /// Does nothing on the last page; otherwise goes through OpenPage, with its drawing
        /// suspension and input reload.
        /// </summary>
        public void NextPage()
        {
            var page = GetNextPage();
            if (page != null)
            {
                _logger.LogInformation("NextPage {recordId}", page.RecordID);
                OpenPage(page.RecordID);
            }
        }

        /// <summary>
        /// Both Has-checks rebuild the page list on every call.
        /// </summary>
        public bool HasNextPage()
        {
            return (GetNextPage() != null);
        }

        public void PreviousPage()
        {
            var page = GetPreviousPage();
            if (page != null)
            {
                _logger.LogInformation("PreviousPage {recordId}", page.RecordID);
                OpenPage(page.RecordID);
            }
        }

        public bool HasPreviousPage()
        {
            return (GetPreviousPage() != null);
        }

        /// <summary>
        /// Creates the page through the page-record service on the main window and opens it;
        /// returns null without opening anything when no page was created.
        /// </summary>
        public int? AddPage(string name, int width, int height)
        {
            _logger.LogInformation("Adding page {name}, width: {width}, height: {height}", name, width, height);
            var page = _currentActivityScope.Resolve<IPageRecordService>().AddPage(_mainWindowHost.MainWindow, name, width, height);
            if (page != null)
            {
                OpenPage(page.PageId);
            }

            return page?.PageId;
        }

        public void ClosePage()
        {
            _logger.LogInformation("Closing page");
            _mainWindowHost.MainWindow.PageClose(null);
        }

        public bool RemovePage(int pageId)
        {
            _logger.LogInformation("Removing page {pageId}", pageId);
            return _currentActivityScope.Resolve<IPageRecordService>().DeletePage(pageId);
        }

        public bool RenamePage(int pageId, string newName)
        {
            _logger.LogInformation("Renaming page {pageId} to {newName}", pageId, newName);
            var page = _projectContext.GetPage(pageId);
            if (page == null)
            {
                return false;
            }
            return page.Rename(newName);
        }

        public bool DuplicatePage(int pageId, string name)
        {
            _logger.LogInformation("Duplicating page {pageId}, name: {name}", pageId, name);
            var pageRecord = _currentActivityScope.Resolve<IPageRecordService>().DuplicatePage(_mainWindowHost.MainWindow, pageId, name);
            return (pageRecord != null);
        }

        /// <summary>
        /// Up and down differ only in the moveDown flag passed on; the target id is the page to be
        /// placed before or after.
        /// </summary>
        public bool MovePageUp(int pageId, int beforePageId)
        {
            _logger.LogInformation("Moving page up {pageId}, beforePageId: {beforePageId}", pageId, beforePageId);
            return MovePage(pageId, beforePageId, false);
        }

        public bool MovePageDown(int pageId, int afterPageId)
        {
            _logger.LogInformation("Moving page down {pageId}, afterPageId: {afterPageId}", pageId, afterPageId);
            return MovePage(pageId, afterPageId, true);
        }

        /// <summary>
        /// Both pages must exist, or false is returned with nothing changed. A page in another
        /// folder is first moved into the target's first parent, and the result is whatever
        /// SetOrderOf reports for ordering it beside the target.
        /// </summary>
        private bool MovePage(int pageId, int targetPageId, bool moveDown)
        {
            _logger.LogInformation("Moving page {pageId}, targetPageId: {targetPageId}, moveDown: {moveDown}", pageId, targetPageId, moveDown);
            var movingPage = _projectContext.GetPage(pageId);
            var targetPage = _projectContext.GetPage(targetPageId);
            if (movingPage == null || targetPage == null)
            {
                return false;
            }
            var oldFolder = movingPage.FirstParent;
            var newFolder = targetPage.FirstParent;
            if (oldFolder != newFolder)
            {
                movingPage.MoveTo(newFolder);
            }
            return newFolder.SetOrderOf(movingPage, targetPage, moveDown);
        }

        /// <summary>
        /// Moves the page into the folder and then orders it relative to the folder's FirstPage
        /// with moveDown false; false when either id does not resolve.
        /// </summary>
        public bool MovePageToFolder(int pageId, int folderId)
        {
            _logger.LogInformation("Moving page {pageId} to folder {folderId}", pageId, folderId);
            var page = _projectContext.GetPage(pageId);
            var folder = _projectContext.GetProject(folderId);
            if (page == null || folder == null)
            {
                return false;
            }
            page.MoveTo(folder);
            return folder.SetOrderOf(page, folder.FirstPage(), false);
        }

        public void SavePersistentState()
        {
            _logger.LogInformation("Saving persistent state");
            // Persistent variables are written only while the host is in Run mode; in other modes
            // this call only logs.
            if (_mainWindowHost.Mode == ApplicationMode.Run)
            {
                _projectContext.SaveAllPersistentVariables();
            }
        }

        // Generates a thumbnail for an open page that has unsaved changes
        public string PreviewThumbnailUrl(int pageId)
        {
            // Returns an empty string during an edit-in-place operation, when no open page with
            // this id is dirty, or when anything throws, so callers never see an exception from
            // here.
            _logger.LogInformation("Previewing Thumbnail Url {pageId}", pageId);
            try
            {
                // If we are in the middle of a drag operation, we have to bail out otherwise we get a crash without fail.
                // We also don't want to show the thumbnail during a drag anyway
                if (_mainWindowHost.CurrentModeHandler is DesignMode designMode && designMode.CurrentUIOp != null && designMode.CurrentUIOp.GetType() == typeof(UiEditInPlaceOp))
                {
                    return string.Empty;
                }
                // Only dirty open pages are rendered, so a clean or unopened page gives an empty
                // string.
                var page = _openPageManager.GetOpenPages().FirstOrDefault(p => p.IsDirty && p.PageId == pageId);
                if (page != null)
                {
                    var image = ThumbnailGeneratorFactory.Create().GenerateThumbnail(page, true);
                    return image.ToImageDataUrl();
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        // Load the properties from the current project record
        public ActivityProperties LoadProperties()
        {
            _logger.LogInformation("Loading properties");
            // Date properties are parsed only when non-empty and become null when invalid. A flag
            // is true when its value upper-cases to "TRUE", so "true" and "True" both count. Other
            // strings are copied as stored, and ContentType and Categories are parsed by the
            // helpers below.
            var Out = new ActivityProperties()
            {
                FileName = Path.GetFileName(_manager.FullPath),
                Target = _manager.RootProject.Properties[ContentPropertyList.Type.Target],
                CreatedAt = (_manager.RootProject.Properties[ContentPropertyList.Type.CreatedAt].Length > 0 ? TryConvertDateTime(_manager.RootProject.Properties[ContentPropertyList.Type.CreatedAt]) : null),
                CreatedBy = _manager.RootProject.Properties[ContentPropertyList.Type.CreatedBy],
                CreatedWith = _manager.RootProject.Properties[ContentPropertyList.Type.CreatedWith],
                ModifiedAt = (_manager.RootProject.Properties[ContentPropertyList.Type.ModifiedAt].Length > 0 ? TryConvertDateTime(_manager.RootProject.Properties[ContentPropertyList.Type.ModifiedAt]) : null),
                ModifiedWith = _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedWith],
                Description = _manager.RootProject.Properties[ContentPropertyList.Type.Description],
                DeveloperKey = _manager.RootProject.Properties[ContentPropertyList.Type.DeveloperKey],
                Tags = _manager.RootProject.Properties[ContentPropertyList.Type.Tags],
                ProjectFileType = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectFileType],
                ProjectOpenAction = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenAction],
                ProjectOpenActionWhen = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenActionWhen],
                ProjectOpenPage = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenPage],
                HelpText = _manager.RootProject.Properties[ContentPropertyList.Type.HelpText],
                ProjectOwner = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOwner],
                ProjectSku = _manager.RootProject.Properties[ContentPropertyList.Type.ProjectSku],
                Version = _manager.RootProject.Properties[ContentPropertyList.Type.Version],
                FromVersion = _manager.RootProject.Properties[ContentPropertyList.Type.FromVersion],
                FromFile = _manager.RootProject.Properties[ContentPropertyList.Type.FromFile],
                NonAccessible = _manager.RootProject.Properties[ContentPropertyList.Type.NonAccessible].ToUpper() == "TRUE" ? true : false,
                ContentVersion = _manager.RootProject.Properties[ContentPropertyList.Type.ContentVersion],
                ProductId = _manager.RootProject.Properties[ContentPropertyList.Type.ProductId],
                HasCompletion = _manager.RootProject.Properties[ContentPropertyList.Type.HasCompletion].ToUpper() == "TRUE" ? true: false,
                HasScore = _manager.RootProject.Properties[ContentPropertyList.Type.HasScore].ToUpper() == "TRUE" ? true : false,
                HasPerfEvents = _manager.RootProject.Properties[ContentPropertyList.Type.HasPerfEvents].ToUpper() == "TRUE" ? true : false,
                EmbedSymbols = _manager.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols].ToUpper() == "TRUE" ? true : false,
                SmallPageThumbnails = _manager.RootProject.Properties[ContentPropertyList.Type.SmallPageThumbnails].ToUpper() == "TRUE" ? true : false,
                ThumbnailUrl = _manager.RootProject.LoadThumbnailRaw().ToImageDataUrl(),
                ContentType = DetermineActivityContentType(_manager.RootProject.Properties[ContentPropertyList.Type.ContentType]),
                Categories = GetCategories(_manager.RootProject.Properties[ContentPropertyList.Type.Categories])
            };

            // Set separately from the thumbnail data, so HasThumbnail follows the root project's
            // own check.
            Out.HasThumbnail = _manager.RootProject.HasThumbnail();

            return Out;
        }

        // Save the current ProjectProperties to the current project record
        public void SaveProperties(ActivityProperties activityProperties)
        {
            _logger.LogInformation("Saving properties");
            // A null string property leaves the stored value as it is, so callers can send only
            // the fields they want changed.
            if (activityProperties.Target != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Target] = activityProperties.Target;
            }
            if (activityProperties.CreatedAt != null)
            {
                // Dates are written with the invariant culture, matching the invariant parse in
                // TryConvertDateTime on load.
                _manager.RootProject.Properties[ContentPropertyList.Type.CreatedAt] = activityProperties.CreatedAt.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (activityProperties.CreatedBy != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.CreatedBy] = activityProperties.CreatedBy;
            }
            if (activityProperties.CreatedWith != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.CreatedWith] = activityProperties.CreatedWith;
            }
            if (activityProperties.ModifiedAt != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedAt] = activityProperties.ModifiedAt.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (activityProperties.ModifiedWith != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ModifiedWith] = activityProperties.ModifiedWith;
            }
            if (activityProperties.Description != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Description] = activityProperties.Description;
            }
            if (activityProperties.DeveloperKey != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.DeveloperKey] = activityProperties.DeveloperKey;
            }
            if (activityProperties.Tags != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Tags] = activityProperties.Tags;
            }
            if (activityProperties.ProjectFileType != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectFileType] = activityProperties.ProjectFileType;
            }
            if (activityProperties.ProjectOpenAction != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenAction] = activityProperties.ProjectOpenAction;
            }
            if (activityProperties.ProjectOpenActionWhen != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenActionWhen] = activityProperties.ProjectOpenActionWhen;
            }
            if (activityProperties.ProjectOpenPage != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOpenPage] = activityProperties.ProjectOpenPage;
            }
            if (activityProperties.HelpText != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HelpText] = activityProperties.HelpText;
            }
            if (activityProperties.ProjectOwner != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectOwner] = activityProperties.ProjectOwner;
            }
            if (activityProperties.ProjectSku != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProjectSku] = activityProperties.ProjectSku;
            }
            if (activityProperties.Version != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.Version] = activityProperties.Version;
            }
            if (activityProperties.FromVersion != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.FromVersion] = activityProperties.FromVersion;
            }
            if (activityProperties.FromFile != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.FromFile] = activityProperties.FromFile;
            }
            // Flags are always written, as "True" or "False", which LoadProperties reads back
            // through its upper-case comparison.
            if (activityProperties.NonAccessible)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.NonAccessible] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.NonAccessible] = "False";
            }
            if (activityProperties.ContentVersion != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ContentVersion] = activityProperties.ContentVersion;
            }
            if (activityProperties.ProductId != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProductId] = activityProperties.ProductId;
            }
            if (activityProperties.ProductUrl != null)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.ProductUrl] = activityProperties.ProductUrl;
            }
            if (activityProperties.HasCompletion)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasCompletion] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasCompletion] = "False";
            }
            if (activityProperties.HasScore)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasScore] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasScore] = "False";
            }
            if (activityProperties.HasPerfEvents)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasPerfEvents] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.HasPerfEvents] = "False";
            }
            if (activityProperties.EmbedSymbols)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.EmbedSymbols] = "False";
            }
            if (activityProperties.SmallPageThumbnails)
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.SmallPageThumbnails] = "True";
            }
            else
            {
                _manager.RootProject.Properties[ContentPropertyList.Type.SmallPageThumbnails] = "False";
            }
            // Only the "data:image/png;base64," prefix is stripped before decoding; any other
            // data-URL prefix stays in the string, and Convert.FromBase64String throws
            // FormatException on it. Without HasThumbnail or a URL, the stored thumbnail is
            // cleared.
            if (activityProperties.HasThumbnail && activityProperties.ThumbnailUrl != null)
            {
                var thumbnailBytes = Convert.FromBase64String(activityProperties.ThumbnailUrl.Replace("data:image/png;base64,", ""));
                _manager.RootProject.SaveThumbnail(thumbnailBytes);
            }
            else
            {
                _manager.RootProject.ClearThumbnail();
            }

            // One Save at the end writes all the property changes together.
            _manager.RootProject.Save();
        }

        /// <summary>
        /// Case-sensitive exact match: "onscreen", an empty string or null all fall to NotSet.
        /// </summary>
        private ActivityContentType DetermineActivityContentType(string contentTypeString)
        {
            switch (contentTypeString)
            {
                case "Onscreen":
                    return ActivityContentType.Onscreen;
                case "Print":
                    return ActivityContentType.Print;
                default:
                    return ActivityContentType.NotSet;
            }
        }

        /// <summary>
        /// Splits on commas; an item with a backslash is split at its first backslash into category
        /// and subcategory, and the remainder keeps any later backslashes. For example
        /// "Math\Algebra\Linear,Science" gives {Math, Algebra\Linear} and {Science}. Items are not
        /// trimmed, and an empty string yields one category with an empty name.
        /// </summary>
        private List<ActivityCategory> GetCategories(string categoryString)
        {
            var Out = new List<ActivityCategory>();
            var categoryList = categoryString.Split(',');
            foreach (var category in categoryList)
            {
                var main = string.Empty;
                var sub = string.Empty;
                if (category.Contains("\\"))
                {
                    main = category.Split('\\')[0];
                    sub = category.Substring(main.Length + 1);
                    Out.Add(new ActivityCategory { Category = main, SubCategory = sub });
                }
                else
                {
                    Out.Add(new ActivityCategory { Category = category });
                }
            }
            return Out;
        }

        /// <summary>
        /// Completes at once when no window exists; otherwise awaits the window's ExitApplication,
        /// passing the confirm flag and false.
        /// </summary>
        public async Task ExitRunMode(bool confirm)
        {
            _logger.LogInformation("Exiting run mode {confirm}", confirm);
            var mainWindow = _mainWindowHost?.MainWindow;
            if (mainWindow == null)
            {
                return;
            }
            await mainWindow.ExitApplication(confirm, false);
        }

        /// <summary>
        /// Any parse failure, including a null string, becomes null rather than an exception.
        /// </summary>
        private DateTime? TryConvertDateTime(string dateTimeStr)
        {
            try
            {
                return Convert.ToDateTime(dateTimeStr, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        private void OnMainWindowCreated()
        {
            _mainWindowHost.MainWindow.PostPageChanged += MainWindow_PostPageChanged;
        }

        /// <summary>
        /// The page argument is not passed on; subscribers only learn that the page changed.
        /// </summary>
        private void MainWindow_PostPageChanged(Page page)
        {
            PageChange?.Invoke();
        }

        private void AppUI_OnExitApp(bool alwaysExit)
        {
            ExitRequest?.Invoke(alwaysExit ? ExitRequestType.ExitAppAlwaysExit : ExitRequestType.ExitApp);
        }

        private void AppUI_OnTryExitRun()
        {
            ExitRequest?.Invoke(ExitRequestType.TryExitRun);
        }

        private void AppUI_OnDragDrop(bool isPending)
        {
            DragDrop?.Invoke(isPending);
        }

        /// <summary>
        /// The page record is captured before Shutdown, so the ActivityClose event raised in Run
        /// mode gets the page that was showing. Every access is null-conditional, so this is
        /// harmless when no window exists.
        /// </summary>
        private void ShutdownMainWindow()
        {
            var previousPageRecord = _mainWindowHost?.MainWindow?.CurrentPage?.PageRecord;
            _mainWindowHost?.MainWindow?.Shutdown();
            if (_mainWindowHost?.Mode == ApplicationMode.Run)
            {
                _mainWindowHost?.MainWindow?.ExecuteProjectEvent(ScriptEventType.ActivityClose, previousPageRecord);
            }
        }

        /// <summary>
        /// Order matters: the shared input manager is detached first, then the window is removed,
        /// the drawing surface disposed and the window shut down before the host and the scope,
        /// whose disposal stops the project context. The finally block closes the manager even when
        /// an earlier step throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                InputManagerFactory.Instance().InputInterface = null;
                _appMngr.AppUI.OpenWindows.Remove(_mainWindowHost);
                _drawingSurfaceInterface?.Dispose();
                ShutdownMainWindow();
                _mainWindowHost?.Dispose();
                _currentActivityScope?.Dispose();
                _drawingSurfaceInterface = null;
                _projectContext = null;
                _mainWindowHost = null;
                _appMngr.AppUI.OnTryExitRun -= AppUI_OnTryExitRun;
                _appMngr.AppUI.OnExitApp -= AppUI_OnExitApp;
                _appMngr.AppUI.OnDragDrop -= AppUI_OnDragDrop;
                _appMngr.AppUI.CurrentWindow = null;
                _activityConverterInterface?.Dispose();
            }
            finally
            {
                _manager?.Close();
            }
        }
    }
}
