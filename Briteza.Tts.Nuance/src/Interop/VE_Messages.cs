using System;
using System.Runtime.InteropServices;

namespace Briteza.Tts.Nuance.Interop
{
    /// <summary>
    /// Receives the engine's log messages.
    /// </summary>
    public delegate void fnLog(string message);

    /// <summary>
    /// Receives the processing messages of a voice; returning NUAN_E_TTS_USERSTOP stops the output.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate NUAN_ERROR fnOutNotify(IntPtr userData, ref VE_CALLBACKMSG message);

    public struct VE_PRODUCT_VERSION
    {
        public ushort major;
        public ushort minor;
        public ushort maint;
    }

    public struct VE_LANGUAGE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szLanguage;
        /// <summary>
        /// Three-letter code, such as "ENU".
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string szLanguageTLW;
    }

    public struct VE_VOICEINFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szVoiceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szVoiceAge;
        /// <summary>
        /// The gender, as VE_VOICE_GENDER names it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szVoiceType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szVersion;
    }

    public struct VE_SPEECHDBINFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szVoiceOperatingPoint;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szVersion;
        /// <summary>
        /// Sampling frequency in kHz, as VE_FREQUENCY gives it.
        /// </summary>
        public ushort u16Freq;
    }

    public struct VE_NTSINFO
    {
    }

    public struct VE_CLMINFO
    {
    }

    public struct VE_LIPSYNC
    {
    }

    public struct VE_PARAM_SHORT
    {
        public VE_PARAMID eID;
        public Value uValue;

        public struct Value
        {
            public ushort usValue;
        }
    }

    public struct VE_PARAM_STRING
    {
        public VE_PARAMID eID;
        public Value uValue;

        public struct Value
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szStringValue;
        }
    }

    public struct VE_CALLBACKMSG
    {
        public VE_MSG eMessage;
        /// <summary>
        /// Points to a VE_OUTDATA for OUTBUFREQ and OUTBUFDONE.
        /// </summary>
        public IntPtr pParam;
    }

    /// <summary>
    /// On OUTBUFREQ the buffers and their sizes in bytes are handed to the engine; on OUTBUFDONE
    /// cntPcmBufLen and cntMrkListLen hold the bytes written.
    /// </summary>
    public struct VE_OUTDATA
    {
        public UIntPtr cntPcmBufLen;
        public IntPtr pOutPcmBuf;
        public UIntPtr cntMrkListLen;
        public IntPtr pMrkList;
    }

    /// <summary>
    /// Source positions are byte offsets in the text; the destination position is a sample index.
    /// </summary>
    public struct VE_MARKINFO
    {
        public VE_MARKTYPE eMrkType;
        public UIntPtr cntSrcPos;
        public UIntPtr cntSrcTextLen;
        public UIntPtr cntDestPos;
    }
}
