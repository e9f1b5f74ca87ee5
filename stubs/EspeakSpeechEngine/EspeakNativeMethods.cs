// Stand-in for the native speech engine behind INativeMethods: it speaks through Debian's
// libespeak-ng1 (22050 Hz, 16-bit mono) and hands audio and word marks to the voice's out-notify
// callback. Voices are the *.dat files found under the data paths, named
// <language code>_<voice>_<operating point>_<version>.dat and holding Gender= and Age= lines; a
// voice's other data files are found by their id with '/' written as '_'.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Briteza.Tts.Nuance.Interop;
using Rubicon.Tts;

namespace EspeakSpeechEngine
{
    public unsafe class EspeakNativeMethods : INativeMethods
    {
        private const string Lib = "libespeak-ng.so.1";
        private const int AudioOutputSynchronous = 2, PosCharacter = 1, CharsUtf8 = 1, EspeakRate = 1;
        private const int EventListTerminated = 0, EventWord = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct EspeakEvent
        {
            public int type;
            public uint uniqueIdentifier;
            public int textPosition;
            public int length;
            public int audioPosition;
            public int sample;
            public IntPtr userData;
            public IntPtr id;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SynthCallback(short* wav, int numSamples, EspeakEvent* events);

        [DllImport(Lib)] private static extern int espeak_Initialize(int output, int bufLength, string path, int options);
        [DllImport(Lib)] private static extern void espeak_SetSynthCallback(SynthCallback callback);
        [DllImport(Lib)] private static extern int espeak_SetVoiceByName(string name);
        [DllImport(Lib)] private static extern int espeak_SetParameter(int parameter, int value, int relative);
        [DllImport(Lib)] private static extern int espeak_Synth(byte[] text, UIntPtr size, uint position, int positionType, uint endPosition, uint flags, IntPtr uniqueIdentifier, IntPtr userData);
        [DllImport(Lib)] private static extern IntPtr espeak_Info(IntPtr path);

        // espeak is one synthesizer per process: every call into it holds this lock.
        private static readonly object EspeakLock = new object();
        private static readonly SynthCallback Callback = OnSynth;
        private static bool _initialized;
        private static Voice _speaking;

        private readonly Dictionary<nint, object> _handles = new Dictionary<nint, object>();
        private nint _nextHandle;

        private class Voice
        {
            public string[] Paths;
            public string EspeakName;
            public int Rate = 100;
            public bool Marks;
            public nint UserData;
            public fnOutNotify Notify;
            public volatile bool Stopped;
        }

        private class VoiceFile
        {
            public string Language, Name, OperatingPoint, Version, Gender, Age;
        }

        public NUAN_ERROR GetProductVersion(ref VE_PRODUCT_VERSION ttsProductVersion)
        {
            var parts = Marshal.PtrToStringAnsi(espeak_Info(IntPtr.Zero)).Split('.', ' ');
            ushort.TryParse(parts[0], out ttsProductVersion.major);
            ushort.TryParse(parts.ElementAtOrDefault(1), out ttsProductVersion.minor);
            ushort.TryParse(parts.ElementAtOrDefault(2), out ttsProductVersion.maint);
            return NUAN_ERROR.NUAN_OK;
        }

        public nint Initialize(string[] locations, int locationsLength, fnLog logger, ref NUAN_ERROR error)
        {
            lock (EspeakLock)
            {
                if (!_initialized)
                {
                    if (espeak_Initialize(AudioOutputSynchronous, 100, null, 0) != 22050)
                    {
                        error = NUAN_ERROR.NUAN_E_NOTINITIALIZED;
                        return 0;
                    }
                    espeak_SetSynthCallback(Callback);
                    _initialized = true;
                }
            }
            error = NUAN_ERROR.NUAN_OK;
            return AddHandle(locations.Take(locationsLength).ToArray());
        }

        public NUAN_ERROR Uninitialize(nint engine) => RemoveHandle(engine);

        public NUAN_ERROR GetLanguageList(nint engine, nint languages, ref ushort numLanguages)
        {
            var list = FindVoices(Get<string[]>(engine)).Select(v => v.Language).Distinct()
                .Select(code => new VE_LANGUAGE { szLanguage = code, szLanguageTLW = code }).ToList();
            return Fill(list, languages, ref numLanguages);
        }

        public NUAN_ERROR GetVoiceList(nint engine, string language, nint voices, ref ushort numVoices)
        {
            var list = FindVoices(Get<string[]>(engine)).Where(v => v.Language == language).GroupBy(v => v.Name).Select(g => g.First())
                .Select(v => new VE_VOICEINFO { szVoiceName = v.Name, szVoiceAge = v.Age, szVoiceType = v.Gender, szVersion = v.Version }).ToList();
            return Fill(list, voices, ref numVoices);
        }

        public NUAN_ERROR GetSpeechDBList(nint engine, string language, string voice, nint speechDbs, ref ushort numSpeechDbs)
        {
            var list = FindVoices(Get<string[]>(engine)).Where(v => v.Language == language && v.Name == voice)
                .Select(v => new VE_SPEECHDBINFO { szVoiceOperatingPoint = v.OperatingPoint, szVersion = v.Version, u16Freq = VE_FREQUENCY.VE_FREQ_22KHZ }).ToList();
            return Fill(list, speechDbs, ref numSpeechDbs);
        }

        public NUAN_ERROR GetDataLocation(nint engine, string dataId, StringBuilder dataFullPath, ref int dataFullPathLength)
        {
            var name = dataId.Replace('/', '_');
            var path = DataFiles(Get<string[]>(engine), "*")
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
            if (path == null)
            {
                return NUAN_ERROR.NUAN_E_NOTFOUND;
            }
            dataFullPathLength = path.Length + 1;
            dataFullPath?.Clear().Append(path);
            return NUAN_ERROR.NUAN_OK;
        }

        public nint Open(nint engine, ref NUAN_ERROR error)
        {
            error = NUAN_ERROR.NUAN_OK;
            return AddHandle(new Voice { Paths = Get<string[]>(engine) });
        }

        public NUAN_ERROR Close(nint voice) => RemoveHandle(voice);

        public NUAN_ERROR SetOutDevice(nint voice, nint userData, fnOutNotify notify)
        {
            var v = Get<Voice>(voice);
            v.UserData = userData;
            v.Notify = notify;
            return NUAN_ERROR.NUAN_OK;
        }

        public NUAN_ERROR SetParam(nint voice, VE_PARAM_SHORT ttsParam)
        {
            var v = Get<Voice>(voice);
            if (ttsParam.eID == VE_PARAMID.VE_PARAM_SPEECHRATE)
            {
                v.Rate = ttsParam.uValue.usValue;
            }
            else if (ttsParam.eID == VE_PARAMID.VE_PARAM_MARKER_MODE)
            {
                v.Marks = ttsParam.uValue.usValue == VE_MARKERMODE.VE_MRK_ON;
            }
            return NUAN_ERROR.NUAN_OK;
        }

        public NUAN_ERROR SetParam(nint voice, VE_PARAM_STRING ttsParam)
        {
            var v = Get<Voice>(voice);
            var file = FindVoices(v.Paths).FirstOrDefault(f => f.Name.Equals(ttsParam.uValue.szStringValue, StringComparison.OrdinalIgnoreCase));
            if (ttsParam.eID != VE_PARAMID.VE_PARAM_VOICE || file == null)
            {
                return NUAN_ERROR.NUAN_E_TTS_VOICENOTFOUND;
            }
            // The language's culture names the espeak voice ("en-US" gives en-us, else en).
            var culture = VE_VOICE_LANGUAGE.Instance.ToNetLanguage(file.Language).ToLowerInvariant();
            var variant = file.Gender == VE_VOICE_GENDER.VE_VOICE_GENDER_FEMALE ? "+f3" : "";
            lock (EspeakLock)
            {
                foreach (var name in new[] { culture, culture.Split('-')[0] })
                {
                    if (name.Length > 0 && espeak_SetVoiceByName(name + variant) == 0)
                    {
                        v.EspeakName = name + variant;
                        return NUAN_ERROR.NUAN_OK;
                    }
                }
            }
            return NUAN_ERROR.NUAN_E_TTS_VOICENOTFOUND;
        }

        /// <summary>
        /// Sends BEGINPROCESS, then for each block of audio OUTBUFREQ, the block with its word marks,
        /// OUTBUFDONE, and at the end ENDPROCESS, or STOP after Stop or a refused block.
        /// </summary>
        public NUAN_ERROR ProcessText2Speech(nint voice, VE_TEXTFORMAT format, nint textBytes, int numTextBytes)
        {
            // The format argument is not read here: every text goes to espeak as plain UTF-8
            // without espeak's markup flag, while the real engine handles the text formats it is
            // given.
            var v = Get<Voice>(voice);
            if (v.EspeakName == null)
            {
                return NUAN_ERROR.NUAN_E_TTS_VOICENOTFOUND;
            }
            var text = Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(textBytes, numTextBytes / 2) + "\0");
            lock (EspeakLock)
            {
                v.Stopped = false;
                Send(v, VE_MSG.VE_MSG_BEGINPROCESS, IntPtr.Zero);
                espeak_SetVoiceByName(v.EspeakName);
                // Rate is in percent of normal; espeak's normal is 175 words a minute.
                espeak_SetParameter(EspeakRate, Math.Clamp(175 * v.Rate / 100, 80, 450), 0);
                _speaking = v;
                espeak_Synth(text, (UIntPtr) text.Length, 0, PosCharacter, 0, CharsUtf8, IntPtr.Zero, IntPtr.Zero);
                _speaking = null;
                Send(v, v.Stopped ? VE_MSG.VE_MSG_STOP : VE_MSG.VE_MSG_ENDPROCESS, IntPtr.Zero);
            }
            return v.Stopped ? NUAN_ERROR.NUAN_E_TTS_USERSTOP : NUAN_ERROR.NUAN_OK;
        }

