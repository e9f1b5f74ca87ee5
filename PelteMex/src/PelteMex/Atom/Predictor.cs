using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ProjectSys;
using PelteMex.LWData;
using PelteMex.Prediction;
using System.Linq;
using Brevity;

namespace PelteMex.Atom
{
    /// <summary>
    /// Class that empowers predictor buttons.
    /// </summary>
    public class Predictor : IDisposable
    {
        /// <summary>
        /// Amount of wiggle allowed in Y direction to assign to the same row.
        /// Needs to be >= 3 to cope with varying-sized predictions
        /// </summary>
        private const int ButtonGraceY = 3;
        /// <summary>
        /// Maximum phrase length, in words.
        /// </summary>
        private const int MaxPhraseWords = 4;

        private List<Button> _predictionButtonList;
        private List<Button> _phrasePredictionButtonList;
        private List<List<Button>> _phraseTagGroupingList;
        private Dictionary<string, int> _previousPredictionDictionary;
        private Dictionary<string, int> _previousPhrasePredictionDictionary;
        private bool _predictionSuspended;
        private string _lastContext;
        private IPredictionService _predictionEngine;

        /// <summary>
        /// Gets or Sets the boolean flag that indicates if predictions will be made.
        /// </summary>
        public bool DoPrediction { get; set; }

        /// <summary>
        /// Fixed on, so every word prediction looks up a symbol as well.
        /// </summary>
        private static bool DoSymbolPrediction
        {
            get { return true; }
        }
        /// <summary>
        /// Fixed off, so the once-only filtering and the previous-prediction dictionaries are
        /// bypassed.
        /// </summary>
        private static bool PredictOnlyOnce
        {
            get { return false; }
        }

        /// <summary>
        /// Create a predictor.
        /// </summary>
        public Predictor()
        {
            this.PredictionEngine = LWDataManager.Predictor;

            _predictionButtonList = new List<Button>();
            _phrasePredictionButtonList = new List<Button>();
            _previousPredictionDictionary = new Dictionary<string, int>();
            _previousPhrasePredictionDictionary = new Dictionary<string, int>();
            _phraseTagGroupingList = new List<List<Button>>();
            _predictionSuspended = false;
            _lastContext = "";
        }

        /// <summary>
        /// Gets or sets the service used to make predictions.
        /// </summary>
        public IPredictionService PredictionEngine
        {
            get { return _predictionEngine; }
            set
            {
                // Detach from the old engine first so it holds no reference to this predictor
                // after replacement or disposal.
                if (_predictionEngine != null)
                {
                    _predictionEngine.OnSimpleValidation -= new SimpleValidationDelegate(ValidatePredictOnlyOnce);
                }
                _predictionEngine = value;
                if (_predictionEngine != null && PredictOnlyOnce)
                {
                    _predictionEngine.OnSimpleValidation += new SimpleValidationDelegate(ValidatePredictOnlyOnce);
                }
            }
        }

        /// <summary>
        /// Dispose pattern Public Dispose method.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Predictor()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose pattern protected Dispose method.
        /// </summary>
        /// <param name="disposing">True if releasing managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Setting the engine to null removes the validation handler; this runs from both
            // Dispose and the finalizer.
            this.PredictionEngine = null;
        }

        /// <summary>
        /// When the OnSimpleValidation event fires,
        /// we can very quickly check the word prediction from the dictionary.
        /// If that word prediction already appeared recently, we return quickly.
        /// </summary>
        public bool ValidatePredictOnlyOnce(string lowerWord)
        {
            // return true to accept this prediction.
            // In our case, if this word is NOT already in the previous_predictionDictionary, then we accept it.
            return !_previousPredictionDictionary.ContainsKey(lowerWord);
        }

