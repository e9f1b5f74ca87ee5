/*
 * Writes TTS subsystem log messages to standard output with a fixed prefix.
 */
using System;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class DebugLogger : ITtsLogger
    {
        bool _init;

        public void Log(string message)
        {
            Console.WriteLine("TTS Subsystem Message: " + message);
        }
    }
}
