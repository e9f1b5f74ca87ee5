/*
 * Sends debug messages to the console writer saved before redirection and to an optional callback;
 * calls to every public method are compiled away unless DEBUG is defined.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PelteMex.Rubicon.Diagnostics
{
    public static class DebugLogger
    {
        private static Action<string> _externalLogger;

        private static TextWriter _defaultStdOut;

        [Conditional("DEBUG")]
        public static void SetExternalLogger(Action<string> externalLogger)
        {
            _externalLogger = externalLogger;
        }


        [Conditional("DEBUG")]
        public static void WriteLine(string message)
        {
            // Null targets are skipped, so either one may be left unset.
            _defaultStdOut?.WriteLine(message);
            _externalLogger?.Invoke(message);
        }

        [Conditional("DEBUG")]
        public static void LogException(string message, Exception ex)
        {
        }

        [Conditional("DEBUG")]
        public static void RedirectAllOutput()
        {
            // Captured before SetOut replaces it, so WriteLine keeps reaching the original console
            // writer.
            _defaultStdOut = Console.Out;

            Console.SetOut(new DebugTextWriter());
            Console.SetError(new DebugTextWriter());

            Trace.Listeners.Add(new TextWriterTraceListener(new DebugTextWriter()));
        }
    }
}
