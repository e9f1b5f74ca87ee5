/*
 * Declares a void callback that receives a list of RubiconVoiceInfo voices.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.TTS
{
    public delegate void VoiceListRecieved(List<RubiconVoiceInfo> voices);
}
