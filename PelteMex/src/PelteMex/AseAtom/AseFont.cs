/*
 * Wraps a font descriptor (face name, point size and style flags) as a script value. Scripts
 * create one through the static NewFont overloads and then read or change it through the Font*
 * properties, which edit the held descriptor in place. Load and Save convert it to and from a
 * single string through FontDescr. AseAtomEngine registers this type under the script name "Font",
 * and the ActionAttr and ActionParam keys give each member a description key.
 */
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using Common.Base.DataTypes;

namespace PelteMex.AseAtom
{
	[ActionAttr(null, "this_DescriptionKey", ActionCategory.Font)]
	public class AseFont : AseType
	{
		/// <summary>
		/// The held descriptor. It is null only when null is passed to the constructor; ToString
		/// handles that case, while every other member dereferences it.
		/// </summary>
		private FontDescr _descr = null;
		public FontDescr FontDescriptor { get { return _descr; } } 

		public AseFont()
		{
			// The no-argument constructor takes the font calculator's default font, unlike
			// NewFont(), which always builds Arial 12 Regular.
			_descr = FontCalculatorFactory.Create().GetDefaultFont();
		}

		public AseFont( FontDescr descr )
		{
			_descr = descr;
		}

		public override string ToString()
		{
			if (_descr is null)
				return "";

			// For the descriptor NewFont() builds this gives "Arial, 12, Regular".
			return _descr.Name + ", " + _descr.PtSize + ", " + _descr.Style;
		}
		
		public override AseType Clone()
		{
			return new AseFont( _descr );
		}

		public override bool Load( System.Xml.XPath.XPathNavigator node, string valStr )
		{
			// Only valStr is parsed and the XML node is ignored; "Veranda" goes to SafelyParse as
			// its second argument, and Load returns true regardless.
			_descr = FontDescr.SafelyParse( valStr, "Veranda" );
			return true;
		}

		public override bool Save( XmlWriter writer, out string valStr, ref string className )
		{
			// Nothing is written to the writer and className is left as passed; the FontDescr
			// string is what Load later hands to SafelyParse.
			valStr = _descr.ToString();
			return true;
		}

		// so we can mimic constructor functions in Ase.
		[ActionAttr( null, "NewFont0_DescriptionKey" )]
		public static AseFont NewFont()
		{
			// A fixed face, size and style, independent of the calculator default the
			// parameterless constructor uses.
			return new AseFont( new FontDescr( "Arial", 12f, AtomFontStyle.Regular ) );
		}

		[ActionAttr(null, "NewFont1_DescriptionKey")]
		public static AseFont NewFont( [ActionParam( "NewFont1_font_desc" )]AseFont font )
		{
			// Copies name, size and style into a fresh FontDescr, so later property sets on the
			// result leave the source font untouched.
			return new AseFont( new FontDescr( font.FontDescriptor.Name, font.FontDescriptor.PtSize, font.FontDescriptor.Style ) );
		}

		[ActionAttr( null, "NewFont4_DescriptionKey" )]
		public static AseFont NewFont( [ActionParam( "NewFont4_face_desc" )]string face, [ActionParam( "NewFont4_ptSize_desc" )]double ptSize, [ActionParam( "NewFont4_bold_desc" )]bool bold, [ActionParam( "NewFont4_italic_desc" )]bool italic )
		{
			// Style starts at Regular and flags are ORed in; bold=true, italic=true gives
			// Regular|Bold|Italic. Underline and strikeout can only be set afterwards through
			// their properties.
			AtomFontStyle style = AtomFontStyle.Regular;
			if (bold) style |= AtomFontStyle.Bold;
			if (italic) style |= AtomFontStyle.Italic;
			// ptSize is narrowed from double to float here.
			return new AseFont( new FontDescr( face, (float)ptSize, style ) );
		}

