using System;
using System.Collections.Generic;
using PelteMex.Core;
using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Compiler
{
	/// <summary>
	/// One lexed unit: Value holds the token text with surrounding quotes stripped and escapes
	/// resolved, and Type is its category.
	/// </summary>
	public class AseToken
	{
		public AseTokenType Type;
		public string Value;

		public AseToken()
		{
		}

		public AseToken( string value, AseTokenType type )
		{
			Value = value;
			Type = type;
		}
	}

	/// <summary>
	/// Stateless lexer: GetToken reads one token from a start index and returns the index to resume
	/// from, so callers can walk a string without extra state.
	/// </summary>
	public class AseTokenizer
	{
		/// <summary>
		/// Inside a double-quoted string, this character escapes the next one: ~" gives a quote, ~~
		/// gives a tilde, ~r and ~n give CR and LF.
		/// </summary>
		public const char ESCAPE_CHARACTER = '~';
		public const char EMPTY_PARAM_CHAR = 'þ';

		#region Public methods

		/// <summary>
		/// Collects tokens until GetToken returns -1 or a None type. An empty or all-whitespace
		/// input gives an empty list.
		/// </summary>
		public static List<AseToken> Tokenize( string inStr )
		{
			List<AseToken> list = new List<AseToken>();

			int i = 0;

			while( true )
			{
				AseToken token = new AseToken();

				AseTokenType type;

				i = GetToken( inStr, i, out token.Value, out type );

				if( i < 0 || type == AseTokenType.None )
				{
					break;
				}

				token.Type = type;
				list.Add( token );
			}

			return list;
		}

		/// <summary>
		/// Skips to the end of the current line, then past any run of CR/LF, so "a\r\n\r\nb" from
		/// index 0 resumes at 'b'.
		/// </summary>
		public static int EatRestOfLine( string inStr, int startIdx )
		{
			startIdx = EatToNewLine( inStr, startIdx );
			return EatNewLine( inStr, startIdx );
		}

		/// <summary>
		/// Returns the index after the token, or -1 when startIdx is out of range or only
		/// whitespace remains. A delimiter returns at once with a null outStr.
		/// </summary>
		public static int GetToken( string inStr, int startIdx, out string outStr, out AseTokenType type )
		{
			int i;

			bool bInString = false;
			bool bMaybeNumericToken = false;
			bool bContainsEscapes = false;
			bool bInEscape = false;

			outStr = null;
			type = AseTokenType.None;

			char c;

			int iLimit = inStr.Length;

			// A negative index is the end marker from an earlier call, so walking stops here.
			if( startIdx < 0 || startIdx >= iLimit )
			{
				return -1;
			}

			startIdx = EatWhiteSpace( inStr, startIdx );

			if( startIdx >= iLimit )
			{
				return -1;
			}

			c = inStr[ startIdx ];

			if( IsNumeric( c ) )
			{
				bMaybeNumericToken = true;
			}

			// If no terminator is found, the token runs to the end of the input, and an
			// unterminated string takes the rest of the text.
			int idxEndOfToken = iLimit;

			type = AseTokenType.Word;

			for( i = startIdx; i < iLimit; i++ )
			{
				c = inStr[ i ];
				if( IsDoubleQuote( c ) && !bInEscape )
				{
					if( bInString )
					{
						// end of the string
						startIdx++; // don't include initial quote
						// The returned index skips the closing quote, but i still points at it, so
						// the Substring below leaves it out.
						idxEndOfToken = i + 1;
						type = AseTokenType.String;
						break;
					}
					else
					{
						// A quote directly after word text ends that word, as in abc"x", and the
						// quote is read again on the next call.
						if( i > startIdx )
						{
							// This quote terminates a current token;
							// return the current token 
							idxEndOfToken = i;
							break;
							// Don't start a new string quote.
							// The next token will be a String (or null) unless
							// there is text following the end quote
						}
						
						// start of the string
						bInString = !bInString;
					}
				}
				else if( IsNewLine( c ) )
				{
					// The newline itself is not consumed, so the next call returns it as its own
					// EOL token.
					if( i > startIdx )
					{
						// We have chars so far, this is an end-of-line, return
						// what we have now
						if( bInString )
						{
							// don't include initial quote
							startIdx++;
							type = AseTokenType.String;
						}

						idxEndOfToken = i;
						break;
					}
					else
					{
						// We don't have any chars so far, return the EOL
						// directive in its own token
						idxEndOfToken = EatNewLine( inStr, i );

						// Special case here because we detected an end-of-line directive
						type = AseTokenType.EOL;
						break;
					}
				}
				else
				{
					// Not an end quote or newline
					if( ESCAPE_CHARACTER == c && !bInEscape )
					{
						if( bInString )
						{
							// this is an escape char for the string
							bInEscape = true;
							// we still need to know if there were any escapes when
							// we resolve the string
							bContainsEscapes = true;
						}
					}
					else
					{
						// End any escape before checking for terminations
						bInEscape = false;
					}

					if( !bInString )
					{
						if( IsWhiteSpace( c ) )
						{
							// Trailing whitespace is consumed so the next call starts on the next
							// token.
							idxEndOfToken = EatWhiteSpace( inStr, i + 1 );
							break;
						}
						else if( IsSingleQuote( c ) )
						{
							// A single quote starts a comment running to the end of the line,
							// unless it ends a word already in progress.
							if( i > startIdx )
							{
								idxEndOfToken = i;
								break;
							}

							// The comment text starts after the quote and its leading spaces, and
							// the newline is kept for the next EOL token.
							startIdx = EatWhiteSpace( inStr, i + 1 );
							i = EatToNewLine( inStr, i + 1 );
							idxEndOfToken = i;

							type = AseTokenType.Comment;
							break;
						}
						else
						{
							AseTokenType charType = GetType( c );

							if( charType == AseTokenType.None )
							{
								// Any non-digit, non-dot character means the token is a Word. Only
								// the first character decides whether a token may be Numeric, so
								// "1a" is a Word.
								if( bMaybeNumericToken && !IsNumeric( c ) )
								{
									bMaybeNumericToken = false;
								}
							}
							else
							{
								// this char will terminate a word,
								// return the existing word or
								// start the next token
								if( i > startIdx )
								{
									idxEndOfToken = i;
									break;
								}

								// this char is a delimiter token by itself
								type = charType;
								return i + 1;
							}
						}
					}
				}
			}

			// When i equals startIdx, the token text is empty.
			if( i >= startIdx )
			{
				if( bInString )
				{
					// Reached when input ends inside an open quote: the token is still a String,
					// but its opening quote is not stripped.
					type = AseTokenType.String;
				}
				else if( bMaybeNumericToken )
				{
					// Covers any mix of digits and dots, for example "1.2.3", so later stages must
					// check the number format.
					type = AseTokenType.Numeric;
				}

				// A non-short-circuit &, but since both operands are plain bools the result is the
				// same as &&.
				if( type == AseTokenType.String & bContainsEscapes )
				{
					outStr = UnescapeString( inStr, startIdx, i - startIdx );
				}
				else
				{
					outStr = inStr.Substring( startIdx, i - startIdx );
				}
			}
			else if( type == AseTokenType.String )
			{
				// hack to get empty strings
				outStr = "";
			}
			else if( type == AseTokenType.Word )
			{
				// return "None" for an empty word
				type = AseTokenType.None;
			}

			return idxEndOfToken;
		}

		/// <summary>
		/// The inverse of UnescapeString: escapes quotes, the escape character, CR and LF. For
		/// example a"b becomes a~"b.
		/// </summary>
		public static string EscapeString( string inStr, int startIdx, int length )
		{
			// Each character produces at most two output characters.
			char[] escapedValue = new char[ length * 2 ]; // this is the maximum sized escaped version

			int i = startIdx;
			int ie = 0;

			for( int n = 0; n < length; n++ )
			{
				char c = inStr[ i ];

				char esc = '\0';
				if( IsDoubleQuote( c ) )
				{
					esc = c;
				}
				else if( ESCAPE_CHARACTER == c )
				{
					esc = c;
				}
				else if( '\r' == c )
				{
					esc = 'r';
				}
				else if( '\n' == c )
				{
					esc = 'n';
				}

				if( esc != '\0' )
				{
					// add the escape character
					escapedValue[ ie++ ] = ESCAPE_CHARACTER;
					// escape value for the expression
					c = esc;
				}

				escapedValue[ ie++ ] = c;

				i++;
			}

			return new string( escapedValue, 0, ie );
		}

		/// <summary>
		/// Unknown escape pairs such as ~x drop both characters. Escapes for R and N accept upper
		/// or lower case.
		/// </summary>
		public static string UnescapeString( string inStr, int startIdx, int length )
		{
			char[] unescapedValue = new char[ length + 1 ]; // unescaped is either the same size or shorter

			int i = startIdx;
			int ie = 0;

			bool bInEscape = false;

			for( int n = 0; n < length; n++ )
			{
				char c = inStr[ i ];

				if( bInEscape )
				{
					if( IsDoubleQuote( c ) )
					{
						unescapedValue[ ie++ ] = '\"';
					}
					else if( ESCAPE_CHARACTER == c )
					{
						unescapedValue[ ie++ ] = ESCAPE_CHARACTER;
					}
					else if( 'R' == c || 'r' == c )
					{
						unescapedValue[ ie++ ] = '\r';
					}
					else if( 'N' == c || 'n' == c )
					{
						unescapedValue[ ie++ ] = '\n';
					}

					bInEscape = false;
				}
				else if( ESCAPE_CHARACTER == c )
				{
					bInEscape = true;
				}
				else
				{
					unescapedValue[ ie++ ] = c;
					bInEscape = false;
				}

				i++;
			}

			return new string( unescapedValue, 0, ie );
		}

		public static void Test( string inStr )
		{
			Console.WriteLine( "Tokenizing: '{0}'", inStr );

			List<AseToken> list = Tokenize( inStr );

			foreach( AseToken token in list )
			{
				Console.WriteLine( "\t{0}: '{1}', ", token.Type, token.Value );
			}

			Console.WriteLine( "Found {0} tokens", list.Count );
		}

		public static void Test2( string inStr )
		{
			AseTokenType type;
			string value;
			int nCount = 0;

			Console.WriteLine( "Tokenizing: '{0}'", inStr );
			Console.Write( "\t" );

			int i = 0;

			do
			{
				i = GetToken( inStr, i, out value, out type );

				if( value != null && value.Length > 0 )
				{
					Console.Write( "'{0}', ", value );
					nCount++;
				}
			}


			while( i >= 0 );

			Console.Write( "\nFound {0} tokens\n", nCount );
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Dash-like characters are checked first, so they all map to Subtract, not just '-'.
		/// </summary>
		private static AseTokenType GetType( char c )
		{
            if (IsDash(c))
            {
                return AseTokenType.Subtract;
            }
            foreach (Delimiter d in _delimiters)
			{
				if( d.C == c ) return d.Type;
			}

			return AseTokenType.None;
		}

		private static bool IsNewLine( char c )
		{
			return( '\r' == c || '\n' == c );
		}

		/// <summary>
		/// Only these four space characters count. Other Unicode spaces become part of a word.
		/// </summary>
		private static bool IsSpace( char c )
		{
			switch( c )
			{
				// Normal space.
				case ' ':
				// Another normal space, this time non-breaking.
				case '\u00A0':
				// A white space as wide as the letter 'n'
				case '\u2002':
				// A white space as wide as the letter 'm'
				case '\u2003':
					return( true );

				default:
					break;
			}

			return( false );
		}

		private static bool IsWhiteSpace( char c )
		{
			return( IsSpace( c ) || '\t' == c );
		}

		/// <summary>
		/// Any of these characters starts a comment, which includes typographic apostrophes and a
		/// combining accent.
		/// </summary>
		private static bool IsSingleQuote( char c )
		{
			switch( c )
			{
				case '\'':
				case '`':
				case '‘':
				case '’':
				case '′':
				case '\u0301':
					return true;

				default:
					break;
			}

			return false;
		}

		/// <summary>
		/// Curly quotes and look-alike characters all open or close strings. Open and close marks
		/// need not match.
		/// </summary>
		internal static bool IsDoubleQuote( char c )
		{
			switch( c )
			{
				case '"':
				// Start.
				case '“':
				// End.
				case '”':
				// Double Prime
				case '″':
				// Mandarin Chinese quotation mark. Looks like a
				// line.
				case '〃':
					return true;
				default:
					break;
			}

			return false;
		}

		private static bool IsDash( char c )
		{
			switch( c )
			{
				// Hyphen-Minus
				case '-':
				// Soft Hyphen
				case '\u00AD':
				// Hyphen
				case '‐':
				case '∑':
				// figure dash
				case '\u2012':
				// en dash
				case '–':
				case '\u2214':
				// hyphen bullet
				case '\u2043':
					return true;

				default:
					break;
			}

			return false;
		}

		private static bool IsNumeric( char c )
		{
			return( '.' == c
				|| ( c >= '0' && c <= '9' ) );
		}

		private static int EatWhiteSpace( string inStr, int startIdx )
		{
			if( startIdx < 0 )
			{
				return( startIdx );
			}

			for( int i = startIdx; i < inStr.Length; i++ )
			{
				if( !IsWhiteSpace( inStr[ i ] ) ) break;
				startIdx++;
			}

			return( startIdx );
		}

		private static int EatWhiteSpaceAndNewLine( string inStr, int startIdx )
		{
			if( startIdx < 0 )
			{
				return( startIdx );
			}

			for( int i = startIdx; i < inStr.Length; i++ )
			{
				char c = inStr[ i ];
				if( !IsWhiteSpace( c ) && !IsNewLine( c ) ) break;
				startIdx++;
			}

			return( startIdx );
		}

		private static int EatNewLine( string inStr, int startIdx )
		{
			if( startIdx < 0 )
			{
				return( startIdx );
			}

			for( int i = startIdx; i < inStr.Length; i++ )
			{
				if( !IsNewLine( inStr[ i ] ) ) break;
				startIdx++;
			}

			return( startIdx );
		}

		private static int EatToNewLine( string inStr, int startIdx )
		{
			if( startIdx < 0 )
			{
				return( startIdx );
			}

			for( int i = startIdx; i < inStr.Length; i++ )
			{
				if( IsNewLine( inStr[ i ] ) ) break;
				startIdx++;
			}

			return( startIdx );
		}

		#endregion

		#region Delimiters

		/// <summary>
		/// Single-character tokens. Any of them ends a word in progress. Searched linearly, so the
		/// first match wins.
		/// </summary>
		private static Delimiter[] _delimiters = new Delimiter[]
		{
			new Delimiter( '!', AseTokenType.Not ),
			new Delimiter( '(', AseTokenType.LeftParen ),
			new Delimiter( ')', AseTokenType.RightParen ),
			new Delimiter( '^', AseTokenType.Exponent ),
			new Delimiter( '%', AseTokenType.Modulus ),
			new Delimiter( '*', AseTokenType.Multiply ),
			new Delimiter( '/', AseTokenType.Divide ),
			new Delimiter( '+', AseTokenType.Add ),
			new Delimiter( '-', AseTokenType.Subtract ),
			new Delimiter( '=', AseTokenType.Equal ),
			new Delimiter( '<', AseTokenType.LessThan ),
			new Delimiter( '>', AseTokenType.GreaterThan ),
			new Delimiter( '{', AseTokenType.LeftBrace ),
			new Delimiter( '}', AseTokenType.RightBrace ),
			new Delimiter( '[', AseTokenType.LeftBracket ),
			new Delimiter( ']', AseTokenType.RightBracket ),
			new Delimiter( ',', AseTokenType.Comma ),
			new Delimiter( EMPTY_PARAM_CHAR, AseTokenType.EmptyParam )
		};

		private struct Delimiter
		{
			public char C;
			public AseTokenType Type;

			public Delimiter( char c, AseTokenType type )
			{
				C = c;
				Type = type;
			}
		}

		#endregion
	}
}
