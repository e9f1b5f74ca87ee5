using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using Microsoft.Win32;
using PelteMex.AtlasCore;
using System.CodeDom.Compiler;
using Brevity;
using System.Linq;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.LWData
{
    public class SymbolDataIntegrationHelper
    {
        public static LanguageModel GlobalLanguageModel;

        /// <summary>
        /// These accessors return null until GlobalLanguageModel is set.
        /// </summary>
        public static SymbolBoss GlobalSymbolBoss { get { return (SymbolDataIntegrationHelper.GlobalLanguageModel == null) ? null : SymbolDataIntegrationHelper.GlobalLanguageModel.SymbolBoss; } }
        public static LemmaBoss CurrentLemmaBoss
        {
            get
            {
                // This is new with multi language
                if (SymbolDataIntegrationHelper.GlobalCultureBoss == null)
                    return null;
                // Returns the lemma data of whichever language is current in the global culture,
                // so results change when the current language changes.
                return SymbolDataIntegrationHelper.GlobalCultureBoss.CurrentLanguage.LemmaBoss;
            }
        }
        public static SenseBoss GlobalSenseBoss { get { return (SymbolDataIntegrationHelper.GlobalLanguageModel == null) ? null : SymbolDataIntegrationHelper.GlobalLanguageModel.SenseBoss; } }
        public static CultureBoss GlobalCultureBoss { get { return (SymbolDataIntegrationHelper.GlobalLanguageModel == null) ? null : SymbolDataIntegrationHelper.GlobalLanguageModel.CultureBoss; } }
        public static TagBoss TagBoss { get { return (SymbolDataIntegrationHelper.GlobalLanguageModel == null) ? null : SymbolDataIntegrationHelper.GlobalLanguageModel.TagBoss; } }

        #region Public Methods
        /// <summary>
        /// This method checks each data file for a copy of the internal language file.
        /// If such a stock file has been found, looks for any missing pieces of information
        /// is has and adds those to the Global language model.
        /// 
        /// An important note: If a language does not have two stock files (with the
        /// same name) then the file will not be read.
        /// </summary>
        /// <param name="symbolManagerList">List of data file managers.</param>
        public static void IntegrateStockSymbolData(LanguageModel globalLanguageModel, List<SymbolDataManager> symbolManagerList)
        {
            // Only read-only managers that hold a "StockLanguage" record contribute data. The
            // others are skipped.
            if (globalLanguageModel == null || symbolManagerList == null)
                return;

            SymbolDataIntegrationHelper.GlobalLanguageModel = globalLanguageModel; // This may be a new object.

            foreach (SymbolDataManager symbolManager in symbolManagerList)
            {
                if (symbolManager.SymbolFolder.IsReadOnly)
                {
                    LanguageDataRecord languageRecord = (LanguageDataRecord)symbolManager.SymbolFolder.GetRecord("StockLanguage");

                    if (languageRecord != null)
                    {
                        IntegrateLanguageRecord(languageRecord);
                    }
                } // End of if it is a stock language file.
            } // End of loop through each data file.


            // Throws if the model has no CultureBoss, because CurrentLemmaBoss is then null.
            SymbolDataIntegrationHelper.CurrentLemmaBoss.LexemeList.Sort(); // This is new. Hopefully it won't hurt anything.

            // Runs once after all records are merged, so that everything marked as a placeholder
            // during the merge is resolved together.
            SymbolDataIntegrationHelper.GlobalLanguageModel.ResolvePlaceholders(true, false);
        }

        // This is where we append the word and symbol info in a .snp or .pdf file to our dictionaries
        public static void IntegrateLanguageRecord(LanguageDataRecord languageRecord)
        {
            // Create a set of "local" objects for the new data object to utilize in its load operation.
            // This is so the new data doesn't erase the existing data.
            LanguageModel localLanguageModel = new LanguageModel("LocalModel");
            // The tag boss is shared with the global model, so tags loaded into local senses are
            // the same objects the global model uses.
            localLanguageModel.TagBoss = SymbolDataIntegrationHelper.TagBoss;
            localLanguageModel.CultureBoss.SetCapabilities(string.Empty, string.Empty); // No Language capabilities
            // LoadData fills these static local bosses, so they must be set before it runs and
            // cleared afterwards. Two integrations cannot run at the same time.
            LanguageDataRecord.LocalSymbolBoss = new SymbolBoss(localLanguageModel);
            LanguageDataRecord.LocalSenseBoss = new SenseBoss(localLanguageModel);
            LanguageDataRecord.LocalLemmaBoss = new LemmaBoss(localLanguageModel.CultureBoss.CurrentLanguage, localLanguageModel);

            languageRecord.LoadData();

            // Merge the sense data records.
            bool isChanged = false;

            // It is essential we handle the stuff that goes into the senseboss before the sense we add to the senseboss is made temporary.
            foreach (Sense localSense in LanguageDataRecord.LocalSenseBoss)
            {
                // See if it is new.
                Sense matchingGlobalSense = SymbolDataIntegrationHelper.GlobalSenseBoss.GetSense(localSense.ID);

                if (matchingGlobalSense == null)
                {
                    // New senses are only flagged here and added in a second pass, so the global
                    // sense list is not changed while lookups against it are still under way.
                    localSense.IsFlagged = true;
                    isChanged = true;
                    continue;
                }
                else
                {
                    // If it's not new, see if it has any new symbols.
                    if (localSense.SymbolCount > 0)
                    {
                        foreach (Symbol symbol in localSense.Symbols) // For each symbol attached to the new local sense.
                        {
                            if (matchingGlobalSense.HasSymbolByID(symbol.ID) == false) // And if it's not attached to the matching existing sense.
                            {
                                matchingGlobalSense.AddSymbol(symbol, false); // Attach it.
                                matchingGlobalSense.IsMarked = true;
                                SymbolDataIntegrationHelper.GlobalSenseBoss.HasPlaceholders = true;
                            }
                        }
                    }


                    foreach (Language language in localLanguageModel.CultureBoss.LanguageList)
                    {
                        // Local sense indices belong to the local culture. Lexemes are read with
                        // the local index but written using the global Language object.
                        if (language.SenseIndex < 0)
                            continue;

                        // These are language objects specific to the global language model so use them instead of the local ones from the new data - otherwise the senseIndex won't be good.
                        Language globalLanguage = SymbolDataIntegrationHelper.GlobalCultureBoss.GetLanguageFromISOLanguageName(language.ISOName, false);

                        if (globalLanguage == null)
                            continue;

                        Lexeme[] localLexemes = localSense.GetLexemes(language.SenseIndex);

                        if (localLexemes == null || localLexemes.Length == 0)
                            continue;

                        List<Lexeme> globalLexemeList = new List<Lexeme>();

                        // Get any lexemes from the global version of this sense it might have in the current language.
                        Lexeme[] globalLexemes = matchingGlobalSense.GetLexemes(globalLanguage);

                        if (globalLexemes != null && globalLexemes.Length > 0)
                            globalLexemeList.AddRange(matchingGlobalSense.GetLexemes(globalLanguage));

                        // Now figure out which new ones to add in.
                        Boolean wasChanged = false;

                        foreach (Lexeme localLexeme in localSense.GetLexemes(language))
                        {
                            // A lexeme already on the global sense is kept as is. Only lexemes
                            // whose ID is missing are appended.
                            if (matchingGlobalSense.HasLexemeByID(localLexeme.ID, globalLanguage) == false)
                            {
                                // It must have just been a new lexeme so add it.
                                globalLexemeList.Add(localLexeme);
                                wasChanged = true;
                            }
                        } // End of foreach local lexeme in the sense.

                        if (wasChanged == true)
                        {
                            matchingGlobalSense.SetLexemes(globalLexemeList.ToArray(), globalLanguage);
                            matchingGlobalSense.IsMarked = true;
                            SymbolDataIntegrationHelper.GlobalSenseBoss.HasPlaceholders = true;
                        }
                    }
                    // Grab any new tags.
                    if (localSense.HasTags)
                    {
                        foreach (Tag tag in localSense.Tags)
                        {
                            if (matchingGlobalSense.HasExactTag(tag) == false)
                                matchingGlobalSense.AddTag(tag);
                        }
                    }
                }
            }

            // Now integrate any new senses with the globalSenseBoss.
            if (isChanged == true)
            {
                foreach (Sense localSense in LanguageDataRecord.LocalSenseBoss)
                {
                    if (localSense.IsFlagged == true)
                    {
                        // The lists are copied and detached before the sense is added, because
                        // their positions follow local language indices. They are then reassigned
                        // below by ISO name to the global languages.
                        List<Lexeme[]> lexemesInLanguages = localSense.LexemesInLanguages.ToList();
                        localSense.LexemesInLanguages = null; // This is because the language indices are coming from a different culture than the global culture so they might be bunk.

                        SymbolDataIntegrationHelper.GlobalSenseBoss.AddSenseBlindly(localSense);
                        localSense.LexemesInLanguages = null;
                        // Now we need to take those lexeme lists and assign them to the right languages.
                        foreach (Language language in SymbolDataIntegrationHelper.GlobalCultureBoss.LanguageList)
                        {
                            Language localLanguage = localLanguageModel.CultureBoss.GetLanguageFromISOLanguageName(language.ISOName, false);

                            if (localLanguage == null || localLanguage.SenseIndex < 0)
                                continue;

                            // A local language whose index lies beyond the copied lists has no
                            // lexemes for this sense and is skipped.
                            if (localLanguage.SenseIndex >= lexemesInLanguages.Count)
                                continue;

                            localSense.SetLexemes(lexemesInLanguages[localLanguage.SenseIndex], language);
                        }
                        localSense.IsMarked = true;
                        localSense.IsFlagged = false;
                    }
                }

                SymbolDataIntegrationHelper.GlobalSenseBoss.HasPlaceholders = true;
                // Sorted once after all additions rather than on each insert.
                SymbolDataIntegrationHelper.GlobalSenseBoss.SenseList.Sort();
            }

            // Merge the symbol data records.
            isChanged = false;
            foreach (Symbol localSymbol in LanguageDataRecord.LocalSymbolBoss)
            {
                // See if it is new.
                Symbol matchingGlobalSymbol = SymbolDataIntegrationHelper.GlobalSymbolBoss.GetSymbol(localSymbol.ID);

                if (matchingGlobalSymbol == null)
                {
                    localSymbol.IsFlagged = true;
                    isChanged = true;
                    continue;
                }
                else
                {
                    // If it's not new, see if it has any new senses.
                    if (localSymbol.SenseCount > 0)
                    {
                        foreach (Sense sense in localSymbol.Senses)
                        {
                            if (sense == null)
                                continue;

                            if (matchingGlobalSymbol.HasSenseByID(sense.ID) == false)
                            {
                                // Senses attached here are the local instances loaded with this
                                // record, not the matching global senses.
                                matchingGlobalSymbol.AddSense(sense, false);
                                matchingGlobalSymbol.IsMarked = true;
                                SymbolDataIntegrationHelper.GlobalSymbolBoss.HasPlaceholders = true;
                            }
                        }
                    }
                    // Grab any new tags.
                    if (localSymbol.HasTags)
                    {
                        foreach (Tag tag in localSymbol.Tags)
                        {
                            if (matchingGlobalSymbol.HasExactTag(tag) == false)
                                matchingGlobalSymbol.AddTag(tag);
                        }
                    }
                }
            }

            // Now integrate any new symbols with the globalSymbolBoss.
            if (isChanged == true)
            {
                foreach (Symbol localSymbol in LanguageDataRecord.LocalSymbolBoss)
                {
                    if (localSymbol.IsFlagged == true)
                    {
                        SymbolDataIntegrationHelper.GlobalSymbolBoss.SymbolList.Add(localSymbol);
                        localSymbol.IsMarked = true;
                        localSymbol.IsFlagged = false;
                    }
                }

                SymbolDataIntegrationHelper.GlobalSymbolBoss.HasPlaceholders = true;
                SymbolDataIntegrationHelper.GlobalSymbolBoss.SymbolList.Sort();
            }

            // Merge the parteme data records.
            List<Parteme> partemeList = LanguageDataRecord.LocalLemmaBoss.GetPartemeListCopy();
            isChanged = false;

            foreach (Parteme localParteme in partemeList)
            {
                // See if it is new.
                Parteme matchingGlobalParteme = SymbolDataIntegrationHelper.CurrentLemmaBoss.GetExactParteme(localParteme.Lemma, localParteme.POS);

                if (matchingGlobalParteme == null)
                {
                    localParteme.IsFlagged = true;
                    isChanged = true;
                    continue;
                }
                else
                {
                    // If it's not new, see if it has any new lexemes.
                    if (localParteme.LexemeCount > 0)
                    {
                        Boolean wasChanged = false;

                        foreach (Lexeme lexeme in localParteme.Lexemes)
                        {
                            if (matchingGlobalParteme.HasLexemeByID(lexeme.ID) == false)
                            {
                                // The lexeme is added both to the lemma boss index and to the
                                // parteme, which keeps the two in step.
                                SymbolDataIntegrationHelper.CurrentLemmaBoss.AddLexeme(lexeme);
                                matchingGlobalParteme.AddLexeme(lexeme);
                                lexeme.IsMarked = true;
                                SymbolDataIntegrationHelper.CurrentLemmaBoss.HasPlaceholders = true;
                                wasChanged = true;
                            }
                        }
                        if (wasChanged)
                            matchingGlobalParteme.SortLexemes();
                    }
                }
            }

            // Now integrate any new partemes with the global lemmaboss.
            if (isChanged == true)
            {
                // Go through once to handle any parteme changes. We do this before lexeme changes because that can change the alphabetical order of the parteme list.
                foreach (Parteme localParteme in partemeList)
                {
                    if (localParteme.IsFlagged)
                    {
                        SymbolDataIntegrationHelper.CurrentLemmaBoss.AddParteme(localParteme, false);

                        localParteme.IsFlagged = false;

                        if (localParteme.LexemeCount > 0)
                        {
                            foreach (Lexeme lexeme in localParteme.Lexemes) // Should contain everything since no data lexemes are being put in the senseboss.
                            {
                                SymbolDataIntegrationHelper.CurrentLemmaBoss.AddLexeme(lexeme);
                                lexeme.IsMarked = true;
                            }
                        }
                    }
                }

                SymbolDataIntegrationHelper.CurrentLemmaBoss.HasPlaceholders = true;
            }

            // Clearing the statics lets the local bosses be collected and keeps stale local data
            // out of the next LoadData.
            LanguageDataRecord.LocalSymbolBoss = null;
            LanguageDataRecord.LocalSenseBoss = null;
            LanguageDataRecord.LocalLemmaBoss = null;
        } // End of IntegrateLanguageRecord method.
        #endregion Public Methods
    } // End of SymbolDataIntegrationHelper class definition.
}
