/*
 * Description, exposed through get-only properties, of one action parameter: its type, attribute,
 * name, description and whether it may be left out. The four-argument constructor marks the
 * parameter as required. The copy constructor and Clone produce a new instance that refers to the
 * same Type and ActionParam objects.
 */
using System;
using Ast = PelteMex.AseCore.Ast;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Base
{
	// Describes the request to an action for its params (if any)
	public class AseParamInfo
	{
		protected Type _type;
		protected string _name;
		protected string _description;
		protected bool _isOptional;
		protected ActionParam _attribute;
		
		public Type Type {
			get { return _type; }
		}
		
		public ActionParam Attribute {
			get { return _attribute; }
		}
		
		public string Name {
			get { return _name; }
		}
		
		public string Description {
			get { return _description; }
		}
		
		public bool IsOptional {
			get {
				return _isOptional;
			}
		}

		public AseParamInfo(Type type, ActionParam attribute, string name, string description) : this( type, attribute, name, description, false )
		{
		}

		public AseParamInfo(Type type, ActionParam attribute, string name, string description, bool isOptional)
		{
			_type = type;
			_attribute = attribute;
			_name = name;
			
			_description = description;
			
			_isOptional = isOptional;
		}
		
		public AseParamInfo(AseParamInfo info) : this( info._type, info._attribute, info._name, info._description, info._isOptional )
		{
		}

		public AseParamInfo Clone()
		{
			return new AseParamInfo( this );
		}
	}
}