        public NUAN_ERROR Stop(nint voice)
        {
            Get<Voice>(voice).Stopped = true;
            return NUAN_ERROR.NUAN_OK;
        }

        public bool DeleteFile(string fileLocation) => FileSystemHelpers.DeleteFile(fileLocation);

        public bool DeleteEmptyDirectoryTree(string directoryPath, string rootPath) => FileSystemHelpers.DeleteEmptyDirectoryTree(directoryPath, rootPath);

        // Not called by the engine's code.
        public NUAN_ERROR GetAdditionalProductInfo(ref VE_ADDITIONAL_PRODUCTINFO ttsAdditionalProductInfo) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR GetNtsInfo(nint engine, string language, ref VE_NTSINFO ntsInfo) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR GetClmInfo(nint engine, string language, ref VE_CLMINFO clmInfo) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR AnalyzeText(nint voice, VE_TEXTFORMAT format, nint textBytes, int numTextBytes) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR ProcessText2SpeechStartingAt(nint voice, VE_TEXTFORMAT format, nint textBytes, int numTextBytes, nint taNodes, int taNodesIndex) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR Pause(nint voice) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR Resume(nint voice) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR SetParamList(nint voice, nint ttsParams, ushort numParams) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR GetParam(nint voice, ref VE_PARAM_SHORT ttsParam) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR GetParam(nint voice, ref VE_PARAM_STRING ttsParam) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR GetParamList(nint voice, nint ttsParams, ushort numParams) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;
        public NUAN_ERROR GetLipSyncInfo(nint voice, ushort usPhoneme, ref VE_LIPSYNC ttsLipSync) => NUAN_ERROR.NUAN_E_NOTIMPLEMENTED;

