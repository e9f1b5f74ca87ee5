using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Compiler;
using PelteMex.Core;

namespace PelteMex.AseCore.Engine
{
    public partial class AseContext : LinkListNode<AseContext>, IAstExecContext
    {
        #region class CallStackItem
        private class CallStackItem : LinkListNode<CallStackItem>
        {
            public AstNode CurNode;

            public AstNode PushNode;

            public VarStackItem BottomVarStack;
            public VarStackItem TopVarStack;

            public ParamStackItem CurParam;
            public ParamStackItem BottomParamStack;
            public ParamStackItem TopParamStack;

            public bool LoopState;
            
            public bool IsRecurse;
            public bool IsSingleNode;

            public void Clear()
            {
                Set(null, null, null, null, null, null, null, false, false, false);
            }

            public void Set(AstNode curNode, AstNode pushNode, VarStackItem bottomVarStack, VarStackItem topVarStack, ParamStackItem curParam, ParamStackItem bottomParamStack, ParamStackItem topParamStack, bool loopState, bool isRecurse, bool isSingleNode)
            {
                this.CurNode = curNode;
                this.PushNode = pushNode;
                this.BottomVarStack = bottomVarStack;
                this.TopVarStack = topVarStack;
                this.CurParam = curParam;
                this.BottomParamStack = bottomParamStack;
                this.TopParamStack = topParamStack;
                this.LoopState = loopState;
                this.IsRecurse = isRecurse;
                this.IsSingleNode = isSingleNode;
            }
        }
        #endregion

        #region class CallStack
        private class CallStack : BufferedLinkList<CallStackItem>
        {
            private AseContext _owner;

            private VarStack _varStack;

            private ParamStack _paramStack;

            public ParamStackItem BottomParam => _paramStack.Bottom;

            public ParamStackItem TopParam => _paramStack.Top;

            public int ParamCount => _paramStack.Count;

            private CallStack()
            {
            }

            public CallStack(AseContext owner)
            {
                this._owner = owner;

                _varStack = new VarStack();

                _paramStack = new ParamStack(owner);
            }

            public CallStack(AseContext owner, CallStack other)
            {
                this._owner = owner;

                _varStack = new VarStack(other._varStack);

                _paramStack = new ParamStack(owner);
            }

            /// <summary>
            /// Saves the owner's current node, loop and single-node state and the current frame
            /// bounds, so Pop can restore them exactly. Returns false without touching state when
            /// newNode is null.
            /// </summary>
            public bool Push(AstNode newNode, bool isRecurse, bool isSingleNode, AstNode pushNode)
            {
                if (newNode == null)
                    return false;

                this.Add().Set(_owner._curNode, pushNode, _varStack.Bottom, _varStack.Top, _owner._curParam, _paramStack.Bottom, _paramStack.Top, _owner._loopState, isRecurse, _owner._isSingleNode);

                _owner._loopState = false;
                _owner._isSingleNode = isSingleNode;

                // A recursive push, used for macro calls, starts an empty variable and parameter
                // frame so the callee sees no caller locals; block pushes share the caller's
                // frame.
                if (isRecurse)
                {
                    _varStack.PushFrame();
                    _paramStack.PushFrame();
                    _owner._curParam = null;
                }
                
                _owner._curNode = newNode;

                return true;
            }

            public bool Pop()
            {
                CallStackItem call = this.Last;
                if (call == null)
                    return false;

                // Only recursive entries opened a new frame, so only they restore frame bounds and
                // the current parameter; block entries leave both stacks as they are.
                if (call.IsRecurse)
                {
                    _varStack.PopFrame(call.BottomVarStack, call.TopVarStack);
                }

                if (call.IsRecurse)
                {
                    _paramStack.PopFrame(call.BottomParamStack, call.TopParamStack);
                    _owner._curParam = call.CurParam;
                }

                _owner._curNode = call.CurNode;
                _owner._loopState = call.LoopState;
                _owner._isSingleNode = call.IsSingleNode;

                this.RemoveLast();

                return true;
            }

            /// <summary>
            /// This is the parameter count, not the macro call depth; CallDepth on the context
            /// tracks the call depth.
            /// </summary>
            public int RecursionDepth => _paramStack.Count;


            /// <summary>
            /// Stops at the frame's bottom so parameter walking never crosses into the caller's
            /// frame.
            /// </summary>
            public ParamStackItem PrevParam(ParamStackItem item)
            {
                if (item == null || item == _paramStack.Bottom)
                    return null;

                return item.Prev;
            }

            public bool PushParam(AstNode execNode, AstNode valueNode)
            {
                return _paramStack.Push(execNode, valueNode);
            }

            /// <summary>
            /// Returns null, without popping, when the top parameter was pushed by a different
            /// node; a null return can also be a stored null value.
            /// </summary>
            public object PopParam(AstNode execNode)
            {
                if (!_paramStack.CanPop(execNode))
                    return null;

                return _paramStack.Pop();
            }

            public void PopAllParams(AstNode execNode)
            {
                while (_paramStack.CanPop(execNode))
                    _paramStack.Pop();
            }

#region Variable Handlers
            public AseVarRef GetVariable(string varName)
            {
                return _varStack.GetVariable(varName);
            }

            public IEnumerable<AseVarRef> GetVariablesEnumerator()
            {
                return _varStack.GetVariablesEnumerator();
            }

            public IAseVariableStore SetVariable(string varName, AseVariable var)
            {
                return _varStack.SetVariable(varName, var);
            }

            public void SetVariable(string varName, object value)
            {
                _varStack.SetVariable(varName, value);
            }
#endregion

