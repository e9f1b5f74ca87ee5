/*
 * Markup tag kinds, each with a fixed number. Spoken-text tags follow, each either reusing a
 * markup tag's value or taking a number from 36 up.
 */
namespace PelteMex.Atom;

public enum TextMarkupTagType
{
    /// <summary>
    /// The negative values sit below the real tags, which start at Paragraph = 0; None is the same
    /// value as AnyTag.
    /// </summary>
    AnyTag = -2,
    None = AnyTag,
    BadTag = -1,
    Paragraph = 0,
    Face = 1,
    PointSize = 2,
    Bold = 3,
    Italic = 4,
    Strike = 5,
    Underline = 6,
    Color = 7,
    BkgColor = 8,
    Sound = 9,
    Slot = 10,
    Button = 11,
    Tab = 12,
    VerticalJust = 13,
    SlotButton = 14,
    Code = 15,
    Silence = 16,
    Voice = 17,
    Volume = 18,
    Speed = 19,
    Pitch = 20,
    Emph = 21,
    Spell = 22,
    Context = 23,
    EndVoice = 24,
    EndVolume = 25,
    EndSpeed = 26,
    EndPitch = 27,
    EndContext = 28,
    SpeechStyle = 29,
    SpeechEffect = 30,
    KeyboardKey = 31,
    PageBreak = 32,
    Image = 33,
    ImageRef = 34,
    Atom = 35,
    /// <summary>
    /// Tags of the spoken text: some share their value with the markup tag that writes them.
    /// </summary>
    ImageSound = Sound,
    /// <summary>
    /// These aliases share a value with their markup tag: TTSSilence equals Silence (16).
    /// </summary>
    TTSSilence = Silence,
    TTSTag = Voice,
    TTSSpeechRate = Speed,
    TTSSpeechPitch = Pitch,
    TTSSpeechVolume = Volume,
    TTSSpeechEmphasis = Emph,
    TTSSpell = Spell,
    TTSSpeechContext = Context,
    TTSAudioCue = SpeechEffect,
    /// <summary>
    /// Numbering resumes at 36, just past Atom = 35, so these spoken-text tags stay distinct from
    /// every markup tag.
    /// </summary>
    TextSound = 36,
    TTSOnly = 37,
    TTSSpeechWhisper = 38,
    TTSReset = 39,
    TTSSpellEnd = 40,
    TTSEmphasis = 41,
    TTSDefault = 42,
    TTSWhisper = 43,
    AudioFormattingEnd = 44
}
