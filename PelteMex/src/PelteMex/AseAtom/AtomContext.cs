/*
 * Runs compiled event scripts for screen atoms, one queued event after another. Each event's
 * settings fill six fixed system-object slots, for example thisObject and dragObject, and atoms
 * are wrapped as Ref types first. The nested ContextVarStore puts those slots in front of the
 * shared variable store. Execute starts the first queue item; DoUpdate then moves to each
 * following item once the current one is Finished or Done. For a top-level context the screen is
 * suspended before the first item and resumed after the last.
 */
using System;
using System.Collections.Generic;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using Common.Base;

namespace PelteMex.AseAtom
{
	/// <summary>
	/// An execution context for a script containing any special variables/references needed.
	/// </summary>
	public class AtomContext : AseContext
	{
		/// <summary>
		/// definition for context var name and type
		/// </summary>
		class ObjectDef
		{
			public object _objRef;
			public string _name;

			public ObjectDef( object objRef, string name )
			{
				_objRef = objRef;
				_name = name;
			}

			public ObjectDef( ObjectDef def )
			{
				_objRef = def._objRef;
				_name = def._name;
			}
		};

		/// <summary>
		/// The slot order must match EventObjectType, because SetObject indexes this array with
		/// (int)type and ThisObject reads slot 0.
		/// </summary>
		ObjectDef[] _objects;						 // the objects defined in this context, including this, dragSrc, etc
		AseEvaluator _evaluator;
		MainWindow _mainWin;						 // the function would executed at
		/// <summary>
		/// The store that ContextVarStore falls back to; SharedVariableStore exposes it.
		/// </summary>
		IAseVariableStore _varStore;

		class ContextVarStore : IAseVariableStore
		{
			public ContextVarStore( AtomContext owner )
			{
				_owner = owner;
			}

			/// <summary>
			/// Slot names win over shared variables with the same name (case-insensitive); the
			/// slot's current value comes back wrapped in a new AseSingleVar.
			/// </summary>
			public AseVarRef GetVariable( string varName )
			{
				ObjectDef def = FindObject( varName );

				if (def != null)
					return new AseVarRef( this, varName, new AseSingleVar( def._objRef ) );

				return _owner._varStore.GetVariable( varName );
			}

			public IEnumerable<AseVarRef> GetVariablesEnumerator()
			{
				// Keys are lower-cased and slots are added after the shared variables, so a shared
				// "ThisObject" is replaced by the slot entry.
				Dictionary<string, AseVarRef> addedDic = new Dictionary<string, AseVarRef>();

				foreach (AseVarRef varRef in _owner._varStore.GetVariablesEnumerator())
				{
					addedDic[varRef.Name.ToLower()] = varRef;
				}

				for (int i = 0; i < _owner._objects.Length; i++)
				{
					ObjectDef objDef = _owner._objects[i];
					addedDic[objDef._name.ToLower()] = new AseVarRef(this, objDef._name, new AseSingleVar(objDef._objRef));
				}

				foreach (KeyValuePair<string, AseVarRef> p in addedDic)
				{
					yield return p.Value;
				}
			}

			public IAseVariableStore SetVariable( string varName, AseVariable var )
			{
				ObjectDef def = FindObject( varName );

				// Returning null leaves the slot unchanged.
				if (def != null)	// can't overwrite the system defined variables
					return null;

				return _owner._varStore.SetVariable( varName, var );
			}

			private ObjectDef FindObject( string varName )
			{
				for (int i = 0; i < _owner._objects.Length; i++)
				{
					if (string.Equals( varName, _owner._objects[i]._name, StringComparison.OrdinalIgnoreCase ))
						return _owner._objects[i];
				}

				return null;
			}

			AtomContext _owner;
		}

		ContextVarStore _contextVarStore;

		public override IAseVariableStore SharedVariableStore
		{
			get { return _varStore; }
			// Null falls back to the engine cast as a variable store, which is itself null if the
			// engine does not implement the interface.
			set { _varStore = ( value != null ) ? value : _engine as IAseVariableStore; }
		}

		public override string Description
		{
			get
			{
				string desc = null;

				// Null when no queue item is current.
				if (_queueItems != null && _queueItems.Count > 0 && _curQueueItem >= 0 && _curQueueItem < _queueItems.Count)
				{
					// Builds "Page.Atom.Event": an atom "Btn1" on page "Home" with event "OnClick"
					// gives "Home.Btn1.OnClick"; a page atom gives "Home.OnClick"; with no This
					// setting only "OnClick" remains.
					ScriptEvent ev = _queueItems[_curQueueItem].Event;
					EventObjectSetting[] settings = _queueItems[_curQueueItem].Settings;

					desc = "";

					// build the full path for the atom
					PelteMex.Atom.Atom thisAtom = null;

					for (int i = 0; i < settings.Length; i++)
					{
						if (settings[i].Type == EventObjectType.This)
						{
							thisAtom = settings[i].Value as PelteMex.Atom.Atom;
							break;
						}
					}

					if (!object.ReferenceEquals( thisAtom, null ))
					{
						if (!( thisAtom is Page ) && thisAtom.PageOf() is Page page)
							desc += page.Name + ".";

						desc += thisAtom.Name + ".";
					}

					desc += ev.Name;
				}

				return desc;
			}
		}