            /// <summary>
            /// Gets called when a call stack item is taken out of the call stack.
            /// </summary>
            protected override void OnFree(CallStackItem item)
            {
                item.Clear();
                
                base.OnFree(item);
            }
        }
        #endregion

#region ParamStack
        private class ParamStackItem : LinkListNode<ParamStackItem>
        {
            public AstNode ExecNode;
            public AstNode ValueNode;
            public object Value;

            public void Clear()
            {
                Set(null, null);
            }

            public void Set(AstNode execNode, AstNode valueNode)
            {
                this.ExecNode = execNode;
                this.ValueNode = valueNode;
                this.Value = null;
            }
        }

        private class ParamStack : BufferedLinkList<ParamStackItem>
        {
            private AseContext _owner;

            private ParamStackItem _bottomFrame;
            private ParamStackItem _topFrame;

            public ParamStackItem Bottom => _bottomFrame;
            public ParamStackItem Top => _topFrame;

            private ParamStack()
            {
            }

            public ParamStack(AseContext owner)
            {
                this._owner = owner;
            }

            public bool Push(AstNode execNode, AstNode valueNode)
            {
                ParamStackItem item = this.Add();

                item.Set(execNode, valueNode);

                if (_bottomFrame == null)
                    _bottomFrame = item;

                _topFrame = this.Last;

                return true;
            }

            public bool CanPop(AstNode execNode)
            {
                ParamStackItem param = _topFrame;

                return (param != null && param.ExecNode == execNode);
            }

            public object Pop()
            {
                ParamStackItem param = _topFrame;
                if (param == null)
                    return null;

                object value = param.Value;

                this.RemoveLast();

                // When the last item of a frame is removed the frame becomes empty, so both bounds
                // are cleared rather than pointing at a freed item.
                if (_topFrame == _bottomFrame)
                {
                    _topFrame = _bottomFrame = null;
                    return value;
                }
                
                _topFrame = this.Last;

                return value;
            }

            /// <summary>
            /// Clears only the bounds; the items of the caller's frame stay in the list below the
            /// new frame.
            /// </summary>
            public void PushFrame()
            {
                _bottomFrame = null;
                _topFrame = null;
            }

            /// <summary>
            /// Items above the saved top belong to the finished callee and are removed before the
            /// caller's bounds are restored. A null saved top means the caller's frame was empty;
            /// in that case nothing is removed here.
            /// </summary>
            public void PopFrame(ParamStackItem bottomStack, ParamStackItem topStack)
            {
                PopFrameTo(topStack);

                _bottomFrame = bottomStack;
                _topFrame = topStack;
            }

            private void PopFrameTo(ParamStackItem newTop)
            {
                if (newTop == null)
                    return;

                ParamStackItem item = this.Last;

                while (item != null)
                {
                    if (item == newTop)
                        break;

                    item = item.Prev;
                    
                    this.RemoveLast();
                }
            }

            /// <summary>
            /// Gets called when a parameter stack item is taken out of the parameter stack.
            /// </summary> 
            protected override void OnFree(ParamStackItem item)
            {
                item.Clear();
                
                base.OnFree(item);
            }
        }
#endregion

#region class VarStack
        protected class VarStackItem : LinkListNode<VarStackItem>
        {
            public string Name;
            public AseVariable Var;

            public VarStackItem()
            {
            }

            public VarStackItem(string name, AseVariable var)
            {
                Name = name;
                Var = var;
            }
        }
#endregion

#region class VarStack
        private class VarStack : BufferedLinkList<VarStackItem>, IAseVariableStore
        {
            private VarStackItem _bottomFrame;
            private VarStackItem _topFrame;

            public VarStackItem Bottom => _bottomFrame;
            public VarStackItem Top => _topFrame;

            public VarStack()
            {
            }

            /// <summary>
            /// For this version of the contructor we are expecting a new stack to be built using the other stack object, rather
            /// than both stacks
            /// </summary>
            /// <param name="other"></param>
            public VarStack(VarStack other) : this()
            {
                VarStackItem item = other.First;
                while (item != null)
                {
                    VarStackItem newitem = this.Add();
                    newitem.Name = item.Name;
                    newitem.Var = item.Var;

                    if (item == other.Top)
                        _topFrame = newitem;
                    if (item == other.Bottom)
                        _bottomFrame = newitem;

                    item = item.Next;
                }
            }

            public AseVarRef GetVariable(string varName)
            {
                VarStackItem item = Find(varName);
                if (item != null)
                    return new AseVarRef(this, varName, item.Var);

                return null;
            }

            public IAseVariableStore SetVariable(string varName, AseVariable var)
            {
                var item = Find(varName);
                if (item != null)
                    item.Var = var;
                else
                    AddVar(varName, var);

                return this;
            }

            /// <summary>
            /// Assigning to an existing name changes the value inside the shared AseVariable, so
            /// any reference held to it sees the new value.
            /// </summary>
            public void SetVariable(string varName, object value)
            {
                var item = Find(varName);
                if (item != null)
                    item.Var.Value = value;
                else
                    AddVar(varName, new AseSingleVar(value));
            }


            /// <summary>
            /// Walks from the frame bottom upward so later entries win for names differing only in
            /// case, matching the case-insensitive lookup.
            /// </summary>
            public IEnumerable<AseVarRef> GetVariablesEnumerator()
            {
                Dictionary<string, AseVarRef> vars = new Dictionary<string, AseVarRef>();
                
                for (VarStackItem item = _bottomFrame; item != null; item = item.Next)
                    vars[item.Name.ToLower()] = new AseVarRef(this, item.Name, item.Var);

                foreach (var pair in vars)
                    yield return pair.Value;
            }

