/*
 * Funnels console output, console errors and Trace output into one logging path. RedirectAllOutput
 * saves the original Console.Out, then installs DotnetLogTextWriter instances that gather
 * characters into lines and pass each line to DotnetLogger.WriteLine. That method writes the line
 * to the saved original stdout and to an optional callback set by SetExternalLogger. Unhandled
 * exceptions in the app domain are printed through the redirected Console.
 */
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PelteMex.Rubicon.Diagnostics
{
    public static class DotnetLogger
    {
        public static void SetExternalLogger(Action<string> externalLogger)
        {
            _externalLogger = externalLogger;
        }

        /// <summary>
        /// Until RedirectAllOutput has been called no stdout is saved, so messages reach only the
        /// external logger, if one is set.
        /// </summary>
        public static void WriteLine(string message)
        {
            _defaultStdOut?.WriteLine(message);
            _externalLogger?.Invoke(message);
        }

        public static void LogException(string message, Exception ex)
        {
            WriteLine(message);
            WriteLine(ex?.ToString());
        }

        public static void RedirectAllOutput()
        {
            // The original writer must be saved before Console.SetOut replaces it; otherwise
            // WriteLine would write into the redirected writer and loop back into itself.
            _defaultStdOut = Console.Out;
            Console.SetOut(new DotnetLogTextWriter(_defaultStdOut));
            Console.SetError(new DotnetLogTextWriter(_defaultStdOut));
            System.Diagnostics.Trace.Listeners.Add(new TextWriterTraceListener(new DotnetLogTextWriter(_defaultStdOut)));
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Console.WriteLine($"Unhandled Exception: {e.ExceptionObject}");
        }


        private static Action<string> _externalLogger = null;
        private static TextWriter _defaultStdOut = null;
    }

    /// <summary>
    /// Buffers characters until a newline, then forwards the whole line to DotnetLogger, which
    /// echoes it to stdout.
    /// </summary>
    public class DotnetLogTextWriter : TextWriter
    {
        private readonly StringBuilder _buffer = new StringBuilder();
        private readonly TextWriter _defaultStdOut;

        public DotnetLogTextWriter(TextWriter defaultStdOut)
        {
            _defaultStdOut = defaultStdOut;
        }

        public override Encoding Encoding
        {
            get { return Encoding.Unicode; }
        }

        public override string NewLine { get; set; } = "\n";

        /// <summary>
        /// Characters found in NewLine end the current line: for example, writing 'a', 'b', '\n'
        /// logs "ab". With the default "\n", a '\r' is buffered like any other character.
        /// </summary>
        public override void Write(char value)
        {
            if (NewLine.Contains(value.ToString()))
            {
                WriteBuffer();
            }
            else
            {
                _buffer.Append(value);
            }
        }
        
        // We need to check to see if the newline character is part of the newline sequence. 
        // This will allow us to log multi-line messages with proper formatting
        public override void WriteLine()
        {
            WriteBuffer();
        }

        /// <summary>
        /// Text already buffered by Write(char) is put in front of value, so Write("x") followed by
        /// WriteLine("y") logs "xy".
        /// </summary>
        public override void WriteLine(string value)
        {
            DotnetLogger.WriteLine($"{_buffer}{value}");
            _buffer.Clear();
        }

        private void WriteBuffer()
        {
            DotnetLogger.WriteLine(_buffer.ToString());
            _buffer.Clear();
        }
    }
}
