/*
 * Native text-to-speech calls run on a dedicated worker, so Speak does not block on synthesis.
 * Each queued text is encoded as UTF-16, pinned, and passed with its byte length. Audio and
 * markers come back through the voice's registered output callback.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Briteza.Tts.Nuance.Interop;

namespace Briteza.Tts.Nuance
{
  public abstract partial class NuanceEngine
  {
    public partial class NuanceVoice
    {
      private class NuanceSynthesisThread : TtsThread<NuanceSynthesisThread.Op>
      {
        private readonly IntPtr _voice;
        private readonly INativeMethods _nativeMethods;
  
        public NuanceSynthesisThread(
          IntPtr voice,
          INativeMethods nativeMethods,
          ITtsThreadFactory threadFactory)
        : base(threadFactory)
        {
          _voice = voice;
          _nativeMethods = nativeMethods;
        }
  
        public void Synthesize(string text)
        {
          TryOp(Op.Synthesize, text);
        }
  
        protected override void PerformOp(Op op, object param)
        {
          if (op == Op.Synthesize)
          {
            VE_TEXTFORMAT ef = VE_TEXTFORMAT.VE_NORM_TEXT;
            // UTF-16 encoding is why marker source positions are halved in OnNuanceOutNotify.
            byte[] textData = Encoding.Unicode.GetBytes((string) param);
            int textDataSize = textData.Length;
            // Pinning keeps the array at a fixed address while native code reads it; it is
            // released after the call returns.
            GCHandle pin = GCHandle.Alloc(textData, GCHandleType.Pinned);
      
            _nativeMethods.ProcessText2Speech(_voice, ef, pin.AddrOfPinnedObject(), textDataSize);
      
            pin.Free();
          }
        }

        public enum Op
        {
          Synthesize
        }
      }
    }
  }
}
