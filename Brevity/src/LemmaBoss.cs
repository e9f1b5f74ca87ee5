namespace Brevity
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    ///     A LemmaBoss handles Lexemes and Partemes. 
    ///     <para />
    ///     The dictionary is an mixture of TST and standard. 
    ///     The distinction is as follows.
    ///     The TST, a three way search trie, is the fastest when accessing 
    ///     words serially, though it doesn't really matter for look-up since 
    ///     you only need one word at a time. Still, in use, it speeds up the 
    ///     normal processes. However, it is considerably slower to build, 
    ///     though this happens only once.
    ///     <para />
    ///     In the end, the TST seems to work faster than the standard 
    ///     dictionary for things like inflection but slower for normal 
    ///     processes. Inflection for a 500,000 token size looks up all 
    ///     forms of a word in 0.1 miliseconds with the TST and 10.0 ms 
    ///     with the standard dictionary (a Dictionary<string, List<Parteme>>).
    ///     <para />
    ///     In the tested present state of lack of optimization (and presently 
    ///     this is faster than .NET string switches and SortedLists) the 
    ///     building speed of the standard is about 5x faster for the 
    ///     creation speed for 500,000 tokens (and if you need a sorted list 
    ///     the dictionary can make it in 143 ms versus over 5 seconds).
    /// </summary>
    public class LemmaBoss : TokenBoss
    {
        #region Fields and Properties

        // Constants
        public const int DefaultUserFrequency = 10;

        // Public Properties
        public List<Lexeme> LexemeList { get; set; }
        public List<Parteme> PartemeList { get; set; }
        public Inflector Inflector { get; set; }
        public Inflector PhonologyInflector { get; set; }
        public int HighestPartemeID { get; set; }
        public int HighestLexemeID { get; set; }
        public Language Language { get; set; }

        public bool UseStandardDictionary { get; set; }

        private Dictionary<string, List<Parteme>> _standardDictionary;
        private TstDictionary _tstDictionary;

        private Dictionary<string, List<Parteme>> _phonologyDictionary;
        public bool IsIndexed;

        public int LexemeCount => LexemeList.Count;
        public int PartemeCount => PartemeList.Count;
        public bool UseTSTDictionary
        {
            get => !UseStandardDictionary;
            set => UseStandardDictionary = !value;
        }
        public bool HasLexemes => LexemeCount > 0;

        public bool HasInflector
        {
            get
            {
                if (Inflector != null)
                {
                    return true;
                }

                return false;
            }
        }

        public bool HasPhonologyInflector
        {
            get
            {
                if (PhonologyInflector != null)
                {
                    return true;
                }

                return false;
            }
        }

        public override int TokenCount => PartemeCount;

        #endregion Fields and Properties

        #region Basic Methods

        public LemmaBoss(Language language, LanguageModel model)
        {
            ParentModel = model;
            Initialize(language);
        }

        public IEnumerator<Parteme> GetEnumerator()
        {
            foreach (var parteme in PartemeList)
            {
                yield return parteme;
            }
        }

        public IEnumerator<Lexeme> GetLexemeEnumerator()
        {
            foreach (var lexeme in LexemeList)
            {
                yield return lexeme;
            }
        }

        public override IEnumerator<Token> GetTokenEnumerator()
        {
            foreach (var parteme in PartemeList)
            {
                yield return parteme;
            }
        }

        public override List<Token> GetTokenList()
        {
            var tokenList = new List<Token>(PartemeCount);
            foreach (var parteme in PartemeList)
            {
                tokenList.Add(parteme);
            }

            return tokenList;
        }

        #endregion Basic Methods

        #region Set Up and Tear Down

        public void Initialize(Language language)
        {
            Initialize(language, false);
        }

        public void Initialize(Language language, bool useStandardDictionary)
        {
            UseStandardDictionary = useStandardDictionary;

            LexemeList = new List<Lexeme>();
            PartemeList = new List<Parteme>();

            // Only the index in use is created. The other stays as it was until a later Initialize
            // chooses it.
            if (useStandardDictionary)
            {
                _standardDictionary = new Dictionary<string, List<Parteme>>();
            }
            else
            {
                _tstDictionary = new TstDictionary(true);
            }

            _phonologyDictionary = new Dictionary<string, List<Parteme>>();

            if (language != null)
            {
                SetLanguage(language);
            }
        }

        /// <summary>
        ///     Sets up the lemma boss with a new or existing 
        ///     language (though existing might overwrite 
        ///     some work).
        /// </summary>
        /// <param name="isoLanguageName">The name of the language</param>
        public void SetLanguage(string isoLanguageName)
        {
            SetLanguage(ParentModel.CultureBoss.GetLanguageFromISOLanguageName(isoLanguageName, false));
        }

        public void SetLanguage(Language language)
        {
            if (language == null)
            {
                // A null language stops setup before any inflector paths are read.
                throw new Exception("Unknown Language in LemmaBoss constructor.");
            }

            Language = language;
            // The language points back to this boss, so a boss serves one language at a time.
            Language.LemmaBoss = this;
            ResetInflectors();
        }

        public override void Clear()
        {
            LexemeList = new List<Lexeme>();
            PartemeList = new List<Parteme>();
            if (UseStandardDictionary)
            {
                _standardDictionary = new Dictionary<string, List<Parteme>>();
            }
            else
            {
                _tstDictionary = new TstDictionary(true);
            }

            _phonologyDictionary = new Dictionary<string, List<Parteme>>();
        }

        public override void Normalize()
        {
            foreach (var parteme in PartemeList)
            {
                parteme.Normalize(Language);
            }

            foreach (var lexeme in LexemeList)
            {
                lexeme.Normalize();
            }
        }

        public void ResetInflectors()
        {
            // An inflector is replaced only when its file exists. Otherwise the previous inflector
            // stays.
            var inflectorPath = ParentModel.CultureBoss.GetInflectorPath(Language);
            if (!String.IsNullOrEmpty(inflectorPath) && File.Exists(inflectorPath))
            {
                Inflector = new Inflector(Language);
                Inflector.LoadAffixes(inflectorPath);
            }

            inflectorPath =
                ParentModel.CultureBoss.GetPhonologyInflectorPath(Language);
            if (!String.IsNullOrEmpty(inflectorPath) && File.Exists(inflectorPath))
            {
                PhonologyInflector = new Inflector(Language);
                PhonologyInflector.IsPhonological = true;
                PhonologyInflector.LoadAffixes(inflectorPath);
            }
        }

        #endregion Set Up and Tear Down

        #region Adding and Removing

        /// <summary>
        ///     Adds a parteme from a model. Just one, so make a model first.
        /// </summary>
        /// <param name="modelParteme">The model to use</param>
        public Parteme AddPartemeFromModel(Parteme modelParteme)
        {
            // Check to see if you already have this parteme
            var parteme = GetExactParteme(modelParteme.Lemma, modelParteme.POS, modelParteme.Qualifier);
            if (parteme != null)
            {
                return parteme;
            }

            // Frequency and the Irregulars reference are taken from the model. This code assigns
            // that reference rather than building a new array.
            parteme = new Parteme(GetNextPartemeID(), ParentModel)
                          {
                              Lemma = modelParteme.Lemma,
                              POS = modelParteme.POS,
                              Qualifier = modelParteme.Qualifier,
                              Frequency = modelParteme.Frequency,
                              Irregulars = modelParteme.Irregulars
                          };

            if (parteme.Lemma != parteme.Lemma.ToLower())
            {
                parteme.HasCapital = true;
            }

            // The parteme is indexed (when indexing is on) before its new lexeme is attached.
            AddParteme(parteme, false);

            var lexeme = new Lexeme(GetNextLexemeID(), ParentModel);
            AddLexemeBlindly(lexeme);

            parteme.AddLexeme(lexeme);
            return parteme;
        }

        public Lexeme AddLexeme(string word, PartOfSpeech pos, QualifierEnum qualifier)
        {
            return AddLexeme(word, pos, qualifier, -1);
        }

        public Lexeme AddLexeme(string word, PartOfSpeech pos, QualifierEnum qualifier, int lexemeID)
        {
            // Check to see if you already have this parteme
            var parteme = GetExactParteme(word, pos, qualifier);
            if (parteme == null)
            {
                // Need to address anythings not as actual values, only finds.
                if (qualifier == QualifierEnum.Anything)
                {
                    qualifier = QualifierEnum.None;
                }

                parteme = new Parteme(GetNextPartemeID(), ParentModel)
                              {
                                  Lemma = word,
                                  POS = pos,
                                  Qualifier = qualifier
                              };

                if (word != word.ToLower())
                {
                    parteme.HasCapital = true;
                }

                AddParteme(parteme, false);
            }

            // An ID of -1 lets AddLexeme(Lexeme) pick the next ID after the last one in the list.
            var lexeme = new Lexeme(lexemeID, ParentModel);
            AddLexeme(lexeme);
            parteme.AddLexeme(lexeme);

            return lexeme;
        }

        public void AddLexeme(Lexeme lexeme)
        {
            // If the lexeme doesn't already have an ID, use the next ID from 
            // HighestLexemeID
            if (lexeme.ID < 0)
            {
                if (LexemeCount == 0)
                {
                    lexeme.ID = 1;
                }
                else
                {
                    // The new ID follows the ID of the last element, which relies on LexemeList
                    // being kept in ID order. A last ID of 41 gives 42.
                    lexeme.ID = LexemeList[LexemeList.Count - 1].ID + 1;
                }

                // Appense the lexeme to the sorted list.
                LexemeList.Add(lexeme);
            }
            else
            {
                // Append the lexeme at the end of the sorted list. 90% of the time this is chronologically valid.
                LexemeList.Add(lexeme);

                // If the second to last lexeme's ID was larger than this one, sort the list.
                if (LexemeList.Count > 1 && LexemeList[LexemeList.Count - 2].ID > lexeme.ID)
                {
                    // Nope, sort the whole lexeme list. Not very efficient but it's a necessity when dealing with a cutback.
                    LexemeList.Sort();
                }
            }

            // If necessary, adjust the HighestLexemeID to match the lexeme
            lexeme.ParentModel = ParentModel;
            if (lexeme.ID > HighestLexemeID)
            {
                HighestLexemeID = lexeme.ID;
            }
        }

        /// <summary>
        /// If you think you're safe, you can make a lexeme within
        /// a sorted list this way, but only at the end.
        /// </summary>
        /// <param name="lexeme"></param>
        public void AddLexemeBlindly(Lexeme lexeme)
        {
            LexemeList.Add(lexeme);

            // If necessary, adjust the HighestLexemeID to match the lexeme
            lexeme.ParentModel = ParentModel;
            if (lexeme.ID > HighestLexemeID)
            {
                HighestLexemeID = lexeme.ID;
            }
        }

        public void AddParteme(Parteme parteme, bool delayPartemeIndexing)
        {
            if (delayPartemeIndexing == false)
            {
                IndexParteme(parteme, true);
            }

            if (parteme.ID > HighestPartemeID)
            {
                HighestPartemeID = parteme.ID;
            }

            // Append the parteme at the end of the sorted list.
            PartemeList.Add(parteme);
        }

        /// <summary>
        ///     Removes a parteme. Normally this is due to a lack of 
        ///     lexemes. This is a BIG ocurrance, since the parteme 
        ///     can be in a whole range of places, not to mention the 
        ///     lexemes within, herein.
        /// </summary>
        /// <param name="parteme">The parteme to remove</param>
        /// <returns>True on success</returns>
        public bool RemoveParteme(Parteme parteme)
        {
            if (parteme.HasLexemes)
            {
                throw new Exception("Can't remove parteme with lexemes");
            }

            UnindexParteme(parteme);

            // The highest ID drops by one only when the top parteme is removed. It is not
            // recomputed from the remaining list.
            if (parteme.ID == HighestPartemeID)
            {
                HighestPartemeID--;
            }

            PartemeList.Remove(parteme);

            return true;
        }

        /// <summary>
        ///     Detaches this parteme from its dictionary, but leaves the 
        ///     lemma intact.
        /// </summary>
        public void DetachParteme(Parteme parteme)
        {
            UnindexParteme(parteme);
        }

        /// <summary>
        ///     Attaches a parteme into the parteme dictionary. 
        ///     This means trusting that it has the tags and the 
        ///     irregulars and the lemma set up correctly.
        /// </summary>
        public void AttachParteme(Parteme parteme)
        {
            IndexParteme(parteme, true);
        }

        /// <summary>
        ///     Removes a lexeme from the lexeme list (does not check to see if you deserve it). If this brings a parteme 
        ///     down to 0 lexemes, removes it from the parteme list.
        /// </summary>
        /// <param name="lexeme">The lexeme to remove</param>
        /// <param name="ensureReciprocity">Whether or not to remove any lexeme references from the sense</param>
        /// <returns>true on success</returns>
        public bool RemoveLexeme(Lexeme lexeme, bool ensureReciprocity)
        {
            if (lexeme == null)
            {
                return false;
            }

            // BinarySearch needs LexemeList sorted by the lexeme comparison. A negative index
            // means the lexeme is absent, and the method returns false without changing anything.
            var index = LexemeList.BinarySearch(lexeme);
            if (index < 0)
            {
                return false;
            }

            LexemeList.RemoveAt(index);

            // If the lexeme has a parent parteme, and the ensureReciprocity 
            // flag is true, make sure the parent parteme doesn't still 
            // hold it, and tell any Sense to which it may belong that it no 
            // longer stands for that lexeme.
            if (lexeme.ParentParteme != null)
            {
                lexeme.ParentParteme.RemoveLexeme(lexeme);

                // If that tag removal has dropped the lexeme count to 0, 
                // pack up the parteme and send it home.
                if (!lexeme.ParentParteme.HasLexemes)
                {
                    RemoveParteme(lexeme.ParentParteme);
                }

                lexeme.ParentParteme = null;
            }

            if (ensureReciprocity && lexeme.Sense != null)
            {
                lexeme.Sense.RemoveLexeme(lexeme, Language);
            }

            return true;
        }

        #endregion Adding and Removing

        #region Retrieving

        /// <summary>
        /// Gets the next parteme ID as determined by the HighestPartemeID.
        /// </summary>
        /// <returns>The next ID</returns>
        public int GetNextPartemeID()
        {
            return HighestPartemeID + 1;
        }

        /// <summary>
        /// Gets the next lexeme ID as determined by the HighestLexemeID. Since this 
        /// winds up being the first step some other mechanism that creates lexemes 
        /// goes through, it also confirms that the list is in the correct order and 
        /// tallies the high lexeme ID, if it is not.
        /// </summary>
        /// <returns>The next ID</returns>
        public int GetNextLexemeID()
        {
            // An empty list always yields 1, whatever HighestLexemeID holds.
            if (LexemeList.Count == 0)
            {
                return 1;
            }

            // Lexemes appended with larger IDs than HighestLexemeID, for example during a load,
            // pull the counter up. The next ID then stays above the last element.
            if (LexemeList[LexemeList.Count - 1].ID > HighestLexemeID)
            {
                HighestLexemeID = LexemeList[LexemeList.Count - 1].ID;
            }

            return HighestLexemeID + 1;
        }

        /// <summary>
        /// Gets the lexeme itself from a lexemeID.
        /// <para />
        /// First, uses the binary search tool, which is valid without checking 
        /// order. Done this way so GetLexeme can be used to check 
        /// the sequencing of the word list.
        /// </summary>
        /// <param name="lexemeID">The lexeme's ID</param>
        /// <returns>The lexeme with a matching ID</returns>
        public Lexeme GetLexeme(int lexemeID)
        {
            // The probe lexeme exists only for the comparison and carries no model.
            var index = LexemeList.BinarySearch(new Lexeme(lexemeID, null));
            if (index < 0)
            {
                return null;
            }

            return LexemeList[index];
        }

        /// <summary>
        /// Gets a Parteme object from a valid ID. Note that this is not the same as 
        /// ParetemeList[index], which accesses via index. This is the exact ID, so 
        /// this method doesn't even exist in TokenBoss, as it's in teh objects in the list.
        /// </summary>
        /// <param name="partemeID">A valid ID number</param>
        /// <returns></returns>
        public Parteme GetParteme(int partemeID)
        {
            foreach (var lexeme in LexemeList)
            {
                if (lexeme.ParentParteme.ID == partemeID)
                {
                    return lexeme.ParentParteme;
                }
            }

            if (PartemeList != null)
            {
                foreach (var parteme in PartemeList)
                {
                    if (parteme.ID == partemeID)
                    {
                        return parteme;
                    }
                }
            }

            return null;
        }

        public override Token GetToken(int tokenID)
        {
            return GetParteme(tokenID);
        }

        #endregion Retrieving

        #region File Input and Output
        #region XML

        public override void SaveToXML(string path, int version, SerializationContext context)
        {
            var xmlSettings = context.GetXMLWriterSettings();
            var xw = XmlWriter.Create(path, xmlSettings);

            SaveToXML(xw, version, context);

            xw.Close();
        }

        public override void SaveToXML(XmlWriter xw, int version, SerializationContext context)
        {
            var sortList = context.SortPartemes;
            var useKeys = context.UseKeysForTags;

            // Double set up to allow user decisions to be stored (IncludeUnmarkedTokens 
            // is a great example) is resolved at top level in this function.
            context.UseKeysForTags = false;

            xw.WriteStartElement("Lemmas");

            xw.WriteAttributeString("Storage", context.StorageMethod.ToString());
            if (context.IncludeHighestID)
            {
                xw.WriteAttributeString("HighestPartemeID", HighestPartemeID.ToString());
                xw.WriteAttributeString("HighestLexemeID", HighestLexemeID.ToString());
            }

            // Language is specific to Lexeme File format (IncludeLanguage is not a choice)
            if (version >= 11)
            {
                xw.WriteAttributeString(
                    "ISO",
                    Language.ISOName);
            }

            if (context.UseKeysForTags)
            {
                ParentModel.TagBoss.SaveKeysToXML(xw, context);
            }

            // Pass 1 - Write Out All Defined Tokens
            List<Parteme> partemeWriteList = null;
            if (sortList)
            {
                partemeWriteList = GetAlphabeticPartemeList(false);
            }
            else
            {
                // Partemes are written from a copy, so changes to PartemeList while writing do not
                // disturb the loop.
                partemeWriteList = GetPartemeListCopy();
            }

            foreach (var parteme in partemeWriteList)
            {
                if (context.SkipUnflaggedTokens && !parteme.IsFlagged)
                {
                    continue;
                }

                if (context.IncludeUnmarkedTokens == false)
                {
                    if (parteme.IsMarked == false)
                    {
                        continue;
                    }
                }

                parteme.SaveToXML(xw, context);
            }

            xw.WriteEndElement();

            context.UseKeysForTags = useKeys;
        }

        public override void Load(string path, SerializationContext context)
        {
            // The extension is compared in lower case. Any file that is not .xml is read as binary
            // with no minimum version.
            if (Path.GetExtension(path).ToLower() == ".xml")
            {
                LoadFromXML(path, context);
            }
            else
            {
                LoadFromBinary(path, 0, context);
            }
        }

        public override void LoadFromXML(string path, SerializationContext context)
        {
            if (!File.Exists(path))
            {
                return;
            }

            // Open file
            var xr = new XmlTextReader(path);
            // A null resolver stops the reader from fetching external entities or DTDs.
            xr.XmlResolver = null;

            LoadFromXML(xr, context);

            xr.Close();
        }

        public void LoadFromXML(XmlTextReader xr, SerializationContext context)
        {
            // If you're loading new stuff, drop the old stuff before 
            // it gets to be a problem.
            ClearPartemeIndexes();

            // The empty-element check must come before reading attributes, because reading
            // attributes moves the reader off the element.
            var nodeFinished = xr.IsEmptyElement; // (if empty, we're done now)

            ParentModel.TagBoss.ClearKeyDictionary();

            LoadAttributesFromXML(xr, context);

            while (xr.Read() && nodeFinished == false)
            {
                switch (xr.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xr.Name)
                        {
                            case "Lemmas":
                                LoadAttributesFromXML(xr, context);
                                break;
                            case "Parteme":
                            case "P":
                                AddParteme(
                                    Parteme.LoadFromXML(xr, this, context),
                                    context.DelayPartemeIndexing);
                                break;
                            case "Lookup":
                            case "L":
                                ParentModel.TagBoss.LoadKeyFromXML(xr);
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // The first end element the loop reaches finishes the load.
                        nodeFinished = true;
                        break;
                }
            }

            if (context.DelayPartemeIndexing && !ParentModel.PartemeLazyIndexing)
            {
                IndexAllPartemes();
            }

            // Now we're done adding lexemes and partemes, so release the 
            // extra capacity, then sort the new findings.
            LexemeList.TrimExcess();
            LexemeList.Sort();
        }

        public void LoadAttributesFromXML(XmlTextReader xr, SerializationContext context)
        {
            while (xr.MoveToNextAttribute())
            {
                switch (xr.Name)
                {
                    case "ISO":
                        var iso = xr.Value;
                        if (Language == null)
                        {
                            SetLanguage(iso);
                        }
                        else
                        {
                            if (iso != Language.ISOName)
                            {
                                throw new Exception("Language mismatch in LoadFromXML().");
                            }
                        }

                        break;
                    case "Storage":
                    case "S":
                        context.StorageMethod =
                            (StorageMethodEnum)Enum.Parse(typeof(StorageMethodEnum), xr.Value);
                        break;
                    case "HighestPartemeID":
                    case "HPID":
                        HighestPartemeID = Convert.ToInt32(xr.Value);
                        break;
                    case "HighestLexemeID":
                    case "HLID":
                        HighestLexemeID = Convert.ToInt32(xr.Value);
                        break;
                }
            }
        }

        #endregion XML
        #region Binary

        public override void SaveToBinary(string path, int version, SerializationContext context)
        {
            var fs = File.Create(path);
            var bw = new BinaryWriter(fs, context.StringEncoding);

            SaveToBinary(bw, version, context);

            bw.Close();
            fs.Close();
        }

        public override void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            var sortList = context.SortPartemes;

            // Write out version ID (usually sortable by date)
            bw.Write(version);

            // e.g., for reloaded dictionaries.
            if (version >= 11)
            {
                bw.Write(Language.ISOName);
            }

            // Pass 1 - Parts of Speech
            List<Parteme> partemeWriteList = null;

            if (sortList)
            {
                partemeWriteList = GetAlphabeticPartemeList(false);
            }
            else
            {
                partemeWriteList = PartemeList;
            }

            // Note the count
            var partemeCount = partemeWriteList.Count;
            if (context.SkipUnflaggedTokens)
            {
                partemeCount = 0;
                foreach (var parteme in partemeWriteList)
                {
                    if (!parteme.IsFlagged)
                    {
                        continue;
                    }

                    partemeCount++;
                }
            }

            // The loader reads exactly this many partemes before it moves on to the inflector
            // flags.
            bw.Write(partemeCount);

            // Note the keys in use
            bw.Write(context.UseKeysForTags);

            // Don't save them if they aren't in use
            if (context.UseKeysForTags)
            {
                ParentModel.TagBoss.SaveKeysToBinary(bw, version);
            }

            // Write out each Parteme
            foreach (var parteme in partemeWriteList)
            {
                // Only write flagged partemes if signalled
                if (context.IncludeUnflaggedTokens == false)
                {
                    if (parteme.IsFlagged == false)
                    {
                        continue;
                    }
                }

                parteme.SaveToBinary(bw, version, context);
            }

            // Each inflector is preceded by a bool, so a reader knows whether inflector data
            // follows.
            if (version >= 17)
            {
                bw.Write(context.IncludeInflectors && HasInflector);
                if (context.IncludeInflectors && HasInflector)
                {
                    Inflector.SaveToBinary(bw, version, context);
                }

                bw.Write(context.IncludeInflectors && HasPhonologyInflector);
                if (context.IncludeInflectors && HasPhonologyInflector)
                {
                    PhonologyInflector.SaveToBinary(bw, version, context);
                }
            }
        }

        public override void LoadFromBinary(string path, int minimumVersion, SerializationContext context)
        {
            if (!File.Exists(path))
            {
                return;
            }

            var fs = File.OpenRead(path);
            var br = new BinaryReader(fs, context.StringEncoding);

            LoadFromBinary(br, minimumVersion, context);

            br.Close();
            fs.Close();
        }

        public override void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context)
        {
            // If you're loading new stuff, drop the old stuff before 
            // it gets to be a problem.
            ClearPartemeIndexes();

            // The binary layout is: version, ISO (version 11 and up), parteme count, key flag,
            // keys, partemes, then two inflector flags with their data (version 17 and up). It
            // must stay in step with SaveToBinary.
            var fileVersion = br.ReadInt32();
            if (fileVersion < minimumVersion)
            {
                Console.WriteLine("Lexeme file version number below minimum");
                // Returning here leaves the indexes already cleared and the stream positioned just
                // after the version number.
                return;
            }

            // Remember what temporary Language is, 
            // if something is specified in the write.
            var iso = "en-US";
            if (fileVersion >= 11)
            {
                iso = br.ReadString();
            }

            if (Language == null)
            {
                SetLanguage(iso);
            }
            else
            {
                if (iso != Language.ISOName)
                {
                    throw new Exception("Language mismatch in LoadFromBinary().");
                }
            }

            // Get parteme list info
            var partemeCount = br.ReadInt32();

            // Note the keys in use
            var useKeys = br.ReadBoolean();

            // Don't load them if they aren't in use
            ParentModel.TagBoss.ClearKeyDictionary();
            if (useKeys)
            {
                ParentModel.TagBoss.LoadKeysFromBinary(br, fileVersion);
            }

            // Now start and grow the listing.
            LexemeList.Capacity = partemeCount;
            PartemeList.Capacity = partemeCount;

            for (var partemeIndex = 0; partemeIndex < partemeCount; partemeIndex++)
            {
                // New Parteme
                var parteme = new Parteme(0, ParentModel);
                parteme.LoadFromBinary(br, fileVersion, this, context);

                AddParteme(parteme, context.DelayPartemeIndexing);
            }

            // With delayed indexing, every parteme is indexed once at the end. When the model
            // indexes lazily, this step is skipped and IsIndexed stays false until
            // ReloadPartemeIndexes runs.
            if (context.DelayPartemeIndexing && !ParentModel.PartemeLazyIndexing)
            {
                IndexAllPartemes();
            }

            // Now we're done adding lexemes and partemes, so release the 
            // extra capacity, then sort the new findings.
            LexemeList.TrimExcess();
            LexemeList.Sort();

            // Read Inflector and PhonologyInflector in, if storage method 
            // supports it and there is info in the file.
            if (fileVersion >= 17)
            {
                // Inflector
                if (br.ReadBoolean())
                {
                    // Store in holder
                    var newInflector = new Inflector(Language);
                    newInflector.LoadFromBinary(br, fileVersion, context);

                    // Exclusion is dropped on floor
                    if (context.IncludeInflectors)
                    {
                        Inflector = newInflector;
                    }
                }

                // PhonologyInflector
                if (br.ReadBoolean())
                {
                    // Store in holder
                    var newInflector = new Inflector(Language)
                    {
                        IsPhonological = true
                    };
                    newInflector.LoadFromBinary(br, fileVersion, context);

                    // Exclusion is dropped on floor
                    if (context.IncludeInflectors)
                    {
                        PhonologyInflector = newInflector;
                    }
                }
            }
        }

        // Import from xml (for texts)
        public override void ImportFromXML(string path, List<Tag> tagExclusionList, List<Tag> tagInclusionList, bool onlyMarkedTokens, SerializationContext context)
        {
            if (!File.Exists(path))
            {
                return;
            }

            // Set up a Hashtable for all parteme types for quicker lookup.
            // LexemeList can then be over-written as a unit.

            var hashTable = new Dictionary<int, Parteme>();
            foreach (var parteme in PartemeList)
            {
                // Partemes are looked up by ID. An import only updates partemes already present
                // here and never adds new ones.
                hashTable[parteme.ID] = parteme;
            }

            // Open file
            var xr = new XmlTextReader(path);
            xr.XmlResolver = null;

            while (xr.Read())
            {
                if (xr.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                switch (xr.Name)
                {
                    case "Parteme":
                    case "P":
                        var referenceParteme = Parteme.LoadFromXML(xr, this, context);

                        if (hashTable.TryGetValue(referenceParteme.ID, out var localParteme))
                        {
                            if (onlyMarkedTokens == false ||
                                localParteme.IsMarked)
                            {
                                localParteme.ImportNewPartemeInfo(
                                    referenceParteme,
                                    tagExclusionList,
                                    tagInclusionList,
                                    this);
                            }
                        }

                        break;
                }
            }

            xr.Close();
        }
        #endregion Binary
        #endregion File Input and Output

        #region Getting Various Lists

        /// <summary>
        ///     This method returns a list of all Parteme that a LemmaBoss 
        ///     is managing, copied from the actual list making it easy to 
        ///     change the list in the LemmaBoss (especially removing) without 
        ///     affecting the order of operations on this list.
        /// </summary>
        /// <returns>List of Parteme containing all current actual ones.</returns>
        public List<Parteme> GetPartemeListCopy()
        {
            return new List<Parteme>(PartemeList);
        }

        public List<Parteme> GetPartemeListFromDictionary()
        {
            var partemeList = new List<Parteme>();

            if (UseStandardDictionary)
            {
                foreach (var entry in _standardDictionary)
                {
                    foreach (var parteme in entry.Value)
                    {
                        // Same filter as the TST branch: keys reached only through an irregular
                        // spelling are skipped, so no parteme is listed twice.
                        if (String.Equals(parteme.Lemma, entry.Key, StringComparison.Ordinal))
                        {
                            partemeList.Add(parteme);
                        }
                    }
                }
            }
            else
            {
                var entryEnumerator = _tstDictionary.GetEnumerator();
                while (entryEnumerator.MoveNext())
                {
                    var entry = entryEnumerator.Current;
                    if (entry.Value != null)
                    {
                        var list = (List<Parteme>)entry.Value;
                        foreach (var parteme in list)
                        {
                            // Make sure that the word is a base 
                            // lemma (root word) and not a secondary 
                            // irregular.
                            if (String.Equals(parteme.Lemma, (string)entry.Key, StringComparison.Ordinal))
                            {
                                partemeList.Add(parteme);
                            }
                        }
                    }
                }
            }

            return partemeList;
        }

        public List<Parteme> GetAlphabeticPartemeList(bool useIDForSecondarySort)
        {
            // In TST mode the list is built from the index, so only indexed partemes appear in it.
            // In standard mode it is a full copy of PartemeList.
            var alphabeticPartemeList = UseTSTDictionary ? GetPartemeListFromDictionary() : GetPartemeListCopy();

            alphabeticPartemeList.Sort((parteme1, parteme2) =>
            {
                if (ReferenceEquals(parteme1, parteme2))
                {
                    return 0;
                }

                // Sort by Lemma
                var strCompare = String.Compare(parteme1.Lemma, parteme2.Lemma, StringComparison.Ordinal);
                if (strCompare != 0)
                {
                    return strCompare;
                }

                // When IDs break ties, POS and Qualifier are never compared.
                if (useIDForSecondarySort)
                {
                    if (parteme1.ID < parteme2.ID)
                    {
                        return -1;
                    }

                    if (parteme1.ID > parteme2.ID)
                    {
                        return 1;
                    }

                    return -1;
                }

                // Sort by POS
                strCompare = String.Compare(parteme1.POS.ToString(), parteme2.POS.ToString(), StringComparison.Ordinal);
                if (strCompare != 0)
                {
                    return strCompare;
                }

                // Then sort by Qualifier
                if (parteme1.Qualifier < parteme2.Qualifier)
                {
                    return -1;
                }

                if (parteme1.Qualifier > parteme2.Qualifier)
                {
                    return 1;
                }

                return -1;
            });

            return alphabeticPartemeList;
        }

        #endregion Getting Various Lists

        #region Tracking Links

        public void ReciprocateLexemeToSenseLinks()
        {
            foreach (var lexeme in LexemeList)
            {
                if (lexeme.Sense != null)
                {
                    // This action will recreate the lexeme links in the sense
                    lexeme.Sense.AddLexeme(lexeme, false, Language);
                }
            }
        }

        /// <summary>
        ///     Replaces and adds linked objects to guarantee 
        ///     that a loading dictionary is completely interlinked.
        /// </summary>
        public void ReciprocateLexemeAndPartemeLinks()
        {
            foreach (var parteme in PartemeList)
            {
                for (var index = 0; index < parteme.LexemeCount; index++)
                {
                    parteme.Lexemes[index] = GetLexeme(parteme.Lexemes[index].ID);
                    if (parteme.Lexemes[index] == null)
                    {
                        throw new Exception("Missing lexeme during parteme reconstruction");
                    }

                    parteme.Lexemes[index].ParentParteme = parteme;
                }
            }

            foreach (var lexeme in LexemeList)
            {
                if (lexeme.ParentParteme.IsPlaceholder)
                {
                    throw new Exception("Missing parteme during lexeme reconstruction");
                }
            }
        }

        #endregion Tracking Links

        #region Searching

        #region Exact Searching

        /// <summary>
        /// This function searches only by lemma, and returns a match if it can.
        /// </summary>
        /// <param name="word">The word requested.</param>
        /// <returns>Null on failure, the list on success.</returns>
        public List<Parteme> GetValidPartemeList(string word)
        {
            if (UseStandardDictionary)
            {
                List<Parteme> partemeList;
                if (_standardDictionary.TryGetValue(word, out partemeList))
                {
                    return partemeList;
                }
            }
            else
            {
                var entry = _tstDictionary.Find(word);

                if (IsValidEntry(entry))
                {
                    return entry.PartemeList;
                }
            }

            return null;
        }

        /// <summary>
        /// This function searches for all partemes with a parteme 
        /// that matches a pronunciation. When found, it toggles 
        /// the flag for the phonology so it rejects secondary matches 
        /// for only that pronunciation.
        /// </summary>
        /// <param name="pronunciation">The word sought.</param>
        /// <returns>Null on failure, the list on success.</returns>
        public List<PartemePhonologyPair> GetValidPartemePhonologyPairListFromPronunciation(string pronunciation)
        {
            var entryList = GetValidPartemeListFromPronunciation(pronunciation);
            if (entryList != null && entryList.Count > 0)
            {
                var phonologyPairList = new List<PartemePhonologyPair>();
                foreach (var entry in entryList)
                {
                    foreach (var phon in entry.Phonologies)
                    {
                        if (phon.Pronunciation == pronunciation)
                        {
                            phonologyPairList.Add(new PartemePhonologyPair(entry, phon));
                        }
                    }
                }

                return phonologyPairList;
            }

            return null;
        }

        /// <summary>
        /// This function searches only by pronunciation, and returns a match if it can.
        /// </summary>
        /// <param name="pronunciation">The pronunciation requested.</param>
        /// <returns>Null if there are no matches, the list of entrys matching the pronunciation otherwise.</returns>
        public List<Parteme> GetValidPartemeListFromPronunciation(string pronunciation)
        {
            List<Parteme> partemeList;
            if (_phonologyDictionary.TryGetValue(pronunciation, out partemeList))
            {
                return partemeList;
            }

            return null;
        }

        public bool IsValidEntry(TstDictionaryEntry entry)
        {
            // Must be a key-full match
            if (entry is { Value: { }, IsKey: true })
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches for an exact match for pronunciation and returns null on failure.
        /// </summary>
        /// <param name="pronunciation">The pronunciation of the word to be found.</param>
        /// <returns>The matching entry, if a root.</returns>
        public List<Parteme> GetExactPartemeListFromPronunciation(string pronunciation)
        {
            return GetExactPartemeListFromPronunciation(pronunciation, PartOfSpeech.All, QualifierEnum.Anything);
        }
        /// <summary>
        /// Searches for an exact match for pronunciation and returns null on failure.
        /// </summary>
        /// <param name="pronunciation">The pronunciation of the word to be found.</param>
        /// <param name="pos">The part of speech.</param>
        /// <returns>The matching entry, if a root.</returns>
        public List<Parteme> GetExactPartemeListFromPronunciation(string pronunciation, PartOfSpeech pos)
        {
            return GetExactPartemeListFromPronunciation(pronunciation, pos, QualifierEnum.Anything);
        }

        /// <summary>
        /// Searches for an exact match for pronunciation and returns null on failure.
        /// </summary>
        /// <param name="pronunciation">The pronunciation of the word to be found.</param>
        /// <param name="pos">The part of speech.</param>
        /// <param name="qualifier">The qualifier for inflection restriction.</param>
        /// <returns>The matching entry, if a root.</returns>
        public List<Parteme> GetExactPartemeListFromPronunciation(string pronunciation, PartOfSpeech pos, QualifierEnum qualifier)
        {
            var partemeList = new List<Parteme>();

            var validPartemeList = GetValidPartemeListFromPronunciation(pronunciation);
            if (validPartemeList == null)
            {
                return partemeList;
            }

            foreach (var parteme in validPartemeList)
            {
                // restrict by pos
                if (pos != PartOfSpeech.All && !parteme.MatchesPOS(pos))
                {
                    continue;
                }

                // by qualifier, (qualifiers are always explicit matches; anythings are inexacts])
                if (qualifier != QualifierEnum.Anything && !parteme.MatchesQualifier(qualifier))
                {
                    continue;
                }

                // Only partemes whose root pronunciation is this one are kept, each listed once.
                if (parteme.IsRootPronunciation(pronunciation) && partemeList.Contains(parteme) == false)
                {
                    partemeList.Add(parteme);
                }
            }

            return partemeList;
        }
        
        /// <summary>
        /// Searches for an exact match for argument and returns null on failure.
        /// </summary>
        /// <param name="word">The word to be found</param>
        /// <returns>The matching entry, if a root.</returns>
        public List<Parteme> GetExactPartemeList(string word)
        {
            var partemeList = new List<Parteme>();

            var validPartemeList = GetValidPartemeList(word);
            if (validPartemeList == null)
            {
                return partemeList;
            }

            foreach (var parteme in validPartemeList)
            {
                // Partemes reached only through an irregular spelling are left out of exact
                // results.
                if (parteme.Lemma == word)
                {
                    partemeList.Add(parteme);
                }
            }

            return partemeList;
        }

        public Parteme GetExactParteme(Parteme modelParteme)
        {
            return GetExactParteme(modelParteme.Lemma, modelParteme.POS, modelParteme.Qualifier);
        }

        /// <summary>
        /// Searches for an exact match for argument and returns null on failure.
        /// </summary>
        /// <param name="word">The word to be found</param>
        /// <returns>The matching entry, if a root.</returns>
        public Parteme GetExactParteme(string word)
        {
            return GetExactParteme(word, PartOfSpeech.All, QualifierEnum.Anything);
        }

        /// <summary>
        /// Searches for an exact match for argument and returns null on failure.
        /// </summary>
        /// <param name="word">The word to be found</param>
        /// <param name="pos">The part of speech.</param>
        /// <returns>The matching entry, if a root.</returns>
        public Parteme GetExactParteme(string word, PartOfSpeech pos)
        {
            return GetExactParteme(word, pos, QualifierEnum.Anything);
        }

        /// <summary>
        /// Searches for an exact match for argument and returns null on failure.
        /// </summary>
        /// <param name="word">The word to be found</param>
        /// <param name="pos">The part of speech.</param>
        /// <param name="qualifier">The qualifier for inflection restriction.</param>
        /// <returns>The matching entry, if a root.</returns>
        public Parteme GetExactParteme(string word, PartOfSpeech pos, QualifierEnum qualifier)
        {
            var validPartemeList = GetValidPartemeList(word);
            if (validPartemeList == null)
            {
                return null;
            }

            return GetPartemeFromPartemeList(validPartemeList, pos, qualifier, true, word);
        }

        #endregion Exact Searching
        #region Inexact Searching

        public Parteme GetInexactParteme(string word)
        {
            return GetInexactParteme(word, PartOfSpeech.All, QualifierEnum.Anything);
        }

        public Parteme GetInexactParteme(string word, PartOfSpeech pos)
        {
            return GetInexactParteme(word, pos, QualifierEnum.Anything);
        }

        public Parteme GetInexactParteme(string word, PartOfSpeech pos, QualifierEnum qualifier)
        {
            var validPartemeList = GetValidPartemeList(word);
            if (validPartemeList == null)
            {
                return null;
            }

            // A null word with onlyRoot false lets partemes found through irregular forms match.
            return GetPartemeFromPartemeList(validPartemeList, pos, qualifier, false, null);
        }

        private Parteme GetPartemeFromTSTEntry(TstDictionaryEntry entry, PartOfSpeech pos, QualifierEnum qualifier, bool onlyRoot, string word)
        {
            return GetPartemeFromPartemeList(entry.PartemeList, pos, qualifier, onlyRoot, word);
        }

        private Parteme GetPartemeFromPartemeList(List<Parteme> localPartemeList, PartOfSpeech pos, QualifierEnum qualifier, bool onlyRoot, string word)
        {
            if (localPartemeList == null)
            {
                return null;
            }

            foreach (var parteme in localPartemeList)
            {
                if (!parteme.MatchesPOS(pos))
                {
                    continue;
                }

                if (parteme.MatchesQualifier(qualifier))
                {
                    // Ignore the parteme if it's not the root word, to 
                    // prevent irregular partemes from being returned as exact in results.
                    if (onlyRoot && parteme.Lemma != word)
                    {
                        continue;
                    }

                    return parteme;
                }
            }

            return null;
        }

        public List<Parteme> GetInexactPartemeList(string word)
        {
            return GetValidPartemeList(word);
        }

        public List<Parteme> GetInexactPartemeListFromStem(string stem)
        {
            if (!UseTSTDictionary)
            {
                // Prefix and near-neighbour searches exist only on the TST.
                throw new Exception("Method unavailable without TST dictionary.");
            }

            var partemeList = new List<Parteme>();

            // Using a prefix match, we look up the partemes that match this stem.  If we have merely a
            // prefix, the stem only has one letter, so the list returned could be very large.  For example,
            // if we match "a" in English, we could well see a list of more than 10,000 rather than the exact
            // match of one of a handful that we're looking for (a list of a handful lets us know that the
            // stem is defective; a list of 10K is just wasting our time).  But if we pass in 2 characters,
            // that cuts down the number of records returned considerably, and our list is quite accurate.
            var entryList = _tstDictionary.PrefixMatch(stem);
            foreach (DictionaryEntry entry in entryList)
            {
                // Each matched entry's whole list is added. A parteme indexed under several
                // matching keys appears once per key.
                var localTstDictionaryEntryList = (List<Parteme>)entry.Value;
                foreach (var parteme in localTstDictionaryEntryList) 
                {
                    partemeList.Add(parteme);
                }
            }

            return partemeList;
        }

        public List<string> GetWordListFromNeighbors(string word, int distance)
        {
            if (!UseTSTDictionary)
            {
                throw new Exception("Method unavailable without TST dictionary.");
            }

            var wordList = new List<string>();

            var entryList = _tstDictionary.NearNeighbors(word, distance);
            foreach (DictionaryEntry entry in entryList)
            {
                var key = (string)entry.Key;
                // Distinct entries can share a key, so each key is added only once.
                if (!wordList.Contains(key))
                {
                    wordList.Add(key);
                }
            }

            return wordList;
        }

        public List<string> GetInflectedWordListFromNeighbors(string word, int distance)
        {
            if (!UseTSTDictionary)
            {
                throw new Exception("Method unavailable without TST dictionary.");
            }

            var wordList = new List<string>();

            if (!HasInflector)
            {
                return wordList;
            }

            var checkList = Inflector.GetMatchingInflectionList(
                word,
                VerifyInflectionRootCasually,
                GetIrregularRoot);

            if (checkList == null || checkList.Count == 0)
            {
                return wordList;
            }

            foreach (var checkMorph in checkList)
            {
                // Only neighbours whose POS equals the morph's root POS are re-inflected.
                var checkRootPOS = CultureBoss.POSFromVariant(checkMorph.Inflection.RootPOS);

                var entryList = _tstDictionary.NearNeighbors(checkMorph.MorphedWord, distance);

                foreach (DictionaryEntry entry in entryList)
                {
                    var localTstDictionaryEntryList = (List<Parteme>)entry.Value;
                    foreach (var checkParteme in localTstDictionaryEntryList)
                    {
                        if (checkParteme.POS != checkRootPOS)
                        {
                            continue;
                        }

                        var newWord =
                            InflectRoot(
                                checkParteme.Lemma,
                                checkMorph.Inflection.RootPOS,
                                checkMorph.Inflection.InflectedPOS);

                        if (String.IsNullOrEmpty(newWord) || wordList.Contains(newWord))
                        {
                            continue;
                        }

                        wordList.Add(newWord);
                    }
                }
            }

            return wordList;
        }

        #endregion Inexact Searching

        public List<string> GetAllInflectedForms(Parteme parteme)
        {
            var inflectedFormList = new List<string>();

            // Add the root
            inflectedFormList.Add(parteme.Lemma);

            if (!CultureBoss.IsPartOfSpeechInflectable(parteme.POS))
            {
                return inflectedFormList;
            }

            var posString = CultureBoss.BaseVariantOf(parteme.POS);

            if (!HasInflector)
            {
                return inflectedFormList;
            }

            foreach (var inflection in Inflector.InflectionList)
            {
                // If this is a root, add its inflections
                List<string> wordList = null;
                // The root-POS branch is tried first. The reversible branch applies only when the
                // parteme's POS is the target of an inflection rather than its root.
                if (inflection.RootPOS == posString)
                {
                    wordList = GetInflectedWordList(parteme, posString, inflection.InflectedPOS);
                }
                // Or if it's not a root, but the POS and words match, and it's 
                // reversible, add it anyway. This is how you get a preterite, which is 
                // not a root _normally_ but CAN be. A Preterite always has the same 
                // POS as the root.
                else if (inflection.TargetPOS == posString && inflection.IsReversible)
                {
                    wordList = GetInflectedWordList(parteme, posString, inflection.InflectedPOS);
                }

                if (wordList == null || wordList.Count <= 0)
                {
                    continue;
                }

                foreach (var word in wordList)
                {
                    if (!inflectedFormList.Contains(word))
                    {
                        inflectedFormList.Add(word);
                    }
                }
            }

            return inflectedFormList;
        }

        public List<Irregular> GetAllInflectedFormsAsIrregulars(Parteme parteme, bool includeDisallowed = true)
        {
            var irregularList = new List<Irregular>();

            // Add the root
            irregularList.Add(new Irregular(null, parteme.Lemma));

            if (!CultureBoss.IsPartOfSpeechInflectable(parteme.POS))
            {
                return irregularList;
            }

            var posString = CultureBoss.BaseVariantOf(parteme.POS);

            if (!HasInflector)
            {
                return irregularList;
            }

            foreach (var inflection in Inflector.InflectionList)
            {
                if (inflection.RootPOS != posString || !inflection.IsInflection)
                {
                    continue;
                }
                // If this is a root, add its inflections
                List<string> wordList = null;
                if (inflection.RootPOS == posString)
                {
                    wordList = GetInflectedWordList(parteme, posString, inflection.InflectedPOS);
                }
                // Or if it's not a root, but the POS and words match, and it's 
                // reversible, add it anyway. This is how you get a preterite, which is 
                // not a root _normally_ but CAN be. A Preterite always has the same 
                // POS as the root.
                else if (inflection.TargetPOS == posString && inflection.IsReversible)
                {
                    wordList = GetInflectedWordList(parteme, posString, inflection.InflectedPOS);
                }

                if (wordList != null && wordList.Count > 0)
                {
                    foreach (var word in wordList)
                    {
                        irregularList.Add(new Irregular(inflection.InflectedPOS, word));
                    }
                }
                else if (includeDisallowed)
                {
                    // "@" marks an inflection that yielded no form. It is added only when
                    // includeDisallowed is true.
                    irregularList.Add(new Irregular(inflection.InflectedPOS, "@"));
                }
            }

            return irregularList;
        }

        public List<string> GetAllInflectedForms(string word)
        {
            var inflectedFormList = new List<string>();

            var partemeList = GetRootPartemeList(word, false);
            if (partemeList == null || partemeList.Count == 0)
            {
                return inflectedFormList;
            }

            foreach (var parteme in partemeList)
            {
                foreach (var inflection in GetAllInflectedForms(parteme))
                {
                    // The word that was asked about is left out of its own list of forms.
                    if (inflection != word && inflectedFormList.Contains(inflection) == false)
                    {
                        inflectedFormList.Add(inflection);
                    }
                }
            }

            return inflectedFormList;
        }

        /// <summary>
        /// Returns all phonologies for this ephemeral orthography string.  If there are none 
        /// returned for the root, it might be that no root exists, or it might be that a
        /// set of phonologies exist, but are inflections of this root.  
        /// </summary>
        /// <param name="word">The orthography string.</param>
        /// <returns>List of phonologies that match this string.</returns>
        public List<Phonology> GetAllPhonologies(string word)
        {
            var phonologyList = new List<Phonology>();

            var wordVariantList = GetRootPartemeList(word, false);
            foreach (var parteme in wordVariantList)
            {
                if (parteme.HasPhonologies == false)
                {
                    continue;
                }

                // This function returns all possible orthographic outcomes for a pronunciation.  Therefore,
                // this process is reversible: we know any orthography that we find has at least one pronunciation that
                // inflects from this root.  So we don't need to make an extra dictionary to do this search; we
                // can pass the major part of the pronunciation and the orthography to a verify function that
                // requires the orthography to match.
                var rootPOS = CultureBoss.BaseVariantOf(parteme.POS);
                foreach (var phon in parteme.Phonologies)
                {
                    Phonology matchingEntry = null;
                    // If this is a root, we have a match assuming the orthography matches.
                    if (phon.InflectionType == null)
                    {
                        // A root matches regardless of case. Inflected forms below must match
                        // exactly.
                        if (parteme.Lemma.ToLower() == word.ToLower())
                        {
                            matchingEntry = phon;
                        }
                    }
                    // If it's not a root, then we have to check to see if the input orthography string matches any
                    // of the pronunciations that this pronunciation would inflect to.
                    else if (rootPOS != null)
                    {
                        var wordList = GetInflectedWordList(parteme, rootPOS, phon.InflectionType);
                        foreach (var phonOrth in wordList ?? new List<string>())
                        {
                            if (phonOrth != word)
                            {
                                continue;
                            }

                            matchingEntry = phon;
                            break;
                        }
                    }

                    if (matchingEntry == null)
                    {
                        continue;
                    }

                    var match = false;
                    // Make sure you don't return things that are the same as others; this is just how partemes are.  
                    foreach (var phon2 in phonologyList)
                    {
                        // Duplicates are judged by the same pronunciation, the same emphasis and
                        // the very same lexeme object.
                        if (phon2.Pronunciation == matchingEntry.Pronunciation &&
                            phon2.Emphasis == matchingEntry.Emphasis && ReferenceEquals(phon2.Lexeme, matchingEntry.Lexeme))
                        {
                            match = true;
                            break;
                        }
                    }

                    if (!match)
                    {
                        phonologyList.Add(matchingEntry);
                    }
                }
            }

            return phonologyList;
        }

        /// <summary>
        ///     This method returns a parteme object occupying 
        ///     the tag, if any.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public List<Parteme> GetPartemeListFromTag(Tag tag)
        {
            var objectList = tag.TagCore.GetTaggedObjectsOfType(TagReferenceType.Parteme);
            if (objectList == null || objectList.Length == 0)
            {
                return new List<Parteme>();
            }

            var partemeList = new List<Parteme>(objectList.Length);
            for (var index = 0; index < objectList.Length; index++)
            {
                partemeList.Add((Parteme)objectList[index]);
            }

            return partemeList;
        }

        /// <summary>
        /// This method takes a root word and applies its rule to derive an inflected form. This method 
        /// is very inefficient for multi-inflecting, so only use this method in a situation where you are accepting 
        /// all results. If there is an irregular, returns only the final irregular (with the exception of 
        /// preterite, which takes one of multiple forms).
        /// </summary>
        /// <param name="root">The root to inflect</param>
        /// <param name="rootPOS">The POS of the root</param>
        /// <param name="inflectedPOS">The POS to inflect toward</param>
        /// <returns>The inflection, or null</returns>
        public string InflectRoot(string root, string rootPOS, string inflectedPOS)
        {
            var rootPOSEnum = CultureBoss.POSFromVariant(rootPOS);
            if (rootPOSEnum == PartOfSpeech.Unknown)
            {
                return null;
            }

            var lexeme = GetExactParteme(root, rootPOSEnum);
            if (lexeme == null)
            {
                return null;
            }

            return GetInflectedWord(lexeme, rootPOS, inflectedPOS);
        }

        /// <summary>
        /// This method takes a root word and applies its rule to derive an inflected form. This method 
        /// is very inefficient for multi-inflecting, so only use this method in a situation where you are accepting 
        /// all results. If there is an irregular, returns only the final irregular (with the exception of 
        /// preterite, which takes one of multiple forms).
        /// </summary>
        /// <param name="parteme">The root parteme</param>
        /// <param name="rootPOS">The POS of the root</param>
        /// <param name="inflectedPOS">The POS to inflect toward</param>
        /// <returns>The inflection, or null</returns>
        public string GetInflectedWord(Parteme parteme, string rootPOS, string inflectedPOS)
        {
            var returnList = GetInflectedWordList(parteme, rootPOS, inflectedPOS);
            if (returnList == null || returnList.Count == 0)
            {
                return null;
            }

            // Only the first form is returned, even when irregulars supply several.
            return returnList[0];
        }

        /// <summary>
        /// This method takes a root word and applies its rule to derive an inflected form, including
        /// irregulars. 
        /// </summary>
        /// <param name="parteme">The root parteme</param>
        /// <param name="rootPOS">The POS of the root</param>
        /// <param name="inflectedPOS">The POS to inflect toward</param>
        /// <returns></returns>
        public List<string> GetInflectedWordList(Parteme parteme, string rootPOS, string inflectedPOS)
        {
            var inflectedWordList = new List<string>();

            // First, if we don't have an inflector, return the empty list.  Likewise,
            // if we don't have the ability to inflect from the root PartOfSpeech.
            if (Inflector == null)
            {
                return inflectedWordList;
            }

            var inflection = Inflector.GetInflection(rootPOS, inflectedPOS);
            if (inflection == null)
            {
                return inflectedWordList;
            }

            // Next, if we don't have irregulars, or else don't have the one of interest, 
            // apply the affix.
            var irregularList = parteme.GetIrregularList(inflectedPOS);

            // USUAL CASE: No Irregulars, just use inflections
            if (irregularList == null || irregularList.Count == 0)
            {
                if (inflection.IsComposite)
                {
                    // First, find the variant of the root without the inflection.
                    var prefInflect = GetInflectedWord(parteme, rootPOS, inflection.InflectionList[0].InflectedPOS);
                    if (String.IsNullOrEmpty(prefInflect))
                    {
                        return null;
                    }

                    // Second, inflect this root based on the decomposition of the second 
                    // group of the inflection.
                    var returnString = Inflector.InflectRoot(prefInflect, inflection.InflectionList[1]);
                    if (String.IsNullOrEmpty(returnString))
                    {
                        return null;
                    }

                    inflectedWordList.Add(returnString);
                    return inflectedWordList;
                }

                // Non-Composite

                var returnWord = Inflector.InflectRoot(parteme, rootPOS, inflectedPOS);
                if (String.IsNullOrEmpty(returnWord))
                {
                    return null;
                }

                inflectedWordList.Add(returnWord);
                return inflectedWordList;
            }

            // IRREGULARS CASE
            // First, if the irregular is a refusal, return nothing.  
            if (irregularList[0].IsDisallowed)
            {
                return null;
            }

            // Otherwise, if it's a real word, add it to the list.  Avoid duplicates.
            foreach (var irregular in irregularList)
            {
                if (!inflectedWordList.Contains(irregular.InflectedWord))
                {
                    inflectedWordList.Add(irregular.InflectedWord);
                }
            }

            return inflectedWordList;
        }

        public Phonology GetInflectedPhonology(Parteme parteme, string rootPOS, string inflectedPOS)
        {
            return GetInflectedPhonology(parteme, null, rootPOS, inflectedPOS);
        }

        public Phonology GetInflectedPhonology(Parteme parteme, Lexeme lexeme, string rootPOS, string inflectedPOS)
        {
            if (!parteme.HasPhonologies)
            {
                return null;
            }

            // If there's an exact match for the phon attributes, this process is easy; return it.
            var phonology = parteme.GetLiteralPhonology(inflectedPOS, lexeme);
            if (phonology != null)
            {
                return phonology;
            }

            // If it has an irregular that doesn't fit our profile, we're done. 
            if (parteme.GetLiteralIrregular(inflectedPOS) != null)
            {
                return null;
            }

            // Ok, so we might actually need to do some work. But not if we can't inflect that particular word orthographically.
            if (GetInflectedWord(parteme, rootPOS, inflectedPOS) == null)
            {
                return null;
            }

            // Get the secondary pronunciation to make the new pronunciation from.  If we don't have one, abort.
            var phonology2 = parteme.GetLiteralPhonology(null);
            if (phonology2 == null)
            {
                return null;
            }

            if (PhonologyInflector != null)
            {
                phonology = PhonologyInflector.InflectRoot(phonology2, rootPOS, inflectedPOS);
            }
            else
            {
                // Without a phonology inflector, the root phonology inflects itself.
                phonology = phonology2.GetInflectedPhonology(inflectedPOS);
            }

            return phonology;
        }

        public List<Phonology> GetInflectedPhonologyList(Parteme parteme, string rootPOS, string inflectedPOS)
        {
            return GetInflectedPhonologyList(parteme, null, rootPOS, inflectedPOS);
        }

        public List<Phonology> GetInflectedPhonologyList(Parteme parteme, Lexeme lexeme, string rootPOS, string inflectedPOS)
        {
            var phonologyList = new List<Phonology>();
            if (!parteme.HasPhonologies)
            {
                return phonologyList;
            }

            // If there's an exact match for the phon attributes, this process is easy; return it.
            phonologyList = parteme.GetLiteralPhonologyList(inflectedPOS, lexeme);
            if (phonologyList.Count > 0)
            {
                return phonologyList;
            }

            // If it has an irregular that doesn't fit our profile, we're done. 
            if (parteme.GetLiteralIrregular(inflectedPOS) != null)
            {
                return phonologyList;
            }

            // Ok, so we might actually need to do some work. 

            // Get the secondary pronunciation to make the new pronunciation from.  If we don't have one, abort.
            var phonologyList2 = parteme.GetLiteralPhonologyList(null, lexeme);
            if (phonologyList2 == null || phonologyList2.Count == 0)
            {
                return phonologyList;
            }

            foreach (var phon2 in phonologyList2)
            {
                var phon = phon2.GetInflectedPhonology(inflectedPOS);
                if (phon != null)
                {
                    phonologyList.Add(phon);
                }
            }

            return phonologyList;
        }

        public List<Phonology> GetAllInflectedPhonologies(Parteme parteme)
        {
            var phonologyList = new List<Phonology>();
            if (!parteme.HasPhonologies)
            {
                return phonologyList;
            }

            // Add the root prons (most useful, and accounts for root prons that 
            // don't inflect from the root orthography)
            var phonologyList2 = parteme.GetLiteralPhonologyList(null);
            phonologyList.AddRange(phonologyList2);

            // Add prons that inflect from your root orthography.
            // First find the inflections that apply to this parteme.
            if (!CultureBoss.IsPartOfSpeechInflectable(parteme.POS))
            {
                return phonologyList;
            }

            var posString = CultureBoss.BaseVariantOf(parteme.POS);

            if (!HasInflector)
            {
                return phonologyList;
            }

            foreach (var inflection in Inflector.InflectionList)
            {
                string inflectedPOS = null;
                // Only inflections whose source is this parteme's base POS contribute.
                if (inflection.SourcePOS != posString)
                {
                    continue;
                }

                inflectedPOS = inflection.TargetPOS;
                phonologyList2 = GetInflectedPhonologyList(parteme, posString, inflectedPOS);
                if (phonologyList2.Count > 0)
                {
                    phonologyList.AddRange(phonologyList2);
                }
            }

            return phonologyList;
        }

        /// <summary>
        /// This function takes a phrase, finds the last word in it, and inflects that word in a way that fits 
        /// with this phrase.  Thus if the input is "redhead," looking for a plural noun, the word becomes 
        /// "redheads."  If there is a space in the middle, it append the material in front of the space to the 
        /// return.  This is not a universal solution if the grammar does not work that way:  "brown eyes" from 
        /// "brown eye" is not covered in this scheme.
        /// </summary>
        /// <param name="wordPhrase">The (at least) two-word phrase.</param>
        /// <param name="targetPOS">The desired part of speech.</param>
        /// <returns>The properly inflected word phrase.</returns>
        public string GetInflectedWordPhrase(string wordPhrase, string targetPOS)
        {
            if (Language.IsEnglish == false)
            {
                return null;
            }

            var spaceIndex = wordPhrase.IndexOf(' ');
            // A phrase starting with a space returns null.
            if (spaceIndex == 0)
            {
                return null;
            }

            var targetPOSEnum = CultureBoss.POSFromVariant(targetPOS);

            // Empty entries are removed so that repeated spaces do not produce empty words.
            var wordArray = wordPhrase.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (wordArray.Length < 2)
            {
                return null;
            }

            if (targetPOSEnum == PartOfSpeech.Noun)
            {
                // Nouns inflect the last word of the phrase. Verbs, below, inflect the first.
                var partemeList = GetRootPartemeList(wordArray[wordArray.Length - 1], false);
                if (partemeList == null || partemeList.Count == 0)
                {
                    return null;
                }

                foreach (var parteme in partemeList)
                {
                    if (parteme.POS != PartOfSpeech.Noun && parteme.POS != PartOfSpeech.ProperNoun)
                    {
                        continue;
                    }

                    var lastSpaceIndex = wordPhrase.LastIndexOf(' ');
                    var partemePOS = CultureBoss.BaseVariantOf(targetPOSEnum);
                    if (partemePOS == targetPOS)
                    {
                        // Everything up to and including the last space is kept in front of the
                        // new word.
                        return wordPhrase.Substring(0, lastSpaceIndex + 1) + parteme.Lemma;
                    }

                    var inflectedWord = GetInflectedWord(parteme, partemePOS, targetPOS);
                    if (!String.IsNullOrEmpty(inflectedWord))
                    {
                        return wordPhrase.Substring(0, lastSpaceIndex + 1) + inflectedWord;
                    }
                }
            }
            else if (targetPOSEnum == PartOfSpeech.Verb)
            {
                var partemeList = GetRootPartemeList(wordArray[0], false);
                if (partemeList == null || partemeList.Count == 0)
                {
                    return null;
                }

                foreach (var parteme in partemeList)
                {
                    if (parteme.POS != PartOfSpeech.Verb)
                    {
                        continue;
                    }

                    var partemePOS = CultureBoss.BaseVariantOf(targetPOSEnum);
                    if (partemePOS == targetPOS)
                    {
                        // The text from the first space onward is kept after the verb.
                        return parteme.Lemma + wordPhrase.Substring(spaceIndex);
                    }

                    var inflectedWord = GetInflectedWord(parteme, partemePOS, targetPOS);
                    if (!String.IsNullOrEmpty(inflectedWord))
                    {
                        return inflectedWord + wordPhrase.Substring(spaceIndex);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This function takes a string, and an inflection string (e.g., "VRP3"), and makes 
        /// sure that given the information loaded, a valid inflection will be generated.
        /// Precedence is first to take the most frequent or higer lexeme count parteme, otherwise 
        /// the first in the list.
        /// </summary>
        /// <param name="word">The word to inflect</param>
        /// <param name="targetPOS">The inflection code, e.g., VRP3</param>
        /// <returns>The inflection, or null.</returns>
        public string GetInflectedWord(string word, string targetPOS)
        {
            var wordMatchNeeded = false;
            var partemeList = GetRootPartemeList(word, false);
            if (partemeList == null || partemeList.Count == 0)
            {
                return null;
            }

            var targetPOSEnum = CultureBoss.POSFromVariant(targetPOS);
            Parteme usePartemeDefiner = null;
            string assemblyWord = null;
            foreach (var parteme in partemeList)
            {
                if (wordMatchNeeded && assemblyWord != null)
                {
                    return assemblyWord;
                }

                if (parteme.POS != targetPOSEnum)
                {
                    continue;
                }

                // Once you have a word that is the right POSEnum, you have the following:
                // If this is the first one to match, it has to be the one you use.
                //
                // If it has any precedence in terms of either Frequency (count) or LexemeCount, 
                // use it over another one, but only if the quality is as good or better. 
                //
                // Lastly, if it is the same or less quality, but is canonical, it gets used next, by re-comparing 
                // to the last lower quality one. 
                if (usePartemeDefiner != null &&
                    !(usePartemeDefiner.Frequency <= parteme.Frequency &&
                      (usePartemeDefiner.Frequency != parteme.Frequency ||
                       ((!usePartemeDefiner.HasLexemes || parteme.HasLexemes) &&
                        (usePartemeDefiner.HasLexemes != parteme.HasLexemes ||
                         !usePartemeDefiner.IsCanonical || parteme.IsCanonical)))))
                {
                    continue;
                }   

                // One added wrinkle, that addresses parts of speech not the root (e.g., 
                // a preterite verb is inflected from the root, not the main verb): so
                // get the root: if there's a root for this word part of speech, use that 
                // combination for inflection.
                var variant = CultureBoss.BaseVariantOf(targetPOSEnum);
                // When the target is itself the base variant, the lemma is already the requested
                // form and no inflection is run.
                if (variant == targetPOS)
                {
                    usePartemeDefiner = parteme;
                    assemblyWord = parteme.Lemma;
                    continue;
                }

                var newWord = GetInflectedWord(parteme, variant, targetPOS);
                if (!String.IsNullOrEmpty(newWord))
                {
                    usePartemeDefiner = parteme;
                    assemblyWord = newWord;
                }
            }

            return assemblyWord;
        }

        public Morph GetWillfullyBlindInflectedWordMorph(string word, string targetPOS, bool findBlindRoot)
        {
            Affix affix;

            var targetPOSEnum = CultureBoss.POSFromVariant(targetPOS);
            var variant = CultureBoss.BaseVariantOf(targetPOSEnum);
            Parteme parteme;
            string result;

            // First, look for sufficient word material to infer a root.  If
            // there's more than one potential root, use the shortest.
            if (findBlindRoot)
            {
                var morphList = GetCasualRootInflectionList(word);
                Morph rootMorph = null;
                foreach (var morph in morphList)
                {
                    if (morph.Inflection.RootPOS != variant)
                    {
                        continue;
                    }

                    // The first morph with the right root POS is taken. A later one replaces it
                    // only if its MorphedWord is strictly shorter.
                    if (rootMorph != null && (rootMorph == null || morph.MorphedWord.Length >= rootMorph.MorphedWord.Length))
                    {
                        continue;
                    }

                    rootMorph = morph;
                }

                if (rootMorph != null)
                {
                    if (variant == targetPOS)
                    {
                        return rootMorph;
                    }

                    parteme = new Parteme(1, ParentModel) { SafetyLabel = rootMorph.MorphedWord, POS = targetPOSEnum };
                    affix = rootMorph.Affix;
                    if (affix != null && affix.HasQualifier)
                    {
                        parteme.Qualifier = affix.Qualifier;
                    }

                    if (HasInflector)
                    {
                        result = Inflector.InflectRoot(parteme, variant, targetPOS, out affix);
                        if (!String.IsNullOrEmpty(result))
                        {
                            return new Morph(affix.ParentInflection, affix, word, result);
                        }
                    }
                }
            }

            // Otherwise, the word is not inflectable; make a dummy that tells you anyway.
            parteme = new Parteme(1, null)
            {
                SafetyLabel = word,
                POS = targetPOSEnum,
                Qualifier = QualifierEnum.Grouped
            };

            if (HasInflector)
            {
                result = Inflector.InflectRoot(parteme, variant, targetPOS, out affix);
                if (!String.IsNullOrEmpty(result))
                {
                    return new Morph(affix.ParentInflection, affix, word, result);
                }
            }

            return null;
        }
        public string GetBlindlyInflectedWord(string word, string targetPOS, bool findBlindRoot)
        {
            var targetPOSEnum = CultureBoss.POSFromVariant(targetPOS);
            var wordList = GetRootPartemeList(word, false);

            if (wordList != null && wordList.Count > 0)
            {
                // A known word returns an empty string rather than null, which separates "known"
                // from "could not inflect".
                return "";
            }

            var variant = CultureBoss.BaseVariantOf(targetPOSEnum);

            // First, look for sufficient word material to infer a root.  If
            // there's more than one potential root, use the shortest.
            if (findBlindRoot)
            {
                var morphList = GetCasualRootInflectionList(word);
                foreach (var morph in morphList)
                {
                    if (morph.Inflection.RootPOS != variant || morph.MorphedWord == word || morph.Inflection.InflectedPOS != targetPOS)
                    {
                        continue;
                    }

                    // A word that already reads as the target form of a different root is returned
                    // unchanged.
                    return word;
                }

                Morph rootMorph = null;
                foreach (var morph in morphList)
                {
                    if (morph.Inflection.RootPOS != variant || rootMorph != null && morph.MorphedWord.Length >= rootMorph.MorphedWord.Length)
                    {
                        continue;
                    }

                    rootMorph = morph;
                }

                if (rootMorph != null)
                {
                    if (variant == targetPOS)
                    {
                        return rootMorph.MorphedWord;
                    }

                    var parteme = new Parteme(1, ParentModel) { SafetyLabel = rootMorph.MorphedWord, POS = targetPOSEnum };
                    var affix = rootMorph.Affix;
                    if (affix != null && affix.HasQualifier)
                    {
                        parteme.Qualifier = affix.Qualifier;
                    }

                    var result = GetInflectedWord(parteme, variant, targetPOS);
                    if (!String.IsNullOrEmpty(result))
                    {
                        return result;
                    }
                }
            }

            // Otherwise, the word is not inflectable; make a dummy that tells you anyway.
            var parteme2 = new Parteme(1, null)
            {
                SafetyLabel = word,
                POS = targetPOSEnum,
                Qualifier = QualifierEnum.Grouped
            };

            return GetInflectedWord(parteme2, variant, targetPOS);
        }

        public bool IsKnownWord(string word)
        {
            return IsKnownWord(word, PartOfSpeech.All, QualifierEnum.Anything);
        }

        public bool IsKnownWord(string word, PartOfSpeech targetPOS)
        {
            return IsKnownWord(word, targetPOS, QualifierEnum.Anything);
        }

        public bool IsKnownWord(string word, PartOfSpeech targetPOS, QualifierEnum qualifier)
        {
            var partemeList = GetValidPartemeList(word);
            if (partemeList != null)
            {
                foreach (var parteme in partemeList)
                {
                    if (parteme.MatchesPOS(targetPOS) && parteme.MatchesQualifier(qualifier))
                    {
                        return true;
                    }
                }
            }

            if (!HasInflector)
            {
                return false;
            }

            // Strict verification is used here: the root must exist in the dictionary.
            var morphList = Inflector.GetMatchingInflectionList(word, VerifyInflectionRoot, GetIrregularRoot);
            if (morphList == null || morphList.Count == 0)
            {
                return false;
            }

            foreach (var morph in morphList)
            {
                var localParteme = GetPartemeFromInflection(morph.Inflection, morph.Affix, morph.MorphedWord);

                if (localParteme != null && localParteme.MatchesPOS(targetPOS) &&
                    localParteme.MatchesQualifier(qualifier))
                {
                    // We call GetAllInflectedForms because we need to control for inflectors that 
                    // would put the irregular on this word into the Unknown Word state.
                    var returnList = GetAllInflectedForms(localParteme);
                    // The word must really be generated from the root. This accounts for an
                    // irregular that replaces the regular form.
                    if (returnList.Contains(word))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public string GetIrregularRoot(string inflectedWord, Inflection inflection)
        {
            // Returns the root of this irregular inflected form, or null.
            var partemeList = GetValidPartemeList(inflectedWord);
            if (partemeList == null)
            {
                return null;
            }

            var targetPOSEnum = CultureBoss.POSFromVariant(inflection.RootPOS);
            foreach (var parteme in partemeList)
            {
                if (parteme.POS != targetPOSEnum)
                {
                    continue;
                }

                var irregular = parteme.GetIrregular(inflection.InflectedPOS);
                if (irregular == null || irregular.InflectedWord != inflectedWord)
                {
                    continue;
                }

                return parteme.Lemma;
            }

            return null;
        }

        public bool VerifyInflectionRoot(Inflection inflection, Affix affix, string originalWord, string morphedWord)
        {
            var partemeList = GetValidPartemeList(morphedWord);
            if (partemeList == null)
            {
                return false;
            }

            return VerifyInflectionRoot(inflection, affix, originalWord, morphedWord, partemeList);
        }

        /// <summary>
        /// This method begins with the presumption that a word has matched an inflection.  This method
        /// checks to see if the actual root form is known in the dictionary, and determines if the POS
        /// agrees with the rather ephemeral check you can get just from looking at an inflected word.
        /// Exactly the same as the regular version, but returns true if there are no items at all in the dictionary.
        /// Required for speculative searches against huge dictionaries.
        /// </summary>
        public bool VerifyInflectionRootCasually(Inflection inflection, Affix affix, string originalWord, string morphedWord)
        {
            var partemeList = GetValidPartemeList(morphedWord);
            if (partemeList == null)
            {
                // For a casual check, a root missing from the dictionary counts as valid.
                return true;
            }

            return VerifyInflectionRoot(inflection, affix, originalWord, morphedWord, partemeList);
        }

        public bool VerifyInflectionRoot(Inflection inflection, Affix affix, string originalWord, string morphedWord, List<Parteme> partemeList)
        {
            var rootPOSEnum = CultureBoss.POSFromVariant(inflection.RootPOS);
            foreach (var parteme in partemeList)
            {
                // If the word doesn't actually match in case, then it's probably not 
                // the right one. I know, this is redundant, but we can accidentally be sent 
                // a different case, and the system can go wild finding anyway. This is not 
                // an efficient proof: this is just a brake.
                if (parteme.Lemma != morphedWord)
                {
                    continue;
                }

                // If the parteme does not match the part of speech, we really don't care,
                // since there can be multiple words with the same key.
                if (parteme.POS != rootPOSEnum)
                {
                    continue;
                }

                // If this inflection makes a parteme qualifier more specific, match them.
                if (affix != null && affix.HasQualifier && !affix.MatchesQualifier(parteme.Qualifier))
                {
                    continue;
                }

                if (String.IsNullOrEmpty(originalWord))
                {
                    return true;
                }

                // This parteme definitely has the right POS.  But if one of its irregulars matches the original
                // word, then this is not the path we need to take.
                var localIrregularList = parteme.GetIrregularList(inflection.SourcePOS);
                if (localIrregularList != null && localIrregularList.Count > 0)
                {
                    var noUsableMatch = false;
                    foreach (var irregular in localIrregularList)
                    {
                        if (!irregular.MatchesInflectionType(inflection.InflectedPOS))
                        {
                            continue;
                        }

                        if (String.Compare(irregular.InflectedWord, originalWord, StringComparison.Ordinal) == 0)
                        {
                            return true;
                        }

                        // An irregular of this type exists but spells something else, so this
                        // parteme is passed over.
                        noUsableMatch = true;
                    }

                    if (noUsableMatch)
                    {
                        continue;
                    }
                }

                // If there are no irregulars, or if there are no usable matches (impossible to get here otherwise), return true.
                return true;
            }

            // If you got here, there was no match.
            return false;
        }

        public bool VerifyInflectionRootPhonology(Inflection inflection, Affix affix, string originalWord, string morphedWord)
        {
            var partemeList = GetValidPartemeListFromPronunciation(morphedWord);
            if (partemeList == null || partemeList.Count == 0)
            {
                return false;
            }

            return VerifyInflectionRootPhonology(inflection, affix, originalWord, morphedWord, partemeList);
        }

        public bool VerifyInflectionRootPhonology(Inflection inflection, Affix affix, string originalWord, string morphedWord, List<Parteme> partemeList)
        {
            var rootPOSEnum = CultureBoss.POSFromVariant(inflection.RootPOS);
            foreach (var localParteme in partemeList)
            {
                if (!localParteme.IsRootPronunciation(morphedWord))
                {
                    continue;
                }

                // Verify that the parteme has the right POS, and if this inflection 
                // makes a parteme qualifier more specific, match them.
                if (localParteme.POS != rootPOSEnum || affix != null && affix.HasQualifier &&
                    !affix.MatchesQualifier(localParteme.Qualifier))
                {
                    continue;
                }

                if (String.IsNullOrEmpty(originalWord))
                {
                    return true;
                }

                // This parteme definitely has the right POS.  But if one of its irregulars matches the original
                // word, then this is not the path we need to take.
                var localPhonologyList = localParteme.GetLiteralPhonologyList(inflection.SourcePOS);
                // With no literal phonologies, match stays false and the parteme is accepted. If
                // some exist and none equals the word, the next parteme is tried.
                var match = false;

                foreach (var phon2 in localPhonologyList)
                {
                    if (phon2.Pronunciation == originalWord)
                    {
                        return true;
                    }

                    match = true;
                }

                if (match == false)
                {
                    return true;
                }
            }

            // If you got here, there was no match.
            return false;
        }

        public string GetIrregularRootPhonology(string inflectedWord, Inflection inflection)
        {
            // Returns the root of this irregular inflected form, or null.
            var partemeList = GetValidPartemeListFromPronunciation(inflectedWord);
            if (partemeList == null || partemeList.Count == 0)
            {
                return null;
            }

            var targetPOSEnum = CultureBoss.POSFromVariant(inflection.RootPOS);
            foreach (var localParteme in partemeList)
            {
                if (localParteme.POS != targetPOSEnum)
                {
                    continue;
                }

                var localPhonologyList = localParteme.GetLiteralPhonologyList(inflection.InflectedPOS);
                foreach (var phon in localPhonologyList)
                {
                    if (phon.Pronunciation != inflectedWord)
                    {
                        continue;
                    }

                    var phon2 = localParteme.GetLiteralPhonology(null);
                    return phon2?.Pronunciation;
                }
            }

            return null;
        }

        public List<Parteme> GetRootPartemeListFromIrregular(string irregular)
        {
            var partemeList = GetValidPartemeList(irregular);
            if (partemeList == null)
            {
                return null;
            }

            List<Parteme> returnList = null;
            foreach (var parteme in partemeList)
            {
                // Partemes whose lemma is the word itself, compared without regard to case, are
                // not counted as roots of the irregular.
                if (String.Compare(parteme.Lemma, irregular, true) == 0)
                {
                    continue;
                }

                // Null comes back when no other parteme qualifies.
                returnList ??= new List<Parteme>();
                returnList.Add(parteme);
            }

            return returnList;
        }

        public List<Morph> GetCasualRootInflectionList(string word)
        {
            if (!HasInflector)
            {
                return new List<Morph>();
            }

            return Inflector.GetMatchingInflectionList(word, VerifyInflectionRootCasually, GetIrregularRoot);
        }

        public List<Parteme> GetRootPartemeListFromPronunciation(string pronunciation, bool omitAutoroots)
        {
            var pairListFromPronunciation = GetRootPartemePhonologyPairListFromPronunciation(pronunciation, omitAutoroots);
            var partemeList = new List<Parteme>();
            foreach (var pair in pairListFromPronunciation)
            {
                partemeList.Add(pair.Parteme);
            }

            return partemeList;
        }

        public List<PartemePhonologyPair> GetRootPartemePhonologyPairListFromPronunciation(string pronunciation, bool omitAutoroots)
        {
            var pairList = new List<PartemePhonologyPair>();
            var extantPair = GetValidPartemePhonologyPairListFromPronunciation(pronunciation);
            if (extantPair != null)
            {
                foreach (var pair in extantPair)
                {
                    // If omitting autoroots, skip everything that's an autoroot
                    // (So if they ask for real roots, don't find the auto root like "brothers" for "brother")
                    if (omitAutoroots && pair.Phonology.IsRoot)
                    {
                        continue;
                    }

                    if (pairList.Contains(pair) == false)
                    {
                        pairList.Add(pair);
                    }
                }
            }

            // If nothing is found and you plan to check inflections, look in the inflections to ascertain if the
            // pronunciation itself inflects from an extant pronunciation: if this thoroughly normalized pronunciation
            // matches up against an inflection for this language, it might be worth returning. 
            if (PhonologyInflector == null)
            {
                return pairList;
            }

            // Find the inflection list that matches the orthography of this word.  One suggestion is to check the root morphs and 
            // then match a pronunciation that way, but that isn't true to how Automatic Pronunciation works: a root can have an 
            // alternate pronunciation that differs and that can be the basis of acceptable inflections: for example, "picture" 
            // may have another pronunciation that is "pitcher," and "pitchers" should be a result that matches "picture."
            // Or take the case of the alternate pronunciation for "wind" of "wined" so that "wind"/"wined" rhymes with "fined."
            var inflectionList = PhonologyInflector.GetMatchingInflectionList(pronunciation, VerifyInflectionRootPhonology, GetIrregularRootPhonology);
            if (inflectionList != null)
            {
                foreach (var morph in inflectionList)
                {
                    var targetPartemeList = GetPartemeListFromInflectionPhonology(
                        morph.Inflection,
                        morph.Affix,
                        morph.MorphedWord);

                    foreach (var targetParteme in targetPartemeList)
                    {
                        if (targetParteme == null)
                        {
                            continue;
                        }

                        // Since inflections can be impossible (sing/sang - you can't infer one of these from the root - or inflect from the result),
                        // we need to check these things when looking up an irregular (like "sang").  Following this line of checking has to remain at this
                        // high level because otherwise you can't tell whether the case being scanned fits within the constraints for the inflection
                        // being proofed against.
                        var irregularList = targetParteme.GetIrregularList(morph.Inflection.InflectedPOS);
                        // A parteme with an irregular for this inflection cannot also take the
                        // regular form.
                        if (irregularList != null && irregularList.Count > 0)
                        {
                            continue;
                        }

                        var phonologyList = targetParteme.GetLiteralPhonologyList(morph.Inflection.InflectedPOS);
                        if (phonologyList != null && phonologyList.Count > 0)
                        {
                            continue;
                        }

                        var rootPhonologyList = targetParteme.GetLiteralPhonologyList(null);
                        foreach (var rootPhonology in rootPhonologyList)
                        {
                            // In some situations you get a pronunciation from an "inflection" that doesn't match the morph itself 
                            // (backing into the word "wind" from "wined" gets you "win" and the plural form of "win" is "wind" which 
                            // isn't actually an inflection, so you have to restrain it with this strong form of match verification.
                            if (rootPhonology.Pronunciation != morph.MorphedWord)
                            {
                                continue;
                            }

                            var pair = new PartemePhonologyPair(targetParteme, rootPhonology);
                            if (HasPartemePhonologyPairMatch(pairList, pair) == false)
                            {
                                pairList.Add(pair);
                            }
                        }
                    }
                }
            }

            return pairList;
        }

        private bool HasPartemePhonologyPairMatch(List<PartemePhonologyPair> pairList, PartemePhonologyPair testPair)
        {
            if (testPair == null)
            {
                return false;
            }

            foreach (var listPair in pairList)
            {
                if (ReferenceEquals(listPair.Phonology, testPair.Phonology) && ReferenceEquals(listPair.Parteme, testPair.Parteme))
                {
                    return true;
                }
            }

            return false;
        }

        private List<Parteme> GetPartemeListFromInflectionPhonology(Inflection inflection, Affix affix, string morphedWord)
        {
            var localPOS = CultureBoss.POSFromVariant(inflection.RootPOS);
            if (affix != null && affix.HasQualifier)
            {
                return GetExactPartemeListFromPronunciation(morphedWord, localPOS, affix.Qualifier);
            }

            return GetExactPartemeListFromPronunciation(morphedWord, localPOS);
        }

        public List<Parteme> GetRootPartemeList(string word, bool omitAutoroots)
        {
            var partemeList = new List<Parteme>();

            // This one actually addresses the developer's need a little, since it is possible for 
            // roots to be defined, and then specify autoroots that mutate on entry. This list will 
            // contain common orthographic forms that may be autoroots but act like roots, at least 
            // to the extent that you can search on them. So if you have "singers," you get "singer" 
            // rather than nothing.
            var exactList = GetValidPartemeList(word);
            if (exactList != null)
            {
                foreach (var parteme in exactList)
                {
                    // A parteme whose SafetyLabel equals the word is an autoroot for it and is
                    // skipped on request.
                    if (omitAutoroots && parteme.SafetyLabel == word)
                    {
                        continue;
                    }

                    if (partemeList.Contains(parteme) == false)
                    {
                        partemeList.Add(parteme);
                    }
                }
            }

            // If nothing is found and you plan to check inflections, look in the inflections to ascertain if the
            // word itself inflects from an extant root: if this normalized root matches up against an inflection 
            // for this language, it might be worth returning. 
            if (Inflector == null)
            {
                return partemeList;
            }

            var inflectionList = Inflector.GetMatchingInflectionList(word, VerifyInflectionRoot, GetIrregularRoot);
            if (inflectionList != null)
            {
                foreach (var morph in inflectionList)
                {
                    var parteme = GetPartemeFromInflection(
                                            morph.Inflection,
                                            morph.Affix,
                                            morph.MorphedWord);
                    if (parteme == null || partemeList.Contains(parteme))
                    {
                        continue;
                    }

                    // Since inflections can be impossible (sing/sang - you can't infer one of these from the root),
                    // we need to check these things when looking up an irregular (like "sang").  Following this line of checking has to remain at this
                    // high level because otherwise you can't tell whether the case being scanned fits within the constraints for the inflection
                    // being proofed against.
                    var irregularList = parteme.GetIrregularList(morph.Inflection.InflectedPOS);
                    // An irregular for this inflection blocks the regular reading, as with "sang".
                    if (irregularList != null && irregularList.Count > 0)
                    {
                        continue;
                    }

                    partemeList.Add(parteme);
                }
            }

            return partemeList;
        }

        private Parteme GetPartemeFromInflection(Inflection inflection, Affix affix, string morphedWord)
        {
            var localPOS = CultureBoss.POSFromVariant(inflection.RootPOS);
            if (affix is { HasQualifier: true })
            {
                // This will return only an exact match for a qualifier for that match. 
                var parteme = GetExactParteme(morphedWord, localPOS, affix.Qualifier);
                // You should also try to match on roots with qualifiers the affix can't exactly match, as
                // long as they meet the anything/grouped/exact cardinality, so that a Grouped affix will
                // confirm an exact/anything match and an exact affix matches anything/grouped qualifer
                // matches.
                if (parteme == null)
                {
                    // The fallback accepts any root at the POS, then keeps it only if the affix
                    // accepts that root's qualifier.
                    parteme = GetExactParteme(morphedWord, localPOS);
                    if (parteme is not null && !affix.MatchesQualifier(parteme.Qualifier))
                    {
                        return null;
                    }
                }

                return parteme;
            }

            return GetExactParteme(morphedWord, localPOS);
        }

        #endregion Searching

        #region Housekeeping

        #region Indexes and Dictionaries

        public void IndexAllPartemes()
        {
            IsIndexed = true;

            if (UseStandardDictionary)
            {
                foreach (var parteme in PartemeList)
                {
                    IndexParteme(parteme, true);
                }
            }
            else
            {
                // This is a major fix. For some reason, the TST has extreme difficulty when indexing things in a string sorted order: 
                // processing slows down nearly exponentially as the dictionary grows, so partemes added late in the process are 
                // indexed way, way slower than partemes added early in the process. Converting to alphabetic order was a first fix, 
                // but converting to random order, whether by seeded or unseeded random process, seems to work best.  So now we 
                // index the array in random order. The first significant problem with this change in behavior is that the resultant 
                // dictionary doesn't belong in alphabetic order unless we're storing that way, and random order. But what really 
                // matters is the actual TST dictionary: since it's all alphabetic order in there, when LexemeBossed, this matters 
                // not at all.
                var indexOrder = CreateRandomIndexArray(PartemeList.Count);
                // Partemes are indexed in shuffled order. This only changes how long the TST takes
                // to build. The TST orders its keys by itself, so lookups and enumeration come out
                // the same whatever the insertion order.
                for (var sortedIndex = 0; sortedIndex < indexOrder.Length; sortedIndex++)
                {
                    IndexParteme(PartemeList[indexOrder[sortedIndex]], true);
                }
            }
        }

        public void ClearPartemeIndexes()
        {
            // Marking the index unbuilt makes IndexWord and IndexPhonology do nothing until
            // IndexAllPartemes runs.
            IsIndexed = false;

            if (UseStandardDictionary)
            {
                _standardDictionary = new Dictionary<string, List<Parteme>>();
            }
            else
            {
                _tstDictionary = new TstDictionary(true);
            }

            _phonologyDictionary = new Dictionary<string, List<Parteme>>();
        }

        public void ReloadPartemeIndexes()
        {
            // Rebuilding is skipped when the index is already marked built.
            if (IsIndexed)
            {
                return;
            }

            IndexAllPartemes();
        }

        /// <summary>
        ///     Returns an array of indices into a list (same length as the list), but in 
        ///     random order by the system clock. This is one of two key changes to keep the 
        ///     processing time linear instead of exponential with list length.
        /// </summary>
        /// <param name="arrayLimit">Length of list</param>
        /// <returns>Array of ints from 0 to arrayLimit</returns>
        public int[] CreateRandomIndexArray(int arrayLimit)
        {
            // First, since we need access to the list afterward, create it.
            var intArray = new int[arrayLimit];

            // Create an index array in forward order
            for (var index = 0; index < arrayLimit; index++)
            {
                intArray[index] = index;
            }

            // Then, shuffle the indices.  Note that this is not a 
            // device for security or cryptographics, but for shuffling.
            var random = new Random();

            // Each position is swapped with a position at or after itself, so every index stays in
            // the array exactly once. The result is a reordering of 0..arrayLimit-1 and never a
            // set with repeats or gaps.
            for (var index = 0; index < arrayLimit; index++)
            {
                int exchangeIndex;

                exchangeIndex = random.Next(index, arrayLimit - 1);
                var temp = intArray[index];
                intArray[index] = intArray[exchangeIndex];
                intArray[exchangeIndex] = temp;
            }

            return intArray;
        }

        #endregion Indexes and Dictionaries

        #region Irregularity

        public void IndexIrregulars()
        {
            foreach (var parteme in PartemeList)
            {
                IndexPartemeIrregulars(parteme);
            }
        }

        public void UnindexIrregulars()
        {
            foreach (var parteme in PartemeList)
            {
                UnindexPartemeIrregulars(parteme, true);
            }
        }

        #endregion Irregularity
        #region Primary Dictionary

        public void IndexParteme(Parteme parteme, bool partemeIsNew)
        {
            if (parteme.HasTags)
            {
                foreach (var tag in parteme.Tags)
                {
                    // Skip possible double link at creation
                    if (tag.TagCore.IsFlagged)
                    {
                        continue;
                    }

                    // Update references, checking for duplicates unless the parteme is new.
                    tag.TagCore.IsFlagged = true;
                    tag.TagCore.AddReference(TagReferenceType.Parteme, parteme, tag, !partemeIsNew);
                }

                foreach (var tag in parteme.Tags)
                {
                    tag.TagCore.IsFlagged = false;
                }
            }

            // Tag references above are updated even while unindexed. The word, irregular and
            // phonology indexes are filled only once IsIndexed is true, so partemes added before
            // IndexAllPartemes are wired to tags but cannot be found by lookup.
            if (IsIndexed == false)
            {
                return;
            }

            IndexWord(parteme.Lemma, parteme);

            // For things like irregularity and pronunciation, there are two d.s
            // that must be considered: one for matching given inputs, and one for building
            // the set of irregulars.
            IndexPartemeIrregulars(parteme);

            // Index the phonology
            IndexPartemePhonologies(parteme);
        }

        public void IndexPartemeIrregular(Parteme parteme, Irregular irregular)
        {
            if (irregular.IsDisallowed)
            {
                return;
            }

            // Disallowed irregulars name no real word and are never indexed.
            IndexWord(irregular.InflectedWord, parteme);
        }

        public void IndexPartemeIrregulars(Parteme parteme)
        {
            if (parteme.HasIrregulars == false)
            {
                return;
            }

            for (var index = 0; index < parteme.Irregulars.Length; index++)
            {
                IndexPartemeIrregular(parteme, parteme.Irregulars[index]);
            }
        }

        public void IndexPartemePhonology(Parteme parteme, Phonology phonology)
        {
            IndexPhonology(phonology, parteme);
        }

        public void IndexPartemePhonologies(Parteme parteme)
        {
            if (parteme.HasPhonologies == false)
            {
                return;
            }

            foreach (var phonology in parteme.Phonologies)
            {
                IndexPartemePhonology(parteme, phonology);
            }
        }

        public void UnindexParteme(Parteme parteme)
        {
            if (parteme.HasTags)
            {
                for (var index = 0; index < parteme.Tags.Length; index++)
                {
                    parteme.Tags[index].TagCore.RemoveReference(TagReferenceType.Parteme, parteme, parteme.Tags[index]);
                }
            }

            UnindexWord(parteme.Lemma, parteme);

            UnindexPartemeIrregulars(parteme, false);

            UnindexPartemePhonologies(parteme, true);
        }

        public void UnindexPartemeIrregulars(Parteme parteme, bool checkRootMatch)
        {
            if (parteme.HasIrregulars == false)
            {
                return;
            }

            for (var index = 0; index < parteme.Irregulars.Length; index++)
            {
                if (parteme.Irregulars[index].IsDisallowed)
                {
                    continue;
                }

                // When checkRootMatch is set, an irregular spelled like the lemma keeps its entry,
                // because the lemma shares that key.
                if (checkRootMatch && String.CompareOrdinal(parteme.Lemma, parteme.Irregulars[index].InflectedWord) == 0)
                {
                    continue;
                }

                UnindexWord(parteme.Irregulars[index].InflectedWord, parteme);
            }
        }

        public void UnindexPartemePhonologies(Parteme parteme, bool checkRootMatch)
        {
            if (parteme.HasPhonologies == false)
            {
                return;
            }

            foreach (var phonology in parteme.Phonologies)
            {
                // With checkRootMatch false, only phonologies without an inflection type are
                // unindexed.
                if (checkRootMatch == false && phonology.HasInflectionType)
                {
                    continue;
                }

                UnindexPhonology(phonology, parteme);
            }
        }

        public void IndexWord(string word, Parteme parteme)
        {
            if (String.IsNullOrEmpty(word))
            {
                return;
            }

            // Defer if not indexing
            if (!IsIndexed)
            {
                return;
            }

            if (UseStandardDictionary)
            {
                // We need to lookup the parteme if it exists, add it if it doesn't.
                List<Parteme> partemeList = null;
                if (_standardDictionary.TryGetValue(word, out partemeList))
                {
                    // A parteme is stored once per key, even when its lemma and an irregular share
                    // a spelling.
                    if (partemeList.Contains(parteme))
                    {
                        return;
                    }
                }
                else
                {
                    partemeList = new List<Parteme>();
                    _standardDictionary[word] = partemeList;
                }

                partemeList.Add(parteme);
            }
            else
            {
                // TSTDictionary behaves differently because it's a
                // shared data structure, rather than a dictionary of
                // independent lists.

                var entry = _tstDictionary.FindOrAdd(word, null, false);
                // FindOrAdd can hand back a node that has no value yet, so the list is created on
                // first use. Irregular forms are indexed through this same method. An entry's list
                // can therefore hold partemes whose Lemma differs from the key.
                if (entry.Value == null)
                {
                    entry.Value = new List<Parteme>();
                }

                var partemeList = entry.PartemeList;

                if (partemeList.Contains(parteme))
                {
                    return;
                }

                partemeList.Add(parteme);
            }
        }

        public void UnindexWord(string word, Parteme parteme)
        {
            if (String.IsNullOrEmpty(word))
            {
                return;
            }

            if (UseStandardDictionary)
            {
                // We need to lookup the parteme and remove it if it exists.
                if (_standardDictionary.TryGetValue(word, out var partemeList))
                {
                    partemeList.Remove(parteme);

                    // Empty lists are removed so that lookups return null rather than an empty
                    // list.
                    if (partemeList.Count == 0)
                    {
                        _standardDictionary.Remove(word);
                    }
                }
            }
            else
            {
                // TSTDictionary behaves differently because it's a
                // shared data structure, rather than a dictionary of
                // independent lists.

                var entry = _tstDictionary.Find(word);
                if (!IsValidEntry(entry))
                {
                    return;
                }

                var partemeList = entry.PartemeList;

                partemeList.Remove(parteme);

                // Same rule for the TST: an emptied key is removed so IsValidEntry fails for it.
                if (partemeList.Count == 0)
                {
                    _tstDictionary.Remove(word);
                }
            }
        }

        public void IndexPhonology(Phonology phonology, Parteme parteme)
        {
            // Defer if not indexing
            if (!IsIndexed)
            {
                return;
            }

            if (phonology == null || String.IsNullOrEmpty(phonology.Pronunciation))
            {
                return;
            }

            // We need to lookup the parteme if it exists, add it if it doesn't.
            var pronunciation = phonology.Pronunciation;
            if (_phonologyDictionary.TryGetValue(pronunciation, out var partemeList))
            {
                if (partemeList.Contains(parteme))
                {
                    return;
                }
            }
            else
            {
                partemeList = new List<Parteme>();
                _phonologyDictionary[pronunciation] = partemeList;
            }

            partemeList.Add(parteme);
        }

        public void UnindexPhonology(Phonology phonology, Parteme parteme)
        {
            // Defer if not indexing
            if (!IsIndexed)
            {
                return;
            }

            if (phonology == null || String.IsNullOrEmpty(phonology.Pronunciation))
            {
                return;
            }

            // First, if teh word doesn't exist, ignore this request
            var pronunciation = phonology.Pronunciation;
            if (_phonologyDictionary.TryGetValue(pronunciation, out var partemeList))
            {
                partemeList.Remove(parteme);

                if (partemeList.Count == 0)
                {
                    _phonologyDictionary.Remove(pronunciation);
                }
            }
        }

        #endregion Primary Dictionary

        #region Post-Load
        public override void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing)
        {
            // (Replace Lexemes Placeholders in Phonologies first, because they don't mark 
            // themselves, so we use parteme marking, which we later erase.)
            foreach (var parteme in PartemeList)
            {
                if (checkMarkedOnly && parteme.IsMarked == false)
                {
                    continue;
                }

                if (parteme.Phonologies == null)
                {
                    continue;
                }

                foreach (var phon in parteme.Phonologies)
                {
                    // Phonology lexemes are resolved first. They carry no mark of their own and
                    // rely on the parteme mark, which is cleared in the next loop.
                    if (phon.Lexeme is { IsPlaceholder: true })
                    {
                        phon.Lexeme = GetLexeme(phon.Lexeme.ID);
                    }
                }
            }

            foreach (var lexeme in LexemeList)
            {
                if (checkMarkedOnly && lexeme.IsMarked == false)
                {
                    continue;
                }

                // Marks are cleared as each lexeme is visited, so a later marked-only pass starts
                // fresh.
                lexeme.IsMarked = false;
                if (lexeme.Sense is { IsPlaceholder: true })
                {
                    // Move along sense replacement
                    lexeme.Sense = ParentModel.GetSense(lexeme.Sense.ID);
                }
            }

            HasPlaceholders = false;
        }

        public override void UpdateReferences()
        {
            // With references turned off in the tag boss, nothing is rebuilt here.
            if (ParentModel.TagBoss.UseReferences == false)
            {
                return;
            }

            // Update Lexeme Tags
            if (LexemeCount > 0)
            {
                foreach (var lexeme in LexemeList)
                {
                    lexeme.AddReferences(TagReferenceType.Lexeme);
                }
            }

            // Update Parteme Tags
            if (PartemeCount > 0)
            {
                foreach (var parteme in PartemeList)
                {
                    parteme.AddReferences(TagReferenceType.Parteme);
                }
            }
        }

        #endregion Post-Load
        #region Word Assistance

        /// <summary>
        ///     This method takes a string, and then builds up as many 
        ///     compound words for that string as possible by addressing 
        ///     each letter position in the string as the split point, and 
        ///     thereafter position 3 from the end of the string.  Words 
        ///     must be at least three letters long, and the string at least 
        ///     six.  Both parts must be known nouns.
        /// </summary>
        /// <param name="lemma">The lemma from which to induce compounds</param>
        public List<string> SuggestCompoundList(string lemma)
        {
            const int minimumLength = 3;

            var returnList = new List<string>();

            // The lemma needs at least six characters, so each part can have three. "doghouse" (8)
            // splits at 3, 4 and 5: dog+house, dogh+ouse, dogho+use.
            if (lemma == null || lemma.Length < minimumLength * 2)
            {
                return returnList;
            }

            for (var split = minimumLength; split <= lemma.Length - minimumLength; split++)
            {
                var word1 = lemma.Substring(0, split);
                var word2 = lemma.Substring(split);
                
                var dbMatchList = GetRootPartemeList(word1, false);
                Parteme dbMatch = null;
                if (dbMatchList is { Count: > 0 })
                {
                    // Only the first root found for each part has its POS checked.
                    dbMatch = dbMatchList[0];
                }

                var dbMatch2List = GetRootPartemeList(word2, false);
                Parteme dbMatch2 = null;
                if (dbMatch2List is { Count: > 0 })
                {
                    dbMatch2 = dbMatch2List[0];
                }

                if (dbMatch == null || dbMatch2 == null)
                {
                    continue;
                }

                if ((dbMatch.POS != PartOfSpeech.Noun && dbMatch.POS != PartOfSpeech.PluralNoun) || (dbMatch2.POS != PartOfSpeech.Noun && dbMatch2.POS != PartOfSpeech.PluralNoun))
                {
                    continue;
                }
              
                returnList.Add(word1 + " + " + word2);
            }

            return returnList;
        }

        #endregion Word Assistance
        #endregion Housekeeping
    }
}