        /// <summary>Find all the predictor buttons.</summary>
        public void FindButtons(MainWindow mainW)
        {
            // Lists are rebuilt from scratch so buttons that are gone or hidden drop out.
            _predictionButtonList.Clear();
            _phrasePredictionButtonList.Clear();
            _phraseTagGroupingList.Clear();
            RecurForButtons(mainW);
            // Grouping has to follow the search, as it reads the phrase button list the search
            // fills.
            BuildPhraseTagGrouping();
        }

        /// <summary>Group phrases with matching tagsets.</summary>
        private void BuildPhraseTagGrouping()
        {
            if (_phrasePredictionButtonList == null || _phrasePredictionButtonList.Count == 0)
            {
                return;
            }

            foreach (Button button in _phrasePredictionButtonList)
            {
                List<Button> group = FindPhraseTagGroup(button);
                if (group != null)
                {
                    // Buttons whose tag sets match join one group; the first member serves as that
                    // group's key.
                    group.Add(button);
                }
                else
                {
                    AddPhraseTagGroup(button);
                }
            }
        }

        /// <summary>Add the button to the internal list associating buttons with matching tag sets.</summary>
        private void AddPhraseTagGroup(Button button)
        {
            List<Button> buttonList = new List<Button>(1);
            buttonList.Add(button);
            _phraseTagGroupingList.Add(buttonList);
        }

        private List<Button> FindPhraseTagGroup(Button button)
        {
            foreach (List<Button> group in _phraseTagGroupingList)
            {
                if (group.Count > 0 && this.SameTags(button, group[0]))
                {
                    return group;
                }
            }
            return null;
        }

