/*
 * Holds the script engine's shared state: a function table built by reflection, the macro store, a
 * case-insensitive set of global variables and a registry of friendly type names. The function
 * table gets this engine as its owner, so function registration feeds type names back through
 * RegisterType, and AseFunction asks GetTypeName when it describes its parameters. Global
 * variables are reached through the IAseVariableStore methods, which wrap each stored value in a
 * fresh AseVarRef. AddBuiltIns is a separate step after construction, so an engine holds no
 * built-in functions until it is called.
 */
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using System;
using System.Collections.Generic;
using System.Resources;


namespace PelteMex.AseCore.Engine
	{
	/// <summary>
	/// Friendly name and optional description shown for a CLR type; Description stays null when the
	/// one-argument constructor is used.
	/// </summary>
	public class AseTypeInfo
		{
		public string FriendlyName;
		public string Description;

		public AseTypeInfo(string friendlyName)
			{
			FriendlyName = friendlyName;
			}

		public AseTypeInfo(string friendlyName, string description)
			{
			FriendlyName = friendlyName;
			Description = description;
			}

		}
		
	public class AseEngine : PelteMex.AseCore.Ast.IAseVariableStore
		{
		protected const int _maxStackSize = 1000;

		protected AseFunctionTable _functionTable;
		protected IAseMacroStore _macroStore;

		protected Dictionary<string, AseVariable> _globals;
		/// <summary>
		/// Keyed by the simple Type.Name, not the full name, so two types with the same short name
		/// in different namespaces share one entry and the later registration wins.
		/// </summary>
		protected Dictionary<string, AseTypeInfo> _types;

		protected IAseDebugger _debugger;

		public AseFunctionTable FunctionTable {get{return _functionTable;}}
		public IAseMacroStore MacroStore {get{return _macroStore;}}
		public IAseDebugger Debugger {get{return _debugger;}}

		private AseEngine() {}

		public AseEngine(IAseMacroStore macroStore)
			{
			_macroStore = macroStore;
			_functionTable = new AseFunctionTable(this);
			// Both dictionaries ignore case, so script names such as count and COUNT refer to the
			// same global or type.
			_globals = new Dictionary<string, AseVariable>(100, StringComparer.OrdinalIgnoreCase);
			_types = new Dictionary<string, AseTypeInfo>(100, StringComparer.OrdinalIgnoreCase);

			// registering these here as not all apps will function the same
			RegisterType(typeof(bool), "Boolean");
			RegisterType(typeof(double), "Number");
			RegisterType(typeof(AseListVar), "List");
			RegisterType(typeof(AseTableVar), "Table");
			}

		public static string GetInterruptTypeName(AseInterruptType type)
			{
			return type.ToString();
			}
		
		/// <summary>
		/// Only the three known interrupt kinds have text; any other value falls through and gets
		/// no description.
		/// </summary>
		public static string GetInterruptTypeDescription(AseInterruptType type)
			{
			switch (type)
				{
				case AseInterruptType.Concurrent:
					return "This action list can run while any other action list is already running.";

				case AseInterruptType.Exclusive:
					return "Only one exclusive action list can run at a time.";

				case AseInterruptType.Interrupt:
					return "Interrupts currently running action lists.";
				}
			return "";
			}
		
		public void SetDebugger(IAseDebugger debugger)
			{
			_debugger = debugger;
			}

		/// <summary>
		/// The flag passed to Add is requireAttribute: for AsePosition, AseSize and AseRectangle
		/// only members marked with ActionAttr are exposed, while the other types expose every
		/// public declared method and property. A null AseTypeInfo registers the functions without
		/// adding a friendly type name.
		/// </summary>
		public void AddBuiltIns()
			{
            Console.WriteLine("Adding MathFuncs");
            _functionTable.Add(typeof(MathFuncs), false, null);

            Console.WriteLine("Adding AseSizePosType");
            _functionTable.Add(typeof(AseSizePosType), false, new AseTypeInfo("Object"));

            Console.WriteLine("Adding AsePosition");
            _functionTable.Add(typeof(AsePosition), true, new AseTypeInfo("Position"));

            Console.WriteLine("Adding AseSize");
            _functionTable.Add(typeof(AseSize), true, new AseTypeInfo("Size"));

            Console.WriteLine("Adding AseRectangle");
            _functionTable.Add(typeof(AseRectangle), true, new AseTypeInfo("Rectangle"));

            Console.WriteLine("Adding AseColor");
            _functionTable.Add(typeof(AseColor), false, new AseTypeInfo("Color"));

            Console.WriteLine("Adding AseDateTime");
            _functionTable.Add(typeof(AseDateTime), false, new AseTypeInfo("DateTime"));

            Console.WriteLine("Adding AseString");
            _functionTable.Add(typeof(AseString), false, new AseTypeInfo("String"));

            Console.WriteLine("Adding EngineFuncs");
            _functionTable.Add(typeof(EngineFuncs), false, null);

            Console.WriteLine("Adding AseXmlNode");
            _functionTable.Add(typeof(AseXmlNode), false, new AseTypeInfo("XmlNode"));

            Console.WriteLine("Adding ApplicationIntegrationFuncs");
            _functionTable.Add(typeof(ApplicationIntegrationFuncs), false, null);

            Console.WriteLine("Adding TestCompleteFuncs");
            _functionTable.Add(typeof(TestCompleteFuncs), false, null);
			}

		public void RegisterType(Type type, AseTypeInfo info)
			{
			if (info == null)
				return;

			_types[type.Name] = info;
			}
		
		public void RegisterType(Type type, string friendlyName)
			{
			if (type == null)
				return;

			_types[type.Name] = new AseTypeInfo(friendlyName);
			}
		
		public AseTypeInfo GetType(Type type)
			{
			if (type == null)
				return null;

			AseTypeInfo info;

			if (!_types.TryGetValue(type.Name, out info))
				return null;

			return info;
			}

		/// <summary>
		/// Falls back in order: registered friendly name, then the CLR short name, then Unknown
		/// when type is null; for example typeof(double) gives Number and an unregistered
		/// typeof(int) gives Int32.
		/// </summary>
		public string GetTypeName(Type type)
			{
			AseTypeInfo info = GetType(type);
			if (info != null)
				return info.FriendlyName;

			if (type != null)
				return type.Name;

			return "Unknown";
			}


		/// <summary>
		/// Returns null for an unknown name; otherwise a new AseVarRef pointing back at this store
		/// is made on each call.
		/// </summary>
		public AseVarRef GetVariable(string varName)
			{
			AseVariable val;

			if (!_globals.TryGetValue(varName, out val))
				return null;

			return new AseVarRef(this, varName, val);
			}

		public IAseVariableStore SetVariable(string varName, AseVariable var)
			{
			// Adds or replaces the entry; returning the store lets callers chain further sets.
			_globals[varName] = var;
			return this;
			}

		public IEnumerable<AseVarRef> GetVariablesEnumerator()
			{
			// Lazy iterator over the live dictionary, so adding a new global while enumerating
			// makes the next step throw.
			foreach (KeyValuePair<string, AseVariable> raw in _globals)
				yield return new AseVarRef(this, raw.Key, raw.Value);
			}

		}
	}
