using System;
using System.Collections.Generic;
using System.IO;

namespace Brevity {
    /// <summary>
    /// Object that contains the data required to apply inflections and disinflections
    /// to lemmas.
    /// </summary>
    public class Inflector {
        /// <summary>
        /// The list of inflections held in this Inflector.
        /// </summary>
        public List<Inflection> InflectionList { get; set; }

        /// <summary>
        /// The language object associated with this Inflector.
        /// </summary>
        public Language ParentLanguage { get; set; }
        /// <summary>
        /// True if this is a phonological inflector;  it deals with (and loads) the language's phoneme table and 
        /// inflects words based on their pronunciants rather than (or in addition to) on their actual spelling.
        /// </summary>
        public bool IsPhonological { get; set; }
        /// <summary>
        /// Shortcut to detect if the language is English, to help some stuff apply
        /// English-specific rules without forcing the inflector to be considered
        /// for every other language (where it would just end up all no-way-too).
        /// </summary>
        public bool IsEnglish {
            get {
                return ParentLanguage.IsEnglish;
            }
        }
        /// <summary>
        /// True if this Inflector belongs to French.
        /// </summary>
        public bool IsFrench {
            get {
                return ParentLanguage.IsFrench;
            }
        }
        /// <summary>
        /// True if this Inflector belongs to German.
        /// </summary>
        public bool IsGerman {
            get {
                return ParentLanguage.IsGerman;
            }
        }
        /// <summary>
        /// True if this Inflector belongs to Dutch.
        /// </summary>
        public bool IsDutch {
            get {
                return ParentLanguage.IsDutch;
            }
        }
        /// <summary>
        /// True if this Inflector belongs to Spanish.
        /// </summary>
        public bool IsSpanish {
            get {
                return ParentLanguage.IsSpanish;
            }
        }
        /// <summary>
        /// True if this Inflector belongs to Swedish.
        /// </summary>
        public bool IsSwedish {
            get {
                return ParentLanguage.IsSwedish;
            }
        }
        /// <summary>
        /// True if this Inflector belongs to Norwegian.
        /// </summary>
        public bool IsNorwegian {
            get {
                return ParentLanguage.IsNorwegian;
            }
        }
        /// <summary>
        /// True if this Inflector belongs to Danish.
        /// </summary>
        public bool IsDanish {
            get {
                return ParentLanguage.IsDanish;
            }
        }

        public bool AllowYAsVowel {
            get {
                return ParentLanguage.AllowYAsVowel;
            }
        }

        /// <summary>
        /// A delegate that decides whether a morph produced by an inflection (and, where there is one,
        /// an affix) from the original word should be kept.
        /// </summary>
        public delegate bool InflectionVerifier(Inflection inflection, Affix affix, string originalWord, string morphedWord);

        /// <summary>
        /// A delegate that looks up an irregular form of the inflected word for the given inflection;
        /// returns null if there is none.
        /// </summary>
        public delegate string IrregularChecker(string inflectedWord, Inflection inflection);

        /// <summary>
        /// The list starts empty; LoadAffixes or LoadFromBinary fill it.
        /// </summary>
        public Inflector(Language localLanguage) {
            ParentLanguage = localLanguage;
            InflectionList = new List<Inflection>();
        }

        /// <summary>
        /// Find the inflection that takes you from literal root POS to the literal affix POS;  
        /// if it's not there and the inflection is reversible, then it's going to try the reverse 
        /// inflection (since all "native" (aka not loaned) reversible inflections should be present in both
        /// directions.
        /// </summary>
        public Inflection GetInflection(string literalRootPOS, string literalAffixPOS) {
            // Both POS tags go through the language's substitution first, so an alias and its
            // canonical tag find the same inflection.
            string rootPOS = GetInflectionSubstitution(literalRootPOS);
            string affixPOS = GetInflectionSubstitution(literalAffixPOS);
            Inflection inflection;

            // Asking to go from a POS to itself returns null, not an identity inflection.
            if(rootPOS == affixPOS)
                return null;

            // A direct or reversed match comes first; a two-step composite is built only when
            // neither exists.
            inflection = FindInflection(rootPOS, affixPOS, true);
            if(inflection == null)
                return GetCompositeInflection(rootPOS, affixPOS);
            return inflection;
        }

