/*
 * Groups every registered function that shares one global name, kept in the order they were added.
 * Both FindFunction forms return the first function that matches, so an earlier registration wins
 * when several overloads could accept the same values, and TryExecute runs the one found against
 * the context.
 */
using PelteMex.AseCore.Base;
using PelteMex.AseActionCommon;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Resources;

namespace PelteMex.AseCore.Engine
	{
	public class AseFunctionTableItem
		{
		protected AseFunctionTable _owner;
		protected List<AseFunction> _functionList;
		protected string _name;

		public AseFunctionTable FunctionTable {get{return _owner;}}
		public string Name {get {return _name;}}
		/// <summary>
		/// Callers get a read-only wrapper; new overloads enter only through Add.
		/// </summary>
		public ReadOnlyCollection<AseFunction> FunctionList {get {return _functionList.AsReadOnly();}}
		
		// Make sure to check for duplicates already
		protected internal AseFunctionTableItem(AseFunctionTable owner, object ownerObj, Type ownerType, MethodInfo info,
			string name, ActionAttr attr, ActionAttr ownerAttr, ResourceManager resMngr)
			{
			_owner = owner;
			_functionList = new List<AseFunction>();
			_name = name;

			Add(ownerObj, ownerType, info, name, attr, ownerAttr, resMngr);
			}

		public override string ToString()
			{
			return _name;
			}

		public bool TryExecute(AseContext context, object[] paramVals, out object rtrnVal)
			{
			AseFunction item = FindFunction(context, paramVals);
			if (item == null)
				{
				rtrnVal = null;
				return false;
				}

			rtrnVal = item.Execute(context, paramVals);

			// True only reports that a match was found; a call that failed inside Execute still
			// returns true with a null result.
			return true;
			}

		public AseFunction FindFunction(AseContext context, object[] paramVals)
			{
			for (int i = 0; i < _functionList.Count; i++)
				{
				AseFunction item = _functionList[i];
				if (item.IsMatch(context, paramVals))
					return item;
				}

			return null;
			}

		public AseFunctionInfo FindFunction(int numParams)
			{
			for (int i = 0; i < _functionList.Count; i++)
				{
				AseFunctionInfo item = _functionList[i];
				if (item.IsMatch(numParams))
					return item;
				}

			return null;
			}

		public void Print()
			{
			foreach (AseFunction func in _functionList)
				Console.WriteLine(func.GetPrototypeString(true));
			}

		protected internal void Add(object ownerObj, Type ownerType, MethodInfo info,
			string name, ActionAttr attr, ActionAttr ownerAttr, ResourceManager resMngr)
			{
			_functionList.Add(new AseFunction(this, ownerObj, ownerType, info, attr, ownerAttr, resMngr));
			}
		}
	}
