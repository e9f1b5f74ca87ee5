/*
 * Keeps a language model's senses in one list sorted by ID, and provides lookup, creation,
 * removal, merging, label upkeep and XML or binary persistence over that list. Binary search and
 * HighestID both depend on the sort order. Appends that can break the order are followed by a
 * sort: AddSense with an explicit lower ID sorts at once, and the load methods sort after all
 * their AddSenseBlindly calls. Loading first sets the sense languages and tag keys on the parent
 * model's CultureBoss and TagBoss, then reads the senses, matching the order in which saving
 * writes them. When the context omits sense labels, the Label tag cores are disabled before a save
 * writes anything and enabled again at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace Brevity
{
    public class SenseBoss : TokenBoss
    {
        /// <summary>
        /// Kept in ascending order by the comparison that Sort and BinarySearch use. GetSense,
        /// HighestID and the two-argument RemoveSense all depend on that order.
        /// </summary>
        public List<Sense> SenseList { get; set; }
        /// <summary>
        /// Set only from a HighestSenseID or HSID attribute during XML loading; ID assignment in
        /// this class never reads it.
        /// </summary>
        public int HighestSpecifiedID { get; set; }
        public int SenseCount { get { return SenseList.Count; } }
        /// <summary>
        /// This is the last entry's ID, so it is the highest only while SenseList is sorted; an
        /// empty list gives 0.
        /// </summary>
        public int HighestID
        {
            get
            {
                if (SenseCount > 0) { return SenseList[SenseCount - 1].ID; }
                else { return 0; }
            }
        }
        /// <summary>
        /// Lowest ID the parameterless AddSense hands out: with an empty list or a highest ID of
        /// 500 the new sense gets 60000, and with a highest ID of 60010 it gets 60011.
        /// </summary>
        public const int MinimumHighestID = 60000;
        public const int MinimumRequestID = 30000;
        public const int LowestCustomID = 10000000;
        /// <summary>
        /// Returns 9999999 (one below LowestCustomID) until HighestID reaches the custom range, so
        /// adding one always lands in that range. HighestID 70000 gives 9999999, while 10000005
        /// gives 10000005.
        /// </summary>
        public int HighestCustomID
        {
            get
            {
                if (HighestID >= LowestCustomID) { return HighestID; }
                else { return LowestCustomID - 1; }
            }
        }
        public override int TokenCount { get { return SenseCount; } }

        /// <summary>
        /// The initial capacity of 20000 cuts regrowth during large loads; loads later set or trim
        /// the capacity to the real count.
        /// </summary>
        public SenseBoss(LanguageModel parentModel)
        {
            ParentModel = parentModel;
            SenseList = new List<Sense>(20000);
        }

        /// <summary>
        /// Yields senses in list order, which is ID order while the list is sorted.
        /// </summary>
        public IEnumerator<Sense> GetEnumerator()
        {
            foreach (Sense sense in SenseList)
            {
                yield return sense;
            }
        }
        public override IEnumerator<Token> GetTokenEnumerator()
        {
            foreach (Sense sense in SenseList)
            {
                yield return sense;
            }
        }
        /// <summary>
        /// Returns a new list, so callers can change it without touching SenseList.
        /// </summary>
        public override List<Token> GetTokenList()
        {
            List<Token> list = new List<Token>(SenseCount);
            foreach (Sense sense in SenseList)
            {
                list.Add(sense);
            }
            return list;
        }

        /// <summary>
        /// A throwaway Sense carrying only the ID serves as the search key, so this relies on
        /// SenseList being sorted by Sense's own comparison. A negative BinarySearch result means
        /// no match, and null is returned.
        /// </summary>
        public Sense GetSense(int senseID)
        {
            Sense sense = new Sense(senseID, null);
            int index = SenseList.BinarySearch(sense);
            if (index < 0) { return null; }
            else { return SenseList[index]; }
        }
        public override Token GetToken(int tokenID)
        {
            return GetSense(tokenID);
        }

        /// <summary>
        /// A negative ID is replaced with HighestID + 1, without the 60000 floor that the
        /// parameterless AddSense applies, so a plain append keeps the order. An explicit ID is
        /// appended and the list re-sorted only if it falls below the previous last entry: adding 5
        /// after 40 sorts, adding 41 does not. No check is made for an existing sense with the same
        /// ID.
        /// </summary>
        public void AddSense(Sense sense)
        {
            if (sense.ID < 0)
            {
                sense.ID = HighestID + 1;
                SenseList.Add(sense);
            }
            else
            {
                SenseList.Add(sense);
                if (SenseList.Count > 1 && SenseList[SenseList.Count - 2].ID > sense.ID) { SenseList.Sort(); }
            }
            sense.ParentModel = ParentModel;
        }
        /// <summary>
        /// Appends with no ID handling and no sort. The load methods rely on this for speed and
        /// sort once afterwards; other callers must sort before GetSense or HighestID give correct
        /// results.
        /// </summary>
        public void AddSenseBlindly(Sense sense)
        {
            SenseList.Add(sense);
            sense.ParentModel = ParentModel;
        }
        /// <summary>
        /// Creates a sense with a fresh ID and copies another sense's token data, tags and symbols
        /// into it, registering the new sense on each symbol. When createLexemes is set, only
        /// English sense languages get lexemes. Those are new lexemes added to that language's
        /// LemmaBoss, built from the source lexeme's lemma, part of speech and qualifier, and
        /// linked both ways; other languages get none.
        /// </summary>
        public Sense AddSenseFromModel(Sense modelSense, bool createLexemes)
        {
            Sense newSense = AddSense();
            newSense.CopyFromToken(modelSense);
            if (modelSense.TagCount > 0) { newSense.CopyTagsFromToken(modelSense); }
            if (modelSense.Symbols != null)
            {
                // Array.Clone copies only references, so both senses share the same Symbol objects
                // but hold separate arrays.
                newSense.Symbols = (Symbol[])modelSense.Symbols.Clone();
                if (newSense.SymbolCount > 0)
                {
                    foreach (Symbol s in newSense.Symbols) { s.AddSense(newSense, false); }
                }
            }
            if (createLexemes == true)
            {
                foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
                {
                    if (language.IsEnglish == true)
                    {
                        Lexeme[] srcArray = modelSense.GetLexemes(language);
                        if (srcArray != null && srcArray.Length > 0)
                        {
                            Lexeme[] lexemeArray = new Lexeme[srcArray.Length];
                            for (int i = 0; i < srcArray.Length; i++)
                            {
                                Lexeme sourceLexeme = srcArray[i];
                                Lexeme newLexeme = language.LemmaBoss.AddLexeme(sourceLexeme.LemmaFromParteme, sourceLexeme.ParentParteme.POS, sourceLexeme.ParentParteme.Qualifier);
                                newLexeme.AddSense(newSense, false, language);
                                lexemeArray[i] = newLexeme;
                            }
                            newSense.SetLexemes(lexemeArray, language);
                        }
                    }
                }
            }
            return newSense;
        }
        /// <summary>
        /// Either list may be null. Items are attached one by one through AddSymbol and AddLexeme,
        /// and every lexeme is attached under the single language given.
        /// </summary>
        public Sense AddSense(List<Symbol> symbolList, List<Lexeme> lexemeList, Language language)
        {
            Sense newSense = AddSense();
            if (symbolList != null)
            {
                foreach (Symbol symbol in symbolList)
                {
                    newSense.AddSymbol(symbol, true);
                }
            }
            if (lexemeList != null)
            {
                foreach (Lexeme lexeme in lexemeList)
                {
                    newSense.AddLexeme(lexeme, true, language);
                }
            }
            return newSense;
        }
        /// <summary>
        /// A Sense built with ID -1 is given max(60000, HighestID + 1). For example, an empty list
        /// yields 60000 and a highest ID of 60000 yields 60001, so the append keeps the list sorted
        /// without a Sort.
        /// </summary>
        public Sense AddSense()
        {
            Sense newSense = new Sense(-1, ParentModel);
            if (newSense.ID < 0)
            {
                if (HighestID < MinimumHighestID) { newSense.ID = MinimumHighestID; }
                else { newSense.ID = HighestID + 1; }
                SenseList.Add(newSense);
            }
            return newSense;
        }
        /// <summary>
        /// Removes from the list only; unlike the proxy overload, it neither calls Isolate nor
        /// rewrites other senses' Link tags.
        /// </summary>
        public void RemoveSense(Sense sense)
        {
            SenseList.Remove(sense);
        }
        /// <summary>
        /// Returns with nothing changed when binary search does not find the sense. Otherwise it
        /// removes the sense, isolates it toward the proxy, and scans every remaining sense's Link
        /// tags. Links to the removed ID are redirected to the proxy, or deleted when there is no
        /// proxy. If a sense already holds an identical link to the proxy, the old tag is deleted
        /// instead, so two equal links never result.
        /// </summary>
        public void RemoveSense(Sense sense, Sense proxySense)
        {
            int index = SenseList.BinarySearch(sense);
            if (index < 0) { return; }
            SenseList.RemoveAt(index);
            sense.Isolate(proxySense);
            TagClass linkClass = ParentModel.TagBoss.GetTagClass("Link");
            foreach (Sense s in SenseList)
            {
                foreach (Tag t in s.GetTagListFromTagClass(linkClass))
                {
                    if (t.LinkID == sense.ID)
                    {
                        if (proxySense != null)
                        {
                            // Probe tag with the same core and relation pointing at the proxy,
                            // built only to test for an existing duplicate.
                            LinkTag newTag = new LinkTag(t.TagCore, proxySense.ID, t.TagRelation);
                            if (s.GetTagFromExactTag(newTag) != null) { s.RemoveExactTag(t); }
                            else { t.LinkID = proxySense.ID; }
                        }
                        else { s.RemoveExactTag(t); }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the symbol-to-sense side of each link from the symbols listed on every sense.
        /// </summary>
        public void ReciprocateSenseToSymbolLinks()
        {
            foreach (Sense sense in SenseList)
            {
                if (sense.SymbolCount > 0)
                {
                    foreach (Symbol symbol in sense.Symbols) { symbol.AddSense(sense, false); }
                }
            }
        }
        /// <summary>
        /// Same as the symbol pass, per sense language: every lexeme listed on a sense is told
        /// about that sense for that language.
        /// </summary>
        public void ReciprocateSenseToLexemeLinks()
        {
            foreach (Sense sense in SenseList)
            {
                foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
                {
                    Lexeme[] lexemeArray = sense.GetLexemes(language);
                    if (lexemeArray != null)
                    {
                        foreach (Lexeme l in lexemeArray) { l.AddSense(sense, false, language); }
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing when the tag boss is not tracking references or when there are no senses;
        /// otherwise each sense registers its tag references with the Sense reference type.
        /// </summary>
        public override void UpdateReferences()
        {
            if (ParentModel.TagBoss.UseReferences == false) { return; }
            if (SenseCount == 0) { return; }
            foreach (Sense sense in SenseList) { sense.AddReferences(TagReferenceType.Sense); }
        }

        /// <summary>
        /// Folds every later sense in the list into the first one and returns that first sense.
        /// Null gives null, and a one-element list is returned as is.
        /// </summary>
        public Sense CombineSenses(List<Sense> senseList)
        {
            if (senseList == null) { return null; }

            if (senseList.Count < 2) { return senseList[0]; }

            // Link tags between members of the group are deleted first, so the merged sense does
            // not end up linking to itself.
            foreach (Sense s in senseList)
            {
                List<Tag> linkTagList = s.GetTagListFromTagClass(ParentModel.TagBoss.GetTagClass("Link"));
                foreach (Tag tag in linkTagList)
                {
                    foreach (Sense s2 in senseList)
                    {
                        if (s2.ID == tag.LinkID)
                        {
                            s.RemoveLiteralTag(tag);
                            break;
                        }
                    }
                }
            }

            Sense surviphor = senseList[0];
            for (int i = 1; i < senseList.Count; i++)
            {
                Sense dying = senseList[i];
                if (dying.SymbolCount > 0)
                {
                    foreach (Symbol symbol in dying.Symbols)
                    {
                        surviphor.AddSymbol(symbol, true);
                    }
                }
                foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
                {
                    Lexeme[] lexemeArray = dying.GetLexemes(language);
                    if (lexemeArray != null && lexemeArray.Length > 0)
                    {
                        List<Lexeme> newLexemeList = new List<Lexeme>(lexemeArray);
                        foreach (Lexeme lexeme in lexemeArray)
                        {
                            // Only lexemes whose parteme the survivor lacks are moved. If both
                            // senses hold a lexeme under the same parteme, the dying sense's
                            // lexeme stays with the dying sense.
                            if (surviphor.HasParteme(lexeme.ParentParteme, language) == false)
                            {
                                dying.RemoveLexemeReference(lexeme, language);
                                lexeme.Sense = null;
                                surviphor.AddLexeme(lexeme, true, language);
                            }
                        }
                    }

                    {
                        // All of the dying sense's labels for this language are fetched as one
                        // string joined by "@@@" and passed to the survivor's AddLabels for the
                        // same language.
                        string labels = dying.GetLabels("@@@", language);
                        surviphor.AddLabels(labels, language);
                    }
                }
                if (dying.TagCount > 0)
                {
                    foreach (Tag t in dying.Tags)
                    {
                        // Label-class tags are skipped because labels were merged per language
                        // above; other tags are copied only if the survivor has no exact match.
                        if (t.TagCore.TagClass != ParentModel.TagBoss.GetTagClass("Label") && surviphor.GetTagFromExactTag(t) == null)
                        {
                            surviphor.AddTag(t);
                        }
                    }
                }

                // The proxy overload redirects every other sense's Link tags that point at the
                // dying sense onto the survivor.
                RemoveSense(dying, surviphor);
            }
            return surviphor;
        }

        /// <summary>
        /// Wraps the writer-based overload in a file writer built from the context's XML settings.
        /// </summary>
        public override void SaveToXML(string path, int version, SerializationContext context)
        {
            XmlWriterSettings settings = context.GetXMLWriterSettings();
            XmlWriter xw = XmlWriter.Create(path, settings);

            SaveToXML(xw, version, context);

            xw.Close();
        }
        /// <summary>
        /// Writes one Senses element. Its attributes are the storage method, then optionally the
        /// last entry's ID as HighestSenseID, then from version 11 the ISO names. The ISO names are
        /// all sense languages joined by commas for All, only en-US for EnglishOnly, and absent
        /// otherwise. The tag key table follows when keys are used, then each sense that passes
        /// both filters.
        /// </summary>
        public override void SaveToXML(XmlWriter xw, int version, SerializationContext context)
        {
            // Paired with the EnableSenseLabels call at the end of this method, so the Label tag
            // cores are disabled only for the duration of the write.
            if (context.OmitSenseLabels == true) { DisableSenseLabels(); }

            xw.WriteStartElement("Senses");
            xw.WriteAttributeString("Storage", context.StorageMethod.ToString());
            if (context.IncludeHighestID == true)
            {
                if (SenseCount == 0) { xw.WriteAttributeString("HighestSenseID", "0"); }
                else { xw.WriteAttributeString("HighestSenseID", SenseList[SenseList.Count - 1].ID.ToString()); }
            }
            if (version >= 11)
            {
                if (context.LexemeExportType == LexemeExportEnum.All)
                {
                    string[] isoNames = new string[ParentModel.CultureBoss.SenseLanguageList.Count];
                    for (int i = 0; i < ParentModel.CultureBoss.SenseLanguageList.Count; i++)
                    {
                        isoNames[i] = ParentModel.CultureBoss.SenseLanguageList[i].ISOName;
                    }
                    xw.WriteAttributeString("ISOs", string.Join(",", isoNames));
                }
                else if (context.LexemeExportType == LexemeExportEnum.EnglishOnly)
                {
                    xw.WriteAttributeString("ISOs", "en-US");
                }
            }
            // The key table is written before any sense, so a reader meets it first; LoadFromXML
            // fills the key dictionary from Lookup or L elements as it reaches them.
            if (context.UseKeysForTags == true)
            {
                ParentModel.TagBoss.SaveKeysToXML(xw, context);
            }
            foreach (Sense sense in SenseList)
            {
                // A sense is written only if it is flagged or unflagged senses are included, and
                // also marked or unmarked senses are included.
                if (context.IncludeUnflaggedTokens == true || sense.IsFlagged == true)
                {
                    if (context.IncludeUnmarkedTokens == true || sense.IsMarked == true)
                    {
                        sense.SaveToXML(xw, context);
                    }
                }
            }
            xw.WriteEndElement();
            if (context.OmitSenseLabels == true) { EnableSenseLabels(); }
        }

        /// <summary>
        /// The format is chosen by extension alone, ignoring case: "data.XML" loads as XML, and any
        /// other extension loads as binary with minimum version 0.
        /// </summary>
        public override void Load(string path, SerializationContext context)
        {
            if (Path.GetExtension(path).ToLower() == ".xml") { LoadFromXML(path, context); }
            else { LoadFromBinary(path, 0, context); }
        }
        /// <summary>
        /// A missing file is silently ignored. Setting XmlResolver to null stops the reader from
        /// resolving external resources.
        /// </summary>
        public override void LoadFromXML(string path, SerializationContext context)
        {
            if (File.Exists(path) == false) { return; }

            XmlTextReader xr = new XmlTextReader(path);
            xr.XmlResolver = null;

            LoadFromXML(xr, context);

            xr.Close();
        }
        /// <summary>
        /// keepGoing actually means "stop". It starts true when the current node is an empty
        /// element, and it becomes true at the first end element this loop reads. Attributes are
        /// read from the current node and again whenever a Senses element is met. This covers being
        /// called both on the Senses start tag and before it.
        /// </summary>
        public void LoadFromXML(XmlTextReader xr, SerializationContext context)
        {
            bool keepGoing = xr.IsEmptyElement;
            // Keys from an earlier load are dropped, so Lookup entries in this file are not mixed
            // with old ones.
            ParentModel.TagBoss.ClearKeyDictionary();

            LoadAttributesFromXML(xr, context);

            while (xr.Read() && keepGoing == false)
            {
                XmlNodeType nType = xr.NodeType;
                switch (nType)
                {
                    case XmlNodeType.Element:
                        switch (xr.Name)
                        {
                            case "Senses":
                                LoadAttributesFromXML(xr, context);
                                break;
                            case "Sense":
                            case "S":
                                AddSenseBlindly(Sense.LoadFromXML(xr, ParentModel, context));
                                break;
                            case "Lookup":
                            case "L":
                                ParentModel.TagBoss.LoadKeyFromXML(xr);
                                break;
                            default:
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        keepGoing = true;
                        break;
                }
            }
            // One sort after all the blind appends restores the order that GetSense and HighestID
            // depend on.
            SenseList.TrimExcess();
            SenseList.Sort();
            UpdateReferences();
            if (context.OmitSenseLabels == true) { EnableSenseLabels(); }
        }
        /// <summary>
        /// Accepts full and short attribute names and ignores any others. Enum.Parse throws on a
        /// value that is not a StorageMethodEnum name, and Convert.ToInt32 throws on a value that
        /// is not an integer. StorageMethod is assigned directly, not through SetStorageMethod, so
        /// the file's method is recorded without applying its preset.
        /// </summary>
        public void LoadAttributesFromXML(XmlTextReader xr, SerializationContext context)
        {
            while (xr.MoveToNextAttribute())
            {
                switch (xr.Name)
                {
                    case "ISOs":
                        string[] isoNames = xr.Value.Split(',');
                        ParentModel.CultureBoss.SetSenseLanguages(isoNames);
                        break;
                    case "Storage":
                    case "S":
                        context.StorageMethod = (StorageMethodEnum)Enum.Parse(typeof(StorageMethodEnum), xr.Value);
                        break;
                    case "HighestSenseID":
                    case "HSID":
                        HighestSpecifiedID = Convert.ToInt32(xr.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Strings are encoded with the context's StringEncoding; the loader must be given the same
        /// encoding.
        /// </summary>
        public override void SaveToBinary(string path, int version, SerializationContext context)
        {
            FileStream fs = File.Create(path);
            BinaryWriter bw = new BinaryWriter(fs, context.StringEncoding);

            SaveToBinary(bw, version, context);

            bw.Close();
            fs.Close();
        }
        /// <summary>
        /// Binary layout: version, sense count, then from version 11 a language count followed by
        /// that many ISO strings. After that comes the UseKeysForTags flag with the key table when
        /// set, and then each sense record.
        /// </summary>
        public override void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            if (context.OmitSenseLabels == true) { DisableSenseLabels(); }
            bw.Write(version);

            // When unflagged senses are skipped, the count is recomputed to match the records
            // written below. With 10 senses of which 3 are flagged, 3 is written and three records
            // follow. The marked filter used in XML saving is not applied here.
            int senseCount = SenseList.Count;
            if (context.SkipUnflaggedTokens == true)
            {
                senseCount = 0;
                foreach (Sense sense in SenseList) 
                {
                    if (sense.IsFlagged == true) { senseCount++; }
                }
            }
            bw.Write(senseCount);
            if (version >= 11)
            {
                if (context.LexemeExportType == LexemeExportEnum.All)
                {
                    bw.Write(ParentModel.CultureBoss.SenseLanguageList.Count);
                    foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
                    {
                        bw.Write(language.ISOName);
                    }
                }
                else if (context.LexemeExportType == LexemeExportEnum.EnglishOnly)
                {
                    bw.Write(1);
                    bw.Write("en-US");
                }
                else { bw.Write(0); }
            }
            bw.Write(context.UseKeysForTags);
            if (context.UseKeysForTags == true)
            {
                ParentModel.TagBoss.SaveKeysToBinary(bw, version);
            }
            foreach (Sense sense in SenseList)
            {
                if (context.IncludeUnflaggedTokens == true || sense.IsFlagged == true)
                {
                    sense.SaveToBinary(bw, version, context);
                }
            }
            if (context.OmitSenseLabels == true) { EnableSenseLabels(); }
        }
        /// <summary>
        /// Must use the same StringEncoding the file was saved with.
        /// </summary>
        public override void LoadFromBinary(string path, int minimumVersion, SerializationContext context)
        {
            FileStream fs = File.OpenRead(path);
            BinaryReader br = new BinaryReader(fs, context.StringEncoding);

            LoadFromBinary(br, minimumVersion, context);

            br.Close();
            fs.Close();
        }
        /// <summary>
        /// Reads fields in the order SaveToBinary writes them. A file below minimumVersion is
        /// reported on the console, and nothing after the version number is read.
        /// </summary>
        public override void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context)
        {
            int version = br.ReadInt32();
            if (version < minimumVersion) { Console.WriteLine("Symbol file version number below minimum"); return; }
            int senseCount = br.ReadInt32();

            if (version >= 11)
            {
                int languageCount = br.ReadInt32();
                // Zero listed languages, like a pre-11 file with no language block, leaves the
                // language choice to the parameterless SetSenseLanguages.
                if (languageCount == 0)
                {
                    ParentModel.CultureBoss.SetSenseLanguages();
                }
                else
                {
                    string[] ISONames = new string[languageCount];
                    for (int i = 0; i < languageCount; i++) { ISONames[i] = br.ReadString(); }
                    ParentModel.CultureBoss.SetSenseLanguages(ISONames);
                }
            }
            else
            {
                ParentModel.CultureBoss.SetSenseLanguages();
            }

            bool useKeys = br.ReadBoolean();
            // Keys are cleared even when the file carries none, so keys from an earlier load are
            // not kept.
            ParentModel.TagBoss.ClearKeyDictionary();
            if (useKeys == true) { ParentModel.TagBoss.LoadKeysFromBinary(br, version); }
            // Presizing to the stored count avoids regrowth; records are appended unordered, so
            // the list is sorted once all of them are read.
            SenseList.Capacity = senseCount;
            for (int i = 0; i < senseCount; i++)
            {
                Sense sense = new Sense(0, ParentModel);
                sense.LoadFromBinary(br, version, context);
                AddSenseBlindly(sense);
            }
            SenseList.TrimExcess();
            SenseList.Sort();
        }

        /// <summary>
        /// Updates only senses that already exist. Each Sense element is parsed into a temporary
        /// sense and matched by ID, and its data is merged in through ImportNewSenseInfo with the
        /// tag inclusion and exclusion lists. Elements with no matching ID are dropped. Unlike
        /// LoadFromXML, tag keys are neither cleared nor read.
        /// </summary>
        public override void ImportFromXML(string path, List<Tag> tagExclusionList, List<Tag> tagInclusionList, bool onlyMarkedTokens, SerializationContext context)
        {
            if (File.Exists(path) == false) { return; }
            XmlTextReader xr = new XmlTextReader(path);
            xr.XmlResolver = null;
            while (xr.Read())
            {
                if (xr.NodeType == XmlNodeType.Element)
                {
                    switch (xr.Name)
                    {
                        case "Sense":
                            Sense tempSense = Sense.LoadFromXML(xr, ParentModel, context);
                            Sense actualSense = GetSense(tempSense.ID);
                            if (actualSense != null)
                            {
                                if (onlyMarkedTokens == false || actualSense.IsMarked == true) { actualSense.ImportNewSenseInfo(tempSense, tagExclusionList, tagInclusionList); }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            xr.Close();
        }



        /// <summary>
        /// Swaps placeholder symbols and lexemes for the real objects with the same IDs. For
        /// example, symbols [A, placeholder 5, placeholder 9] where 9 does not exist become [A,
        /// symbol 5, null]. With removeMissing they then become [A, symbol 5], and an array left
        /// empty becomes null.
        /// </summary>
        public override void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing)
        {
            SymbolBoss symbolBoss = ParentModel.SymbolBoss;

            foreach (Sense sense in SenseList)
            {
                if (checkMarkedOnly == false || sense.IsMarked == true)
                {
                    // Each visited sense is unmarked, so a later pass with checkMarkedOnly skips
                    // it.
                    sense.IsMarked = false;
                    if (sense.SymbolCount > 0)
                    {
                        int missingSymbolCount = 0;
                        for (int i = 0; i < sense.Symbols.Length; i++)
                        {
                            if (sense.Symbols[i].IsPlaceholder == true)
                            {
                                sense.Symbols[i] = symbolBoss.GetSymbol(sense.Symbols[i].ID);
                                if (sense.Symbols[i] == null) { missingSymbolCount++; }
                            }
                        }
                        if (missingSymbolCount > 0 & removeMissing == true)
                        {
                            List<Symbol> symbolList = new List<Symbol>(sense.Symbols);
                            // Remove returns false once no null remains, which ends the loop.
                            while (symbolList.Remove(null)) { /* do nothing */ }
                            if (symbolList.Count == 0)
                            {
                                sense.Symbols = null;
                            }
                            else
                            {
                                sense.Symbols = symbolList.ToArray();
                            }
                        }
                    }
                    foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
                    {
                        Lexeme[] oldLexemeArray = sense.GetLexemes(language);
                        if (oldLexemeArray != null && oldLexemeArray.Length > 0)
                        {
                            int missingLexemeCount = 0;
                            for (int i = 0; i < oldLexemeArray.Length; i++)
                            {
                                if (oldLexemeArray[i].IsPlaceholder == true)
                                {
                                    // Resolves into the array GetLexemes returned; when
                                    // removeMissing is set, a new array without nulls is stored
                                    // through SetLexemes.
                                    oldLexemeArray[i] = language.LemmaBoss.GetLexeme(oldLexemeArray[i].ID);
                                    if (oldLexemeArray[i] == null) { missingLexemeCount++; }
                                }
                            }
                            if (missingLexemeCount > 0 & removeMissing == true)
                            {
                                List<Lexeme> lexemeList = new List<Lexeme>(oldLexemeArray);
                                while (lexemeList.Remove(null)) { /* do nothing */ }
                                if (lexemeList.Count == 0)
                                {
                                    sense.SetLexemes(null, language);
                                }
                                else
                                {
                                    sense.SetLexemes(lexemeList.ToArray(), language);
                                }
                            }
                        }
                    }
                }
            }
            // Cleared after one pass even when checkMarkedOnly left unmarked senses unresolved.
            HasPlaceholders = false;
        }

        public override void Clear()
        {
            SenseList.Clear();
        }

        public override void Normalize()
        {
            foreach (Sense sense in SenseList)
            {
                sense.Normalize();
            }
        }


        /// <summary>
        /// True as soon as one sense has a Label tag and no SymbolOf link. Senses with a SymbolOf
        /// link are likewise excluded by the remove and reconstruct methods below.
        /// </summary>
        public bool HasSenseLabels()
        {
            TagClass labelClass = ParentModel.TagBoss.GetTagClass("Label");
            foreach (Sense sense in SenseList)
            {
                if (sense.HasTagClass(labelClass) == true && sense.GetLinkedToken(TagRelationEnum.SymbolOf) == null) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Toggles the shared tag cores under the Label class rather than any sense's tags;
        /// SaveToXML and SaveToBinary bracket their writes with this pair when the context omits
        /// sense labels.
        /// </summary>
        public void DisableSenseLabels()
        {
            foreach (TagCore tc in ParentModel.TagBoss.GetTagClass("Label").ChildList) { tc.IsDisabled = true; }
        }
        public void EnableSenseLabels()
        {
            foreach (TagCore tc in ParentModel.TagBoss.GetTagClass("Label").ChildList) { tc.IsDisabled = false; }
        }
        public void RemoveSenseLabels()
        {
            TagClass labelClass = ParentModel.TagBoss.GetTagClass("Label");
            foreach (Sense sense in SenseList)
            {
                if (sense.GetLinkedToken(TagRelationEnum.SymbolOf) == null) { sense.RemoveTagClass(labelClass); }
            }
        }
        public void ReconstructSenseLabels(Language language)
        {
            foreach (Sense sense in SenseList)
            {
                if (sense.GetLinkedToken(TagRelationEnum.SymbolOf) == null) { sense.SetLabelsFromLexemes(language); }
            }
        }
        /// <summary>
        /// Looks up a "Label:" plus ISO name tag core once per sense language, for example
        /// "Label:en-US". With assumeBlankSlate, each language's composite label is appended as a
        /// new ValueTag without checking for labels already present, and the tag array is replaced
        /// in one assignment. Otherwise SetLabelsFromLexemes runs per language.
        /// </summary>
        public void ReconstructSenseLabels(bool assumeBlankSlate)
        {
            Dictionary<Language, TagCore> tagCoreDictionary = new Dictionary<Language, TagCore>();
            foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
            {
                string labelName = string.Format("Label:{0}", language.ISOName);
                TagCore tc = ParentModel.TagBoss.GetTagCore(labelName);
                tagCoreDictionary.Add(language, tc);
            }

            foreach (Sense sense in SenseList)
            {
                if (sense.GetLinkedToken(TagRelationEnum.SymbolOf) == null)
                {
                    if (assumeBlankSlate == true)
                    {
                        List<Tag> tagList = new List<Tag>(sense.Tags);
                        foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
                        {
                            string compositeLabel = sense.GetCompositeLabelFromLexemes(language);
                            if (compositeLabel != null)
                            {
                                Tag newTag = new ValueTag(tagCoreDictionary[language], compositeLabel);
                                tagList.Add(newTag);
                            }
                        }
                        if (tagList.Count > 0) { sense.Tags = tagList.ToArray(); }
                    }
                    else
                    {
                        foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
                        {
                            sense.SetLabelsFromLexemes(language);
                        }
                    }
                }
            }
        }
    }
}
