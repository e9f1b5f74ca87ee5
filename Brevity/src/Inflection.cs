using System;
using System.Collections.Generic;

namespace Brevity {
    /// <summary>
    /// A directed rule between two parts of speech with its affixes, or, when InflectionList is
    /// filled, a chain of such rules applied in order.
    /// </summary>
    public class Inflection {
        /// <summary>
        /// The list of affixes that could be applied in this Inflection.
        /// </summary>
        public List<Affix> AffixList { get; set; }
        /// <summary>
        /// The source part of speech (e.g. "NN" for Noun).
        /// </summary>
        /// <remarks>
        /// When <see cref="IsInflection"/> is true, this is the root POS that is inflected 
        /// (turning into <see cref="TargetPOS"/>).  
        /// When IsInflection is false, this is the inflected POS we're disinflecting
        /// (to get to the <see cref="TargetPOS"/>).
        /// </remarks>
        public string SourcePOS { get; set; }
        /// <summary>
        /// The target part of speech (e.g. "NNP" for Noun Plural).
        /// </summary>
        /// <remarks>
        /// When <see cref="IsInflection"/> is true, this is the POS that the <see cref="SourcePOS"/> is 
        /// inflecting into.
        /// When IsInflection is false, this is the root POS it disinflects to.
        /// </remarks>
        public string TargetPOS { get; set; }
        /// <summary>
        /// True if this inflection can be reversed.
        /// </summary>
        /// <remarks>
        /// For example, verb conjugations are reversible in all romance languages, as you
        /// can go from the conjugated version to the infinitive and also vice versa.  
        /// But noun/adjective declensions sometimes cannot be reversed (i.e. there is no 
        /// noun/adjective reversal in the Spanish Language).  
        /// Reversing an inflection requires checking the <see cref="TargetPOS"/> of 
        /// the inflection list when parsing a part of speech.  Cases like Spanish the
        /// noun/adjective declensions don't do this reversal.
        /// </remarks>
        public bool IsReversible { get; set; }
        /// <summary>
        /// True if this is a Standard Inflection.  In this context, that means
        /// the <see cref="SourcePOS"/> of this Inflection is the <i>root</i>, 
        /// and the <see cref="TargetPOS"/> is the inflected version.
        /// If this is false, it's a <i>Disinflection</i>, and the <see cref="SourcePOS"/> is
        /// the inflected version, and the <see cref="TargetPOS"/> is the root version.
        /// </summary>
        public bool IsInflection { get; set; }
        /// <summary>
        /// Only valid if this is a composite inflection;  means that we don't have a clear
        /// understanding of the inflection/disinflection direction.
        /// </summary>
        /// <remarks>
        /// For example, Portuguese/Spanish/French have present-tense conjugation.  That conjugation
        /// can be from "VB" to "VBPN" or from "VBPN" to "VB";  the latter is an inflection (and the
        /// former is the disinflection).  But for a lot of other inflections, that division is less
        /// clear.  Anything with "A" or "B" suffixes are a good example;  in Spanish, for instance,
        /// masculine nouns have an "A" suffix (e.g. NBMA) and feminine nouns have "B" suffixes.  In
        /// Spanish, there's not really any value in mapping these as "forward" or "reverse" transformations --
        /// it would be perfectly reasonable either way.  So right now we treat it as a "unidirectional"
        /// transformation and don't store it in the parteme.iyobin file.  Instead, if a word comes
        /// as this inflection, we just use this information at load time to calculate its morphological
        /// information.  We don't do any morphological work when importing and exporting raw wordlists, though.
        /// </remarks>
        public bool IsUnidirectional { get; set; }
        /// <summary>
        /// The inflector that owns this Inflection.
        /// </summary>
        public Inflector ParentInflector { get; set; }

        /// <summary>
        /// If this Inflection is the result of an intersection between two
        /// "regular" inflections (e.g. NNAPA composed of (NNA from NN) and (NNP from NNPA))
        /// then this list holds the two composite inflections that make it up.
        /// 
        /// IF THIS IS AN ACTUAL PHYSICAL INFLECTION, IT WILL HAVE A NULL HERE.
        /// </summary>
        public List<Inflection> InflectionList { get; set; }