		public MainWindow MainWindow
		{
			get { return _mainWin; }
			set { _mainWin = value; }
		}

		public AtomRef ThisObject
		{
			// Null if slot 0 is empty or holds something other than an AtomRef.
			get { return _objects[0]._objRef as AtomRef; }
		}

		/// <summary>
		/// Case-insensitive lookup; returns null both for an unknown name and for an empty slot.
		/// </summary>
		public object	GetObject( string objectName )
		{
			for (int i = 0; i < _objects.Length; i++)
			{
				if (string.Compare( _objects[i]._name, objectName, StringComparison.OrdinalIgnoreCase ) == 0)
					return _objects[i]._objRef;
			}

			return null;
		}


		private AtomContext() : base( (AseEngine)null )
		{
		}

		/// <summary>
		/// All six slots start null, and SetupSysGlobals fills them for each event.
		/// </summary>
		public AtomContext( AseEngine engine, AseEvaluator evaluator, MainWindow mainWin ) : base( engine )
		{
			_evaluator = evaluator;
			_mainWin = mainWin;

			_objects = new ObjectDef[6];

			_objects[0] = new ObjectDef( null, "thisObject" );
			_objects[1] = new ObjectDef( null, "dragObject" );
			_objects[2] = new ObjectDef( null, "targetObject" );
			_objects[3] = new ObjectDef( null, "isMouse" );
			_objects[4] = new ObjectDef( null, "isHighLight" );
			_objects[5] = new ObjectDef( null, "thisActivityName" );

			_contextVarStore = new ContextVarStore( this );
			// base.SharedVariableStore makes the base context resolve variables through the
			// slot-aware store; setting our own property to null then points _varStore, its
			// fallback, at the engine.
			base.SharedVariableStore = _contextVarStore;	// first store var to context var store
			SharedVariableStore = null;				// then give ownership back to engine
		}

		/// <summary>
		/// The ObjectDef references and the context store are shared with the source, not copied,
		/// so slot changes made here are seen by the source and the store's lookups still go
		/// through the source's fallback.
		/// </summary>
		protected AtomContext( AtomContext other ) : base( other )
		{
			_evaluator = other._evaluator;
			_mainWin = other._mainWin;

			_objects = new ObjectDef[6];
			for (int i = 0; i < _objects.Length; i++)
				_objects[i] = other._objects[i];

			_contextVarStore = other._contextVarStore;
			base.SharedVariableStore = _contextVarStore;	// first store var to context var store
			SharedVariableStore = null;				// then give ownership back to engine
		}

		/// <summary>
		/// The queue needs at least one item, because ExecCurQueueItem indexes item 0 directly.
		/// </summary>
		public AseUpdateResult Execute( List< EventQueueItem > eventQueue, AseInterruptType interruptType )
		{
			_queueItems = eventQueue;
			_curQueueItem = 0;
			_interruptType = interruptType;

			return ExecCurQueueItem();
		}

		public object Evaluate(
			AseContextList list,
			AstNode node,
			EventObjectSetting[] settings
			)
		{
			// Passing false means a single evaluation fills the slots but never suspends the
			// screen.
			PreExec( settings, false );
			return Evaluate( list, node );
		}

		public override void SuspendScreen()
		{
			// The host is updated before drawing and input are suspended; ResumeScreen undoes this
			// in reverse order.
			_mainWin.MainWindowHost.Update();
			_mainWin.SuspendDrawing();
			_mainWin.MainWindowHost.SuspendInputMethod();
		}

		public override void ResumeScreen()
		{
			_mainWin.MainWindowHost.ResumeInputMethod( _mainWin.HasChildRectChangedDuringSuspend() );
			_mainWin.ResumeDrawing(true);
		}

		public override void NotifyParentContext()
		{
			// The parent is notified only when there is no queue or the last item is running; with
			// three items, indices 0 and 1 are skipped and 2 forwards.
			if (_queueItems == null || _curQueueItem >= _queueItems.Count - 1)
				base.NotifyParentContext();
		}

