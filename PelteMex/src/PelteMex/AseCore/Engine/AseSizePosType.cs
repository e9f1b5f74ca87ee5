using System.Diagnostics.CodeAnalysis;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// Script-facing base where every member is a default: getters return 0 or a new empty value,
	/// and setters and methods do nothing. Subclasses override what they support.
	/// </summary>
	[ActionAttr(null, DescriptionKey = "SizePositionClass_this_DescriptionKey", Category = ActionCategory.SizePosition)]
	public class AseSizePosType : AseType
	{
		/// <summary>
		/// Retrieves the x coordinate of the specified object in the document. 
		/// To retrieve the x coordinate of the upper-left corner of the object in the document, use GetPosition.
		/// </summary>
		public virtual double Xpos
		{
			[ActionAttr(DescriptionKey = "GetXpos_DescriptionKey")]
			[ActionParam("GetXpos_object_desc")]
			get { return 0; }
			
			// The param: target attaches this ActionParam to the setter's implicit value argument,
			// while the unqualified one carries the _object_ key.
			[ActionAttr(DescriptionKey = "SetXpos_DescriptionKey")]
			[ActionParam("SetXpos_object_desc")]
			[param: ActionParam("SetXpos_value_desc")]
			set{}
		}

		/// <summary>
		/// Retrieves the y coordinate of the specified object in the document. 
		/// To retrieve the x and y coordinates of the upper-left corner of the object in the document, use GetPosition.
		/// </summary>
		public virtual double Ypos
		{
			[ActionAttr(DescriptionKey = "GetYpos_DescriptionKey")]
			[ActionParam("GetYpos_object_desc")]
			get { return 0; }
			
			// The getter and setter carry separate description keys, so their texts can differ.
			[ActionAttr(DescriptionKey = "SetYpos_DescriptionKey")]
			[ActionParam("SetYpos_object_desc")]
			[param: ActionParam("SetYpos_value_desc")]
			set { }
		}

		/// <summary>
		/// Retrieves or sets width in document units of the specified object in the document.
		/// </summary>
		public virtual double Width
		{
			[ActionAttr(DescriptionKey = "GetWidth_DescriptionKey")]
			[ActionParam("GetWidth_object_desc")]
			get { return 0; }

			[ActionAttr(DescriptionKey = "SetWidth_DescriptionKey")]
			[ActionParam("SetWidth_object_desc")]
			[param: ActionParam("SetWidth_value_desc")]
			set{}
		}

		/// <summary>
		/// Retrieves or sets the height of the specified object in the document.
		/// </summary>
		public virtual double Height
		{
			[ActionAttr(DescriptionKey = "GetHeight_DescriptionKey")]
			[ActionParam("GetHeight_object_desc")]
			get { return 0; }
			
			[ActionAttr(DescriptionKey = "SetHeight_DescriptionKey")]
			[ActionParam("SetHeight_object_desc")]
			[param: ActionParam("SetHeight_value_desc")]
			set{}
		}

		/// <summary>
		/// Retrieves or sets the position of the upper-left corner of the specified object in relation to 
		/// the upper-left corner of the document workspace.
		/// </summary>
		public virtual AsePosition Position
		{
			// Returns a new default AsePosition on each call; nothing is stored.
			[ActionAttr(DescriptionKey = "GetPosition_DescriptionKey")]
			[ActionParam("GetPosition_object_desc")]
			get { return new AsePosition(); }
			
			// The digit in each key matches the parameter count including the object: SetPosition2
			// takes the object and one value, SetPosition3 the object, x and y. This keeps keys of
			// same-named actions distinct.
			[ActionAttr(DescriptionKey = "SetPosition2_DescriptionKey")]
			[ActionParam("SetPosition2_object_desc")]
			[param: ActionParam("SetPosition2_value_desc")]
			set{}
		}

		/// <summary>
		/// Retrieves or sets the dimensions of the specified object in the document.
		/// </summary>
		public virtual AseSize Size
		{
			// Returns a new default AseSize on each call; nothing is stored.
			[ActionAttr(DescriptionKey = "GetSize_DescriptionKey")]
			[ActionParam("GetSize_object_desc")]
			get { return new AseSize(); }
			
			[ActionAttr(DescriptionKey = "SetSize2_DescriptionKey")]
			[ActionParam("SetSize2_object_desc")]
			[param: ActionParam("SetSize2_value_desc")]
			set{}
		}
		
		/// <summary>
		/// Retrieves or sets the rectangle that represents what should be the property for the
		/// object generally. This will generate the Xpos, Ypos, Width, Height values of the
		/// AseSizePosType object.
		/// </summary>
		public virtual AseRectangle Rectangle
		{
			[ActionAttr(DescriptionKey = "GetRectangle_DescriptionKey")]
			[ActionParam("GetRectangle_object_desc")]
			get { return new AseRectangle(); }
			
			// The property key ends in 2 (object and value), the method SetRectangle key in 5
			// (object, x, y, width, height).
			[ActionAttr(DescriptionKey = "SetRectangle2_DescriptionKey")]
			[ActionParam("SetRectangle2_object_desc")]
			[param: ActionParam("SetRectangle2_value_desc")]
			set{}
		}

		/// <summary>
		/// Sets the x and y coordinates of the specified object in the document.
		/// </summary>
		/// <param name="x">The x-coordinate of the object.</param>
		/// <param name="y">The y-coordinate of the object.</param>
		[ActionAttr(ActionFlags.Default, DescriptionKey = "SetPosition3_DescriptionKey")]
		[ActionParam("SetPosition3_object_desc")]
		public virtual void SetPosition(
			[ActionParam("SetPosition3_x_desc")]	double x,
			[ActionParam("SetPosition3_y_desc")]	double y)
		{
		}

		/// <summary>
		/// Moves the object by an amount of (x, y) units in document coordinates.
		/// </summary>
		/// <param name="x">The amount to change in the x direction.</param>
		/// <param name="y">The amount to change in the y direction.</param>
		[ActionAttr(ActionFlags.Default, DescriptionKey = "MovePosition3_DescriptionKey")]
		[ActionParam("MovePosition3_object_desc")]
		public virtual void MovePosition(
			[ActionParam("MovePosition3_x_desc")]	double x,
			[ActionParam("MovePosition3_y_desc")]	double y)
		{
		}
		/// <summary>
		/// Unlike the two-number overload, this overload passes no ActionFlags.Default. Its keys
		/// stay distinct through the 2 suffix.
		/// </summary>
		[ActionAttr(DescriptionKey = "MovePosition2_DescriptionKey")]
		[ActionParam("MovePosition2_object_desc")]
		public virtual void MovePosition(
			[ActionParam("MovePosition2_value_desc")]			AsePosition value)
		{
		}

		/// <summary>
		/// Sets the dimensions of the specified object in the document.
		/// </summary>
		/// <param name="width">The width of the object.</param>
		/// <param name="height">The height of the object.</param>
		[ActionAttr(ActionFlags.Default, DescriptionKey = "SetSize3_DescriptionKey")]
		[ActionParam("SetSize3_object_desc")]
		public virtual void SetSize(
			[ActionParam("SetSize3_width_desc")]	double width,
			[ActionParam("SetSize3_height_desc")] 	double height)
		{
		}

		/// <summary>
		/// Changes the dimensions of the specified object in the document. Options are not checked and options are set 
		/// to default values every time this method is called.
		/// </summary>
		/// <param name="width">The width of the object.</param>
		/// <param name="height">The height of the object.</param>
		[ActionAttr(ActionFlags.Default, DescriptionKey = "ChangeSize3_DescriptionKey")]
		[ActionParam("ChangeSize3_object_desc")]
		public virtual void ChangeSize(
			[ActionParam("ChangeSize3_width_desc")]	double width,
			[ActionParam("ChangeSize3_height_desc")] double height)
		{
		}

		/// <summary>
		/// Changes the dimensions of the specified object in the document. Options are not checked and options are set 
		/// to default values every time this method is called.
		/// </summary>
		/// <param name="value">Object representing the new width and height of the object.</param>
		[ActionAttr(DescriptionKey = "ChangeSize2_DescriptionKey")]
		[ActionParam("ChangeSize2_object_desc")]
		public virtual void ChangeSize(
			[ActionParam("ChangeSize2_value_desc")]		AseSize value)
		{
		}
		
		/// <summary>
		/// Sets the position and size of the specified object in the document, where
		/// x = left position, y = top position, width = width of the object and height = height of the object.
		/// </summary>
		[ActionAttr(ActionFlags.Default, DescriptionKey = "SetRectangle5_DescriptionKey")]
		[ActionParam("SetRectangle5_object_desc")]
		public virtual void SetRectangle(
			[ActionParam("SetRectangle5_x_desc")] 		double x,
			[ActionParam("SetRectangle5_y_desc")]		double y,
			[ActionParam("SetRectangle5_width_desc")]	double width,
			[ActionParam("SetRectangle5_height_desc")]	double height)
		{
		}
	}
}
