/*
 * Keeps symbol preferences for each word: a saved map from each word to an ordered list of symbol
 * IDs, loaded from and flushed to a text file of word|id,id lines, plus an unsaved override map
 * with one ID per word. Open must run first, since it creates both maps, records the file name and
 * reads two settings. Edits mark the data dirty, and Flush rewrites the whole file only when it is
 * dirty. Lookups try the override before the map and turn IDs into SymbolReference objects through
 * GetValidSymbolRef, dropping IDs that give no valid reference.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.LWData
{
    public class SymbolatePrefs
    {
        /// <summary>
        /// Persisted by Flush; lists are stored as given, not copied, so later changes to a
        /// caller's list also show up here.
        /// </summary>
        private Dictionary<string, List<string>> _wordSymMap;   // Keys are words with an option list id values.
        /// <summary>
        /// Never written to disk; entries last until ClearOverrides or until the object is
        /// discarded.
        /// </summary>
        private Dictionary<string, string> _wordSymOverrides;   // Keys are words with an option single id values.
        string _filename = null;
        /// <summary>
        /// Treated like an empty ID: it maps to an empty SymbolReference instead of a lookup.
        /// </summary>
        const string BlankSymbolId = "::";
        bool _isDirty = false;


        #region Properties
        public bool SaveDefaultOnly { get; set; }
        public bool SupplementWithSearch { get; set; }
        #endregion Properties



        #region opening and closing
        public void Open(string filename)
        {
            this._wordSymMap = new Dictionary<string, List<string>>();
            this._wordSymOverrides = new Dictionary<string, string>();
            this._filename = filename;

            this.SaveDefaultOnly = LWDataManager.Settings.GetBoolean("SymbolateSaveDefaultOnly", true);
            this.SupplementWithSearch = LWDataManager.Settings.GetBoolean("SymbolateSupplementWithSearch", true);

            // A null or missing file leaves both maps empty.
            if (filename != null && File.Exists(filename))
                this.LoadSymbolPreferences(filename);

            this._isDirty = false;
        } // End of Open method.

        private void LoadSymbolPreferences(string filename)
        {
            StreamReader symFileReader = null;

            try
            {
                symFileReader = new StreamReader(filename, true);

                string line;

                while ((line = symFileReader.ReadLine()) != null)
                {
                    // Example: "cat | S1, S2" gives key "cat" with IDs S1 and S2, and "cat|" gives
                    // a list holding one empty ID.
                    string[] lineParts = line.Split('|');

                    // Lines that lack exactly one '|' are skipped; reading goes on with the
                    // following lines.
                    if (lineParts == null || lineParts.Length != 2)
                        continue;

                    string key = lineParts[0].Trim();

                    string[] symbolParts = lineParts[1].Split(',');

                    List<string> symbolList = new List<string>();

                    for (int i = 0; i < symbolParts.Length; i++)
                    {
                        string symbolID = symbolParts[i].Trim();

                        symbolList.Add(symbolID);
                    }

                    // A later line for the same key replaces the earlier one.
                    this.SetPreferences(key, symbolList);
                }
            }
            catch (IOException)
            {
                // Only the word map is cleared on a read error, so lines read before the error are
                // dropped; overrides are untouched.
                this._wordSymMap.Clear();
            }
            finally
            {
                if (symFileReader != null)
                    symFileReader.Close();

                // Clears the dirty flag that SetPreferences raised for each loaded line, so an
                // unchanged file is not rewritten.
                this._isDirty = false;
            }
        } // End of LoadSymbolPreferences method.
        #endregion opening and closing


        #region public preference modification methods
        /// <summary>
        /// Replaces any existing list for the word; a null word makes the dictionary throw.
        /// </summary>
        public void SetPreferences(string word, List<string> symbolIDList)
        {
            this._isDirty = true;

            List<string> currentList;

            if (_wordSymMap.TryGetValue(word, out currentList))
                _wordSymMap.Remove(word);

            this._wordSymMap.Add(word, symbolIDList);
        } // End of SetPreferences method.

        public void RemovePreference(string word)
        {
            // Marks the data dirty even when the word was absent, so the next Flush rewrites the
            // file.
            this._isDirty = true;

            if (this._wordSymMap.ContainsKey(word))
                this._wordSymMap.Remove(word);
        } // End of RemovePreference method.
        #endregion public preference modification methods


        #region Flush and Close
        public bool Flush()
        {
            return this.Flush(this._filename);
        } // End of Flush method.

        private bool Flush(string filename)
        {
            // Nothing has changed since the last load or flush, so success is reported without
            // touching the file.
            if (this._isDirty == false)
                return true;

            StreamWriter symFileWriter = null;

            try
            {
                // Without a file name there is nowhere to save to.
                if (filename == null)
                    return false;

                // GetDirectoryName returns empty for a bare file name, which means the current
                // directory, so no directory is created in that case.
                string directory = Path.GetDirectoryName(filename);

                if (String.IsNullOrEmpty(directory) == false && Directory.Exists(directory) == false)
                    Directory.CreateDirectory(directory);

                // Overwrites the file as UTF-16 with a byte-order mark, which the reader's
                // encoding detection picks up on load.
                symFileWriter = new StreamWriter(filename, false, Encoding.Unicode);

                if (symFileWriter == null)
                    return false; // Big mistake of some kind has occurred.

                foreach (KeyValuePair<string, List<string>> kv in this._wordSymMap)
                {
                    List<string> symbolIDList = kv.Value;

                    string outLine = "";

                    // Null IDs add no text but still get a separator when text came before them:
                    // [A, null, B] becomes "A,,B", while [null, B] becomes "B".
                    foreach (string symbolID in symbolIDList)
                    {
                        if (outLine.Length > 0)
                            outLine += ",";

                        if (symbolID != null)
                            outLine += symbolID;
                    }

                    symFileWriter.WriteLine(kv.Key + "|" + outLine);
                }

                return true; // It worked.
            }
            catch (IOException)
            {
                return false;
            }
            finally
            {
                if (symFileWriter != null)
                    symFileWriter.Close();

                // Runs on every exit, including a missing file name or a failed write, so a later
                // Flush does nothing until another edit.
                this._isDirty = false;
            }
        } // End of Flush method.

        public void Close()
        {
            // The Flush result is discarded.
            this.Flush(this._filename);
        } // End of Close method.
        #endregion Flush and Close


        #region public SymbolReference Retrieval method
        /// <summary>
        /// Returns a non-null empty reference for a missing ID or the blank ID, the built reference
        /// at index 0 when it has a valid or blank symbol, and null otherwise.
        /// </summary>
        public SymbolReference GetValidSymbolRef(string symbolID, ProjectSys.MpsMediaCacheManager cacheManager)
        {
            if (String.IsNullOrEmpty(symbolID) || symbolID == BlankSymbolId)
                return new SymbolReference();

            SymbolReference symbolReference = new SymbolReference(symbolID, 0, cacheManager);

            if (symbolReference.HasValidOrBlankSymbol)
                return symbolReference;

            return null;
        } // End of GetValidSymbolRef method.
        #endregion public SymbolReference Retrieval method


        #region get a symbol for a word.
        public List<SymbolReference> GetSymbolRefListFromPrefs(string word, ProjectSys.MpsMediaCacheManager cacheManager)
        {
            string symbolID;
            List<SymbolReference> symbolRefList;

            // An empty override is passed over here, and an override that gives no valid reference
            // falls through to the word map.
            if (this._wordSymOverrides.TryGetValue(word, out symbolID))
                if (!String.IsNullOrEmpty(symbolID))
                {
                    SymbolReference symbolRef = this.GetValidSymbolRef(symbolID, cacheManager);

                    if (symbolRef != null)
                    {
                        symbolRefList = new List<SymbolReference>(1);
                        symbolRefList.Add(symbolRef);
                        return symbolRefList;
                    }
                }

            List<string> symbolIDList;

            if (this._wordSymMap.TryGetValue(word, out symbolIDList) == false || symbolIDList == null || symbolIDList.Count == 0)
                return null;

            symbolRefList = new List<SymbolReference>(symbolIDList.Count);

            foreach (string thisSymbolID in symbolIDList)
            {
                SymbolReference symbolRef = this.GetValidSymbolRef(thisSymbolID, cacheManager);

                if (symbolRef != null)
                    symbolRefList.Add(symbolRef);
            }

            // Null means the word has no preference list; an empty list means it had IDs but none
            // gave a valid reference.
            return symbolRefList; // If we get this far, we may not have found one after all.
        } // End of GetSymbolRefListFromPrefs method.



        public SymbolReference GetSymbolRefFromPrefs(string word, ProjectSys.MpsMediaCacheManager cacheManager)
        {
            string symbolID;

            // Unlike the list method, this does not skip an empty override: GetValidSymbolRef
            // turns it into an empty reference, which is returned.
            if (this._wordSymOverrides.TryGetValue(word, out symbolID))
            {
                SymbolReference symbolRef = this.GetValidSymbolRef(symbolID, cacheManager);

                if (symbolRef != null)
                    return symbolRef;
            }

            List<string> symbolIDList;

            if (this._wordSymMap.TryGetValue(word, out symbolIDList) == false || symbolIDList == null || symbolIDList.Count == 0)
                return null;

            // Returns the first valid reference in list order.
            foreach (string thisSymbolID in symbolIDList)
            {
                SymbolReference symbolRef = this.GetValidSymbolRef(thisSymbolID, cacheManager);

                if (symbolRef != null)
                    return symbolRef;
            }
            return null; // If we get this far, we may not have found one after al
        } // End of GetSymbolRefFromPrefs method.
        #endregion public methods



        #region overrides
        public void ClearOverrides()
        {
            this._wordSymOverrides.Clear();
        } // End of ClearOverrides method.

        /// <summary>
        /// Replaces any earlier override and does not mark the data dirty, since overrides are
        /// never saved.
        /// </summary>
        public void AddOverride(string word, string symbolID)
        {
            string wordTest;

            if (this._wordSymOverrides.TryGetValue(word, out wordTest))
                this._wordSymOverrides.Remove(word);

            this._wordSymOverrides.Add(word, symbolID);
        } // End of AddOverride method.
        #endregion overrides
    } // End of Symbolate class definition.
}