            public bool Contains(string varName)
            {
                return (Find(varName) != null);
            }

            /// <summary>
            /// Searches from the top of the current frame down and stops at its bottom, so callers'
            /// locals are never seen. The match ignores case, and the newest entry wins.
            /// </summary>
            public VarStackItem Find(string varName)
            {
                for (VarStackItem item = _topFrame; item != null; item = item.Prev)
                {
                    if (string.Equals(item.Name, varName, StringComparison.OrdinalIgnoreCase))
                        return item;
                    if (item == _bottomFrame)
                        break;
                }

                return null;
            }

            public void PushFrame()
            {
                _bottomFrame = null;
                _topFrame = null;
            }

            public void PopFrame(VarStackItem bottomStack, VarStackItem topStack)
            {
                PopFrameTo(topStack);

                _bottomFrame = bottomStack;
                _topFrame = topStack;
            }

            private void PopFrameTo(VarStackItem newTop)
            {
                if (newTop == null)
                {
                    // An empty caller frame leaves no saved top, so the callee's locals are
                    // removed down to and including the current frame's bottom.
                    while (_bottomFrame != null && this.Last != null)
                    {
                        bool isBottom = (this.Last == _bottomFrame);
                        this.RemoveLast();
                        if (isBottom)
                            break;
                    }
                    return;
                }

                VarStackItem item = this.Last;

                while (item != null)
                {
                    if (item == newTop)
                        break;

                    item = item.Prev;
                    this.RemoveLast();
                }
            }

            /// <summary>
            /// A new variable always goes at the list end, which is the top of the current frame.
            /// </summary>
            private void AddVar(string name, AseVariable var)
            {
                VarStackItem item = this.Add();
                if (item == null)
                    return;

                item.Name = name;
                item.Var = var;

                if (_bottomFrame == null)
                    _bottomFrame = item;

                _topFrame = this.Last;
            }
        }
#endregion

        #region enum WaitState
        private enum WaitState
        {
            None,
            Sleep,
            Wait,
        }
        #endregion

        #region public delegates

        /// <summary>
        /// Notifies the callee that the invokation has finished.  The delegate receives an
        /// argument containing the results of whatever function was invoked.  If the 
        /// invokation doesn't produce a result, then this argument will be null.
        /// </summary>
        /// <param name="rtrnValue"></param>
        public delegate void ExecFinishedCallback(object rtrnValue);

        #endregion

        #region protected data

        protected const int _maxRecursionCount = 1000;
        protected const int _maxLoops = 1000000;

        #endregion

        protected AseEngine _engine;

        private IAseVariableStore _varStore;

        private CallStack _callStack;

        private AstNode _curNode;
        private bool _isSingleNode;

        private ParamStackItem _curParam;

        private object _curEvalValue;

        private int _recursionCount;
        private bool _loopState;

        private WaitState _waitState;
        private UInt32 _sleepStartTick;
        private uint _sleepDuration;

        private AseInterruptType _interruptType;

        private bool _execInternal;

        private Random _random;

        private static MethodInfo _memberWiseClone;

        private ExecFinishedCallback _finishCallback;

        public CancellationToken ContextStoppingToken => _contextStoppingTokenSource.Value.Token;
        private readonly Lazy<CancellationTokenSource> _contextStoppingTokenSource = new Lazy<CancellationTokenSource>(() => new CancellationTokenSource());

        /// <summary>
        /// The random generator is seeded from the tick count, so contexts created in the same tick
        /// can produce identical sequences.
        /// </summary>
        public AseContext(AseEngine engine)
        {
            _engine = engine;
            _callStack = new CallStack(this);
            _random = new Random(Environment.TickCount);
            _varStore = _engine;
        }

        /// <summary>
        /// Creates a copy of the provided ase context
        /// </summary>
        protected AseContext(AseContext other)
        {
            _engine = other._engine;
            _callStack = new CallStack(this, other._callStack);
            _random = new Random(Environment.TickCount);
            _varStore = other._varStore;
        }

        public virtual IAseVariableStore SharedVariableStore
        {
            get { return _varStore; }
            // Setting null falls back to the engine as the shared store, so the store is never
            // null.
            set { _varStore = value ?? (IAseVariableStore)_engine; }
        }

        public virtual IAseMacroStore MacroStore
        {
            get { return _engine.MacroStore; }
        }

        public bool Paused { get; set; }

        /// <summary>
        /// True if the context is running, false otherwise.
        /// </summary>
        public bool IsRunning => _curNode != null;

        public bool IsWaitingOrSleeping => _waitState == WaitState.Wait || _waitState == WaitState.Sleep;

        public AseInterruptType InterruptType => _interruptType;

        public Random Random => _random;

        public object ExecValue => _curEvalValue;

        public AseContext ParentContext { get; set; }

        public AseEngine Engine => _engine;

        public IAseDebugger Debugger => _engine.Debugger;

        public AstNode CurrentNode => _curNode;
        
        public virtual string Description => null;

