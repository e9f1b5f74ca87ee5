using System;
using System.Collections.Generic;
using System.Drawing;

using PelteMex.Core;

using AtlasCore.Base.RubiconRefactorInterfaces;

using PelteMex.Atom.Render;

namespace PelteMex.Atom
{
	/********************************************************************/
	/// <summary>
	/// The Atlas TextContent class. Holds the actual text and formatting.
	/// </summary>
	/// 
	public class TextContent : ICloneable, IDisposable
	{
		// Data members ..................................................
		//
		private ITextContentRenderer _renderer;
		private List<Paragraph> _paragraphs;
		private List<WraparoundChunk> _wraparoundChunks;
		private float _maxWidth;
		private float _maxHeight;
		private VerticalJust _vJust;
		private float _hTabSize;

		private Atom _owner;
		private IAtomDC _drawingDC;

		internal bool NoWrap;
		
		public bool ShowCode, DontAllowSymbols, AlwaysSymbolate;

		private ContentChunk _resizingChunk;
		private bool _weAreResizing;
		private ResizeFramePartType _resizingDragPoint;
		private float _resizingPivotX;
		private float _resizingPivotY;
		private RectangleF _resizingRect;

		private TextFormatting _baseTextFormat;

		public static Color HighlightColor = Color.FromArgb( 128, 100, 130, 255 );

		// Quick text version fields
		//
		private const int QTVersionField	= 0;
		private const int QTTextField		= 1;
		private const int QTVertJustField	= 2;
		private const int QTHorzJustField	= 3;
		private const int QTColorField		= 4;
		private const int QTBkgColorField	= 5;
		private const int QTFontNameField	= 6;
		private const int QTPtSizeField		= 7;
		private const int QTFontStyleField	= 8;

		private const int QTMinFields		= 4;
		private const int QTTextFormatFields =9;

		public static char NoBulletChar = '\0';
	    public static char DefaultBulletCharacter = '•';
		public static char FilledCircleBulletCharacter = '•';
		public static char OpenCircleBulletCharacter = '◦';
		public static char FilledSquareBulletCharacter = '▪';
		public static char OpenSquareBulletCharacter = '▫';
		public static char DashBulletCharacter = '−';

		public static float ResizeFramePartSize = 10.0f;
		public static float ResizeMinMiddleSize = 30.0f;

		public const int MAX_IMAGE_SIZE = 100;

		private const float WraparoundMargin = 3.0f;

		private bool _disposed;

		#region public properties

		internal IAtomDC DC
		{
			get
			{
				if( _drawingDC != null )
				{
					return _drawingDC;
				}
				if( _owner != null )
				{
					return _owner.DC;
				}

				return null;
		
			}
		}

		/// <summary>
		/// List of wraparound content chunks, or <B>null</B> if none.
		/// </summary>
		/// 
		public List<WraparoundChunk> WraparoundChunks
		{
			get
			{
				return _wraparoundChunks;
			}
		}

		/// <summary>
		/// Whether there's a current "resizing" chunk
		/// </summary>
		/// 
		public bool HasResizingChunk
		{
			get
			{
				return ( _resizingChunk != null );
			}
		}

		/// <summary>
		/// Whether we're inside a drag operation
		/// </summary>
		/// 
		public bool CurrentlyResizing
		{
			get
			{
				return _weAreResizing;
			}
		}


		/// <summary>
		/// Get or set the text format used when no text is selected.
		/// </summary>
		/// 
		public TextFormatting BaseTextFormat
		{
			get
			{
				return _baseTextFormat;
			}
			set
			{
				_baseTextFormat = value;
			}
		}

		/// <summary>
		/// Get or set the font.
		/// </summary>
		/// 
		public FontDescr Font
		{
			get
			{
				return GetFont( null );
			}
			set
			{
				SetFont( value, null, null );
			}
		}

		/// <summary>
		/// Get or set the text color.
		/// </summary>
		/// 
		public Color Color
		{
			get
			{
				return TextFormatAt( StartPositionOf() ).TheColor;
			}
			set
			{
				TextFormatting tf = TextFormatAt( StartPositionOf() );

				tf.TheColor = value;

				SetTextFormat( tf );
			}
		}

		/// <summary>
		/// Get or set the background color.
		/// </summary>
		/// 
		public Color BackgroundColor
		{
			get
			{
				return TextFormatAt( StartPositionOf() ).BackgroundColor;
			}
			set
			{
				TextFormatting tf = TextFormatAt( StartPositionOf() );

				tf.BackgroundColor = value;

				SetTextFormat( tf );
			}
		}

		/// <summary>
		/// Gets or sets the justification.
		/// </summary>
		/// 
		public HorizontalJust HorzJust
		{
			get
			{
				Paragraph para = ParagraphFromPosition( StartPositionOf() );
			
				if( para == null )
				{
					return HorizontalJust.Left;
				}

				return para.Formatting.HorzJust;
			}
			set
			{
				SetHorzJust( StartPositionOf(), EndPositionOf(), value );
			}
		}

		/// <summary>
		/// TRUE to replace all characters with identical "*" characters.
		/// </summary>
		/// 
		public bool IsPassword
		{
			get; set;
		}


		/// <summary>
		/// Gets or sets the maximum height.
		/// </summary>
		/// 
		public float MaxHeight
		{
			get
			{
				return _maxHeight;
			}
			set
			{
				_maxHeight = value;
			}
		}


		/// <summary>
		/// Gets or sets the maximum width.
		/// </summary>
		/// 
		public float MaxWidth
		{
			get
			{
				return _maxWidth;
			}
			set
			{
				_maxWidth = value;
			}
		}


		/// <summary>
		/// Gets or sets the vertical justification.
		/// </summary>
		/// 
		public VerticalJust VJust
		{
			get
			{
				return _vJust;
			}
			set
			{
				_vJust = value;
			}
		}


		/// <summary>
		/// TRUE if all speech styles should be stripped off.
		/// </summary>
		/// 
		public bool StripSpeech
		{
			get; set;
		}