        private bool SameTags(Button button1, Button button2)
        {
            if (button1.PredictionTags == null || button2.PredictionTags == null)
            {
                // Two null tag sets match each other, but a null set never matches a non-null one.
                return (object)button1.PredictionTags == (object)button2.PredictionTags;
            }
            // With equal counts, every tag of the first must be in the second; duplicate tags can
            // make unequal sets compare equal.
            if (button1.PredictionTags.Count != button2.PredictionTags.Count)
            {
                return false;
            }

            foreach (string tag1 in button1.PredictionTags)
            {
                bool tagFound = false;
                foreach (string tag2 in button2.PredictionTags)
                {
                    if (tag1 == tag2)
                    {
                        tagFound = true;
                        break;
                    }
                }
                if (!tagFound)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recursive function to find all the currently instanced, visible and enabled
        /// word predictor Button atoms.
        /// </summary>
        private void RecurForButtons(Atom atom)
        {
            // A hidden or disabled atom hides its whole subtree, so nothing beneath it is
            // searched.
            if (atom.Enabled == false || atom.Visible == false)
            {
                // Don't bother looking at non-visible or non-enabled buttons.
                return;
            }

            Button asButton = atom as Button;
            if (asButton != null)
            {
                if (asButton.ButtonType == ButtonType.WordPredictor)
                {
                    AddToPredictors(asButton);
                }
                // Don't recurse into buttons other than group buttons.
                if (asButton.ButtonType != ButtonType.Group)
                {
                    return;
                }
            }

            // Assumes an atom with children is an AtomOpen; the cast throws otherwise.
            if (atom.HasChildren)
            {
                ReadOnlyCollection<Atom> children = ((AtomOpen)atom).Children;
                for (int i = 0; i < children.Count; i++)
                {
                    RecurForButtons(children[i]);
                }
            }
        }

        /// <summary>
        /// Adds button to the predictor list, sorted by position.
        /// </summary>
        private void AddToPredictors(Button newButton)
        {
            int i = 0;
            bool found = false;

            // Insertion sort keeps the list in reading order: rows top to bottom, then left to
            // right.
            for (int prev_i = 0; prev_i < _predictionButtonList.Count; prev_i++)
            {
                if (CompareButtonRects(newButton.BoundingBox, _predictionButtonList[prev_i].BoundingBox) < 0)
                {
                    _predictionButtonList.Insert(i, newButton);
                    found = true;
                    break;
                }
                else
                {
                    i++;
                }
            }

            if (found == false)
            {
                _predictionButtonList.Add(newButton);
            }
        }
        private void AddToPhrasePredictors(Button newButton)
        {
            int i = 0;
            bool found = false;

            for (int prev_i = 0; prev_i < _phrasePredictionButtonList.Count; prev_i++)
            {
                if (CompareButtonRects(newButton.BoundingBox, _phrasePredictionButtonList[prev_i].BoundingBox) < 0)
                {
                    _phrasePredictionButtonList.Insert(i, newButton);
                    found = true;
                    break;
                }
            }
            if (found == false)
            {
                _phrasePredictionButtonList.Add(newButton);
            }
        }

        /// <summary>
        /// Returns a negative value if r1 is "less than" r2 (IE r1 occurs before r2 according to the sorting going left to right down a page,
        /// 0 if they are the same position, and a positive value if r1 is "greater than" r2.
        /// </summary>
        private static int CompareButtonRects(Rectangle r1, Rectangle r2)
        {
            // Rows within 3 pixels of each other count as the same row: Y of 100 and 103 compare
            // by X only, 100 and 104 by Y.
            int diffY = r1.Y - r2.Y;

            if (diffY < 0 && diffY < -ButtonGraceY)
            {
                // r1 is less than r2 because r1's Y value is above r2's Y value
                return -1;
            }
            if (diffY > ButtonGraceY)
            {
                // r1 is greater than r2 because r1's Y value is more than a tiny bit below r2's Y value
                return 1;
            }
            // r1 and r2 are considered on the same visible row.
            return r1.X - r2.X;
        }

        /// <summary>
        /// Clears the words and phrases stored in the predictors.
        /// </summary>
        public void ClearPrevious()
        {
            if (_previousPredictionDictionary != null)
            {
                _previousPredictionDictionary.Clear();
            }
            if (_previousPhrasePredictionDictionary != null)
            {
                _previousPhrasePredictionDictionary.Clear();
            }
        }
        /// <summary>
        /// Clear the words stored in the predictors, but not the phrases.
        /// </summary>
        private void ClearPreviousWords()
        {
            if (_previousPredictionDictionary != null)
            {
                _previousPredictionDictionary.Clear();
            }
        }

        /// <summary>
        /// Makes the predictions
        /// </summary>
        /// <param name="originalContext">Context to use for the predictions</param>
        /// <param name="mediaManager">Media cache used to find symbols for the predictions</param>
        public async Task Predict(string originalContext, MpsMediaCacheManager mediaManager)
        {
            if (DoPrediction == false
                || _predictionSuspended == true
                || ((_predictionButtonList == null || _predictionButtonList.Count == 0)
                && (_phrasePredictionButtonList == null || _phrasePredictionButtonList.Count == 0)))
            {
                ClearAllPredictors();
                return;
            }
            // Lower-case context is used for comparisons and history, while the engine receives
            // the original text.
            string context = originalContext.ToLower();

            if (_predictionButtonList != null && _predictionButtonList.Count > 0)
            {
                if (PredictOnlyOnce)
                {
                    if (IsDifferentContext(context))
                    {
                        if (IsDifferentPhraseContext(context))
                        {
                            ClearPrevious();
                        }
                        else
                        {
                            ClearPreviousWords();
                        }
                    }
                    _lastContext = context;
                }

                // If the engine is null this awaits a null task and throws.
                List<string> predictionList = await this.PredictionEngine?.GetPredictionListAsync(originalContext);

                int nPredictions = 0;
                int idx = -1;
                // Buttons are filled in reading order until the engine runs out of suggestions.
                for (int i = 0; i < _predictionButtonList.Count; i++)
                {
                    string label;
                    if (GetNextPrediction(predictionList, context, ref nPredictions, out label))
                    {
                        SymbolReference symbolRef = null;
                        if (DoSymbolPrediction)
                        {
                            symbolRef = LWDataManager.GetBestSymbolRef(label, mediaManager);
                        }
                        _predictionButtonList[i].SetContent(symbolRef, label);
                    }
                    else
                    {
                        idx = i;
                        break;
                    }
                }
                // Any buttons left are filled from the word dictionary using the last word typed.
                if (idx >= 0)
                {
                    List<Parteme> matchingPartemeList = null;
                    int nMatchingParteme = -1;

                    string fullStem = originalContext;

                    if (!String.IsNullOrEmpty(originalContext))
                    {
                        char[] delimiters = { ' ', '\t' };
                        int value = originalContext.LastIndexOfAny(delimiters);

                        if (value < 0)
                        {
                            fullStem = originalContext;
                        }
                        else
                        {
                            fullStem = originalContext.Substring(value + 1);
                        }

                        matchingPartemeList = GetMatchingPartemeList(fullStem);

                        if (matchingPartemeList.Count > 0)
                        {
                            nMatchingParteme = 0;
                        }
                    }

                    for (int i = idx; i < _predictionButtonList.Count; i++)
                    {
                        // With no stem or no matches, the remaining buttons are blanked.
                        if (nMatchingParteme < 0 || nMatchingParteme >= matchingPartemeList.Count)
                        {
                            _predictionButtonList[i].SetContent(null, null);
                        }
                        else
                        {
                            string label = matchingPartemeList[nMatchingParteme++].Lemma;

                            // Keep what the user typed: stem "Wh" with lemma "why" becomes "Why".
                            if (!String.IsNullOrEmpty(fullStem) && !label.StartsWith(fullStem))
                            {
                                label = fullStem + label.Substring(fullStem.Length);
                            }

                            bool reuse = false;
                            // A label already on an earlier button is skipped; i is stepped back
                            // so the same button takes the next lemma.
                            for (int j = 0; j < i; j++)
                            {
                                if (_predictionButtonList[j].Text == label)
                                {
                                    reuse = true;
                                    break;
                                }
                            }
                            if (reuse)
                            {
                                i--;
                            }
                            else
                            {
                                if (PredictOnlyOnce)
                                {
                                    _previousPredictionDictionary.Add(label.ToLower(), 0);
                                }

                                SymbolReference symbolRef = null;
                                if (DoSymbolPrediction)
                                {
                                    symbolRef = LWDataManager.GetBestSymbolRef(label, mediaManager);
                                }
                                _predictionButtonList[i].SetContent(symbolRef, label);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clear prediction buttons.
        /// </summary>
        private void ClearAllPredictors()
        {
            if (_predictionButtonList != null)
            {
                for (int i = 0; i < _predictionButtonList.Count; i++)
                {
                    _predictionButtonList[i].SetContent(null, null);
                }
            }
            if (_phrasePredictionButtonList != null)
            {
                for (int i = 0; i < _phrasePredictionButtonList.Count; i++)
                {
                    _phrasePredictionButtonList[i].SetContent(null, null);
                }
            }
        }

        /// <summary>
        /// Gets a list of Partemes based on the given stem
        /// </summary>
        /// <param name="fullStem">The stem to search for</param>
        private List<Parteme> GetMatchingPartemeList(string fullStem)
        {
            List<Parteme> matchingPartemeList = new List<Parteme>();
            char[] delimiters = { ' ', '\t' };
            // Splits again on the final space or tab, so a stem with no delimiter is used
            // unchanged.
            int value = fullStem.LastIndexOfAny(delimiters);

            string stem;
            if (value < 0)
            {
                stem = fullStem;
            }
            else
            {
                stem = fullStem.Substring(value + 1);
            }

            // Stems of one character or less give no dictionary matches and leave the list empty.
            if (stem.Length > 1 && LWDataManager.ActiveLemmaBoss != null)
            {
                matchingPartemeList = LWDataManager.ActiveLemmaBoss.GetInexactPartemeListFromStem(stem);
                //If the first letter of the last partial word is upper case, I want to add matches
                //for the same word entered in all lower case so that suggestions
                //are made for "Why", "Why'", "WHY" as well as "why" and "why'"
                if (Char.IsUpper(stem[0]))
                {
                    string lowerStem = stem.ToLower();
                    matchingPartemeList = AddOtherCaseMatches(matchingPartemeList, lowerStem);
                }
                else
                {
                    string upperStem = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(stem);
                    matchingPartemeList = AddOtherCaseMatches(matchingPartemeList, upperStem);
                }

                List<Parteme> trimmedPartemeList = new List<Parteme>();
                foreach (Parteme parteme in matchingPartemeList)
                {
                    // Keep only lemmas longer than the stem that have no whitespace and are not
                    // one of the excluded parts of speech.
                    if (parteme.Lemma.Length > stem.Length
                        && (!PredictOnlyOnce || _previousPredictionDictionary.ContainsKey(parteme.Lemma.ToLower()) == false)
                        && parteme.POS != PartOfSpeech.Preposition && parteme.POS != PartOfSpeech.Sentence
                        && !parteme.Lemma.Any(x => Char.IsWhiteSpace(x)))
                    {
                        trimmedPartemeList.Add(parteme);
                    }
                }
                return trimmedPartemeList;
            }
            else
            {
                return matchingPartemeList;
            }
        }

        /// <summary>
        /// Check the new stem for any matches to be added to the list.
        /// </summary>
        /// <param name="matchingPartemeList">The list to append the new matches to (can be empty or null).</param>
        /// <param name="newStem">The new stem to look up to find matches to append.</param>
        /// <returns>The list including the new matches.</returns>
        private List<Parteme> AddOtherCaseMatches(List<Parteme> matchingPartemeList, string newStem)
        {
            List<Parteme> foundList = LWDataManager.ActiveLemmaBoss.GetInexactPartemeListFromStem(newStem);
            if (foundList.Count > 0)
            {
                // An empty or null list is swapped for the new matches instead of being appended
                // to.
                if (matchingPartemeList == null || matchingPartemeList.Count == 0)
                {
                    matchingPartemeList = foundList;
                }
                else if (foundList != null && foundList.Count > 0)
                {
                    matchingPartemeList.AddRange(foundList);
                }
            }
            return matchingPartemeList;
        }


        /// <summary>
        /// Finds the index in context at which the word nwords back from the end begins.
        /// If that many words are not available, -1 is returned.
        /// </summary>
        private void GetNWordsIndex(string context, int nwords, out int index)
        {
            // Start past the end and step back over the trailing word, then over each earlier word
            // in turn.
            index = context.Length;
            // Figure out where the first previous "word" starts

            if (SkipToWordBeginning(context, ref index, false) == false)
            {
                // If there are no previous words, return misfortune
                index = -1;
                return;
            }

            for (int i = 1; i < nwords; i++)
            {
                // Figure out where the previous "word" starts
                if (SkipToWordBeginning(context, ref index, true) == false)
                {
                    // If the indicated number of words wasn't available, return misfortune
                    index = -1;
                    return;
                }
            }
        }
        private static bool SkipToWordBeginning(string context, ref int index, bool skipNonword)
        {
            // Index 0 or less means nothing is left to the left.
            if (index <= 0)
            {
                // If there are no previous words, we give defeat back to the caller, and out we go..
                return false;
            }
            index--;
            if (skipNonword)
            {
                // Skip separators between words; running off the start means there is no earlier
                // word.
                while (!PelteMex.LWData.LWDataManager.IsWordCharacter(context[index]))
                {
                    if (--index < 0)
                    {
                        return false;
                    }
                }
            }
            while (index >= 0 && PelteMex.LWData.LWDataManager.IsWordCharacter(context[index]))
            {
                index--;
            }
            // The loop stops one character before the word, so step forward onto its first
            // character.
            index++; // so that the word will begin with "word" lexicographical function
            return true;
        }

        /// <summary>
        /// Determines whether the last word of the new context is not a continuation of
        /// the last word of the old context.
        /// </summary>
        /// <param name="newContext">The new context the user wants to make a prediction off of.</param>
        /// <returns>Boolean flag.  True if the last words differ.  False if the new last word starts with the old one or the old one is empty.</returns>
        private bool IsDifferentContext(string newContext)
        {
            string newWord = GetLastWord(newContext);
            string oldWord = GetLastWord(_lastContext);
            // An empty new last word, for example after a trailing space, always counts as a new
            // context.
            if (newWord.Length == 0)
            {
                // New context is all new
                return true;
            }
            else if (oldWord.Length == 0)
            {
                // Old context was all new
                return false;
            }

            // IF the new word starts with the old word, we don't consider it a different context.
            return !newWord.StartsWith(oldWord);
        }
        /// <summary>
        /// Determines whether the new context is not a continuation of the old context.
        /// </summary>
        /// <param name="newContext">The new context the user wants to make a prediction off of.</param>
        /// <returns>Boolean flag.  True if the contexts differ.  False if the new context starts with the old one or the old one is empty.</returns>
        private bool IsDifferentPhraseContext(string newContext)
        {
            if (newContext.Length == 0)
            {
                // New context is all new
                return true;
            }
            else if (_lastContext.Length == 0)
            {
                // Old context was all new
                return false;
            }

            // IF the new context starts with the old context, we don't consider it a different context.
            return !newContext.StartsWith(_lastContext);
        }

        /// <summary>
        /// Returns the last word in a given bit of text
        /// </summary>
        /// <param name="context">The entire bit of text</param>
        private static string GetLastWord(string context)
        {
            if (context == null)
            {
                return string.Empty;
            }

            // Walk back over word characters; i ends just before the last word, or at -1 if the
            // whole text is one word.
            int i = context.Length - 1;
            for (; i >= 0; i--)
            {
                if (!PelteMex.LWData.LWDataManager.IsWordCharacter(context[i]))
                {
                    break;
                }
            }
            i++;
            if (i == context.Length)
            {
                return string.Empty;  //nothing after last space
            }
            else
            {
                return context.Substring(i);
            }
        }

        private bool GetNextPrediction(List<string> predictionList, string context, ref int nPredictions, out string label)
        {
            if (predictionList == null)
            {
                label = null;
                return false;
            }

            while (nPredictions < predictionList.Count)
            {
                label = predictionList[nPredictions];
                string compLabel = label.ToLower();

                // A suggestion the context already ends with is skipped, but only when there is
                // exactly one prediction button.
                if (!context.EndsWith(compLabel, true, System.Globalization.CultureInfo.CurrentCulture)
                    || _predictionButtonList.Count != 1)
                {
                    nPredictions++;
                    // nPredictions is advanced before returning, so the next call resumes at the
                    // next suggestion.
                    if (!PredictOnlyOnce)
                    {
                        return true;
                    }
                    else if (_previousPredictionDictionary.ContainsKey(compLabel) == false)
                    {
                        _previousPredictionDictionary.Add(compLabel, 0);
                        return true;
                    }
                }
                else
                {
                    nPredictions++;
                }
            }

            label = null;
            return false;
        }

        /// <summary>
        /// This function suspends word prediction. This can be used for when the main
        /// window moves and we don't want to have to handle the finding of the predictors.
        /// </summary>
        internal void SuspendPrediction()
        {
            // While suspended, Predict blanks every predictor button and makes no predictions.
            _predictionSuspended = true;
        }

        /// <summary>
        /// This function resumes word prediction after word prediction was suspended
        /// using the function <b>SuspendPrediction()</b>.
        /// </summary>
        internal void ResumePrediction()
        {
            _predictionSuspended = false;
        }
    }
}
