using System;

namespace PelteMex.AseCore.Base
{
	/// <summary>
	/// Base action class
	/// </summary>
	public class AseFunctionInfo
	{
		protected object	_ownerObj;
		protected Type		_ownerType;
		protected AseParamInfo[]	_params;
		protected object	_tag;	// custom
		protected string	_descriptionKey;	// description id, use to lookup description for the function
		protected AseActionCommon.ActionCategory _categories;	// used to group functions by category

		// Always NULL if the function doesn't return a value. Notice that the return value is not included
		// in the parameter list (variable "_params" above).
		protected AseParamInfo _returnParam;	

		protected bool _isVarArg = false;		// set to true when the function takes variable numbers of arguments
		protected bool _implicitThis = false;	// set to true if the "this" parameter is defined without using the predifined system enum "$this"
		protected bool _isContextFunc = false;	// set to true if the function is defined for specific context (AtomContext, etc)

		/// <summary>
		/// Retrieve the custom user data associated with the action
		/// </summary>
		public object Tag
		{
			get { return _tag; }
		}

		/// <summary>
		/// Return the name of the action
		/// </summary>
		public virtual string Name
		{
			get { return null; }
		}

		/// <summary>
		/// Returns the localization key for the action
		/// </summary>
		public string DescriptionKey
		{
			get { return _descriptionKey; }
		}

		/// <summary>
		/// The category or categories which can be used to help group actions together based on its use.
		/// </summary>
		virtual public AseActionCommon.ActionCategory Categories
		{
			get { return _categories; }
		}

		/// <summary>
		/// Return value, null if this function doesn't return a value.
		/// </summary>
		public AseParamInfo	ReturnParam
		{
			get { return _returnParam; }
		}
 
		/// <summary>
		/// Parameter list, use IsVarArg to check whether the last parameter is variable
		/// </summary>
		public AseParamInfo[]	Params
		{
			get { return _params; }
		}

		/// <summary>
		/// Same as IsVarArg in AseFunction.
		/// </summary>
		public bool IsVarArg
		{
			get { return _isVarArg; }
		}

		/// <summary>
		/// Set to true when the "this" parameter is explicitly defined in the action function signature.
		/// </summary>
		public bool ImplicitThis
		{
			get { return _implicitThis; }
		}

		/// <summary>
		/// Set to true when the action is defined in class with attribute ContextClass
		/// </summary>
		public bool IsContextFunc
		{
			get { return _isContextFunc; }
		}

		// return the atom object type composing the action
		public Type OwnerType
		{
			get { return _ownerType; }
		}

		public AseFunctionInfo()
		{}

		public AseFunctionInfo( AseFunctionInfo info )
		{
			_ownerObj = info._ownerObj;
			_ownerType = info._ownerType;
			_tag = info._tag;
			_descriptionKey = info._descriptionKey;
			_categories = info._categories;
			_returnParam = info._returnParam;
			_isVarArg = info._isVarArg;
			_implicitThis = info._implicitThis;
			_isContextFunc = info._isContextFunc;

			// Parameter infos are cloned one by one so the copy can be edited without changing the
			// source; the return param is shared, not cloned.
			if (info._params != null)
			{
				_params = new AseParamInfo[info._params.Length];
				for (int i = 0; i < _params.Length; i++)
					_params[i] = info._params[i].Clone();
			}
		}

		/// <summary>
		/// Clone the action info object
		/// </summary>
		public AseFunctionInfo Clone()
		{
			return new AseFunctionInfo( this );
		}

		// return a string UID
		public virtual string GetUID()
		{
			// The UID is prefixed with the type of the first parameter when "this" is implicit,
			// else with the owner object's type, else it is just Name.
			Type typeUsed = null;

			// _params must not be null here; a function with no parameters needs an empty array.
			int numParams = _params.Length;

			if (ImplicitThis == true)
				typeUsed = _params[0].Type;
			else if (_ownerObj != null)
				typeUsed = _ownerObj.GetType();

			string uid;

			if (typeUsed != null)
				uid = typeUsed.Name + "_" + Name;
			else
				uid = Name;

			for (int i = 0; i < _params.Length; i++)
			{
				// Context functions skip their context argument (index 1 with implicit this, index
				// 0 otherwise) so the UID matches the script-visible signature, e.g.
				// "Button_Show_Int32" rather than also naming the context type.
				if (!_isContextFunc || (_implicitThis && i != 1 || !_implicitThis && i != 0) )
					uid += "_" + GetTypeName( _params[i].Type );
			}

			return uid;
		}

		// return a function prototype string for displaying
		public virtual string GetPrototypeString( bool includeTypes )
		{
			string proString;

			// return type
			if (includeTypes && _returnParam != null)
				proString = GetTypeName(_returnParam.Type) + " " + Name + "(";
			else
				proString = Name + "(";

			int numPrinted = 0;

			for (int i = 0; i < _params.Length; i++)
			{
				// The context argument is supplied by the engine, not by the script, so it is left
				// out of the displayed prototype.
				if (_isContextFunc && ( ImplicitThis && i == 1 || !ImplicitThis && i == 0) ) continue;

				if (includeTypes)
				{
					if (numPrinted > 0)
						proString += ", " + GetTypeName(_params[i].Type) + " " + _params[i].Name;
					else
						proString += GetTypeName(_params[i].Type) + " " + _params[i].Name;
				}
				else
				{
					if (numPrinted > 0)
						proString += ", " + _params[i].Name;
					else
						proString += _params[i].Name;
				}
				
				numPrinted++;
			}

			proString += ")";

			return proString;
		}

		/// <summary>
		/// Get the string name for the action param type
		/// </summary>
		/// <param name="type">the parameter type</param>
		/// <returns></returns>
		public virtual string GetTypeName(Type type)
		{
			return null;
		}

		public bool IsMatch(string funcName, int numParams)
		{
			// Name comparison ignores case, so "show" and "Show" match the same function.
			return  CheckLength(numParams) && string.Equals( Name, funcName, StringComparison.OrdinalIgnoreCase );
		}

		public bool IsMatch(int numParams)
		{
			return CheckLength( numParams );
		}

		protected bool CheckLength( int numParams )
		{
			// For a context function with 3 defined params, a script call must pass 2 (or at least
			// 2 when var-arg).
			int numParamsDef = _params.Length;

			// don't count the argument for context func
			if (_isContextFunc)
				numParamsDef--;

			if (_isVarArg)
			{
				// With var-arg, the defined count is a minimum: extra arguments are accepted,
				// fewer are not.
				if (numParams < numParamsDef)
					return false;
			}
			else
			{
				if (numParams != numParamsDef)
					return false;
			}

			return true;
		}
	};
}