        /// <summary>
        /// Given a lemma and a target part of speech, find the inflection that will take us to that 
        /// part of speech.  We re-use the Inflection class for this purpose, even though the inflection
        /// we find isn't really an inflection, we're putting it together from two inflections.  So,
        /// if we have the word think and we want VBG, we first disinflect it to VB (not a problem
        /// since VB is a root POS already), and then find the inflection from VB to VBG and apply
        /// that to the root word to get the VBG inflection.  This makes doubles of inflection objects
        /// (i.e. the first one rootword->VB, and then VB->VBG), and thus this Inflection object would
        /// build them for you:   you can look it up as GetCompositeInflection("NN"(/RootPOS), "VBG")
        /// and then you get back double inflections whose constituents then have one affix each; our
        /// RootInflect function and our Morphology/Disinflection function checks for inflection lists
        /// that contain more than one entry and handles them properly.
        /// </summary>
        public Inflection GetCompositeInflection(string literalRootPOS, string literalAffixPOS) {
            // Builds a two-step rule, root POS to an intermediate POS to affix POS. The first
            // InflectionList entry whose source, or reversible target, equals rootPOS and that
            // leads on to affixPOS is used.
            Inflection inflection = null;
            Inflection inflection2 = null;
            string altPOS = null;

            string rootPOS = GetInflectionSubstitution(literalRootPOS);
            string affixPOS = GetInflectionSubstitution(literalAffixPOS);

            foreach(Inflection inflect in InflectionList) {
                if(inflect.SourcePOS == rootPOS)
                    altPOS = inflect.TargetPOS;
                else if(inflect.IsReversible && (inflect.TargetPOS == rootPOS))
                    altPOS = inflect.SourcePOS;
                else
                    continue;

                Inflection checkInflect = FindInflection(altPOS, affixPOS, true);
                if(checkInflect != null) {
                    inflection = inflect;
                    inflection2 = checkInflect;
                    break;
                }
            }
            if((inflection == null) || (inflection2 == null))
                return null;

            // The new composite is not added to InflectionList here; the caller decides whether to
            // keep it.
            Inflection compositeInflection = new Inflection(rootPOS, affixPOS);
            compositeInflection.ParentInflector = this;

            compositeInflection.AddInflection(inflection);
            compositeInflection.AddInflection(inflection2);

            return compositeInflection;
        }

        /// <summary>
        /// Inflects a root word in its parteme data structure using the appropriate affix
        /// between the literal POS of root and the target POS.  Note that this is the one
        /// and only inflection function that takes the qualifier from the parteme root into
        /// account;  all other ones here are assumed to work with Unknown word qualifiers
        /// ... and indeed they'll want to at least for now.  There's actually some qualifier
        /// handling in the Inflection class too, but you'd have to go there manually to get to it.
        /// </summary>
        public string InflectRoot(Parteme parteme, string rootPOS, string inflectedPOS) {
            // Every InflectRoot overload that takes POS strings returns null when GetInflection
            // finds no path.
            return InflectRoot(parteme, rootPOS, inflectedPOS, out _);
        }

        public string InflectRoot(Parteme parteme, string rootPOS, string inflectedPOS, out Affix inflectionAffix) {
            inflectionAffix = null;
            Inflection inflection = GetInflection(rootPOS, inflectedPOS);
            if(inflection == null)
                return null;

            return InflectRoot(parteme, inflection, out inflectionAffix);
        }

        public string InflectRoot(Parteme parteme, Inflection inflection, out Affix inflectionAffix) {
            return inflection.InflectRoot(parteme, out inflectionAffix);
        }

