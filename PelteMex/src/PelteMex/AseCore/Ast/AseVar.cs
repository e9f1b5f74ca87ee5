/*
 * Models script variables in three shapes: a single value, a list of single-value cells addressed
 * from index 1, and a table, plus a named table row and a column descriptor. The base class gives
 * empty defaults, and each shape overrides value access, element access, cloning and XML
 * load/save. ConvertTo asks the source's CanConvertTo and then builds the target shape through its
 * copying constructor. A list keeps its logical size in _maxUsed, separate from the backing List's
 * Count. GuaranteeIndex pads the backing list with empty cells, and Save writes only the used
 * prefix, so a reload restores the same Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseCore.Engine;
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
    /// <summary>
    /// The base Value getter returns null and its setter drops the value, so only subclasses carry
    /// data; Type records which shape an instance is.
    /// </summary>
    public class AseVariable
	{
		#region Consts

		public const string XmlAttr_Type = "type";
		/// <summary>
		/// Caps zero-based list slots (a slot must be below 10000) and the length of a shuffle
		/// array.
		/// </summary>
		protected const int MAX_LIST_SIZE = 10000;
		/// <summary>
		/// ValidateIndex subtracts this from every incoming index, so index 1 maps to slot 0 and
		/// index 0 is rejected.
		/// </summary>
		public const int BASE_ARRAY_INDEX = 1; // use base 1 on arrays

		#endregion

		#region Fields

		public AseVarType Type;

		#endregion

		#region Properties

		public virtual object Value
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
		#endregion

		#region AseVar

		public AseVariable( AseVarType type )
		{
			Type = type;
		}

		#endregion

		#region ConvertTo

		/// <summary>
		/// Returns the same instance both when it already has the requested shape and when
		/// CanConvertTo refuses, so a caller cannot tell these apart. For example, a list asked for
		/// Variable comes back unchanged, because AseListVar allows only Table. It returns null
		/// only for a shape value that none of the three branches handle.
		/// </summary>
		public AseVariable ConvertTo( AseVarType type )
		{
			if( Type == type || !CanConvertTo( type ) )
			{
				return this;
			}

			if( type == AseVarType.Variable )
			{
				return new AseSingleVar( this );
			}

			if( type == AseVarType.List )
			{
				// Passing false makes the new list share the source's cells rather than cloning
				// them.
				return new AseListVar( this, false );
			}

			if( type == AseVarType.Table )
			{
				return new AseTableVar( this, false );
			}

			return null;
		}

		#endregion

		#region Clone

		public virtual AseVariable Clone()
		{
			return null;
		}

		#endregion

		#region GetElement

		public virtual object GetElement( object index1, object index2 )
		{
			return null;
		}

		#endregion

		#region GetElementRef

		public virtual AseVariable GetElementRef( object index1, object index2 )
		{
			return null;
		}

		#endregion

		#region Load/Save

		public virtual void Load( XPathNavigator node )
		{
			return;
		}

		public virtual void Save( XmlWriter writer )
		{
			return;
		}

		#endregion

		#region CanConvertTo

		protected virtual bool CanConvertTo( AseVarType type )
		{
			return false;
		}
		#endregion

		#region ToInt

		/// <summary>
		/// Anything Convert.ToInt32 throws on becomes -1, which lies below BASE_ARRAY_INDEX, so the
		/// index checks then reject it.
		/// </summary>
		protected int ToInt( object obj )
		{
			try
			{
				return Convert.ToInt32( obj );
			}
			catch
			{
				return -1;
			}
		}

		#endregion
		#region factory

		/// <summary>
		/// Builds an empty variable of the requested shape, or returns null for any other type
		/// value.
		/// </summary>
		public static AseVariable Factory(AseVarType type)
        {
            if (type == AseVarType.Variable)
            {
                return new AseSingleVar();
            }

            if (type == AseVarType.List)
            {
                return new AseListVar();
            }

            if (type == AseVarType.Table)
            {
                return new AseTableVar();
            }

            return null;

        }

        #endregion
	}

	public class AseSingleVar : AseVariable
	{
		#region Fields

		protected object _value;

		#endregion

		#region Properties

		public override object Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		#endregion

		#region AseSingleVar

		public AseSingleVar()
			: base( AseVarType.Variable )
		{
		}

		/// <summary>
		/// An AseVariable argument is unwrapped to its Value rather than nested; an AseListVar's
		/// Value is the list itself, so the cell ends up holding that list object.
		/// </summary>
		public AseSingleVar( object value )
			: this()
		{
			AseVariable srcVar = value as AseVariable;
			if( srcVar != null )
			{
				_value = srcVar.Value;
			}
			else
			{
				_value = value;
			}
		}

		/// <summary>
		/// A null source leaves _value null.
		/// </summary>
		public AseSingleVar( AseVariable srcVar )
			: base( AseVarType.Variable )
		{
			if( srcVar == null )
			{
				return;
			}

			_value = srcVar.Value;
		}

		#endregion

		#region Clone

		/// <summary>
		/// The held object itself is not copied, so a reference-type value is shared between the
		/// clone and the original.
		/// </summary>
		public override AseVariable Clone()
		{
			return new AseSingleVar( this._value );
		}

		#endregion

		#region GetElement

		public override object GetElement( object index1, object index2 )
		{
			return _value;
		}

		#endregion

		#region GetElementRef

		/// <summary>
		/// Indexes are ignored and this instance is returned, so writing through the reference
		/// changes this variable.
		/// </summary>
		public override AseVariable GetElementRef( object index1, object index2 )
		{
			return this;
		}

		#endregion

		#region Load/Save

		public const string XmlNode_Root = "var";

		public const string XmlAttr_ClassName = "class";
		public const string XmlAttr_Value = "value";

		/// <summary>
		/// Leaves _value as it was when either attribute is missing or empty. Save omits the value
		/// attribute for an empty value string, so such a var keeps its old value on load. An
		/// unresolvable class name makes GetType return null, which matches no branch.
		/// </summary>
		public override void Load( XPathNavigator node )
		{
			string className = node.GetAttribute( XmlAttr_ClassName, string.Empty );
			string valueString = node.GetAttribute( XmlAttr_Value, string.Empty );

			if( className == null || className.Length <= 0
				|| valueString == null || valueString.Length <= 0 )
			{
				return;
			}

			// Save writes Type.ToString(), the full type name such as System.Int32, which is what
			// GetType resolves here.
			Type valueType = System.Type.GetType( className );

			if( valueType == typeof( string ) )
			{
				_value = valueString;
			}
			else if( valueType == typeof( bool ) )
			{
				_value = TextConverter.Bool( valueString, false );
			}
			else if( valueType == typeof( int ) )
			{
				_value = TextConverter.Int( valueString, 0 );
			}
			else if( valueType == typeof( float ) )
			{
				_value = TextConverter.Float( valueString, 0 );
			}
			else if( valueType == typeof( double ) )
			{
				_value = TextConverter.Double( valueString, 0 );
			}
			else if( valueType != null && valueType.IsSubclassOf( typeof( AseType ) ) )
			{
				// Use reflection to get the constructor
				ConstructorInfo constInfo = valueType.GetConstructor( System.Type.EmptyTypes );
				// Only AseType subclasses with a public parameterless constructor can be restored;
				// otherwise _value is left unset. The new instance then parses valueString itself.
				if( constInfo == null )
				{
					return;
				}

				_value = constInfo.Invoke( new object[ 0 ] );
				if( _value == null )
				{
					return;
				}

				( (AseType) _value ).Load( node, valueString );
			}
		}

		/// <summary>
		/// Always writes one var element; a null value gives an element with no attributes, which
		/// Load reads back as unset. An AseType value chooses its own value string and may replace
		/// the type name through the ref argument.
		/// </summary>
		public override void Save( XmlWriter writer )
		{
			writer.WriteStartElement( XmlNode_Root );

			if( _value != null )
			{
				Type valueType = _value.GetType();
				string typeStr = valueType.ToString();
				string valueString = null;

                if (valueType.IsSubclassOf(typeof(AseType)))
                {
                    ((AseType)_value).Save(writer, out valueString, ref typeStr);
                }
                else
                {
                    valueString = _value == null ? string.Empty : _value.ToString();
                }

				writer.WriteAttributeString( XmlAttr_ClassName, typeStr );
				if( !string.IsNullOrEmpty( valueString ) )
				{
					writer.WriteAttributeString( XmlAttr_Value, valueString );
				}
			}

			writer.WriteEndElement();
		}

		#endregion

		#region CanConvertTo

		/// <summary>
		/// A single value may be converted to any of the three shapes.
		/// </summary>
		protected override bool CanConvertTo( AseVarType type )
		{
			return true;
		}
		#endregion

		#region ToString

		public override string ToString()
		{
			if( _value != null )
			{
				return _value.ToString();
			}
			return "NULL";
		}

		#endregion
	}

	/// <summary>
	/// A list whose backing _list can be longer than its logical Count; the slots from _maxUsed
	/// onward are empty padding cells added by GuaranteeIndex.
	/// </summary>
	public class AseListVar : AseVariable
	{
		#region Consts

		public const string XmlNode_Root = "list";
		private const int _minCapacity = 100;

		#endregion

		#region Fields

		protected List<AseSingleVar> _list;
		protected int _maxUsed;

		#endregion

		#region Properties

		public AseValueType ValueType
		{
			get;
			set;
		}

		/// <summary>
		/// Reading gives the list itself. Assigning another list makes both share one backing List
		/// and copies its count, while assigning any non-list value is ignored.
		/// </summary>
		public override object Value
		{
			get
			{
				return this;
			}
			set
			{
				AseListVar srcVar = value as AseListVar;
				if( srcVar == null )
				{
					return;
				}

				_list = srcVar._list;
				SetMaxUsed( srcVar._maxUsed );
			}
		}

		public int Count
		{
			get
			{
				return _maxUsed;
			}
		}

		#endregion

		#region AseListVar

		public AseListVar()
			: base( AseVarType.List )
		{
			_list = new List<AseSingleVar>();
		}

		/// <summary>
		/// A single value becomes element 1. A list is copied, and for a table its row 1 is copied;
		/// cloneData decides whether cells are cloned or shared.
		/// </summary>
		public AseListVar( AseVariable srcVar, bool cloneData )
			: this()
		{
			if( srcVar == null )
			{
				return;
			}

			if( srcVar.Type == AseVarType.Variable )
			{
				SetElement( BASE_ARRAY_INDEX, ( (AseSingleVar)srcVar ).Value );
			}
			else if( srcVar.Type == AseVarType.List )
			{
				CloneList( srcVar as AseListVar, cloneData );
			}
			else if( srcVar.Type == AseVarType.Table )
			{
				CloneList( ( (AseTableVar)srcVar ).GetRow( BASE_ARRAY_INDEX ), cloneData );
			}
		}

		/// <summary>
		/// Appends only the first _maxUsed cells and skips the padding. It is used only on a
		/// freshly built, empty _list, so setting Capacity to the exact count is valid. Shared
		/// cells mean that a write through GetElementRef shows in both lists, but SetElement swaps
		/// in a new cell and breaks that link.
		/// </summary>
		private void CloneList( AseListVar srcListVar, bool cloneData )
		{
			if( srcListVar == null )
			{
				return;
			}

			List<AseSingleVar> srcList = srcListVar._list;

			_list.Capacity = srcListVar._maxUsed;
			ValueType = srcListVar.ValueType;

			for( int i = 0; i < srcListVar._maxUsed; i++ )
			{
				_list.Add( cloneData ? (AseSingleVar)srcList[ i ].Clone() : srcList[ i ] );
			}


			SetMaxUsed( srcListVar._maxUsed );
		}

		public AseListVar( params object[] items )
			: this()
		{
			SetValues( items );
		}

		/// <summary>
		/// Each item is wrapped in a new cell, and AseVariable items are unwrapped to their Value,
		/// so the count equals the number of items with no padding.
		/// </summary>
		public AseListVar( IEnumerable enumList )
			: this()
		{
			_maxUsed = 0;

			if( enumList != null )
			{
				foreach( object o in enumList )
				{
					_list.Add( new AseSingleVar( o ) );
					++_maxUsed;
				}

				SetMaxUsed( _maxUsed );
			}
		}

		/// <summary>
		/// Replaces all contents, and the count becomes exactly items.Length.
		/// </summary>
		public void SetValues( object[] items )
		{
			_list.Clear();
			int count = items.Length;

			for( int i = 0; i < count; ++i )
			{
				_list.Add( new AseSingleVar( items[ i ] ) );
			}

			SetMaxUsed( count );
		}
		#endregion

		#region NewShuffleList

		public static AseListVar NewShuffleList( AseContext context, int numItems )
		{
			// An int[] does not convert to object[], so it binds to the IEnumerable constructor
			// and each shuffled index becomes its own cell.
			return new AseListVar( ShuffleArray( context, numItems, false ) );
		}

		/// <summary>
		/// Negative counts become 1 and counts above MAX_LIST_SIZE are clamped; zero yields an
		/// empty array because rand.Next(0) returns 0 and no swaps happen. For 3 items on a
		/// one-based index it starts from [1,2,3] and makes 6 to 8 random pair swaps using the
		/// context's shared Random.
		/// </summary>
		public static int[] ShuffleArray( AseContext context, int numItems, bool zeroBase )
		{
			Random rand = context.Random;
			if( numItems < 0 )
			{
				numItems = 1;
			}
			else if( numItems > MAX_LIST_SIZE )
			{
				numItems = MAX_LIST_SIZE;
			}
			int[] shuffledVals = new int[ numItems ];

			// create the unshuffled array
			int i;
			int baseIdx = zeroBase ? 0 : BASE_ARRAY_INDEX;
			for( i = 0; i < numItems; i++ )
			{
				shuffledVals[ i ] = i + baseIdx;
			}

			int shuffleCount = numItems * 2 + ( rand.Next( numItems ) );
			for( i = 0; i < shuffleCount; i++ )
			{
				int idx1 = rand.Next( numItems );
				int idx2 = rand.Next( numItems );

				int val = shuffledVals[ idx1 ];
				shuffledVals[ idx1 ] = shuffledVals[ idx2 ];
				shuffledVals[ idx2 ] = val;
			}

			return shuffledVals;
		}

		#endregion
		#region Public Methods

		#region Clear
		public void Clear()
		{
			_list.Clear();
			SetMaxUsed( 0 );
		}
		#endregion
		#region Clone

		public override AseVariable Clone()
		{
			return new AseListVar( this, true );
		}
		#endregion
		#region EnumItems
		/// <summary>
		/// Yields the live cell objects up to Count, not copies, so setting their Value changes the
		/// list.
		/// </summary>
		public IEnumerable<AseVariable> EnumItems()
		{
			if( _list.Count <= 0 )
			{
				yield break;
			}

			for( int i = 0; i < _maxUsed; ++i )
			{
				yield return _list[ i ];
			}
		}

		#endregion

		#region IsEmpty

		/// <summary>
		/// True for an empty list and for a list whose used cells all hold null.
		/// </summary>
		public bool IsEmpty()
		{
			// determine if every used element of our list is null.

			int numElements = this._maxUsed;
			for( int i = 0; i < numElements; i++ )
			{
				AseSingleVar var = _list[ i ];

				if( var != null && var.Value != null )
				{
					return false;
				}
			}

			return true;
		}

		#endregion
		#region DeleteElement

		/// <summary>
		/// Only indexes inside the used range are accepted; later cells shift down by one. For
		/// example, deleting index 2 from a 3-item list removes slot 1 and leaves Count at 2.
		/// </summary>
		public void DeleteElement( object index )
		{
			if( index == null )
			{
				return;
			}

			int i = ToInt( index );

			if( !ValidateIndex( ref i, false ) )
			{
				return;
			}

			_list.RemoveAt( i );
			SetMaxUsed( _maxUsed - 1 );
		}

		#endregion
		#region InsertElement

		/// <summary>
		/// With Count 3, inserting at 2 places the value in slot 1 and raises Count to 4. Inserting
		/// at 6 first has GuaranteeIndex pad the list and set Count to 6, then places the value at
		/// index 6.
		/// </summary>
		public void InsertElement( object index, object value )
		{
			if( index == null )
			{
				return;
			}

			int i = ToInt( index );
			int lastUsed = _maxUsed;

			if( !GuaranteeIndex( ref i ) )
			{
				return;
			}

			_list.Insert( i, new AseSingleVar( value ) );

			// The bump applies only when GuaranteeIndex did not already grow the count, so a
			// past-the-end insert is not counted twice.
			if( _maxUsed == lastUsed )
			{
				SetMaxUsed( _maxUsed + 1 );
			}
		}
		#endregion
		#region SwapElements

		/// <summary>
		/// Both indexes must be in the used range; swapping exchanges cell objects, not values.
		/// </summary>
		public void SwapElements( object index1, object index2 )
		{
			if( index1 == null || index2 == null )
			{
				return;
			}

			int i1 = ToInt( index1 );
			int i2 = ToInt( index2 );

			if( !ValidateIndex( ref i1, false ) || !ValidateIndex( ref i2, false ) )
			{
				return;
			}

			if( i1 == i2 )
			{
				return;
			}

			AseSingleVar val = _list[ i1 ];
			_list[ i1 ] = _list[ i2 ];
			_list[ i2 ] = val;
		}
		#endregion
		#region ShuffleElements

		/// <summary>
		/// Rebuilds _list from a zero-based permutation of the used cells, so any padding is
		/// dropped while Count stays the same. A backing list shared through Value is detached
		/// here.
		/// </summary>
		public void ShuffleElements( AseContext context )
		{
			int[] shuffleElements = ShuffleArray( context, _maxUsed, true );

			List<AseSingleVar> shuffledList = new List<AseSingleVar>( _maxUsed );

			foreach( int idx in shuffleElements )
			{
				shuffledList.Add( _list[ idx ] );
			}

			_list = shuffledList;
		}
		#endregion
		#region ToString
		public override string ToString()
		{
			return ( _list != null ) ? "List[" + Count + "]" : "List[0]";
		}
		#endregion

		#endregion

		#region Private methods

		#region GetElement (int)
		/// <summary>
		/// Reads by index starting at 1 and returns null outside the used range rather than growing
		/// the list.
		/// </summary>
		public object GetElement( int index )
		{
			if( !ValidateIndex( ref index, false ) )
			{
				return null;
			}

			AseSingleVar valueVar = _list[ index ];
			return ( valueVar != null ) ? valueVar.Value : null;
		}
		#endregion
		#region GetElement (object, object)

		/// <summary>
		/// A null first index returns the whole list; the second index is ignored.
		/// </summary>
		public override object GetElement( object index1, object index2 )
		{
			if( index1 != null )
			{
				return GetElement( ToInt( index1 ) );
			}

			return this;
		}
		#endregion

		#region GetElementRef (int)

		/// <summary>
		/// Unlike GetElement, this grows the list so the index exists, which means merely taking a
		/// reference past the end raises Count.
		/// </summary>
		public AseVariable GetElementRef( int index )
		{
			if( !GuaranteeIndex( ref index ) )
			{
				return null;
			}

			return _list[ index ];
		}
		#endregion
		#region GetElementRef (object, object)

		public override AseVariable GetElementRef( object index1, object index2 )
		{
			if( index1 != null )
			{
				return GetElementRef( ToInt( index1 ) );
			}

			return this;
		}
		#endregion

		#region SetElement

		/// <summary>
		/// Puts a new cell in the slot, so references taken earlier from GetElementRef no longer
		/// reach this slot.
		/// </summary>
		public void SetElement( int index, object value )
		{
			if( !GuaranteeIndex( ref index ) )
			{
				return;
			}

			_list[ index ] = new AseSingleVar( value );
		}
		#endregion

		#region Load/Save

		public const string XmlNode_ListItem = "var";


		/// <summary>
		/// Only var children, matched case-insensitively, become cells; other elements are skipped,
		/// and Count becomes the number loaded.
		/// </summary>
		public override void Load( XPathNavigator node )
		{
			_list.Clear();
			ValueType = (AseValueType)TextConverter.Enum( typeof( AseValueType ), node.GetAttribute( XmlAttr_Type, string.Empty ), AseValueType.Text );

			XPathNodeIterator children = node.SelectChildren( XPathNodeType.Element );
			while( children.MoveNext() )
			{
				XPathNavigator child = children.Current;

				string name = child.Name;
				if( string.Equals( name, XmlNode_ListItem, StringComparison.OrdinalIgnoreCase ) )
				{
					AseSingleVar var = new AseSingleVar();
					var.Load( child );
					_list.Add( var );
				}
			}

			SetMaxUsed( _list.Count );
		}

		public override void Save( XmlWriter writer )
		{
			writer.WriteStartElement( XmlNode_Root );

			writer.WriteAttributeString( XmlAttr_Type, ValueType.ToString() );

			// Only write out the portion of the list that's actually in use
			for( int i = 0; i < _maxUsed; i++ )
			{
				_list[ i ].Save( writer );
			}

			writer.WriteEndElement();
		}

		#endregion

		#region CanConvertTo

		/// <summary>
		/// A list may be converted only to a table.
		/// </summary>
		protected override bool CanConvertTo( AseVarType type )
		{
			return type == AseVarType.Table;
		}

		#endregion

		/// <summary>
		/// On success it rewrites index to a zero-based slot, and on failure it leaves index
		/// unchanged. For example, 1 becomes 0, 0 gives -1 and is rejected, and 10001 gives 10000
		/// and is rejected. Without allowGrow the slot must also be below Count.
		/// </summary>
		private bool ValidateIndex( ref int index, bool allowGrow )
		{
			int newIndex = index;
			newIndex -= BASE_ARRAY_INDEX;

			if( newIndex < 0 )
			{
				return false;
			}

			if( newIndex >= MAX_LIST_SIZE )
			{
				return false;
			}

			if( !allowGrow && newIndex >= _maxUsed )
			{
				return false;
			}

			index = newIndex;
			return true;
		}

		/// <summary>
		/// On an empty list, index 5 gives slot 4 and raises Count to 5; the backing list then
		/// grows to 4+1+100 = 105 empty cells. A slot of 9950 would ask for 10051, which is clamped
		/// to 10000.
		/// </summary>
		private bool GuaranteeIndex( ref int index )
		{
			int newIndex = index;

			if( !ValidateIndex( ref newIndex, true ) )
			{
				return false;
			}

			if( newIndex >= _maxUsed )
			{
				SetMaxUsed( newIndex + 1 );
			}

			if( newIndex >= _list.Count )
			{
				int size = newIndex + 1 + _minCapacity; // if we're asked to grow, grow by at least a number of cells

				if( size >= MAX_LIST_SIZE )
				{
					size = MAX_LIST_SIZE;
				}

				_list.Capacity = size;
				for( int i = _list.Count; i < _list.Capacity; i++ )
				{
					_list.Add( new AseSingleVar() );
				}
			}

			index = newIndex;
			return true;
		}
		/// <summary>
		/// The hook through which every change to the logical count passes.
		/// </summary>
		protected virtual void SetMaxUsed( int val )
		{
			_maxUsed = val;
		}
		#endregion

	}

	/// <summary>
	/// A list with a Name, saved in the same list element as an extra Name attribute; plain list
	/// Load ignores that attribute.
	/// </summary>
	public class AseTableRow : AseListVar
	{
		#region Properties

		public string Name
		{
			get;
			set;
		}

		#endregion

		#region AseTableRow
		public AseTableRow( string name )
			: this( name, (AseVariable)null )
		{
		}

		public AseTableRow( string name, AseVariable srcVar )
			: this( name, srcVar, false )
		{
		}

		public AseTableRow( string name, AseVariable srcVar, bool cloneData )
			: base( srcVar, cloneData )
		{
			Name = name;
		}
		/// <summary>
		/// This goes through the IEnumerable constructor, so each source cell's Value is put into a
		/// new cell rather than sharing the cell.
		/// </summary>
		public AseTableRow( string name, List<AseSingleVar> varList )
			: base( varList )
		{
			Name = name;
		}
		protected override void SetMaxUsed( int val )
		{
			base.SetMaxUsed( val );
		}
		#endregion

		#region Load/Save

		public override void Load( XPathNavigator node )
		{
			_list.Clear();
			ValueType = (AseValueType)TextConverter.Enum( typeof( AseValueType ), node.GetAttribute( XmlAttr_Type, string.Empty ), AseValueType.Text );

			XPathNavigator nameNav = node.SelectSingleNode( "@Name" );
			if( nameNav != null )
			{
				Name = nameNav.Value;
			}

			XPathNodeIterator children = node.SelectChildren( XPathNodeType.Element );
			while( children.MoveNext() )
			{
				XPathNavigator child = children.Current;

				string name = child.Name;
				if( string.Equals( name, XmlNode_ListItem, StringComparison.OrdinalIgnoreCase ) )
				{
					AseSingleVar var = new AseSingleVar();
					var.Load( child );
					_list.Add( var );
				}
			}

			SetMaxUsed( _list.Count );
		}

		public override void Save( XmlWriter writer )
		{
			writer.WriteStartElement( XmlNode_Root );

			writer.WriteAttributeString( XmlAttr_Type, ValueType.ToString() );
			if( Name != null )
			{
				writer.WriteAttributeString( "Name", Name );
			}

			// Only write out the portion of the list that's actually in use
			for( int i = 0; i < _maxUsed; i++ )
			{
				_list[ i ].Save( writer );
			}

			writer.WriteEndElement();
		}
		#endregion
	}

	/// <summary>
	/// Describes one table column and writes it as a column element with attributes, a constraint
	/// child and a CDATA description.
	/// </summary>
	public class AseTableColumn
	{
		#region Consts

		public const string XmlNode_Root = "column";
		public const string XmlNode_Description = "desc";
		public const string XmlAttr_Name = "name";
		public const string XmlAttr_Type = "type";
		public const string XmlAttr_Width = "w";
		public const string XmlAttr_DisplayIndex = "idx";

		public const int DefaultWidth = 100;

		#endregion

		#region Fields

		public string Name;
		public AseValueType ValueType;
		public string Description;
		public int Width;
		public int DisplayIndex;

		/// <summary>
		/// Turns the zero-based DisplayIndex into one-based, never below 1. For example, the unset
		/// value -1 and 0 both give 1, and 4 gives 5.
		/// </summary>
		public int BasedDisplayIndex
		{
			get
			{
				return Math.Max( DisplayIndex + 1, 1 );
			}
		}
		public AseVarConstraint Constraint;

		#endregion

		#region AseTableColumn

		public AseTableColumn()
		{
			ValueType = AseValueType.Object;
			Width = DefaultWidth;
			DisplayIndex = -1;
			Constraint = new AseVarConstraint();
		}

		public AseTableColumn( string name, string description, AseValueType type,
			AseVarConstraint constraint, int width )
		{
			Name = name;
			Description = description;
			ValueType = type;
			Width = width;
			DisplayIndex = -1;
			Constraint = new AseVarConstraint( constraint );
		}

		/// <summary>
		/// The constraint must exist before Copy, which copies into it. A null source leaves Width
		/// and DisplayIndex at 0, unlike the parameterless constructor.
		/// </summary>
		public AseTableColumn( AseTableColumn colLike )
		{
			Constraint = new AseVarConstraint();
			Copy( colLike );
		}

		#endregion

		#region Clone

		public AseTableColumn Clone()
		{
			AseTableColumn clone = new AseTableColumn();
			clone.Copy( this );
			return clone;
		}

		#endregion

		#region Copy
		/// <summary>
		/// Copies into this column's own constraint instance rather than taking the source's
		/// reference.
		/// </summary>
		private void Copy( AseTableColumn col )
		{
			if( col == null )
			{
				return;
			}

			Name = col.Name;
			ValueType = col.ValueType;
			Description = col.Description;
			Width = col.Width;
			DisplayIndex = col.DisplayIndex;
			Constraint.Copy( col.Constraint );
		}
		#endregion

		#region AseTableColumn

		/// <summary>
		/// Load calls Constraint.Load for a cnst child, so the constraint is created first.
		/// </summary>
		public AseTableColumn( XPathNavigator node )
		{
			Constraint = new AseVarConstraint();
			Load( node );
		}

		public void Load( XPathNavigator node )
		{
			Name = node.GetAttribute( XmlAttr_Name, string.Empty );
			ValueType = (AseValueType)TextConverter.Enum( typeof( AseValueType ), node.GetAttribute( XmlAttr_Type, string.Empty ), AseValueType.Text );
			Width = TextConverter.Int( node.GetAttribute( XmlAttr_Width, string.Empty ), DefaultWidth );
			DisplayIndex = TextConverter.Int( node.GetAttribute( XmlAttr_DisplayIndex, string.Empty ), DefaultWidth );

			XPathNodeIterator children = node.SelectChildren( XPathNodeType.Element );
			while( children.MoveNext() )
			{
				XPathNavigator child = children.Current;

				string name = child.Name;
				if( string.Equals( name, XmlNode_Description, StringComparison.OrdinalIgnoreCase ) )
				{
					Description = XmlHelper.ReadCData( child, string.Empty );
				}
				else if( string.Equals( name, "cnst", StringComparison.OrdinalIgnoreCase ) )
				{
					Constraint.Load( child );
				}
			}
		}

		/// <summary>
		/// Writes the constraint before the description; Load accepts those children in either
		/// order.
		/// </summary>
		public void Save( XmlWriter writer )
		{
			writer.WriteStartElement( XmlNode_Root );

			writer.WriteAttributeString( XmlAttr_Name, Name );
			writer.WriteAttributeString( XmlAttr_Type, ValueType.ToString() );
			writer.WriteAttributeString( XmlAttr_Width, Width.ToString() );
			writer.WriteAttributeString( XmlAttr_DisplayIndex, DisplayIndex.ToString() );

			Constraint.Save( writer );

			XmlHelper.WriteCData( writer, XmlNode_Description, Description );

			writer.WriteEndElement();
		}

		#endregion
	}
}
