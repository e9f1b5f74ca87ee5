/*
 * Models one meaning in a multilingual lexicon as a Token that holds an ordered symbol array, one
 * lexeme array per sense language, an optional description, and media reached through tag links.
 * Lexeme slots are indexed by the culture manager's sense-language list, so nearly every lexeme
 * call goes through ParentModel.CultureBoss, and the constructor must receive the model. Label
 * methods split "@@@"-joined label strings into lexemes in each language's LemmaBoss and link each
 * new lexeme back through AddSense. The XML and binary writers and readers store related symbols
 * and lexemes as IDs only, and rebuild them on load as placeholder objects.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Brevity
{
    /// <summary>
    /// Ordered by ID through CompareTo, so sorting a list of senses puts them in ID order.
    /// </summary>
    public class Sense : Token, IComparable<Sense>
    {
        /// <summary>
        /// Ordered array where index 0 is the default symbol, and SetDefaultSymbol changes the
        /// default by moving an entry to the front. It may be null when there are no symbols; the
        /// count and default getters treat null and empty alike.
        /// </summary>
        public Symbol[] Symbols
        {
            get;
            set;
        }

        /// <summary>
        /// The outer index is the sense-language slot, as used by SetLexemes and GetLexemes, and
        /// each inner array holds that language's lexemes with index 0 as the default. The outer
        /// array is created lazily, and any slot may be null.
        /// </summary>
        public Lexeme[][] LexemesInLanguages
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public int SymbolCount
        {
            get
            {
                if (Symbols != null)
                    return Symbols.Length;
                else
                    return 0;
            }
        }

        public Symbol DefaultSymbol
        {
            get
            {
                if (Symbols != null && Symbols.Length > 0)
                    return Symbols[0];
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns the first symbol whose IsViable is true in array order, so it can differ from
        /// DefaultSymbol. Returns null when no symbol qualifies or the array is empty.
        /// </summary>
        public Symbol DefaultViableSymbol
        {
            get
            {
                if(SymbolCount == 0)
                    return null;

                foreach (var symbol in Symbols)
                {
                    if (symbol.IsViable)
                        return symbol;
                }

                return null;
            }
        }

        /// <summary>
        /// Recomputed from the active language on every call.
        /// </summary>
        public int ActiveLexemeCount
        {
            get
            {
                Lexeme[] lexemes = ActiveLexemes;
                if (lexemes != null)
                    return lexemes.Length;
                else
                    return 0;
            }
        }

        public Lexeme DefaultActiveLexeme
        {
            get
            {
                Lexeme[] lexemes = ActiveLexemes;
                if (lexemes != null && lexemes.Length > 0)
                    return lexemes[0];
                else
                    return null;
            }
        }

        /// <summary>
        /// Re-reads CultureBoss.ActiveLanguage on each access, so the result follows whichever
        /// language is active when it is called.
        /// </summary>
        public Lexeme[] ActiveLexemes
        {
            get { return GetLexemes(ParentModel.CultureBoss.ActiveLanguage); }
        }

        public int LexemesInLanguagesCount
        {
            get
            {
                if (LexemesInLanguages != null)
                    return LexemesInLanguages.Length;
                else
                    return 0;
            }
        }

        public bool HasDescription
        {
            get
            {
                if (string.IsNullOrEmpty(Description))
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Counts the tokens linked through HasAudio tags. DefaultAudio casts the first entry of
        /// the same list.
        /// </summary>
        public int AudioCount
        {
            get { return GetLinkedTokenList(TagRelationEnum.HasAudio).Count; }
        }

        public Audio DefaultAudio
        {
            get
            {
                List<Token> tokens = GetLinkedTokenList(TagRelationEnum.HasAudio);
                if (tokens.Count > 0)
                    return (Audio)tokens[0]; 
                else
                    return null;
            }
        }

        public int VideoCount
        {
            get { return GetLinkedTokenList(TagRelationEnum.HasVideo).Count; }
        }

        /// <summary>
        /// Takes the first HasVideo link and casts it to Video, or returns null when there is none.
        /// </summary>
        public Video DefaultVideo
        {
            get
            {
                List<Token> tokens = GetLinkedTokenList(TagRelationEnum.HasVideo);
                if (tokens.Count > 0)
                    return (Video)tokens[0]; 
                else
                    return null;
            }
        }

        public Sense(int id, LanguageModel model)
        {
            // Nearly every lexeme accessor needs the model, because slot indexes and the active
            // language come from ParentModel.CultureBoss.
            ID = id;
            ParentModel = model;        //important
        }

        /// <summary>
        /// Orders by ID alone, so two distinct senses with the same ID compare as equal.
        /// </summary>
        public int CompareTo(Sense sense)
        {
            if (ID < sense.ID)
                return -1;
            else if (ID > sense.ID)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Adds a lexeme to one language's slot in four steps: optional reciprocity, then replace
        /// by ID, then skip an object already present, then append at the end. Example: a slot
        /// holding IDs [3, 7] given a new object with ID 7 swaps it into index 1; given ID 9 it
        /// becomes [3, 7, 9].
        /// </summary>
        public void AddLexeme(Lexeme lexeme, bool ensureReciprocity, Language language)
        {
            if (lexeme == null)
                return;

            if (ensureReciprocity)
            {
                // The lexeme is told about this sense first, with false passed so that side does
                // not ask for reciprocity again.
                if (!lexeme.HasSense(this))
                    lexeme.AddSense(this, false, language);
            }

            // An entry with the same ID, such as a placeholder from loading, is replaced in place
            // by this object, and nothing is appended.
            if (ReplaceLexemeByID(lexeme, language))
                return;

            if (HasLexeme(lexeme, language))
                return;

            // Array length is fixed, so appending builds a copy one element longer and stores it
            // back through SetLexemes.
            Lexeme[] currentLexemes = GetLexemes(language);
            if (currentLexemes == null)
            {
                Lexeme[] newLexemes = new Lexeme[1];
                newLexemes[0] = lexeme;
                SetLexemes(newLexemes, language);
            }
            else
            {
                Lexeme[] oldLexemes = currentLexemes;
                Lexeme[] newLexemes = new Lexeme[oldLexemes.Length + 1];
                Array.Copy(oldLexemes, 0, newLexemes, 0, oldLexemes.Length);
                newLexemes[newLexemes.Length - 1] = lexeme;
                SetLexemes(newLexemes, language);
            }
        }

        /// <summary>
        /// Follows the same steps as AddLexeme but works on the Symbols array directly. Example:
        /// Symbols [7, 9] given a new object with ID 9 swaps index 1; given ID 12 it becomes [7, 9,
        /// 12].
        /// </summary>
        public void AddSymbol(Symbol symbol, bool ensureReciprocity)
        {
            if (symbol == null)
                return;

            if (ensureReciprocity)
            {
                if (!symbol.HasSense(this))
                    symbol.AddSense(this, false);
            }

            if (ReplaceSymbolByID(symbol))
                return;

            if (HasSymbol(symbol))
                return;

            if (Symbols == null)
            {
                Symbols = new Symbol[1];
                Symbols[0] = symbol;
            }
            else
            {
                Symbol[] oldSymbols = Symbols;
                Symbols = new Symbol[oldSymbols.Length + 1];
                Array.Copy(oldSymbols, 0, Symbols, 0, oldSymbols.Length);
                Symbols[Symbols.Length - 1] = symbol;
            }
        }

        /// <summary>
        /// Moves the given symbol to index 0 and keeps the others in order, so [X, Y, Z] with Z
        /// becomes [Z, X, Y]. Nothing changes when the symbol is already first (index 0) or absent
        /// (index -1).
        /// </summary>
        public void SetDefaultSymbol(Symbol symbol)
        {
            int count = SymbolCount;
            if (count == 0)
                return;

            List<Symbol> symbolList = new List<Symbol>(Symbols);
            int index = symbolList.IndexOf(symbol);
            if (index > 0)
            {
                symbolList.RemoveAt(index);
                symbolList.Insert(0, symbol);
                Symbols = symbolList.ToArray();
            }
        }

        /// <summary>
        /// Per-language version of SetDefaultSymbol. The reordered copy replaces the slot through
        /// SetLexemes.
        /// </summary>
        public void SetDefaultLexeme(Lexeme lexeme, Language language)
        {
            int count = GetLexemeCount(language);
            if (count == 0)
                return;

            List<Lexeme> lexemeList = new List<Lexeme>(GetLexemes(language));
            int index = lexemeList.IndexOf(lexeme);
            if (index > 0)
            {
                lexemeList.RemoveAt(index);
                lexemeList.Insert(0, lexeme);
                SetLexemes(lexemeList.ToArray(), language);
            }
        }

        public override string ToString()
        {
            // The 00000 format pads the ID to five digits, so ID 42 gives "00042" followed by the
            // safety label.
            return String.Format("{0:00000} {1}", ID, SafetyLabel);
        }

        /// <summary>
        /// Writes one element whose element and attribute names come in a long or short form chosen
        /// by UseVerboseNames. All attributes come before any child element, because an XmlWriter
        /// cannot add attributes once child content has started. The order is: common token data,
        /// description, symbol IDs, combined tags, and lexeme attributes, followed by Ls child
        /// elements and tag elements.
        /// </summary>
        public void SaveToXML(XmlWriter xw, SerializationContext context)
        {
            Tag[] tags = Tags;
            bool hasTags = tags != null && tags.Length > 0;

            if (context.UseVerboseNames)
                xw.WriteStartElement("Sense");
            else
                xw.WriteStartElement("S");

            SaveCommonToXML(xw, context);

            // An empty description writes no attribute and reads back as a null Description.
            if (Description != null && Description.Length > 0)
            {
                if (context.UseVerboseNames)
                    xw.WriteAttributeString("Description", Description);
                else
                    xw.WriteAttributeString("D", Description);
            }

            if (SymbolCount > 0)
            {
                // Unflagged symbols are left out only when both skip flags are set. If no symbol
                // is flagged, the Symbols attribute is omitted entirely.
                if (context.SkipUnflaggedTokens && context.SkipInternalUnflaggedTokens)
                {
                    string symbols = null;
                    foreach (Symbol symbol in Symbols)
                    {
                        if (symbol.IsFlagged)
                        {
                            if (symbols == null)
                                symbols = symbol.ID.ToString();
                            else
                                symbols = string.Format("{0},{1}", symbols, symbol.ID);
                        }
                    }
                    if (symbols != null)
                    {
                        if (context.UseVerboseNames)
                            xw.WriteAttributeString("Symbols", symbols.ToString());
                        else
                            xw.WriteAttributeString("Ss", symbols.ToString());
                    }
                }
                else
                {
                    // IDs are comma-joined in array order, so IDs 4, 9 and 12 give "4,9,12". The
                    // loader splits on the comma and rebuilds the same order.
                    int id = Symbols[0].ID;
                    string symbols = id.ToString();
                    for (int i = 1; i < Symbols.Length; i++)
                        symbols = string.Format("{0},{1}", symbols, Symbols[i].ID);

                    if (context.UseVerboseNames)
                        xw.WriteAttributeString("Symbols", symbols.ToString());
                    else
                        xw.WriteAttributeString("Ss", symbols.ToString());
                }
            }

            // combined records whether TagBoss wrote the tags as an attribute. If it did not, the
            // tags are written as child elements at the end.
            bool combined = false;
            if (context.CombineTags && hasTags)
                combined = TagBoss.SaveTagsGroupToXMLAttribute(xw, tags, context);            

            // Lexemes are written only when the export type is not None, a table exists, and
            // SkipLexemeList is off.
            if (context.LexemeExportType != LexemeExportEnum.None && LexemesInLanguagesCount > 0 && !context.SkipLexemeList)
            {
                // The combined form packs every language into one attribute with records separated
                // by '*'. It is used only for full export of a table with more than one slot.
                if (context.CombineLexemesWithinSenses && context.LexemeExportType == LexemeExportEnum.All && LexemesInLanguages.Length > 1)
                {
                    int strategy = 1;

                    bool isSpecialCase = false;
                    if (strategy != 0)
                    {
                        //include some smarts to avoid excessive '*' symbols, especially when there are no lexemes for
                        //the last N languages
                        int numPopulated = 0;
                        foreach (Lexeme[] currLexemeArray in LexemesInLanguages)
                        {
                            if (currLexemeArray != null)
                                numPopulated++;
                        }
                        // The value numPopulated * 4.5 > length picks the record style. With 10
                        // slots and 3 filled, 13.5 > 10 selects positional records, one per slot
                        // with empty strings for gaps. With 10 slots and 1 filled, 4.5 is not
                        // above 10, so each filled slot is written as "ISO|ids" and empty slots
                        // are left out.
                        if ((double)numPopulated * 4.5 > LexemesInLanguages.Length)
                        {
                            isSpecialCase = true;
                        }
                    }

                    {
                        List<string> lexemeRecordList = new List<string>();
                        for (int currLanguageIndex = 0; currLanguageIndex < LexemesInLanguages.Length; currLanguageIndex++)
                        {
                            Lexeme[] currLexemeArray = LexemesInLanguages[currLanguageIndex];
                            if (currLexemeArray != null && currLexemeArray.Length > 0)
                            {
                                int id = currLexemeArray[0].ID;
                                string subrecord = id.ToString();
                                for (int i = 1; i < currLexemeArray.Length; i++)
                                    subrecord = string.Format("{0},{1}", subrecord, currLexemeArray[i].ID);

                                string lexemeRecord;
                                // Positional records carry no language name. The loader maps them
                                // by their position in SenseLanguageList, so both sides must use
                                // the same list order.
                                if (isSpecialCase)
                                    lexemeRecord = subrecord;
                                else
                                    lexemeRecord = ParentModel.CultureBoss.GetSenseLanguage(currLanguageIndex).ISOName + "|" + subrecord;

                                lexemeRecordList.Add(lexemeRecord);
                            }
                            else if (isSpecialCase)
                            {
                                // The empty record keeps later positions aligned. For slots {1,2},
                                // empty and {5}, the attribute becomes "1,2**5".
                                lexemeRecordList.Add("");
                            }
                        }
                        if (lexemeRecordList.Count > 0)
                        {
                            if (context.UseVerboseNames)
                                xw.WriteAttributeString("CombinedLexemes", string.Join("*", lexemeRecordList.ToArray()));
                            else
                                xw.WriteAttributeString("CLs", string.Join("*", lexemeRecordList.ToArray()));
                        }
                    }
                }
                else
                {
                    // In the separate form, slot 0 goes into an Ls attribute, still before any
                    // child element. The other slots follow as child elements only under full
                    // export.
                    Lexeme[] currLexemes = LexemesInLanguages[0];
                    if (currLexemes != null && currLexemes.Length > 0)
                    {
                        int id = currLexemes[0].ID;
                        string lexemes = id.ToString();
                        for (int i = 1; i < currLexemes.Length; i++)
                            lexemes = string.Format("{0},{1}", lexemes, currLexemes[i].ID);

                        if (context.UseVerboseNames)
                            xw.WriteAttributeString("Lexemes", lexemes.ToString());
                        else
                            xw.WriteAttributeString("Ls", lexemes.ToString());
                    }

                    if (context.LexemeExportType == LexemeExportEnum.All && LexemesInLanguages.Length > 1)
                    {
                        for (int i = 1; i < LexemesInLanguages.Length; i++)
                        {
                            currLexemes = LexemesInLanguages[i];
                            // A null slot writes no element. A non-null but empty slot writes an
                            // element with only the ISO attribute, and that slot loads back as
                            // null.
                            if (currLexemes != null)
                            {
                                if (context.UseVerboseNames)
                                    xw.WriteStartElement("Lexemes");
                                else
                                    xw.WriteStartElement("Ls");

                                // ISO is written before the ID list because the loader must
                                // resolve the language before it reads IDS.
                                if (context.UseVerboseNames)
                                    xw.WriteAttributeString("ISO", ParentModel.CultureBoss.GetSenseLanguage(i).ISOName);
                                else
                                    xw.WriteAttributeString("I", ParentModel.CultureBoss.GetSenseLanguage(i).ISOName);

                                if (currLexemes != null && currLexemes.Length > 0)
                                {
                                    int id = currLexemes[0].ID;
                                    string lexemes = id.ToString();
                                    for (int j = 1; j < currLexemes.Length; j++)
                                        lexemes = string.Format("{0},{1}", lexemes, currLexemes[j].ID);

                                    if (context.UseVerboseNames)
                                        xw.WriteAttributeString("IDS", lexemes.ToString());
                                    else
                                        xw.WriteAttributeString("Is", lexemes.ToString());
                                }
                                xw.WriteEndElement();
                            }
                        }
                    }
                }
            }
                        
            if (!combined && hasTags)            
            {
                // CombineTags is switched off for this call only and then restored, so the context
                // object passed in keeps its setting for the caller.
                bool oldCombine = context.CombineTags;
                context.CombineTags = false;
                TagBoss.SaveTagsGroupToXML(xw, tags, context);                
                context.CombineTags = oldCombine;
            }

            xw.WriteEndElement();
        }

        /// <summary>
        /// Reads one sense with the reader positioned on its start element: attributes first, then
        /// child elements up to the first end element. Symbols and lexemes become placeholder
        /// objects that hold only an ID and have IsPlaceholder set; nothing here resolves them
        /// against the model.
        /// </summary>
        public static Sense LoadFromXML(XmlTextReader xr, LanguageModel model, SerializationContext context)
        {
            Sense sense = new Sense(0, model);

            List<Tag> tagList = new List<Tag>();
            // IsEmptyElement is meaningful only while the reader sits on the element itself, so it
            // is captured before MoveToNextAttribute moves onto attribute nodes.
            bool isEmpty = xr.IsEmptyElement;

            while (xr.MoveToNextAttribute())
            {
                string name = xr.Name;               
                switch (name)
                {
                    case ("ID"):
                        {
                            sense.ID = Convert.ToInt32(xr.Value);
                            break;
                        }
                    case ("Label"):
                    case ("L"):
                        {
                            sense.SafetyLabel = xr.Value;
                            break;
                        }
                    case ("Flags"):
                    case ("F"):
                        {
                            // Flag bits are ORed into whatever the constructor left, so a Flags
                            // and an F attribute together combine their bits.
                            sense.Flags = (TokenFlagsEnum)(((uint)sense.Flags) | Convert.ToUInt32(xr.Value));
                            break;
                        }
                    case ("Description"):
                    case ("D"):
                        {
                            sense.Description = xr.Value;
                            break;
                        }
                    case ("Symbols"):
                    case ("Ss"):
                        {
                            // Splits symbol IDs on commas, matching the writer's comma-joined
                            // list.
                            string[] symbolStrings = xr.Value.Split(',');
                            sense.Symbols = new Symbol[symbolStrings.Length];
                            for (int i = 0; i < symbolStrings.Length; i++)
                            {
                                sense.Symbols[i] = new Symbol(Convert.ToInt32(symbolStrings[i]));
                                sense.Symbols[i].IsPlaceholder = true;
                            }
                            break;
                        }
                    case ("Lexemes"):
                    case ("Ls"):
                        {
                            string[] lexemeStrings = xr.Value.Split(',');
                            Lexeme[] lexemes = new Lexeme[lexemeStrings.Length];
                            for (int i = 0; i < lexemeStrings.Length; i++)
                            {
                                lexemes[i] = new Lexeme(Convert.ToInt32(lexemeStrings[i]), model);
                                lexemes[i].IsPlaceholder = true;
                            }
                            // The plain Ls attribute is stored in the native language's slot,
                            // while the writer fills that attribute from slot 0.
                            sense.SetLexemes(lexemes, sense.ParentModel.CultureBoss.NativeLanguage);
                            break;
                        }
                    case ("CombinedLexemes"):
                    case ("CLs"):
                        {
                            //"1,2*2*3,4,5*5,6,7"

                            if (xr.Value == null)
                                break;

                            // Records are separated by '*', one per language, in either positional
                            // or ISO-prefixed form.
                            string[] lexemesByLanguage = xr.Value.Split('*');

                            char firstChar = xr.Value[0];
                            // The first character picks the form: '*' or a digit from 1 to 9 means
                            // positional records, and anything else means ISO-prefixed. For
                            // example, "1,2**5" splits into "1,2", "" and "5"; these map to list
                            // positions 0 and 2, and the empty record is skipped.
                            bool useIndicies = (firstChar == '*' || (firstChar >= '1' && firstChar <= '9'));
                                                        
                            Language senseLanguage = null;                            
                            string[] lexemeStrings = null;
                            for(int i = 0; i < lexemesByLanguage.Length; i++)
                            {
                                string currRecord = lexemesByLanguage[i];
                                if (useIndicies)
                                {                                    
                                    if (string.IsNullOrEmpty(currRecord))
                                        continue;

                                    senseLanguage = model.CultureBoss.SenseLanguageList[i];
                                }
                                else
                                {
                                    //NOTE! WARNING! THIS SHOULD NOT BE USED DEPLOYED BUT RATHER BE USED DURING DEV
                                    int separatorIndex = currRecord.IndexOf('|');
                                    // In an ISO-prefixed record, the text before '|' is looked up
                                    // as an ISO language name, and the text after it becomes the
                                    // ID list.
                                    string senseLanguageName = currRecord.Substring(0, separatorIndex);
                                    senseLanguage = model.CultureBoss.GetLanguageFromISOLanguageName(senseLanguageName, false);
                                    currRecord = currRecord.Substring(separatorIndex + 1);
                                }
                                lexemeStrings = currRecord.Split(',');

                                Lexeme[] lexemes = new Lexeme[lexemeStrings.Length];
                                for (int j = 0; j < lexemeStrings.Length; j++)
                                {
                                    lexemes[j] = new Lexeme(Convert.ToInt32(lexemeStrings[j]), model);
                                    lexemes[j].IsPlaceholder = true;
                                }                                
                                sense.SetLexemes(lexemes, senseLanguage);
                            }
                            break;
                        }                    
                    case ("Tags"):
                    case ("Ts"):
                        {
                            string[] tags = xr.Value.Split(',');                            
                            for (int i = 0; i < tags.Length; i++)
                            {
                                string currTag = tags[i];
                                Tag newTag = model.TagBoss.LoadTagFromXMLAttributeComposite(currTag, TagTypeEnum.Generic, context);
                                tagList.Add(newTag);
                            }

                            break;
                        }                   
                }
            }

            // Stops at the first EndElement, which is taken as this sense's closing tag. Child
            // elements handled below must therefore be empty or fully consumed by the loader they
            // are passed to. An empty sense element skips the loop entirely.
            while (!isEmpty && xr.Read())
            {
                switch (xr.NodeType)
                {
                    case (XmlNodeType.Element):
                        {
                            string name = xr.Name;
                            switch (name)
                            {
                                case ("Tags"):
                                case ("Ts"):
                                    {
                                        // Assigns the tag array directly. Tags gathered from Tag
                                        // elements or tag attributes are added on top of it after
                                        // the loop.
                                        sense.Tags = model.TagBoss.LoadTagsFromXML(xr, TagTypeEnum.Generic, context);
                                        break;
                                    }
                                case ("Tag"):
                                case ("T"):
                                    {
                                        Tag newTag = model.TagBoss.LoadTagFromXML(xr, TagTypeEnum.Generic, context);
                                        tagList.Add(newTag);
                                        break;
                                    }
                                case ("Lexemes"):
                                case ("Ls"):
                                    {
                                        // The language stays null until an ISO attribute is read,
                                        // so ISO must come before the ID list on the element; the
                                        // writer emits them in that order.
                                        Language senseLanguage = null;
                                        while (xr.MoveToNextAttribute())
                                        {
                                            string attributeName = xr.Name;
                                            switch (attributeName)
                                            {
                                                case ("ISO"):
                                                case("I"):
                                                    {
                                                        senseLanguage = model.CultureBoss.GetLanguageFromISOLanguageName(xr.Value, false);
                                                        break;
                                                    }
                                                case ("IDS"):
                                                case ("IDs"):
                                                case("Is"):
                                                    {
                                                        string[] lexemeStrings = xr.Value.Split(',');
                                                        Lexeme[] lexemes = new Lexeme[lexemeStrings.Length];
                                                        for (int i = 0; i < lexemeStrings.Length; i++)
                                                        {
                                                            lexemes[i] = new Lexeme(Convert.ToInt32(lexemeStrings[i]), model);
                                                            lexemes[i].IsPlaceholder = true;
                                                        }
                                                        sense.SetLexemes(lexemes, senseLanguage);
                                                        break;
                                                    }
                                            }
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    case (XmlNodeType.EndElement):
                        {
                            isEmpty = true;
                            break;
                        }
                }
            }

            // Collected tags are added in a single call once all attributes and children have been
            // read.
            if (tagList.Count > 0)
                sense.AddTagsBlindly(tagList);

            return sense;
        }

        /// <summary>
        /// Writes fields in a fixed order that LoadFromBinary reads back for the same version:
        /// common token data, then the description flag from version 4, then symbols, then lexemes
        /// from version 6, then tags. The version argument selects the layout, so writer and reader
        /// must be given the same number.
        /// </summary>
        public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context)
        {
            SaveCommonToBinary(bw, version, context);

            //The reason I don't just use an empty string just for consistency is because this was
            //normally a null field, and we want to get the file size as small as possible.
            if (version >= 4)
            {
                // A false flag with no string stands for a missing or empty description. The
                // loader reads the string only after a true flag.
                if (Description != null && Description.Length > 0)
                {
                    bw.Write(true);
                    bw.Write(Description);
                }
                else
                {
                    bw.Write(false);
                }

                // Versions 4 and 5 carry one extra Int32 holding the first symbol's ID, or -1 when
                // there are no symbols. The reader skips it.
                if (version < 6)
                {
                    //In the past, Senses had single symbols, so we record something here to avoid having to upgrade
                    //the file format version
                    if (SymbolCount > 0)
                        bw.Write(Symbols[0].ID);
                    else
                        bw.Write((int)-1);
                }
            }            

            int symbolCount = SymbolCount;
            // With both skip flags set, the count covers flagged symbols only. The reader trusts
            // this 16-bit count, so it has to equal the number of IDs the loop below writes.
            if (context.SkipUnflaggedTokens && context.SkipInternalUnflaggedTokens && symbolCount > 0)
            {
                symbolCount = 0;
                foreach (Symbol symbol in Symbols)
                {
                    if (symbol.IsFlagged)
                        symbolCount++;
                }
            }
            bw.Write((Int16)symbolCount);
            if (symbolCount > 0)
            {
                bool includeUnflaggedTokens = (context.IncludeUnflaggedTokens || context.IncludeInternalUnflaggedTokens);
                foreach (Symbol symbol in Symbols)
                {
                    if (includeUnflaggedTokens || symbol.IsFlagged)
                        bw.Write(symbol.ID);
                }
            }

            if (version >= 11)
            {
                // The version 11 layout is a byte giving the number of language records, then for
                // each record an Int16 count followed by that many Int32 IDs. Example: slots {10,
                // 11} and null under full export give 2, then 2, 10, 11, then 0. The language
                // count is a single byte, so it has to stay at 255 or below to round-trip.
                if (LexemesInLanguagesCount > 0)
                {
                    if(context.LexemeExportType == LexemeExportEnum.None)
                    {
                        // None writes a zero language count, which the reader treats as no lexeme
                        // table.
                        bw.Write((byte)0);
                    }
                    else
                    {
                        if(context.LexemeExportType == LexemeExportEnum.EnglishOnly)
                            bw.Write((byte)1);
                        else
                            bw.Write((byte)LexemesInLanguages.Length);

                        // SkipLexemeList keeps the record count but writes every list as empty.
                        if (context.SkipLexemeList)
                        {
                            if (context.LexemeExportType == LexemeExportEnum.EnglishOnly)
                                bw.Write((Int16)(0));
                            else
                            {
                                foreach (Lexeme[] lexemeList in LexemesInLanguages)
                                    bw.Write((Int16)(0));
                            }
                        }
                        else
                        {
                            foreach (Lexeme[] lexemeList in LexemesInLanguages)
                            {
                                int count = (lexemeList == null) ? (0) : (lexemeList.Length);
                                // Unflagged lexemes are excluded from the count only under
                                // SkipUnflaggedTokens. The write loop below uses the same test, so
                                // the count and the written IDs agree.
                                if (context.SkipUnflaggedTokens && count > 0)
                                {
                                    count = 0;
                                    foreach (Lexeme lexeme in lexemeList)
                                    {
                                        if (lexeme.IsFlagged)
                                            count++;
                                    }
                                }
                                bw.Write((Int16)count);
                                if (count > 0)
                                {
                                    foreach (Lexeme lexeme in lexemeList)
                                    {
                                        if (context.SkipUnflaggedTokens && !lexeme.IsFlagged)
                                            continue;

                                        bw.Write(lexeme.ID);
                                    }
                                }

                                // EnglishOnly stops after the first slot, matching the record
                                // count of 1 written above.
                                if (context.LexemeExportType == LexemeExportEnum.EnglishOnly)
                                    break;        //We could've just pulled out english records from the bulk, but simpler this way.
                            }
                        }
                    }
                }
                else
                {
                    // A missing table is written as a zero count, the same as None.
                    bw.Write((byte)0);
                }
            }
            else if (version >= 6)
            {
                // Versions 6 to 10 hold a single list, taken from slot 0 by passing a null
                // language to GetLexemes.
                if (context.SkipLexemeList)
                {
                    bw.Write((Int16)(0));
                }
                else
                {
                    int count = GetLexemeCount(null);
                    if (context.SkipUnflaggedTokens && count > 0)
                    {
                        count = 0;
                        foreach (Lexeme lexeme in GetLexemes((Language)null))
                        {
                            if (lexeme.IsFlagged)
                                count++;
                        }
                    }
                    bw.Write((Int16)count);                    
                    if (count > 0)
                    {
                        Lexeme[] lexemes = GetLexemes((Language)null);
                        foreach (Lexeme lexeme in lexemes)
                        {
                            if (context.SkipUnflaggedTokens && !lexeme.IsFlagged)
                                continue;

                            bw.Write(lexeme.ID);
                        }
                    }
                }
            }

            TagBoss.SaveTagsToBinary(bw, version, Tags, context);
        }

        /// <summary>
        /// Mirrors SaveToBinary for the given version. Every ID is rebuilt as a placeholder Symbol
        /// or Lexeme bound to ParentModel, so the model must be set before this is called.
        /// </summary>
        public void LoadFromBinary(BinaryReader br, int version, SerializationContext context)
        {
            LoadCommonFromBinary(br, version, context);

            if (version >= 4)
            {
                if (br.ReadBoolean())
                {
                    Description = br.ReadString();
                }

                // Discards the single-symbol ID stored by versions 4 and 5.
                if (version < 6)
                {
                    //Before, these had single symbols. This is no longer true.
                    br.ReadInt32();
                }
            }            

            int symbolCount = br.ReadInt16();            
            // A zero count leaves an empty array rather than null; SymbolCount treats both as
            // zero.
            Symbols = new Symbol[symbolCount];
            for (int i = 0; i < symbolCount; i++)
            {
                int id = br.ReadInt32();
                Symbols[i] = new Symbol(id, ParentModel);
                Symbols[i].IsPlaceholder = true;
            }

            if (version >= 11)
            {
                // A zero count leaves LexemesInLanguages as it was, so a freshly built sense keeps
                // a null table.
                int suppLangCount = br.ReadByte();
                if (suppLangCount > 0)
                {
                    // The table is sized from the file, not from SenseLanguageList, so its length
                    // follows the count that was written.
                    LexemesInLanguages = new Lexeme[suppLangCount][];

                    for (int i = 0; i < suppLangCount; i++)
                    {
                        int count = br.ReadInt16();
                        // A zero-length list leaves that slot null.
                        if (count > 0)
                        {
                            LexemesInLanguages[i] = new Lexeme[count];

                            for (int j = 0; j < count; j++)
                            {
                                int id = br.ReadInt32();
                                LexemesInLanguages[i][j] = new Lexeme(id, ParentModel);
                                LexemesInLanguages[i][j].IsPlaceholder = true;
                            }
                        }
                    }
                }
            }
            else if (version >= 6)
            {
                int lexemeCount = br.ReadInt16();                
                Lexeme[] lexemes = new Lexeme[lexemeCount];
                for (int i = 0; i < lexemeCount; i++)
                {
                    int id = br.ReadInt32();
                    lexemes[i] = new Lexeme(id, ParentModel);
                    lexemes[i].IsPlaceholder = true;
                }

                // Files from versions 6 to 10 become a one-slot table with their single list as
                // slot 0. Files below version 6 read no lexemes at all.
                LexemesInLanguages = new Lexeme[1][];
                LexemesInLanguages[0] = lexemes;
            }

            Tags = ParentModel.TagBoss.LoadTagsFromBinary(br, version, context);
        }

        public void ImportNewSenseInfo(Sense sense, List<Tag> tagExclusionList, List<Tag> tagInclusionList)
        {
            // Delegates to the token-level import; the sense adds nothing of its own.
            ImportNewTokenInfo(sense, tagExclusionList, tagInclusionList);
        }

        public void RemoveSymbol(Symbol symbol)
        {
            // Only calls into the symbol with reciprocity on. This overload does not touch the
            // Symbols array itself.
            symbol.RemoveSense(this, true);
        }

        /// <summary>
        /// With ensureReciprocity false, only this side is edited: the first equal entry is
        /// removed, and an emptied array becomes null.
        /// </summary>
        public void RemoveSymbol(Symbol symbol, bool ensureReciprocity)
        {
            if (ensureReciprocity)
            {
                symbol.RemoveSense(this, true);
            }
            else
            {
                if (SymbolCount > 0)
                {
                    List<Symbol> symbolList = new List<Symbol>(Symbols);
                    symbolList.Remove(symbol);
                    if (symbolList.Count == 0)
                    {
                        Symbols = null;
                    }
                    else
                    {
                        Symbols = symbolList.ToArray();
                    }
                }
                return;
            }
        }

        public void RemoveLexeme(Lexeme lexeme, Language language)
        {
            // Only calls into the lexeme with reciprocity on. RemoveLexemeReference is the method
            // that edits this sense's slot directly.
            lexeme.RemoveSense(this, true, language);
        }

        /// <summary>
        /// Removes the first occurrence of that object. If the slot becomes empty it holds a
        /// zero-length array rather than null. Nothing is written back when the lexeme was not
        /// present.
        /// </summary>
        public void RemoveLexemeReference(Lexeme lexeme, Language language)
        {
            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes == null || lexemes.Length == 0)
                return;

            List<Lexeme> lexemeList = new List<Lexeme>(lexemes);
            if (lexemeList.Remove(lexeme))
                SetLexemes(lexemeList.ToArray(), language);
        }

        /// <summary>
        /// Matches on ID and stores the given object over the first match, which lets a placeholder
        /// with that ID be replaced by the full object. Returns false when no symbol shares the ID.
        /// </summary>
        public bool ReplaceSymbolByID(Symbol targetSymbol)
        {
            if (SymbolCount == 0)
                return false;

            for (int i = 0; i < Symbols.Length; i++)
            {
                if (Symbols[i].ID == targetSymbol.ID)
                {
                    Symbols[i] = targetSymbol;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares references, unlike HasSymbolByID, which compares IDs.
        /// </summary>
        public bool HasSymbol(Symbol targetSymbol)
        {
            if (SymbolCount == 0)
                return false;

            foreach (Symbol symbol in Symbols)
            {
                if (symbol == targetSymbol)
                    return true;
            }

            return false;
        }

        public bool HasSymbolByID(int targetSymbolID)
        {
            if (SymbolCount == 0)
                return false;

            foreach (Symbol symbol in Symbols)
            {
                if (symbol.ID == targetSymbolID)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Writes straight into the array that GetLexemes returns, which is the slot itself, so no
        /// SetLexemes call is needed.
        /// </summary>
        public bool ReplaceLexemeByID(Lexeme targetLexeme, Language language)
        {
            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes == null)
                return false;

            for (int i = 0; i < lexemes.Length; i++)
            {
                if (lexemes[i].ID == targetLexeme.ID)
                {
                    lexemes[i] = targetLexeme;
                    return true;
                }
            }
            return false;
        }

        public bool HasLexeme(Lexeme targetLexeme, Language language)
        {
            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes == null)
                return false;

            foreach (Lexeme lexeme in lexemes)
            {
                if (lexeme == targetLexeme)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when any lexeme in the slot has that parteme object as its parent.
        /// </summary>
        public bool HasParteme(Parteme targetParteme, Language language)
        {
            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes == null)
                return false;

            foreach (Lexeme lexeme in lexemes)
            {
                if (lexeme.ParentParteme == targetParteme)
                    return true;
            }

            return false;
        }

        public bool HasLexemeByID(int targetLexemeID, Language language)
        {
            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes == null)
                return false;

            foreach (Lexeme lexeme in lexemes)
            {
                if (lexeme.ID == targetLexemeID)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Detaches this sense by dropping all symbol and lexeme links, then walking every tag in
        /// the Link class to adjust the matching back-link on each target sense. With a proxy, the
        /// back-link is moved to point at the proxy; without one it is removed. Targets no longer
        /// found in the model are skipped.
        /// </summary>
        public void Isolate(Sense proxySense)
        {
            RemoveAllSymbols();
            RemoveAllLexemes();

            TagClass linkClass = ParentModel.TagBoss.GetTagClass("Link");
            List<Tag> linkTags = GetTagListFromTagClass(linkClass);
            foreach (Tag tag in linkTags)
            {
                Sense targetSense = ParentModel.GetSense(tag.LinkID);
                if (targetSense == null)
                    continue;

                // reciprocalTag serves as a search key against the target's tags; only an exact
                // match is affected.
                Tag reciprocalTag = LinkTag.CreateReciprocalTag(tag, this);
                if (proxySense != null)
                {
                    Tag currTag = targetSense.GetTagFromExactTag(reciprocalTag);
                    if (currTag != null)
                    {
                        // The key is retargeted to the proxy to test whether the target already
                        // links to the proxy. If it does, RemoveExactTag is called with that key;
                        // if not, the found back-link's LinkID is changed in place to the proxy's
                        // ID.
                        reciprocalTag.LinkID = proxySense.ID;
                        if (targetSense.GetTagFromExactTag(reciprocalTag) != null)
                        {
                            targetSense.RemoveExactTag(reciprocalTag);
                        }
                        else
                        {
                            currTag.LinkID = proxySense.ID;
                        }
                    }
                }
                else
                {
                    targetSense.RemoveExactTag(reciprocalTag);
                }
            }            
        }

        /// <summary>
        /// Each symbol drops this sense with reciprocity off, and the array is then cleared in a
        /// single step.
        /// </summary>
        public void RemoveAllSymbols()
        {
            if (SymbolCount == 0)
                return;

            foreach (Symbol symbol in Symbols)
                symbol.RemoveSense(this, false);
            
            Symbols = null;
        }

        /// <summary>
        /// Iterates over every sense language in the culture manager's list, not over the table's
        /// slots.
        /// </summary>
        public void RemoveAllLexemes()
        {
            if (LexemesInLanguagesCount == 0)
                return;

            foreach (Language language in ParentModel.CultureBoss.SenseLanguageList)
            {
                RemoveAllLexemes(language);
            }
        }

        /// <summary>
        /// Languages without a LemmaBoss are left untouched, slot included. Otherwise each lexeme
        /// is removed from the language's lemma store and the slot is set to null.
        /// </summary>
        public void RemoveAllLexemes(Language language)
        {
            if (language.LemmaBoss == null)
                return;

            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes == null)
                return;

            foreach (Lexeme lexeme in lexemes)
            {
                language.LemmaBoss.RemoveLexeme(lexeme, false);
            }
            SetLexemes(null, language);
        }

        /// <summary>
        /// The copy keeps this sense's ID and model. Related symbols and lexemes are fresh
        /// placeholders, not shared objects.
        /// </summary>
        public Sense MakeCopy()
        {
            Sense copy = new Sense(ID, ParentModel);
            copy.CopyFromSense(this, true, true);
            return copy;
        }

        public void CopyFromSense(Sense sourceSense, bool copySymbols, bool copyLexemes)
        {
            Sense currSense = this;

            currSense.CopyFromToken(sourceSense);

            currSense.Description = sourceSense.Description;

            // Symbols are cleared when they are not copied or the source has none.
            if (sourceSense.SymbolCount == 0 || !copySymbols)
            {
                currSense.Symbols = null;
            }
            else
            {
                currSense.Symbols = new Symbol[sourceSense.Symbols.Length];
                for (int i = 0; i < sourceSense.Symbols.Length; i++)
                {
                    currSense.Symbols[i] = new Symbol(sourceSense.Symbols[i].ID, ParentModel);
                    currSense.Symbols[i].IsPlaceholder = true;
                }
            }

            // Unlike symbols, the lexeme table is left as it was when copyLexemes is false or the
            // source has no table. Null slots in the source stay null in the copy.
            if (copyLexemes && sourceSense.LexemesInLanguagesCount > 0)
            {
                currSense.LexemesInLanguages = new Lexeme[sourceSense.LexemesInLanguages.Length][];
                for (int i = 0; i < sourceSense.LexemesInLanguages.Length; i++)
                {
                    Lexeme[] lexemeArray = sourceSense.LexemesInLanguages[i];
                    if (lexemeArray == null)
                    {
                        currSense.LexemesInLanguages[i] = null;
                    }
                    else
                    {
                        Lexeme[] lexemes = new Lexeme[lexemeArray.Length];
                        for (int j = 0; j < lexemeArray.Length; j++)
                        {
                            lexemes[j] = new Lexeme(lexemeArray[j].ID, ParentModel);
                            lexemes[j].IsPlaceholder = true;
                        }
                        currSense.LexemesInLanguages[i] = lexemes;
                    }
                }
            }            
        }

        #region Sophisticated lexeme support
                        
        /// <summary>
        /// Selects how GetAmalgamatedLabelList mixes gendered adjective forms.
        /// </summary>
        public enum AdjectiveCombinationMethodEnum
        {
            GenderSpecific = 0,
            GenderPreferential,
            GenderInvariant
        }
        /// <summary>
        /// Static, so one setting applies to every sense. GetAmalgamatedLabelList reads it once at
        /// the start of each call.
        /// </summary>
        public static AdjectiveCombinationMethodEnum AdjectiveCombinationMethod;
                
        public void SelfUpdateLexemes()
        {
            // Uses whichever language is active at the moment of the call.
            SelfUpdateLexemes(ParentModel.CultureBoss.ActiveLanguage);
        }

        /// <summary>
        /// Rebuilds one language's lexemes from its current labels: the labels are read, cleared,
        /// and fed back together with the POS core the sense already carries. Clearing the stored
        /// labels first lets the label comparison in UpdateLabelsAndPOS see a difference, so the
        /// rebuild goes ahead.
        /// </summary>
        public void SelfUpdateLexemes(Language language)
        {
            Tag posTag = GetTagFromTagClass("POS");
            TagCore posTagCore = (posTag == null ? null : posTag.TagCore);

            List<string> simpleLabelList = GetSimpleLabelList(language);
            SetLabels(null, language);

            UpdateLabelsAndPOS(simpleLabelList, posTagCore, language);
        }

        public void UpdateMergedLabels(string addedLabels, Language language, bool insertAtBeginning)
        {
            string newCompositeLabel = GetMergedLabels(addedLabels, language, insertAtBeginning);
            // A null POS core keeps the current part of speech.
            UpdateLabelsAndPOS(newCompositeLabel, null, language);
        }

        public void UpdateLabelsAndPOS(string newCompositeLabel, TagCore newPOSTagCore, Language language)
        {
            // Splits on "@@@" and drops empty entries, so "cat@@@@@@kitty" gives [cat, kitty].
            List<string> newLabelList = new List<string>(newCompositeLabel.Split(new string[] { "@@@" }, StringSplitOptions.RemoveEmptyEntries));

            UpdateLabelsAndPOS(newLabelList, newPOSTagCore, language);
        }

        public void UpdateLabelsAndPOS(List<string> newLabelList, TagCore newPOSTagCore)
        {
            UpdateLabelsAndPOS(newLabelList, newPOSTagCore, ParentModel.CultureBoss.ActiveLanguage);
        }

        /// <summary>
        /// Sets the POS tag and the labels, then rebuilds this language's lexemes only when
        /// something differs. On a POS change, it also re-creates the lexemes of every other sense
        /// language under the new POS.
        /// </summary>
        public void UpdateLabelsAndPOS(List<string> newLabelList, TagCore newPOSTagCore, Language language)
        {                        
            //Determine the part of speech
            PartOfSpeech newPOS = PartOfSpeech.Unknown;
            if (newPOSTagCore != null)
            {
                newPOS = CultureBoss.MapPOSTagNameToEnumeration(newPOSTagCore.FullName);
            }
            // A verb linked by TenseOf is treated as VerbTense when its lexemes are built.
            if (newPOS == PartOfSpeech.Verb && GetLinkedToken(TagRelationEnum.TenseOf) != null)
                newPOS = PartOfSpeech.VerbTense;

            PartOfSpeech oldPOS = PartOfSpeech.Unknown;
            Tag posTag = GetTagFromTagClass("POS");
            if (posTag != null)
                oldPOS = CultureBoss.MapPOSTagNameToEnumeration(posTag.TagCore.FullName);
            
            // With no POS core given, the existing POS is kept for the lexeme rebuild.
            if (newPOS == PartOfSpeech.Unknown && newPOSTagCore == null)
                newPOS = oldPOS;
            
            //Did the POS change?
            bool changedPOS = false;
            // The POS counts as changed only when a core is passed and the sense lacks it; passing
            // the current core is not a change.
            if (newPOSTagCore != null)
            {
                if (!HasTagCore(newPOSTagCore))
                {
                    changedPOS = true;
                    AddTag(newPOSTagCore);
                }
            }

            //Did the label change?
            string rawLabels = ((newLabelList.Count == 0) ? ("") : (string.Join("@@@", newLabelList.ToArray())));
            // Labels are compared as one "@@@"-joined string with an ordinal comparison, so [a, b]
            // and [b, a] count as different.
            string oldLabel = GetLabels("@@@", language);
            bool changedLabel = false;
            if (string.CompareOrdinal(oldLabel, rawLabels) != 0)
            {
                changedLabel = true;
                SetLabels(rawLabels, language);                
            }

            // Label storage is updated even for languages without senses, but lexemes are built
            // only for languages that have them.
            if (!language.HasSenses)
                return;

            //SHORT-CIRCUIT!
            if (GetLinkedToken(TagRelationEnum.SymbolOf) != null)
            {
                // A sense that is SymbolOf another keeps no lexemes in any language.
                RemoveAllLexemes();
                return;
            }

            //If neither changed...
            if (!changedPOS && !changedLabel)
            {
                // Even with labels and POS unchanged, the lexemes may be out of step. Empty labels
                // with lexemes present, or labels with no lexemes, force a rebuild. Otherwise each
                // lexeme's lemma must use up one matching label: labels [run, jog] with lemmas
                // [run, walk] force a rebuild, while labels [run, jog] with only the lemma run do
                // not.
                if (newLabelList.Count == 0)
                {
                    if (GetLexemeCount(language) > 0)
                        changedLabel = true;
                }
                else if (GetLexemeCount(language) == 0)
                {
                    changedLabel = true;
                }
                else
                {
                    Lexeme[] oldLexemes = GetLexemes(language);
                    List<string> restLabelList = new List<string>(newLabelList);
                    foreach (Lexeme lexeme in oldLexemes)
                    {
                        int oldIndex = restLabelList.IndexOf(lexeme.LemmaFromParteme);
                        if (oldIndex >= 0)
                            restLabelList.RemoveAt(oldIndex);
                        else
                        {
                            changedLabel = true;
                            break;
                        }
                    }
                }
            }

            if (!changedPOS && !changedLabel)
                return;
            
            UpdateLabels(newLabelList, changedPOS, newPOS, language);

            // After UpdateLabels, the POS is read back from the tag now on the sense and applied
            // to all other languages.
            if (changedPOS)
            {
                PartOfSpeech oldLanguagePOS = PartOfSpeech.Unknown;
                Tag currPOSTag = GetTagFromTagClass("POS");
                if (currPOSTag != null)
                    oldLanguagePOS = CultureBoss.MapPOSTagNameToEnumeration(currPOSTag.TagCore.FullName);

                foreach (Language otherLanguage in ParentModel.CultureBoss.SenseLanguageList)
                {
                    if (otherLanguage == language)
                        continue;

                    Lexeme[] otherLexemes = GetLexemes(otherLanguage);
                    if (otherLexemes != null && otherLexemes.Length > 0)
                    {
                        //Act accordingly...
                        string[] lemmaList = new string[otherLexemes.Length];
                        // Lemmas are captured before the old lexemes are removed from that
                        // language's lemma store.
                        for (int i = 0; i < otherLexemes.Length; i++)
                        {
                            lemmaList[i] = otherLexemes[i].LemmaFromParteme;
                        }

                        foreach (Lexeme lexeme in otherLexemes)
                        {
                            otherLanguage.LemmaBoss.RemoveLexeme(lexeme, false);
                        }

                        // New lexemes are created in the same order as the old ones, with
                        // QualifierEnum.None. Each is linked back to this sense, and both the
                        // lexeme and its parteme are marked.
                        Lexeme[] newLexemes = new Lexeme[otherLexemes.Length];
                        for (int i = 0; i < lemmaList.Length; i++)
                        {
                            Lexeme lexeme = otherLanguage.LemmaBoss.AddLexeme(lemmaList[i], oldLanguagePOS, QualifierEnum.None);
                            newLexemes[i] = lexeme;                            
                            lexeme.AddSense(this, false, otherLanguage);
                            lexeme.SetFlag(TokenFlagsEnum.Marked, true);
                            lexeme.ParentParteme.SetFlag(TokenFlagsEnum.Marked, true);
                        }
                        SetLexemes(newLexemes, otherLanguage);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the new slot in parallel with newLabelList, so newLexemes[i] holds the lexeme for
        /// label i. Step 1 reuses old lexemes whose lemma matches a label, step 2 creates lexemes
        /// for labels still without one, and the result replaces the slot.
        /// </summary>
        public void UpdateLabels(List<string> newLabelList, bool changedPOS, PartOfSpeech newPOS, Language language)
        {
            //Step 1: Remove old lexemes
            Lexeme[] oldLexemes = GetLexemes(language);
            Lexeme[] newLexemes = null;		//For parallel fill, later

            // With no labels the slot ends up null. IndexOf on the empty list then returns -1, so
            // the null array is never indexed.
            if (newLabelList.Count > 0)
                newLexemes = new Lexeme[newLabelList.Count];
            else
                newLexemes = null;

            if (oldLexemes != null && oldLexemes.Length > 0)
            {				
                foreach (Lexeme oldLexeme in oldLexemes)
                {
                    // On a POS change, an old lexeme survives only when its parteme is a noun with
                    // no capital and the new POS is Noun or ProperNoun. Every other old lexeme is
                    // removed from the lemma store and skipped.
                    if (changedPOS)
                    {
                        //We'll keep this lexeme around if the POS changed to a proper noun or a noun
                        //from an uncapitalized noun
                        if (!(newPOS == PartOfSpeech.ProperNoun && oldLexeme.ParentParteme.POS == PartOfSpeech.Noun && !oldLexeme.ParentParteme.HasCapital))
                        {
                            if (!(newPOS == PartOfSpeech.Noun && oldLexeme.ParentParteme.POS == PartOfSpeech.Noun && !oldLexeme.ParentParteme.HasCapital))
                            {
                                language.LemmaBoss.RemoveLexeme(oldLexeme, false);
                                continue;
                            }
                        }
                    }

                    // IndexOf finds the first equal label. If that slot is already filled, as with
                    // a duplicate label, the old lexeme is not reused: without a POS change it is
                    // removed, and with one it is left out of the new slot.
                    int newIndex = newLabelList.IndexOf(oldLexeme.LemmaFromParteme);
                    if (newIndex >= 0 && newLexemes[newIndex] == null)
                        newLexemes[newIndex] = oldLexeme;
                    else if (!changedPOS)
                        language.LemmaBoss.RemoveLexeme(oldLexeme, false);
                }
            }

            //Step 2: Add new lexemes
            if (newLabelList.Count > 0)
            {				
                for (int i = 0; i < newLabelList.Count; i++)
                {
                    if (newLexemes[i] == null)
                    {
                        string currLemma = newLabelList[i];
                        PartOfSpeech lexemePOS = newPOS;
                        // For ProperNoun, a lemma with letters but no uppercase letter is created
                        // as a plain Noun. For example, "paris" becomes Noun, "Paris" and "de
                        // Gaulle" stay ProperNoun, and "123", having no letters, stays ProperNoun.
                        if (newPOS == PartOfSpeech.ProperNoun)
                        {
                            bool success = false;
                            bool found = false;
                            foreach (char c in currLemma)
                            {
                                if (char.IsUpper(c))
                                {
                                    success = true;
                                    break;
                                }
                                else if (char.IsLetter(c))
                                {
                                    found = true;
                                }
                            }
                            if (!success && found)
                            {
                                lexemePOS = PartOfSpeech.Noun;
                            }
                        }
                        // New lexemes are made with QualifierEnum.Anything, linked back with
                        // reciprocity off, and marked along with their partemes.
                        Lexeme lexeme = language.LemmaBoss.AddLexeme(currLemma, lexemePOS, QualifierEnum.Anything);
                        newLexemes[i] = lexeme;
                        lexeme.AddSense(this, false, language);                        
                        lexeme.SetFlag(TokenFlagsEnum.Marked, true);                        
                        lexeme.ParentParteme.SetFlag(TokenFlagsEnum.Marked, true);
                    }
                }
            }
            SetLexemes(newLexemes, language);
        }

        /// <summary>
        /// Copies another set of lexemes into this sense for one language. The labels become the
        /// parent partemes' safety labels joined by "@@@".
        /// </summary>
        public void AddLexemesFromModelLexemes(Lexeme[] modelLexemes, Language language)
        {
            if (modelLexemes == null || modelLexemes.Length == 0)
                return;

            List<string> labelList = new List<string>();
            foreach (Lexeme currMasterLexeme in modelLexemes)
            {
                labelList.Add(currMasterLexeme.ParentParteme.SafetyLabel);
            }
            string label = string.Join("@@@", labelList.ToArray());
            SetLabels(label, language);

            Lexeme[] lexemes = new Lexeme[modelLexemes.Length];
            for (int i = 0; i < modelLexemes.Length; i++)
            {
                Lexeme currMasterLexeme = modelLexemes[i];
                Parteme currParteme = currMasterLexeme.ParentParteme;
                // Each new lexeme takes the lemma, POS and qualifier of the model lexeme's parteme
                // at the same index, so the slot keeps the model's order.
                Lexeme currLexeme = language.LemmaBoss.AddLexeme(currParteme.Lemma, currParteme.POS, currParteme.Qualifier);
                currLexeme.AddSense(this, false, language);
                lexemes[i] = currLexeme;
                currLexeme.SetFlag(TokenFlagsEnum.Marked, true);
            }
            SetLexemes(lexemes, language);
        }

        //Gets the parent sense for linguistic purposes (not just linking purposes)
        public Sense GetSuperSense()
        {
            Sense superSense = null;
            // Links are tried in a fixed order, SymbolOf, PluralOf, TenseOf, MasculineOf,
            // FeminineOf, and the first one found is returned.
            superSense = (Sense)GetLinkedToken(TagRelationEnum.SymbolOf);
            if (superSense != null)
                return superSense;

            superSense = (Sense)GetLinkedToken(TagRelationEnum.PluralOf);
            if (superSense != null)
                return superSense;

            superSense = (Sense)GetLinkedToken(TagRelationEnum.TenseOf);
            if (superSense != null)
                return superSense;

            superSense = (Sense)GetLinkedToken(TagRelationEnum.MasculineOf);
            if (superSense != null)
                return superSense;

            superSense = (Sense)GetLinkedToken(TagRelationEnum.FeminineOf);
            if (superSense != null)
                return superSense;

            return null;
        }

        /// <summary>
        /// Adds lexeme labels, falling back to linked senses, only where the list lacks them.
        /// Existing entries and their order are kept.
        /// </summary>
        public void SupplementLabelList(List<string> labelList, Language language)
        {
            List<string> supplementList = GetLexemeLabelList(language, true);
            foreach (string label in supplementList)
            {
                if (!labelList.Contains(label))
                    labelList.Add(label);
            }
        }

        //Gets the sense to which this sense is defined linguistically
        public Sense GetDerivativeLinkedSense()
        {
            Sense derivativeSense = null;
            // Uses the same link order as GetSuperSense and gives the same result.
            derivativeSense = (Sense)GetLinkedToken(TagRelationEnum.SymbolOf);
            if (derivativeSense != null)
                return derivativeSense;

            derivativeSense = (Sense)GetLinkedToken(TagRelationEnum.PluralOf);
            if (derivativeSense != null)
                return derivativeSense;

            derivativeSense = (Sense)GetLinkedToken(TagRelationEnum.TenseOf);
            if (derivativeSense != null)
                return derivativeSense;

            derivativeSense = (Sense)GetLinkedToken(TagRelationEnum.MasculineOf);
            if (derivativeSense != null)
                return derivativeSense;

            derivativeSense = (Sense)GetLinkedToken(TagRelationEnum.FeminineOf);
            if (derivativeSense != null)
                return derivativeSense;

            return null;
        }
        
        public List<string> GetSimpleLabelList(Language language, bool useLemmas)
        {
            // With useLemmas, the labels come from this language's lexemes in slot order, and a
            // missing slot gives an empty list rather than null.
            if (!useLemmas)
                return GetSimpleLabelList(language);

            List<string> labelList = new List<string>();
            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes == null)
                return labelList;

            foreach (Lexeme lexeme in lexemes)
            {
                labelList.Add(lexeme.LemmaFromParteme);
            }
            return labelList;
        }
        
        /// <summary>
        /// Collects the labels to use for this sense in a language, mixing in gendered forms. The
        /// token argument only supplies the Gender tag that decides which adjective forms come
        /// first. The SymbolOf chain is climbed to its top first, unless this sense itself has
        /// masculine or feminine links.
        /// </summary>
        public List<string> GetAmalgamatedLabelList(Token token, Language language)        //single root version slapped on here, but an invariant is tenable helps with pl words
        {
            AdjectiveCombinationMethodEnum adjectiveCombinationMethod = AdjectiveCombinationMethod;
                        
            Sense thisSense = this;
            Sense superSense = (Sense)GetLinkedToken(TagRelationEnum.SymbolOf);
            if (superSense != null && GetLinkedToken(TagRelationEnum.HasMasculine) == null && GetLinkedToken(TagRelationEnum.HasFeminine) == null)
            {
                do
                {
                    thisSense = superSense;
                    superSense = (Sense)thisSense.GetLinkedToken(TagRelationEnum.SymbolOf);
                } while (superSense != null);
            }

            // An adjective with no Gender tag of its own is split by its parteme's irregular
            // forms. A JJF form puts the lemma in femList, the JJF form in plList, and any JJN
            // form in neuList. Only a JJN form puts the lemma in femList and the form in neuList.
            // Otherwise the lemma goes to bothList. comboList keeps each lemma followed by its
            // forms.
            if (thisSense.HasTagCore("POS:Adjective") && language.HasSenses)
            {
                if (!thisSense.HasTagClass("Gender"))
                {
                    //you know, purest would be if we kept the plural or feminine if there's no masculine
                    //but I'm inclined to leave this as is for now

                    List<string> rawLabelList = thisSense.GetSimpleLabelList(language, true);
                    List<string> bothList = new List<string>();
                    List<string> femList = new List<string>();
                    List<string> plList = new List<string>();
                    List<string> neuList = new List<string>();
                    List<string> comboList = new List<string>();

                    foreach (string label in rawLabelList)
                    {
                        comboList.Add(label);
                        // A label with no adjective parteme in the lemma store is treated as
                        // plain.
                        Parteme parteme = language.LemmaBoss.GetExactParteme(label, PartOfSpeech.Adjective);
                        if (parteme != null)
                        {
                            Irregular irregular = parteme.GetIrregular("JJF");
                            if (irregular != null)
                            {
                                //Both female and masculine
                                femList.Add(label);
                                plList.Add(irregular.InflectedWord);
                                comboList.Add(irregular.InflectedWord);

                                irregular = parteme.GetIrregular("JJN");
                                if (irregular != null)
                                {
                                    neuList.Add(irregular.InflectedWord);
                                    comboList.Add(irregular.InflectedWord);
                                }
                            }
                            else
                            {
                                irregular = parteme.GetIrregular("JJN");
                                if (irregular != null)
                                {
                                    //Feminine but not masculine
                                    femList.Add(label);
                                    neuList.Add(irregular.InflectedWord);
                                    comboList.Add(irregular.InflectedWord);
                                }
                                else
                                {
                                    //Masculine but not female
                                    bothList.Add(label);
                                }
                            }
                        }
                        else
                        {
                            bothList.Add(label);
                        }
                    }

                    // With no inflected forms found, only the plain lemmas are returned.
                    if (femList.Count == 0 && plList.Count == 0 && neuList.Count == 0)
                        return bothList;

                    if (adjectiveCombinationMethod == AdjectiveCombinationMethodEnum.GenderInvariant)
                        return comboList;

                    // Without a token or a Gender tag on it there is nothing to choose by, so
                    // everything is returned in comboList order.
                    if (token == null)
                        return comboList;

                    Tag genderTag = token.GetTagFromTagClass("Gender");
                    if (genderTag == null)
                        return comboList;
                    
                    // Example: one lemma L with JJF form F and JJN form N gives femList [L],
                    // plList [F] and neuList [N]. For a Male token under GenderSpecific the result
                    // is [L], with N added in a language using common or male-female-neuter
                    // genders. Under GenderPreferential the result is [L, F, N].
                    if (genderTag.TagCore.FullName == "Male" || genderTag.TagCore.FullName == "Common" || (genderTag.TagCore.FullName == "Female" && language.UsesCommonNeuter))
                    {
                        //goes with the masculine, the basic form
                        femList.AddRange(bothList);

                        if (femList.Count == 0 || adjectiveCombinationMethod == AdjectiveCombinationMethodEnum.GenderPreferential)
                        {
                            femList.AddRange(plList);
                            femList.AddRange(neuList);
                        }
                        else if (language.UsesCommonNeuter || language.UsesMaleFemaleNeuter)
                        {
                            femList.AddRange(neuList);
                        }

                        return femList;
                    }
                    else if (genderTag.TagCore.FullName == "Female")
                    {
                        //goes with the feminine plural
                        plList.AddRange(bothList);

                        // For a Female token, the same example gives [F], with N added in a
                        // male-female-neuter language, or [F, L, N] under GenderPreferential.
                        if (plList.Count == 0 || adjectiveCombinationMethod == AdjectiveCombinationMethodEnum.GenderPreferential)
                        {
                            plList.AddRange(femList);
                            plList.AddRange(neuList);
                        }
                        else if (language.UsesMaleFemaleNeuter)
                        {
                            plList.AddRange(neuList);
                        }

                        return plList;
                    }
                    else if (genderTag.TagCore.FullName == "Neuter")
                    {
                        //goes with the neuter
                        neuList.AddRange(bothList);

                        // For a Neuter token, the example gives [N], or [N, L, F] under
                        // GenderPreferential.
                        if (neuList.Count == 0 || adjectiveCombinationMethod == AdjectiveCombinationMethodEnum.GenderPreferential)
                        {
                            neuList.AddRange(femList);
                            neuList.AddRange(plList);
                        }

                        return neuList;
                    }
                    else
                    {
                        //goes with the plural
                        bothList.AddRange(femList);
                        // Any other gender name gets bothList followed by every form.
                        bothList.AddRange(plList);
                        bothList.AddRange(neuList);

                        return bothList;
                    }
                }
                else
                {
                    // An adjective with its own Gender tag switches, under GenderInvariant, to the
                    // sense it is MasculineOf or FeminineOf.
                    if (adjectiveCombinationMethod == AdjectiveCombinationMethodEnum.GenderInvariant)
                    {
                        //because we want the gender invariant form
                        Sense proBum = (Sense)thisSense.GetLinkedToken(TagRelationEnum.MasculineOf);
                        if (proBum == null)
                            proBum = (Sense)thisSense.GetLinkedToken(TagRelationEnum.FeminineOf);

                        if (proBum != null)
                        {
                            thisSense = proBum;
                        }
                    }                    
                }
            }

            //For all the rest
            {
                // Common tail for every case not returned above: it starts from thisSense's lemmas
                // and adds labels from gender-linked senses.
                List<string> newLabelList = thisSense.GetSimpleLabelList(language, true);

                // Gender:Neutral appends the masculine sense's labels and then the feminine
                // sense's labels, without removing duplicates.
                if (thisSense.HasTagCore("Gender:Neutral"))
                {
                    //pick male, then feminine, then nothing
                    Sense male = (Sense)thisSense.GetLinkedToken(TagRelationEnum.HasMasculine);
                    if (male != null)
                    {
                        foreach (string label in male.GetSimpleLabelList(language, true))
                        {
                            newLabelList.Add(label);
                        }
                    }

                    Sense female = (Sense)thisSense.GetLinkedToken(TagRelationEnum.HasFeminine);
                    if (female != null)
                    {
                        foreach (string label in female.GetSimpleLabelList(language, true))
                        {
                            newLabelList.Add(label);
                        }
                    }
                }
                else
                {
                    //pick located Sense, for neuter gender...
                    Sense proBum = (Sense)thisSense.GetLinkedToken(TagRelationEnum.MasculineOf);
                    // Otherwise the sense this one is the masculine or feminine of is found, and
                    // its labels are merged in without duplicates.
                    if (proBum == null)
                        proBum = (Sense)thisSense.GetLinkedToken(TagRelationEnum.FeminineOf);

                    if (proBum != null)
                    {
                        foreach (string label in proBum.GetSimpleLabelList(language, true))
                        {
                            if (!newLabelList.Contains(label))
                                newLabelList.Add(label);
                        }

                        //hack - this is what we do for languages with only one neuter gender
                        bool isAdjProduct = false;
                        if (adjectiveCombinationMethod != AdjectiveCombinationMethodEnum.GenderSpecific)
                        {
                            isAdjProduct = thisSense.HasTagCore("POS:Adjective");
                        }
                        // The opposite-gender sibling of that base sense is added when no labels
                        // were found, or for adjectives when the method is not GenderSpecific. A
                        // Gender:Male sense takes the feminine sibling, and any other sense takes
                        // the masculine one.
                        bool supplement = false;
                        if (newLabelList.Count == 0)
                            supplement = true;
                        else if (isAdjProduct && adjectiveCombinationMethod != AdjectiveCombinationMethodEnum.GenderSpecific)
                            supplement = true;

                        if (supplement)
                        {
                            Sense heteroSense = null;
                            if (thisSense.HasTagCore("Gender:Male"))
                            {
                                heteroSense = (Sense)proBum.GetLinkedToken(TagRelationEnum.HasFeminine);
                            }
                            else
                            {
                                heteroSense = (Sense)proBum.GetLinkedToken(TagRelationEnum.HasMasculine);
                            }

                            if (heteroSense != null)
                            {
                                foreach (string label in heteroSense.GetSimpleLabelList(language, true))
                                {
                                    newLabelList.Add(label);
                                }
                            }
                        }                        
                    }
                }

                return newLabelList;
            }
        }

        /// <summary>
        /// The sense's own lemmas win. Otherwise, with fallback, the first link present decides:
        /// SymbolOf recurses into that sense, PluralOf inflects its lemmas from NN to NNS, and
        /// TenseOf from VB to VBG, dropping empty results. The chosen link's list is returned even
        /// when empty, without trying later links.
        /// </summary>
        public List<string> GetLexemeLabelList(Language language, bool fallbackToParent)
        {
            List<string> labelList = new List<string>();
            if (GetLexemeCount(language) > 0)
            {
                foreach (Lexeme lexeme in GetLexemes(language))
                {
                    labelList.Add(lexeme.LemmaFromParteme);
                }
                return labelList;
            }

            if (!fallbackToParent)
                return labelList;

            Sense derivativeSense = GetLinkedToken(TagRelationEnum.SymbolOf) as Sense;
            if (derivativeSense != null)
            {
                return derivativeSense.GetLexemeLabelList(language, true);
            }

            derivativeSense = GetLinkedToken(TagRelationEnum.PluralOf) as Sense;
            if (derivativeSense != null)
            {
                if (derivativeSense.GetLexemeCount(language) > 0)
                {
                    foreach (Lexeme lexeme in derivativeSense.GetLexemes(language))
                    {
                        string newLemma = language.LemmaBoss.InflectRoot(lexeme.LemmaFromParteme, "NN", "NNS");
                        if (!string.IsNullOrEmpty(newLemma))
                            labelList.Add(newLemma);
                    }
                }
                return labelList;
            }

            derivativeSense = GetLinkedToken(TagRelationEnum.TenseOf) as Sense;
            if (derivativeSense != null)
            {
                if (derivativeSense.GetLexemeCount(language) > 0)
                {
                    foreach (Lexeme lexeme in derivativeSense.GetLexemes(language))
                    {
                        string newLemma = language.LemmaBoss.InflectRoot(lexeme.LemmaFromParteme, "VB", "VBG");
                        if (!string.IsNullOrEmpty(newLemma))
                            labelList.Add(newLemma);
                    }
                }
                return labelList;
            }

            return labelList;
        }

        #endregion

        #region Lexeme accessors
        /// <summary>
        /// The table is created on first write with one slot per entry in SenseLanguageList, and
        /// SetLexemes never resizes it. The slot comes from GetSenseLanguageIndex, while GetLexemes
        /// reads language.SenseIndex; the two must agree for a written slot to read back, and the
        /// index must lie inside the table.
        /// </summary>
        public void SetLexemes(Lexeme[] lexemes, Language language)
        {
            if (LexemesInLanguages == null)
            {
                LexemesInLanguages = new Lexeme[ParentModel.CultureBoss.SenseLanguageList.Count][];
            }

            int index = ParentModel.CultureBoss.GetSenseLanguageIndex(language);
            LexemesInLanguages[index] = lexemes;
        }

        public Lexeme[] GetLexemes(int index)
        {
            // An index past the table's end returns null rather than throwing.
            if (index >= LexemesInLanguagesCount)
                return null;

            return LexemesInLanguages[index];
        }

        public Lexeme[] GetLexemes(Language language)
        {
            if (LexemesInLanguages == null)
                return null;

            // A null language means slot 0, which the version 6 to 10 binary layout relies on.
            if (language == null)
                return LexemesInLanguages[0];

            // A negative SenseIndex marks a language with no slot.
            if (language.SenseIndex < 0)
                return null;

            return LexemesInLanguages[language.SenseIndex];
        }

        public Lexeme GetDefaultLexeme(Language language)
        {
            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes != null && lexemes.Length > 0)
                return lexemes[0];
            else
                return null;
        }

        public int GetLexemeCount(Language language)
        {
            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes != null)
                return lexemes.Length;
            else
                return 0;
        }
        
        public Lexeme GetLexemeFromID(Language language, int id)
        {
            Lexeme[] lexemes = GetLexemes(language);

            if (lexemes == null || lexemes.Length == 0)
                return null;

            foreach (Lexeme lexeme in lexemes)
            {
                if (lexeme.ID == id)
                    return lexeme;
            }

            return null;
        }

        public string GetCompositeLabelFromLexemes(Language language)
        {
            Lexeme[] lexemes = GetLexemes(language);
            if (lexemes == null)
                return null;

            string label = "";
            if (lexemes.Length == 1)
            {
                label = lexemes[0].LemmaFromParteme;
            }
            else if (lexemes.Length == 2)
            {
                label = lexemes[0].LemmaFromParteme + "@@@" + lexemes[1].LemmaFromParteme;
            }
            else
            {
                List<string> rawLabelList = new List<string>();
                foreach (Lexeme lexeme in lexemes)
                {
                    rawLabelList.Add(lexeme.LemmaFromParteme);
                }
                label = string.Join("@@@", rawLabelList.ToArray());
            }

            return label;
        }

        public void SetLabelsFromLexemes(Language language)
        {
            // Stores the joined lemmas as the language's labels; a missing slot passes null.
            string newLabel = GetCompositeLabelFromLexemes(language);
            SetLabels(newLabel, language);
        }

        /// <summary>
        /// For languages with senses, the default lexeme's lemma is tried first, then the fallback
        /// label list from linked senses. If neither gives a label, the safety label is returned
        /// only when allowed or when the language is English; otherwise the result is null.
        /// </summary>
        public string GetBestLabel(Language language, bool allowSafetyLabel)
        {
            if (language.HasSenses)
            {
                if (GetDefaultLexeme(language) != null)
                    return GetDefaultLexeme(language).LemmaFromParteme;

                List<string> simpleLabelList = GetLexemeLabelList(language, true);
                if (simpleLabelList.Count > 0)
                    return simpleLabelList[0];
            }

            if (allowSafetyLabel || language.IsEnglish)
                return SafetyLabel;

            return null;
        }
        #endregion

        public bool HasParentSense()
        {
            return GetParentSense() != null;
        }

        /// <summary>
        /// Returns the first SymbolOf, MasculineOf or FeminineOf link; unlike GetSuperSense,
        /// PluralOf and TenseOf links do not count here. The foreach casts each tag to LinkTag.
        /// </summary>
        public Sense GetParentSense()
        {
            List<Tag> tagList = GetSimpleLinkedTagList();
            if (tagList == null)
                return null;

            foreach (LinkTag tag in tagList)
            {
                if(tag.TagRelation == TagRelationEnum.SymbolOf || tag.TagRelation == TagRelationEnum.MasculineOf || tag.TagRelation == TagRelationEnum.FeminineOf)
                    return (Sense)GetLinkedTokenFromLinkTag(tag); 
            }

            return null;
        }

        /// <summary>
        /// Follows GetParentSense upward recursively and returns the topmost sense, or this sense
        /// when it has no parent.
        /// </summary>
        public Sense GetRootSense()
        {
            Sense parentSense = GetParentSense();
            if (parentSense == null)
                return this;

            return parentSense.GetRootSense();
        }

        /// <summary>
        /// A sense without a Gender tag fits any language; a gendered sense fits only where it has
        /// at least one lexeme.
        /// </summary>
        public bool IsAppropriateForLanguage(Language language)
        {
            if (GetTagFromTagClass("Gender") == null)
                return true;

            if (GetLexemeCount(language) == 0)
                return false;

            return true;
        }

        public bool IsAbstract()
        {
            return HasTagCore("POS:Abstract");
        }
    }
}