        /// <summary>
        /// Inflects a root phonological word in its phonology data structure using the appropriate affix
        /// between the literal POS of root and the target POS.  
        /// </summary>
        public Phonology InflectRoot(Phonology phonology, string rootPOS, string inflectedPOS) {
            return InflectRoot(phonology, rootPOS, inflectedPOS, out _);
        }

        public Phonology InflectRoot(Phonology phonology, string rootPOS, string inflectedPOS, out Affix inflectionAffix) {
            inflectionAffix = null;
            Inflection inflection = GetInflection(rootPOS, inflectedPOS);
            if(inflection == null)
                return null;

            return InflectRoot(phonology, inflection, out inflectionAffix);
        }

        /// <summary>
        /// Careful: what this does is it takes the actual POS that the phonology has for its inflection type
        /// and builds an inflected phonology from that.  This means that this phonology must be of the given
        /// root POS already, and the inflection you pass in must be an inflection
        /// </summary>
        public Phonology InflectRoot(Phonology phonology, Inflection inflection, out Affix inflectionAffix) {
            return inflection.InflectRoot(phonology, out inflectionAffix);
        }

        /// <summary>
        /// Inflects a root word in string form using the appropriate affix between the
        /// literal POS of root and the target POS.
        /// </summary>
        public string InflectRoot(string root, string rootPOS, string inflectedPOS) {
            return InflectRoot(root, rootPOS, inflectedPOS, out _);
        }

        public string InflectRoot(string root, string rootPOS, string inflectedPOS, out Affix inflectionAffix) {
            inflectionAffix = null;
            Inflection inflection = GetInflection(rootPOS, inflectedPOS);
            if(inflection == null)
                return null;

            return InflectRoot(root, inflection, out inflectionAffix);
        }

        /// <summary>
        /// Inflects a root in string form by the given inflection.
        /// </summary>
        public string InflectRoot(string root, Inflection inflection) {
            return InflectRoot(root, inflection, out _);
        }

        public string InflectRoot(string root, Inflection inflection, out Affix inflectionAffix) {
            return inflection.InflectRoot(root, out inflectionAffix);
        }