        private static int OnSynth(short* wav, int numSamples, EspeakEvent* events)
        {
            var v = _speaking;
            if (v == null || v.Stopped)
            {
                return 1;
            }
            var marks = new List<VE_MARKINFO>();
            for (var e = events; e != null && e->type != EventListTerminated; e++)
            {
                if (e->type == EventWord && v.Marks)
                {
                    // espeak counts characters from 1; the marks give byte offsets in the UTF-16 text.
                    marks.Add(new VE_MARKINFO
                    {
                        eMrkType = VE_MARKTYPE.VE_MRK_WORD,
                        cntSrcPos = (UIntPtr) ((e->textPosition - 1) * 2),
                        cntSrcTextLen = (UIntPtr) (e->length * 2),
                        cntDestPos = (UIntPtr) e->sample,
                    });
                }
            }
            int total = wav == null ? 0 : numSamples * 2, done = 0;
            if (total == 0 && marks.Count == 0)
            {
                return 0;
            }
            var pOutData = Marshal.AllocHGlobal(Marshal.SizeOf<VE_OUTDATA>());
            try
            {
                do
                {
                    Marshal.StructureToPtr(new VE_OUTDATA(), pOutData, false);
                    if (Send(v, VE_MSG.VE_MSG_OUTBUFREQ, pOutData) != NUAN_ERROR.NUAN_OK)
                    {
                        break;
                    }
                    var outData = Marshal.PtrToStructure<VE_OUTDATA>(pOutData);
                    int bytes = Math.Min(total - done, (int) (uint) outData.cntPcmBufLen);
                    Buffer.MemoryCopy((byte*) wav + done, (void*) outData.pOutPcmBuf, bytes, bytes);
                    int count = Math.Min(marks.Count, (int) (uint) outData.cntMrkListLen / Marshal.SizeOf<VE_MARKINFO>());
                    for (int i = 0; i < count; i++)
                    {
                        Marshal.StructureToPtr(marks[i], outData.pMrkList + i * Marshal.SizeOf<VE_MARKINFO>(), false);
                    }
                    marks.RemoveRange(0, count);
                    done += bytes;
                    outData.cntPcmBufLen = (UIntPtr) bytes;
                    outData.cntMrkListLen = (UIntPtr) (count * Marshal.SizeOf<VE_MARKINFO>());
                    Marshal.StructureToPtr(outData, pOutData, false);
                    if (Send(v, VE_MSG.VE_MSG_OUTBUFDONE, pOutData) != NUAN_ERROR.NUAN_OK)
                    {
                        break;
                    }
                }
                while (done < total || marks.Count > 0);
            }
            finally
            {
                Marshal.FreeHGlobal(pOutData);
            }
            // A refused block stops the synthesis as Stop does.
            if (done < total || marks.Count > 0)
            {
                v.Stopped = true;
            }
            return v.Stopped ? 1 : 0;
        }