		public override string FontFace
		{
			[ActionAttr( null, "GetFontFace_DescriptionKey" ), ActionParam( "GetFontFace_object_desc" )]
			get { return _descr.Name; }
			[ActionAttr( null, "SetFontFace_DescriptionKey" ), ActionParam( "SetFontFace_object_desc" )]
			[param: ActionParam( "SetFontFace_value_desc" )]
			set { _descr.Name = value; }
		}

		/// <summary>
		/// The setter narrows double to float, so a value such as 10.1 reads back as about
		/// 10.1000003814697.
		/// </summary>
		public override double FontSize
		{
			[ActionAttr( null, "GetFontSize_DescriptionKey" ), ActionParam( "GetFontSize_object_desc" )]
			get { return _descr.PtSize; }
			[ActionAttr( null, "SetFontSize_DescriptionKey" ), ActionParam( "SetFontSize_object_desc" )]
			[param: ActionParam( "SetFontSize_value_desc" )]
			set { _descr.PtSize = (float)value; }
		}

		/// <summary>
		/// The getter tests the Bold bit through an int mask, and the setter sets or clears only
		/// that bit; with Style Bold|Italic, setting false leaves Italic.
		/// </summary>
		public override bool FontBold
		{
			[ActionAttr( null, "GetFontBold_DescriptionKey" ), ActionParam( "GetFontBold_object_desc" )]
			get { return ( ( (int)_descr.Style & (int)AtomFontStyle.Bold ) != 0 ); }
			[ActionAttr( null, "SetFontBold_DescriptionKey" ), ActionParam( "SetFontBold_object_desc" )]
			[param: ActionParam( ActionParamType.Bool, "SetFontBold_value_desc" )]
			set { if (value) _descr.Style |= AtomFontStyle.Bold; else _descr.Style &= ~AtomFontStyle.Bold; }
		}

		/// <summary>
		/// Same bit pattern as FontBold, for the Italic flag.
		/// </summary>
		public override bool FontItalic
		{
			[ActionAttr( null, "GetFontItalic_DescriptionKey" ), ActionParam( "GetFontItalic_object_desc" )]
			get { return ( ( (int)_descr.Style & (int)AtomFontStyle.Italic ) != 0 ); }
			[ActionAttr( null, "SetFontItalic_DescriptionKey" ), ActionParam( "SetFontItalic_object_desc" )]
			[param: ActionParam( ActionParamType.Bool, "SetFontItalic_value_desc" )]
			set { if (value) _descr.Style |= AtomFontStyle.Italic; else _descr.Style &= ~AtomFontStyle.Italic; }
		}

		/// <summary>
		/// Same bit pattern, for the Underline flag.
		/// </summary>
		public override bool FontUnderline
		{
			[ActionAttr( null, "GetFontUnderline_DescriptionKey" ), ActionParam( "GetFontUnderline_object_desc" )]
			get { return ( ( (int)_descr.Style & (int)AtomFontStyle.Underline ) != 0 ); }
			[ActionAttr( null, "SetFontUnderline_DescriptionKey" ), ActionParam( "SetFontUnderline_object_desc" )]
			[param: ActionParam( ActionParamType.Bool, "SetFontUnderline_value_desc" )]
			set { if (value) _descr.Style |= AtomFontStyle.Underline; else _descr.Style &= ~AtomFontStyle.Underline; }
		}

		/// <summary>
		/// The script name says Strikethrough, but the flag tested and changed is
		/// AtomFontStyle.Strikeout.
		/// </summary>
		public override bool FontStrikethrough
		{
			[ActionAttr( null, "GetFontStrikethrough_DescriptionKey" ), ActionParam( "GetFontStrikethrough_object_desc" )]
			get { return ( ( (int)_descr.Style & (int)AtomFontStyle.Strikeout ) != 0 ); }
			[ActionAttr( null, "SetFontStrikethrough_DescriptionKey" ), ActionParam( "SetFontStrikethrough_object_desc" )]
			[param: ActionParam( ActionParamType.Bool, "SetFontStrikethrough_value_desc" )]
			set { if (value) _descr.Style |= AtomFontStyle.Strikeout; else _descr.Style &= ~AtomFontStyle.Strikeout; }
		}
	}
}