        /// <summary>
        /// Searches all the inflections in this Inflector for the root forms that the raw word could come
        /// from, and returns a Morph for each match.
        /// 
        /// If checkForIrregular is set, composite inflections first hand the partially disinflected word and
        /// their final inflection to that delegate;  an irregular form it returns is used as the result.
        /// 
        /// If verifyInflection is set, every candidate must pass it before it is added;  otherwise the results
        /// are kept unique by morphed word and target POS.
        /// </summary>
        public List<Morph> GetMatchingInflectionList(
          string rawWord,
          Inflector.InflectionVerifier verifyInflection,
          Inflector.IrregularChecker checkForIrregular) {
            // Without a verifier, each (morphed word, target POS) pair is added only once; with a
            // verifier, every verified candidate is added.
            bool enforceUnique = true;

            ////////////////
            // If we have a verifyInflection function, then we don't want to bother ensuring that
            // we're not going to print multiple inflections that would come from the same base
            // word -- it either works or it doesn't, but if it does we want to know all the
            // affixes that'll make it work.
            if(verifyInflection != null)
                enforceUnique = false;

            string morphedWord;
            List<Morph> results = new List<Morph>();

            foreach(Inflection inflection in InflectionList) {
                // We skip all non-reversible forward inflections when performing an inflection search;
                // disinflections and reversible inflections are the ones searched here.
                if(inflection.IsInflection && !inflection.IsReversible)
                    continue;

                string inflectedWord = rawWord;
                string workString = null;
                Inflection finalInflection = inflection;
                if(inflection.IsComposite) {
                    for(int i = 0; i < inflection.InflectionList.Count - 1; i++) {
                        Inflection innerInflection = inflection.InflectionList[i];
                        workString = null;
                        foreach(Affix affix in innerInflection.AffixList) {
                            string genString = affix.GenerateRootForm(inflectedWord);
                            if(genString != null) {
                                workString = genString;
                                break;
                            }
                        }
                        // Unlike DisinflectWord, an empty intermediate string also ends the
                        // composite here.
                        if(string.IsNullOrEmpty(workString))
                            break;
                        inflectedWord = workString;
                    }
                    if(string.IsNullOrEmpty(workString))
                        continue;

                    finalInflection = inflection.InflectionList[inflection.InflectionList.Count - 1];

                    // An irregular form from the checker replaces the affix search for this
                    // composite. It is recorded with a null affix, and inflectedWord here is the
                    // partly disinflected word, not rawWord.
                    if(checkForIrregular != null) {
                        string irregularWord = checkForIrregular(inflectedWord, finalInflection);
                        if(irregularWord != null) {
                            string originalWord = irregularWord;
                            string workingInflectedWord = inflectedWord;
                            if((verifyInflection == null) || verifyInflection(inflection, null, workingInflectedWord, originalWord)) {
                                results.Add(new Morph(inflection, null, workingInflectedWord, originalWord));
                                continue;
                            }
                        }
                    }
                }

                // For composites, inflectedWord has already been through the earlier parts; for
                // plain inflections it is still rawWord.
                foreach(Affix affix in finalInflection.AffixList) {
                    string originalWord = affix.GenerateRootForm(inflectedWord);
                    if(originalWord == null)
                        continue;

                    morphedWord = affix.GenerateRootForm(inflectedWord);

                    string callWord = rawWord;
                    string returnWord = morphedWord;
                    string inflectedWordString = rawWord;
                    if(verifyInflection == null) {
                        // enforceUnique is false only when a verifier is set, so with no verifier
                        // this branch always runs.
                        if(enforceUnique) {
                            bool isUnique = true;
                            foreach(Morph morph in results) {
                                // The check compares against the outer inflection's TargetPOS, so
                                // different inflections to the same POS count as duplicates.
                                if((string.CompareOrdinal(morph.MorphedWord, returnWord) == 0)
                                && (string.CompareOrdinal(morph.Inflection.TargetPOS, inflection.TargetPOS) == 0))
                                    isUnique = false;
                            }
                            if(isUnique)
                                results.Add(new Morph(inflection, affix, inflectedWordString, returnWord));
                        }
                        else {
                            results.Add(new Morph(inflection, affix, inflectedWordString, returnWord));
                            break;
                        }
                    }
                    else {
                        // The verifier gets finalInflection, but the Morph stores the outer
                        // inflection. Only the first affix that passes is kept for each
                        // inflection.
                        if(verifyInflection(finalInflection, affix, callWord, morphedWord)) {
                            results.Add(new Morph(inflection, affix, inflectedWordString, returnWord));
                            break;
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Given a LanguageList, try to load an Affix list from our default language directory.
        /// </summary>
        public void LoadAffixes() {
            // If there is no affix file, the inflection list is left as it is, not cleared.
            string affixPath;

            affixPath = ParentLanguage.LemmaBoss.ParentModel.CultureBoss.GetInflectorPath(ParentLanguage);
            if(string.IsNullOrEmpty(affixPath) || !File.Exists(affixPath))
                return;
            LoadAffixes(affixPath);
        }

        public void SaveToBinary(BinaryWriter bw, int version, SerializationContext context) {
            // Composites are left out, because AddCompositeInflections rebuilds them after
            // loading; the count must match the number of records written.
            int inflectionCount = 0;

            foreach(Inflection inflection in InflectionList) {
                if(inflection.IsComposite)
                    continue;
                inflectionCount++;
            }

            // The count and each affix count are written as Int16, so more than 32767 of either
            // will not read back correctly.
            bw.Write((Int16)inflectionCount);
            foreach(Inflection inflection in InflectionList) {
                if(inflection.IsComposite)
                    continue;

                bw.Write(inflection.SourcePOS);
                bw.Write(inflection.TargetPOS);
                bw.Write(inflection.IsInflection);
                bw.Write(inflection.IsReversible);
                bw.Write(inflection.IsUnidirectional);

                bw.Write((Int16)inflection.AffixCount);

                foreach(Affix affix in inflection.AffixList) {
                    bw.Write(affix.SourceString);
                    bw.Write(affix.TargetString);
                    bw.Write((Byte)(affix.Qualifier));
                    // Syllable counts are stored in one byte, so values above 255 wrap.
                    // LoadFromBinary reads this field but does not use it.
                    bw.Write((Byte)affix.TargetSyllableCount);
                }
            }
        }

        /// <summary>
        /// The read order must match SaveToBinary exactly. Fields are read even when
        /// IncludeInflectors is false, to keep the stream in step.
        /// </summary>
        public void LoadFromBinary(BinaryReader br, int version, SerializationContext context) {
            string sourcePOS;
            string targetPOS;
            bool isInflection;
            bool isReversible;
            bool isUnidirectional;
            int affixCount;

            string sourceString;
            string targetString;
            QualifierEnum qualifier;
            int syllableCount;

            /////////////
            // internal variables so we don't have to allocate each time
            Affix tempAffix;
            Inflection inflection = null;

            ////////////////
            // abandon any in-memory inflection and associated affixes, and clear out our list;  we're
            // starting fresh.

            InflectionList.Clear();

            // The list is cleared above even when IncludeInflectors is false, which leaves only
            // whatever composites AddCompositeInflections can build.
            int numInflections = br.ReadInt16();
            for(int i = 0; i < numInflections; i++) {
                sourcePOS = br.ReadString();
                targetPOS = br.ReadString();
                isInflection = br.ReadBoolean();
                isReversible = br.ReadBoolean();
                isUnidirectional = br.ReadBoolean();

                if(context.IncludeInflectors) {
                    inflection = CreateInflection(sourcePOS, targetPOS);
                    inflection.IsInflection = isInflection;
                    inflection.IsReversible = isReversible;
                    inflection.IsUnidirectional = isUnidirectional;
                }

                affixCount = br.ReadInt16();

                for(int j = 0; j < affixCount; j++) {
                    sourceString = br.ReadString();
                    targetString = br.ReadString();
                    qualifier = (QualifierEnum)br.ReadByte();
                    syllableCount = br.ReadByte();

                    if(context.IncludeInflectors) {
                        tempAffix = new Affix(sourceString, targetString, qualifier);
                        inflection.AddAffix(tempAffix);
                    }
                }
            }

            // Composites depend on the physical inflections loaded above, so this has to run after
            // the loop.
            AddCompositeInflections();
        }

        /// <summary>
        /// Loads an Inflector affix file to give us all of our affix and lemma disinflection information;  this
        /// is data parsed from the iAffix XML files.
        /// </summary>
        public void LoadAffixes(string affixPath) {
            // Parses a tab-separated file. A NEW line starts an inflection, a GROUP line sets the
            // qualifier for the affix lines after it, and a line starting with '@' ends the parse.
            string nextLine;
            Affix affix;
            Inflection inflection = null;
            QualifierEnum groupQualifier = QualifierEnum.Unknown;
            // The list is cleared before the path is checked, so a missing file leaves this
            // inflector empty.
            InflectionList.Clear();

            if(string.IsNullOrEmpty(affixPath) || !File.Exists(affixPath))
                return;

            char[] tabs = { '\t' };

            using(StreamReader sr = File.OpenText(affixPath)) {
                while((nextLine = sr.ReadLine()) != null) {
                    if(nextLine.Length == 0)
                        continue;
                    if((nextLine[0] == '#') || (nextLine[0] == '\r') || (nextLine[0] == '\n') || (nextLine[0] == '\0'))
                        continue;
                    if(nextLine[0] == '@')
                        break;

                    // Empty fields are removed, so runs of tabs count as one separator.
                    string[] words = nextLine.Split(tabs, StringSplitOptions.RemoveEmptyEntries);

                    // A single-field line is skipped, unless it is longer than two characters and
                    // contains a space; that is taken as an affix pair split by a space instead of
                    // a tab, and throws.
                    if(words.Length < 2) {
                        if((words.Length > 0) && (words[0].Length > 2) && words[0].Contains(" ")) {
                            throw new Exception("Bad affix specifier");
                        }
                        continue;
                    }
                    if(words[0] == "NEW") {
                        // A NEW line needs at least five fields, since words[3] and words[4] are
                        // read without a length check. The sixth field is optional.
                        inflection = CreateInflection(words[1], words[2]);
                        inflection.IsInflection = words[3].Contains("YES");
                        inflection.IsReversible = words[4].Contains("YES");
                        if(words.Length > 5)
                            inflection.IsUnidirectional = words[5].Contains("YES");
                        // Each NEW line resets the group qualifier, so GROUP lines never carry
                        // over from one inflection to the next.
                        groupQualifier = QualifierEnum.Unknown;
                    }
                    else if(words[0] == "GROUP") {
                        if(words.Length > 1) {
                            groupQualifier = GetGroupQualifier(words[1]);
                        }
                    }
                    else {
                        // Affix lines that come before the first NEW line are ignored.
                        if(inflection == null)
                            continue;

                        string primaryPart = words[0];
                        string secondaryPart = words[1];
                        affix = new Affix(primaryPart, secondaryPart, groupQualifier);
                        inflection.AddAffix(affix);

                        // A third field starting with 'G' and at least two characters long
                        // replaces the group qualifier for this affix only.
                        if((words.Length > 2) && ((words[2].Length > 1) && (words[2][0] == 'G')))
                            affix.Qualifier = GetGroupQualifier(words[2]);
                    }
                }
            }
            // Composites are built only after every physical inflection has loaded, because
            // GetCompositeInflection searches the full list.
            AddCompositeInflections();
        }

        /// <summary>
        /// Once we're done loading all the iAffix files, we need to build the Composite Inflections (the ones that
        /// have an intersection point on a POS that they cannot be reversed back to their literal POS forms).
        /// </summary>
        public void AddCompositeInflections() {
            // Each composite is added only when both of its steps exist. Forward and backward
            // composites are added as separate entries, all marked not reversible.
            Inflection inflection = null;

            if(IsEnglish) {
                inflection = GetCompositeInflection("NN", "NNSV");
                if(inflection != null) {
                    inflection.IsInflection = true;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }

                inflection = GetCompositeInflection("NNSV", "NN");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }
            }
            else if(IsSpanish) {
                // These Spanish composites are marked unidirectional and no forward versions are
                // built.
                inflection = GetCompositeInflection("VBPNA", "VB");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    inflection.IsUnidirectional = true;
                    InflectionList.Add(inflection);
                }
                inflection = GetCompositeInflection("VBPNB", "VB");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    inflection.IsUnidirectional = true;
                    InflectionList.Add(inflection);
                }
                inflection = GetCompositeInflection("VBPNC", "VB");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    inflection.IsUnidirectional = true;
                    InflectionList.Add(inflection);
                }
                inflection = GetCompositeInflection("VBPND", "VB");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    inflection.IsUnidirectional = true;
                    InflectionList.Add(inflection);
                }
                inflection = GetCompositeInflection("VBPNE", "VB");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    inflection.IsUnidirectional = true;
                    InflectionList.Add(inflection);
                }
            }
            else if(IsNorwegian || IsSwedish || IsDanish) {
                inflection = GetCompositeInflection("NN", "NNIPG");
                if(inflection != null) {
                    inflection.IsInflection = true;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }
                inflection = GetCompositeInflection("NNIPG", "NN");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }

