using System;
using System.Collections.Generic;
using Brevity;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.LWData
{
    /// <summary>
    /// Purpose: Scalable SpellChecker and suggestion list generator.
    /// </summary>
    public class SpellChecker
    {
        // Data members
        private readonly ILanguageFileProvider _languageFileProvider;
        /// <summary>
        /// Maps a known misspelling to a comma-separated list of corrections, for example "teh" to
        /// "the, tea".
        /// </summary>
        Dictionary<string, string> _misspellingDictionary;

        /// <summary>
        /// Suggestions are sought at edit distance 1 first and then 2, and the search stops at the
        /// first distance that yields any.
        /// </summary>
        const int MaxSuggestionDistance = 2;

        public SpellChecker(ILanguageFileProvider languageFileProvider)
        {
            this._languageFileProvider = languageFileProvider;
            this._misspellingDictionary = new Dictionary<string, string>(100); // The 100 reduces memory overhead
            // Misspellings are loaded here and reloaded by UpdateLanguage when the language
            // changes.
            this.LoadMisspellings();
        }

        public void UpdateLanguage()
        {
            this.LoadMisspellings();
        }

        public void Close()
        {
            // After Close, CheckWordAndSuggest throws on any word that fails CheckWord, because
            // the dictionary is gone.
            this._misspellingDictionary = null;
        }
        #region public methods
        /// <summary>
        /// Returns true for null, empty, numeric or symbol-bearing words, so only real words can be
        /// reported as misspelled.
        /// </summary>
        public bool CheckWord(LemmaBoss lemmaBoss, string word)
        {
            if (word == null)
                return true;

            Char[] trimChars = { ' ', '-', '\'' };
            // Leading and trailing spaces, dashes and apostrophes are dropped, so "'hello-" is
            // checked as "hello".
            word = word.Trim(trimChars);

            if (string.IsNullOrEmpty(word))
                return true;

            if (lemmaBoss.IsKnownWord(word)) // This is first since is will <99.999% of the time. Should be <0.1% of DWL words will make it to the next test.
                return true;

            if (this.IsNotReallyAWord(word))
                return true;

            // A word capitalised only at sentence start, such as "Dog", is accepted when "dog" is
            // known.
            if (Char.IsUpper(word[0]) && lemmaBoss.IsKnownWord(word.ToLower()))
                return true;

            if (word.Contains("-"))
            {
                // Each dash-separated part must pass on its own, so "well-known" passes only if
                // both "well" and "known" do. Empty parts from "a--b" are skipped.
                string[] wordParts = word.Split('-');

                foreach (string wordPart in wordParts)
                {
                    string thisWordPart = wordPart.Trim();

                    if (thisWordPart != null && thisWordPart.Length > 0)
                        if (CheckWord(lemmaBoss, thisWordPart) == false)
                            return false;
                } // End of foreach loop.

                return true;
            } // End of if it contains a dash.
            else if (word.Contains("'"))
            {
                // Only the text before the first apostrophe is checked, so "dog's" passes when
                // "dog" is known.
                string[] wordParts = word.Split('\'');

                return CheckWord(lemmaBoss, wordParts[0]);
            }

            return false;
        } // End of CheckWord method.

        private bool IsNotReallyAWord(string word)
        {
            for (int i = 0; i < word.Length; i++)
            {
                // A single digit or non-word character anywhere makes the whole token count as not
                // a word, so "abc1" is accepted as spelled right.
                if (Char.IsDigit(word[i]) || !LWDataManager.IsWordCharacter(word[i]))
                    return true;
            } // End of for loop.

            return false;
        } // End of IsNotReallyAWord method.

        /// <summary>
        /// Returns true with a null list when the word is fine. Otherwise it returns false, and the
        /// list may still be null if nothing is found.
        /// </summary>
        public bool CheckWordAndSuggest(LemmaBoss lemmaBoss, string word, out List<string> suggestionList)
        {
            if (CheckWord(lemmaBoss, word))
            {
                suggestionList = null;
                return true;
            }

            // Only whitespace is trimmed here, not the dashes and apostrophes CheckWord removes,
            // so lookups use the word as typed.
            word = word.Trim();

            // Check to see if this is a known mispelling first.
            string good;

            if (this._misspellingDictionary.TryGetValue(word, out good))
            {
                if (good != null)
                {
                    string[] wordParts = good.Split(',');

                    suggestionList = new List<string>(wordParts.Length);

                    for (int i = 0; i < wordParts.Length; i++)
                        suggestionList.Add(wordParts[i].Trim());

                    return false;
                }
            } // End of if we know it.

            // For each distance, the word is tried as typed and then in lower case. The lower-case
            // pass runs only when the first letter is upper case.
            for (int distance = 1; distance <= MaxSuggestionDistance; distance++)
            {
                // Try for a normal suggestion.
                for (int preserveUpperCaseFirstLetter = 0; preserveUpperCaseFirstLetter < 2; preserveUpperCaseFirstLetter++)
                {
                    string trimmedWord = word;

                    if (preserveUpperCaseFirstLetter == 1)
                    {
                        if (Char.IsUpper(word[0]) == false)
                            break;
                        trimmedWord = word.ToLower();
                    }

                    suggestionList = null;

                    // Inflected neighbours are appended after base-word neighbours without
                    // duplicates, so base forms are listed first.
                    suggestionList = lemmaBoss.GetWordListFromNeighbors(trimmedWord, distance);

                    List<string> inflectedList = lemmaBoss.GetInflectedWordListFromNeighbors(trimmedWord, distance);

                    if (inflectedList.Count > 0)
                    {
                        foreach (string inflectedWord in inflectedList)
                        {
                            if (suggestionList.Contains(inflectedWord) == false)
                                suggestionList.Add(inflectedWord);
                        }
                    }

                    if (suggestionList.Count > 0)
                    {
                        return false;
                    }
                } // End of for each preserveUpperCaseFirstLetter setting.
            } // End of for each distance level.

            suggestionList = null;

            return false;
        } // End of CheckWordAndSuggest method.
        #endregion public methods

        #region private methods

        private void LoadMisspellings()
        {
        } // End of LoadMisspellings method.
        #endregion private methods
    } // End of SpellChecker class definition.
}
