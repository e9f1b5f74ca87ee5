using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Briteza.Tts.Nuance.Interop
{
	using Briteza.Tts;
	
	/// <summary>
	/// Utility class for marshalling struct array to memory.
	/// </summary>
	internal static class MarshalHelper
	{
		public static T PtrToStructure<T>(IntPtr ptr)
		{
			return (T)Marshal.PtrToStructure(ptr, typeof(T));
		}

		/// <summary>
		/// Returns null, not an empty array, when the pointer is zero or the count is zero or
		/// negative, so callers must check for null.
		/// </summary>
		public static T[] PtrToStructures<T>(IntPtr ptr, int arrayLength)
		{
			if (ptr == IntPtr.Zero || arrayLength <= 0)
				return null;

			T[] x = new T[arrayLength];

			// The stride is the managed-marshalled size of T, so T's layout must match the native
			// element size exactly or later elements will be read from shifted offsets. For
			// example, with a 12-byte struct, element 2 is read at ptr + 24.
			int strSize = Marshal.SizeOf(typeof(T));
			long curPtr = ptr.ToInt64();
			for (int i = 0; i < arrayLength; i++)
			{
				// strSize * i is computed in int before it is widened to long, so a very large
				// total size would overflow before the pointer addition.
				IntPtr subPtr = new IntPtr(curPtr + strSize * i);
				x[i] = PtrToStructure<T>(subPtr);
			}

			return x;
		}
	}

    /// <summary>
    /// This interface contains the calls that 
    /// can be used to interact with the TTS engine.
    /// </summary>
    public interface INativeMethods
    {
        //
        // General calls
        //
        NUAN_ERROR GetProductVersion(ref VE_PRODUCT_VERSION ttsProductVersion);
        NUAN_ERROR GetAdditionalProductInfo(ref VE_ADDITIONAL_PRODUCTINFO ttsAdditionalProductInfo);
        /// <summary>
        /// On failure the handle is expected to be zero, with the reason written to error; the
        /// returned value and error should be checked together.
        /// </summary>
        nint Initialize(
           string[] locations,
           int locationsLength,
           fnLog logger,
           ref NUAN_ERROR error);
        NUAN_ERROR Uninitialize(nint engine);
        /// <summary>
        /// The languages and numLanguages pair follows the native buffer-count pattern.
        /// numLanguages is passed by ref so the engine can report how many entries it wrote or
        /// needs.
        /// </summary>
        NUAN_ERROR GetLanguageList(
            nint engine,
            nint languages,
            ref ushort numLanguages);
        NUAN_ERROR GetVoiceList(
            nint engine,
            string language,
            nint voices,
            ref ushort numVoices);
        NUAN_ERROR GetSpeechDBList(
            nint engine,
            string language,
            string voice,
            nint speechDbs,
            ref ushort numSpeechDbs);
        NUAN_ERROR GetNtsInfo(
            nint engine,
            string language,
            ref VE_NTSINFO ntsInfo);
        NUAN_ERROR GetClmInfo(
            nint engine,
            string language,
            ref VE_CLMINFO clmInfo);
        /// <summary>
        /// dataFullPathLength is passed by ref alongside the StringBuilder, so the caller supplies
        /// the buffer capacity and the engine can report the length.
        /// </summary>
        NUAN_ERROR GetDataLocation(
            nint engine,
            string dataId,
            StringBuilder dataFullPath,
            ref int dataFullPathLength);
        //
        // Mid Level Voice calls
        //
        nint Open(nint engine, ref NUAN_ERROR error);
        NUAN_ERROR Close(nint voice);
        /// <summary>
        /// The notify delegate is handed to native code. The caller must keep a reference to it for
        /// as long as the voice can call back, or it may be collected.
        /// </summary>
        NUAN_ERROR SetOutDevice(nint voice,
            nint userData,
            fnOutNotify notify);

        NUAN_ERROR ProcessText2Speech(
            nint voice,
            VE_TEXTFORMAT format,
            nint textBytes,
            int numTextBytes);
        NUAN_ERROR AnalyzeText(
            nint voice,
            VE_TEXTFORMAT format,
            nint textBytes,
            int numTextBytes);
        /// <summary>
        /// taNodes and taNodesIndex select where synthesis resumes within nodes produced by an
        /// earlier AnalyzeText call on the same text.
        /// </summary>
        NUAN_ERROR ProcessText2SpeechStartingAt(
            nint voice,
            VE_TEXTFORMAT format,
            nint textBytes,
            int numTextBytes,
            nint taNodes,
            int taNodesIndex);
        NUAN_ERROR Stop(nint voice);
        NUAN_ERROR Pause(nint voice);
        NUAN_ERROR Resume(nint voice);

        NUAN_ERROR SetParam(nint voice, VE_PARAM_SHORT ttsParam);
        NUAN_ERROR SetParam(nint voice, VE_PARAM_STRING ttsParam);
        NUAN_ERROR SetParamList(
            nint voice,
            nint ttsParams,
            ushort numParams);
        NUAN_ERROR GetParam(nint voice, ref VE_PARAM_SHORT ttsParam);
        NUAN_ERROR GetParam(nint voice, ref VE_PARAM_STRING ttsParam);
        NUAN_ERROR GetParamList(
            nint voice,
            nint ttsParams,
            ushort numParams);
        NUAN_ERROR GetLipSyncInfo(
            nint voice,
            ushort usPhoneme,
            ref VE_LIPSYNC ttsLipSync);

        /// This method deletes the file defined by fileLocation.
        ///
        /// @param fileLocation The full pathname of the file to be deleted.
        ///
        /// @return 
        /// Whether file was successfully deleted.
        /// 
        /// @note
        /// This method does not remove empty directories.
        ///
        ///
        bool DeleteFile(string fileLocation);

        /// This method deletes the empty directory tree defined by directoryPath.
        ///
        /// @param directoryPath The full pathname of the empty directory tree to delete.
        ///
        /// @param rootPath Limit to how far up directoryPath to delete.
        ///                 If empty string, there is no limit (and all the way up 
        ///                 to the filesystem's root path may be deleted).
        ///
        /// @return 
        /// Whether directory was successfully deleted.
        /// 
        /// @note
        /// This method does not delete files, so directories that contain files will not be deleted
        ///
        bool DeleteEmptyDirectoryTree(string directoryPath, string rootPath);
    }

    /// <summary>
    /// An enum for the TTS error codes.
    /// </summary>
    public enum NUAN_ERROR : uint
    {
        /// <summary>
        /// Zero means success. Errors set the high bit (0x80000000), and warnings are small
        /// positive values, so a warning is not NUAN_OK but is also not a failure.
        /// </summary>
        NUAN_OK = 0,

        NUAN_E_NOK = 0x80000000,
        NUAN_E_NOTIMPLEMENTED = 0x80000001,
        NUAN_E_NOTINITIALIZED = 0x80000002,
        NUAN_E_COULDNOTOPENFILE = 0x80000003,
        NUAN_E_FILEREADERROR = 0x80000004,
        NUAN_E_FILEWRITEERROR = 0x80000005,
        NUAN_E_NULLPOINTER = 0x80000006,
        NUAN_E_INVALIDARG = 0x80000007,
        NUAN_E_INVALIDHANDLE = 0x80000008,
        NUAN_E_BUFFERTOOSMALL = 0x80000009,
        NUAN_E_OUTOFMEMORY = 0x8000000A,
        NUAN_E_ENGINENOTFOUND = 0x8000000B,
        NUAN_E_LANGUAGENOTFOUND = 0x8000000C,
        NUAN_E_MODULENOTFOUND = 0x8000000D,
        NUAN_E_CONVERSIONFAILED = 0x8000000E,
        NUAN_E_OUTOFRANGE = 0x8000000F,
        NUAN_E_INVALIDPOINTER = 0x80000010,
        NUAN_E_WRONG_STATE = 0x80000011,
        NUAN_E_INVALIDPARAM = 0x80000012,
        NUAN_E_ALREADYINITIALIZED = 0x80000013,
        NUAN_E_NOTFOUND = 0x80000014,
        NUAN_E_FEATEXTRACT = 0x80000015,
        NUAN_E_MAXCHANNELS = 0x80000016,
        NUAN_E_ENDOFINPUT = 0x80000017,
        NUAN_E_ALREADYDEFINED = 0x80000018,
        NUAN_E_NOTCOMPATIBLE = 0x80000019,
        NUAN_E_FILENOTLOADED = 0x8000001A,
        NUAN_E_FOLDERREADERROR = 0x8000001B,
        /// <summary>
        /// The codes group by range: 0x800000xx are general errors, 0x800001xx are extended ones,
        /// 0x800004xx are dictionary errors, and 0x800008xx are synthesis errors.
        /// </summary>
        NUAN_E_NON_DOCUMENTED_ERROR = 0x80000100,
        NUAN_E_BUSY = 0x80000101,
        NUAN_E_READONLY = 0x80000102,
        NUAN_E_FILECLOSE = 0x80000103,
        NUAN_E_FILESEEK = 0x80000104,
        NUAN_E_INVALIDCHAR = 0x80000105,
        NUAN_E_WRONG_BUFFER_SIZE = 0x80000106,
        NUAN_E_EMPTY_LHSTRING = 0x80000107,
        NUAN_E_MALLOC = 0x80000108,
        NUAN_E_DATA_IN_USE = 0x80000109,
        NUAN_E_INVALID_DATA = 0x8000010A,
        NUAN_E_INVALID_DATATYPE = 0x8000010B,
        NUAN_E_NULL_HANDLE = 0x8000010C,
        NUAN_E_NULL_POINTER = 0x8000010D,
        NUAN_E_SYSTEM_ERROR = 0x8000010E,
        NUAN_E_MAPPING = 0x8000010F,
        NUAN_E_HANDLEWASOPEN = 0x80000110,
        NUAN_E_INVALID_FLAG_COMBINATION = 0x80000111,
        NUAN_E_UNRELEASEDMODULES = 0x80000112,
        NUAN_E_INTFNOTFOUND = 0x80000113,
        NUAN_E_OUTOFRESOURCE = 0x80000200,
        NUAN_E_VERSION = 0x80000300,
        NUAN_E_DICT_WRONGTXTDCTFORMAT = 0x80000400,
        NUAN_E_DICT_CORRUPTBUFFER = 0x8000040E,
        NUAN_E_DICT_UNKNOWNSTREAMFORMAT = 0x80000416,

        NUAN_W_FALSE = 1,
        NUAN_W_ALREADYPRESENT = 2,
        NUAN_W_ENDOFINPUT = 3,
        NUAN_W_CHARSKIPPED = 4,
        NUAN_W_NOINPUTTEXT = 5,
        /// <summary>
        /// The warnings are not in numeric order, since this value sits between 5 and 6. Nothing
        /// can rely on declaration order matching numeric order.
        /// </summary>
        NUAN_W_NON_DOCUMENTED_WARNING = 0x1FFF,
        NUAN_W_EOF = 6,

        NUAN_E_TTS_NOINPUTTEXT = 0x80000800,
        NUAN_E_TTS_INSTBUSY = 0x80000801,
        NUAN_E_TTS_AUDIOOUTOPEN = 0x80000802,
        NUAN_E_TTS_NOLANGUAGE = 0x80000803,
        NUAN_E_TTS_AUDIOOUTWRITE = 0x80000804,
        NUAN_E_TTS_VOICENOTFOUND = 0x80000805,
        NUAN_E_TTS_PPNOTFOUND = 0x80000806,
        NUAN_E_TTS_USERSTOP = 0x80000807,
        NUAN_E_TTS_ILLFORMEDINPUTDOC = 0x80000808,
        NUAN_E_TTS_INVALIDINPUTDOC = 0x80000809,
        NUAN_E_TTS_DPSLINK = 0x8000080A,
        NUAN_E_TTS_NOMORETEXT = 0x8000080B,
        NUAN_E_TTS_DPSOVERFLOW = 0x8000080C,
        NUAN_E_TTS_MISSING_OUTDEVICE = 0x80000880
    }

    /// <summary>
    /// There is no explicit StructLayout, so C# structs default to sequential layout. The field
    /// order here must match the native struct.
    /// </summary>
    public struct VE_ADDITIONAL_PRODUCTINFO
    {
        public ushort buildYear;
        public byte buildMonth;
        public byte buildDay;
        /// <summary>
        /// The engine writes into a fixed inline buffer of 256 characters. ByValTStr truncates at
        /// the first null, and the last slot is reserved for the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string buildInfoStr;           //!< Single build spec version and build info.
    }
}
