/*
 * Supplies a sequence of VoicePath entries for voice locations.
 */
using System.Collections.Generic;

namespace Briteza.Tts
{
    public interface ITtsVoicePathProvider
    {
        IEnumerable<VoicePath> GetVoicePaths();    
    }
}
