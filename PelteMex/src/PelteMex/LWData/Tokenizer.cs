using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PelteMex.LWData
{
    /// <summary>
    /// What Tokenizer.GetToken read: a word (Atom), a double-quoted string, a whole number, one of
    /// the marks . , : =, or the end of the text.
    /// </summary>
    public enum TokenType
    {
        EndOfFile,
        Atom,
        String,
        Number,
        Period,
        Comma,
        Colon,
        Equals,
        Unknown
    }

    /// <summary>
    /// Reads and writes the plain text form of the tag and setting files, statements such as
    ///   Retries = Integer,
    ///     Value = 5.
    /// Strings are in double quotes with \" and \\ escaped; a statement ends with a period.
    /// </summary>
    public class Tokenizer
    {
        private readonly TextReader _reader;
        private readonly TextWriter _writer;

        public Tokenizer(TextReader reader)
        {
            _reader = reader;
        }

        public Tokenizer(TextWriter writer)
        {
            _writer = writer;
        }

        /// <summary>
        /// The text of the last token: a string without its quotes and escapes.
        /// </summary>
        public string Token { get; private set; }

        /// <summary>
        /// The value of the last Number token.
        /// </summary>
        public int Number { get; private set; }

        public TokenType GetToken()
        {
            int c = _reader.Read();
            while (c >= 0 && Char.IsWhiteSpace((char)c))
                c = _reader.Read();

            Token = (c < 0) ? null : ((char)c).ToString();
            switch (c)
            {
                case -1: return TokenType.EndOfFile;
                case '.': return TokenType.Period;
                case ',': return TokenType.Comma;
                case ':': return TokenType.Colon;
                case '=': return TokenType.Equals;
                case '"': return ReadString();
            }

            StringBuilder sb = new StringBuilder();
            sb.Append((char)c);
            if (c == '-' || Char.IsDigit((char)c))
            {
                while (_reader.Peek() >= 0 && Char.IsDigit((char)_reader.Peek()))
                    sb.Append((char)_reader.Read());
                Token = sb.ToString();
                int number;
                if (!Int32.TryParse(Token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
                    return TokenType.Unknown;
                Number = number;
                return TokenType.Number;
            }

            if (!Char.IsLetter((char)c) && c != '_')
                return TokenType.Unknown;

            while (_reader.Peek() >= 0 && (Char.IsLetterOrDigit((char)_reader.Peek()) || _reader.Peek() == '_'))
                sb.Append((char)_reader.Read());
            Token = sb.ToString();
            return TokenType.Atom;
        }

        private TokenType ReadString()
        {
            StringBuilder sb = new StringBuilder();
            int c;
            while ((c = _reader.Read()) >= 0 && c != '"')
            {
                if (c == '\\')
                {
                    c = _reader.Read();
                    if (c < 0)
                        break;
                }
                sb.Append((char)c);
            }
            Token = sb.ToString();
            return (c == '"') ? TokenType.String : TokenType.Unknown;
        }

        public void Write(string text)
        {
            _writer.Write(text);
        }

        public void Write(int value)
        {
            _writer.Write(value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes the text as a quoted string that GetToken reads back as it was.
        /// </summary>
        public void WriteAsString(string text)
        {
            _writer.Write("\"" + (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
        }

        public void NewLine()
        {
            _writer.WriteLine();
        }
    }
}
