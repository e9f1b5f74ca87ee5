using System.Collections.Generic;
using System.Text;

namespace Brevity
{
    /// <summary>
    /// Splits text into entries: words (letters and digits, with inner apostrophes and hyphens)
    /// and single punctuation marks, with optional runs of white space. When that gives more than
    /// the text itself, the whole text comes first, so a single word is a list of one.
    /// </summary>
    public class SimpleParser
    {
        public static SimpleParser Instance { get; } = new SimpleParser();

        public List<string> GetEntryList(string text, bool includeSpaces)
        {
            if (text == null)
                return null;
            var entryList = new List<string>();
            var word = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsLetterOrDigit(c)
                    || (word.Length > 0 && (c == '\'' || c == '-') && i + 1 < text.Length && char.IsLetterOrDigit(text[i + 1])))
                {
                    word.Append(c);
                    i++;
                    continue;
                }
                if (word.Length > 0)
                {
                    entryList.Add(word.ToString());
                    word.Clear();
                }
                if (char.IsWhiteSpace(c))
                {
                    int start = i;
                    while (i < text.Length && char.IsWhiteSpace(text[i]))
                        i++;
                    if (includeSpaces)
                        entryList.Add(text.Substring(start, i - start));
                    continue;
                }
                entryList.Add(c.ToString());
                i++;
            }
            if (word.Length > 0)
                entryList.Add(word.ToString());
            if (entryList.Count != 1 || entryList[0] != text)
                entryList.Insert(0, text);
            return entryList;
        }

        public bool IsWord(string entry)
        {
            if (string.IsNullOrEmpty(entry))
                return false;
            foreach (char c in entry)
            {
                if (char.IsLetterOrDigit(c))
                    return true;
            }
            return false;
        }
    }
}
