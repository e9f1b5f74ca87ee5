/*
 * Runs project scripts and resolves the names they use against a tree of project folders and
 * pages. Script text is compiled to AST nodes by a single AseEvaluator. Execute starts one
 * MpsExecContext per event queue and registers it through the base context list with CanAdd,
 * PreAdd and PostAdd. Macro and variable lookups are made against a "current folder" chosen by
 * GetCurFolder: first a folder set by Evaluate, then the page of the running exec context, then
 * the page last given to SetCurrentPage. A bounded history of visited page ids supports back and
 * forward navigation, and a lock guards macro and variable access.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PelteMex.Core;
using PelteMex.AseCore.Engine;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseActionCommon;
using PelteMex.Atom;
using DataManager;
using PelteMex.AseAtom;
using PelteMex.AppManager;

namespace ProjectSys
{
    /// <summary>
    /// AseContext (실행 환경) 파생 Project Context
    /// </summary>
    public class MpsContext : AseContextList, IAseMacroStore, IAseVariableStore
    {
        /// <summary>
        /// History entry holding a page's record id and name rather than the page itself; PageBack
        /// and PageForward look the record up again by this id.
        /// </summary>
        public class PageStackItem : HistoryStackItem
        {
            int _pageId;
            public int PageId { get { return _pageId; } }
            private PageStackItem() { }
            public PageStackItem(MpsPage page)
            {
                _pageId = page.RecordID;
                this.Name = page.Name;
            }
        }

        /// <summary>
        /// Execution context for one run; macro lookups go to the owner through MacroStore, and
        /// variable calls are forwarded to the owner together with this run's own current page.
        /// </summary>
        public class MpsExecContext : AtomContext, IAseMacroStore, IAseVariableStore
        {
            MpsContext _owner;
            MpsPage    _currentPage;
            public override IAseMacroStore MacroStore {get{ return _owner;}}
            public MpsPage                 CurrentPage {get { return _currentPage; }}
            public MpsContext              Owner { get {return _owner;}}

            private MpsExecContext() : base(null, null, null) { }
            /// <summary>
            /// Shares the owner's evaluator and makes the owner the shared variable store, so
            /// variable resolution in the run goes through the owner's folder logic.
            /// </summary>
            public MpsExecContext(MpsContext mpsContext, AseEngine engine, PelteMex.Atom.MainWindow mainWin) : base(engine, mpsContext.Evaluator, mainWin)
            {
                _owner = mpsContext;
                this.SharedVariableStore = _owner;
            }
            /// <summary>
            /// Copy constructor used by MpsDebuggerContext, keeping the same owner and current page
            /// as the context being copied.
            /// </summary>
            protected MpsExecContext(MpsExecContext other) : base(other)
            {
                _owner = other._owner;
                _currentPage = other._currentPage;
            }

            /// <summary>
            /// After the base setup, takes the page of the object the run belongs to; if no page
            /// can be found, the previously held page is kept.
            /// </summary>
            protected override void PreExec(EventObjectSetting[] settings, bool doSuspend)
            {
                base.PreExec(settings, doSuspend);

                AtomRef rootRef = this.ThisObject;
                if (rootRef != null && rootRef._atom != null)
                {
                    Page page = rootRef._atom.PageOf();
                    if (page != null)
                        _currentPage = page.PageRecord;
                }

                // div 에서 getPageName 등으로 현재 페이지 경로를 갖기 위해 페이지 지정.
                if (_currentPage != null)
                    _owner.SetCurrentPage(_currentPage);
            }

            /// <summary>
            /// Looks up the macro in this run's current page; when that page is null the owner
            /// returns false and both out values are null.
            /// </summary>
            public bool GetMacro(string name, out AstNode execNode, out AseParamInfo[] paramArray)
            {
                return _owner.GetMacro(_currentPage, name, out execNode, out paramArray);
            }

            public AseVarRef GetVariable(string varName)
            {
                return _owner.GetVariable(_currentPage, varName);
            }

            /// <summary>
            /// Unlike the other forwarders this passes no page, so the owner lists variables of its
            /// own current folder.
            /// </summary>
            public IEnumerable<AseVarRef> GetVariablesEnumerator()
            {
                return _owner.GetVariablesEnumerator();
            }

            public IAseVariableStore SetVariable(string varName, AseVariable var)
            {
                return _owner.SetVariable(_currentPage, varName, var);
            }
        }

        /// <summary>
        /// Copies an existing exec context so an expression typed in the debugger sees the same
        /// owner and page as the paused run.
        /// </summary>
        public class MpsDebuggerContext : MpsExecContext
        {
            public MpsDebuggerContext(MpsExecContext evalContext) : base(evalContext) {}
        }
        
        MpsManager              _projectMngr;
        AseEvaluator            _evaluator;
        HistoryStack            _pageHistoryStack;
        PelteMex.Atom.MainWindow _mainWin;
        MpsFolder               _currentFolder;
        MpsPage                 _currentPage;

        public MpsRootProject         RootProject {get { return _projectMngr.RootProject; }}
        public MpsMediaCacheManager   MediaManager {get { return _projectMngr.MediaManager; }}
        public PelteMex.Atom.MainWindow MainWindow {get { return _mainWin;} set {_mainWin = value;}}
        public AseEvaluator              Evaluator {get { return _evaluator; }}

        /// <summary>
        /// Maximum number of entries kept by the page history stack.
        /// </summary>
        private const int PAGE_HISTORY_SIZE = 50;

        /// <summary>
        /// Lock object for the folder macro and variable helpers and the variable enumerator; page
        /// navigation and history calls do not take it.
        /// </summary>
        private object _syncObj = new object();

        /// <summary>
        /// Leaves the project manager unset; the public constructor chains here and then assigns
        /// it.
        /// </summary>
        private MpsContext(AseEngine engine, PelteMex.Atom.MainWindow mainWin) : base(engine)
        {
            _mainWin = mainWin;
            _evaluator = new AseEvaluator();

            _pageHistoryStack = new HistoryStack(PAGE_HISTORY_SIZE);
        }
        public MpsContext(MpsManager projectMngr, AseEngine engine, PelteMex.Atom.MainWindow mainWin) : this(engine, mainWin)
        {
            _projectMngr = projectMngr;
        }

        /// <summary>
        /// Picks Exclusive if any queued event asks for it, otherwise Concurrent; for events of
        /// types Concurrent, Exclusive, Concurrent the loop stops at the second with Exclusive, and
        /// an empty queue stays Concurrent. A null queue or a refusal from CanAdd or PreAdd returns
        /// Error before anything runs.
        /// </summary>
        public AseUpdateResult Execute(List<EventQueueItem> eventQueue)
        {
            if (eventQueue == null)
                return AseUpdateResult.Error;

            AseInterruptType execInterruptType = AseInterruptType.Concurrent;
            foreach (EventQueueItem evtItem in eventQueue)
            {
                if (evtItem.Event.GetExecInterruptType() == AseInterruptType.Exclusive)
                {
                    execInterruptType = AseInterruptType.Exclusive;
                    break;
                }
            }

            if (!CanAdd(execInterruptType))
                return AseUpdateResult.Error;

            MpsExecContext newExecContext = new MpsExecContext(this, _engine, _mainWin);
            // Clears any folder left by Evaluate so that lookups during this run fall back to the
            // run's own page.
            _currentFolder = null;

            AseContext curExecContext;
            if (!PreAdd(newExecContext, execInterruptType, out curExecContext))
                return AseUpdateResult.Error;

            MpsExecContext mpsExecContext = (MpsExecContext)newExecContext;
            // PostAdd receives the context that was current before this one along with the run's
            // result.
            return PostAdd(curExecContext, newExecContext, mpsExecContext.Execute(eventQueue, execInterruptType));
        }

        /// <summary>
        /// Wraps a single event and its settings into a one-item queue.
        /// </summary>
        public AseUpdateResult Execute(ScriptEvent atomEvent, EventObjectSetting[] settings)
        {
            return Execute(new List<EventQueueItem>{ new EventQueueItem(atomEvent, settings) } );
        }

        /// <summary>
        /// Compiles the event against this context and returns null when there is no event or
        /// compiling yields no node. The given folder becomes the lookup folder and stays set after
        /// the call until the next Execute or Evaluate replaces it; the new context is not
        /// registered through PreAdd.
        /// </summary>
        public object Evaluate(ScriptEvent atomEvent, MpsFolder currentFolder, params EventObjectSetting[] settings)
        {
            AstNode node = (atomEvent == null) ? null : atomEvent.Compile(this);
            if (node == null)
                return null;

            _currentFolder = currentFolder;
            MpsExecContext newExecContext = new MpsExecContext(this, _engine, _mainWin);
            return newExecContext.Evaluate(this, node, settings);
        }

        /// <summary>
        /// Same as the event overload but compiles the text as an expression.
        /// </summary>
        public object Evaluate(string script, MpsFolder currentFolder, params EventObjectSetting[] settings)
        {
            AstNode node = CompileExpression(script);
            if (node == null)
                return null;

            _currentFolder = currentFolder;
            MpsExecContext newExecContext = new MpsExecContext(this, _engine, _mainWin);
            return newExecContext.Evaluate(this, node, settings);
        }

        /// <summary>
        /// Evaluates in a copy of an existing run without touching the stored folder, so names
        /// resolve against the copied run's page.
        /// </summary>
        public object Evaluate(string script, MpsExecContext evalContext)
        {
            AstNode node = CompileExpression(script);
            if (node == null)
                return null;

            MpsDebuggerContext newExecContext = new MpsDebuggerContext(evalContext);
            return newExecContext.Evaluate(this, node);
        }

        /// <summary>
        /// Whole scripts and single expressions are compiled by different evaluator entry points.
        /// </summary>
        public AstNode CompileScript(string script)
        {
            return _evaluator.EvaluateScript(script);
        }

        public AstNode CompileExpression(string expression)
        {
            return _evaluator.EvaluateExpression(expression);
        }

        public void IncrementScriptReferences(string script, string refPath)
        {
            IncrementScriptReferences(this.MediaManager, this.Engine, CompileScript(script), refPath);
        }

        public void IncrementScriptReferences(AstNode node, string refPath)
        {
            IncrementScriptReferences(this.MediaManager, this.Engine, node, refPath);
        }

        /// <summary>
        /// Walks an AST recursively and registers a media reference for each string literal passed
        /// to a function parameter typed as image, audio or video. A leaf or null node returns at
        /// once, and a function call not found in the function table by name and argument count
        /// ends the walk for its whole subtree.
        /// </summary>
        public static void IncrementScriptReferences(MpsMediaCacheManager mngr, AseEngine engine, AstNode node, string baseRefPath)
        {
            if (mngr == null || engine == null || node == null || node.NumChildren <= 0)
                return;

            AseFunctionInfo funcInfo = null;
            // A node typed Function that is not an AstFunction is treated as a plain node, so its
            // children are still walked but no literals are registered.
            bool isFunction = (node.Type == AstType.Function);
            if (isFunction)
            {
                AstFunction funcNode = node as AstFunction;
                if (funcNode == null)
                    isFunction = false;
                else
                {
                    funcInfo = engine.FunctionTable.FindFunction(funcNode.NodeString, funcNode.NumChildren);
                    if (funcInfo == null)
                        return;
                }
            }

            int i = 0;
            int offset = 0;
            // Context functions have one leading declared parameter that has no script argument,
            // so argument i maps to parameter i + 1.
            if (funcInfo != null && funcInfo.IsContextFunc)
                ++offset;

            for (AstNode childNode = node.Children.First;
                 childNode != null;
                 childNode = childNode.Next, ++i)
            {
                if (isFunction && childNode.Type == AstType.Literal && ((AstLiteral)childNode).LiteralType == AstLiteralType.String)
                {
                    int paramIndex = i + offset;
                    // Once there are more arguments than declared parameters the loop exits, so
                    // the remaining children are not walked either.
                    if (paramIndex >= funcInfo.Params.Length)
                        break;

                    ActionParam param = funcInfo.Params[paramIndex].Attribute;
                    if (param != null)
                    {
                        switch(param.ParamType)
                        {
                        case ActionParamType.Symbol:        // 이미지 파일
                        case ActionParamType.AudioFile:     // 오디오 파일
                        case ActionParamType.VideoFile:     // 비디오 파일
                            // The reference key is the base path followed by a fixed X0 and Y0
                            // part; for base "Page1" it becomes "Page1\X0\Y0".
                            mngr.AddReference(childNode.NodeString, baseRefPath + "\\X" + 0 + "\\Y" + 0);
                            break;
                        }
                    }
                }

                // Recursing into every child finds nested calls used as arguments of this call.
                IncrementScriptReferences(mngr, engine, childNode, baseRefPath);
            }
        }

        /// <summary>
        /// Last fallback for GetCurFolder; PreExec of each run also sets it to the run's page.
        /// </summary>
        public void SetCurrentPage(MpsPage page)
        {
            _currentPage = page;
        }

        public void ClearPagehistory()
        {
            _pageHistoryStack.Clear();
        }

        /// <summary>
        /// Null pages are not recorded.
        /// </summary>
        public void PushPage(MpsPage page)
        {
            if (page != null)
                _pageHistoryStack.Add(new PageStackItem(page));
        }

        /// <summary>
        /// Moves the history cursor back and resolves the entry's id; returns null when there is
        /// nothing to go back to, and also when the record found is not an MpsPage.
        /// </summary>
        public MpsPage PageBack()
        {
            if (!_pageHistoryStack.CanGoBack())
                return null;

            _pageHistoryStack.Back();

            return _projectMngr.GetRecord(((PageStackItem)_pageHistoryStack.CurrentItem).PageId) as MpsPage;
        }

        /// <summary>
        /// Same as PageBack in the forward direction.
        /// </summary>
        public MpsPage PageForward()
        {
            if (!_pageHistoryStack.CanGoForward())
                return null;

            _pageHistoryStack.Forward();

            return _projectMngr.GetRecord(((PageStackItem)_pageHistoryStack.CurrentItem).PageId) as MpsPage;
        }

        public bool HasPageForward()
        {
            return _pageHistoryStack.CanGoForward();
        }

        public bool HasPageBack()
        {
            return _pageHistoryStack.CanGoBack();
        }

        public HistoryStackItem[] GetForwardPages()
        {
            return _pageHistoryStack.ForwardItemList();
        }

        public HistoryStackItem[] GetBackPages()
        {
            return _pageHistoryStack.BackItemList();
        }

        /// <summary>
        /// Sibling navigation needs the current folder to be a page; a plain folder or none gives
        /// null.
        /// </summary>
        public MpsPage PageNext()
        {
            MpsPage curPage = GetCurFolder() as MpsPage;
            if (curPage == null)
                return null;

            return curPage.NextPage();
        }

        public MpsPage PagePrevious()
        {
            MpsPage curPage = GetCurFolder() as MpsPage;
            if (curPage == null)
                return null;

            return curPage.PrevPage();
        }

        public MpsPage PageFirst()
        {
            MpsPage curPage = GetCurFolder() as MpsPage;
            if (curPage == null)
                return null;

            return curPage.FirstPage();
        }

        public MpsPage PageLast()
        {
            MpsPage curPage = GetCurFolder() as MpsPage;
            if (curPage == null)
                return null;

            return curPage.LastPage();
        }

        /// <summary>
        /// Resolves the path from the current folder, unlike GetPage(string), which starts from the
        /// root project.
        /// </summary>
        public MpsPage GetPageRelative(string pagePath)
        {
            MpsFolder curFolder = GetCurFolder();
            if (curFolder == null)
                return null;

            return curFolder.GetRelativePage(pagePath);
        }

        /// <summary>
        /// Returns null both for an unknown id and for a record that is not a page.
        /// </summary>
        public MpsPage GetPage(int pageId)
        {
            DataRecord record = _projectMngr.GetRecord(pageId);
            if (record == null)
                return null;

            return record as MpsPage;
        }

        public MpsPage GetPage(string pagePath)
        {
            return _projectMngr.RootProject.GetRecordRelative(pagePath) as MpsPage;
        }

        /// <summary>
        /// Returns -1 when the path does not resolve to a page.
        /// </summary>
        public int GetPageID(string pagePath)
        {
            MpsPage page = GetPage(pagePath);
            if (page == null)
                return -1;

            return page.RecordID;
        }

        /// <summary>
        /// Works for any record id, not only pages.
        /// </summary>
        public string GetPagePath(int pageId)
        {
            DataRecord record = _projectMngr.GetRecord(pageId);
            if (record == null)
                return null;

            return record.GetFullPathName();
        }

        public MpsProject GetProject(int projectId)
        {
            DataRecord record = _projectMngr.GetRecord(projectId);
            if (record == null)
                return null;

            return record as MpsProject;
        }

        public MpsProject GetProject(string projectPath)
        {
            return _projectMngr.RootProject.GetRecordRelative(projectPath) as MpsProject;
        }

        /// <summary>
        /// Relative to the current folder; GetProject(string) resolves from the root instead.
        /// </summary>
        public MpsProject GetProjectRelative(string projectPath)
        {
            MpsFolder curFolder = GetCurFolder();
            if (curFolder == null)
                return null;

            return curFolder.GetRelativeProject(projectPath);
        }

        public MpsFolder GetFolderRelative(string path)
        {
            MpsFolder curFolder = GetCurFolder();
            if (curFolder == null)
                return null;

            return curFolder.GetRelativeFolder(path);
        }

        /// <summary>
        /// Store interface entry that resolves against whatever GetCurFolder returns at call time.
        /// </summary>
        public bool GetMacro(string name, out AstNode execNode, out AseParamInfo[] paramArray)
        {
            return GetMacro(GetCurFolder(), name, out execNode, out paramArray);
        }

        public AseVarRef GetVariable(string varName)
        {
            return GetVariable(GetCurFolder(), varName);
        }

        /// <summary>
        /// Backslashes are turned into slashes before splitting. A name with no directory part is
        /// looked up in the current folder; otherwise, for "sub/x", the directory part is resolved
        /// relative to the current folder and "x" is looked up there.
        /// </summary>
        public AseVarRef GetVariableRelative(string varName)
        {
            if (String.IsNullOrEmpty(varName))
                return null;

            string newPath = varName.Replace("\\", "/");

            String dirPath = Path.GetDirectoryName(newPath);
            if (String.IsNullOrEmpty(dirPath)) // 현재 폴더에 있는 변수 참조
                return GetVariable(varName);

            // 상대 경로에서 참조
            MpsFolder curFolder = GetFolderRelative(dirPath);
            if (curFolder == null)
                return null;

            string localName = Path.GetFileName(newPath);
            return GetVariable(curFolder, localName);
        }

        /// <summary>
        /// Creates the variable in the current folder's store when no shared variable of that name
        /// is found.
        /// </summary>
        public IAseVariableStore SetVariable(string varName, AseVariable var)
        {
            return SetVariable(GetCurFolder(), varName, var);
        }

        /// <summary>
        /// Only updates a variable that already exists; a missing variable or unresolved folder
        /// returns false without creating anything.
        /// </summary>
        public bool SetVariableRelative(string varName, object value)
        {
            if (String.IsNullOrEmpty(varName))
                return false;

            MpsFolder curFolder = null;

            string newPath = varName.Replace("\\", "/");

            String dirPath = Path.GetDirectoryName(newPath);
            if (String.IsNullOrEmpty(dirPath)) // 현재 폴더에 있는 변수를 설정
                curFolder = GetCurFolder();
            else
                curFolder = GetFolderRelative(dirPath);
            
            if (curFolder == null)
                return false;

            string localName = Path.GetFileName(newPath);
            return SetVariableValue(curFolder, localName, value);
        }

        /// <summary>
        /// Sets the stored initial value, with the same path splitting as SetVariableRelative.
        /// </summary>
        public bool SetVariableInitRelative(string varName, object value)
        {
            if (String.IsNullOrEmpty(varName))
                return false;

            MpsFolder curFolder = null;

            string newPath = varName.Replace("\\", "/");

            String dirPath = Path.GetDirectoryName(newPath);
            if (String.IsNullOrEmpty(dirPath)) // 현재 폴더에 있는 변수를 설정
                curFolder = GetCurFolder();
            else
                curFolder = GetFolderRelative(dirPath);

            if (curFolder == null)
                return false;

            string localName = Path.GetFileName(newPath);
            return SetVariableInitValue(curFolder, localName, value);
        }

        /// <summary>
        /// The folder is chosen before taking the lock; returns null when there is no current
        /// folder.
        /// </summary>
        public IEnumerable<AseVarRef> GetVariablesEnumerator()
        {
            MpsFolder folder = GetCurFolder();
            lock(_syncObj)
            {
                if (folder == null)
                    return null;

                return folder.GetSharedVariablesEnumerator();
            }
        }

        /// <summary>
        /// Delegates to the root project and does nothing when there is none.
        /// </summary>
        public void ResetAllVariables(bool resetSavedVars)
        {
            MpsProject prj = _projectMngr.RootProject;
            if (prj != null)
                prj.ResetAllVariables(resetSavedVars);
        }

        public void ResetAllVariables(MpsUserDataStore userData, bool resetSavedVars)
        {
            MpsProject prj = _projectMngr.RootProject;
            if (prj != null)
                prj.ResetAllVariables(userData, resetSavedVars);
        }

        public void SaveAllPersistentVariables()
        {
            MpsProject prj = _projectMngr.RootProject;
            if (prj != null)
                prj.SaveAllPersistentVariables();
        }

        /// <summary>
        /// Priority order: folder set by Evaluate, then the current run's page, then the page from
        /// SetCurrentPage, which may be null.
        /// </summary>
        private MpsFolder GetCurFolder()
        {
            if (_currentFolder != null)
                return _currentFolder;

            MpsExecContext execContext = CurExecContext as MpsExecContext;
            if (execContext != null)
            {
                MpsPage page = execContext.CurrentPage;
                if (page != null)
                    return page;
            }

            return _currentPage;
        }

        /// <summary>
        /// Compiles the macro body with the shared evaluator on every lookup. The out values are
        /// nulled first so every false return leaves them null.
        /// </summary>
        private bool GetMacro(MpsFolder folder, string name, out AstNode execNode, out AseParamInfo[] paramArray)
        {
            lock(_syncObj)
            {
                execNode = null;
                paramArray = null;

                if (folder == null)
                    return false;

                MpsMacro macro = folder.GetMacro(name);
                if (macro == null)
                    return false;

                execNode = macro.Compile(_evaluator);
                paramArray = macro.Params;

                return true;
            }
        }

        private AseVarRef GetVariable(MpsFolder folder, string varName)
        {
            lock(_syncObj)
            {
                if (folder == null || String.IsNullOrEmpty(varName))
                    return null;

                IAseVariableStore varStore = null;
                // Only the reference is returned; the store that holds it is discarded here.
                AseVarRef varRef = folder.GetSharedVariable(varName, out varStore);
                return varRef;
            }
        }
        /// <summary>
        /// An existing shared variable is updated in place and the store holding it is returned;
        /// otherwise a new entry goes into this folder's own store.
        /// </summary>
        private IAseVariableStore SetVariable(MpsFolder folder, string varName, AseVariable var)
        {
            lock (_syncObj)
            {
                if (folder == null || String.IsNullOrEmpty(varName))
                    return null;

                IAseVariableStore varStore = null;
                AseVarRef varRef = folder.GetSharedVariable(varName, out varStore);
                if (varRef != null)
                {
                    varRef.SetValue(var);
                    return varStore;
                }

                folder.VariableStore.SetVariable(varName, var);

                return folder.VariableStore;
            }
        }

        /// <summary>
        /// Returns false when no shared variable of that name is found; nothing is created.
        /// </summary>
        private bool SetVariableValue(MpsFolder folder, string varName, object value)
        {
            lock (_syncObj)
            {
                if (folder == null || String.IsNullOrEmpty(varName))
                    return false;

                IAseVariableStore varStore = null;
                AseVarRef varRef = folder.GetSharedVariable(varName, out varStore);
                if (varRef == null)
                    return false;

                varRef.SetValue(value);

                return true;
            }
        }

        /// <summary>
        /// Plain values are wrapped in AseSingleVar so the store always receives an AseVariable; an
        /// AseVariable passed in is stored as is.
        /// </summary>
        private bool SetVariableInitValue(MpsFolder folder, string varName, object value)
        {
            lock (_syncObj)
            {
                if (folder == null || String.IsNullOrEmpty(varName))
                    return false;

                AseVariable var = (value as AseVariable);
                if (var == null)
                    var = new AseSingleVar(value);

                folder.VariableStore.SetInitialValue(varName, var);

                return true;
            }
        }
    }
}