		public override bool CanConvertType( object srcObj, Type srcType, bool srcIsThis, Type destType )
		{
			if (srcType == typeof( string ))
			{
				// A string converts to a size/position type only when it is the "this" argument,
				// and to an AtomRef type only when it is not. ConvertType must test the same
				// condition.
				if (( srcIsThis && ( destType == typeof( AseSizePosType ) || destType.IsSubclassOf( typeof( AseSizePosType ) ) ) ) ||
					( !srcIsThis && ( destType == typeof( AtomRef ) || destType.IsSubclassOf( typeof( AtomRef ) ) ) ))
				{
					return true;
				}
			}

			return base.CanConvertType( srcObj, srcType, srcIsThis, destType );
		}

		public override object ConvertType( object srcObj, Type srcType, bool srcIsThis, Type destType )
		{
			if (srcType == typeof( string ))
			{
				if (( srcIsThis && ( destType == typeof( AseSizePosType ) || destType.IsSubclassOf( typeof( AseSizePosType ) ) ) ) ||
					( !srcIsThis && ( destType == typeof( AtomRef ) || destType.IsSubclassOf( typeof( AtomRef ) ) ) ))
				{
					// The string is resolved to a screen object through AtomRef.GetScreenObject,
					// using this context.
					return AtomRef.GetScreenObject( this, (string)srcObj );
				}
			}

			return base.ConvertType( srcObj, srcType, srcIsThis, destType );
		}

		public static AtomRef AtomWrapper( PelteMex.Atom.Atom atom )
		{
			if (atom == null)
				return null;

			// Need to check the line first because some atoms may be inherited from the 
			// line directly instead of the base line (e.g. slide out, text talker)
			AtomRef atomRef;

			// Each CreateFromAtom returns null for atoms it does not handle, and the first
			// non-null wrapper wins, so order decides which Ref type an atom gets.
			if (( atomRef = AtomLineRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomLabelRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomButtonRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomMessageWindowRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomTabControlRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomVideoRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomPageRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomMultipleChoiceQuestionRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomCheckboxRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomSymbolRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomSearchBoxRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			if (( atomRef = AtomGroupBoxRef.CreateFromAtom( atom ) ) != null)
				return atomRef;

			// Has to be handled last because it's the base of all atoms:
			return new AtomRef(atom);	// The base class for atom.
		}


		protected virtual void PreExec( EventObjectSetting[] settings, bool doSuspend )
		{
			SetupSysGlobals( settings );

			// Only a top-level context that is asked to suspend will suspend the screen; nested
			// contexts leave it to their parent.
			if (doSuspend && ParentContext == null)
				SuspendScreen();
		}

		protected override AseUpdateResult DoUpdate()
		{
			AseUpdateResult result = base.DoUpdate();

			// Only a finished or done result advances the queue; other results come back unchanged
			// so the current item keeps running.
			if (( result == AseUpdateResult.Finished || result == AseUpdateResult.Done ) && _queueItems != null)
			{
				// With two items, finishing index 0 starts index 1; finishing index 1 clears the
				// queue and resumes the screen.
				_curQueueItem++;

				if (_curQueueItem < _queueItems.Count)
				{
					result = ExecCurQueueItem();
				}
				else
				{
					_queueItems = null;		// finish
					if (ParentContext == null)
						ResumeScreen();
				}
			}

			return result;
		}

		List< EventQueueItem > _queueItems;
		int	_curQueueItem;
		AseInterruptType _interruptType;


		/// <summary>
		/// 	Setup "global" variables (like this, dragSrc, etc)
		/// </summary>
		protected void SetupSysGlobals( EventObjectSetting[] settings )
		{
			// Every slot is cleared first so values from the previous event do not leak; null
			// settings leave all six slots empty.
			for (int i = 0; i < _objects.Length; i++)
				_objects[i]._objRef = null;

			if (settings != null)
			{
				for (int i = 0; i < settings.Length; i++)
					SetObject( settings[i].Type, settings[i].Value );
			}
		}

		AseUpdateResult ExecCurQueueItem()
		{
			EventQueueItem item = _queueItems[_curQueueItem];
			ScriptEvent ev = item.Event;
			// A missing event or a failed compile gives Error without touching the slots or the
			// screen.
			AstNode rootNode = ev != null ? ev.Compile( _evaluator ) : null;

			if (rootNode == null)
				return AseUpdateResult.Error;

			// Only the first item asks for suspension, so the screen stays suspended across the
			// whole queue.
			PreExec( item.Settings, _curQueueItem == 0 );
			return Execute( rootNode, _interruptType, null );
		}

		void SetObject( EventObjectType type, object obj )
		{
			object objWrapper = obj;

			// Atoms are stored as Ref wrappers, while any other value is stored as given.
			if (obj != null && obj is PelteMex.Atom.Atom)
				objWrapper = AtomWrapper( obj as PelteMex.Atom.Atom );

			_objects[(int)type]._objRef = objWrapper;
		}
	}
}