                inflection = GetCompositeInflection("NN", "NNDSG");
                if(inflection != null) {
                    inflection.IsInflection = true;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }
                inflection = GetCompositeInflection("NNDSG", "NN");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }

                inflection = GetCompositeInflection("NN", "NNDPG");
                if(inflection != null) {
                    inflection.IsInflection = true;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }
                inflection = GetCompositeInflection("NNDPG", "NN");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }
                if(IsSwedish) {
                    inflection = GetCompositeInflection("VB", "VBDA");
                    if(inflection != null) {
                        inflection.IsInflection = true;
                        inflection.IsReversible = false;
                        InflectionList.Add(inflection);
                    }
                    inflection = GetCompositeInflection("VBDA", "VB");
                    if(inflection != null) {
                        inflection.IsInflection = false;
                        inflection.IsReversible = false;
                        InflectionList.Add(inflection);
                    }

                    inflection = GetCompositeInflection("VB", "VBSA");
                    if(inflection != null) {
                        inflection.IsInflection = true;
                        inflection.IsReversible = false;
                        InflectionList.Add(inflection);
                    }
                    inflection = GetCompositeInflection("VBSA", "VB");
                    if(inflection != null) {
                        inflection.IsInflection = false;
                        inflection.IsReversible = false;
                        InflectionList.Add(inflection);
                    }
                }
                else if(IsDanish) {
                    inflection = GetCompositeInflection("VB", "VBDA");
                    if(inflection != null) {
                        inflection.IsInflection = true;
                        inflection.IsReversible = false;
                        InflectionList.Add(inflection);
                    }
                    inflection = GetCompositeInflection("VBDA", "VB");
                    if(inflection != null) {
                        inflection.IsInflection = false;
                        inflection.IsReversible = false;
                        InflectionList.Add(inflection);
                    }
                }
            }
            else if(IsDutch) {
                inflection = GetCompositeInflection("VB", "VBRDE");
                if(inflection != null) {
                    inflection.IsInflection = true;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }

                inflection = GetCompositeInflection("VBRDE", "VB");
                if(inflection != null) {
                    inflection.IsInflection = false;
                    inflection.IsReversible = false;
                    InflectionList.Add(inflection);
                }
            }
        }

        /// <summary>
        /// Given a GROUP entry string, find the QualifierEnum value associated with it.  " Gxxx xxx ...",
        /// where x is any number from 1 to 9 (inclusive) or uppercase A through F (inclusive).
        /// </summary>
        public static QualifierEnum GetGroupQualifier(string text) {
            // Accepts the digits "1" to "9" and the uppercase letters "A" to "F", with an optional
            // leading 'G'. For example, "G1A" gives Group1 | Group10.
            if(string.IsNullOrEmpty(text))
                return QualifierEnum.Unknown;
            int index = 0;
            if(text[0] == 'G') {
                // A lone "G" is taken to mean Unknown, not an empty group.
                if(text.Length < 2)
                    return QualifierEnum.Unknown;
                index = 1;
            }

            QualifierEnum qualifier = QualifierEnum.Unknown;
            while(index < text.Length) {
                switch(text[index++]) {
                    case '1':
                        qualifier |= QualifierEnum.Group1;
                        break;
                    case '2':
                        qualifier |= QualifierEnum.Group2;
                        break;
                    case '3':
                        qualifier |= QualifierEnum.Group3;
                        break;
                    case '4':
                        qualifier |= QualifierEnum.Group4;
                        break;
                    case '5':
                        qualifier |= QualifierEnum.Group5;
                        break;
                    case '6':
                        qualifier |= QualifierEnum.Group6;
                        break;
                    case '7':
                        qualifier |= QualifierEnum.Group7;
                        break;
                    case '8':
                        qualifier |= QualifierEnum.Group8;
                        break;
                    case '9':
                        qualifier |= QualifierEnum.Group9;
                        break;
                    case 'A':
                        qualifier |= QualifierEnum.Group10;
                        break;
                    case 'B':
                        qualifier |= QualifierEnum.Group11;
                        break;
                    case 'C':
                        qualifier |= QualifierEnum.Group12;
                        break;
                    case 'D':
                        qualifier |= QualifierEnum.Group13;
                        break;
                    case 'E':
                        qualifier |= QualifierEnum.Group14;
                        break;
                    case 'F':
                        qualifier |= QualifierEnum.Group15;
                        break;
                    default:
                        // The first character it does not recognise stops the parse and keeps the
                        // groups read so far, so "G12x3" gives Group1 | Group2.
                        return qualifier;
                }
            }

            return qualifier;
        }

        /// <summary>
        /// Adds to InflectionList straight away. It does not check for duplicates;
        /// FindOrCreateInflection does that.
        /// </summary>
        public Inflection CreateInflection(string sourcePOS, string targetPOS) {
            Inflection inflection = new Inflection(sourcePOS, targetPOS);
            inflection.ParentInflector = this;
            InflectionList.Add(inflection);
            return inflection;
        }

        public Inflection FindOrCreateInflection(string literalSourcePOS, string literalTargetPOS) {
            string sourcePOS = GetInflectionSubstitution(literalSourcePOS);
            string targetPOS = GetInflectionSubstitution(literalTargetPOS);

            Inflection inflection = FindLiteralInflection(sourcePOS, targetPOS);
            if(inflection != null)
                return inflection;

            return CreateInflection(sourcePOS, targetPOS);
        }

        public Inflection FindLiteralInflection(string sourcePOS, string targetPOS) {
            return FindInflection(sourcePOS, targetPOS, false);
        }

        /// <summary>
        /// Source and target are passed through GetInflectionSubstitution again here, so callers
        /// can pass either literal or substituted tags.
        /// </summary>
        public Inflection FindInflection(string literalSourcePOS, string literalTargetPOS, bool allowReversible) {
            string sourcePOS = GetInflectionSubstitution(literalSourcePOS);
            string targetPOS = GetInflectionSubstitution(literalTargetPOS);

            // An exact-direction match is always preferred over a reversible match the other way
            // round.
            foreach(Inflection inflection in InflectionList) {
                if((inflection.SourcePOS == sourcePOS) && (inflection.TargetPOS == targetPOS))
                    return inflection;
            }

            if(!allowReversible)
                return null;

            foreach(Inflection inflection in InflectionList) {
                if((inflection.IsReversible) && (inflection.SourcePOS == targetPOS) && (inflection.TargetPOS == sourcePOS))
                    return inflection;
            }

            return null;
        }

        public string GetInflectionSubstitution(string literalPOS) {
            return ParentLanguage.GetInflectionSubstitution(literalPOS);
        }

        /// <summary>
        /// Composite entries are included too, and the sorted list holds each POS only once.
        /// </summary>
        public List<string> GetInflectionTypeList(bool includeRoots) {
            List<string> list = new List<string>();

            foreach(Inflection inflection in InflectionList) {
                if(!list.Contains(inflection.InflectedPOS))
                    list.Add(inflection.InflectedPOS);

                if(includeRoots && !list.Contains(inflection.RootPOS))
                    list.Add(inflection.RootPOS);
            }

            list.Sort();
            return list;
        }

        public List<Inflection> GetValidInflectionList(string rootPOS, bool allowReversibles) {
            List<Inflection> list = new List<Inflection>();

            foreach(Inflection inflection in InflectionList) {
                // The match is on the raw SourcePOS with no substitution, so callers must pass an
                // already-substituted tag.
                if(inflection.SourcePOS == rootPOS)
                    list.Add(inflection);
                else if(allowReversibles && (inflection.IsReversible) && (inflection.TargetPOS == rootPOS))
                    list.Add(inflection);
            }

            return list;
        }


        public List<string> GetValidInflectionTypeList(string rootPOS, bool allowReversibles) {
            List<Inflection> inflectionList = GetValidInflectionList(rootPOS, allowReversibles);
            List<string> list = new List<string>();

            foreach(Inflection inflection in inflectionList) {
                list.Add(inflection.InflectedPOS);
            }

            return list;
        }
    }
}
