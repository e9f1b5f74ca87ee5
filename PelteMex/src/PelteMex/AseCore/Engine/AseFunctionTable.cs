/*
 * Builds and searches the engine's map from case-insensitive action names to overload groups.
 * Registration reflects over a type's public declared methods and properties, optionally bound to
 * one object, reads ActionAttr metadata and a resource manager for descriptions, and files each
 * method under its global name, appending to an existing AseFunctionTableItem when the name is
 * already taken. Lookups find the item by name and let it choose the first overload whose
 * parameters match the values given.
 */
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseActionCommon;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Linq;

namespace PelteMex.AseCore.Engine
	{
	public class AseFunctionTable : IAseFunctionInfoStore
		{
		protected AseEngine _owner;
		protected Dictionary<string, AseFunctionTableItem> _table;

		public AseEngine Engine {get{return _owner;}}
		
		public IEnumerator GetEnumerator()
			{
			return _table.Values.GetEnumerator();
			}

		private AseFunctionTable() {}

		public AseFunctionTable(AseEngine owner)
			{
			_owner = owner;
			_table = new Dictionary<string, AseFunctionTableItem>(100, StringComparer.OrdinalIgnoreCase);
			}

		public void Print()
			{
			foreach (KeyValuePair<string, AseFunctionTableItem> raw in _table)
				raw.Value.Print();
			}

		/// <summary>
		/// Registering an object binds its instance methods to it; the friendly type info, if
		/// given, is recorded on the engine first.
		/// </summary>
		public void Add(object ownerObj, bool requireAttribute, AseTypeInfo info)
			{
			if (ownerObj == null)
				return;

			Type type = ownerObj.GetType();

			if (info != null)
				{
				_owner.RegisterType(type, info);
				}

			Add(ownerObj, type, requireAttribute);
			}
		
		/// <summary>
		/// Registering a type leaves the owner null, so instance methods get an implicit first
		/// argument for their target.
		/// </summary>
		public void Add(Type type, bool requireAttribute, AseTypeInfo info)
			{
			if (type == null)
				return;

			if (info != null)
				{
				_owner.RegisterType(type, info);
				}

			Add(null, type, requireAttribute);
			}

		/// <summary>
		/// False means the name is unknown or no overload accepts the values; true means a call was
		/// made, even if its result is null.
		/// </summary>
		public bool TryExecute(AseContext context, string funcName, out object rtrnVal, params object[] paramVals)
			{
			AseFunctionTableItem item;
			rtrnVal = null;

			if (!_table.TryGetValue(funcName, out item))
				return false;

			return item.TryExecute(context, paramVals, out rtrnVal);
			}

		public bool TryExecute(AseContext context, AseFunctionCall call, out object rtrnVal)
			{
			if (call == null)
				{
				rtrnVal = null;
				return false;
				}

			return TryExecute(context, call.Name, out rtrnVal, call.Params);
			}

		public AseFunction FindFunction(AseContext context, string funcName, params object[] paramVals)
			{
			AseFunctionTableItem item;

			if (!_table.TryGetValue(funcName, out item))
				return null;

			return item.FindFunction(context, paramVals);
			}

		public AseFunctionInfo FindFunction(string funcName, int numParams)
			{
			AseFunctionTableItem item;

			if (!_table.TryGetValue(funcName, out item))
				return null;

			return item.FindFunction(numParams);
			}

		public void EnumFunctions(AseFunctionEnumDelegate callback)
			{
			if (callback == null)
				return;

			foreach (KeyValuePair<string, AseFunctionTableItem> raw in _table)
				{
                foreach (AseFunctionInfo item in raw.Value.FunctionList)
                    callback(item);
                }
			}


		// Internal methods
		private void Add(object ownerObj, Type type, bool requireAttribute)
			{
			// The class-level attribute is passed down as the owner attribute for every member,
			// supplying default categories, name and description key.
			object[] attrs = type.GetCustomAttributes(typeof(ActionAttr), false);
			ActionAttr attr = (attrs.Length > 0) ? (ActionAttr)attrs[0] : null;

			MethodInfo[] methods = type.GetMethods(BindingFlags.DeclaredOnly
				| BindingFlags.Instance
				| BindingFlags.InvokeMethod
				| BindingFlags.Public
				| BindingFlags.Static);

			// Descriptions come from the type's own embedded resources when present, otherwise
			// from those of AseBuiltins.
			ResourceManager resMngr = GetResourceMngr(type);
			if (resMngr == null)
				resMngr = GetResourceMngr(typeof(AseBuiltins));

			foreach (MethodInfo info in methods)
				{
				attrs = info.GetCustomAttributes(typeof(ActionAttr), false);
				ActionAttr memberAttr = attrs.Length > 0 ? (ActionAttr)attrs[0] : null;

				// With requireAttribute only members carrying ActionAttr qualify; an attribute
				// with Ignore set excludes a member either way. Special-name methods such as
				// property accessors are skipped here and handled by AddProperties.
				if (!requireAttribute || memberAttr != null)
					{
					if (memberAttr == null || !memberAttr.Ignore)
						{
						if (!info.IsSpecialName)
							Add(ownerObj, type, info, memberAttr != null ? memberAttr.NameOverride : null,
								memberAttr, attr, resMngr);
						}
					}
				}

			AddProperties(ownerObj, type, attr, resMngr, requireAttribute);
			}

		private void AddProperties(object ownerObj, Type type,
			ActionAttr ownerAttr, ResourceManager resMngr, bool requireAttribute)
			{
			BindingFlags flags = BindingFlags.DeclaredOnly
				| BindingFlags.GetProperty
				| BindingFlags.Instance
				| BindingFlags.Public
				| BindingFlags.Static;

			PropertyInfo[] properties = type.GetProperties(flags);
			foreach (PropertyInfo info in properties)
				{
				bool require = requireAttribute;

				object[] attrs = info.GetCustomAttributes(typeof(ActionAttr), false);
				ActionAttr memberAttr = attrs.Length > 0 ? (ActionAttr)attrs[0] : null;

				// An attribute on the property itself satisfies requireAttribute for both of its
				// accessors.
				if (require && memberAttr != null)
					require = false;

				if (memberAttr != null && memberAttr.Ignore)
					continue;

				string nameOverride = memberAttr != null ? memberAttr.NameOverride : null;

				// Readable and writable properties produce separate Get and Set functions.
				if (info.CanRead)
					AddProperty(ownerObj, type, info, nameOverride, memberAttr, ownerAttr, resMngr, require, true);
				if (info.CanWrite)
					AddProperty(ownerObj, type, info, nameOverride, memberAttr, ownerAttr, resMngr, require, false);
				}
			}

		private void AddProperty(object ownerObj, Type type, PropertyInfo info,
			string nameOverride, ActionAttr attr, ActionAttr ownerAttr, ResourceManager resMngr, bool requireAttribute,
			bool isGet)
			{
			MethodInfo method = isGet ? info.GetGetMethod(false) : info.GetSetMethod(false);
			if (method == null)
				return;

			object[] attrs = method.GetCustomAttributes(typeof(ActionAttr), false);
			ActionAttr got = null;

			// An attribute on the accessor takes precedence and is merged with the property's
			// attribute through Override.
			if (attrs.Length > 0)
				{
				got = (ActionAttr)attrs[0];
				got.Override(attr);
				attr = got;
				}

			if (requireAttribute && attr == null)
				return;

			string globalName;

			// Naming example: a property Width with no overrides gives GetWidth and SetWidth; a
			// property override Size gives GetSize and SetSize; an accessor's own NameOverride is
			// used as is, without a prefix.
			if (got != null && got.NameOverride != null && got.NameOverride.Length > 0)
				globalName = got.NameOverride;
			else if (nameOverride != null && nameOverride.Length > 0)
				globalName = (isGet ? "Get" : "Set") + nameOverride;
			else
				globalName = (isGet ? "Get" : "Set") + info.Name;
			
			Add(ownerObj, type, method, globalName, attr, ownerAttr, resMngr);
			}

		// Assumes non-NULL ownerObj means non static function
		private void Add(object ownerObj, Type ownerType, MethodInfo info, string nameOverride,
			ActionAttr attr, ActionAttr ownerAttr, ResourceManager resMngr)
			{
			if (info == null)
				return;

			string globalName = (nameOverride != null && nameOverride.Length > 0)
				? nameOverride : info.Name;

			AseFunctionTableItem item;

			// Same-named methods, including overloads and names shared across types, become
			// overloads of one item in registration order.
			if (_table.TryGetValue(globalName, out item))
				item.Add(ownerObj, ownerType, info, globalName, attr, ownerAttr, resMngr);
			else
				_table.Add(globalName, new AseFunctionTableItem(this, ownerObj, ownerType, info, globalName, attr, ownerAttr, resMngr));
			}

		// Reflection::GetResources was removing newlines
		private ResourceManager GetResourceMngr(Type type)
			{
			string[] resources = type.Assembly.GetManifestResourceNames();
			string searchName = type.FullName + ".resources";

			// The manifest name is matched ignoring case against the type's full name plus
			// .resources, and a manager is made only when it exists.
			if (!String.IsNullOrEmpty(resources.FirstOrDefault(x => String.Equals(x, searchName, StringComparison.OrdinalIgnoreCase))))
				return new ResourceManager(type);
			else
				return null;
			}

		internal static string GetResourceString(ResourceManager resMngr, string keyVal, string defVal)
			{
			string value = null;

			// Returns defVal when the manager or key is null, the lookup throws, or the key is
			// absent.
			if (resMngr != null && keyVal != null)
				{
				try
					{
					value = resMngr.GetString(keyVal);
					}
				catch
					{
					}
				}

			return (value != null) ? value : defVal;
			}
		}
	}
