/*
 * Parses inline markup tags written as "{:name...}" into tag objects, and splits text around them.
 * Parse reads one tag at a given index: a name looked up in TagNames, an optional "=value" right
 * after it, then space-separated attributes up to the closing brace. FindTag scans for the first
 * tag of a wanted type, stepping over "{{" pairs. ParseOne, ConsumeUpToTag, HasTag and SkipPastTag
 * build on these two, and the consuming ones shorten the caller's string through a ref parameter.
 * The typed accessors convert StringValue or an attribute each time they are read, passing a
 * fallback such as 0, -1 or None.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// One markup tag of the text: "{:name}", "{:name=value}" or "{:name attr=value ...}", values
    /// plain or quoted with ' or " (a quote inside written \'). "{{" is a literal brace, not a tag.
    /// </summary>
    public class TextMarkupTag
    {
        /// <summary>
        /// Keys are compared ignoring case, so "B" finds Bold and "slotbutton" finds SlotButton;
        /// Parse turns any name missing here into BadTag.
        /// </summary>
        private static readonly Dictionary<string, TextMarkupTagType> TagNames =
            new Dictionary<string, TextMarkupTagType>(StringComparer.OrdinalIgnoreCase)
            {
                { "p", TextMarkupTagType.Paragraph }, { "face", TextMarkupTagType.Face },
                { "size", TextMarkupTagType.PointSize }, { "b", TextMarkupTagType.Bold },
                { "i", TextMarkupTagType.Italic }, { "s", TextMarkupTagType.Strike },
                { "u", TextMarkupTagType.Underline }, { "color", TextMarkupTagType.Color },
                { "bkgcolor", TextMarkupTagType.BkgColor }, { "sound", TextMarkupTagType.Sound },
                { "slot", TextMarkupTagType.Slot }, { "button", TextMarkupTagType.Button },
                { "tab", TextMarkupTagType.Tab }, { "vjust", TextMarkupTagType.VerticalJust },
                { "slotButton", TextMarkupTagType.SlotButton }, { "code", TextMarkupTagType.Code },
                { "silence", TextMarkupTagType.Silence }, { "voice", TextMarkupTagType.Voice },
                { "volume", TextMarkupTagType.Volume }, { "speed", TextMarkupTagType.Speed },
                { "pitch", TextMarkupTagType.Pitch }, { "emph", TextMarkupTagType.Emph },
                { "spell", TextMarkupTagType.Spell }, { "context", TextMarkupTagType.Context },
                { "endvoice", TextMarkupTagType.EndVoice }, { "endvolume", TextMarkupTagType.EndVolume },
                { "endspeed", TextMarkupTagType.EndSpeed }, { "endpitch", TextMarkupTagType.EndPitch },
                { "endcontext", TextMarkupTagType.EndContext }, { "speechStyle", TextMarkupTagType.SpeechStyle },
                { "speechEffect", TextMarkupTagType.SpeechEffect }, { "keyboardKey", TextMarkupTagType.KeyboardKey },
                { "pb", TextMarkupTagType.PageBreak }, { "image", TextMarkupTagType.Image },
                { "imageref", TextMarkupTagType.ImageRef }, { "atom", TextMarkupTagType.Atom },
                { "textsound", TextMarkupTagType.TextSound }, { "ttsonly", TextMarkupTagType.TTSOnly },
                { "whisper", TextMarkupTagType.TTSSpeechWhisper }, { "reset", TextMarkupTagType.TTSReset },
                { "endspell", TextMarkupTagType.TTSSpellEnd },
            };

        /// <summary>
        /// Keys ignore case too. An attribute written without "=" is stored with a null value, and
        /// a repeated attribute keeps the value seen last, because the indexer overwrites it.
        /// </summary>
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public TextMarkupTagType TagType { get; private set; }

        /// <summary>
        /// The tag's name, e.g. "button" for {:button label='x'}.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The value after "name=", or null.
        /// </summary>
        public string StringValue { get; private set; }

        /// <summary>
        /// Converted on every read rather than stored; 0 is passed to Int as the fallback.
        /// </summary>
        public int IntValue => StringValue.Int(0);

        public float FloatValue => StringValue.Float(0f);

        /// <summary>
        /// A bare tag such as {:b} is on; "0", "off" and "false" are off.
        /// </summary>
        public bool BoolValue => StringValue == null ||
            !(StringValue == "0" || StringValue.Equals("off", StringComparison.OrdinalIgnoreCase) || StringValue.Equals("false", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// None is passed as the fallback when StringValue does not convert.
        /// </summary>
        public MPIContextType MPIContextValue => TextConverter.Enum(StringValue, MPIContextType.None);

        /// <summary>
        /// The slot name of a slot tag ({:slot='name' value='x'}); its value is StringValue.
        /// </summary>
        public string SlotName { get; private set; }

        /// <summary>
        /// The paragraph format a {:p} tag gives; values it does not name are NotSet or -1.
        /// </summary>
        public ParaFormatting ParaFormatValue
        {
            get
            {
                // The constructor takes line lead, paragraph lead, justification and indent in
                // that order, each read from its own attribute of the tag.
                var format = new ParaFormatting(Attribute("linelead").Float(-1), Attribute("paralead").Float(-1),
                    TextConverter.Enum(Attribute("just"), HorizontalJust.NotSet), Attribute("indent").Float(-1));
                string bullet = Attribute("bullet");
                if (bullet != null)
                {
                    // The bullet attribute is taken as a numeric character code, not as the
                    // character itself: bullet=65 gives 'A'. 0 is passed to Int as the fallback.
                    format.BulletChar = (char)bullet.Int(0);
                }
                return format;
            }
        }

        public string Attribute(string name)
        {
            string value;
            // Returns null both for a missing attribute and for one written without "=", so
            // callers cannot tell these apart.
            return _attributes.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Reads the tag at the start of text and removes it from text (null once nothing is
        /// left). Returns null when text does not start with a tag.
        /// </summary>
        public static TextMarkupTag ParseOne(ref string text)
        {
            int end;
            // Parses only at index 0 and does no scanning, so text with leading plain text gives
            // null and stays unchanged.
            TextMarkupTag tag = Parse(text, 0, out end);
            if (tag != null)
            {
                // end is the index just past '}'. When the tag ends the string, text becomes null
                // rather than "".
                text = end >= text.Length ? null : text.Substring(end);
            }
            return tag;
        }

        /// <summary>
        /// Removes and returns the text before the first tag of the given type (before any tag
        /// when anyTag is set or the type is AnyTag). Text keeps the rest from that tag on, or is
        /// null when there is no such tag.
        /// </summary>
        public static string ConsumeUpToTag(TextMarkupTagType type, bool anyTag, ref string text)
        {
            if (text == null)
            {
                return null;
            }

            int idx = FindTag(text, type, anyTag);
            if (idx < 0)
            {
                // No matching tag: all the text is returned and text is set to null, which ends a
                // caller's loop because the next call returns null.
                string all = text;
                text = null;
                return all;
            }

            // For "ab{:b}cd" and Bold, idx is 2: "ab" is returned and text becomes "{:b}cd". The
            // tag stays in text, and ParseOne removes it.
            string before = text.Substring(0, idx);
            text = text.Substring(idx);
            return before;
        }

        public static bool HasTag(string text, TextMarkupTagType type)
        {
            // Null text counts as having no tag.
            return text != null && FindTag(text, type, false) >= 0;
        }

        /// <summary>
        /// The text after its first tag.
        /// </summary>
        public static string SkipPastTag(string text)
        {
            // Unlike HasTag, there is no null check here; FindTag reads text.Length.
            int idx = FindTag(text, TextMarkupTagType.AnyTag, true);
            if (idx < 0)
            {
                return text;
            }

            int end;
            // Parses again at the found index only to learn where the tag ends. For "x{:b}y", idx
            // is 1 and end is 5, so "y" is returned.
            Parse(text, idx, out end);
            return text.Substring(end);
        }

        /// <summary>
        /// Literal text from markup: "{{" back to "{".
        /// </summary>
        public static string Unescape(string text)
        {
            // Only doubled braces are replaced; null passes through as null.
            return text?.Replace("{{", "{");
        }

        private static int FindTag(string text, TextMarkupTagType type, bool anyTag)
        {
            // Stops one short of the end because a tag needs at least "{:", which also keeps
            // text[i + 1] in range.
            for (int i = 0; i < text.Length - 1; i++)
            {
                if (text[i] != '{')
                {
                    continue;
                }

                if (text[i + 1] == '{')
                {
                    // Skipping both braces stops the second from starting a tag, so "{{:b}" is
                    // literal text, not Bold.
                    i++;
                    continue;
                }

                int end;
                // A '{' that does not parse, such as "{x" or a tag with no closing brace, is
                // passed over and the scan goes on.
                TextMarkupTag tag = Parse(text, i, out end);
                // When anyTag is set or the type is AnyTag, every tag that parses counts, BadTag
                // ones included.
                if (tag != null && (anyTag || type == TextMarkupTagType.AnyTag || tag.TagType == type))
                {
                    return i;
                }
            }

            return -1;
        }

        private static TextMarkupTag Parse(string text, int start, out int end)
        {
            // end stays at start whenever null is returned.
            end = start;
            if (text == null || start + 1 >= text.Length || text[start] != '{' || text[start + 1] != ':')
            {
                return null;
            }

            var tag = new TextMarkupTag();
            int i = start + 2;
            // The name may be empty: "{:}" gives Name "" and type BadTag.
            string name = ReadWord(text, ref i);
            tag.Name = name;
            TextMarkupTagType type;
            tag.TagType = TagNames.TryGetValue(name, out type) ? type : TextMarkupTagType.BadTag;

            // The value must follow the name with no space between them; "{:size =3}" instead
            // stores an attribute with an empty name and value "3".
            if (i < text.Length && text[i] == '=')
            {
                i++;
                tag.StringValue = ReadValue(text, ref i);
            }

            while (i < text.Length && text[i] != '}')
            {
                // Spaces only separate attributes.
                if (text[i] == ' ')
                {
                    i++;
                    continue;
                }

                string attr = ReadWord(text, ref i);
                string value = null;
                if (i < text.Length && text[i] == '=')
                {
                    i++;
                    value = ReadValue(text, ref i);
                }
                else if (attr.Length == 0)
                {
                    // A character that is neither a word character nor '=', such as '!', is
                    // skipped one at a time so the loop always advances.
                    i++;
                    continue;
                }
                tag._attributes[attr] = value;
            }

            // Text ran out before '}', so there is no tag at all.
            if (i >= text.Length)
            {
                return null;
            }

            end = i + 1;

            if (tag.TagType == TextMarkupTagType.Slot)
            {
                // For a slot tag, "=value" is the slot name and the value attribute is the value:
                // {:slot='n' value='x'} gives SlotName "n" and StringValue "x".
                tag.SlotName = tag.StringValue;
                tag.StringValue = tag.Attribute("value");
            }
            else if (tag.TagType == TextMarkupTagType.SlotButton)
            {
                // A slotButton takes both parts from attributes and drops any "=value".
                tag.SlotName = tag.Attribute("slot");
                tag.StringValue = tag.Attribute("value");
            }
            else if (tag.StringValue == null && tag.TagType == TextMarkupTagType.Button)
            {
                // A button with no "=value" uses its label attribute, so {:button label='x'} has
                // StringValue "x".
                tag.StringValue = tag.Attribute("label");
            }

            return tag;
        }

        private static string ReadWord(string text, ref int i)
        {
            int s = i;
            // Names are runs of letters, digits, '_' and '-'; they may be empty.
            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '-'))
            {
                i++;
            }
            return text.Substring(s, i - s);
        }

        private static string ReadValue(string text, ref int i)
        {
            if (i < text.Length && (text[i] == '\'' || text[i] == '"'))
            {
                char quote = text[i++];
                var sb = new System.Text.StringBuilder();
                while (i < text.Length && text[i] != quote)
                {
                    // A backslash right before the same quote is dropped and the quote is kept. A
                    // backslash before anything else stays in the value.
                    if (text[i] == '\\' && i + 1 < text.Length && text[i + 1] == quote)
                    {
                        i++;
                    }
                    sb.Append(text[i++]);
                }
                // Skips the closing quote. If the string ended without one, i passes Length, and
                // Parse then returns null.
                i++;
                return sb.ToString();
            }

            int s = i;
            // An unquoted value ends at a space or '}' and can be empty, as in "{:size=}".
            while (i < text.Length && text[i] != ' ' && text[i] != '}')
            {
                i++;
            }
            return text.Substring(s, i - s);
        }
    }
}