        /// <summary>
        /// Evaluates the specified node.  This method will block until an evaluation result
        /// is produced.  This method is not recommended for interactive usage because the potential
        /// for this call to take a long time has the potential to freeze an interface.
        /// 
        /// This method is useful for quick evaluation of values that only take a trivial amount
        /// of time to acquire.  If an evaluation has the potential to cause the ALSE running
        /// thread to be unresponsive (such as create a progrss dialog) for an extended period
        /// of time, then Execute() and Update() should be used instead.
        /// 
        /// Optionally, an ALSE context list can be specified which will begin a recursive update
        /// loop on that list until this execution has finished.  This is a workaround for 
        /// blocking waits so that the execution model continues to run until the blocking
        /// execution completes.  This is necessary because ALSE code is synchronously executed
        /// and even calls with ALSE implementations cannot be suspended.  Without this
        /// work around, the engine would deadlock because this code (which is executed synchronously)
        /// would never relinquish the thread back to the engine so that the underlying execution
        /// could continue.  Thus, if a run list is provided, the run list will continue to get updated
        /// until the call with the nested Evaluate() call has finished.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public object Evaluate(AseContextList list, AstNode node)
        {
            // Execute returns Error if this context is already running or the node is empty; the
            // loop then exits at once and the previous value is returned.
            AseUpdateResult result = Execute(node);
            AseContext lastContext = null;
            
            // While this flag is set, external Update calls return Done so the outer scheduler
            // does not step this context while it is being driven here.
            _execInternal = true;

            if (list != null)
            {
                lastContext = list.CurExecContext;
                
                list.CurExecContext = this;
            }

            while (result != AseUpdateResult.Done && result != AseUpdateResult.Error)
            {
                // When a child context started from this one is in the list, the whole list is
                // stepped so the child can progress; otherwise only this context is stepped.
                if (list != null && list.Any(l => l.ParentContext == this))
                {
                    result = list.Update();
                }
                else
                {
                    if (this.Paused)
                        throw new InvalidOperationException("The AseContext was paused during a run loop");

                    result = DoUpdate();
                }
            }

            _execInternal = false;

            if (list != null)
                list.CurExecContext = lastContext;
            
            return _curEvalValue;
        }

        /// <summary>
        /// Executes the specified node for evaluation/execution.  The user of this
        /// method is expected to call Update() to recursively update this 
        /// execution chain.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public AseUpdateResult Execute(AstNode node)
        {
            return Execute(node, AseInterruptType.Exclusive, null);
        }

        /// <summary>
        /// Executes the specified node for evaluation/execution.  The user of this method is
        /// expected to call Update() to recursively update this execution chain.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="interruptType"></param>
        /// <param name="finishCallback"></param>
        /// <returns></returns>
        public virtual AseUpdateResult Execute(AstNode node, AseInterruptType interruptType, ExecFinishedCallback finishCallback)
        {
            // A context runs one execution at a time; a second Execute while running is refused.
            if (node == null || this.IsRunning)
                return AseUpdateResult.Error;

            _interruptType = interruptType;
            _finishCallback = finishCallback;

            _loopState = false;

            // A block is run from its first child and then through its siblings; any other node
            // runs alone. An empty block is an error.
            node = GetExecNode(node, out _isSingleNode);
            if (node == null)
                return AseUpdateResult.Error;

            _curNode = node;

            return AseUpdateResult.Ok;
        }

        /// <summary>
        /// Performs a single evaluation/execution step.  This method should be called externally
        /// to advance the evaluation after a call to Execute() is made.  While an internal
        /// blocking evaluation is running, Done is returned.
        /// </summary>
        /// <returns></returns>
        public AseUpdateResult Update()
        {
            if (_execInternal)
                return AseUpdateResult.Done;

            return DoUpdate();
        }

        /// <summary>
        /// Stops the current execution if execution is occurring.
        /// </summary>
        public void Stop()
        {
            // The token source is created lazily, so cancelling is skipped if nobody ever asked
            // for the token.
            if (_contextStoppingTokenSource.IsValueCreated)
            {
                _contextStoppingTokenSource.Value.Cancel();
            }
            ResumeScreen();
        }

        #region Screen Notifiers

        /// <summary>
        /// Called when the screen is updated while the script is running.
        /// </summary>
        public void UpdateScreen()
        {
            this.ResumeScreen();
            this.SuspendScreen();
        }

        /// <summary>
        /// Virtual method that can be overridden in the derived class.
        /// Ending a wait or a sleep will end up calling this method.
        /// </summary>
        public virtual void SuspendScreen()
        {
        }

        /// <summary>
        /// Virtual method that can be overridden in the derived class.
        /// Calling Wait, Sleep or Stop will end up calling this method.
        /// </summary>
        public virtual void ResumeScreen()
        {
        }

        #endregion

        #region Wait and Sleep

        /// <summary>
        /// Suspends execution of the ALSE execution system for a specified
        /// time period.  Once the time period is up, execution will resume.
        /// </summary>
        /// <param name="mSec"></param>
        public void Sleep(UInt32 mSec)
        {
            // A second Sleep or Wait while already suspended is ignored, so the first one's
            // duration still applies.
            if (this._waitState != WaitState.None)
                return;

            this.ResumeScreen();

            _waitState = WaitState.Sleep;
            _sleepDuration = mSec;
            _sleepStartTick = GetTickCount();
        }

        /// <summary>
        /// Sets the ALSE execution system into
        /// a wait mode.  It will remain in this mode until
        /// EndWait() is called.
        /// </summary>
        public void StartWait()
        {
            if (_waitState != WaitState.None)
                return;

            this.ResumeScreen();
            _waitState = WaitState.Wait;
        }

        /// <summary>
        /// Ends a user initiated wait (prompt) state.  This will cause the executing
        /// ALSE code to continue execution in case it is in a 
        /// waiting or prompting state.
        /// </summary>
        public void EndWait()
        {
            if (_waitState != WaitState.Wait)
                return;

            this.SuspendScreen();
            _waitState = WaitState.None;
        }

        #endregion

        /// <summary>
        /// For nodes that execute in multiple steps, parameter values can be temporarily stored
        /// and functions that implement native methods can access them.
        /// </summary>
        /// <param name="execNode"></param>
        /// <param name="valueNode"></param>
        public bool PushParam(AstNode execNode, AstNode valueNode)
        {
            return _callStack.PushParam(execNode, valueNode);
        }