        /// <summary>
        /// Quick test that returns whether or not this is a "composite" inflection
        /// that can apply to a root that has had an initial declension.
        /// </summary>
        public bool IsComposite {
            // An empty list counts the same as null, so a composite with no parts is handled as a
            // physical inflection.
            get {
                if((InflectionList == null) || (InflectionList.Count == 0))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// The part of speech (inflected or otherwise) that we will apply to the root
        /// to get to an actual inflected state.  So, for Spanish conjugation (which is
        /// a standard inflection), this will be whichever of "VB" and "VBPN" is the
        /// root (e.g. "VB");  for Spanish declension (which is reversible) it will also
        /// be whichever of "NBFC" and "NBF" is the root, because we can go from feminine
        /// singular to feminine plural or vice-versa.
        /// </summary>
        public string RootPOS {
            // Direction decides which end is the root: a disinflection's root is its target, an
            // inflection's root is its source.
            get {
                if(!IsInflection)
                    return TargetPOS;
                return SourcePOS;
            }
        }

        /// <summary>
        /// The mirror of RootPOS; for an inflection NN &gt; NNP this is NNP, and for the
        /// disinflection NNP &gt; NN it is also NNP.
        /// </summary>
        public string InflectedPOS {
            get {
                if(!IsInflection)
                    return SourcePOS;
                return TargetPOS;
            }
        }

        /// <summary>
        /// Returns 0 for a null affix list, so callers such as SaveToBinary can write a count
        /// without checking for null.
        /// </summary>
        public int AffixCount {
            get {
                if(AffixList != null)
                    return AffixList.Count;
                return 0;
            }
        }

        /// <summary>
        /// The constructor for the Inflection object used from a lemma.  The
        /// affixes list should be specified separately.
        /// </summary>
        public Inflection(string sourcePos, string targetPOS) {
            // A new inflection starts with an empty affix list and no parts, so IsComposite is
            // false until AddInflection is called.
            AffixList = new List<Affix>();
            SourcePOS = sourcePos;
            TargetPOS = targetPOS;
        }

        /// <summary>
        /// Associate an Affix object with this Inflection.
        /// </summary>
        public void AddAffix(Affix affix) {
            // Sets the back link as well, because InflectRoot(Phonology) reads the InflectedPOS
            // through affix.ParentInflection.
            AffixList.Add(affix);
            affix.ParentInflection = this;
        }

        public override string ToString() {
            return string.Format("{0} > {1} ({2})", SourcePOS, TargetPOS, AffixList.Count);
        }

        /// <summary>
        /// Parts are applied in the order they are added, so the first part added must start from
        /// the root POS.
        /// </summary>
        public void AddInflection(Inflection inflection) {
            if(InflectionList == null)
                InflectionList = new List<Inflection>();
            InflectionList.Add(inflection);
        }

        /// <summary>
        /// This is the only entry point that passes the parteme's own qualifier, so qualified
        /// affixes can match here.
        /// </summary>
        public string InflectRoot(Parteme parteme) {
            Affix workAffix;
            return InflectRoot(parteme.Lemma, parteme.Qualifier, out workAffix);
        }

        public string InflectRoot(Parteme parteme, out Affix inflectionAffix) {
            return InflectRoot(parteme.Lemma, parteme.Qualifier, out inflectionAffix);
        }

        /// <summary>
        /// The pronunciation is inflected with QualifierEnum.None, so any affix whose qualifier
        /// does not match None is skipped.
        /// </summary>
        public Phonology InflectRoot(Phonology phonology, out Affix inflectionAffix) {
            string inflectedPronun = InflectRoot(phonology.Pronunciation, QualifierEnum.None, out inflectionAffix);

            if(inflectedPronun == null)
                return null;

            // The stress pattern is rebuilt on a copy, so the source phonology keeps its own
            // Pronunciation and Emphasis.
            Phonology inflectedPhonology = phonology.MakeCopy();
            inflectedPhonology.Pronunciation = inflectedPronun;

            // This one affix replaces the last emphasis mark with "0-" instead of adding marks for
            // each new character.
            if((inflectionAffix.SourceString == "Yr") &&
              (inflectionAffix.TargetString == "Yɝz"))
                inflectedPhonology.Emphasis = phonology.Emphasis.Substring(0, phonology.Emphasis.Length - 1) + "0-";
            else {
                string suffix = inflectionAffix.TargetString;

                // Each character the affix adds adds one emphasis mark: "0" for a suffix vowel,
                // "-" for anything else. For source "" and target "ed", that gives "0-" when 'e'
                // counts as a vowel and 'd' does not.
                int numUnstressed = suffix.Length - inflectionAffix.SourceString.Length;
                for(int i = 0; i < numUnstressed; i++) {
                    if(Phonology.isSuffixVowel(suffix[suffix.Length - numUnstressed + i]))
                        inflectedPhonology.Emphasis += "0";
                    else
                        inflectedPhonology.Emphasis += "-";
                }
            }

            // This reads the POS from the affix's own inflection, which may be one part of a
            // composite rather than this object.
            inflectedPhonology.InflectionType = inflectionAffix.ParentInflection.InflectedPOS;

            return inflectedPhonology;
        }

        public string InflectRoot(string root) {
            Affix workAffix;
            return InflectRoot(root, QualifierEnum.Unknown, out workAffix);
        }

        public string InflectRoot(string root, out Affix inflectionAffix) {
            return InflectRoot(root, QualifierEnum.Unknown, out inflectionAffix);
        }

        /// <summary>
        /// The first affix whose qualifier fits and whose transform gives a non-null result wins,
        /// so the order of AffixList sets priority.
        /// </summary>
        public string InflectRoot(string root, QualifierEnum rootQualifier, out Affix inflectionAffix) {
            string inflectedWord = null;
            inflectionAffix = null;

            if(IsComposite) {
                // Only the first part gets the root's qualifier; later parts use
                // QualifierEnum.Unknown, and inflectionAffix ends up as the affix of the last
                // part.
                string work = InflectionList[0].InflectRoot(root, rootQualifier, out inflectionAffix);
                for(int i = 1; i < InflectionList.Count; i++) {
                    if(work == null)
                        return null;
                    work = InflectionList[i].InflectRoot(work, out inflectionAffix);
                }
                return work;
            }

            foreach(Affix affix in AffixList) {
                if(affix.HasQualifier && !affix.MatchesQualifier(rootQualifier))
                    continue;

                // A disinflection runs its affixes backward to produce the inflected form.
                if(IsInflection)
                    inflectedWord = affix.ApplyTransform(root, true);
                else
                    inflectedWord = affix.ApplyReverseTransform(root, true);

                if(inflectedWord != null) {
                    inflectionAffix = affix;
                    return inflectedWord;
                }
            }
            return null;
        }

        /// <summary>
        /// Given an inflected word, attempt to turn it into a Parteme with its plain in the canonical
        /// lemma form.  We do no inflection checking here, just the disinflection (and a check to make
        /// sure that the resulting word is in the lemma).
        /// </summary>
        public Parteme DisinflectWord(string word) {
            Affix workAffix;
            return DisinflectWord(word, out workAffix);
        }

        /// <summary>
        /// Returns the parteme whose lemma the word disinflects to, or null. The lemma has to exist
        /// in the LemmaBoss under RootPOS.
        /// </summary>
        public Parteme DisinflectWord(string word, out Affix disinflectionAffix) {
            string rootForm;
            LemmaBoss lemmaBoss = ParentInflector.ParentLanguage.LemmaBoss;
            disinflectionAffix = null;

            // The lookup POS is this inflection's RootPOS, even when the final affix loop works on
            // a component inflection.
            PartOfSpeech rootPos = CultureBoss.POSFromVariant(RootPOS);

            /////////////////////////////////
            // If this is a composite inflection, then we start with tossing out some of the
            // transformative calls;   the main inflection works inward from the furthest
            // "out" POS so that we wind up in the most constrained possible POS (that still
            // has the right inflection) during the final loop.

            string inflectWord= word;
            string workString = null;
            Inflection finalInflection = this;
            if(IsComposite) {
                // Every part except the last is undone with GenerateRootForm, taking the first
                // affix that matches. If any part fails, the whole composite fails.
                for(int i = 0; i < InflectionList.Count - 1; i++) {
                    Inflection inflection = InflectionList[i];
                    workString = null;
                    foreach(Affix affix in inflection.AffixList) {
                        string genString = affix.GenerateRootForm(inflectWord);
                        if(genString != null) {
                            workString = genString;
                            break;
                        }
                    }
                    if(workString == null)
                        break;
                    inflectWord = workString;
                }
                if(workString == null)
                    return null;

                // Only the last part is checked against the lemma dictionary in the loop below.
                finalInflection = InflectionList[InflectionList.Count - 1];
            }

            /////////////
            // The final loop:  all this does is determine if there is a disinflection
            // available with a root word that's matching the bits and pieces we've
            // put together above.
            foreach(Affix affix in finalInflection.AffixList) {
                // This transforms inflectWord, and it tests the IsInflection of the inflection
                // whose affixes are being tried.
                if(finalInflection.IsInflection)
                    rootForm = affix.ApplyReverseTransform(inflectWord, false);
                else
                    rootForm = affix.ApplyTransform(inflectWord, false);

                if(rootForm != null) {
                    Parteme parteme = lemmaBoss.GetExactParteme(rootForm, rootPos);

                    if(parteme != null) {
                        // A qualified affix only counts if the found parteme's qualifier fits;
                        // otherwise the next affix is tried.
                        if(affix.HasQualifier) {
                            if(!affix.MatchesQualifier(parteme.Qualifier))
                                continue;
                        }
                        // For exact disinflections, we verify that we've actually got the correct
                        // lemma -- i.e. and the word isn't changed by the inflection/disinflection steps
                        // we've just gone through.  The one exception to this is with stemmed and variant-form
                        // lemmas;  we still need to be able to disinflect to them (like the Spanish present
                        // perfect stemmed lemmas that come up in parsing regular verbs, like "escogido" ("escoger")).
                        if(parteme.Lemma != rootForm) {
                            // An XX irregular whose form equals rootForm marks a variant or
                            // stemmed lemma, which is accepted even though the lemma text differs.
                            bool stemmedOrVariant = false;
                            if(parteme.IrregularCount > 0) {
                                foreach(Irregular irregular in parteme.Irregulars) {
                                    if(irregular.IsVariant && (irregular.InflectedWord == rootForm)) {
                                        stemmedOrVariant = true;
                                        break;
                                    }
                                }
                            }
                            if(!stemmedOrVariant)
                                continue;
                        }
                        disinflectionAffix = affix;
                        return parteme;
                    }
                }
            }
            return null;
        }
    }
}