		/// <summary>
		/// Gets or sets the size of the horizontal tab.
		/// </summary>
		/// 
		public float HorzTabSize
		{
			get
			{
				return _hTabSize;
			}
			set
			{
				_hTabSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the list of paragraphs.
		/// </summary>
		/// 
		public List<Paragraph> Paragraphs
		{
			get
			{
				return _paragraphs;
			}
			set
			{
				_paragraphs = value;
			}
		}


		/// <summary>
		/// Gets or sets the owner.
		/// </summary>
		/// 
		public Atom          Owner
		{
			get
			{
				return _owner;
			}
			set
			{
				_owner = value;
			}
		}

		#endregion

		public object Clone()
		{
			TextContent clone = new TextContent( _owner );

			clone.DeepCopyFrom( this );
			return( clone );
		}

		private void DisposeParagraphsMember()
		{
			if( _paragraphs != null )
			{
				for(int ndx = 0; ndx < _paragraphs.Count; ndx++)
				{
					_paragraphs[ndx].Dispose();
				}
				_paragraphs.Clear();
				_paragraphs.Capacity = 0;
				_paragraphs = null;
			}
		}


		/// <summary>
		/// Copies the structure and format of an existing TextContent
		/// </summary>
		/// 
		public void DeepCopyFrom( TextContent tc )
		{
			_maxWidth = tc.MaxWidth;
			_maxHeight = tc.MaxHeight;
			_vJust = tc.VJust;
			_hTabSize = tc.HorzTabSize;
		    _baseTextFormat = new TextFormatting(tc._baseTextFormat);
			NoWrap = tc.NoWrap;
			ShowCode = tc.ShowCode;
			DontAllowSymbols = tc.DontAllowSymbols;
		    IsPassword = tc.IsPassword;

			if( tc.Paragraphs != null )
			{
				_paragraphs = new List<Paragraph>( tc.Paragraphs.Count );

				for( int i = 0; i < tc.Paragraphs.Count; i++ )
				{
					Paragraph p = tc.Paragraphs[i].DeepCopyOf();
					p.OwningContent = this;
				    _paragraphs.Add(p);
				}
			}
		}


		/// <summary>
		///Calculates the layout of a text string in an AtlasImage 60 frame.
		/// </summary>
		/// <param name="atom">The atlas atom.</param>
		/// <param name="text">The text to layout</param>
		/// <param name="format">The text format</param>
		/// <param name="maxWd">
		/// The max width before having to wraparound.
		/// </param>
		/// <param name="showCode">TRUE if any logic code should be displayed</param>
		/// <param name="wd">Width</param>
		/// <param name="hgt">Height</param>
		/// 
		public static void GetTextExtent(Atom atom, string text, TextFormatting format, float maxWd,
			bool showCode, out float wd, out float hgt)
		{
			if( atom == null )
			{
				wd = hgt = 0.0f;
				return;
			}


			// Create a content object that uses the given DC.
			//
			ParaFormatting paraFormat = new ParaFormatting( 1.0f, 1.0f, HorizontalJust.Left, 0.0f );

			// The 500 passed here is only the maximum height used while laying out the measured
			// text.
			TextContent tc = new TextContent(atom, text, maxWd, 500.0f, format,
				paraFormat, VerticalJust.Top, showCode, false );

			// Do the wordwrap and then return the dimensions
			//
			tc.GetFullExtent( out wd, out hgt );

			// The extents are rounded to the nearest whole unit. For example, 12.5 becomes 13 and
			// 12.4 becomes 12.
			wd = (int)( wd + 0.5f );
			hgt = (int)( hgt + 0.5f );
		}


		/// <summary>
		/// Convert a raw string into Atlas markup text.
		/// </summary>
		/// 
		public static string ConvertRawText( string text )
		{
			if( text == null )
			{
				return "";
			}

			// Literal braces are doubled first, so user text is not read as markup. Only after
			// that are newlines turned into paragraph tags.
			text = text.Replace( "{", "{{" );
			text = text.Replace( "\r", "" );
			return text.Replace( "\n", "{:p}" );
		}



		/// <summary>
		/// Converts new paragraph markup to newline (\n) characters.
		/// </summary>
		/// 
		public static string ConvertParaToNewline( string str )
		{
			if( str == null )
			{
				return "";
			}

			return str.Replace( "{:p}", "\n" );
		}



		/// <summary>
		/// Converts Atlas markup text to raw ASCII..
		/// </summary>
		/// 
		public static string MakeASCIIViewableText( string str )
		{
			if( str == null )
			{
				return null;
			}

			str = ConvertSlotsToASCII( str );
			str = ConvertCodeToASCII( str );
			str = ConvertOthersToASCII( str );
			str = ConvertParaToNewline( str );

			return StripMarkup( str );
		}

		private static string ConvertOthersToASCII( string str )
		{
			str = System.Text.RegularExpressions.Regex.Replace(str, "{:keyboardKey}", "[key]" );
			str = System.Text.RegularExpressions.Regex.Replace(str, "{:silence=(.+?)}", "[pause:$1]" );
			str = System.Text.RegularExpressions.Regex.Replace(str, "{:sound=['\"](.+?)['\"]}", "[$1]" );
			str = System.Text.RegularExpressions.Regex.Replace(str, "{:speechEffect=['\"](.+?)['\"]}", "[$1]" );
			str = System.Text.RegularExpressions.Regex.Replace(str, "{:button label=['\"](.+?)['\"].+?}", "$1" );
			return str;
		}

		public static bool ContainsButton( string str )
		{
			if( string.IsNullOrEmpty( str ) )
				return false;
			return System.Text.RegularExpressions.Regex.IsMatch(str, "{:button label=['\"](.+?)['\"].+?}" );
		}

		/// <summary>
		/// Expand slot markup tags to display something more meaningful;
		///	e.g <slot> or <slot: default-value>
		/// </summary>
		///
		public static string ConvertSlotsToASCII( string str )
		{
			if( str == null )
			{
				return null;
			}

			str = System.Text.RegularExpressions.Regex.Replace(str, "{:slot=['\"].+?['\"]\\s+value=['\"](.+?)['\"]}", "<$1>");
			str = System.Text.RegularExpressions.Regex.Replace(str, "{:slotButton=.+? value=['\"](.+?)['\"]}", "<$1>");
			return str;
		}

		/// <summary>
		/// Converts code markup tags to something readable.
		/// </summary>
		/// 
		public static string ConvertCodeToASCII( string str )
		{
			return( System.Text.RegularExpressions.Regex.Replace(str, "{:code=['\"](.+?)['\"]}", "[$1]") );
		}




		/// <summary>
		/// Removes all Atlas markup tags from a markup string.
		/// </summary>
		/// 
		public static string StripMarkup( string str )
		{
			if( str == null )
			{
				return "";
			}

			// The lazy match removes each tag on its own, so the text between two tags is kept.
			return System.Text.RegularExpressions.Regex.Replace(str, @"\{.+?\}", "");
		}

		/// <summary>
		/// Removes all Atlas markup tags from a markup string, replacing
		/// them with another string.
		/// </summary>
		/// 
		public static string StripMarkup( string str, string repl )
		{
			if( str == null )
			{
				return "";
			}

			return System.Text.RegularExpressions.Regex.Replace(str, @"\{.+?\}", repl );
		}


		/// <summary>
		/// Converts a text segment to one suitable for embedding in html markup.
		/// </summary>
		/// 
		public static string EmbeddableLabel(string label)
		{
			if( string.IsNullOrEmpty(label) )
			{
				return "";
			}

			// Doubled braces are turned back into single ones, newlines become spaces, and single
			// quotes are escaped so the label fits inside a quoted attribute.
			return( label.Replace( "{{", "{" ).Replace( "\n", " " ).Replace( "'", @"\'" ) );
		}


	    /// <summary>
		/// Converts the output from GetNextChunk to a real TextChunk.
		/// </summary>
		/// 
		public static bool IsReallyTextChunk( ContentChunk chunk )
		{
			return( chunk.GetType() == typeof( TextChunk ) );
		}


		public static TextChunk ToRealTextChunk( ContentChunk chunk )
		{
			if( !IsReallyTextChunk( chunk ) )
			{
				return null;
			}

			return chunk as TextChunk;

		}


		/// <summary>
		/// Extracts the next text chunk from the source text.
		/// </summary>
		/// 
		public static bool GetTextChunk( ref string text,
			out string textChunk, out bool isWord )
		{
			textChunk = "";

			if( text == null || text.Length == 0 )
			{
				isWord = false;
				return false;
			}

			// A run is either all word characters or all other characters. The text is consumed up
			// to the first change, and it is set to null once it is used up.
			isWord = LWData.LWDataManager.IsWordCharacter( text[ 0 ] );

			int i = 0;
			if( isWord )
			{
				do
				{
					textChunk += text[ i++ ];
					if( i >= text.Length )
					{
						break;
					}
				} while( LWData.LWDataManager.IsWordCharacter( text[ i ] ) );
			}
			else
			{
				do
				{
					textChunk += text[ i++ ];
				} while( i < text.Length &&
					!LWData.LWDataManager.IsWordCharacter( text[ i ] ) );
			}

			if( i == text.Length )
			{
				text = null;
			}
			else
			{
				text = text.Substring( i );
			}

			return true;
		}


		private TextContent()
		{
		}

		/// <summary>
		/// Constructs an empty text content.
		/// </summary>
		/// 
		public TextContent( Atom owner )
		{
			_owner = owner;
			StripSpeech = false;
			DontAllowSymbols = false;
			_renderer = TextContentRendererFactory.Create( this );
		}

		/// <summary>
		/// Constructs a simple text content from text. Only a single space
		/// character is inserted between paragraphs.
		/// <param name="owner">Owner atom.</param>
		/// <param name="markedUpText">Atlas markup-ed text.</param>
		/// <param name="wd">Maximum width.</param>
		/// <param name="hgt">Maximum height.</param>
		/// <param name="textForm">The text format.</param>
		/// <param name="paraForm">The paragraph format.</param>
		/// <param name="vJust">The text's vertical justification.</param>
		/// <param name="showCode">TRUE if any logic code should be displayed.</param>
		/// <param name="isPassword">TRUE to display a password.</param>
		/// </summary>
		///
		public TextContent( Atom owner, string markedUpText, float wd, float hgt,
				TextFormatting textForm, ParaFormatting paraForm,
				VerticalJust vJust, bool showCode, bool isPassword ) :
			this( owner, markedUpText, wd, hgt, textForm, paraForm, vJust,
				showCode, isPassword, false )
		{
		}


		/// <summary>
		/// Constructs a simple text content from text. Only a single space
		/// character is inserted between paragraphs.
		/// <param name="owner">Owner atom.</param>
		/// <param name="markedUpText">Atlas markup-ed text.</param>
		/// <param name="wd">Maximum width.</param>
		/// <param name="hgt">Maximum height.</param>
		/// <param name="textForm">The text format.</param>
		/// <param name="paraForm">The paragraph format.</param>
		/// <param name="vJust">The text's vertical justification.</param>
		/// <param name="showCode">TRUE if any logic code should be displayed.</param>
		/// <param name="isPassword">TRUE to display a password.</param>
		/// <param name="singleLine">TRUE for single-line text.</param>
		/// </summary>
		///
		public TextContent( Atom owner, string markedUpText, float wd, float hgt,
				TextFormatting textForm, ParaFormatting paraForm,
				VerticalJust vJust, bool showCode, bool isPassword, bool singleLine ) :
			this( owner, wd, hgt, showCode, isPassword, singleLine, textForm )
		{
			_vJust = vJust;

			_paragraphs.Add( new Paragraph( this, wd, paraForm, textForm, null ) );

		    bool wrapped;
			InsertText( markedUpText, null, out wrapped);
		}


		/// <summary>
		/// A second constructor to keep things in sync.
		/// </summary>
		/// 
		private TextContent( Atom owner, float wd, float hgt,
				bool showCode, bool isPassword, bool singleLine,
				TextFormatting baseForm ) : this( owner )
		{
			_paragraphs = new List<Paragraph>();

			_maxWidth = wd;
			_maxHeight = hgt;
			_hTabSize = 25.0f;
			_baseTextFormat = new TextFormatting( baseForm );

			ShowCode = showCode;
			IsPassword = isPassword;
			NoWrap = singleLine;
		}


		/// <summary>
		/// Constructs an empty text content from an Atlas image's header data.
		/// </summary>
		/// 
		public TextContent( Atom owner, float wd, float hgt, string quickText,
				TextFormatting tf, TextFormatting qtf ) :
			this( owner, wd, hgt, false, false, false, tf )
		{
			string text;
			VerticalJust vJust;
			ParaFormatting paraFormat;
			TextFormatting textFormat;

			bool isQuickText = true;

			if( !ParseQuickText( quickText, out text, out vJust, out paraFormat, out textFormat ) )
			{
				isQuickText = false;
				vJust = VerticalJust.Top;
				paraFormat = new ParaFormatting( 1.0f, 1.0f, HorizontalJust.Left, 0.0f );
				textFormat = tf;
				text = null;
			}
			else if( textFormat == null )
			{
				textFormat = tf;
			}

			_vJust = vJust;
			_paragraphs.Add( new Paragraph( this, wd, paraFormat, textFormat, null ) );


			// Finally, add the text
			//
			if( (text != null) && (text.Length > 0) )
			{
				Paragraph para = _paragraphs[0];
				ContentChunk chunk;
                if (AlwaysSymbolate)
                {
                    chunk = new SymButtonChunk(para.Lines[0], textFormat, null, text, null, -1);
                }
                else if (isQuickText)
                {
                    chunk = new TextChunk(para.Lines[0], qtf, null, text);
                }
                else
                {
                    chunk = new TextChunk(para.Lines[0], textFormat, null, text);
                }
					
				para.Lines[0].Chunks.Insert( 0, chunk );
			}
		}


		/// <summary>
		/// Gets the specific text attributes.
		/// </summary>
		/// 
		public bool GetTextProperties( TextPosition pos, out TextProperties textProperties )
		{
			return( GetTextProperties( pos, pos, out textProperties ) );
		}


		/// <summary>
		/// Gets the aggregate text attributes for the specifed position range.
		/// </summary>
		/// 
		public bool GetTextProperties( TextPosition pos1, TextPosition pos2,
			out TextProperties textProperties )
		{
			if( pos1 == null || pos2 == null )
			{
				textProperties = new TextProperties();
				return false;
			}

			textProperties = new TextProperties();

			// Each style flag starts true and is cleared by any position that lacks the style, so
			// true means every position in the range has it.
			textProperties._bold = textProperties._italic = textProperties._underline =
				textProperties._strikeout = textProperties._speechStyle =
				textProperties._slot = true;

			textProperties._symbolate = false;

			textProperties._fontName = "";
			textProperties._fontSize = 0.0f;
			textProperties._hJust = HorzJust;
			textProperties._vJust = VJust;

			textProperties._hasBullet = true;

			TextPosition startPos, endPos;
			if( pos1 > pos2 )
			{
				startPos = pos2;
				endPos = pos1;
			}
			else
			{
				startPos = pos1;
				endPos = pos2;
			}

            // The loop runs at least once and stops when it reaches endPos. When the two positions
            // are equal, only that one position is checked.
            for (var searchPos = startPos; ; searchPos = NextPosition(searchPos))
			{
				ContentChunk chunk = ChunkFromPosition( searchPos );
				if( chunk != null )
				{
					if( chunk.TheSpeechStyle == null ||
						!chunk.TheSpeechStyle.AnyStyles() )
					{
						textProperties._speechStyle = false;
					}
					if( chunk is SymButtonChunk )
					{
						textProperties._symbolate = true;
					}
					if( !( chunk is SlotChunk ) )
					{
						textProperties._slot = false;
					}
				}

				TextFormatting textFormatting = TextFormatAt( searchPos );
				if( textFormatting != null )
				{
                    if ((textFormatting.FontDescr.Style & Common.Base.DataTypes.AtomFontStyle.Bold) == 0)
					{
						textProperties._bold = false;
					}

                    if ((textFormatting.FontDescr.Style & Common.Base.DataTypes.AtomFontStyle.Italic) == 0)
					{
						textProperties._italic = false;
					}

                    if ((textFormatting.FontDescr.Style & Common.Base.DataTypes.AtomFontStyle.Underlined) == 0)
					{
						textProperties._underline = false;
					}

                    if ((textFormatting.FontDescr.Style & Common.Base.DataTypes.AtomFontStyle.StrikeThrough) == 0)
					{
						textProperties._strikeout = false;
					}


					// Need to check integer range since float is unreliable
					//
					if( textProperties._fontSize != -1 )
					{
						if( textProperties._fontSize == 0.0f )
						{
							textProperties._fontSize = textFormatting.FontDescr.PtSize;
						}
						else if( textProperties._fontSize != textFormatting.FontDescr.PtSize )
						{
							textProperties._fontSize = -1;
						}
					}


					// A font name of null marks mixed faces, and "" marks "not seen yet".
					if( textProperties._fontName != null )
					{
						if( textProperties._fontName == "" )
						{
							textProperties._fontName = textFormatting.FontDescr.Name;
						}
						else if( textProperties._fontName != textFormatting.FontDescr.Name )
						{
							textProperties._fontName = null;
						}
					}


					// Colors and bullets come from the last position checked. They are not merged
					// across the range.
					textProperties._textColor = textFormatting.TheColor;
					textProperties._textBackgroundColor = textFormatting.BackgroundColor;
				}


				ParaFormatting paraFormatting = ParaFormatAt( searchPos );
				
				textProperties._hasBullet = paraFormatting.HasBullet;
				textProperties._bulletChar = paraFormatting.BulletChar;


				if( startPos == endPos )
				{
					break;
				}

                if (searchPos == endPos)
                    break;
			}

			return true;
		}

		/// <summary>
		/// Parses quick text into text / paragraph / text formats.
		/// </summary>
	    ///
		private bool ParseQuickText( string quickText, out string text,
			out VerticalJust vJust,
			out ParaFormatting paraForm,
			out TextFormatting textForm)
		{
			if( quickText == null )
			{
				return FailQuickText( out text, out vJust,
					out paraForm, out textForm );
			}

			// Quick text has 4 fields: version, text, vertical and horizontal justification. With
			// 9 fields it also has text color, background color, font name, point size and style.
			// For example: "1|Hello|Top|Left".
			string[] strings = quickText.Split( new char[]{ '|' } );

			if( strings.Length != 4 && strings.Length != 9 )
			{
				return FailQuickText( out text, out vJust,
					out paraForm, out textForm );
			}

			Color colorText = Color.Black;
			Color colorBack = Color.Transparent;
            Common.Base.DataTypes.AtomFontStyle fontStyle = Common.Base.DataTypes.AtomFontStyle.Normal;

			// Only version "1" is accepted, and the justifications must be enum names, or parse as
			// numbers that are defined values.
			if( strings[ 0 ] != "1" ||
				!Enum.IsDefined(typeof(VerticalJust), strings[2] ) ||
				!Enum.IsDefined(typeof(HorizontalJust), strings[3] ) )
			{
				return FailQuickText( out text, out vJust,
					out paraForm, out textForm );
			}

			if( strings.Length == 9 )
			{
				if( !ParseColor( strings[ 4 ], out colorText ) ||
					!ParseColor( strings[ 5 ], out colorBack ) ||
					!ParseFontStyle( strings[ 8 ], out fontStyle ) )
				{
					return FailQuickText( out text, out vJust,
						out paraForm, out textForm );
				}
			}

			// Finally, we have a valid quicktext string
			//
			text = strings[ 1 ];

			vJust = ( VerticalJust )TextConverter.Enum( typeof( VerticalJust ),
				strings[ 2 ], VerticalJust.Top );
			
			paraForm = new ParaFormatting( 1.0f, 1.0f,
				( HorizontalJust )TextConverter.Enum( typeof( HorizontalJust ),
					strings[ 3 ], HorizontalJust.Left ), 0.0f );

			if( strings.Length == 9 )
			{
				textForm = new TextFormatting( new FontDescr( strings[ 6 ],
						TextConverter.Float( strings[ 7 ], 0.0f ), fontStyle ),
					colorText, colorBack );
			}
			else
			{
				// Use base text format from regular text param
				//
				textForm = null;
			}

			return( true );
		}

		private bool ParseFontStyle( string str, out Common.Base.DataTypes.AtomFontStyle fontStyle)
		{
			int style = TextConverter.Int( str, 0 );

			// Styles from 0 to 15 are accepted, which is four flag bits.
			if( style < 0 || style > 15 )
			{
				fontStyle = Common.Base.DataTypes.AtomFontStyle.Normal;
				return false;
			}

			fontStyle = ( Common.Base.DataTypes.AtomFontStyle )style;
			return true;
		}

		private bool ParseColor( string p, out Color color)
		{
			int c = TextConverter.Int( p, 0 );
			color = Color.FromArgb( c );
			
			return true;
		}


		/// <summary>
		/// Common failure handling for ParseQuickText
		/// </summary>
		///
		private bool FailQuickText( out string text, out VerticalJust vJust,
			out ParaFormatting paraForm, out TextFormatting textForm )
		{
			text = null;
			vJust = VerticalJust.Top;
			paraForm = null;
			textForm = null;
			return false;
		}


		/// <summary>
		/// Determine whether this text could be saved in quicktext.
		/// Since this can no longer be done when creating a TextContent
		/// directly from quicktext, we have to check for the presence of a
		/// single plain text chunk.
		/// <returns>TRUE if content can be saved in quick text</returns>
		/// </summary>
		///
		public bool CanSaveAsQuickText()
		{
			if( _paragraphs.Count != 1 )
			{
				// Single paragraph only
				return false;
			}

			if( _paragraphs[0].Lines.Count != 1 )
			{
				// Single line only
				return false;
			}

			if( _paragraphs[ 0 ].Lines[ 0 ].Chunks.Count == 1 )
			{
				// A single chunk is fine.  Also use it's font as the baseform.
				//
				if( _paragraphs[ 0 ].Lines[ 0 ].Chunks[ 0 ].TextFormat != _baseTextFormat )
				{
					_baseTextFormat = _paragraphs[ 0 ].Lines[ 0 ].Chunks[ 0 ].TextFormat;
				}
				return true;
			}

			if( _paragraphs[ 0 ].Lines[ 0 ].Chunks.Count != 2 )
			{
				// It's either one or two chunks...
				return false;
			}

			// Check the first chunk
			//
			ContentChunk chunk = _paragraphs[ 0 ].Lines[ 0 ].Chunks[ 0 ];

			if( chunk.GetType() != typeof( TextChunk ) )
			{
				// The first chunk should be text
				return false;
			}

			TextChunk textChunk = chunk as TextChunk;

			if( textChunk.UnicodeText == null || textChunk.UnicodeText.Length == 0 )
			{
				// No text - always okay
				return true;
			}

			// A pipe in the text would break the field split that ParseQuickText does.
			if( textChunk.UnicodeText.Text.Contains( "|" ) )
			{
				// Text must not contain the pipe separator character
				return false;
			}

			if( textChunk.TextFormat != _baseTextFormat )
			{
				_baseTextFormat = textChunk.TextFormat;
			}

			return true;
		}


		/// <summary>
		/// Make a quick-text string for this rich text box.
		/// </summary>
		///
		public string MakeQuickText()
		{
			// Validate first!
			if( !CanSaveAsQuickText() )
			{
				return( null );
			}

			Paragraph para = _paragraphs[ 0 ];
			TextChunk textChunk = para.Lines[ 0 ].Chunks[ 0 ] as TextChunk;

			string str = "1|";

			if( textChunk != null )
			{
				str += textChunk.UnicodeText;
			}

			// Only the 4-field form is written, so colors and font are not saved here and come
			// back from the base format on load.
			str += "|" + _vJust.ToString() +
				"|" + para.Formatting.HorzJust.ToString();

			return( str );
		}


		/// <summary>
		/// Clears out the text content (the "Empty" command in Atlas 3.4).
		/// </summary>
		/// 
		internal void Clear()
		{
			// Grab the format of the top paragraph and delete everything else
			//
			Paragraph para = NthParagraph( 0 );

			if( para == null )
			{
				return;
			}

			// Save a copy of the paragraph and text formatting first!
			//
			TextFormatting textFormat = para.TextFormat;
			ParaFormatting paraFormat = para.Formatting;

			_paragraphs = new List<Paragraph>();
			_paragraphs.Add( new Paragraph( this, _maxWidth, paraFormat, textFormat, null ) );
		}



		public virtual void IncrementReferences( ProjectSys.MpsMediaCacheManager mngr, string refPath )
		{
			foreach (Paragraph paragraph in _paragraphs)
			{
				foreach (TextLine line in paragraph.Lines)
				{
					foreach (ContentChunk chunk in line.Chunks)
					{
						SoundChunk soundChunk = chunk as SoundChunk;
						if (soundChunk != null)
						{
							mngr.AddReference(soundChunk.SoundId, refPath);
							continue;
						}

						SymButtonChunk symbolChunk = chunk as SymButtonChunk;
						if (symbolChunk != null && symbolChunk.SymbolRef != null)
						{
							mngr.AddReference(symbolChunk.SymbolRef.Identifier, refPath);
							continue;
						}

						ImageChunk imageChunk = chunk as ImageChunk;
						if (imageChunk != null)
						{
							mngr.AddReference(imageChunk.SymbolRef.Identifier, refPath);
						}
					}
				}
			}
		}


		public void DiscoverExportDependencies( PelteMex.Interfaces.IExportDiscovery exportDiscovery )
		{
			foreach (Paragraph paragraph in _paragraphs)
			{
				foreach (TextLine line in paragraph.Lines)
				{
					foreach (ContentChunk chunk in line.Chunks)
					{
						SlotChunk slotChunk = chunk as SlotChunk;
						if (slotChunk != null)
						{
							exportDiscovery.AddSlot( slotChunk.SlotName );
						}

						SlotButtonChunk slotButtonChunk = chunk as SlotButtonChunk;
						if (slotButtonChunk != null)
						{
							exportDiscovery.AddSlot(slotButtonChunk.Slot);
						}

						SymButtonChunk symbolChunk = chunk as SymButtonChunk;
						if (symbolChunk != null)
						{
							exportDiscovery.AddSymbol( symbolChunk.SymbolRef.Identifier );
						}
					}
				}
			}
		}


		/// <summary>
		/// Returns the total number of text lines in all paragraphs.
		/// </summary>
		///
		public int GetTotalLines()
		{
			int nLines = 0;

			foreach( Paragraph para in Paragraphs )
			{
				nLines += para.Lines.Count;
			}

			return nLines;
		}


		/// <summary>
		/// Returns the total width of all the symbol buttons in this text content
		/// </summary>
		/// 
		public float GetWidestSymButtonWidth()
		{
			float width = -1;
			foreach( Paragraph para in _paragraphs )
			{
				foreach(  TextLine line in para.Lines )
				{
				    foreach(ContentChunk chunk in line.Chunks)
				    {
						SymButtonChunk sbc = chunk as SymButtonChunk;
						if ( sbc != null )
						{
							float wd = sbc.GetLocalWidth();
							if ( wd > width )
							{
								width = wd;
							}
						}
				    }
				}
			}
			return width;
		}
        

		/// <summary>
		/// If the owner atom type supports it, check to see if the symble button width has changed.
		/// </summary>
		/// <param name="prevWd"></param>
		public bool PreChangeSymbolateCheck( out float prevWd )
		{
			//Only do with SymbolateAllSameWidth is set on the owning button Atom
			PelteMex.Interfaces.IAtomSymbolatable symbolatable = Owner as PelteMex.Interfaces.IAtomSymbolatable;
			if ( symbolatable == null || !symbolatable.SymbolateAllSameWidth )
			{
				prevWd = 0;
				return false;
			}

			prevWd = GetWidestSymButtonWidth();
			return true;

		}


		/// <summary>
		/// public method that wraps the DoInsertText
		/// </summary>
		/// <param name="newPos"></param>
		public TextPosition InsertText( string text, TextPosition pos, out bool wrapped )
		{
			float prevWd;
			bool check = PreChangeSymbolateCheck( out prevWd );

			TextPosition newPos = DoInsertTextWithPageBreaks( text, pos, out wrapped );

			if ( check )
			{
				bool changed;
				newPos = PostChangeSymbolateCheck( prevWd, newPos, out changed );
                if (changed)
                    wrapped = true;
			}
			return newPos;
		}


		/// <summary>
		/// If any page breaks are in, break into multiple paragraphs
		/// </summary>
		/// <param name="text"></param>
		/// <param name="pos"></param>
		/// <returns></returns>
		/// 
		private TextPosition DoInsertTextWithPageBreaks( string text, TextPosition pos, out bool wrapped )
		{
			wrapped = false;
			while ( true )
			{
				// The text is cut up at each page-break tag. The text before a tag goes in as
				// normal text, and the tag itself becomes its own page-break paragraph.
				string textChunk = TextMarkupTag.ConsumeUpToTag( TextMarkupTagType.PageBreak, false, ref text );

				if ( !string.IsNullOrEmpty( textChunk ) )
				{
					bool localWrapped;
					pos = DoInsertText( textChunk, pos, out localWrapped );
                    if (localWrapped)
                        wrapped = true;
				}
				
				if ( text == null )
				{
					break;				//We're done!
				}

				// Any page break changes the layout, so the caller is always told to rewrap.
				wrapped = true;

				//Insert a page break
				// (strip off the tag: will return a page break tag ptr we can use if needed)
				TextMarkupTag.ParseOne( ref text );
				pos = InsertPageBreak( pos );
			}
			return pos;
		}

		/// <summary>
		/// Insert a page break into the text...
		/// </summary>
		/// 
		private TextPosition InsertPageBreak( TextPosition pos )
		{
			Paragraph paragraph = ParagraphFromPosition( pos );
			// A page break inside a paragraph first splits the paragraph, so the break always sits
			// at a paragraph start.
			if ( pos != paragraph.StartPositionOf() )
			{
				paragraph = NewParagraph( pos );
				pos = paragraph.StartPositionOf();
			}

			Paragraph newParagraph = new Paragraph( this, paragraph.MaxWidth, ParaFormatAt( pos ), TextFormatAt( pos ), SpeechStyleAt( pos ) );
			newParagraph.IsPageBreak = true;
			// The break paragraph takes the current index, and ParaIdx moves up by one so the
			// position keeps pointing at the paragraph after the break.
			_paragraphs.Insert( pos.ParaIdx++, newParagraph );

			return pos;
		}


		/// <summary>
		/// After an insert operation, we need to check if the largest symbol's width has changed
		/// If it has, resymbolate if the owning button Atom needs it..
		/// </summary>
		/// <param name="prevWd"></param>
		/// <param name="newPos"></param>
		/// <returns></returns>
		public TextPosition PostChangeSymbolateCheck( float prevWd, TextPosition newPos, out bool changed )
		{
			// The widest symbol button width is compared before and after the edit. If it changed,
			// every button is resymbolated so they all stay the same width. The caret is saved
			// with a marker because resymbolating rebuilds the chunks.
			if ( prevWd != GetWidestSymButtonWidth() )
			{
				EmbedPositionMarker( newPos, "Resymbolate" );
				Resymbolate( false );
				newPos = ExtractPositionMarker( "Resymbolate" );

				//need to re-wrap: return that this changed
				//
				changed = true;

			}
			else
				changed = false;

			return newPos;
		}

		/// <summary>
		/// Inserts text at a specified position.
		/// </summary>
		///
		private TextPosition DoInsertText( string text, TextPosition pos, out bool wrapped )
		{
			wrapped = false;

			text = PreprocessInputText(text, this.NoWrap);

			if( text == null || text.Length == 0 )
			{
				if( pos == null )
				{
					return null;
				}

				return new TextPosition( pos );
			}
			
			// If we're at the end of a page break, there's an implicit paragraph
			// after it to consider..
			//
			if ( pos == null )
			{
				pos = this.EndPositionOf();
			}

			Paragraph para = NthParagraph( pos.ParaIdx );
			if( para == null )
			{
				return( new TextPosition( pos ) );
			}

			// Text can never go into a page-break paragraph, so a new ordinary paragraph is
			// created in front of it to hold the text.
			if ( para.IsPageBreak )
			{
				para = new Paragraph( this, para.MaxWidth, this.ParaFormatAt( pos ), this.TextFormatAt( pos ), SpeechStyleAt( pos ) );
				_paragraphs.Insert( pos.ParaIdx, para );
			}

			if( !HasParaBreaks( text ) )
			{
				// Just insert into this paragraph
				//
				int yl = pos.LineIdx;

				// The line's height before the insert is kept so that a taller line, for example
				// after a bigger font or image was added, counts as a change that needs
				// rewrapping.
				var originalHeight = para.Lines[yl].GetHeight();
				pos = para.InsertText( text, pos );
                if (originalHeight < para.Lines[yl].GetHeight())
                    wrapped = true;

				// A named marker is embedded so the returned position can be found again after
				// WrapFrom moves chunks between lines.
				para.EmbedPositionMarker( pos, "PositionMarker" );

				// Wrapping starts one line above the edit, because the changed line can let words
				// flow back onto the previous line.
				if( yl > 0 ) yl--;
				bool w = para.WrapFrom( yl );
				wrapped = wrapped | w;

				return para.ExtractPositionMarker( "PositionMarker" );
			}


			// Starting here, we insert new paragraphs, which is illegal if we're
			// in single line mode.
			//
			if( this.NoWrap )
			{
				// Single-line content only accepts paragraph breaks when it is still one empty
				// paragraph. Otherwise the insert does nothing and the position is returned
				// unchanged.
				if( _paragraphs.Count != 1 || !_paragraphs[ 0 ].IsEmpty() )
				{
					return new TextPosition( pos );
				}
			}

			wrapped = true;

			// We have paragraph breaks, so insert multiple paragraphs
			//
			string prevText = ConsumeUpToPara( ref text );
			if( prevText.Length == 0 )
			{
				prevText = null;
			}

			if( prevText == null && text == null )
			{
				// There's nothing at all, so just bail out..
				//
				return( new TextPosition( pos ) );
			}

			int paraIdx = pos.ParaIdx;
			if( prevText != null )
			{
				pos = para.InsertText( prevText, pos );
				para.EmbedPositionMarker( pos, "PositionMarker" );

				int yl = pos.LineIdx;
				if( yl > 0 ) yl--;

				para.WrapFrom( yl );
				pos = para.ExtractPositionMarker( "PositionMarker" );
			}
			else
			{
				pos = new TextPosition( pos );
			}


			// Now create and insert the new paragaphs
			//
			bool first = true;

			while( text != null )
			{
				ParaFormatting paraFormat = CreateParaFormat( para.Formatting, ref text );

				// When the content is one empty paragraph, the first paragraph tag reformats that
				// paragraph instead of adding a second, empty one in front of it.
				if( first && _paragraphs.Count == 1 && _paragraphs[ 0 ].IsEmpty() )
				{
					para = _paragraphs[ 0 ];
					para.SetParaFormat( paraFormat );
				}
				else
				{
					TextPosition pos2 = para.EndPositionOf();
					// Each new paragraph takes the text format and speech style found at the end
					// of the paragraph before it, so typing continues in the same style.
					TextFormatting textFormat = para.TextFormatAt( pos2 );
					SpeechStyle style = para.SpeechStyleAt( pos2 );

					para = new Paragraph( this, _maxWidth, paraFormat, textFormat, style );
					// paraIdx is pre-incremented so that paragraphs go in order after the
					// insertion point and are not reversed.
					_paragraphs.Insert( ++paraIdx, para );
				}

				first = false;

				prevText = ConsumeUpToPara( ref text );
				if( prevText != null )
				{
					pos = para.InsertText( prevText, null );
					para.EmbedPositionMarker( pos, "PositionMarker" );
					para.WrapFrom( 0 );
					pos = para.ExtractPositionMarker( "PositionMarker" );
				}
				else
				{
					// An empty paragraph body leaves the caret at the start of the new paragraph.
					pos = new TextPosition( this, paraIdx, 0, 0, 0 );
				}
			}

			return( pos );
		}

		
		/// <summary>
		/// Trims input & converts paragraph breaks from \n to {:p} markup
		/// if they are embedded in a plain string.
		/// <param name="text">The text to preprocess.</param>
		/// <param name="noWrap">TRUE if the text content is in noWrap mode.</param>
		/// </summary>
		/// 
		private string PreprocessInputText( string text, bool noWrap )
		{
			if( text == null )
			{
				return( null );
			}

			// First replace all carriage return + newline sequences with simple newlines
			// - we don't want to find double newlines.
			//
			var textNew = text.Replace("\r", "");
			// Carriage returns are removed first, so "\r\n" becomes one paragraph tag and not two.
			textNew = textNew.Replace("\n", "{:p}");

			if( noWrap )
			{
				// If we're in no-wrap mode, remove any paragraph markups that might be
				// in there
				//
				textNew = System.Text.RegularExpressions.Regex.Replace(textNew, "{:p.*?}", "");
			}

			return( textNew );
		}



		/// <summary>
		/// Inserts a content chunk, i.e., text, sound or graphics chunk,
		/// at a specified position.
		/// </summary>
		///
		private TextPosition InsertChunk( ContentChunk chunk, TextPosition pos )
		{
			if( pos == null )
			{
				pos = EndPositionOf();
			}

			Paragraph para = NthParagraph( pos.ParaIdx );
			if(para == null)
			{
				throw new System.ArgumentException( "Bad insertion position in TextContent.InsertChunk" );
			}

			TextPosition newPos = para.InsertChunk( chunk, pos );

			para.EmbedPositionMarker( newPos, "PositionMarker" );
			// Rewrapping starts at the insertion line because the new chunk can only push content
			// forward from there.
			para.WrapFrom( pos.LineIdx );

			return( para.ExtractPositionMarker( "PositionMarker" ) );
		}


		/// <summary>
		/// Here, we store existing markup and existing speech styles,
		/// set the text content up with a new base text format, and then refresh
		/// with the stored information.  That should keep the speech styles and markup
		/// while changing the base font.
		/// </summary>
		/// 
		public void ResetBaseTextFormatting(TextFormatting newBaseTF)
		{

			//Grab the markup string and the speech styles list
			//
			string markup = GetMarkUpMinusBaseStyle();
			// The markup is taken without the base style so the text picks up the new base format
			// when it is inserted again.
			Clear();

			//Set the new base format
			//
			_baseTextFormat = newBaseTF;

			//Insert all of the markup string
			//
			SetTextFormat(newBaseTF);

			//Set all of the speech styles
			//
			if (markup != null)
			{
				bool wrapped;
				InsertText(markup, StartPositionOf(), out wrapped);
			}

		}


		/// <summary>
		/// Inserts a symbol button chunk at a specified position.
		/// </summary>
		///
		public TextPosition InsertSymButton( string label,
			PelteMex.LWData.SymbolReference symbolRef, int height,
			TextPosition pos, string soundFile, string speechText )
		{
			float prevWd;
			bool check = PreChangeSymbolateCheck( out prevWd );

			TextPosition newPos = DoInsertSymButton( label, symbolRef, height, pos, soundFile, speechText );

			if ( check )
			{
				bool changed;
				newPos = PostChangeSymbolateCheck( prevWd, newPos, out changed );
			}
			return newPos;
		}

		private TextPosition DoInsertSymButton( string label,
			PelteMex.LWData.SymbolReference symbolRef, int height,
			TextPosition pos, string soundFile, string speechText )
		{
            if (DontAllowSymbols)
            {
                bool wrapped;
                return (InsertText(label, pos, out wrapped));
            }

			Interfaces.IAtomSymbolatable sba = Owner as Interfaces.IAtomSymbolatable;
			int sbHgt = ( sba == null )? -1 : sba.SymbolateHgt;

			SymButtonChunk chunk = new SymButtonChunk( null, TextFormatAt( pos ),
					SpeechStyleAt( pos ), label, symbolRef, soundFile, speechText, sbHgt );


			return( InsertChunk( chunk, pos ) );
		}



		/// <summary>
		/// Inserts an image chunk at a specified position.
		/// </summary>
		///
		public TextPosition InsertInlineImage( PelteMex.LWData.SymbolReference symRef,
			int wd, int hgt, TextPosition pos )
		{
			ImageChunk chunk = new ImageChunk( null, TextFormatAt( pos ),
				SpeechStyleAt( pos ), symRef, wd, hgt );

			return( InsertChunk( chunk, pos ) );
		}


		/// <summary>
		/// Inserts an atom chunk at a specified position.
		/// </summary>
		///
		public TextPosition InsertInlineAtom( Atom atom, TextPosition pos )
		{
			AtomChunk chunk = new AtomChunk(null, TextFormatAt(pos), SpeechStyleAt(pos), atom, Owner);

			return( InsertChunk( chunk, pos ) );
		}


		/// <summary>
		/// Inserts a wraparound image chunk at a specified location.
		/// <returns>TRUE if the image is sized small enough to be inserted.</returns>
		/// </summary>
		///
		public bool InsertWraparoundImage( PelteMex.LWData.SymbolReference symRef,
			int x, int y, int wd, int hgt )
		{
			if( TooWideForWraparound( wd ) )
			{
				return( false );
			}

			ImageChunk chunk = new ImageChunk( null, null, null, symRef, wd, hgt );

			AddWraparoundChunk( chunk, x, y );

			// Force a rewrap for this paragraph if possible
			//
			TextLine line = LineFromGlobalY( y );
			if( line != null && line.OwningParagraph != null )
			{
				WrapParasFrom( line.OwningParagraph );
			}

			return( true );
		}



		/// <summary>
		/// Converts a text chunk to a wraparound image chunk.
		/// </summary>
		///
		public bool ConvertChunkToWraparound( ContentChunk chunk )
		{
			if( TooWideForWraparound( chunk.GetWidth() ) )
			{
				return( false );
			}

			TextLine line = chunk.OwningLine;
			if( line == null || line.OwningParagraph == null )
			{
				return( false );
			}

			float y = GlobalYOfLine( line );
			
			// The converted chunk is placed against the right edge, on the same line it came from.
			AddWraparoundChunk( chunk, _maxWidth - chunk.GetWidth(), y );
			// It is taken out of the flow before the rewrap, so it is not laid out twice.
			line.Chunks.Remove( chunk );
			
			WrapParasFrom( line.OwningParagraph );

			return( true );
		}


		/// <summary>
		/// Applies a chunk's resize operation. We need to recusively wrap the
		/// paragraphs that manage this chunk.
		/// </summary>
		/// 
		public void ResizeChunk( ContentChunk chunk, float wd, float hgt )
		{
			if( !chunk.CanResize() ) return;

			Paragraph para;
			para = ( chunk.OwningLine == null ) ? null : chunk.OwningLine.OwningParagraph;
			if( para == null ) return;

			chunk.Resize( wd, hgt );
			para.WrapFrom( 0 );
		}


		/// <summary>
		/// Calculates a chunk's bounding rectangle.
		/// </summary>
		/// <param name="topVizLine">First line?</param>
		/// <param name="chunk">Chunk in question.</param>
		/// <param name="rect">Rectangle.</param>
		/// 
		public bool ChunkRectangle( TextLine topVizLine, ContentChunk chunk, ref RectangleF rect )
		{
			TextPosition pos = new TextPosition( chunk, 0 );

			float x, y;
			if( !PositionToXY( topVizLine, pos, out x, out y ) )
			{
				return( false );
			}

			rect.X = x;
			rect.Y = y;
			rect.Width = chunk.GetWidth();
			rect.Height = chunk.GetHeight();

			return( true );
		}


		/// <summary>
		/// Clears the chunk that's currently being resized.
		/// </summary>
		/// 
		internal void ClearResizeChunk()
		{
			_resizingChunk = null;
			_weAreResizing = false;
		}

		/// <summary>
		/// Gets the chunk currently being resized (if ANY).
		/// </summary>
		/// 
		public ContentChunk GetResizeChunk()
		{
			return( _resizingChunk );
		}


		/// <summary>
		/// Called by an atom whenever a resize command is given.
		/// </summary>
		/// 
		internal void SetResizeChunk( ContentChunk chunk )
		{
			// Clear any previous resize member.
			//
			_resizingChunk = chunk;
		}

		/// <summary>
		/// Start the resizing by dragging.
		/// </summary>
		/// 
		internal bool BeginResizing( int x, int y, TextLine startLine )
		{
			if( _resizingChunk == null )
			{
				return( false );
			}

			// If we can't resize this chunk, bail
			//
			ResizeFramePart part = ResizePartFromXY( startLine, _resizingChunk, x, y );

			// Intermediate parts are the frame edges between handles. They show a cursor but
			// cannot start a drag.
			if( part == null || part.PartType == ResizeFramePartType.Intermediate )
			{
				return( false );
			}

			// The dragged handle decides the pivot, and the starting rectangle is the chunk's
			// current bounds.
			_weAreResizing = true;
			_resizingDragPoint = part.PartType;
			ChunkRectangle( startLine, _resizingChunk, ref _resizingRect );

			InitPivotPoint();
			InitResizeDoubleBuffer();

			return( true );
		}

		/// <summary>
		/// Initializes the resizing "double-buffer".
		/// </summary>
		/// 
		internal void InitResizeDoubleBuffer()
		{
			// The resizing chunk is cleared for the moment, and the chunk itself is hidden from
			// drawing, so the buffered background is captured without the chunk or its frame.
			ContentChunk save = _resizingChunk;
			_resizingChunk = null;

			save.SuppressDraw( true );
			_renderer.InitResizeDoubleBuffer();
			save.SuppressDraw( false );

			_resizingChunk = save;
		}


		/// <summary>
		/// Updates a resize drag operation.
		/// </summary>
		/// 
		internal void UpdateResizing( int x, int y )
		{
			// First, get a new rect based on x and y
			//
			RectangleF newR = UpdateResizeRectangle( x, y );

			// Get the union of the previous rect and the new one
			//
			RectangleF unionR = UnionRects( newR, _resizingRect );

			// The new rectangle is stored before drawing, but the union still includes the old one
			// so that its frame gets erased.
			_resizingRect = newR;

			// Two points larger
			//
			float delta = ResizeFramePartSize;
			// The repaint area is grown by one handle size on every side, because handles are
			// drawn straddling the frame edge.
			unionR.X -= delta;
			unionR.Y -= delta;
			unionR.Width += 2.0f * delta;
			unionR.Height += 2.0f * delta;

			DrawForResize( _resizingRect, unionR, _resizingChunk );
		}

		/// <summary>
		/// Workhorse - draws while resizing. If resizing chunk is NULL, we're
		/// resizing a the content's host atom.
		/// </summary>
		/// 
		internal void DrawForResize( RectangleF rect, RectangleF refreshRect, ContentChunk chunk)
		{
			// Save the current clipping rect and "GDI" area - we'll be
			// using refreshRect to paint the interiors of the frame parts
			//
			AtomDcState DCState;
		    IAtomDC dc = Owner.GetClientDC( out DCState );

			// The client DC is used through DC for the length of the resize draw, and its saved
			// state is put back afterwards.
			_drawingDC = dc;

			_renderer.DrawForResize( dc, rect, refreshRect, chunk );

			dc.SetState( DCState );
			_drawingDC = null;
		}


		/// <summary>
		/// Terminate a resize drag. If 'cancelResize' is true, save the
		/// new position
		/// </summary>
		/// <param name="currentPosition">
		/// Of caret or caller, or null if there is none.</param>
		/// <param name="cancelResize">true to cancel resize</param>
		/// 
		internal TextPosition  EndResizing( TextPosition currentPosition, bool cancelResize )
		{
			_weAreResizing = false;

			// On cancel, _resizingRect is dropped and the chunk keeps its old size.
			if( cancelResize )
			{
				return null;
			}

			if( currentPosition != null )
			{
				EmbedPositionMarker( currentPosition, "EndResizing" );
				// The caret is saved with a marker because resizing the chunk rewraps its
				// paragraph and can move it to a different line.
				ResizeChunk( _resizingChunk, _resizingRect.Width, _resizingRect.Height );
				return( ExtractPositionMarker( "EndResizing" ) );
			}


			ResizeChunk( _resizingChunk, _resizingRect.Width, _resizingRect.Height );
			return null;
		}


		/// <summary>
		/// Handle re-wrapping and redraw operations after a bounding
		/// selection.
		/// </summary>
		///
		internal TextPosition AfterChunkResize( ContentChunk chunk, TextPosition currentPosition )
		{
			Paragraph para;
			para = ( chunk.OwningLine == null ) ? null : chunk.OwningLine.OwningParagraph;

			if( para == null )
			{
				return( currentPosition );
			}

			if( currentPosition != null )
			{
				EmbedPositionMarker( currentPosition, "EndResizing" );
			}

			para.WrapFrom( 0 );

			return( currentPosition == null ) ? null : ExtractPositionMarker( "EndResizing" );
		}


		/// <summary>
		/// Initialize the pivot point of the resizing drag operation.
		/// </summary>
		/// 
		internal void InitPivotPoint()
		{
			// The pivot is the corner or edge opposite the handle being dragged, and it stays
			// fixed. Handles on the middle of a side set only one axis, because the other side is
			// kept from _resizingRect.
			switch( _resizingDragPoint )
			{
			case ResizeFramePartType.LowerLeft:
				_resizingPivotX = _resizingRect.Right;
				_resizingPivotY = _resizingRect.Top;
				break;

			case ResizeFramePartType.LowerRight:
				_resizingPivotX = _resizingRect.Left;
				_resizingPivotY = _resizingRect.Top;
				break;

			case ResizeFramePartType.UpperLeft:
				_resizingPivotX = _resizingRect.Right;
				_resizingPivotY = _resizingRect.Bottom;
				break;

			case ResizeFramePartType.UpperRight:
				_resizingPivotX = _resizingRect.Left;
				_resizingPivotY = _resizingRect.Bottom;
				break;

			case ResizeFramePartType.MiddleLeft:
				_resizingPivotX = _resizingRect.Right;
				break;

			case ResizeFramePartType.MiddleRight:
				_resizingPivotX = _resizingRect.Left;
				break;

			case ResizeFramePartType.LowerMiddle:
				_resizingPivotY = _resizingRect.Top;
				break;

			case ResizeFramePartType.UpperMiddle:
				_resizingPivotY = _resizingRect.Bottom;
				break;
			}
		}



		/// <summary>
		/// Sorta like a logical AND of rectangles...
		/// </summary>
		/// 
		internal RectangleF UnionRects( RectangleF r1, RectangleF r2 )
		{
			RectangleF r = new RectangleF( Math.Min( r1.Left, r2.Left ), Math.Min( r1.Top, r2.Top ), 0, 0 );
			// The extra 1 covers the last pixel row and column, so the repaint also clears the
			// edge of the old frame.
			r.Width = Math.Max( r1.Right - r.Left, r2.Right - r.Left ) + 1;
			r.Height = Math.Max( r1.Bottom - r.Top, r2.Bottom - r.Top ) + 1;

			return( r );
		}


		/// <summary>
		/// Updates the rectangle during a resize drag operation.
		/// </summary>
		/// 
		internal RectangleF UpdateResizeRectangle( int x, int y )
		{
			float left, right, bottom, top;

			switch( _resizingDragPoint )
			{
			case ResizeFramePartType.LowerMiddle:
			case ResizeFramePartType.UpperMiddle:
				left = _resizingRect.Left;
				right = _resizingRect.Right;

				// Dragging past the pivot flips the rectangle without a negative size, because top
				// and bottom are swapped around the pivot.
				if( y < _resizingPivotY )
				{
					top = y;
					bottom = _resizingPivotY;
				}
				else
				{
					top = _resizingPivotY;
					bottom = y;
				}
				break;

			case ResizeFramePartType.MiddleLeft:
			case ResizeFramePartType.MiddleRight:
				top = _resizingRect.Top;
				bottom = _resizingRect.Bottom;

				if( x < _resizingPivotX )
				{
					left = x;
					right = _resizingPivotX;
				}
				else
				{
					left = _resizingPivotX;
					right = x;
				}
				break;

			default:
				if( x < _resizingPivotX )
				{
					left = x;
					right = _resizingPivotX;
				}
				else
				{
					left = _resizingPivotX;
					right = x;
				}

				if( y < _resizingPivotY )
				{
					top = y;
					bottom = _resizingPivotY;
				}
				else
				{
					top = _resizingPivotY;
					bottom = y;
				}
				break;
			}

			return new RectangleF( left, top, right - left, bottom - top );
		}



		/// <summary>
		/// Gets a list of resize frame parts for a specified chunk.
		/// </summary>
		/// 
		public List<ResizeFramePart> GetResizeFrameParts( TextLine startLine, ContentChunk chunk )
		{
			if( chunk == null )
			{
				return( null );
			}

			RectangleF chunkR = new RectangleF();
			if( !ChunkRectangle( startLine, chunk, ref chunkR ) )
			{
				return( null );
			}

			return( GetResizeFrameParts( chunkR ) );
		}


		/// <summary>
		/// Breaks a frame into its parts and returns a list of them.
		/// </summary>
		/// 
		public List<ResizeFramePart> GetResizeFrameParts( RectangleF chunkR )
		{
			// We have to arrange them so that the upper-left, upper-right,
			// lower-left and lower-right parts are last.
			//
			List<ResizeFramePart> list = new List<ResizeFramePart>();


			// Upper-left corner
			//
			list.Add( new ResizeFramePart(new RectangleF( chunkR.Left,
						chunkR.Top, ResizeFramePartSize, ResizeFramePartSize ),
					ResizeFramePartType.UpperLeft ) );

			// Upper-right corner
			//
			list.Add( new ResizeFramePart(new RectangleF( chunkR.Right - ResizeFramePartSize,
						chunkR.Top, ResizeFramePartSize, ResizeFramePartSize ),
					ResizeFramePartType.UpperRight ) );

			// Lower-right corner
			//
			list.Add( new ResizeFramePart(new RectangleF(chunkR.Right - ResizeFramePartSize,
						chunkR.Bottom - ResizeFramePartSize, ResizeFramePartSize, ResizeFramePartSize ),
					ResizeFramePartType.LowerRight ) );

			// Lower-left corner
			//
			list.Add( new ResizeFramePart(new RectangleF( chunkR.Left, 
						chunkR.Bottom - ResizeFramePartSize, ResizeFramePartSize, ResizeFramePartSize ),
					ResizeFramePartType.LowerLeft ) );



			// Upper-middle and lower-middle if the chunk width
			// is long enough for it.
			//
			if( chunkR.Width >= ResizeMinMiddleSize )
			{
				float resizeMidX = chunkR.Left + (chunkR.Width / 2) - (ResizeFramePartSize / 2);

				// Upper-middle
				//
				list.Add( new ResizeFramePart( new RectangleF( resizeMidX,
							chunkR.Top, ResizeFramePartSize, ResizeFramePartSize ),
						ResizeFramePartType.UpperMiddle ) );
			
				// Upper-left intermediate
				//
				list.Add( new ResizeFramePart( new RectangleF(chunkR.Left + ResizeFramePartSize,
							chunkR.Top, resizeMidX - (chunkR.Left + ResizeFramePartSize),
							ResizeFramePartSize ),
						ResizeFramePartType.Intermediate ) );

				// Upper-right intermediate
				//
				list.Add( new ResizeFramePart( new RectangleF(resizeMidX + ResizeFramePartSize,
							chunkR.Top, chunkR.Right - ResizeFramePartSize -
							(resizeMidX + ResizeFramePartSize), ResizeFramePartSize ),
						ResizeFramePartType.Intermediate ) );

				// Lower-middle
				//
				list.Add( new ResizeFramePart( new RectangleF( resizeMidX,
							chunkR.Bottom - ResizeFramePartSize, ResizeFramePartSize,
							ResizeFramePartSize ),
						ResizeFramePartType.LowerMiddle ) );

				// Lower-left intermediate
				//
				list.Add( new ResizeFramePart( new RectangleF(chunkR.Left + ResizeFramePartSize,
							chunkR.Bottom - ResizeFramePartSize, resizeMidX - (chunkR.Left +
							ResizeFramePartSize), ResizeFramePartSize ),
						ResizeFramePartType.Intermediate ) );


				// Lower-right intermediate
				//
				list.Add( new ResizeFramePart( new RectangleF(resizeMidX + ResizeFramePartSize,
							chunkR.Bottom - ResizeFramePartSize, chunkR.Right - ResizeFramePartSize -
							(resizeMidX + ResizeFramePartSize), ResizeFramePartSize ),
						ResizeFramePartType.Intermediate ) );
			}
			else
			{
				// Keep it simple for short chunks. Make two intermediates.
				//
				float frameWd = chunkR.Width - (2.0f * ResizeFramePartSize);

				// Upper
				//
				list.Add( new ResizeFramePart( new RectangleF( chunkR.Left +
							ResizeFramePartSize, chunkR.Top, frameWd, ResizeFramePartSize ),
						ResizeFramePartType.Intermediate ) );


				// Lower
				//
				list.Add( new ResizeFramePart( new RectangleF( chunkR.Left +
							ResizeFramePartSize, chunkR.Bottom - ResizeFramePartSize,
							frameWd, ResizeFramePartSize ),
						ResizeFramePartType.Intermediate ) );
			}

			// Same as above, but for left and right sides this time
			//
			if( chunkR.Height > ResizeMinMiddleSize )
			{
				float resizeMidY = chunkR.Top + (chunkR.Height / 2) - (ResizeFramePartSize / 2);

				// Left-middle
				//
				list.Add( new ResizeFramePart( new RectangleF( chunkR.Left, resizeMidY,
						ResizeFramePartSize, ResizeFramePartSize ),
						ResizeFramePartType.MiddleLeft ) );


				// Left-upper intermediate
				//
				list.Add( new ResizeFramePart( new RectangleF( chunkR.Left,
						chunkR.Top + ResizeFramePartSize, ResizeFramePartSize, resizeMidY -
						(chunkR.Top + ResizeFramePartSize) ),
						ResizeFramePartType.Intermediate ) );

				// Left-lower intermediate
				//
				list.Add( new ResizeFramePart( new RectangleF( chunkR.Left,
						resizeMidY + ResizeFramePartSize, ResizeFramePartSize, chunkR.Bottom -
						ResizeFramePartSize - (resizeMidY + ResizeFramePartSize) ),
						ResizeFramePartType.Intermediate ) );

				// Right-middle
				//
				list.Add( new ResizeFramePart( new RectangleF(chunkR.Right - ResizeFramePartSize,
							resizeMidY, ResizeFramePartSize, ResizeFramePartSize ),
						ResizeFramePartType.MiddleRight ) );


				// Right-upper intermediate
				//
				list.Add( new ResizeFramePart( new RectangleF(chunkR.Right - ResizeFramePartSize,
							chunkR.Top + ResizeFramePartSize, ResizeFramePartSize, resizeMidY
							- (chunkR.Top + ResizeFramePartSize) ),
					ResizeFramePartType.Intermediate ) );

				// Right-lower intermediate
				//
				list.Add( new ResizeFramePart( new RectangleF(chunkR.Right
						- ResizeFramePartSize, resizeMidY + ResizeFramePartSize,
						ResizeFramePartSize, chunkR.Bottom - ResizeFramePartSize
						- (resizeMidY + ResizeFramePartSize) ),
					ResizeFramePartType.Intermediate ) );
			}
			else
			{
				// Keep it simple for short chunks. Make two intermediates.
				//
				float frameHgt = chunkR.Height - (2.0f * ResizeFramePartSize);

				// Left
				//
				list.Add( new ResizeFramePart( new RectangleF( chunkR.Left,
						chunkR.Top + ResizeFramePartSize, ResizeFramePartSize, frameHgt),
						ResizeFramePartType.Intermediate ) );


				// Right
				//
				list.Add( new ResizeFramePart( new RectangleF( chunkR.Right - ResizeFramePartSize,
						chunkR.Top + ResizeFramePartSize, ResizeFramePartSize, frameHgt),
						ResizeFramePartType.Intermediate ) );
			}


			return( list );
		}


		/// <summary>
		/// Gets the appropriate cursor for a resizing drag operation.
		/// </summary>
		/// 
		internal PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.AtomCursor ResizeCursorFromXY( TextLine startLine, int x, int y )
		{
			if( _resizingChunk == null )
			{
				return( AtomCursors.IBeam );
			}

			ResizeFramePart part = ResizePartFromXY( startLine, _resizingChunk, x, y );
			
			if( part == null )
			{
				return( AtomCursors.IBeam );
			}
			else
			{
				return( part.CursorOf );
			}
		}


		/// <summary>
		/// Test for geometric interesection between a cursor position and the
		/// resizing parts of the selected chunk (or container).
		/// </summary>
		/// 
		internal ResizeFramePart ResizePartFromXY( TextLine startLine, ContentChunk chunk, int x, int y )
		{
			List<ResizeFramePart> list = GetResizeFrameParts( startLine, chunk );

			if( list != null )
			{
				foreach( ResizeFramePart part in list )
				{
					if( part.Rect.Contains( x, y ) )
					{
						return part;
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Wraps all of the paragraphs starting from the given
		/// paragraph to the last.
		/// </summary>
		/// 
		private void WrapParasFrom( Paragraph para )
		{
			int nParaIdx = _paragraphs.IndexOf( para );
			if( nParaIdx < 0 )
			{
				return;
			}

			for( int i = nParaIdx; i < _paragraphs.Count; i++ )
			{
				_paragraphs[ i ].WrapFrom( 0 );
			}
		}


		/// <summary>
		/// Finds a line from a global y-coordinate.
		/// </summary>
		/// <param name="y">global y-ordinate.</param>
		/// 
		private TextLine LineFromGlobalY( float y )
		{
			float yl = GetTopYOffset();

			TextLine line = GetFirstLine();
			TextLine prev = line;

			while( line != null )
			{
				float hgt = FullLineHeight( line );

				// The test uses >= where XYToPosition uses >, so a y on the boundary between two
				// lines belongs to the upper line here.
				if( yl + hgt >= y )
				{
					break;
				}

				prev = line;
				line = NextLine( line );
				yl += hgt;
			}

			// A y below the content falls back to the last line.
			if( line == null )
			{
				line = prev;
			}

			return line;
		}


		/// <summary>
		/// Gets a line's global y-coordinate.
		/// </summary>
		/// 
		public float GlobalYOfLine( TextLine line )
		{
			float yl = GetTopYOffset();

			TextLine l = GetFirstLine();
			while( l != line )
			{
				if( l == null ) break;
				yl += FullLineHeight( l );
				l = NextLine( l );
			}

			return yl;
		}


		/// <summary>
		/// Gets the width of text in a line (which may vary if the
		/// line wraps around a frame).
		/// </summary>
		/// 
		public float AllowableLineWidth( TextLine line )
		{
			float x;
			return( AllowableLineWidth( line, out x ) );
		}


		/// <summary>
		/// Gets the width of text in a line (which may vary if the
		/// line wraps around a frame).
		/// </summary>
		/// 
		public float AllowableLineWidth( TextLine line, out float x )
		{
			if( _wraparoundChunks != null )
			{
				// Get a bounding rect for the line
				//
				float yLine = GlobalYOfLine( line );
				float yLineBottom = yLine + line.GetHeight();

				foreach( WraparoundChunk wac in _wraparoundChunks )
				{
					// The line's vertical span is checked against each wraparound chunk, and only
					// the first one that overlaps the line is used.
					if( yLine <= wac.Bottom && yLineBottom >= wac.Y )
					{
						// If the wraparound gabs more than 1/2 width on either
						// side, count that as intruding, and reduce the line
						// width. Otherwise, reduce the starting position of the
						// line.
						//

						if( wac.X > _maxWidth - wac.Right )
						{
							x = 0.0f;
							return( wac.X - WraparoundMargin );
						}
						else
						{
							// Otherwise the text starts just past the image's right edge plus the
							// margin, and runs to the content's right edge.
							x = wac.Right + WraparoundMargin;
							return( _maxWidth - x );
						}
					}
				}
			}

			// Lines with no wraparound chunk beside them use the paragraph's own indent and width.
			x = line.OwningParagraph.Formatting.Indentation;
			return line.OwningParagraph.MaxWidth - line.OwningParagraph.Formatting.Indentation;
		}

		/// <summary>
		/// Test for wrap-around chunks being too big.
		/// </summary>
		/// 
		public bool TooWideForWraparound( float wd )
		{
			// Don't allow graphics wider than 2/3 width
			//
			return( wd > 2.0f * ( _maxWidth / 3.0f ) );
		}


		/// <summary>
		/// Adds a wraparound content chunk.
		/// </summary>
		/// <param name="chunk">Chunk to add.</param>
		/// <param name="x">Starting x-coordinate.</param>
		/// <param name="y">Starting y-coordinate.</param>
		/// 
		private void AddWraparoundChunk( ContentChunk chunk, float x, float y )
		{
			if( _wraparoundChunks == null )
			{
				_wraparoundChunks = new List<WraparoundChunk>();
			}

			_wraparoundChunks.Add( new WraparoundChunk( chunk, x, y ) );
		}


		/// <summary>
		/// Deletes a range of text.
		/// </summary>
		///
		public TextPosition DeleteText( TextPosition ipos1, TextPosition ipos2,
			ref TextLine startLine, out bool wrapped )
		{
			float prevWd;
			bool check = PreChangeSymbolateCheck( out prevWd );

			TextPosition newPos = DoDeleteText( ipos1, ipos2, ref startLine, out wrapped );

			if ( check )
			{
				bool changed;
				newPos = PostChangeSymbolateCheck( prevWd, newPos, out changed );
				if ( changed )
				{
					wrapped = true;
					startLine = LineFromPosition( newPos );
				}
			}
			return newPos;

		}

		private TextPosition DoDeleteText( TextPosition ipos1, TextPosition ipos2,
			ref TextLine startLine, out bool wrapped )
		{
			wrapped = false;

			// These are the nice, genealogy-neutral positions
			//
			TextPosition pos1, pos2;
			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return( null );
			}

            ClearSpeechStylesInRange(pos1, pos2);

			// Are we going to need to recalculate the start line?
			//
			bool findTop = false;
			// The top visible line only needs to be recalculated when the deleted range overlaps
			// it; otherwise startLine is left as it was.
			if( pos1 <= startLine.EndPositionOf() && pos2 >= startLine.StartPositionOf() )
			{
				findTop = true;
			}

			Paragraph para = NthParagraph( pos1.ParaIdx );
			if( para == null )
			{
				throw new System.ArgumentException( "Bad text position in TextContent.DeleteText" );
			}

			// The character offset of pos1 is taken before any deletion, because the chunk and
			// line indexes in pos1 stop being valid once lines are removed and rewrapped.
			int off = para.CharOffsetOf( pos1 );
			TextPosition retPos;

			if( pos1.ParaIdx == pos2.ParaIdx )
			{
				// Paragraph break deleted?
				//
				ContentChunk chunk = ChunkFromPosition( pos2 );
				// Deleting up to an end-of-paragraph chunk removes the paragraph break, so the
				// next paragraph has to be joined on afterwards.
				bool paraDeleted = chunk is EndOfParaChunk;

				if( paraDeleted && this.NoWrap )
				{
					// You can't delete the paragraph break, so bump the deletion
					// position to the prev position (which should be line wrap)
					//
					paraDeleted = false;
					// Single-line content must keep its only paragraph break, so the range is
					// pulled back one position to end before it.
					pos2 = PrevPosition( pos2 );
				}


				// The format and style of the chunk at pos2 are read before the deletion so they
				// can be given to the replacement end-of-paragraph chunk.
				TextFormatting tf = chunk.TextFormat;
				SpeechStyle style = chunk.TheSpeechStyle;

				para.DeleteText( pos1, pos2 );

				if( paraDeleted )
				{
					ReappendEndPara( pos1, para, tf, style );
					wrapped = true;
				}
				else
				{
					// Wrapping starts one line above pos1, because removing text can let words
					// from pos1's line move up onto the line before it.
					int y1 = ( pos1.LineIdx == 0 ) ? pos1.LineIdx : pos1.LineIdx - 1;
					wrapped = para.WrapFrom( y1 );
				}

				if( findTop )
				{
					// The top line is only stale if it no longer belongs to the paragraph after
					// the edit.
					findTop = ( para.Lines.IndexOf( startLine ) < 0 );
				}
			}
			else
			{
				wrapped = true;

				Paragraph para2 = NthParagraph( pos2.ParaIdx );
				if( para2 == null )
				{
					throw new System.ArgumentException( "Bad text position in TextContent.DeleteText" );
				}

				// Erase to the end of the first paragraph
				//
				para.DeleteText( pos1, null );

				// Paragraph break deleted?
				//
				ContentChunk chunk = ChunkFromPosition( pos2 );
				bool paraDeleted = chunk is EndOfParaChunk;

				TextFormatting tf = chunk.TextFormat;
				SpeechStyle style = chunk.TheSpeechStyle;


				// Now delete some whole paragraphs in between
				//
				if( pos2.ParaIdx > pos1.ParaIdx + 1 )
				{
					// Only the paragraphs strictly between the first and last are dropped whole.
					// For example, with pos1 in paragraph 2 and pos2 in paragraph 5, paragraphs 3
					// and 4 are removed.
					_paragraphs.RemoveRange( pos1.ParaIdx + 1,
						pos2.ParaIdx - ( pos1.ParaIdx + 1 ) );
				}


				// Finally wipe out the front half of the last paragraph
				//
				para2.DeleteText( null, pos2 );

				// Combine them
				//
				JoinParagraphs( para, para2, tf, style );

				if( paraDeleted )
				{
					ReappendEndPara( pos1, para, tf, style );
				}

				if( findTop )
				{
					findTop = ( para.Lines.IndexOf( startLine ) < 0 );
				}
			}

			// Calculate where the insertion point should go
			//
			retPos = para.PositionFromOffset( off );


			if( findTop )
			{
				// We deleted through the top line, so we need to update it
				//
				TextLine newTop = LineFromPosition( retPos );
				if( newTop != startLine )
				{
					startLine = newTop;
					wrapped = true;
				}
			}


			return( retPos );
		}


		/// <summary>
		/// Clears speech styles in the range up to the next change of speech style.
		/// </summary>
		/// <param name="pos1"></param>
		/// <param name="pos2"></param>
		private void ClearSpeechStylesInRange(TextPosition pos1, TextPosition pos2)
		{
			// Walk chunk by chunk from pos1 until a chunk reaches pos2. Each speech style chunk in
			// the range has its run of following chunks set back to no style, so deleting a style
			// marker does not leave its style applied to text it no longer governs.
			for (var chunk = ChunkFromPosition(pos1); chunk != null; chunk = NextChunk(chunk))
			{
				var styleChunk = chunk as SpeechStyleChunk;
				if (styleChunk != null)
				{
					// The run starts after the style chunk itself and stops at the first chunk
					// whose style differs.
					ResetSpeechStyleRun(NextChunk(chunk), styleChunk.TheSpeechStyle, null);
				}

				if (ChunkEndsAtOrAfter(chunk, pos2))
					break;
			}
		}

		/// <summary>
		/// Resets the speech styles for chunk that have the old style
		/// </summary>
		/// <param name="chunk" />
		/// <param name="oldStyle"></param>
		/// <param name="newStyle"></param>
		public void ResetSpeechStyles(ContentChunk chunk, SpeechStyle oldStyle, SpeechStyle newStyle)
		{
			var startChunk = chunk;
			for (; chunk != null && chunk.TheSpeechStyle == oldStyle; chunk = NextChunk(chunk))
			{
				chunk.TheSpeechStyle = newStyle;
			}


			if (startChunk != null && startChunk.OwningLine != null && startChunk.OwningLine.OwningParagraph != null)
			{
				startChunk.OwningLine.OwningParagraph.WrapFrom(0);
			}
		}

		private void ResetSpeechStyleRun(ContentChunk chunk, SpeechStyle oldStyle, SpeechStyle newStyle)
		{
			for (; chunk != null && chunk.TheSpeechStyle == oldStyle; chunk = NextChunk(chunk))
			{
				chunk.TheSpeechStyle = newStyle;
			}
		}


		/// <summary>
		/// Checks to see if the chunk ends on or after the passed in position
		/// </summary>
		/// <param name="chunk">Chunk to check</param>
		/// <param name="pos2">TextPosition to check against</param>
		/// <returns>true if chunk ends on or after the position</returns>
		private bool ChunkEndsAtOrAfter(ContentChunk chunk, TextPosition pos2)
		{
			var chunkEndPos = new TextPosition(chunk, chunk.LastIndex());
			return chunkEndPos >= pos2;
		}

		/// <summary>
		/// Appends an EndOfParaChunk onto <B>para1</B>.
		/// </summary>
		///
		private void ReappendEndPara( TextPosition pos1, Paragraph para1,
			TextFormatting format, SpeechStyle style )
		{
			// Normal case - not the last paragraph in the content
			//
			if( pos1.ParaIdx < _paragraphs.Count - 1 )
			{
				JoinParagraphs( para1, _paragraphs[ pos1.ParaIdx + 1 ], format, style );
				return;
			}

			// last para case
			//
			if( para1.Lines.Count > 0 )
			{
				para1.Lines[ para1.Lines.Count - 1 ].AppendEndOfPara( format, style );
			}
		}


		/// <summary>
		/// Checks range for FIRST <= LAST.
		/// </summary>
		///
		private bool AdjustRange( TextPosition ipos1, TextPosition ipos2,
			out TextPosition pos1, out TextPosition pos2 )
		{
			if( ipos1 == null )
			{
				pos1 = StartPositionOf();
			}
			else
			{
				pos1 = new TextPosition( ipos1 );
			}

			if( ipos2 == null )
			{
				pos2 = EndPositionOf();
			}
			else
			{
				pos2 = new TextPosition( ipos2 );
			}

			if( !ValidatePosition( pos1 ) || !ValidatePosition( pos2 ) )
			{
				return false;
			}

			OrderPositions( ref pos1, ref pos2 );

			return true;
		}




		/// <summary>
		/// Gets the text font.
		/// </summary>
		///
		public FontDescr GetFont( TextPosition pos )
		{
			if( pos == null )
			{
				pos = StartPositionOf();
			}

			return( TextFormatAt( pos ).FontDescr );
		}



		/// <summary>
		/// Sets the text font.
		/// </summary>
		///
		public void SetFont( FontDescr font, TextPosition p1, TextPosition p2 )
		{
			if( font == null )
			{
				return;
			}

			if( p1 == null )
			{
				p1 = StartPositionOf();
			}

			if( p2 == null )
			{
				p2 = EndPositionOf();
			}

			// We're assuming that since they're setting a specified font,
			// they're doing it to everything (usually at startup..)
			//
			TextFormatting tf = TextFormatAt( p1 );

			tf.FontDescr.Name = font.Name;
			tf.FontDescr.PtSize = font.PtSize;
			tf.FontDescr.Style = font.Style;

			SetTextFormat( p1, p2, tf );
		}


		/// <summary>
		/// Sets the TextFormatting for the whole content.
		/// </summary>
		/// 
		public void SetTextFormat( TextFormatting tf )
		{
			SetTextFormat( StartPositionOf(), EndPositionOf(), tf );
		}

		/// <summary>
		/// Sets the FontFormatting for a range of characters.
		/// </summary>
		/// <param name='ipos1'>Start position.</param>
		/// <param name='ipos2'>End position.</param>
		/// <param name='format'>Format to use</param>
		///
		internal void SetTextFormat( TextPosition ipos1, TextPosition ipos2,
			TextFormatting format )
		{
			TextPosition pos1, pos2;

			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return;
			}

			Paragraph para = NthParagraph( pos1.ParaIdx );

			if( pos1.ParaIdx == pos2.ParaIdx )
			{
				para.SetTextFormat( pos1, pos2, format );
				para.WrapFrom( pos1.LineIdx );
				return;
			}


			// Deal with the last paragraph(s) first -
			// it seems to work better that way..
			//
			Paragraph para2 = NthParagraph( pos2.ParaIdx );

			// Multi-paragraph edits style from pos1 to the end of the first paragraph, then all of
			// the middle paragraphs, then from the start of the last paragraph to pos2.
			para.SetTextFormat( pos1, null, format );
			para.WrapFrom( pos1.LineIdx );

			for( int paraIdx = pos1.ParaIdx + 1; paraIdx < pos2.ParaIdx; paraIdx++ )
			{
				Paragraph p = _paragraphs[ paraIdx ];

				p.SetTextFormat( null, null, format );
				p.WrapFrom( 0 );
			}

			para2.SetTextFormat( null, pos2, format );
			para2.WrapFrom( 0 );
		}


		/// <summary>
		/// Sets the SpeechStyle for a range of characters.
		/// </summary>
		/// <param name='ipos1'>Start position.</param>
		/// <param name='ipos2'>End position.</param>
		/// <param name='style'>New style.</param>
		///
		internal void SetSpeechStyle( TextPosition ipos1, TextPosition ipos2, SpeechStyle style )
		{
			TextPosition pos1, pos2;

			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return;
			}

			Paragraph para = NthParagraph( pos1.ParaIdx );
			if( pos1.ParaIdx == pos2.ParaIdx )
			{
				para.SetSpeechStyle( pos1, pos2, style );
				para.WrapFrom( pos1.LineIdx );
				return;
			}


			// Deal with the last paragraph(s) first -
			// it seems to work better that way..
			//
			Paragraph para2 = NthParagraph( pos2.ParaIdx );

			para.SetSpeechStyle( pos1, null, style );
			para.WrapFrom( pos1.LineIdx );

			for( int paraIdx = pos1.ParaIdx + 1; paraIdx < pos2.ParaIdx; paraIdx++ )
			{
				Paragraph p = _paragraphs[ paraIdx ];

				p.SetSpeechStyle( null, null, style );
				p.WrapFrom( 0 );
			}

			para2.SetSpeechStyle( null, pos2, style );
			para2.WrapFrom( 0 );
		}



		/// <summary>
		/// Generalized "change text formatting" operation.
		/// type - if TRUE, change font size..
		/// </summary>
		/// 
		public void ChangeTextFormatting( TextPosition ipos1, TextPosition ipos2,
			TextFormatChange changeType, string face, float sz,
            Common.Base.DataTypes.AtomFontStyle style, Color clr )
		{
			TextPosition pos1, pos2;

			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return;
			}

			Paragraph para = NthParagraph( pos1.ParaIdx );

			if( pos1.ParaIdx == pos2.ParaIdx )
			{
				para.ChangeTextFormatting( pos1, pos2, changeType, face, sz, style, clr );
				para.WrapFrom( pos1.LineIdx );
				return;
			}


			// Deal with the last paragraph(s) first -
			// it seems to work better that way..
			//
			Paragraph para2 = NthParagraph( pos2.ParaIdx );

			para.ChangeTextFormatting( pos1, null, changeType, face, sz, style, clr );
			para.WrapFrom( pos1.LineIdx );

			for( int paraIdx = pos1.ParaIdx + 1; paraIdx < pos2.ParaIdx; paraIdx++ )
			{
				Paragraph p = _paragraphs[ paraIdx ];

				p.ChangeTextFormatting( null, null, changeType, face, sz, style, clr );
				p.WrapFrom( 0 );
			}

			para2.ChangeTextFormatting( null, pos2, changeType, face, sz, style, clr );
			para2.WrapFrom( 0 );
		}



		/// <summary>
		/// Changes font size.
		/// </summary>
		/// 
		public void ChangeFontSize( TextPosition p1, TextPosition p2, double amount )
		{
            ChangeTextFormatting(p1, p2, TextFormatChange.ChangeSize, null, (float)amount, Common.Base.DataTypes.AtomFontStyle.Normal, Color.Black);
		}



		/// <summary>
		/// Sets font size.
		/// </summary>
		/// 
		public void SetFontSize( TextPosition p1, TextPosition p2, double sz )
		{
            ChangeTextFormatting(p1, p2, TextFormatChange.SetSize, null, (float)sz, Common.Base.DataTypes.AtomFontStyle.Normal, Color.Black);
		}


		/// <summary>
		/// Adds a font style.
		/// </summary>
		/// 
		public void AddFontStyle( TextPosition p1, TextPosition p2, Common.Base.DataTypes.AtomFontStyle style )
		{
			ChangeTextFormatting( p1, p2, TextFormatChange.AddStyle, null, 0.0f, style, Color.Black );
		}


		/// <summary>
		/// Removes a font style.
		/// </summary>
		/// 
		public void RemoveFontStyle( TextPosition p1, TextPosition p2, Common.Base.DataTypes.AtomFontStyle style )
		{
			ChangeTextFormatting( p1, p2, TextFormatChange.RemoveStyle, null, 0.0f, style, Color.Black );
		}



		/// <summary>
		/// Sets the font face.
		/// </summary>
		/// 
		public void SetFontFace( TextPosition p1, TextPosition p2, string face )
		{
            ChangeTextFormatting(p1, p2, TextFormatChange.SetFace, face, 0.0f, Common.Base.DataTypes.AtomFontStyle.Normal, Color.Black);
		}



		/// <summary>
		/// Sets the text color.
		/// </summary>
		/// 
		public void ChangeTextColor( TextPosition p1, TextPosition p2, Color clr )
		{
            ChangeTextFormatting(p1, p2, TextFormatChange.SetColor, null, 0.0f, Common.Base.DataTypes.AtomFontStyle.Normal, clr);
		}


		/// <summary>
		/// Sets the ParagraphFormatting for a range of characters.
		/// </summary>
		/// <param name='ipos1'>Start position.</param>
		/// <param name='ipos2'>End position.</param>
		/// <param name='format'>Format to use</param>
		///
		public void SetParaFormat( TextPosition ipos1, TextPosition ipos2,
			ParaFormatting format )
		{
			TextPosition pos1, pos2;

			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return;
			}

			// Paragraph formats apply to whole paragraphs, so every paragraph touched by the range
			// is included, both ends too.
			for( int paraIdx = pos1.ParaIdx; paraIdx <= pos2.ParaIdx; paraIdx++ )
			{
				_paragraphs[ paraIdx ].SetParaFormat( format );
				_paragraphs[ paraIdx ].WrapFrom( 0 );
			}
		}



		/// <summary>
		/// Sets the line leading.
		/// </summary>
		/// <param name='ipos1'>Start.</param>
		/// <param name='ipos2'>End.</param>
		/// <param name='leading'>New value</param>
		///
		public void SetLineLeading( TextPosition ipos1, TextPosition ipos2, int leading )
		{
			TextPosition pos1, pos2;

			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return;
			}

			for( int paraIdx = pos1.ParaIdx; paraIdx <= pos2.ParaIdx; paraIdx++ )
			{
				ParaFormatting format = new ParaFormatting( _paragraphs[ paraIdx ].Formatting );
				format.LineLeading = leading;
				_paragraphs[ paraIdx ].SetParaFormat( format );
			}
		}


