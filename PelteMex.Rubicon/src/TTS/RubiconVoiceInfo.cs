/*
 * Wraps a speech engine's voice description in plain strings and builds a composite key from
 * engine id, display name, language, age and gender. The key is built in the six-argument
 * constructor and is what equivalence checks compare, ignoring case. When the instance was built
 * from an engine voice object, equivalence is handed to that object instead.
 */
using System;
using Briteza.Tts;

namespace PelteMex.Rubicon.TTS
{
    public class RubiconVoiceInfo
    {
        /// <summary>
        /// Only the six-argument constructor sets this; the parameterless constructor leaves it
        /// empty, and the property setters never rebuild it.
        /// </summary>
        public string VoiceKey { get; set; }
        public string DisplayName { get; set; }
        public string Gender { get; set; }
        public string Age { get; set; }
        public string LanguageCode { get; set; }
        public string EngineId { get; set; }
        public bool CanUninstall { get; set; }
        public TtsVoiceInfo InternalVoiceInfo { get; private set; }

        private static readonly string Seperator = "@@";

        public RubiconVoiceInfo()
        {
            VoiceKey = string.Empty;
            EngineId = string.Empty;
            DisplayName = string.Empty;
            Gender = string.Empty;
            Age = string.Empty;
            LanguageCode = string.Empty;
            CanUninstall = false;
        }

        /// <summary>
        /// Age and gender are turned into text with ToString before the key is built, so the key
        /// holds that text form.
        /// </summary>
        public RubiconVoiceInfo(TtsVoiceInfo internalVoiceInfo, bool canUninstall)
            : this(internalVoiceInfo.EngineUid, internalVoiceInfo.DisplayName, internalVoiceInfo.Language, internalVoiceInfo.Age.ToString(), internalVoiceInfo.Gender.ToString(), canUninstall)
        {
            InternalVoiceInfo = internalVoiceInfo;
        }

        public RubiconVoiceInfo(string engineId, string displayName, string languageCode, string voiceAge, string voiceGender, bool canUninstall)
        {
            EngineId = engineId;
            DisplayName = displayName;
            Gender = voiceGender;
            Age = voiceAge;
            LanguageCode = languageCode;
            CanUninstall = canUninstall;
            VoiceKey = BuildKey(engineId, displayName, languageCode, voiceAge, voiceGender);
        }

        private string BuildKey(string engineId, string displayName, string languageCode, string age, string gender)
        {
            // Example: engine E, name Anna, language en-US, age Adult and gender Female give
            // E@@Anna@@en-US@@Adult@@Female.
            return engineId + Seperator + displayName + Seperator + languageCode + Seperator + age + Seperator + gender;
        }

        public bool IsEquivalent(TtsVoiceInfo voiceInfo)
        {
            if (InternalVoiceInfo != null)
            {
                return InternalVoiceInfo.IsEquivalent(voiceInfo);
            }
            // With no stored engine object, the incoming voice is wrapped so that both sides are
            // compared by composite key.
            return IsEquivalent(new RubiconVoiceInfo(voiceInfo, false));
        }

        public bool IsEquivalent(RubiconVoiceInfo voiceInfo)
        {
            return VoiceKey.Equals(voiceInfo.VoiceKey, StringComparison.OrdinalIgnoreCase);
        }
    }
}
