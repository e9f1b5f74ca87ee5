using System.Linq;

namespace Brevity
    {
    /// <summary>
    /// Results of a morph operation.
    /// </summary>
    public class Morph
        {
        /// <summary>
        /// Source POS to target POS.
        /// </summary>
        public Inflection Inflection
            {
            get;
            set;
            }

        /// <summary>
        /// The affix that was removed from the root word leaving the stem and the related POS.
        /// </summary>
        public Affix Affix
            {
            get;
            set;
            }

        /// <summary>
        /// The original word that was input to the morph operation.
        /// </summary>
        public string OriginalWord
            {
            get;
            set;
            }

        /// <summary>
        /// The result of the morph operation.
        /// </summary>
        public string MorphedWord
            {
            get;
            set;
            }

        /// <summary>
        /// Stores the arguments as given, with no null or consistency checks.
        /// </summary>
        public Morph(Inflection inflection, Affix affix, string originalWord, string morphedWord)
            {
            Inflection = inflection;
            Affix = affix;
            OriginalWord = originalWord;
            MorphedWord = morphedWord;
            }

        public override string ToString()
            {
            // Formats as "source > target original > morphed"; a null Inflection throws here,
            // while null words print as empty.
            return string.Format("{0} > {1} {2} > {3}", Inflection.SourcePOS, Inflection.TargetPOS, OriginalWord, MorphedWord);
            }
        }
    }
