/*
 * Models a symbol: a token that holds an ordered array of senses plus its own tags and labels. It
 * links senses to itself, saves and loads itself as XML (verbose or short element and attribute
 * names) or binary, merges data from an imported symbol, and builds display and search labels for
 * each Language. Both loaders turn sense IDs into Sense objects: they look them up in the
 * LanguageModel, or they create placeholder senses that carry only the ID when resolution is
 * skipped or the model has no senses. Label methods combine labels from each sense with the
 * symbol's own simple label list. Search labels are cached in arrays indexed by
 * Language.SymbolIndex, and SetSearchLabels must run before the search-label getters.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;


namespace Brevity
{
    /// <summary>
    /// Symbols order by ID through CompareTo; ID, Flags, Tags, SafetyLabel, ParentModel and the
    /// common serialization helpers are used unqualified, so they come from Token.
    /// </summary>
    public class Symbol : Token, IComparable<Symbol>
    {
        #region Constructors

        /// <summary>
        /// Leaves ParentModel null, so members that dereference it (binary loading, tag-list
        /// helpers, AddUnknownTags, CopyFromSymbol's placeholders) need a model assigned first.
        /// </summary>
        public Symbol(int id)
        {
            ID = id;
            ParentModel = null;
        }

        public Symbol(int id, LanguageModel model)
        {
            ID = id;
            ParentModel = model;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null rather than an empty array when there are no senses; RemoveSense and CopyFromSymbol
        /// keep to this and SenseCount maps null to 0. Order matters: index 0 is DefaultSense, and
        /// UseSenseOrder label lists follow this order.
        /// </summary>
        public Sense[] Senses { get; set; } = null;

        /// <summary>
        /// Filled by SetSoloSearchLabels for one language; null when that language gave no labels.
        /// </summary>
        public string[] SoloSearchLabels { get; set; } = null;

        /// <summary>
        /// One entry per Language.SymbolIndex, sized by the count of languages passed to
        /// SetSearchLabels, so each SymbolIndex must fall within that count. An entry stays null
        /// for a language with no labels, and the whole array is null when no language had any.
        /// </summary>
        private string[][] _allSearchLabels = null;
        /// <summary>
        /// Parallel to _allSearchLabels: true where at least one label of that language differed
        /// from its lowercase form.
        /// </summary>
        private bool[] _hasSearchCapitals = null;


        public SearchResult BestResult { get; set; } = null;


        /// <summary>
        /// Provides a sense count that maintains the same 0/null
        /// practice as all other properties in the Token object.
        /// </summary>
        public Int32 SenseCount
        {
            get
            {
                if (Senses != null)
                    return Senses.Length;
                return 0;
            }
        }

        /// <summary>
        /// Returns the first sense in the senses array, regardless of
        /// whether it is flagged or not. Use DefaultViableSense if you
        /// are looking for the first sense that is normally viewable/usable.
        /// </summary>
        public Sense DefaultSense
        {
            get
            {
                if (Senses != null && Senses.Length > 0)
                    return Senses[0];
                return null;
            }
        }


        /// <summary>
        /// Returns the first sense in the senses array that is not flagged.
        /// </summary>
        public Sense DefaultViableSense
        {
            get
            {
                // Returns null both when there are no senses and when no sense reports IsViable.
                if (SenseCount == 0)
                    return null;

                foreach (Sense s in Senses)
                {
                    if (s.IsViable)
                        return s;
                }

                return null;
            }
        }


        /// <summary>
        /// Returns true if the Symbol is a Library Symbol.
        /// </summary>
        public bool HasAnyLibraryTag
        {
            // True when the symbol carries a tag of the tag class named "Library".
            get { return (HasTagClass("Library")); }
        }

        #endregion

        #region Get and Set

        /// <summary>
        /// Returns null when there are no senses or the index is at or past the end.
        /// </summary>
        public Sense GetSense(int index)
        {
            if (Senses == null || index >= Senses.Length)
                return null;

            return Senses[index];
        }


        /// <summary>
        /// With ensureReciprocity, the sense first gets this symbol through AddSymbol, with false
        /// passed as its second argument. A sense whose ID is already present replaces that slot in
        /// place; otherwise the array grows by one through a copy. Example: senses with IDs [4, 9];
        /// adding another object with ID 9 overwrites slot 1, while adding ID 12 gives [4, 9, 12].
        /// </summary>
        public void AddSense(Sense sense, bool ensureReciprocity)
        {
            if (sense == null)
                return;

            if (ensureReciprocity && !sense.HasSymbol(this))
                sense.AddSymbol(this, false);

            // Try to replace an equivalent sense, otherwise add the new one.
            if (ReplaceSenseByID(sense))
            { }
            else
            {
                if (Senses == null)
                    Senses = new Sense[1];
                else
                {
                    var current = Senses;
                    Senses = new Sense[current.Length + 1];
                    Array.Copy(current, Senses, current.Length);
                }

                Senses[Senses.Length - 1] = sense;
            }
        }


        /// <summary>
        /// Orders by ID ascending. Comparing explicitly instead of returning ID minus symbol.ID
        /// avoids int overflow when the IDs are far apart, such as one near int.MinValue and one
        /// positive.
        /// </summary>
        public int CompareTo(Symbol symbol)
        {
            if (ID < symbol.ID)
                return -1;
            if (ID > symbol.ID)
                return 1;
            return 0;
        }

        #endregion

        #region Input/ Output

        /// <summary>
        /// Writes one element, "Symbol" or "S", holding the common token data, the sense IDs as a
        /// single comma-separated attribute, and then the tags. The senses attribute has to be
        /// written before SaveTagsGroupToXML, because XmlWriter accepts attributes only before any
        /// child content.
        /// </summary>
        public void SaveToXML(XmlWriter xw, SerializationContext context)
        {
            // Start with the root wrapper.
            if (context.UseVerboseNames)
                xw.WriteStartElement("Symbol");
            else
                xw.WriteStartElement("S");

            SaveCommonToXML(xw, context);

            if (SenseCount > 0)
            {
                // When both skip flags are set, only flagged senses are listed, and the attribute
                // is left out if none is flagged. Example: senses 3 (flagged), 7 and 11 (flagged)
                // give "3,11".
                if (context.SkipUnflaggedTokens && context.SkipInternalUnflaggedTokens)
                {
                    string s = null;
                    foreach (Sense sense in Senses)
                    {
                        if (sense.IsFlagged)
                        {
                            if (s == null)
                                s = sense.ID.ToString();
                            else
                                s = string.Format("{0},{1}", s, sense.ID);
                        }
                    }
                    if (s != null)
                    {
                        if (context.UseVerboseNames)
                            xw.WriteAttributeString("Senses", s.ToString());
                        else
                            xw.WriteAttributeString("Ss", s.ToString());
                    }
                }
                else
                {
                    // Write senses as an attribute to the root element to save space.
                    int i1 = Senses[0].ID;
                    // Otherwise every sense ID is written in array order, e.g. "3,7,11". Indexing
                    // Senses[0] is valid because SenseCount > 0 was checked.
                    string s = i1.ToString();
                    for (int i2 = 1; i2 < Senses.Length; ++i2)
                        s = string.Format("{0},{1}", s, Senses[i2].ID);

                    if (context.UseVerboseNames)
                        xw.WriteAttributeString("Senses", s.ToString());
                    else
                        xw.WriteAttributeString("Ss", s.ToString());
                }
            }

            // Tags are written only when there are any.
            if (TagCount > 0)
                TagBoss.SaveTagsGroupToXML(xw, Tags, context);

            // Close the root wrapper.
            xw.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader to be on the symbol's start element. It reads attributes first and
        /// then child elements up to the closing tag. Both verbose and short names are accepted.
        /// The model is used only for sense and tag lookups; the returned symbol's ParentModel is
        /// left null.
        /// </summary>
        public static Symbol LoadFromXML(XmlTextReader xr, LanguageModel model, SerializationContext context)
        {
            Symbol symbol = new Symbol(0);

            try
            {
                List<Sense> senseList = new List<Sense>();
                List<Tag> tagList = new List<Tag>();
                // IsEmptyElement must be read before MoveToNextAttribute, because once the reader
                // sits on an attribute node the element's emptiness is no longer reported.
                bool empty = xr.IsEmptyElement;

                // Get attributes
                while (xr.MoveToNextAttribute())
                {
                    switch (xr.Name)
                    {
                        case "ID":
                            symbol.ID = Convert.ToInt32(xr.Value);
                            break;
                        case "Label":
                        case "L":
                            symbol.SafetyLabel = xr.Value;
                            break;
                        case "Flags":
                        case "F":
                            // Flags read from XML are OR-ed into the existing flags, not assigned
                            // over them.
                            symbol.Flags |= (TokenFlagsEnum)Convert.ToUInt32(xr.Value);
                            break;


                        case "Senses":
                        case "Ss":
                            string[] args = xr.Value.Split(',');
                            foreach (string arg in args)
                            {
                                // Without resolution, each ID becomes a placeholder sense. With
                                // resolution, IDs the model cannot find are dropped: "3,99", where
                                // the model has no sense 99, keeps only sense 3.
                                if (context.SkipSenseResolution || !model.HasSenses)
                                {
                                    Sense sense = new Sense(Convert.ToInt32(arg), model);
                                    sense.IsPlaceholder = true;
                                    senseList.Add(sense);
                                }
                                else
                                {
                                    Sense sense = model.GetSense(Convert.ToInt32(arg));
                                    if (sense != null)
                                        senseList.Add(sense);
                                }

                            }
                            break;

                        case "Tags":
                        case "Ts":
                            args = xr.Value.Split(',');
                            foreach (string arg in args)
                            {
                                // Each comma-separated piece is parsed as a composite tag
                                // reference and added to the pending tag list.
                                Tag tag = model.TagBoss.LoadTagFromXMLAttributeComposite(arg, TagTypeEnum.Generic, context);
                                tagList.Add(tag);
                            }
                            break;
                    }
                }

                // Get elements.  This will add to whatever was in the senses attribute.
                while (!empty)
                {
                    // A Tags/Ts child element assigns symbol.Tags outright, while Tag/T children
                    // and attribute tags collect in tagList and are added afterwards with
                    // AddTagsBlindly. The first EndElement seen here is treated as the symbol's
                    // own closing tag, and a failed Read ends the loop as well.
                    if (xr.Read())
                        switch (xr.NodeType)
                        {
                            case XmlNodeType.Element:
                                switch (xr.Name)
                                {
                                    case "Tags":
                                    case "Ts":
                                        symbol.Tags = model.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
                                        break;

                                    case "Tag":
                                    case "T":
                                        Tag tag = model.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
                                        tagList.Add(tag);
                                        break;


                                }
                                break;

                            case XmlNodeType.EndElement:
                                empty = true;
                                break;
                        }
                    else
                        empty = true;
                }

                // If there were tag elements, add them to the symbol.
                if (tagList.Count > 0)
                    symbol.AddTagsBlindly(tagList);

                // Add senses to symbol if there were any.
                if (senseList.Count > 0)
                    symbol.Senses = senseList.ToArray();

            }
            catch
            {
                // Any failure during loading becomes a new Exception whose message gives the
                // symbol ID read so far (0 if the ID attribute had not been parsed yet) and the
                // reader's current line.
                string s1 = string.Format("Symbol: {0}\r\nXML Line: {1}", symbol.ID, xr.LineNumber);
                throw new Exception(s1);
            }

            return symbol;
        }

        /// <summary>
        /// Binary layout, which LoadFromBinary reads in the same order: common token data, an Int16
        /// sense count, one Int32 ID per sense, then the tags. The Int16 cast limits the count to
        /// 32767.
        /// </summary>
        public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            SaveCommonToBinary(bw, version, context);

            int arraySize = SenseCount;
            // With both skip flags set, the count covers flagged senses only. Example: three
            // senses with two flagged write a count of 2.
            if (context.SkipUnflaggedTokens && context.SkipInternalUnflaggedTokens)
            {
                if (arraySize > 0)
                {
                    arraySize = 0;
                    foreach (Sense sense in Senses)
                    {
                        if (sense.IsFlagged)
                            arraySize++;
                    }
                }
            }
            bw.Write((Int16)arraySize);

            if (arraySize > 0)
            {
                // IDs are written for flagged senses, and for all senses when either include flag
                // is set.
                bool includeUnflagged = context.IncludeUnflaggedTokens || context.IncludeInternalUnflaggedTokens;
                foreach (Sense sense in Senses)
                    if (sense.IsFlagged || includeUnflagged)
                        bw.Write(sense.ID);
            }

            // Save tags.
            TagBoss.SaveTagsToBinary(bw, version, Tags, context);

        }

        /// <summary>
        /// Needs ParentModel set whenever the stream holds senses or tags, since it is dereferenced
        /// for both. With resolution, each slot takes whatever GetSense returns for its ID, whereas
        /// the XML loader skips IDs it cannot find.
        /// </summary>
        public void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
        {
            LoadCommonFromBinary(br, version, context);

            int senseCount = br.ReadInt16();
            if (senseCount > 0)
            {
                Senses = new Sense[senseCount];
                for (int i = 0; i < senseCount; i++)
                {
                    int n = br.ReadInt32();
                    if (context.SkipSenseResolution || !ParentModel.HasSenses)
                    {
                        Senses[i] = new Sense(n, ParentModel);
                        Senses[i].IsPlaceholder = true;
                    }
                    else
                        Senses[i] = ParentModel.GetSense(n);
                }
            }

            // Before version 5 the stream holds two tag blocks, composite tags and then symbol
            // tags. They are merged with the symbol tags first, so symbol [a] and composite [b]
            // give Tags [a, b]. From version 5 on there is a single block.
            if (version < 5)
            {
                Tag[] compositeTags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);

                Tag[] symbolTags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);

                if (symbolTags == null)
                    this.Tags = compositeTags;
                else
                {
                    List<Tag> tl = new List<Tag>(symbolTags);
                    if (compositeTags != null)
                        tl.AddRange(compositeTags);
                    this.Tags = tl.ToArray();
                }
            }
            else
                Tags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);
        }

        #endregion

        #region ToString

        /// <summary>
        /// The ID is zero-padded to five digits: ID 42 with label "cat" gives "00042 cat".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0:00000} {1}", ID, SafetyLabel);
        }
        #endregion

        #region Symbol-Specific

        /// <summary>
        /// First collects the incoming symbol's value tags whose value is "!NULL!". For each one it
        /// removes that tag core from this symbol and removes the literal tag from the incoming
        /// symbol, so the token-level merge no longer sees them. Senses are merged after the token
        /// merge.
        /// </summary>
        public void ImportNewSymbolInfo(Symbol symbol, List<Tag> tagExclusionList, List<Tag> tagInclusionList)
        {
            // If the original symbol has obsolete-null tags, remove them before importing the new tags.
            if (symbol.TagCount > 0)
            {
                List<Tag> tagList = new List<Tag>();
                foreach (Tag tag in symbol.Tags)
                {
                    if (tag is ValueTag && tag.Value == "!NULL!")
                        tagList.Add(tag);
                }
                foreach (Tag tag in tagList)
                {
                    RemoveTagCore(tag.TagCore);
                    symbol.RemoveLiteralTag(tag);
                }
            }

            // Let token merge in the general tags.
            ImportNewTokenInfo(symbol, tagExclusionList, tagInclusionList);

            // Now we're here for the senses.
            if (symbol.Senses != null)
            {
                // With no senses of its own, this symbol takes the incoming array reference
                // itself. Otherwise incoming senses not already present (by List.Contains) are
                // appended in their order. Example: [A, B] merged with [B, C] gives [A, B, C].
                if (Senses == null)
                    Senses = symbol.Senses;
                else
                {
                    List<Sense> senseList = new List<Sense>(Senses);
                    foreach (Sense sense in symbol.Senses)
                    {
                        if (!senseList.Contains(sense))
                            senseList.Add(sense);
                    }
                    Senses = senseList.ToArray();
                }
            }
        }

        /// <summary>
        /// List.Remove drops only the first occurrence, and an array emptied this way becomes null.
        /// With ensureReciprocity, this symbol is also removed from sense.Symbols, which likewise
        /// becomes null when empty; the sense is dereferenced there, so it must be non-null.
        /// </summary>
        public void RemoveSense(Sense sense, bool ensureReciprocity)
        {
            if (Senses != null && Senses.Length > 0)
            {
                List<Sense> senseList = new List<Sense>(Senses);
                senseList.Remove(sense);

                if (senseList.Count == 0)
                    Senses = null;
                else
                    Senses = senseList.ToArray();
            }

            if (ensureReciprocity && sense.Symbols != null && sense.Symbols.Length > 0)
            {
                List<Symbol> symbolList = new List<Symbol>(sense.Symbols);
                symbolList.Remove(this);

                if (symbolList.Count == 0)
                    sense.Symbols = null;
                else
                    sense.Symbols = symbolList.ToArray();
            }
        }


        /// <summary>
        /// Replaces the sense that has the same ID as the target sense.
        /// </summary>
        public bool ReplaceSenseByID(Sense targetSense)
        {
            // Only the first slot with a matching ID is replaced. AddSense relies on the false
            // result to decide when to append.
            if (SenseCount == 0)
                return false;

            for (int i = 0; i < Senses.Length; i++)
            {
                if (Senses[i].ID == targetSense.ID)
                {
                    Senses[i] = targetSense;
                    return true;
                }
            }
            return false;
        }

        public bool HasSense(Sense targetSense)
        {
            // Compares with ==, while HasSenseByID matches on ID alone.
            if (SenseCount == 0)
                return false;

            foreach (Sense sense in Senses)
            {
                if (sense == targetSense)
                    return true;
            }
            return false;
        }


        public bool HasSenseByID(int targetSenseID)
        {
            if (SenseCount == 0)
                return false;

            foreach (Sense sense in Senses)
            {
                if (sense.ID == targetSenseID)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Replaces the old sense with the new one using a reference comparison.
        /// </summary>
        public bool ReplaceSense(Sense oldSense, Sense newSense)
        {
            // Only the first slot equal to oldSense is overwritten; false when it is not found.
            if (SenseCount == 0)
                return false;

            for (int i = 0; i < SenseCount; i++)
            {
                if (Senses[i] == oldSense)
                {
                    Senses[i] = newSense;
                    return true;
                }
            }
            return false;
        }


        public Symbol MakeCopy()
        {
            // The copy keeps the same ID and model, but its senses are new placeholders carrying
            // only the IDs, not the original Sense objects.
            Symbol newSymbol = new Symbol(ID, ParentModel);
            newSymbol.CopyFromSymbol(this, true);
            return newSymbol;
        }

        public void CopyFromSymbol(Symbol sourceSymbol, bool copySenses)
        {
            Symbol targetSymbol = this;
            // Token-level data is copied first. Sense placeholders are then created against this
            // symbol's ParentModel, not the source's. Passing copySenses false, or a source with
            // no senses, leaves Senses null.
            targetSymbol.CopyFromToken(sourceSymbol);

            if (sourceSymbol.SenseCount == 0 || !copySenses)
                targetSymbol.Senses = null;
            else
            {
                targetSymbol.Senses = new Sense[sourceSymbol.Senses.Length];
                for (int i = 0; i < sourceSymbol.Senses.Length; i++)
                {
                    targetSymbol.Senses[i] = new Sense(sourceSymbol.Senses[i].ID, ParentModel);
                    targetSymbol.Senses[i].IsPlaceholder = true;
                }
            }
        }


        public string GetSenseLabels(string separator, Language language)
        {
            // Joins the labels in sense order. Example: labels ["a", "b"] with separator ", " give
            // "a, b"; no labels give "".
            return GetSenseLabels(separator, SenseLabelSortEnum.UseSenseOrder, language);
        }

        public string GetSenseLabels(string separator, SenseLabelSortEnum senseLabelSortType, Language language)
        {
            string output = "";

            List<string> labelList = GetAmalgamatedLabelList(senseLabelSortType, language);

            foreach (string label in labelList)
            {
                if (output.Length == 0)
                    output = label;
                else
                    output = string.Format("{0}{1}{2}", output, separator, label);
            }

            return output;
        }

        public bool HasSearchLabels()
        {
            // True once SetSearchLabels has found labels for at least one language.
            return (_allSearchLabels != null);
        }

        public bool HasSearchLabels(Language language)
        {
            if (language.SymbolIndex < 0 || _allSearchLabels == null)
                return false;

            return (_allSearchLabels[language.SymbolIndex] != null);
        }

        public bool HasSearchCapital(Language language)
        {
            // Reads the cached flag, so SetSearchLabels must first have been called with a
            // non-empty language list.
            if (language.SymbolIndex < 0)
                return false;

            return (_hasSearchCapitals[language.SymbolIndex]);
        }


        /// <summary>
        /// Returns null for a negative SymbolIndex, before any labels are set, or for a language
        /// that had no labels.
        /// </summary>
        public string[] GetSearchLabels(Language language)
        {
            if (language.SymbolIndex < 0 || _allSearchLabels == null)
                return null;

            return (_allSearchLabels[language.SymbolIndex]);
        }


        /// <summary>
        /// Clears both caches, then fills one entry per language from that language's simple label
        /// list. It returns false only for a null or empty list, and true even when no language
        /// yielded labels.
        /// </summary>
        public bool SetSearchLabels(List<Language> languageList, bool makeLower)
        {
            _allSearchLabels = null;
            _hasSearchCapitals = null;

            if (languageList == null || languageList.Count == 0)
                return false;

            _allSearchLabels = new string[languageList.Count][];
            _hasSearchCapitals = new bool[languageList.Count];

            // We're mainly worried with 'valid' symbols that have at
            // least one valid meaning.
            bool foundTokens = false;

            foreach (Language language in languageList)
            {
                List<string> labelList = GetSimpleLabelList(language);

                if (labelList.Count == 0)
                    continue;

                foundTokens = true;

                string[] labels = null;
                bool hasCapital = false;

                // Lowercased labels are stored, and the capital flag is set when lowering changed
                // any label. Example: ["Paris", "city"] is stored as ["paris", "city"] with the
                // flag true.
                if (makeLower)
                {
                    labels = new string[labelList.Count];
                    for (int i = 0; i < labelList.Count; i++)
                    {
                        labels[i] = labelList[i].ToLower();
                        if (string.CompareOrdinal(labels[i], labelList[i]) != 0)
                            hasCapital = true;
                    }
                }
                else
                {
                    // Labels keep their case and are passed through BrevityStringInterning.Intern;
                    // the capital flag is set the same way as in the lowercase branch.
                    labels = new string[labelList.Count];
                    for (int i = 0; i < labelList.Count; i++)
                    {
                        string s = labelList[i];
                        labels[i] = BrevityStringInterning.Intern(s);
                        if (string.CompareOrdinal(s, s.ToLower()) != 0)
                        {
                            hasCapital = true;
                        }
                    }
                }

                _allSearchLabels[language.SymbolIndex] = labels;
                _hasSearchCapitals[language.SymbolIndex] = hasCapital;
            }
            // When no language produced labels, the label array is dropped so HasSearchLabels()
            // reports false; _hasSearchCapitals stays allocated with every entry false.
            if (!foundTokens)
                _allSearchLabels = null;

            return true;
        }

        public bool SetSoloSearchLabels(Language language, bool makeLower)
        {
            // Reset first so a previous run's flag does not survive when labels are missing or
            // have no capitals.
            HasSoloSearchCapital = false;

            List<string> labelList = GetSimpleLabelList(language);

            if (labelList.Count > 0)
            {
                if (makeLower)
                {
                    SoloSearchLabels = new string[labelList.Count];

                    for (int i = 0; i < labelList.Count; i++)
                    {
                        SoloSearchLabels[i] = labelList[i].ToLower();
                        if (string.CompareOrdinal(SoloSearchLabels[i], labelList[i]) != 0)
                            HasSoloSearchCapital = true;
                    }
                }
                else
                {
                    // The labels are stored as they are (not interned), and the check stops at the
                    // first label that has a capital.
                    SoloSearchLabels = labelList.ToArray();
                    foreach (string label in labelList)
                    {
                        if (string.CompareOrdinal(label, label.ToLower()) != 0)
                        {
                            HasSoloSearchCapital = true;
                            break;
                        }
                    }
                }
                return true;
            }

            SoloSearchLabels = null;
            return false;
        }


        public override bool HasAllAmalgamatedSenseLabels(Language language)
        {
            // False when there are no senses; otherwise every sense must give this symbol at least
            // one amalgamated label in the language.
            if (SenseCount == 0)
                return false;

            foreach (Sense sense in Senses)
            {
                if (sense.GetAmalgamatedLabelList(this, language).Count == 0)
                    return false;
            }
            return true;
        }

        public override bool HasSomeAmalgamatedSenseLabels(Language language)
        {
            // True as soon as any sense gives at least one amalgamated label in the language.
            if (SenseCount == 0)
                return false;

            foreach (Sense sense in Senses)
            {
                if (sense.GetAmalgamatedLabelList(this, language).Count > 0)
                    return true;
            }
            return false;
        }
        #endregion

        #region Get Labels

        public override List<string> GetAmalgamatedLabelList(Language language)
        {
            return GetAmalgamatedLabelList(SenseLabelSortEnum.UseSenseOrder, language, false);
        }

        public override List<string> GetAmalgamatedLabelList(SenseLabelSortEnum senseLabelSortType, Language language)
        {
            return GetAmalgamatedLabelList(senseLabelSortType, language, false);
        }

        /// <summary>
        /// Gathers distinct labels from each sense's simple labels in sense order and, when asked,
        /// appends the symbol's own simple labels. It then orders the list by the requested sort
        /// type; with UseSenseOrder no further step is needed.
        /// </summary>
        public List<string> GetAmalgamatedLabelList(SenseLabelSortEnum senseLabelSortType, Language language, bool addLegacyLabels)
        {
            List<string> output = new List<string>();

            if (SenseCount == 0)
                return output;

            foreach (Sense sense in Senses)
            {
                foreach (string label in sense.GetSimpleLabelList(language))
                {
                    if (!output.Contains(label))
                        output.Add(label);
                }
            }
            if (addLegacyLabels)
            {
                List<string> labelList = GetSimpleLabelList(language);
                if (labelList.Count > 0)
                {
                    foreach (string label in labelList)
                    {
                        if (!output.Contains(label))
                            output.Add(label);
                    }
                }
            }
            // If legacy info, start with legacy.
            if (senseLabelSortType == SenseLabelSortEnum.UseLegacyInfo)
            {
                List<string> legacyList = new List<string>();

                // The symbol's own labels that also occur in the output go first, in their own
                // order, and the rest follow. Example: sense labels [b, a, c] with own labels [c,
                // a] give [c, a, b].
                List<string> labelList = GetSimpleLabelList(language);

                // If legacy info is available, add the labels
                // appropriate for this language in legacy order.
                if (labelList.Count > 0)
                {
                    foreach (string label in labelList)
                    {
                        if (output.Contains(label))
                            legacyList.Add(label);
                    }
                }
                // If we don't have legacy info, but we DO have a symbol-based
                // safety label and 2 or more labels, put it at the front of the list.
                else if (output.Contains(SafetyLabel) && output[0] != SafetyLabel)
                {
                    legacyList.Add(SafetyLabel);
                }
                if (legacyList.Count > 0)
                {
                    // Assemble list of remaining labels.
                    foreach (string label in output)
                    {
                        // Don't add anything we already dealt with.
                        if (!legacyList.Contains(label))
                            legacyList.Add(label);
                    }
                    output = legacyList;
                }
                // Fine, don't need to sort. Done.
            }
            // Else if alphabetic order specified, do that.
            else if (senseLabelSortType == SenseLabelSortEnum.UseAlphabetic)
            {
                // Ordinal order compares character codes, so "Zebra" sorts before "apple".
                output.Sort(delegate (string s1, string s2) {
                    return string.CompareOrdinal(s1, s2);
                });
            }
            // Else if we're sorted by sense order, the list was populated
            // in such a way that no additional sorting is necessary.

            return output;
        }

        public List<Tag> GetAmalgamatedTagList(string compositeName)
        {
            // Looks up the tag class by name through the model's TagBoss, so ParentModel must be
            // set; the list is then built over this symbol's senses.
            return GetAmalgamatedTagList(ParentModel.TagBoss.GetTagClass(compositeName));
        }

        public List<Tag> GetAmalgamatedTagList(TagClass tagClass)
        {
            return GetAmalgamatedTagList(Senses, tagClass);
        }


        public List<Tag> GetAmalgamatedCategoryList()
        {
            return GetAmalgamatedTagList(ParentModel.TagBoss.CategoryTagClass);
        }


        public List<Tag> GetAmalgamatedPOSList()
        {
            return GetAmalgamatedTagList(ParentModel.TagBoss.GetTagClass("POS"));
        }
        #endregion

        #region Tag-Related

        public void AddUnknownTags()
        {
            // Adds every tag core named "???" whose tag class has symbol focus, except those in
            // the class named "Style".
            foreach (KeyValuePair<string, TagCore> kvp in ParentModel.TagBoss.TagDictionary)
            {
                TagCore tagCore = kvp.Value;

                if (tagCore.TagClass.HasFocus(TagFocusEnum.Symbol) && tagCore.TagClass.Name != "Style")
                {
                    if (tagCore.Name == "???")
                        AddTag(tagCore);
                }
            }
        }
        #endregion


        #region Label Info

        /// <summary>
        /// Convenience method, provided just for API users who don't want to bother with importing Sense
        /// into whatever environment is using this call.
        /// </summary>
        public string GetBestLabel(Language language)
        {
            return GetBestLabel(null, language, false);
        }


        /// <summary>
        /// Preference order when the language has senses: the given or first sense's default lexeme
        /// lemma, then its first lexeme label, then that sense's SafetyLabel, which is returned
        /// even if null. Only when the language has no senses, or the symbol has none, does it fall
        /// back to the symbol's first simple label, then SafetyLabel (if allowed or the language is
        /// English), else null.
        /// </summary>
        public string GetBestLabel(Sense defaultSense, Language language, bool allowSafetyLabel)
        {
            if (language.HasSenses)
            {
                if (defaultSense == null)
                    defaultSense = DefaultSense;

                if (defaultSense != null)
                {
                    if (defaultSense.GetDefaultLexeme(language) != null)
                        return defaultSense.GetDefaultLexeme(language).LemmaFromParteme;

                    List<string> lexemeLabelList = defaultSense.GetLexemeLabelList(language, true);
                    if (lexemeLabelList.Count > 0)
                        return lexemeLabelList[0];
                    return defaultSense.SafetyLabel;
                }
            }

            List<string> labelList = GetSimpleLabelList(language);
            if (labelList != null && labelList.Count > 0)
                return labelList[0];

            if (allowSafetyLabel || language.IsEnglish)
                return SafetyLabel;

            return null;
        }


        /// <summary>
        /// Returns null when there are no senses or the language has no senses. An empty label
        /// selects the first sense's default lexeme directly.
        /// </summary>
        public Lexeme GetBestLexeme(string label, Language language)
        {
            Lexeme firstMatchLexeme = null;
            if (SenseCount == 0)
                return null;

            if (!language.HasSenses)
                return null;

            if (String.IsNullOrEmpty(label))
            {
                if (DefaultSense != null)
                    return DefaultSense.GetDefaultLexeme(language);
                else
                    return null;
            }

            foreach (Sense sense in Senses)
            {
                Lexeme[] lexemes = sense.GetLexemes(language);

                if (lexemes != null && lexemes.Length > 0)
                {
                    foreach (Lexeme lexeme in lexemes)
                    {
                        // An exact ordinal match returns at once. The first case-insensitive match
                        // is only remembered, so an exact match in a later sense or lexeme still
                        // wins over it.
                        if (string.CompareOrdinal(lexeme.LemmaFromParteme, label) == 0)
                            return lexeme;
                        else if (firstMatchLexeme == null && string.Compare(lexeme.LemmaFromParteme, label, true) == 0)
                            firstMatchLexeme = lexeme;

                        // If the language uses an inflector, see if we can prefer labels that include
                        // forms other than the lemma-from-parteme ("Default Lemma"), to minimize 
                        // mismatch between the original label and the one we pick here.

                        if (language.HasInflector)
                        {
                            // Inflected forms of the lexeme's parteme are checked the same way.
                            // Example: label "Runs" against a lemma "run" with the form "runs" is
                            // remembered as a case-insensitive match and returned if nothing exact
                            // turns up.
                            var inflectedFormList = language.LemmaBoss.GetAllInflectedForms(lexeme.ParentParteme);
                            if (inflectedFormList != null && inflectedFormList.Count > 0)
                            {
                                foreach (string form in inflectedFormList)
                                {
                                    if (string.CompareOrdinal(form, label) == 0)
                                        return lexeme;
                                    else if (firstMatchLexeme == null && string.Compare(form, label, true) == 0)
                                        firstMatchLexeme = lexeme;
                                }
                            }
                        }
                    }
                }
            }
            // Without any match it falls back to the first sense's default lexeme.
            if (firstMatchLexeme != null)
                return firstMatchLexeme;
            else
                return DefaultSense.GetDefaultLexeme(language);
        }


        /// <summary>
        /// For native languages, the given sense's labels come first; other senses are added when
        /// allowed or when the given sense gave nothing. The symbol's own simple labels are then
        /// appended without duplicates for any language.
        /// </summary>
        public List<string> GetLabelList(Sense defaultSense, Language language, bool allowOtherSenses)
        {
            List<string> labelList = new List<string>();

            // The senses engine is defunct without a language callback,
            // so obviously...
            if (language.IsNative)
            {
                // This will handle defaultSense == null, just never assume
                // in an API call that the defaultSense is knowable.
                if (defaultSense != null)
                    defaultSense.SupplementLabelList(labelList, language);

                if (labelList.Count == 0)
                    allowOtherSenses = true;

                if (labelList.Count == 0)
                    allowOtherSenses = true;

                if (allowOtherSenses && SenseCount > 0)
                {
                    foreach (Sense s in Senses)
                    {
                        // We already got the first list.
                        if (s == defaultSense)
                            continue;

                        s.SupplementLabelList(labelList, language);
                    }
                }
            }

            foreach (string label in GetSimpleLabelList(language))
            {
                if (!labelList.Contains(label))
                    labelList.Add(label);
            }

            // Only native languages get a fallback: the given sense's SafetyLabel, else the first
            // sense's, else the symbol's. Non-native languages with no labels get an empty list.
            if (labelList.Count == 0 && language.IsNative)
            {
                // If we got through all that to here, see if
                // use the symbols's safety label, for lack of any
                // better idea.
                if (defaultSense != null)
                {
                    labelList.Add(defaultSense.SafetyLabel);
                }
                else if (DefaultSense != null)
                {
                    // Given language callback, we got nothing, give it the name of the default sense.
                    labelList.Add(DefaultSense.SafetyLabel);
                }
                else
                {
                    // Try the symbol's safety label as a last-ditch.
                    labelList.Add(SafetyLabel);
                }
            }
            // else, returning an empty list so the caller knows there are no labels to give.
            return labelList;
        }


        public bool HasAnyLabels(Sense defaultSense, Language language, bool allowOtherSenses)
        {
            // Builds the full label list on each call, with the same arguments GetLabelList would
            // get.
            if (GetLabelList(defaultSense, language, allowOtherSenses).Count > 0)
                return true;
            else
                return false;
        }

        public bool HasMultipleLabels(Sense defaultSense, Language language, bool allowOtherSenses)
        {
            if (GetLabelList(defaultSense, language, allowOtherSenses).Count > 1)
                return true;
            else
                return false;
        }


        public string GetNextLabel(string currentLabel, Sense defaultSense, Language language, bool allowOtherSenses)
        {
            // The list is always built with other senses allowed. Labels cycle and wrap around:
            // with [a, b, c], "c" gives "a". A label not in the list, or a list shorter than two,
            // returns currentLabel.
            List<string> labelList = GetLabelList(defaultSense, language, true);

            if (labelList.Count < 2)
                return currentLabel;
            for (int i = 0; i < labelList.Count; i++)
            {
                if (string.Compare(labelList[i], currentLabel) == 0)
                {
                    if (i + 1 == labelList.Count)
                        return labelList[0];
                    else
                        return labelList[i + 1];
                }
            }
            return currentLabel;
        }
        #endregion
        /// <summary>
        /// Sets the flag on this symbol, on each sense, and for each listed language on every
        /// lexeme of that sense and on its parent parteme. The language list is enumerated once per
        /// sense, so it must be non-null whenever there are senses.
        /// </summary>
        public void FlagRelatedTokens(bool isFlagged, List<Language> senseLanguageList)
        {
            IsFlagged = isFlagged;

            if (SenseCount == 0)
                return;

            foreach (Sense sense in Senses)
            {
                sense.IsFlagged = isFlagged;

                foreach (Language language in senseLanguageList)
                {
                    Lexeme[] lexemes = sense.GetLexemes(language);
                    if (lexemes != null && lexemes.Length > 0)
                    {
                        foreach (Lexeme lexeme in lexemes)
                        {
                            lexeme.IsFlagged = isFlagged;
                            lexeme.ParentParteme.IsFlagged = isFlagged;
                        }
                    }
                }
            }
        }
    }
}
