/*
 * Collects written characters in a buffer and hands off to WriteBuffer whenever a NewLine
 * character arrives; the base TextWriter routes string and array writes through Write(char).
 */
using System.Text;

namespace PelteMex.Rubicon.Diagnostics
{
    public class DebugTextWriter : System.IO.TextWriter
    {
        public override System.Text.Encoding Encoding { get { return Encoding.Unicode; } }

        private readonly StringBuilder _buffer = new StringBuilder();

        public override void Write(char value)
        {
            // Characters are checked one at a time, so with NewLine set to "\r\n" each of \r and
            // \n ends a line.
            if (!NewLine.Contains(value.ToString()))
            {
                _buffer.Append(value);
            }
            else
            {
                WriteBuffer();
            }
        }

        public override void WriteLine()
        {
            WriteBuffer();
        }

        public override void WriteLine(string value)
        {
            _buffer.Clear();
        }

        private void WriteBuffer()
        {
            _buffer.Clear();
        }

        public override string NewLine { get; set; } = "\n";
    }
}
