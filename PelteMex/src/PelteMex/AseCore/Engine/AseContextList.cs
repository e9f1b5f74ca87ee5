using System;
using System.Collections;
using System.Collections.Generic;
using PelteMex.Core;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Engine
{	
	/// <summary>
	/// This class manages the stack of active contexts that are running.
	/// </summary>
	public class AseContextList : IEnumerable<AseContext>
	{
		public delegate void OnExecutingExclusiveChangedHandler(AseContextList contextList, bool isExecutingExclusive);

        //
        // Events
        //
        public event OnExecutingExclusiveChangedHandler OnExecutingExclusiveChanged;
        //
        // Properties
        //
        public AseEngine Engine
        {
            get { return _engine; }
        }
        public bool IsRunning
        {
            // True while any context remains in the list, including paused parents waiting on a
            // child.
            get { return _list.Count > 0; }
        }
        public bool IsExecutingExclusive
        {
            get { return _isExecutingExclusive; }
            private set
            {
                bool oldValue = _isExecutingExclusive;
                _isExecutingExclusive = value;
                // The event fires only on a real change, so setting the same value twice raises it
                // once.
                if (_isExecutingExclusive != oldValue)
                {
                    if (OnExecutingExclusiveChanged != null)
                        OnExecutingExclusiveChanged(this, _isExecutingExclusive);
                }
            }
        }
        /// <summary>
        /// The context currently being executed (only set durring and update).
        /// </summary>
        public AseContext CurExecContext
        {
            get { return _curExecContext; }
            set { _curExecContext = value; }
        }
        //
        // Constructors
        //
        private AseContextList()
        {
        }
        public AseContextList(AseEngine engine)
        {
            _engine = engine;
            _list = new LinkList<AseContext>();
        }

        /// <summary>
        /// Tests to see if this list can add a new context of the specified type. If
        /// there is no currently executing context and the new interrupt type is
        /// exclusive and there IS a currently executing context that is exclusive,
        /// then it is DISALLOWED because the current context must complete before starting
        /// a new exclusive one... if there is a currently executing context then this
        /// test always returns true.
        /// </summary>
        /// <param name="interruptType"></param>
        /// <returns></returns>
        public bool CanAdd(AseInterruptType interruptType)
        {
            // If there is no currently executing context and the new
            // interrupt type is exclusive and there IS a currently executing 
            // context that is exclusive, then it is DISALLOWED because the
            // current context must complete before starting a new exclusive one.
            if (_curExecContext == null && interruptType == AseInterruptType.Exclusive
                && IsExecutingExclusive)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Create a new 'AseContext' instance and add it to this context list based upon specified AST node, type of
        /// interrupt it can do to executing contexts, and finish callback.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="interruptType"></param>
        /// <param name="finishCallback"></param>
        /// <returns></returns>
        public AseUpdateResult Add(AstNode node, AseInterruptType interruptType, AseContext.ExecFinishedCallback finishCallback)
        {
            if (node == null || !CanAdd(interruptType))
                return AseUpdateResult.Error;
            AseContext context = new AseContext(_engine);
            if (context == null)
                return AseUpdateResult.Error;
            AseContext prevContext = null;
            // PreAdd swaps the current context to the new one and returns the old one, which
            // PostAdd restores; the pair must always be called together.
            if (!PreAdd(context, interruptType, out prevContext))
                return AseUpdateResult.Error;
            // Execute runs the node at once, so a context that finishes immediately is never added
            // to the list.
            return PostAdd(prevContext, context, context.Execute(node, interruptType, finishCallback));
        }

		/// <summary>
		/// Does an update of each active context in this list.
		/// </summary>
		/// <returns></returns>
        public AseUpdateResult Update()
        {
            int numOk = 0;
            bool contextRemoved = false;
            // Traverse each context and update it.
            AseContext node = _list.First;
            while (node != null)
            {
                // Set for the duration of each step so that an Add made from inside a context's
                // update treats that context as the running parent.
                _curExecContext = node;
                // Need to get next after executing node's update
                AseContext nodeNext = node.Next;
                AseUpdateResult res = node.Update();
                if (res == AseUpdateResult.Done || res == AseUpdateResult.Error)
                {
                    // It is either completed or had an error - 
                    // then remove it.
                    _list.Remove(node);
                    if (node.Debugger != null)
                        node.Debugger.NotifyContextChanged(DebuggerContextChangeType.ContextRemoved, node);
                    contextRemoved = true;
                }
                else if (res == AseUpdateResult.Ok)
                {
                    ++numOk;
                }
                node = nodeNext;
            }
            _curExecContext = null;
            // Determine if any contexts are executing exclusively
            if (contextRemoved)
                IsExecutingExclusive = NumExclusive() > 0;
            // If no more criteria are active in this list, just return
            // Done, indicating there is no current criteria to execute.
            if (_list.Count <= 0)
                return AseUpdateResult.Done;
            // If none of the contexts executed completed, then return 
            // Continue indicating that something is executing and contexts
            // still exist that are not complete. 
            else if (numOk <= 0)
                return AseUpdateResult.Continue;
            return AseUpdateResult.Ok;
        }
        /// <summary>
        /// Stops every context from executing and removes them from the
        /// currently executing list.
        /// </summary>
        public void StopAll()
        {
            StopAll(null);
        }
        /// <summary>
        /// Stop every context except the specified one.
        /// </summary>
        /// <param name="except">If non-null, except this one.</param>
        public void StopAll(AseContext except)
        {
            AseContext node = _list.First;
            AseContext next;
            while (node != null)
            {
                next = node.Next;
                // The kept context is neither stopped nor removed, and no debugger event is sent
                // for it.
                if (node != except)
                {
                    node.Stop();
                    _list.Remove(node);
                    if (node.Debugger != null)
                        node.Debugger.NotifyContextChanged(DebuggerContextChangeType.ContextRemoved, node);
                }
                node = next;
            }
            // Recounted so that a kept exclusive context still holds the flag.
            IsExecutingExclusive = NumExclusive() > 0;
        }

		/// <summary>
		/// Do everything pre-content executing.
		/// </summary>
		/// <param name="newContext"></param>
		/// <param name="interruptType"></param>
		/// <returns></returns>
		protected bool PreAdd(AseContext newContext, AseInterruptType interruptType, out AseContext prevContext)
		{
			// If there IS a running context and the interrupt type is exclusive
			// then make the new context its child.
			if (_curExecContext != null && interruptType == AseInterruptType.Exclusive)
			{
				// If the 'run' context exists, pause it.
				_curExecContext.Paused = true;
				newContext.ParentContext = _curExecContext;
			}
			// Set the current context to the new one.
			prevContext = _curExecContext;
			_curExecContext = newContext;
			return true;
		}

		/// <summary>
		/// Performs required housekeeping for adding a new context after the new context has been 
		/// executed and processed. If calling PreAdd() and PostAdd() directly instead of just Add()
		/// then this needs to be called immediately after executing a new context so all of the 
		/// pending-results are properly processed from executing a new context.
		/// </summary>
		protected AseUpdateResult PostAdd(AseContext prevContext, AseContext newContext, AseUpdateResult execResult)
		{
			// Restored first so that a failing or finished new context never stays marked as the
			// one executing.
			_curExecContext = prevContext;

			if (execResult == AseUpdateResult.Error)
			{
				// On error the new context is not added, so only its parent is notified and no
				// debugger removal event is sent.
				if (newContext != null)
					newContext.NotifyParentContext();
			}
			else if (execResult != AseUpdateResult.Done)
			{
				// The new context is not complete yet, so add it to the list.
				_list.Add(newContext);
				if (newContext.Debugger != null)
					newContext.Debugger.NotifyContextChanged(DebuggerContextChangeType.ContextAdded, newContext);
				// The flag only rises here; it falls when Update recounts or StopAll clears it.
				if (newContext.InterruptType == AseInterruptType.Exclusive)
					IsExecutingExclusive = true;
			}
			return execResult;
		}
		/// <summary>
		/// Get the number of active exclusive criteria that are currently executing or
		/// are just waiting to be executed.
		/// </summary>
		/// <returns></returns>
		private int NumExclusive()
		{
			int count = 0;
			// Traverse list of ases contexts
			for (AseContext node = _list.First; node != null; node = node.Next)
			{
				// Contexts that are in the list but not running do not count, so a stopped
				// exclusive context no longer blocks new exclusive ones.
				if (node.IsRunning && node.InterruptType == AseInterruptType.Exclusive)
					++count;
			}
			return count;
		}

		#region Enumeration

		public IEnumerator<AseContext> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
        
        //
        // Fields
        //
        // List of contexts that are running
        private LinkList<AseContext> _list;
        private bool _isExecutingExclusive;
        private AseContext _curExecContext;
        //
        // References
        protected AseEngine _engine;
	}
}