        /// <summary>
        /// Pops a parameter value that was previously stored using PushParam().
        /// This method verifies that the execution node specified matches 
        /// the execution node that was stored to push the parameter value.
        /// </summary>
        /// <param name="execNode"></param>
        /// <returns></returns>
        public object PopParam(AstNode execNode)
        {
            return _callStack.PopParam(execNode);
        }

        /// <summary>
        /// Executes a function (the arguments have already been evaluated) using the AST-based routines
        /// </summary>
        /// <param name="funcNode"></param>
        /// <param name="rtrnValue"></param>
        /// <returns></returns>
        public AstExecResult ExecuteFunction(AstFunction funcNode, out object rtrnValue)
        {
            rtrnValue = null;

            if (funcNode == null)
                return AstExecResult.Ok;

            AseFunctionCall call = new AseFunctionCall(this, funcNode);

            object retVal;
            // Built-in actions are tried before macros unless the call is restricted to macros. A
            // name that is neither is reported to the debugger and treated as a no-op that returns
            // Ok with a null value.
            if (!call.MacroOnly && TryExecuteFunction(call.Name, out retVal, call.Params))
            {
                rtrnValue = retVal;
                return AstExecResult.Ok;
            }

            if (ExecuteMacro(funcNode, call.Name, call.Params))
                return AstExecResult.PushRecurse;

            string pageName = "";

            // The project's page name comes from AseContext.Page.cs, which is built with the
            // project system.
            GetPageName(ref pageName);

            // Line numbers are shown starting at one; -1 means there is no current node.
            int lineNo = CurrentNode?.LineNumber + 1 ?? -1;
            string scriptName = CurrentNode?.ScriptNode?.ScriptName ?? "";
            string message = $"Action/Macro '{call.Name}' not found. Line {lineNo}: '{funcNode.TextLine}' Script Name '{scriptName}' Page '{pageName}' Context '{this.Description}'";

            if (this.Debugger != null)
            {
                this.Debugger.DebugPrint(message);
            }

            return AstExecResult.Ok;
        }

#region Variable Handlers
        /// <summary>
        /// Looks for the variable in the context's callstack, if not found, then returns the shared store's variable
        /// matching the name.
        /// </summary>
        /// <param name="varName"></param>
        /// <returns></returns>
        public AseVarRef GetVariable(string varName)
        {
            var value = _callStack.GetVariable(varName);
            if (value != null)
                return value;

            return _varStore.GetVariable(varName);
        }

        public AseVarRef GetGlobal(string varName)
        {
            return _varStore.GetVariable(varName);
        }

        public IAseVariableStore SetGlobal(string varName, AseVariable var)
        {
            return _varStore.SetVariable(varName, var);
        }

        /// <summary>
        /// The shared store is read first so locals with the same name, ignoring case, replace the
        /// shared entries.
        /// </summary>
        public IEnumerable<AseVarRef> GetVariablesEnumerator()
        {
            Dictionary<string, AseVarRef> vars = new Dictionary<string, AseVarRef>();
            
            // Do the engine first, so the variables on the context stack override
            // any variables on the shared store
            foreach (var item in _varStore.GetVariablesEnumerator())
                vars[item.Name.ToLower()] = item;

            foreach (var item in _callStack.GetVariablesEnumerator())
                vars[item.Name.ToLower()] = item;

            foreach (var pair in vars)
                yield return pair.Value;
        }

        /// <summary>
        /// Looks for the variable in the call stack, returns null if not found.
        /// </summary>
        /// <param name="varName"></param>
        /// <returns></returns>
        public AseVarRef GetLocal(string varName)
        {
            return _callStack.GetVariable(varName);
        }

        /// <summary>
        /// Sets the specified variable name to the variable provided on the current call stack frame.
        /// </summary>
        /// <param name="varName"></param>
        /// <param name="var"></param>
        /// <returns></returns>
        public IAseVariableStore SetLocal(string varName, AseVariable var)
        {
            return _callStack.SetVariable(varName, var);
        }

        /// <summary>
        /// Sets the specified variable name (the variable name does not have to currently exist
        /// on the call stack or the variable store) to the specified value.
        /// </summary>
        /// <param name="varName"></param>
        /// <param name="value"></param>
        public void SetLocal(string varName, object value)
        {
            // AseVariable values are stored as the variable itself rather than wrapped in a new
            // single variable.
            if (value != null && value is AseVariable)
                SetLocal(varName, (AseVariable)value);
            else
                _callStack.SetVariable(varName, value);
        }
#endregion

        /// <summary>
        /// Returns true if the source object can be converted to object of the destination type.  Conversions
        /// from value types that have no representation in ALSE (such as short and long) will be converted into
        /// an AseNumber object, which can accurately represent the value.  All non-value types, including value
        /// types that are native to ALSE (int, char, double) will be left intact (affectively a no-op).
        /// </summary>
        /// <param name="srcObj"></param>
        /// <param name="srcType"></param>
        /// <param name="srcIsThis"></param>
        /// <param name="destType"></param>
        /// <returns></returns>
        public virtual bool CanConvertType(object srcObj, Type srcType, bool srcIsThis, Type destType)
        {
            return AseType.CanConvertToType(srcObj, srcType, srcIsThis, destType);
        }

        /// <summary>
        /// Converts the source object into an object of the destination type.  Conversions
        /// from value types that have no representation in ALSE (such as short and long) will be converted into
        /// an AseNumber object, which can accurately represent the value.  All non-value types, including value
        /// types that are native to ALSE (int, char, double) will be left intact (affectively a no-op).
        /// </summary>
        /// <param name="srcObj"></param>
        /// <param name="srcType"></param>
        /// <param name="srcIsThis"></param>
        /// <param name="destType"></param>
        /// <returns></returns>
        public virtual object ConvertType(object srcObj, Type srcType, bool srcIsThis, Type destType)
        {
            return AseType.ConvertToType(srcObj, srcType, srcIsThis, destType);
        }

