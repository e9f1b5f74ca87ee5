using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Brevity
{
    /// <remarks>
    /// A SymbolBoss object manages a list of symbols.  Symbol are the basic
    /// vocabulary element.  They are an link between the spoken language, in text form
    /// in that language alphabet) and the reading and writing language, those characters
    /// are drawn from the agreed symbol set.  At least one symbol needs to be added for
    /// every orthographic string, so that the reader can map the characters transcribed by
    /// the writer into text resembling the language that the writer might speak.
    /// 
    /// Recognizers will typically parse each symbol into one or more sense,
    /// each of which is an interpretation of the signifier for a given symbol. 
    /// </remarks>
    public class SymbolBoss : TokenBoss
    {
        /// <summary>
        /// Symbols created by the user can have any integer ID number, but system symbols
        /// (such as the immutable core symbol collection) typically are only defined by
        /// an edit designer and have ID numbers below LowestCustomID.
        /// </summary>
        public const int LowestCustomID = 10000000;

        /// <summary>
        /// One lookup table per search language, filled by no code shown here; SetAllSearchLabels
        /// only discards it so it cannot go stale.
        /// </summary>
        Dictionary<string, List<Symbol>>[] _allSearchDictionaries;

        /// <summary>
        /// The list of all system and user symbols.  This list is sorted in ID order, except
        /// when new symbols are added during an editing session.
        /// </summary>
        public List<Symbol> SymbolList { get; set; }

        /// <summary>
        /// If the symbol boss contains search dictionaries, these contain labels 
        /// for extra information that can be used to retrieve symbols for
        /// analysis issues.
        /// </summary>
        public DictionaryStyleEnum SearchDictionaryStyle { get; set; }

        /// <summary>
        /// A dictionary used to quickly find the symbol associated with a given word (when one on the labels match),
        /// in the language identified by SoloSearchLanguage.
        /// </summary>
        public Dictionary<string, List<Symbol>> SoloSearchDictionary { get; set; }

        /// <summary>
        /// For statistics and utility functions.
        /// </summary>
        public int SymbolCount { get { return SymbolList.Count; } }

        /// <summary>
        /// For statistics and utility functions.
        /// </summary>
        public int MarkedSymbolCount 
        { 
            get
            { 
                int count = 0;
                // Counts by walking the whole list, so the cost grows with the symbol count on
                // every call.
                foreach (var symbol in this)
                    if (symbol.IsMarked) 
                        count++;
                return count;
            }
        }

        public bool HasSoloSearchDictionary {  get { if (SoloSearchDictionary != null) return true;  else return false; } }

        /// <summary>
        /// This tells us whether the search labels are all stored in lower case.
        /// This way we know we can ignore a label's casing when its start-of-sentence capital flag is set,
        /// but have to perform a case-insensitive comparison otherwise.
        /// </summary>
        public bool AreSearchLabelsLowercase { get; set; }

        public Language SoloSearchLanguage { get; set; }

        /// <summary>
        /// This returns the highest symbol ID number, or 0 if there are no symbols.
        /// </summary>
        public int HighestID
        {
            get
            {
                if (SymbolCount == 0)
                    return 0;
                // Relies on SymbolList being sorted by ID; after an unsorted AddSymbolBlindly the
                // last entry need not hold the highest ID.
                return SymbolList[SymbolCount - 1].ID;
            }
        }

        /// <summary>
        /// With no custom symbols this returns LowestCustomID - 1, 9999999, so adding one gives the
        /// first custom ID, 10000000.
        /// </summary>
        public int HighestCustomID { get { if (HighestID >= LowestCustomID) return HighestID; else return LowestCustomID - 1; } }

        public override int TokenCount { get { return SymbolCount; } }


        /// <summary>
        /// This constructor creates a new symbol boss for a given language model.
        /// </summary>
        /// <param name="parentModel">The language model that owns this symbol boss.</param>
        public SymbolBoss(LanguageModel parentModel)
        {
            this.ParentModel = parentModel;
            SymbolList = new List<Symbol>(10000);
            SoloSearchDictionary = null;

            SearchDictionaryStyle = DictionaryStyleEnum.None;
            _allSearchDictionaries = null;
        }

        /// <summary>
        /// This method returns an enumerator to the symbol list in list order.
        /// </summary>
        /// <returns>An enumerator that returns the symbols in list order.</returns>        
        public IEnumerator<Symbol> GetEnumerator()
        {
            foreach (Symbol symb in SymbolList)
                yield return symb;
        }

        /// <summary>
        /// This method returns an enumerator to the symbol list in list order.
        /// </summary>
        /// <returns>An enumerator that returns the symbols in list order.</returns>        
        public override IEnumerator<Token> GetTokenEnumerator()
        {
            foreach (Symbol symb in SymbolList)
                yield return symb;
        }

        /// <summary>
        /// This method returns the symbols as a list of tokens, in list order.
        /// </summary>
        /// <returns>A list that holds the symbols in list order.</returns>   
        public override List<Token> GetTokenList()
        {
            var tokens = new List<Token>(SymbolCount);
            foreach (Symbol symb in SymbolList)
                tokens.Add(symb);
            return tokens;
        }

        /// <summary>
        /// This method finds the symbol with the given ID.
        /// </summary>
        /// <param name="symbolID">The symbol ID number to search for.</param>
        /// <returns>The symbol whose ID is a match, or null if not found.</returns>
        public Symbol GetSymbol(int symbolID)
        {
            // A throwaway key symbol lets List.BinarySearch use Symbol's own ordering; the search
            // is only valid while SymbolList is sorted by ID, and with duplicate IDs it may land
            // on any of them.
            Symbol symb = new Symbol(symbolID, null);
            int where = SymbolList.BinarySearch(symb);
            if (where < 0)
                return null;
            return SymbolList[where];
        }

        public override Token GetToken(int tokenID) { return this.GetSymbol(tokenID); }
             
        /// <summary>
        /// This method returns the symbol that comes immediately after the 
        /// indicated one, or null if the indicated one is the last one.
        /// </summary>
        /// <param name="symbolID">The symbol ID number used to specify a base symbol.</param>
        /// <returns>The following symbol, or null if none.</returns>
        public Symbol GetNextSymbol(int symbolID)
        {
            Symbol symb = new Symbol(symbolID, null);
            // An ID that is not present yields null rather than the nearest following symbol.
            int where = SymbolList.BinarySearch(symb);
            if (where < 0)
                return null;
            if (where < SymbolList.Count - 1)
                return SymbolList[where + 1];
            return null;
        }

        /// <summary>
        /// This method returns the symbol that comes immediately before the 
        /// indicated one, or null if the indicated one is the first one.
        /// </summary>
        /// <param name="symbolID">The symbol ID number used to specify a base symbol.</param>
        /// <returns>The preceding symbol, or null if none.</returns>
        public Symbol GetPreviousSymbol(int symbolID)
        {
            Symbol symb = new Symbol(symbolID, null);
            int where = SymbolList.BinarySearch(symb);
            // A negative result means the ID is missing and 0 means it is first; both give null.
            if (where < 1)
                return null;
            return SymbolList[where - 1];
        }

        /// <summary>
        /// This method adds a symbol to the list.  For efficiency, symbols should
        /// always be added in ID order so that duplicate symbols are not created.
        /// </summary>
        /// <param name="symbol"></param>
        public void AddSymbol(Symbol symbol)
        {
            SymbolList.Add(symbol);
            symbol.ParentModel = this.ParentModel;

            if (SymbolList.Count > 1)
            {
                // Only compares with the previous last entry, so appending in ascending ID order
                // never sorts, while one out-of-order add re-sorts the whole list. Duplicate IDs
                // are not rejected.
                if (SymbolList[SymbolList.Count - 2].ID > symbol.ID)
                    SymbolList.Sort();
            }
        }

        /// <summary>
        /// Appends without keeping ID order; callers must sort SymbolList before any binary search,
        /// as both loaders do after their loops.
        /// </summary>
        public void AddSymbolBlindly(Symbol symbol)
        {
            SymbolList.Add(symbol);
            symbol.ParentModel = this.ParentModel;
        }

        /// <summary>
        /// This method removes the symbol from the list.
        /// </summary>
        /// <param name="symbol"></param>
        public void RemoveSymbol(Symbol symbol)
        {
            // Only drops the symbol from this list; senses that link to it keep their link.
            SymbolList.Remove(symbol);
        }

        /// <summary>
        /// This method adds the symbol to the given senses.  It's a convenience
        /// method to use when importing.
        /// </summary>
        public void ReciprocateSymbolToSenseLinks()
        {
            // Rebuilds the sense-to-symbol side of each link from the symbol side, so it should
            // run after import fills symbol.Senses.
            foreach (Symbol symbol in SymbolList)
                if (symbol.Senses != null)
                    foreach (Sense sense in symbol.Senses)
                        sense.AddSymbol(symbol,false);
        }

        /// <summary>
        /// This method adds the references for all symbols to the parent model reference boss.
        /// </summary>
        public override void UpdateReferences()
        {
            if (!ParentModel.TagBoss.UseReferences)
                return;

            // With no symbols there is nothing to record, so the loop is skipped.
            if (SymbolCount == 0)
                return;

            foreach (var symbol in SymbolList)
                symbol.AddReferences(TagReferenceType.Symbol);
        }
  
        /// <summary>
        /// This method scans all symbols and converts their sense labels into word tokens, such as
        /// text keys.
        /// </summary>
        public void SetAllSearchLabels(bool makeLower, DictionaryStyleEnum dictionaryStyle)
        {
            AreSearchLabelsLowercase = makeLower;
            if (dictionaryStyle == DictionaryStyleEnum.Default)
                dictionaryStyle = DictionaryStyleEnum.None;
            SearchDictionaryStyle = dictionaryStyle;

            // Discarded rather than rebuilt, so later lookups cannot use tables built from the old
            // labels.
            if (_allSearchDictionaries != null)
                _allSearchDictionaries = null;

            // Convert sense labels to symbol search labels.
            foreach (Symbol symbol in SymbolList)
                symbol.SetSearchLabels(ParentModel.CultureBoss.SymbolLanguageList,makeLower);

            // Collected first and removed afterwards, because removing from SymbolList while
            // iterating it would throw.
            List<Symbol> badSymbols = new List<Symbol>();
            foreach (Symbol symbol in SymbolList)
            {
                if (!symbol.HasSearchLabels())
                    badSymbols.Add(symbol);
            }
            foreach (Symbol symbol in badSymbols)
            {
                SymbolList.Remove(symbol);
                if (symbol.SenseCount > 0)
                {
                    // ToList copies the senses first, since RemoveSymbol may change the collection
                    // being iterated.
                    foreach (Sense s in symbol.Senses.ToList())
                        s.RemoveSymbol(symbol);
                }
            }

            if (ParentModel.CultureBoss.SymbolLanguageList.Count == 0) 
                return;
        }

        /// <summary>
        /// This method scans all symbols and converts their sense labels into word tokens, such as
        /// text keys.
        /// </summary>
        public void SetSoloSearchLabels(Language language, bool makeLower, DictionaryStyleEnum dictionaryStyle)
        {
            AreSearchLabelsLowercase = makeLower;
            SoloSearchLanguage = language;

            // Default is treated as None, so a default request builds no lookup dictionary.
            if (dictionaryStyle == DictionaryStyleEnum.Default)
                dictionaryStyle = DictionaryStyleEnum.None;
            SearchDictionaryStyle = dictionaryStyle;

            if (SoloSearchDictionary != null)
                SoloSearchDictionary = null;

            // A null language clears every symbol's solo labels and leaves no dictionary, so
            // VerifyInflectionRoot then always returns false.
            if (language == null)
            {
                foreach (var symbol in this)
                    symbol.SoloSearchLabels = null;
                SearchDictionaryStyle = DictionaryStyleEnum.None;
                return;
            }

            // Convert sense labels to symbol search labels.
            foreach (Symbol symbol in this)
                symbol.SetSoloSearchLabels(language, makeLower);

            // Labels are still set on each symbol, but without a dictionary style no lookup table
            // is built.
            if (dictionaryStyle == DictionaryStyleEnum.None)
                return;


            List<Symbol> symbolList;
            SoloSearchDictionary = new Dictionary<string, List<Symbol>>();


            foreach (Symbol symbol in this)
            {
                if (symbol.SoloSearchLabels == null)
                    continue;

                foreach (string label in symbol.SoloSearchLabels)
                {
                    string searchLabel = label;
                    // Labels flagged with a sentence-start capital are lowered here only when
                    // labels were not already lowered, so both spellings share a key.
                    if (symbol.HasSoloSearchCapital && !AreSearchLabelsLowercase)
                        searchLabel = label.ToLower();

                    // Several symbols may share a label, so each key maps to a list; a symbol
                    // carrying the same label twice is added twice.
                    if (!SoloSearchDictionary.TryGetValue(searchLabel, out symbolList))
                    {
                        symbolList = new List<Symbol>();
                        SoloSearchDictionary.Add(searchLabel,symbolList);
                    }
                    symbolList.Add(symbol);

                    if (dictionaryStyle == DictionaryStyleEnum.Word)
                    {
                        List<string> wordList = SimpleParser.Instance.GetEntryList(searchLabel, false);
                        if (wordList != null)
                        {
                            // GetEntryList includes the whole string, so a count of 1 means no
                            // separate words to index.
                            if (wordList.Count > 1)  // Original string counts as one of the words.
                            {
                                foreach (string subwordLabel in wordList)
                                {
                                    if (SimpleParser.Instance.IsWord(subwordLabel))
                                    {
                                        // Each qualifying sub-word is also a key, so "ice cream"
                                        // is found under "ice" and "cream" as well as the full
                                        // phrase.
                                        if (!SoloSearchDictionary.TryGetValue(subwordLabel, out symbolList))
                                        {
                                            symbolList = new List<Symbol>();
                                            SoloSearchDictionary.Add(subwordLabel, symbolList);
                                        }
                                        symbolList.Add(symbol);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// During recognition and hypothesization, we lookup the whole original string, and one or more
        /// morphing permutations of it.  We even look up words within the string.  Therefore, having a 
        /// match here doesn't signify a root word, and the word-break function must be checked for that.
        ///  
        /// Callback method.  We can get here through a variety of paths, because we lookup
        /// not only original test strings but strings formed from the morphers and various
        /// substrings too.
        /// </summary>
        /// <param name="inflection">If non-null, test hypotheses.</param>
        /// <param name="affix">If non-null, test hypotheses.</param>
        /// <param name="originalWord">The original version of the word.</param>
        /// <param name="morphedWord">A morphed permutation of the original string.</param>
        /// <returns>True if the morphed string was found.</returns>
        public bool VerifyInflectionRoot(Inflection inflection, Affix affix, string originalWord, string morphedWord)
        {
            // Without a built dictionary every morph is reported as not found.
            if (SearchDictionaryStyle == DictionaryStyleEnum.None || SoloSearchDictionary == null)
                return false;

            // Look up the morphed version of the raw original word.
            if (SoloSearchDictionary.ContainsKey(morphedWord))
                return true;
            return false;
        }

        /// <summary>
        /// This method saves a symbol boss to the given file in the XML format.
        /// </summary>
        /// <param name="path">The file to save to.</param>
        /// <param name="version">The engine version number.</param>
        /// <param name="context">The serialization options.</param>
        public override void SaveToXML(string path, int version, SerializationContext context)
        {
            XmlWriterSettings settings = context.GetXMLWriterSettings();

            XmlWriter xw = XmlWriter.Create(path, settings);
            SaveToXML(xw, version, context);
            xw.Close();
        }

        /// <summary>
        /// This method saves a symbol boss to an XML writer in the correct XML format.
        /// </summary>
        /// <param name="xw">The XML writer to use.</param>
        /// <param name="version">The version of the language modle we were built with.</param>
        /// <param name="context">The serialization options.</param>
        public override void SaveToXML(XmlWriter xw, int version, SerializationContext context)
        {
            xw.WriteStartElement("Symbols");

            xw.WriteAttributeString("Storage", context.StorageMethod.ToString());

            // Tag keys are written before any symbol so a loader has the key table ready when
            // symbols refer to keys.
            if (context.UseKeysForTags)
                ParentModel.TagBoss.SaveKeysToXML(xw,context);

            // Both filters must pass: a symbol is written only if it is flagged or unflagged
            // tokens are included, and marked or unmarked tokens are included.
            foreach (Symbol symbol in SymbolList)
                if (context.IncludeUnflaggedTokens || symbol.IsFlagged)
                    if (context.IncludeUnmarkedTokens || symbol.IsMarked)
                        symbol.SaveToXML(xw, context);
 
            xw.WriteEndElement(); // Symbols
        }

        /// <summary>
        /// This method loads the symbols with the given options.
        /// </summary>
        /// <param name="path">The path to load the symbols from.</param>
        /// <param name="context">The serialization options.</param>
        public override void Load(string path, SerializationContext context)
        {
            // Any extension other than .xml, including none, is read as binary with no minimum
            // version.
            string extension = Path.GetExtension(path).ToLower();
            if (extension == ".xml")
                LoadFromXML(path, context);
            else
                LoadFromBinary(path,0, context);
        }

        /// <summary>
        /// This method loads a symbol boss from the XML format.
        /// </summary>
        /// <param name="path">The file to load.</param>
        /// <param name="context">The serialization options.</param>
        public override void LoadFromXML(string path, SerializationContext context)
        {
            // A missing file is silently ignored and leaves the current symbols unchanged.
            if (!File.Exists(path))
                return;

            XmlTextReader xr = new XmlTextReader(path);
            // Clearing the resolver stops the reader from fetching external entities or DTDs named
            // in the file.
            xr.XmlResolver = null;
            LoadFromXML(xr, context);
            xr.Close();
        }

        /// <summary>
        /// This method loads a symbol boss from the XML format.
        /// </summary>
        /// <param name="xr">The XML reader to use.</param>
        /// <param name="context">The serialization options.</param>
        public void LoadFromXML(XmlTextReader xr, SerializationContext context)
        {
            // An empty root element has no children, so the loop below stops after one read.
            bool empty = xr.IsEmptyElement;

            // Keys from an earlier load must go before new ones arrive, since symbols read here
            // may be resolved against them.
            ParentModel.TagBoss.ClearKeyDictionary();

            // Pick up some attribute values if there are any.
            LoadAttributesFromXML(xr, context);

            // The first end element read, whichever element it closes, ends the loop.
            while (xr.Read() && empty == false)
            {
                XmlNodeType nType = xr.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (xr.Name)
                        {
                            case "Symbols":
                                LoadAttributesFromXML(xr, context);
                                break;
                            case "Symbol":
                            case "S":
                                // Symbols arrive in file order, so they are appended unsorted and
                                // sorted once after the loop instead of per add.
                                AddSymbolBlindly(Symbol.LoadFromXML(xr,ParentModel,context));
                                break;
                            case "Lookup":
                            case "L":
                                ParentModel.TagBoss.LoadKeyFromXML(xr);
                                break;
                        }
                        break;

                    case XmlNodeType.EndElement:
                        empty = true;
                        break;
                }
            }
            SymbolList.TrimExcess();
            // Sorting must come before UpdateReferences and the duplicate scan, which both expect
            // ID order.
            SymbolList.Sort();

            // Now that we have key values in the tag boss, we can create references for this symbol.
            UpdateReferences();



            // After sorting, equal IDs are adjacent, so one pass finds a duplicate; only the first
            // is reported and the list is kept as loaded.
            for (int k = 1; k < SymbolList.Count; ++k)
            {
                if (SymbolList[k].ID == SymbolList[k-1].ID)
                {
                    Console.WriteLine("Duplicate Symbol ID " + SymbolList[k].ID);
                    return;
                }
            }
        }


        /// <summary>
        /// This method loads the current extra symbol attributes from an already open XML stream.
        /// </summary>
        /// <param name="xr">The XmlReader to extract the attributes from.</param>
        public void LoadAttributesFromXML(XmlTextReader xr, SerializationContext context)
        {
            while (xr.MoveToNextAttribute())
            {
                switch (xr.Name)
                {
                    case "Storage":
                    case "S":
                        // Enum.Parse throws on a value that is not a StorageMethodEnum name.
                        context.StorageMethod = (StorageMethodEnum)Enum.Parse(typeof(StorageMethodEnum), xr.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// This externally callable method saves a symbol boss this this binary format.
        /// Note that it does not write the usual reader/writer version information.
        /// </summary>
        /// <param name="path">The file to save to.</param>
        /// <param name="version">The engine version number.</param>
        /// <param name="context">The serialization options.</param>
        public override void SaveToBinary(string path, int version, SerializationContext context)
        {
            FileStream stream = File.Create(path);
            BinaryWriter bw = new BinaryWriter(stream,context.StringEncoding);
            SaveToBinary(bw, version, context);
            bw.Close();
            stream.Close();
        }

        /// <summary>
        /// This saves the symbol collection in a binary format.  Note that it does not write the 
        /// usual reader/writer version information.
        /// </summary>
        /// <param name="bw">The binary writer.</param>
        /// <param name="version">The engine version number.</param>
        /// <param name="context">The serialization options.</param>
        public override void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            // Layout is version, symbol count, key flag, optional keys, then symbols;
            // LoadFromBinary reads in exactly this order.
            bw.Write(version);

            int skipCount = SymbolList.Count;
            // The count must equal the number of symbols written below, or the loader reads too
            // few or past the end.
            if (context.SkipUnflaggedTokens)
            {
                skipCount = 0;
                foreach (Symbol symbol in SymbolList)
                    if (symbol.IsFlagged)
                        skipCount++;
            }

            bw.Write(skipCount);


            bw.Write(context.UseKeysForTags);
            if (context.UseKeysForTags)
                ParentModel.TagBoss.SaveKeysToBinary(bw, version);


            foreach (Symbol symbol in SymbolList)
                if (context.IncludeUnflaggedTokens || symbol.IsFlagged)
                    symbol.SaveToBinary(bw, version,context);
        }

        /// <summary>
        /// This loads a symbol collection from the given path.
        /// </summary>
        /// <param name="path">The file to load from.</param>
        /// <param name="minimumVersion">The oldest version of the binary format that we're willing to accept.</param>
        /// <param name="context">The serialization options.</param>
        public override void LoadFromBinary(string path, int minimumVersion, SerializationContext context)
        {
            FileStream stream = File.OpenRead(path);
            // The reader uses context.StringEncoding, the same encoding SaveToBinary writes with.
            BinaryReader br = new BinaryReader(stream, context.StringEncoding);
            LoadFromBinary(br, minimumVersion, context);
            br.Close();
            stream.Close();
        }

        /// <summary>
        /// This loads a symbol collection from the given binary reader.
        /// </summary>
        /// <param name="br">The binary reader.</param>
        /// <param name="minimumVersion">The oldest version of the binary format that we're willing to accept.</param>
        /// <param name="context">The serialization options.</param>
        public override void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context)
        {
            int version = br.ReadInt32();
            // Rejected files leave the list and tag keys untouched.
            if (version < minimumVersion)
            {
                Console.WriteLine("Symbol file version number below minimum");
                return;
            }

            int symbolCount = br.ReadInt32();
            bool useKeys = br.ReadBoolean();

            ParentModel.TagBoss.ClearKeyDictionary();
            if (useKeys)
                ParentModel.TagBoss.LoadKeysFromBinary(br, version);

            // Pre-sizing to the stored count avoids regrowth; a corrupt negative count throws
            // here.
            SymbolList.Capacity = symbolCount;
            for (int k = 0; k < symbolCount; ++k)
            {
                // ID 0 is only a seed; LoadFromBinary on the symbol supplies the real ID.
                Symbol symb = new Symbol(0, this.ParentModel);
                symb.LoadFromBinary(br, version, context);
                AddSymbolBlindly(symb);
            }
            SymbolList.TrimExcess();
            SymbolList.Sort();
        }

        /// <summary>
        /// This method imports tags from the symbols in an XML file (typically one in the
        /// original language) into the matching symbols of this one.
        /// </summary>
        public override void ImportFromXML(string path, List<Tag> tagExclusionList, List<Tag> tagInclusionList, bool onlyMarkedTokens, SerializationContext context)
        {
            if (context == null) 
                context = new SerializationContext();


            Symbol symbImp,symbGot;

            // Never set true, so imported symbols with no ID match here are always dropped.
            bool canAdd = false;


            if (!File.Exists(path))
            {
                Console.WriteLine("Cannot find XML file " + path);
                return;
            }

            XmlTextReader xr = new XmlTextReader(path);
            xr.XmlResolver = null;
            while (xr.Read())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    switch (xr.Name)
                    {
                        case "Symbol":
                        case "S":
                            symbImp = Symbol.LoadFromXML(xr, ParentModel, context);
                            // Matching is by ID only, so this boss must already be sorted for
                            // GetSymbol to find it.
                            symbGot = GetSymbol(symbImp.ID);
                            if (symbGot == null)
                            {
                                if (canAdd)
                                    AddSymbol(symbImp);
                            }
                            else
                            {
                                if (!onlyMarkedTokens || symbGot.IsMarked)
                                    symbGot.ImportNewSymbolInfo(symbImp, tagExclusionList, tagInclusionList);
                            }
                            break;
                    }
                }
            }
            xr.Close();
        }

        public void ExportToXML(string path,List<Tag> tagInclusionList)
        {
        }



        /// <summary>
        /// When a symbol boss is loaded and exported, some placeholders are created to
        /// allow the raw data to be independant of actual and current raw datat file
        /// organizations.  This method converts these placehoders into real references
        /// to senses and symbol collections.
        /// </summary>
        /// <param name="checkMarkedOnly">True if we should check only marked symbols for placeholders.</param>
        /// <param name="removeMissing">True if challenged senses should be removed.</param>
        public override void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing)
        {
            SenseBoss senseBoss = ParentModel.SenseBoss;
            foreach (Symbol symb in SymbolList)
            {
                if (checkMarkedOnly)
                    if (symb.IsMarked == false)
                        continue;

                // Processing a symbol always clears its mark, so with checkMarkedOnly a second
                // call does nothing.
                symb.IsMarked = false;      // Un-select symbols as we process them.

                if (symb.SenseCount > 0)
                {
                    int invalidCount = 0;
                    for (int k = 0; k < symb.Senses.Length; ++k)
                        if (symb.Senses[k].IsPlaceholder)
                        {
                            // A sense ID not found in the sense boss leaves a null in the array.
                            symb.Senses[k] = senseBoss.GetSense(symb.Senses[k].ID);
                            if (symb.Senses[k] == null)
                                invalidCount++;
                        }
                    // Without removeMissing the nulls stay in Senses for callers to meet.
                    if (invalidCount > 0 & removeMissing)
                    {
                        List<Sense> list = new List<Sense>(symb.Senses);
                        while (list.Remove(null)) ;
                        // An emptied array becomes null rather than zero length.
                        if (list.Count == 0)
                            symb.Senses = null;
                        else
                            symb.Senses = list.ToArray();
                    }

                }
            }
            // Cleared even when checkMarkedOnly skipped symbols that may still hold placeholders.
            HasPlaceholders = false;
        }

        /// <summary>
        /// This clears the symbol list in the boss.
        /// </summary>
        public override void Clear()
        {
            SymbolList.Clear();
        }

        /// <summary>
        /// Normalizes each symbol in the list.
        /// </summary>
        public override void Normalize()
        {
            foreach (Symbol symb in SymbolList)
                symb.Normalize();
        }

        public void PurgeLegacyLabels()
        {
            // Passes whatever GetTagClass returns for "Legacy" to every symbol unchecked.
            TagClass tagClass = ParentModel.TagBoss.GetTagClass("Legacy");

            foreach (Symbol symbol in SymbolList)
                symbol.RemoveTagClass(tagClass);
        }

        /// <summary>
        /// This method moves all marked symbols to be flagged.
        /// </summary>
        public void CopyMarkedToFlagged()
        {
            foreach (Symbol s in SymbolList)
            {
                // Overwrites every flag, clearing flags on unmarked symbols, and then clears all
                // marks.
                s.IsFlagged = s.IsMarked;
                s.IsMarked = false;
            }

        }

        /// <summary>
        /// This method moves all flagged symbols to be marked.
        /// </summary>
        public void CopyFlaggedToMarked()
        {
            foreach (Symbol s in SymbolList)
            {
                // Overwrites every mark, clearing marks on unflagged symbols, and then clears all
                // flags.
                s.IsMarked = s.IsFlagged;
                s.IsFlagged = false;
            }


        }


    }
}