        private static NUAN_ERROR Send(Voice v, VE_MSG message, IntPtr param)
        {
            var msg = new VE_CALLBACKMSG { eMessage = message, pParam = param };
            return v.Notify?.Invoke(v.UserData, ref msg) ?? NUAN_ERROR.NUAN_OK;
        }

        private static NUAN_ERROR Fill<T>(List<T> items, nint buffer, ref ushort count)
        {
            if (buffer != 0)
            {
                items = items.Take(count).ToList();
                for (int i = 0; i < items.Count; i++)
                {
                    Marshal.StructureToPtr(items[i], buffer + i * Marshal.SizeOf<T>(), false);
                }
            }
            count = (ushort) items.Count;
            return NUAN_ERROR.NUAN_OK;
        }

        private static IEnumerable<string> DataFiles(string[] paths, string pattern)
        {
            return paths.Where(Directory.Exists).SelectMany(p => Directory.EnumerateFiles(p, pattern, SearchOption.AllDirectories));
        }

        private static IEnumerable<VoiceFile> FindVoices(string[] paths)
        {
            foreach (var file in DataFiles(paths, "*.dat"))
            {
                var parts = Path.GetFileNameWithoutExtension(file).Split('_');
                var language = parts[0].ToUpperInvariant();
                if (parts.Length != 4 || VE_VOICE_LANGUAGE.Instance.ToNetLanguage(language).Length == 0)
                {
                    continue;
                }
                var fields = File.ReadAllLines(file).Select(l => l.Split('=', 2)).Where(f => f.Length == 2).ToDictionary(f => f[0].Trim(), f => f[1].Trim());
                yield return new VoiceFile
                {
                    Language = language,
                    Name = char.ToUpperInvariant(parts[1][0]) + parts[1].Substring(1),
                    OperatingPoint = parts[2],
                    Version = parts[3].Replace('-', '.'),
                    Gender = fields.GetValueOrDefault("Gender", ""),
                    Age = fields.GetValueOrDefault("Age", ""),
                };
            }
        }

        private nint AddHandle(object value)
        {
            lock (_handles)
            {
                _handles[++_nextHandle] = value;
                return _nextHandle;
            }
        }

        private T Get<T>(nint handle)
        {
            lock (_handles)
            {
                return (T) _handles[handle];
            }
        }

        private NUAN_ERROR RemoveHandle(nint handle)
        {
            lock (_handles)
            {
                return _handles.Remove(handle) ? NUAN_ERROR.NUAN_OK : NUAN_ERROR.NUAN_E_INVALIDHANDLE;
            }
        }
    }
}
