/*
 * Holds the options for drawing symbols alongside text: height, location, equal widths, which
 * words to symbolate, and an optional word list. Instances start from fixed defaults or from an
 * IAtomSymbolatable. Static helpers turn a word list into a pipe-joined string or into an
 * independent copy.
 */
using PelteMex.LWData;
using System;

namespace PelteMex.Interfaces
{
    public class SymbolateProperties
    {
        public static int DefaultSymbolateHeight = 35;
        public static int MinSymbolHeight = 10;
        public static int MaxSymbolHeight = 200;

        public int Height { get; set; }

        public SymbolateLocation Location { get; set; }

        public bool SymsAllSameWidth { get; set; }

        public SymbolateWordType SymbolateWhat { get; set; }

        public System.Collections.Generic.List<string> WordList { get; set; }

        public SymbolateProperties()
            {
            Height = DefaultSymbolateHeight;
            Location = SymbolateLocation.OnBottom;
            SymsAllSameWidth = false;
            SymbolateWhat = SymbolateWordType.All;
            WordList = null;
            }

        /// <summary>
        /// WordList takes the atom's list reference itself. Use CopySymbolateWords for a separate
        /// list.
        /// </summary>
        public SymbolateProperties(IAtomSymbolatable atom)
            {
            Height = atom.SymbolateHgt;
            Location = atom.SymbolateLoc;
            SymsAllSameWidth = atom.SymbolateAllSameWidth;
            SymbolateWhat = atom.SymbolateWhat;
            WordList = atom.SymbolateWords;
            }

        /// <summary>
        /// Joins with '|', e.g. ["cat", "dog"] gives "cat|dog". A null or empty list gives an empty
        /// string.
        /// </summary>
        public static string SymbolateWordsString(System.Collections.Generic.List<string> words)
            {
            string result = "";
            if (words == null)
                return result;

            foreach (string w in words)
                {
                if (result.Length > 0)
                    result += "|";

                result += w;
                }
            return result;
            }

        public static System.Collections.Generic.List<string> CopySymbolateWords(System.Collections.Generic.List<string> words)
            {
            // Null stays null, so a missing list is not turned into an empty one.
            if (words == null)
                return null;

            var copyList = new System.Collections.Generic.List<string>(words.Count);
            foreach (string w in words)
                copyList.Add(w);

            return copyList;
            }
        }
    }
