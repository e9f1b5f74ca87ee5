/*
 * Stands in for a system clipboard by keeping a single text value in a static field shared by
 * every caller. SetText(string) stores it, GetText returns it, ContainsText reports whether it is
 * non-null, and Clear resets it to null. Queries for audio, images, file lists and arbitrary data
 * report nothing held, and the setters for those kinds store nothing.
 */
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using PelteMex.Atom.Render;

namespace AtlasCore.Refactor.RubiconRefactorInterfaces {
    public sealed class Clipboard {
        /// <summary>
        /// The only clipboard content kept; null means empty, so storing null through SetText makes
        /// ContainsText return false.
        /// </summary>
        private static string _text;

        public static void Clear()
        {
            _text = null;
        }

        public static bool ContainsAudio()
        {
            return false;
        }

        public static bool ContainsData(string format)
        {
            return false;
        }

        public static bool ContainsFileDropList()
        {
            return false;
        }

        public static bool ContainsImage()
        {
            return false;
        }

        /// <summary>
        /// The format is not consulted, so every format reports the same stored text.
        /// </summary>
        public static bool ContainsText(TextDataFormat format)
        {
            return _text != null;
        }

        public static bool ContainsText()
        {
            return _text != null;
        }

        public static Stream GetAudioStream()
        {
            return null;
        }

        public static object GetData(string format)
        {
            return null;
        }

        public static IDataObject GetDataObject()
        {
            return null;
        }

        /// <summary>
        /// Returns a new empty collection rather than null, so callers can enumerate the result
        /// without a null check.
        /// </summary>
        public static StringCollection GetFileDropList()
        {
            return new StringCollection();
        }

        public static IImage GetImage()
        {
            return null;
        }

        public static string GetText()
        {
            return _text;
        }

        public static string GetText(TextDataFormat format)
        {
            return _text;
        }

        public static void SetAudio(Stream audioStream)
        {
            
        }

        public static void SetAudio(byte[] audioBytes)
        {

        }

        public static void SetData(string format, object data)
        {

        }

        public static void SetDataObject(object data)
        {

        }

        public static void SetDataObject(object data, bool copy, int retryTimes, int retryDelay)
        {

        }

        public static void SetDataObject(object data, bool copy)
        {

        }

        public static void SetFileDropList(StringCollection filePaths)
        {

        }

        public static void SetImage(IImage image)
        {

        }

        public static void SetText(string text)
        {
            // Overwrites any earlier text; passing null has the same effect as Clear.
            _text = text;
        }

        public static void SetText(string text, TextDataFormat format)
        {

        }
    }
}
