using System;
using System.IO;
using System.Text;

namespace PelteMex.LWData
{
	/// <summary>
	/// The tokens of the text form of settings and tags.
	/// </summary>
	public enum TokenType
	{
		EndOfFile,
		Unknown,
		Atom,
		String,
		Number,
		Period,
		Comma,
		Colon,
		Equals
	}

	/// <summary>
	/// Reads and writes the text form of settings and tags: atoms (names), quoted strings with
	/// backslash escapes, whole numbers and the marks . , : =.
	/// </summary>
	public class Tokenizer
	{
		private readonly TextReader _reader;
		private readonly TextWriter _writer;

		/// <summary>The text of the last token read; a string's text is unescaped.</summary>
		public string Token { get; private set; }

		/// <summary>The value of the last Number token read.</summary>
		public int Number { get; private set; }

		public Tokenizer(TextReader reader)
		{
			_reader = reader;
		}

		public Tokenizer(TextWriter writer)
		{
			_writer = writer;
		}

		public TokenType GetToken()
		{
			while (_reader.Peek() >= 0 && char.IsWhiteSpace((char)_reader.Peek()))
				_reader.Read();
			int c = _reader.Read();
			Token = c < 0 ? string.Empty : ((char)c).ToString();
			switch (c)
			{
				case -1: return TokenType.EndOfFile;
				case '.': return TokenType.Period;
				case ',': return TokenType.Comma;
				case ':': return TokenType.Colon;
				case '=': return TokenType.Equals;
				case '"': return ReadString();
			}
			var text = new StringBuilder().Append((char)c);
			if (c == '-' || char.IsDigit((char)c))
			{
				while (_reader.Peek() >= 0 && char.IsDigit((char)_reader.Peek()))
					text.Append((char)_reader.Read());
				Token = text.ToString();
				int number;
				if (!int.TryParse(Token, out number))
					return TokenType.Unknown;
				Number = number;
				return TokenType.Number;
			}
			if (!char.IsLetter((char)c) && c != '_')
				return TokenType.Unknown;
			while (_reader.Peek() >= 0 && (char.IsLetterOrDigit((char)_reader.Peek()) || _reader.Peek() == '_'))
				text.Append((char)_reader.Read());
			Token = text.ToString();
			return TokenType.Atom;
		}

		private TokenType ReadString()
		{
			var text = new StringBuilder();
			int c;
			while ((c = _reader.Read()) >= 0 && c != '"')
			{
				if (c == '\\' && _reader.Peek() >= 0)
					c = _reader.Read();
				text.Append((char)c);
			}
			Token = text.ToString();
			return c == '"' ? TokenType.String : TokenType.Unknown;
		}

		public void Write(string text)
		{
			_writer.Write(text);
		}

		public void Write(int number)
		{
			_writer.Write(number);
		}

		/// <summary>
		/// Writes the text quoted, escaping backslashes and quotes.
		/// </summary>
		public void WriteAsString(string text)
		{
			_writer.Write("\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
		}

		public void NewLine()
		{
			_writer.WriteLine();
		}
	}
}