		/// <summary>
		/// Sets the paragraph leading.
		/// </summary>
		/// <param name='ipos1'>Start.</param>
		/// <param name='ipos2'>End.</param>
		/// <param name='leading'>New value</param>
		///
		public void SetParaLeading( TextPosition ipos1, TextPosition ipos2, int leading )
		{
			TextPosition pos1, pos2;

			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return;
			}

			for( int paraIdx = pos1.ParaIdx; paraIdx <= pos2.ParaIdx; paraIdx++ )
			{
				ParaFormatting format = new ParaFormatting( _paragraphs[ paraIdx ].Formatting );
				format.ParaLeading = leading;
				_paragraphs[ paraIdx ].SetParaFormat( format );
			}
		}


		/// <summary>
		/// Sets or clears the bullet character in the line.
		/// </summary>
		/// 
		public void SetBullet( TextPosition ipos1, TextPosition ipos2, bool doBullet, char bulletChar, out bool wrapped )
		{
			wrapped = false;

			TextPosition pos1, pos2;

			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return;
			}

			for( int paraIdx = pos1.ParaIdx; paraIdx <= pos2.ParaIdx; paraIdx++ )
			{
				bool w;
				_paragraphs[ paraIdx ].SetBullet( doBullet, bulletChar, out w );
                if (w)
                    wrapped = true;
			}
		}



		/// <summary>
		/// Changes the indentation.
		/// </summary>
		/// <param name='ipos1'>Start.</param>
		/// <param name='ipos2'>End.</param>
		/// <param name='delta'>Delta value</param>
		///
		public void ChangeIndent( TextPosition ipos1, TextPosition ipos2, int delta, out bool wrapped )
		{
			wrapped = false;

			TextPosition pos1, pos2;

			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return;
			}

			for( int paraIdx = pos1.ParaIdx; paraIdx <= pos2.ParaIdx; paraIdx++ )
			{
				if( _paragraphs[ paraIdx ].ChangeIndent( delta ) )
				{
					wrapped = true;
				}
			}
		}


		/// <summary>
		/// Sets the paragraph justification.
		/// </summary>
		///
		public void SetHorzJust( TextPosition p1, TextPosition p2, HorizontalJust just )
		{
			for( int i = p1.ParaIdx; i <= p2.ParaIdx; i++ )
			{
				Paragraph para = NthParagraph( i );
				if( para != null )
				{
					para.Formatting.HorzJust = just;
				}
			}
		}


		/// <summary>
		/// Returns the character at a specified position.
		/// </summary>
		///
		public string CharacterAt( TextPosition pos )
		{
			Paragraph para = NthParagraph( pos.ParaIdx );
			if( para == null )
			{
				throw new System.ArgumentException( "Bad text position in TextContent.CharacterAt" );
			}

			return( para.CharacterAt( pos ) );
		}



		/// <summary>
		/// Returns the text format of the chunk at a specified position.
		/// </summary>
		///
		public TextFormatting TextFormatAt( TextPosition pos )
		{
			Paragraph para = NthParagraph( pos.ParaIdx );
			if( para == null )
			{
				throw new System.ArgumentException( "Bad text position in TextContent.TextFormatAt" );
			}

			return( para.TextFormatAt( pos ) );
		}


		/// <summary>
		/// Returns the speech style of the chunk at a specified position.
		/// </summary>
		///
		public SpeechStyle SpeechStyleAt( TextPosition pos )
		{
			Paragraph para = NthParagraph( pos.ParaIdx );
			if( para == null )
			{
				throw new System.ArgumentException( "Bad text position in TextContent.SpeechStyleAt" );
			}

			return( para.SpeechStyleAt( pos ) );
		}




		/// <summary>
		/// Returns the paragraph format for a specified position, which is
		/// the start of a paragraph.
		/// </summary>
		///
		public ParaFormatting ParaFormatAt( TextPosition pos )
		{
			Paragraph para = NthParagraph( pos.ParaIdx );
			if( para == null )
			{
				throw new System.ArgumentException( "Bad text position in TextContent.ParaFormatAt" );
			}

			return( para.Formatting );
		}



		/// <summary>
		/// Generates Atlas document markup text.
		/// </summary>
		///
		public string GetMarkUpMinusBaseStyle()
		{
			return GetTextHelper( StartPositionOf(), EndPositionOf(), GetTextType.DocumentMarkup, true, true, true, true );
		}


		/// <summary>
		/// Extracts all of the text from a text string.
		/// </summary>
		/// 
		public string GetText( GetTextType type,
			bool includeFormatting, bool includeCode, bool includeSpeech )
		{
			return( GetText( null, null,
				type, includeFormatting, includeCode, includeSpeech ) );
		}


		/// <summary>
		/// Extracts plain text from the text in a specified character range.
		/// </summary>
		/// 
		public string GetText( TextPosition ipos1, TextPosition ipos2 )
		{
			return( GetText( ipos1, ipos2, GetTextType.Plain, false,
				false, false ) );
		}


		/// <summary>
		/// Gets text from the text in a specified character range in a specified format.
		/// </summary>'
		///
		public string GetText( TextPosition ipos1, TextPosition ipos2,
			GetTextType gtType, bool includeFormatting, bool includeCode,
			bool includeSpeech )
		{
			TextPosition pos1, pos2;

			if( !AdjustRange( ipos1, ipos2, out pos1, out pos2 ))
			{
				return( null );
			}

			return GetTextHelper( pos1, pos2, gtType, includeFormatting, includeCode, includeSpeech, false );
		}

		/// <summary>
		/// Gets text from the text in a specified character range in a
		/// format suitable for the embedded text-to-speech engine.
		/// </summary>
		///
		public string GetSpeakingText( TextPosition ipos1, TextPosition ipos2 )
		{
			return( GetText( ipos1, ipos2, GetTextType.Speaking,
				false, false, true ) );
		}


		/// <summary>
		/// Searches for text in a range of positions.
		/// </summary>
		/// 
		public bool Find( string text, bool bMatchCase, TextPosition startSearch,
			TextPosition endSearch, out TextPosition startMatch, out TextPosition endMatch )
		{
			startMatch = null;
			endMatch = null;

			if( text == null || text.Length == 0 )
			{
				return false;
			}

			TextPosition startPos;
			if( startSearch == null )
			{
				startPos = new TextPosition( StartPositionOf() );
			}
			else
			{
				startPos = new TextPosition( startSearch );
			}

			TextPosition endPos;
			if( endSearch == null )
			{
				endPos = new TextPosition( EndPositionOf() );
				// By default the search ends one position before the end, which leaves out the
				// final end-of-paragraph position.
				endPos = PrevPosition( endPos );
			}
			else
			{
				endPos = endSearch;
			}

			Paragraph para = NthParagraph( startPos.ParaIdx );
			if( para == null )
			{
				return false;
			}

			// Only the search text is lower-cased here. Paragraph.Find is given bMatchCase to
			// handle the text it searches.
			string searchText = bMatchCase ? text : text.ToLower();

			if( startPos.ParaIdx == endPos.ParaIdx )
			{
				return para.Find( searchText, bMatchCase, startPos, endPos, out startMatch, out endMatch );
			}

			Paragraph para2 = NthParagraph( endPos.ParaIdx );
			if( para2 == null )
			{
				return false;
			}

			if( para.Find( searchText, bMatchCase, startPos, null, out startMatch, out endMatch ) )
			{
				return true;
			}

			for( int paraIdx = startPos.ParaIdx + 1; paraIdx < endPos.ParaIdx; paraIdx++ )
			{
				Paragraph p = NthParagraph( paraIdx );
				if( p != null && p.Find( searchText, bMatchCase, null, null, out startMatch, out endMatch ) )
				{
					return true;
				}
			}

			return para2.Find( searchText, bMatchCase, null, endPos, out startMatch, out endMatch );
		}


		/// <summary>
		/// Draws the content within the given bounds.
		/// </summary>
		/// 
		public IEnumerable<IDrawShape> Draw( IAtomDC dc, RectangleF iBounds, TextLine startLine,
			TextLine endLine, List<TextHighlightRange> highlights )
		{
			// _drawingDC is set only for the length of the draw so that DC resolves to the target
			// device. The finally block puts the owner's DC back afterwards.
			_drawingDC = dc;

			try
			{
				return _renderer.Draw( dc, iBounds, startLine, endLine, highlights );
			}
			finally
			{
				_drawingDC = null;
			}
		}


		/// <summary>
		/// Draws the content starting at the given point.
		/// </summary>
		/// 
		public IEnumerable<IDrawShape> Draw( IAtomDC dc, int x, int y, TextLine startLine,
			TextLine endLine, List<TextHighlightRange> highlights )
		{
			// A 5000 by 5000 box is used as bounds that are in practice unlimited when only an
			// origin is given.
			return Draw( dc, new RectangleF( x, y, 5000, 5000 ), startLine, endLine, highlights );
		}


		/// <summary>
		/// Returns the first line of the content, or NULL if none.
		/// </summary>
		/// 
		public TextLine GetFirstLine()
		{
			for( int i = 0; i < _paragraphs.Count; i++ )
			{
				if( _paragraphs[ i ].GetFirstLine() != null )
				{
					return _paragraphs[ i ].GetFirstLine();
				}
			}

			return null;
		}


		/// <summary>
		/// Returns the last line of the content, or NULL if none.
		/// </summary>
		/// 
		public TextLine GetLastLine()
		{
			for( int i = _paragraphs.Count - 1; i >= 0; i-- )
			{
				if( _paragraphs[ i ].GetLastLine() != null )
				{
					return _paragraphs[ i ].GetLastLine();
				}
			}

			return null;
		}


		/// <summary>
		/// Whether any chunk holds logic code.
		/// </summary>
		/// 
		public bool HasCode()
		{
			for( int paraIdx = 0; paraIdx < _paragraphs.Count; paraIdx++ )
			{
				Paragraph para = _paragraphs[ paraIdx ];

				for( int lineIdx = 0; lineIdx < para.Lines.Count; lineIdx++ )
				{
					TextLine line = para.Lines[ lineIdx ];

					for( int chunkIdx = 0; chunkIdx < line.Chunks.Count; chunkIdx++ )
					{
						if( line.Chunks[ chunkIdx ].CanEvaluate() )
						{
							return true;
						}
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Evaluates all code chunks and rewraps the affected paragraphs.
		/// </summary>
		/// 
		public void ExecuteCode( out bool wrapped )
		{
			wrapped = false;

			for( int paraIdx = 0; paraIdx < _paragraphs.Count; paraIdx++ )
			{
				Paragraph para = _paragraphs[ paraIdx ];
				int firstLine = -1;

				for( int lineIdx = 0; lineIdx < para.Lines.Count; lineIdx++ )
				{
					TextLine line = para.Lines[ lineIdx ];
					bool evaluated = false;

					for( int chunkIdx = 0; chunkIdx < line.Chunks.Count; chunkIdx++ )
					{
						if( line.Chunks[ chunkIdx ].CanEvaluate() )
						{
							line.Chunks[ chunkIdx ].Evaluate();
							evaluated = true;
						}
					}

					// Only the first evaluated line matters, because WrapFrom rewraps everything
					// after it.
					if( evaluated && firstLine < 0 )
					{
						firstLine = lineIdx;
					}
				}

				if( firstLine >= 0 )
				{
					para.WrapFrom( firstLine );
					wrapped = true;
				}
			}
		}


		/// <summary>
		/// Gets the last fully visible line, given the top line.
		/// </summary>
		/// 
		public TextLine GetLastVisibleLine( TextLine topVizLine )
		{
			return GetLastVisibleLine( topVizLine, false );
		}


		/// <summary>
		/// Gets the last visible line, given the top line.
		/// </summary>
		/// 
		public TextLine GetLastVisibleLine( TextLine topVizLine, bool allowPartial )
		{
			TextLine line = topVizLine;
			float hgt = FullLineHeight( line );
			TextLine next = null;

			// Walk down from the top line, stopping before any line whose addition would overrun
			// _maxHeight by more than half a unit; a page-break paragraph also ends the page. Each
			// next line's height is shaved by 0.5 so that rounding does not push an exactly
			// fitting line off the page.
			for( ; !LineInPageBreak( line ) && ( next = NextLine( line ) ) != null; line = next )
			{
				float lineHgt = FullLineHeight( next ) - 0.5f;
				if( hgt + lineHgt - _maxHeight > 0.5 )
				{
					break;
				}

				hgt += lineHgt;
			}

			// With allowPartial the line that only partly fits is returned instead, unless there
			// was no further line at all.
			if( !allowPartial || next == null )
			{
				return line;
			}

			return next;
		}


		/// <summary>
		/// Whether a line belongs to a page break paragraph.
		/// </summary>
		/// 
		private bool LineInPageBreak( TextLine line )
		{
			if( line == null )
			{
				return false;
			}

			return line.OwningParagraph != null && line.OwningParagraph.IsPageBreak;
		}


		/// <summary>
		/// Gets the first visible line, given the bottom line.
		/// </summary>
		/// 
		public TextLine GetFirstVisibleLine( TextLine bottomVizLine )
		{
			TextLine line = bottomVizLine;
			float hgt = FullLineHeight( line );

			while( true )
			{
				TextLine prev = PrevLine( line );
				if( prev == null || LineInPageBreak( prev ) )
				{
					break;
				}

				float lineHgt = FullLineHeight( prev );
				if( hgt + lineHgt > _maxHeight )
				{
					break;
				}

				hgt += lineHgt;
				line = prev;
			}

			return line;
		}


		/// <summary>
		/// Converts a point to a text position.
		/// </summary>
		/// 
		public TextPosition XYToPosition( TextLine startLine, float x, float y, bool bClosest,
			out ContentChunk chunk, out float offX, out float offY )
		{
			float yl = GetTopYOffset();

			TextLine line = startLine;
			TextLine prev = line;

			while( line != null )
			{
				float hgt = FullLineHeight( line );
				// The walk starts at startLine, not at the first line, so y is taken as relative
				// to what is on screen.
				if( yl + hgt > y )
				{
					break;
				}

				prev = line;
				line = NextLine( line );
				yl += hgt;
			}

			// A point below the last line maps to the end of the last line when bClosest is set,
			// but no chunk is reported because nothing was actually hit.
			bool pastEnd = ( line == null );
			offY = y - yl;

			if( line == null )
			{
				if( !bClosest || prev == null )
				{
					chunk = null;
					offX = 0.0f;
					offY = 0.0f;
					return null;
				}

				line = prev;
			}

			float lineX = line.OwningParagraph.CalculateLineX( line );
			TextPosition pos = line.PosFromX( x - lineX, bClosest, out chunk, out offX );

			if( pastEnd )
			{
				chunk = null;
			}

			return pos;
		}


		/// <summary>
		/// Finds the wraparound chunk at a point, if any.
		/// </summary>
		/// 
		public ContentChunk XYToWraparoundChunk( TextLine startLine, float x, float y )
		{
			if( _wraparoundChunks == null )
			{
				return null;
			}

			// Wraparound chunks are stored in content coordinates, so the screen y is moved down
			// by the top visible line's offset.
			y += GlobalYOfLine( startLine );

			foreach( WraparoundChunk wac in _wraparoundChunks )
			{
				if( y >= wac.Y && y <= wac.Bottom && x >= wac.X && x <= wac.Right )
				{
					return wac.Chunk;
				}
			}

			return null;
		}


		/// <summary>
		/// Gets the y-offset of the first line from the vertical justification.
		/// </summary>
		/// 
		public float GetTopYOffset()
		{
			float hgt = 0.0f;

			for( TextLine line = GetFirstLine(); line != null; line = NextLine( line ) )
			{
				hgt += FullLineHeight( line );
				// Content that fills the height or more is always top-aligned, so vertical
				// justification cannot push its first lines above the visible area.
				if( hgt >= _maxHeight )
				{
					return 0.0f;
				}
			}

			switch( _vJust )
			{
			case VerticalJust.Center :
				// For example, _maxHeight 100 with 60 of lines gives an offset of 20 when centered
				// and 40 when bottom-aligned.
				return( ( _maxHeight - hgt ) / 2.0f );
			case VerticalJust.Bottom :
				return( _maxHeight - hgt );
			default :
				return 0.0f;
			}
		}


		/// <summary>
		/// Converts a text position to a point, relative to the top visible line.
		/// </summary>
		/// 
		public bool PositionToXY( TextLine topVizLine, TextPosition pos, out float x, out float y )
		{
			int lineIdx = LineIndexOf( topVizLine );
			int paraIdx = ParagraphIndexOf( topVizLine.OwningParagraph );
			float yl = GetTopYOffset();

			// A position above the top visible line cannot be mapped. The caller gets false with y
			// set to the top offset.
			if( lineIdx < 0 || paraIdx < 0 || paraIdx > pos.ParaIdx ||
				( paraIdx == pos.ParaIdx && lineIdx > pos.LineIdx ) )
			{
				x = 0.0f;
				y = yl;
				return false;
			}

			for( TextLine line = topVizLine; line != null; line = NextLine( line ) )
			{
				float hgt = FullLineHeight( line );

				// The top line is always checked, even when it is taller than the whole area by
				// itself.
				if( yl + hgt > _maxHeight && line != topVizLine )
				{
					break;
				}

				if( ParagraphIndexOf( line.OwningParagraph ) == pos.ParaIdx &&
					LineIndexOf( line ) == pos.LineIdx )
				{
					y = yl;
					float lineX = line.OwningParagraph.CalculateLineX( line );
					x = line.XFromPos( pos ) + lineX;
					return true;
				}

				yl += hgt;
			}

			y = yl;
			x = 0.0f;
			return false;
		}


		/// <summary>
		/// Gets the width and height of the entire content.
		/// </summary>
		/// 
		internal void GetFullExtent( out float wd, out float hgt )
		{
			wd = 0.0f;
			hgt = 0.0f;

			for( TextLine line = GetFirstLine(); line != null; line = NextLine( line ) )
			{
				float lineWd = line.GetWidth();
				if( lineWd > wd )
				{
					wd = lineWd;
				}

				hgt += FullLineHeight( line );
			}
		}


		private int ParagraphIndexOf( Paragraph para )
		{
			return Paragraphs.IndexOf( para );
		}


		private static int LineIndexOf( TextLine line )
		{
			if( line == null )
			{
				return 0;
			}

			return line.OwningParagraph.Lines.IndexOf( line );
		}


		/// <summary>
		/// Whether a position is visible, given the top line.
		/// </summary>
		/// 
		public bool IsPositionVisible( TextLine startLine, TextPosition pos )
		{
			float x, y;
			return PositionToXY( startLine, pos, out x, out y );
		}


		/// <summary>
		/// Returns the top line needed to make a position visible.
		/// </summary>
		/// 
		public TextLine MakePositionVisible( TextLine startLine, TextPosition pos )
		{
			Paragraph para;

			if( startLine == null )
			{
				para = NthParagraph( pos.ParaIdx );
				return GetFirstVisibleLine( para.NthLine( pos.LineIdx ) );
			}

			TextPositionVisibility visibility = GetTextPositionVisibility( startLine, pos );
			if( visibility == TextPositionVisibility.Visible )
			{
				return startLine;
			}

			para = NthParagraph( pos.ParaIdx );
			TextLine line = para.NthLine( pos.LineIdx );

			if( visibility == TextPositionVisibility.BeforeDisplay )
			{
				return line;
			}

			return GetFirstVisibleLine( line );
		}


		/// <summary>
		/// Determines where a position lies relative to the visible lines.
		/// </summary>
		/// 
		public TextPositionVisibility GetTextPositionVisibility( TextLine startLine, TextPosition pos )
		{
			Paragraph para = NthParagraph( pos.ParaIdx );
			if( para == null || para.NthLine( pos.LineIdx ) == null )
			{
				return TextPositionVisibility.AfterDisplay;
			}

			int lineIdx = LineIndexOf( startLine );
			int paraIdx = ParagraphIndexOf( startLine.OwningParagraph );

			if( lineIdx < 0 || paraIdx < 0 || paraIdx > pos.ParaIdx ||
				( paraIdx == pos.ParaIdx && lineIdx > pos.LineIdx ) )
			{
				return TextPositionVisibility.BeforeDisplay;
			}

			float hgt = 0.0f;
			for( TextLine line = startLine; line != null; line = NextLine( line ) )
			{
				hgt += FullLineHeight( line );
				if( hgt > _maxHeight )
				{
					break;
				}

				if( ParagraphIndexOf( line.OwningParagraph ) == pos.ParaIdx &&
					LineIndexOf( line ) == pos.LineIdx )
				{
					return TextPositionVisibility.Visible;
				}
			}

			return TextPositionVisibility.AfterDisplay;
		}


		/// <summary>
		/// Embeds a named position marker in the text.
		/// </summary>
		/// 
		public void EmbedPositionMarker( TextPosition pos, string name )
		{
			Paragraph para = NthParagraph( pos.ParaIdx );
			if( para == null )
			{
				throw new System.ArgumentException( "Bad position in TextContent.EmbedPositionMarker" );
			}

			para.EmbedPositionMarker( pos, name );
		}


		/// <summary>
		/// Extracts a named position marker from the text.
		/// </summary>
		/// 
		public TextPosition ExtractPositionMarker( string name )
		{
			for( int i = 0; i < _paragraphs.Count; i++ )
			{
				TextPosition pos = _paragraphs[ i ].ExtractPositionMarker( name );
				if( pos != null )
				{
					return pos;
				}
			}

			return null;
		}


		/// <summary>
		/// Resizes the content.
		/// </summary>
		/// 
		public void Resize( float newWd, float newHgt )
		{
			_maxWidth = newWd;
			_maxHeight = newHgt;

			for( int i = 0; i < _paragraphs.Count; i++ )
			{
				_paragraphs[ i ].Resize( newWd );
			}
		}


		/// <summary>
		/// Resymbolates all paragraphs.
		/// </summary>
		/// 
		public void Resymbolate( bool refetchSymbol )
		{
			for( int i = 0; i < _paragraphs.Count; i++ )
			{
				_paragraphs[ i ].Resymbolate( refetchSymbol );
			}
		}


		/// <summary>
		/// Returns the position of the start of the content.
		/// </summary>
		/// 
		public TextPosition StartPositionOf()
		{
			if( _paragraphs.Count == 0 )
			{
				// An empty paragraph list gives a sentinel position with -1 indexes, which
				// ValidatePosition rejects. EndPositionOf throws in the same case instead.
				return new TextPosition( this, 0, -1, -1, -1 );
			}

			return _paragraphs[ 0 ].StartPositionOf();
		}


		/// <summary>
		/// Returns the position of the end of the content.
		/// </summary>
		/// 
		public TextPosition EndPositionOf()
		{
			if( _paragraphs.Count == 0 )
			{
				throw new System.InvalidOperationException( "TextContent has no paragraphs" );
			}

			return _paragraphs[ _paragraphs.Count - 1 ].EndPositionOf();
		}


		/// <summary>
		/// Gets the start line index, the number of displayed lines and
		/// the total number of lines.
		/// </summary>
		/// 
		public void GetLineInfo( TextLine startLine, TextLine endLine,
			out int nStart, out int nDisplayed, out int nTotal )
		{
			nStart = -1;
			nDisplayed = 0;
			nTotal = 0;

			int nEnd = -1;

			for( int paraIdx = 0; paraIdx < _paragraphs.Count; paraIdx++ )
			{
				Paragraph para = _paragraphs[ paraIdx ];

				for( int lineIdx = 0; lineIdx < para.Lines.Count; lineIdx++ )
				{
					TextLine line = para.Lines[ lineIdx ];

					if( line == startLine )
					{
						nStart = nTotal;
					}

					if( line == endLine )
					{
						nEnd = nTotal;
					}

					nTotal++;
				}
			}

			if( nStart < 0 || nEnd < 0 )
			{
				nDisplayed = 0;
			}
			else
			{
				// Both lines are counted, so a start at line 2 and an end at line 5 give 4
				// displayed lines.
				nDisplayed = nEnd + 1 - nStart;
			}
		}


		/// <summary>
		/// Returns the number of lines in the content.
		/// </summary>
		/// 
		public int NumberOfLines()
		{
			int nLines = 0;

			for( int i = 0; i < _paragraphs.Count; i++ )
			{
				nLines += _paragraphs[ i ].Lines.Count;
			}

			return nLines;
		}


		/// <summary>
		/// Returns the nth line counted over all paragraphs.
		/// </summary>
		/// 
		public TextLine NthGlobalLine( int nth )
		{
			for( int i = 0; i < _paragraphs.Count; i++ )
			{
				Paragraph para = _paragraphs[ i ];

				// nth counts across all paragraphs. For example, with paragraphs of 3 and 2 lines,
				// nth 4 is line 1 of the second paragraph.
				if( nth < para.Lines.Count )
				{
					return para.NthLine( nth );
				}

				nth -= para.Lines.Count;
			}

			return null;
		}


		/// <summary>
		/// Whether a position is at the beginning of a sentence.
		/// </summary>
		/// 
		public bool IsSentenceBeginning( TextPosition iPos )
		{
			TextPosition pos = new TextPosition( iPos );

			Paragraph para = ParagraphFromPosition( pos );
			if( para == null )
			{
				return false;
			}

			TextPosition paraStart = para.StartPositionOf();

			// Only whitespace may come between the position and an end-of-sentence character. Any
			// other character means the position is inside a sentence, while the paragraph start
			// counts as a sentence start.
			while( pos > paraStart )
			{
				TextPosition prev = PrevPosition( pos );
				if( prev == null )
				{
					return true;
				}

				string ch = CharacterAt( prev );

				if( LWData.LWDataManager.IsEndSentenceCharacter( ch ) )
				{
					break;
				}

				if( !LWData.LWDataManager.IsWhiteSpace( ch ) )
				{
					return false;
				}

				pos = prev;
			}

			return true;
		}


		/// <summary>
		/// Finds the boundaries of the sentence holding a position.
		/// </summary>
		/// 
		public void SentenceBoundaryFromPosition( TextPosition pos,
			out TextPosition startSentPos, out TextPosition endSentPos )
		{
			startSentPos = new TextPosition( pos );

			if( !IsSentenceBeginning( startSentPos ) )
			{
				startSentPos = MoveBackSentence( startSentPos );
				if( startSentPos == null )
				{
					startSentPos = new TextPosition( pos );
				}
			}

			endSentPos = new TextPosition( startSentPos );
			TextPosition endPos = EndPositionOf();

			while( endSentPos < endPos )
			{
				if( LWData.LWDataManager.IsEndSentenceCharacter( CharacterAt( endSentPos ) ) )
				{
					// The end position is put just after the sentence's closing character.
					endSentPos = NextPosition( endSentPos );
					return;
				}

				endSentPos = NextPosition( endSentPos );
			}
		}


		/// <summary>
		/// Moves back to the start of the paragraph, or of the previous one.
		/// </summary>
		/// 
		public TextPosition MoveBackParagraph( TextPosition pos )
		{
			Paragraph para = ParagraphFromPosition( pos );
			TextPosition paraStart = para.StartPositionOf();

			if( pos != paraStart )
			{
				return paraStart;
			}

			if( pos.ParaIdx == 0 )
			{
				return null;
			}

			para = NthParagraph( pos.ParaIdx - 1 );
			if( para == null )
			{
				return null;
			}

			return para.StartPositionOf();
		}


		/// <summary>
		/// Moves forward to the start of the next paragraph, or to the end.
		/// </summary>
		/// 
		public TextPosition MoveForwardParagraph( TextPosition pos )
		{
			Paragraph para = NthParagraph( pos.ParaIdx + 1 );
			if( para != null )
			{
				return para.StartPositionOf();
			}

			para = ParagraphFromPosition( pos );
			if( para == null )
			{
				return null;
			}

			return para.EndPositionOf();
		}


		/// <summary>
		/// Moves forward to the start of the next sentence.
		/// </summary>
		/// 
		public TextPosition MoveForwardSentence( TextPosition pos )
		{
			TextPosition retPos = new TextPosition( pos );
			TextPosition endPos = EndPositionOf();

			if( retPos == endPos )
			{
				return null;
			}

			while( retPos != endPos &&
				!LWData.LWDataManager.IsEndSentenceCharacter( CharacterAt( retPos ) ) )
			{
				retPos = NextPosition( retPos );
			}

			string ch = CharacterAt( retPos );
			while( retPos != endPos &&
				!LWData.LWDataManager.IsWordCharacter( ch ) && !IsEmbeddedObject( ch ) )
			{
				retPos = NextPosition( retPos );
				ch = CharacterAt( retPos );
			}

			return retPos;
		}


		/// <summary>
		/// Moves back to the start of the sentence, or of the previous one.
		/// </summary>
		/// 
		public TextPosition MoveBackSentence( TextPosition pos )
		{
			TextPosition retPos = new TextPosition( pos );
			TextPosition startPos = StartPositionOf();

			if( retPos == startPos )
			{
				return null;
			}

			// When already at a sentence start, the end of the previous sentence is passed over
			// first, so this moves to the start of the sentence before it instead of staying put.
			if( IsSentenceBeginning( retPos ) )
			{
				do
				{
					retPos = PrevPosition( retPos );
				} while( retPos != startPos &&
					!LWData.LWDataManager.IsEndSentenceCharacter( CharacterAt( retPos ) ) );

				if( retPos == startPos )
				{
					return retPos;
				}
			}

			do
			{
				retPos = PrevPosition( retPos );
			} while( retPos != startPos &&
				!LWData.LWDataManager.IsEndSentenceCharacter( CharacterAt( retPos ) ) );

			TextPosition endPos = new TextPosition( EndPositionOf() );

			// From the closing character, it moves forward past punctuation and spaces to the
			// first word character or embedded object.
			string ch = CharacterAt( retPos );
			while( retPos != endPos &&
				!LWData.LWDataManager.IsWordCharacter( ch ) && !IsEmbeddedObject( ch ) )
			{
				retPos = NextPosition( retPos );
				ch = CharacterAt( retPos );
			}

			return retPos;
		}


		/// <summary>
		/// Moves forward to the start of the next word.
		/// </summary>
		/// 
		public TextPosition MoveForwardWord( TextPosition pos )
		{
			TextPosition retPos = new TextPosition( pos );
			TextPosition endPos = EndPositionOf();

			if( retPos == endPos )
			{
				return null;
			}

			string ch = CharacterAt( retPos );

			// Skip the rest of the current word
			//
			while( retPos != endPos &&
				( LWData.LWDataManager.IsWordCharacter( ch ) || IsEmbeddedObject( ch ) ) )
			{
				retPos = NextPosition( retPos );
				ch = CharacterAt( retPos );
			}

			// Skip the separators
			//
			while( retPos != endPos &&
				!LWData.LWDataManager.IsWordCharacter( ch ) && !IsEmbeddedObject( ch ) )
			{
				retPos = NextPosition( retPos );
				ch = CharacterAt( retPos );
			}

			return retPos;
		}


		/// <summary>
		/// Moves back to the start of the word, or of the previous one.
		/// </summary>
		/// 
		public TextPosition MoveBackWord( TextPosition pos )
		{
			TextPosition retPos = new TextPosition( pos );
			TextPosition startPos = StartPositionOf();

			if( retPos == startPos )
			{
				return null;
			}

			string ch;
			do
			{
				retPos = PrevPosition( retPos );
				ch = CharacterAt( retPos );
			} while( retPos != startPos &&
				!LWData.LWDataManager.IsWordCharacter( ch ) && !IsEmbeddedObject( ch ) );

			// An embedded object is a word in itself, so the move stops on it rather than on the
			// text before it.
			if( IsEmbeddedObject( ch ) )
			{
				return retPos;
			}

			do
			{
				if( retPos == startPos )
				{
					return retPos;
				}

				retPos = PrevPosition( retPos );
			} while( LWData.LWDataManager.IsWordCharacter( CharacterAt( retPos ) ) );

			// The loop ends one position before the word, so it steps forward one.
			return NextPosition( retPos );
		}


		/// <summary>
		/// Moves forward to the start of a word (or a symbol / atom / slot).
		/// </summary>
		/// 
		public TextPosition MoveToStartOfWord( TextPosition pos, bool alsoSlots )
		{
			TextPosition endPos = EndPositionOf();

			for( TextPosition retPos = new TextPosition( pos ); retPos != null && retPos < endPos;
				retPos = NextPosition( retPos ) )
			{
				string ch = CharacterAt( retPos );

				if( LWData.LWDataManager.IsWordCharacter( ch ) )
				{
					return retPos;
				}

				if( IsEmbeddedObject( ch ) )
				{
					ContentChunk chunk = ChunkFromPosition( retPos );

					if( chunk is SymButtonChunk || chunk is AtomChunk ||
						( alsoSlots && ( chunk is SlotChunk || chunk is SlotButtonChunk ) ) )
					{
						return retPos;
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Finds the end of the word starting at a position.
		/// </summary>
		/// 
		public TextPosition FindWordEnd( TextPosition pos, bool checkPictureSound )
		{
			if( checkPictureSound )
			{
				SymButtonChunk sbc = ChunkFromPosition( pos ) as SymButtonChunk;
				// A symbol button with a sound counts as a whole word ending at its last index, so
				// it is spoken as one unit.
				if( sbc != null && !string.IsNullOrEmpty( sbc.SoundFile ) )
				{
					return new TextPosition( sbc, sbc.LastIndex() );
				}
			}

			for( TextPosition retPos = new TextPosition( pos ), endPos = EndPositionOf();
				retPos < endPos; retPos = NextPosition( retPos ) )
			{
				// This returns the last position of the word, not the position after it.
				if( !LWData.LWDataManager.IsWordCharacter( NextCharacter( retPos ) ) )
				{
					return retPos;
				}
			}

			return null;
		}


		/// <summary>
		/// Finds the word at or before a position.
		/// </summary>
		/// 
		public bool FindWordAtPosition( TextPosition pos, bool symbolOK,
			out TextPosition startWordPos, out TextPosition endWordPos )
		{
			startWordPos = new TextPosition( pos );
			TextPosition startPos = StartPositionOf();

			if( !LWData.LWDataManager.IsWordCharacter( CharacterAt( startWordPos ) ) )
			{
				// Search back for the end of the previous word
				//
				string ch;
				do
				{
					if( startPos == startWordPos )
					{
						endWordPos = null;
						return false;
					}

					startWordPos = PrevPosition( startWordPos );
					ch = CharacterAt( startWordPos );

					// With symbolOK, an embedded object found while searching back counts as a
					// one-position word.
					if( symbolOK && IsEmbeddedObject( ch ) )
					{
						endWordPos = startWordPos;
						return true;
					}
				} while( !LWData.LWDataManager.IsWordCharacter( ch ) );

				endWordPos = new TextPosition( startWordPos );

				while( startWordPos != startPos &&
					LWData.LWDataManager.IsWordCharacter( PrevCharacter( startWordPos ) ) )
				{
					startWordPos = PrevPosition( startWordPos );
				}

				return true;
			}

			while( LWData.LWDataManager.IsWordCharacter( PrevCharacter( startWordPos ) ) )
			{
				startWordPos = PrevPosition( startWordPos );
			}

			endWordPos = new TextPosition( startWordPos );

			while( LWData.LWDataManager.IsWordCharacter( NextCharacter( endWordPos ) ) )
			{
				endWordPos = NextPosition( endWordPos );
			}

			return true;
		}


		private string NextCharacter( TextPosition pos )
		{
			TextPosition next = NextPosition( pos );
			if( next == null )
			{
				return string.Empty;
			}

			return CharacterAt( next );
		}


		private string PrevCharacter( TextPosition pos )
		{
			TextPosition prev = PrevPosition( pos );
			if( prev == null )
			{
				return string.Empty;
			}

			return CharacterAt( prev );
		}


		/// <summary>
		/// Embedded objects are represented by an empty character.
		/// </summary>
		/// 
		public bool IsEmbeddedObject( string ch )
		{
			// CharacterAt returns an empty string for non-text chunks, which is how embedded
			// objects are detected here.
			return ch == string.Empty;
		}


		/// <summary>
		/// Joins two paragraphs into the first one.
		/// </summary>
		/// 
		public void JoinParagraphs( Paragraph para1, Paragraph para2, TextFormatting tf, SpeechStyle style )
		{
			// Lines with no chunks are removed first. Otherwise EndPositionOf and the line moves
			// could land on an empty line.
			ClearBlankLines( para1 );
			ClearBlankLines( para2 );

			TextPosition endPos = para1.EndPositionOf();
			// A paragraph with no end position has no usable lines, so all of them are dropped
			// before para2's lines are taken over.
			if( endPos == null )
			{
				if( para1.Lines.Count > 0 )
				{
					para1.Lines.RemoveRange( 0, para1.Lines.Count );
				}
			}
			else
			{
				para1.RemoveEndPara();
			}

			if( !para2.IsEmpty() )
			{
				for( int i = 0; i < para2.Lines.Count; i++ )
				{
					// Lines are moved over to para1, not copied. Their owner is changed, and the
					// slots in para2 are set to null because para2 is about to be removed.
					para1.Lines.Add( para2.Lines[ i ] );
					para2.Lines[ i ].OwningParagraph = para1;
					para2.Lines[ i ] = null;
				}
			}
			else
			{
				// If para2 is empty, para1 still needs a closing end-of-paragraph chunk, and it
				// takes the format and style of the chunk that was deleted.
				para1.AppendEndPara( tf, style );
			}

			int para2Idx = _paragraphs.IndexOf( para2 );
			_paragraphs.RemoveAt( para2Idx );

			if( endPos == null )
			{
				endPos = para1.StartPositionOf();
			}

			// Rewrapping starts from the line where the join happened.
			para1.WrapFrom( endPos.LineIdx );
		}


		private void ClearBlankLines( Paragraph para )
		{
			int i = 0;
			while( i < para.Lines.Count )
			{
				if( para.Lines[ i ].Chunks.Count == 0 )
				{
					para.Lines.RemoveAt( i );
				}
				else
				{
					i++;
				}
			}
		}


		/// <summary>
		/// Returns the nth paragraph, or NULL if out of range.
		/// </summary>
		/// 
		public Paragraph NthParagraph( int nth )
		{
			if( nth < 0 || nth >= _paragraphs.Count )
			{
				return null;
			}

			return _paragraphs[ nth ];
		}


		/// <summary>
		/// Line height including line or paragraph leading.
		/// </summary>
		/// 
		private static float FullLineHeight( TextLine line )
		{
			if( line == null )
			{
				return 0.0f;
			}

			float hgt = line.GetHeight();

			// The last line of a paragraph adds paragraph leading, and every other line adds line
			// leading.
			if( line == line.OwningParagraph.GetLastLine() )
			{
				hgt += line.OwningParagraph.Formatting.ParaLeading;
			}
			else
			{
				hgt += line.OwningParagraph.Formatting.LineLeading;
			}

			return hgt;
		}


		/// <summary>
		/// Returns the next line over all paragraphs.
		/// </summary>
		/// 
		public TextLine NextLine( TextLine line )
		{
			if( line == null )
			{
				return null;
			}

			Paragraph owner = line.OwningParagraph;
			int idx = owner.Lines.IndexOf( line );
			if( idx < 0 )
			{
				return null;
			}

			if( idx < owner.Lines.Count - 1 )
			{
				return owner.Lines[ idx + 1 ];
			}

			idx = _paragraphs.IndexOf( owner );
			for( int i = idx + 1; i < _paragraphs.Count; i++ )
			{
				if( _paragraphs[ i ].GetFirstLine() != null )
				{
					return _paragraphs[ i ].GetFirstLine();
				}
			}

			return null;
		}


		/// <summary>
		/// Returns the previous line over all paragraphs.
		/// </summary>
		/// 
		public TextLine PrevLine( TextLine line )
		{
			if( line == null )
			{
				return null;
			}

			Paragraph owner = line.OwningParagraph;
			int idx = owner.Lines.IndexOf( line );
			if( idx < 0 )
			{
				return null;
			}

			if( idx > 0 )
			{
				return owner.Lines[ idx - 1 ];
			}

			idx = _paragraphs.IndexOf( owner );
			for( int i = idx - 1; i >= 0; i-- )
			{
				if( _paragraphs[ i ].GetLastLine() != null )
				{
					return _paragraphs[ i ].GetLastLine();
				}
			}

			return null;
		}


		private static void OrderPositions( ref TextPosition pos1, ref TextPosition pos2 )
		{
			if( pos1 > pos2 )
			{
				TextPosition temp = pos1;
				pos1 = pos2;
				pos2 = temp;
			}
		}


		/// <summary>
		/// Internal version of GetText that embeds the logic of whether to offset from base or not
		/// </summary>
		private string GetTextHelper(TextPosition pos1, TextPosition pos2,
			GetTextType gtType, bool includeFormatting, bool includeCode,
			bool includeSpeech, bool offsetFromBase)
		{
			// When offsetFromBase is set, markup only records formatting that differs from the
			// base format.
			TextFormatting previousTF = offsetFromBase ? _baseTextFormat : null;
			TextFormatting finalTF = null;
		    SpeechStyle previousStyle = null;

            SpeechStyle finalStyle = null;

			Paragraph para = NthParagraph( pos1.ParaIdx );

			string str;

			if( gtType == GetTextType.DocumentMarkup )
			{
				str = GetTextContentMarkup( pos1, pos2 );
			}
			else
			{
				str = "";
			}

			if( pos1.ParaIdx == pos2.ParaIdx )
			{
				switch( gtType )
				{
				case GetTextType.TextMarkup:
				case GetTextType.DocumentMarkup:
					if( pos1 == para.StartPositionOf() &&
						pos2 == para.EndPositionOf() &&
						gtType == GetTextType.DocumentMarkup )
					{
						str += para.Formatting.GetMarkup();
					}
					return( str + para.GetText( previousTF, previousStyle, pos1, pos2,
						gtType, includeFormatting, includeCode, includeSpeech, out finalTF, out finalStyle ) );

				case GetTextType.Plain:
					return( para.GetText( pos1, pos2 ) );

				case GetTextType.Speaking:
					return( para.GetSpeakingText( pos1, pos2 ) );
				}
			}


			Paragraph para2 = NthParagraph( pos2.ParaIdx );

			switch( gtType )
			{
			case GetTextType.TextMarkup:
			case GetTextType.DocumentMarkup:
				if( pos1 == para.StartPositionOf() && gtType == GetTextType.DocumentMarkup )
				{
					str += para.Formatting.GetMarkup();
				}

				str += para.GetText( previousTF, previousStyle, pos1, null,
					gtType, includeFormatting, includeCode, includeSpeech, out finalTF, out finalStyle );
				break;

			case GetTextType.Plain:
				str = para.GetText( pos1, null );
				break;

			case GetTextType.Speaking:
				str = para.GetSpeakingText( pos1, null );
				break;
			}

			switch( gtType )
			{
			case GetTextType.TextMarkup :
			case GetTextType.DocumentMarkup :
				break;

			default :
				// Plain and speaking text separate paragraphs with newlines, while markup uses
				// paragraph tags.
				str += "\n";
				break;
			}


			TextFormatting thisTF = finalTF;
			SpeechStyle thisStyle = finalStyle;

			for( int paraIdx = pos1.ParaIdx + 1; paraIdx < pos2.ParaIdx; paraIdx++ )
			{
				Paragraph p = _paragraphs[ paraIdx ];

				switch( gtType )
				{
				case GetTextType.TextMarkup :
				case GetTextType.DocumentMarkup :
					str += ( gtType == GetTextType.DocumentMarkup ) ?
							p.Formatting.GetMarkup() : p.Formatting.GetParagraphMarker();

					str += p.GetText( thisTF, thisStyle, null, null, gtType, includeFormatting, includeCode, includeSpeech, out finalTF, out finalStyle );
					break;

				case GetTextType.Plain:
					str += p.GetText( null, null );
					break;

				case GetTextType.Speaking:
					str += p.GetSpeakingText( null, null );
					break;
				}

				switch( gtType )
				{
				case GetTextType.TextMarkup :
				case GetTextType.DocumentMarkup :
					break;

				default :
					str += "\n";
					break;
				}

				// The format and style at the end of each paragraph carry into the next, so markup
				// only records changes.
				thisTF = finalTF;
				thisStyle = finalStyle;
			}

			switch( gtType )
			{
			case GetTextType.TextMarkup :
			case GetTextType.DocumentMarkup :
				str += ( gtType == GetTextType.DocumentMarkup ) ?
						para2.Formatting.GetMarkup() :
						para2.Formatting.GetParagraphMarker();

				str += para2.GetText( thisTF, thisStyle, null, pos2, gtType, includeFormatting, includeCode, includeSpeech, out finalTF, out finalStyle );
				break;

			case GetTextType.Plain:
				str += para2.GetText( null, pos2 );
				break;

			case GetTextType.Speaking:
				str += para2.GetSpeakingText( null, pos2 );
				break;
			}

			return( str );
		}


		/// <summary>
		/// Gets Atlas markup text describing the entire content.
		/// </summary>
		/// 
		private string GetTextContentMarkup( TextPosition p1, TextPosition p2 )
		{
			// We only need worry about this if we take the entire
			// contents as a document..
			//
			if( p1 != StartPositionOf() || p2 != EndPositionOf() )
			{
				return( "" );
			}


			switch( _vJust )
			{
			default :
				return( "{:vjust=top}" );
			case VerticalJust.Center :
				return( "{:vjust=center}" );
			case VerticalJust.Bottom :
				return( "{:vjust=bottom}" );
			}
		}



		/// <summary>
		/// Reconstructs a paragraph format from Atlas document markup text.
		/// As a side-effect, strips off the paragraph markup
		/// </summary>
		///
		private static ParaFormatting CreateParaFormat( ParaFormatting prevFormat, ref string text )
		{
			// Should start with a {:p} tag
			//
			TextMarkupTag tmTag;
			tmTag = TextMarkupTag.ParseOne( ref text );

			if( tmTag == null || tmTag.TagType != TextMarkupTagType.Paragraph )
			{
				throw new System.ArgumentException( "Bad paragraph tag" );
			}

			ParaFormatting format = new ParaFormatting( tmTag.ParaFormatValue );

			// Paragraph tag values that are not set (NotSet or -1) are taken from the previous
			// paragraph's format.
			if( format.HorzJust == HorizontalJust.NotSet )
			{
				format.HorzJust = prevFormat.HorzJust;
			}

			if( format.Indentation == -1 )
			{
				format.Indentation = prevFormat.Indentation;
			}

			if( format.LineLeading == -1 )
			{
				format.LineLeading = prevFormat.LineLeading;
			}

			if( format.ParaLeading == -1 )
			{
				format.ParaLeading = prevFormat.ParaLeading;
			}

			return( format );
		}



		/// <summary>
		/// Consumes up to the next paragraph marker.
		/// </summary>
		///
		private static string ConsumeUpToPara( ref string text )
		{
			if( text == null )
			{
				return( null );
			}

			return( TextMarkupTag.ConsumeUpToTag(
				TextMarkupTagType.Paragraph, false, ref text ) );
		}


		/// <summary>
		/// Searches for paragraph makrup tags.
		/// </summary>
		///
		private static bool HasParaBreaks( string text )
		{
			return( TextMarkupTag.HasTag( text, TextMarkupTagType.Paragraph ) );
		}


		/// <summary>
		/// Validates a text position.
		/// </summary>
		///
		internal bool ValidatePosition( TextPosition pos )
		{
			if( pos == null )
			{
				return false;
			}


			// Initial check - do the paragraph tests first.
			//
			Paragraph para = NthParagraph( pos.ParaIdx );
			if( para == null )
			{
				return( false );
			}

			TextLine line = para.NthLine( pos.LineIdx );
			if( line == null )
			{
				return( false );
			}

			ContentChunk chunk = line.NthChunk( pos.ChunkIdx );
			if( chunk == null )
			{
				return( false );
			}

			// If this test passes, test sumchunk position as well..
			//
			if( pos.InChunkIdx < 0 || pos.InChunkIdx > chunk.LastIndex() )
			{
				return( false );
			}

			return( true );
		}



		/// <summary>
		/// Returns the position of the next character
		/// </summary>
		///
		public TextPosition NextPosition( TextPosition pos )
		{
			if( !ValidatePosition( pos ) )
			{
				return( null );
			}

			ContentChunk chunk = ChunkFromPosition( pos );
			if( chunk == null )
			{
				return( null );
			}

			
			// This case means no change on the line or paragraph level..
			//
			TextPosition retPos = new TextPosition( pos );

			// The move goes character, then chunk, then line, then paragraph. The next position
			// after the last character of the content is null.
			if( pos.InChunkIdx < chunk.LastIndex() )
			{
				retPos.InChunkIdx++;
				return( retPos );
			}


			// Now examine cases when the index in the chunk is at or past
			// the last character..
			//
			TextLine line = chunk.OwningLine;

			if( pos.ChunkIdx < line.Chunks.Count - 1 )
			{
				retPos.ChunkIdx++;
				retPos.InChunkIdx = 0;
				return( retPos );
			}


			// Start of the next line
			//
			Paragraph owner = line.OwningParagraph;

			if( pos.LineIdx < owner.Lines.Count - 1 )
			{
				retPos.LineIdx++;
				retPos.ChunkIdx = 0;
				retPos.InChunkIdx = 0;
				return( retPos );
			}


			// Start of next paragraph
			//
			if( pos.ParaIdx < _paragraphs.Count - 1 )
			{
				retPos.ParaIdx++;
				retPos.LineIdx = 0;
				retPos.ChunkIdx = 0;
				retPos.InChunkIdx = 0;
				return( retPos );
			}


			// At the end of the text - bag out
			//
			return( null );
		}



		/// <summary>
		/// Returns the position of the previous character.
		/// </summary>
		///
		public TextPosition PrevPosition( TextPosition pos )
		{
			if( !ValidatePosition( pos ) )
			{
				return( null );
			}

			ContentChunk chunk = ChunkFromPosition( pos );
			if( chunk == null )
			{
				return( null );
			}

			
			// This case means no change on the line or paragraph level..
			//
			TextPosition retPos = new TextPosition( pos );

			if( pos.InChunkIdx > 0 )
			{
				retPos.InChunkIdx--;
				return( retPos );
			}


			// Now examine cases when the index in the chunk is at 0.
			//
			TextLine line = chunk.OwningLine;

			if( pos.ChunkIdx > 0 )
			{
				retPos.ChunkIdx--;
				chunk = ChunkFromPosition( retPos );
				// Moving back into the previous chunk lands on its last index, not on index 0.
				retPos.InChunkIdx = chunk.LastIndex();
				return( retPos );
			}


			Paragraph owner = line.OwningParagraph;

			if( pos.LineIdx > 0 )
			{
				// Prev line = last chunk
				//
				retPos.LineIdx--;
				line = LineFromPosition( retPos );
				retPos.ChunkIdx = line.Chunks.Count - 1;
				chunk = line.NthChunk( retPos.ChunkIdx );

				// A previous line with no chunks leaves InChunkIdx unchanged.
				if( chunk != null )
				{
					retPos.InChunkIdx = chunk.LastIndex();
				}

				return( retPos );
			}


			if( pos.ParaIdx > 0 )
			{
				// Next paragraph w/ last chunk
				//
				retPos.ParaIdx--;
				owner = NthParagraph( retPos.ParaIdx );
				retPos.LineIdx = owner.Lines.Count - 1;
				line = owner.NthLine( retPos.LineIdx );
				retPos.ChunkIdx = line.Chunks.Count - 1;
				chunk = line.NthChunk( retPos.ChunkIdx );
				retPos.InChunkIdx = chunk.LastIndex();

				return( retPos );
			}


			// At the end of the text - bag out
			//
			return( null );
		}



		/// <summary>
		/// Gets the next chunk of content or NULL if no more. This is an
		/// external version of TextLine.NextChunk which considers lines
		/// and paragraphs.
		/// </summary>
		/// 
		public ContentChunk NextChunk( ContentChunk chunk )
		{
			TextLine line = chunk.OwningLine;
			int idx;

			if( line == null || ( idx = line.Chunks.IndexOf( chunk ) ) < 0 )
			{
				return null;
			}

			if( idx < line.Chunks.Count - 1 )
			{
				return( line.Chunks[ idx + 1 ] );
			}

			Paragraph owner = line.OwningParagraph;
			if( owner == null || ( idx = owner.Lines.IndexOf( line ) ) < 0 )
			{
				return null;
			}

			if( idx < owner.Lines.Count - 1 )
			{
				line = owner.Lines[ idx + 1 ];

				// Stepping into an empty line ends the walk with null, even if later lines have
				// chunks.
				if( line.Chunks == null || line.Chunks.Count == 0 )
				{
					return null;
				}

				return( line.Chunks[ 0 ] );
			}

			int paraIdx = _paragraphs.IndexOf( owner );
			idx = paraIdx;

			if( paraIdx < 0 || idx >= _paragraphs.Count - 1 )
			{
				return null;
			}

			owner = _paragraphs[ idx + 1 ];

			if( owner.Lines == null || owner.Lines.Count == 0 ||
				owner.Lines[ 0 ].Chunks == null ||
				owner.Lines[ 0 ].Chunks.Count == 0 )
			{
				return null;
			}

			return( owner.Lines[ 0 ].Chunks[ 0 ] );
		}



		/// <summary>
		/// Returns the text position of the start of this line.
		/// </summary>
		///
		internal TextPosition LineStart( TextPosition pos )
		{
			TextLine line = LineFromPosition( pos );
			if( line == null )
			{
				throw new System.ArgumentException( "Bad position in TextContent.LineStart" );
			}

			return( line.StartPositionOf() );
		}



		/// <summary>
		/// Returns the text position of the end of this line.
		/// </summary>
		///
		internal TextPosition LineEnd( TextPosition pos )
		{
			TextLine line = LineFromPosition( pos );
			if( line == null )
			{
				throw new System.ArgumentException( "Bad position in TextContent.LineEnd" );
			}

			return( line.EndPositionOf() );
		}


		/// <summary>
		/// Splits a paragraph at a specified position.
		/// </summary>
		///
		internal Paragraph NewParagraph( TextPosition pos )
		{
			Paragraph owner = ParagraphFromPosition( pos );
			if( owner == null )
			{
				throw new System.ArgumentException( "Bad position in TextContent.NewParagraph" );
			}

			Paragraph para = owner.SplitAt( pos );
			_paragraphs.Insert( pos.ParaIdx + 1, para );

			return( para );
		}


		/// <summary>
		/// Returns the paragraph belonging to a text position.
		/// </summary>
		///
		public Paragraph ParagraphFromPosition( TextPosition pos )
		{
			if( pos == null )
			{
				return( null );
			}

			return( NthParagraph( pos.ParaIdx ) );
		}



		/// <summary>
		/// Returns the line belonging to a text position.
		/// </summary>
		///
		public TextLine LineFromPosition( TextPosition pos )
		{
			Paragraph para = ParagraphFromPosition( pos );

			return( ( para == null ) ? null : para.NthLine( pos.LineIdx ) );
		}



		/// <summary>
		/// Returns the chunk belonging to a text position.
		/// </summary>
		///
		public ContentChunk ChunkFromPosition( TextPosition pos )
		{
			TextLine line = LineFromPosition( pos );
			return (line == null) ? null : line.NthChunk( pos.ChunkIdx );
		}


		/// <summary>
		/// Calculates a paragraph and its character offset from a position.
		/// </summary>
		///
		public void PositionToParaOffset( TextPosition pos,
			out Paragraph para, out int off )
		{
			para = ParagraphFromPosition( pos );
			off = para.CharOffsetOf( pos );
		}



		/// <summary>
		/// Returns the text position given a paragraph and an offset.
		/// </summary>
		///
		public static TextPosition ParaOffsetToPosition( Paragraph para, int off )
		{
			return( para.PositionFromOffset( off ) );
		}


		/// <summary>
		/// Calculates the horizontal tab width from its position.
		/// </summary>
		///
		public float WidthToNextTabStop( float x )
		{
			// For example, a tab size of 25 at x 60 gives 15, which moves x to the next stop at
			// 75.
			return( (float)_hTabSize - ( x % _hTabSize ) );
		}

		/// <summary>
		/// Destructor
		/// </summary>
		/// 
		~TextContent()
		{
			// Finalizer calls Dispose(false)
			//
			Dispose(false);
		}

		/// <summary>
		/// Dispose member.
		/// </summary>
		///
		public void Dispose()
		{
			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			//
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose(bool disposing) executes in two distinct scenarios.
		/// If disposing equals true, the method has been called directly
		/// or indirectly by a user's code. Managed and unmanaged resources
		/// can be disposed.
		/// If disposing equals false, the method has been called by the
		/// runtime from inside the destructor and you should not reference 
		/// other objects. Only unmanaged resources can be disposed.
		/// </summary>
		///
		protected virtual void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			//
			if(!_disposed)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				//
				if(disposing)
				{
					// Dispose managed resources.
					DisposeParagraphsMember();
				}

				// Note disposing has been done.
				//
				_disposed = true;
			}
		}

		public bool IsDisposed { get { return _disposed; } }
	}

	#region helper structs

	// The "wraparound" set of content chunks
	//
	public struct WraparoundChunk
	{
		public ContentChunk Chunk;
		public float X;
		public float Y;
		public float Right;
		public float Bottom;


		// Constructor
		//
		public WraparoundChunk( ContentChunk chunk, float x, float y )
		{
			Chunk = chunk;
			X = x;
			Y = y;
			// Right and Bottom are fixed when the struct is made, so a chunk resized later keeps
			// its old wraparound bounds.
			Right = x + chunk.GetWidth();
			Bottom = y + chunk.GetHeight();
		}
	};



	#endregion
}
