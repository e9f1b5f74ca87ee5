/*
 * Collects an ordered list of prompt items, each stored as a MyPromptItem tagged with its
 * MyPromptItemType. The Append methods only add to the end, so the list order is the order in
 * which items were appended. The silence and speech-style methods check their arguments first and
 * throw ArgumentException without adding anything when the check fails. Callers read items back
 * through the indexer and Length, and FindItemOfType scans for the next item of a given kind.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.Core
{
    public class MyPromptBuilder
    {
        private List<MyPromptItem> items;

        public MyPromptItem this[int index]
        {
            get
            {
                // Out-of-range indices return null instead of throwing, so callers must check the
                // result.
                if (items == null || index < 0 || index >= items.Count)
                    return null;
                return items[index];
            }
        }

        public int Length
        {
            get
            {
                if (items != null)
                    return items.Count;
                return 0;
            }
        }

        public MyPromptBuilder()
        {
            items = new List<MyPromptItem>();
        }

        /// <summary>
        /// Copies the items from startIdx through endIdx inclusive, so 1 and 3 copy three items.
        /// Indices outside the source's range add null entries, because the source indexer returns
        /// null for them.
        /// </summary>
        public MyPromptBuilder(MyPromptBuilder toCopy, int startIdx, int endIdx)
            : this()
        {
            for (int i = startIdx; i <= endIdx; ++i)
            {
                items.Add(toCopy[i]);
            }
        }

        public void AppendText(string text)
        {
            items.Add(new MyPromptItem(MyPromptItemType.Text, text));
        }

        public void AppendBookmark(string mark)
        {
            items.Add(new MyPromptItem(MyPromptItemType.Bookmark, mark));
        }

        public void AppendPhonemes(string phonemes)
        {
            items.Add(new MyPromptItem(MyPromptItemType.Phonemes, phonemes));
        }

        public void AppendSound(string filename)
        {
            items.Add(new MyPromptItem(MyPromptItemType.SoundFile, filename));
        }

        public void AppendSilence(int msecs)
        {
            if (msecs < 0)
                throw new ArgumentException("Bad argument to MyPromptBuilder.AppendSilence");
            items.Add(new MyPromptItem(MyPromptItemType.Silence, msecs));
        }

        public void AppendSpeechStyle(MyPromptItemType iType, int iVal)
        {
            if (!ValidateSpeechStyle(iType, iVal, null))
                throw new ArgumentException("Bad argument to MyPromptBuilder.AppendSpeechStyle(int)");
            items.Add(new MyPromptItem(iType, iVal));
        }

        /// <summary>
        /// A style that carries no value, such as ResetDefaults or SpellBegin.
        /// </summary>
        public void AppendSpeechStyle(MyPromptItemType iType)
        {
            AppendSpeechStyle(iType, 0);
        }

        public void AppendSpeechStyle(MyPromptItemType iType, string textVal)
        {
            // The int value is 0 here, which lies inside every numeric range, so for this overload
            // only the Voice text check can fail.
            if (!ValidateSpeechStyle(iType, 0, textVal))
                throw new ArgumentException("Bad argument to MyPromptBuilder.AppendSpeechStyle(string)");
            items.Add(new MyPromptItem(iType, textVal));
        }

        public void AppendSpeechEffect(string effect)
        {
            items.Add(new MyPromptItem(MyPromptItemType.SpeechEffect, effect));
        }

        /// <summary>
        /// Only Voice, Volume, Speed and Pitch are checked, and any other type passes. Voice needs
        /// non-empty text, so it always fails through the int overload, which passes null. Volume
        /// must lie in 0..100 and Speed and Pitch in -20..20, so Speed 25 is rejected.
        /// </summary>
        private bool ValidateSpeechStyle(MyPromptItemType iType, int intVal, string textVal)
        {
            switch (iType)
            {
                case MyPromptItemType.Voice:
                    if (textVal == null || textVal.Length == 0)
                        return false;
                    break;
                case MyPromptItemType.Volume:
                    if (intVal < 0 || intVal > 100)
                        return false;
                    break;
                case MyPromptItemType.Speed:
                    if (intVal < -20 || intVal > 20)
                        return false;
                    break;
                case MyPromptItemType.Pitch:
                    if (intVal < -20 || intVal > 20)
                        return false;
                    break;
            }

            return true;
        }

        public void AppendSpeechContext(MPIContextType cType)
        {
            items.Add(new MyPromptItem(MyPromptItemType.Context, ContextTypeToString(cType)));
        }

        /// <summary>
        /// Enum identifiers can't hold a hyphen, so the e-mail member is spelled out by hand. The
        /// member with value 0 becomes an empty string, and every other member uses its enum name.
        /// </summary>
        private string ContextTypeToString(MPIContextType cType)
        {
            if (cType == MPIContextType.E_mail_address)
                return "E-mail_address";

            if ((int)cType == 0)
                return "";

            return cType.ToString();
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Scans linearly from startIdx to the end and returns the first matching index, or -1 when
        /// there is none. Calling again with the last hit plus one walks through every item of that
        /// type.
        /// </summary>
        public int FindItemOfType(int startIdx, MyPromptItemType iType)
        {
            for (int i = startIdx; i < items.Count; ++i)
            {
                if (items[i].ItemType == iType)
                    return i;
            }

            return -1;
        }
    }
}