        /// <summary>
        /// Compares two ALSE variables: 
        /// Return &lt; 0 : If a less than b
        /// 0          : If a equal b
        /// &gt; 0        : If a greater than b
        /// If one is a string, then the two values will be converted to their string representations and then
        /// compared ignoring case.  Otherwise the natural framework comparison routines are attempted.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public int Compare(object a, object b)
        {
            // Equal references, including two nulls, compare as equal; a lone null sorts before
            // any value.
            if (a == b)
                return 0;

            if (a == null)
                return -1;
            if (b == null)
                return 1;

            string str1 = a as string;
            string str2 = b as string;

            // Prefer doing a string compare between the two types if one is a string.  If only
            // one of the types is a string, the other type must be converted to its string
            // representation first.
            if (str1 != null || str2 != null)
            {
                if (str1 == null)
                    str1 = a.ToString();
                else if (str2 == null)
                    str2 = b.ToString();

                if (str1 != null && str2 != null)
                    return String.Compare(str1, str2, StringComparison.OrdinalIgnoreCase);
            }

            IComparable comp = a as IComparable;
            if (comp != null)
            {
                try
                {
                    return comp.CompareTo(b);
                }
                catch
                {
                    // Convert the object to a type for a.  This will prefer converting string objects for 'b' into 
                    // any numerical objects for a.
                    b = ConvertType(b, b.GetType(), false, a.GetType());

                    try
                    {
                        return comp.CompareTo(b);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                a = ConvertType(a, a.GetType(), false, b.GetType());

                comp = a as IComparable;
                if (comp != null)
                {
                    try
                    {
                        return comp.CompareTo(b);
                    }
                    catch
                    {
                    }
                }
            }

            // Values that cannot be compared in any way report less than, so the result is not
            // symmetric for them.
            return -1;
        }

        public int CallDepth => _recursionCount;

        partial void GetPageName(ref string pageName);

        protected virtual void SetCurNode(AstNode node)
        {
        }

        protected virtual bool TryExecuteFunction(string funcName, out object rtrnVal, params object[] paramVals)
        {
            return _engine.FunctionTable.TryExecute(this, funcName, out rtrnVal, paramVals);
        }

        private bool ExecuteMacro(AstFunction funcNode, string macroName, params object[] paramVals)
        {
            if (MacroStore == null || macroName == null || macroName.Length <= 0)
                return false;

            AstNode execNode;
            AseParamInfo[] paramArray;
            if (!MacroStore.GetMacro(macroName, out execNode, out paramArray) ||
                !ExecuteMacro(funcNode, execNode, paramArray, paramVals))
            {
                return false;
            }

            return true;
        }

        private bool ExecuteMacro(AstFunction funcNode, AstNode execNode, AseParamInfo[] paramArray, object[] paramVals)
        {
            if (execNode == null)
                return false;

            // The macro frame is pushed before the parameters are set so they become locals of the
            // new frame, not the caller's.
            if (!this.PushStack(execNode, true, funcNode))
                return false;

            // Missing arguments are set to null and extra arguments are ignored. Example: a macro
            // with 3 parameters called with 1 argument gets values for the first parameter and
            // null for the other two.
            int numNames = (paramArray == null ? 0 : paramArray.Length);
            int numValues = paramVals.Length;

            for (int i = 0; i < numNames; i++)
            {
                object value;
                
                // Pass by reference parameters should already have been accounted for in the 
                // AseMacroTable.MacroParser class.  This is why it looks like all parameters are by value.
                if (i < numValues)
                {
                    value = paramVals[i];

                    // Value-type arguments are copied with MemberwiseClone so a macro changing its
                    // parameter leaves the caller's value unchanged; the reflected method is
                    // cached in a static field.
                    if (value != null && (value.GetType().IsValueType || (value is AseType && ((AseType)value).IsValueType)))
                    {
                        if (_memberWiseClone == null)
                            _memberWiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

                        value = _memberWiseClone.Invoke(value, null);
                    }
                }
                else
                {
                    value = null;
                }

                this.SetLocal(paramArray[i].Name, value);
            }

            return true;
        }

        private bool PreExecuteParams(AstNode node)
        {
            if (node == null)
                return false;

            // Pre-executes the node and every parameter of the current frame, then sets evaluation
            // to begin at the top parameter. Returns true when there is a parameter to evaluate.
            node.PreExecute(this, _loopState);

            for (ParamStackItem item = _callStack.BottomParam; item != null; item = item.Next)
                item.ValueNode.PreExecute(this, _loopState);
            
            _curParam = _callStack.TopParam;

            return (_curParam != null);
        }

        private AseUpdateResult UpdateParam()
        {
            if (_curParam == null)
                return AseUpdateResult.Done;

            AstNode execNode = _curNode;

            //
            // If the current evaluated value is of type task, we've encountered a completed async call (hopefully).  
            // Try to update the value to the correct type and check the result code.
            //
            AseUpdateResult aseUpdateResult;
            // A Task stored in the parameter means the value was started earlier; it is only
            // re-examined, never evaluated again, until it completes or fails.
            if (ProcessTaskResult(ref _curParam.Value, out aseUpdateResult))
            {
                if (aseUpdateResult != AseUpdateResult.Done)
                    return aseUpdateResult;
            }
            else
            {
                _curParam.Value = _curParam.ValueNode.Evaluate(this);
            }

            // Evaluating a parameter can push a macro call, which moves _curNode; the parameter is
            // then finished later by the Return case, so this step stops here.
            if (execNode != _curNode)
                return AseUpdateResult.Done;

            //
            // If we are still waiting on the call to finish, don't move up the tree and try to evaluate 
            // the top level node (function calls can't be top-level nodes).
            //
            if (_curParam.Value is Task)
            {
                return AseUpdateResult.Ok;
            }


            // Function parameters report Executed and plain values report Evaluated, so callers
            // can tell a call happened. Parameters are consumed from the top of the frame
            // downward.
            AseUpdateResult ret = (_curParam.ValueNode.Type == AstType.Function ? AseUpdateResult.Executed : AseUpdateResult.Evaluated);
            _curParam = _callStack.PrevParam(_curParam);

            return ret;
        }

        #region Main Update Functions

        public virtual void NotifyParentContext()
        {
            if (ParentContext != null)
                ParentContext.Paused = false;
        }

        protected virtual AseUpdateResult DoUpdate()
        {
            if (Paused)
                return AseUpdateResult.Ok;

            // A Wait state holds until EndWait is called; no timeout applies.
            if (_waitState == WaitState.Wait) // If we are waiting.
                return AseUpdateResult.Ok;

            if (_waitState == WaitState.Sleep)
            {
                // Both ticks are masked to 31 bits, so the unsigned subtraction still gives the
                // elapsed time after the tick count wraps, provided the sleep is shorter than
                // about 24.8 days. Example: start 2147483000 and now 500 give 500 - 2147483000 =
                // 1148 as a uint, which is 648 ms plus one for each step through zero... the wrap
                // lands back at zero past int.MaxValue, so the elapsed value stays small.
                if (this.GetTickCount() - _sleepStartTick > _sleepDuration)
                {
                    _waitState = WaitState.None;

                    this.SuspendScreen();
                }
                else
                {
                    return AseUpdateResult.Ok;
                }
            }

            // The debugger can hold execution at this node, for example at a breakpoint, by
            // returning false.
            if (this.Debugger != null && !this.Debugger.ShouldExecute(this, _curNode))
                return AseUpdateResult.Ok;

            AseUpdateResult result = UpdateParam();
            // Ok means a parameter still needs steps or an async call is pending; Continue means
            // its task failed to be processed further, so the node is not executed yet. Error
            // means an async parameter call was cancelled or faulted, so the node is not executed.
            if (result == AseUpdateResult.Ok || result == AseUpdateResult.Continue || result == AseUpdateResult.Error)
                return result;

            if (_curNode == null)
                return FinishExec(AseUpdateResult.Done);

            ParamStackItem firstParam = _callStack.BottomParam;
            // Parameters are pre-executed only once per node: if the bottom parameter already
            // belongs to the current node they were set up, and a pending Task means an async call
            // is still in progress and must not be restarted.
            if ((firstParam == null || firstParam.ExecNode != _curNode) && !(_curEvalValue is Task))
            {
                if (PreExecuteParams(_curNode))
                    return AseUpdateResult.Continue;
            }

            if (_curNode.CanExecute)
            {
                AstNode recurseNode;
                object result2;

                AstExecResult execResult = _curNode.Execute(this, _loopState, out recurseNode, out result2);
                _loopState = false;

                switch (execResult)
                {
                    case AstExecResult.Ok:
                        _callStack.PopAllParams(_curNode);

                        break;

                    case AstExecResult.Break:
                    case AstExecResult.Continue:
                        if (!AseEvaluator.InLoop(_curNode))
                            break;

                        // Break and Continue unwind every call stack entry, including macro
                        // frames, until the enclosing loop node is current. This assumes InLoop
                        // has confirmed a loop exists above.
                        while (_curNode.Type != AstType.Loop)
                            this.PopStack();

                        if (execResult == AstExecResult.Break)
                        { 
                            _loopState = false;
                            break;
                        }

                        return AseUpdateResult.Ok;

                    case AstExecResult.Return:
                        AstNode pushNode = this.PopStackLevel();
                        // A Return from a macro started while evaluating a parameter hands its
                        // result to that parameter and moves on to the previous one instead of
                        // setting the context's value.
                        if (pushNode != null && _curParam != null && _curParam.ValueNode == pushNode)
                        {
                            _curParam.Value = result2;
                            _curParam = _callStack.PrevParam(_curParam);

                            return AseUpdateResult.Ok;
                        }

                        _curEvalValue = result2;

                        break;

                    case AstExecResult.PushRecurse:
                    case AstExecResult.PushBlock:
                    case AstExecResult.PushBlockLoop:
                        if (recurseNode != null && CanPushStack(recurseNode, true))
                        {
                            // Loop bodies are pushed with _loopState set so that, when the body
                            // ends and the stack pops, the walk stops at the loop node and
                            // re-executes it instead of moving to its Next.
                            if (execResult == AstExecResult.PushBlockLoop)
                                _loopState = true;

                            this.PushStack(recurseNode, (execResult == AstExecResult.PushRecurse), _curNode);
                            
                            return AseUpdateResult.Ok;
                        }

                        break;
                }
            }
            else
            {
                AstNode evalNode = _curNode;

                //
                // If the current evaluated value is of type task, we've encountered a completed async call (hopefully).  
                // Try to update the value to the correct type and check the result code.
                //
                AseUpdateResult aseUpdateResult;
                if (ProcessTaskResult(ref _curEvalValue, out aseUpdateResult))
                {
                    if (aseUpdateResult != AseUpdateResult.Done)
                        return aseUpdateResult;
                }
                else
                {
                    _curEvalValue = _curNode.Evaluate(this);
                }

                // Evaluating can push a call and change the current node; stepping forward then
                // would skip it.
                if (_curNode != evalNode)
                    return AseUpdateResult.Ok;

                //
                // If we are still waiting on the call to finish, don't move up the tree and try to evaluate 
                // the top level node (function calls can't be top-level nodes).
                //
                if (_curEvalValue is Task)
                {
                    return AseUpdateResult.Ok;
                }
            }

            while (_curNode != null)
            {
                // A single node is not part of a sibling list, so once it finishes there is
                // nothing to advance to and the frame is popped.
                if (_isSingleNode)
                    _curNode = null;
                else
                    _curNode = _curNode.Next;

                if (_curNode != null)
                    break;
                else if (!this.PopStack())
                {
                    // With no frame left, a wait, sleep or pause started by the last node keeps
                    // the context alive instead of finishing it.
                    if (_waitState != WaitState.None || this.Paused)
                        return AseUpdateResult.Ok;

                    return FinishExec(AseUpdateResult.Done);
                }
                else if (_loopState)
                {
                    break;
                }
            }

            return AseUpdateResult.Ok;
        }

        /// <summary>
        /// Returns true only when value holds a Task. Completed tasks are replaced by their Result
        /// through reflection, because the Task's result type is not known here; a non-generic Task
        /// gives null. Cancelled or faulted tasks yield Error with a null value, and any other
        /// status yields Ok so the caller keeps polling.
        /// </summary>
        private bool ProcessTaskResult(ref object value, out AseUpdateResult aseUpdateResult)
        {
            aseUpdateResult = AseUpdateResult.Continue;

            if (value is Task task)
            {
                switch (task.Status)
                {
                    case TaskStatus.RanToCompletion:
                        // Reading Result here does not block, since the status is already
                        // RanToCompletion.
                        value = task.GetType().GetProperty("Result")?.GetValue(task);
                        aseUpdateResult = AseUpdateResult.Done;
                        break;

                    case TaskStatus.Canceled:
                    case TaskStatus.Faulted:
                        aseUpdateResult = AseUpdateResult.Error;
                        value = null;
                        break;

                    default:
                        aseUpdateResult = AseUpdateResult.Ok;
                        break;
                }
            }

            return aseUpdateResult != AseUpdateResult.Continue;
        }


        private AseUpdateResult FinishExec(AseUpdateResult result)
        {
            // The callback receives the last evaluated value, which is null when nothing set it.
            if (_finishCallback != null)
                _finishCallback(_curEvalValue);

            this.NotifyParentContext();
            return result;
        }

        private AstNode GetExecNode(AstNode node, out bool isSingleNode)
        {
            if (node == null)
            {
                isSingleNode = false;
                return null;
            }

            isSingleNode = !node.IsExecutableBlock;

            if (node.IsExecutableBlock)
            {
                if (node.NumChildren <= 0)
                    return null;

                node = node.Children.First;
            }

            return node;
        }

        /// <summary>
        /// Some nodes can get steps marked due to being a side effect of combined expressions.  This method can be used
        /// to ensure that nodes that CANNOT be individually stepped are not marked as the current node.  Without this the
        /// debugger could show that the "current" node is a node that, by design, is a non-steppable node.
        /// </summary>
        /// <param name="node"></param>
        private void DoSetCurNode(AstNode node)
        {
            // Only steppable nodes are reported to the derived class as the current node.
            if (node.CanStep)
                SetCurNode(node);
        }

        private uint GetTickCount()
        {
            // Masking with int.MaxValue keeps the tick non-negative before conversion, because
            // Convert.ToUInt32 throws on a negative int. The result cycles through
            // 0..int.MaxValue, which the sleep check relies on.
            return Convert.ToUInt32(Environment.TickCount & int.MaxValue);
        }

        #endregion

        #region Call Stack methods

        /// <summary>
        /// isRecurse is not used; every push, block or macro, is limited by the same macro depth of
        /// 1000.
        /// </summary>
        protected bool CanPushStack(AstNode node, bool isRecurse)
        {
            return (node != null && _recursionCount < _maxRecursionCount);
        }

        protected bool PushStack(AstNode node, bool isRecurse, AstNode pushNode)
        {
            bool isSingleNode;
            
            node = GetExecNode(node, out isSingleNode);

            if (!CanPushStack(node, isRecurse) || !_callStack.Push(node, isRecurse, isSingleNode, pushNode))
                return false;

            // Only macro frames count toward the recursion limit; PopStack decrements for the same
            // frames.
            if (isRecurse)
                _recursionCount++;

            return true;
        }

        protected bool PopStack()
        {
            // The flag is read before Pop, because Pop frees the item and clears it.
            bool isRecurse = (_callStack.Count > 0 && _callStack.Last.IsRecurse);

            if (!_callStack.Pop())
                return false;

            if (isRecurse)
                _recursionCount--;

            return true;
        }

        /// <summary>
        /// Pops block entries up to and including the nearest macro frame, returning the node that
        /// pushed that frame. When the stack empties without one, the current node is cleared so
        /// execution ends.
        /// </summary>
        protected AstNode PopStackLevel()
        {
            AstNode pushNode = null;

            CallStackItem call = _callStack.Last;
            while (call != null)
            {
                bool isFrame = call.IsRecurse;
                AstNode callPushNode = call.PushNode;

                if (!this.PopStack() || isFrame)
                {
                    pushNode = callPushNode;
                    break;
                }

                call = _callStack.Last;
            }

            if (pushNode == null)
                _curNode = null;

            return pushNode;
        }
#endregion
    }
}
