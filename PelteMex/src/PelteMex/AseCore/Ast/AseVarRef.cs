/*
 * Ties a name in an IAseVariableStore to the variable stored under it, so a script can assign
 * through it. A new or replacement variable is registered with the store, while a plain value goes
 * straight into the held variable.
 */
namespace PelteMex.AseCore.Ast
{
	public class AseVarRef
	{
		#region Fields

		IAseVariableStore _varStore;
		string _name;
		AseVariable _var;

		#endregion

		#region Properties

		public AseVariable Var
		{
			get
			{
				return _var;
			}
			set
			{
				_var = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		#endregion

		#region AseVarRef

		public AseVarRef( IAseVariableStore varStore, string name, AseVariable var )
		{
			_varStore = varStore;
			_name = name;
			_var = var;
		}

		#endregion

		#region VarString

		public string VarString
		{
			get
			{
				if( _var != null )
				{
					return _var.ToString();
				}
				return "NULL";
			}
		}

		#endregion

		#region SetValue

		/// <summary>
		/// False without a store; registration counts as successful when SetVariable returns
		/// non-null. _var is replaced even when it fails. A plain value written into a held list is
		/// dropped by its Value setter, yet true is still returned.
		/// </summary>
		public bool SetValue( object value )
		{
			if( _varStore == null )
			{
				return false;
			}

			if( value is AseVariable )
			{
				// We could get AseVars instead of plain values
				_var = value as AseVariable;
				return _varStore.SetVariable( _name, _var ) != null;
			}

			if( _var == null )
			{
                _var = new AseSingleVar(value);
				return _varStore.SetVariable( _name, _var ) != null;
			}

			// Just set the value, the var is already in our store
			_var.Value = value;
			return true;
		}

		#endregion
		
	}
}
