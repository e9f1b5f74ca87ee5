/*
 * Bundles the switches and string encoding that the save and load methods read. The constructor
 * fills defaults, and SetStorageMethod overlays the preset for the chosen storage method. For XML
 * methods that preset makes UseKeysForTags follow UseKeysForTagsForXML, and CombineTags is cleared
 * whenever keys are off. The Include properties are read-only inverses of the matching Skip
 * properties.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Brevity
{
    public class SerializationContext
    {
        public bool UseVerboseNames { get; set; }
        public bool SkipUnflaggedTokens { get; set; }
        public bool SkipInternalUnflaggedTokens { get; set; }
        public bool SkipUnmarkedTokens { get; set; }
        public bool IncludeTagDefinitions { get; set; }
        public bool LoadTagDefinitions { get; set; }
        public bool UseRigorousTagChecks { get; set; }
        /// <summary>
        /// This is the flag savers test. For XML methods, SetStorageMethod overwrites it with
        /// UseKeysForTagsForXML.
        /// </summary>
        public bool UseKeysForTags { get; set; }
        public bool UseKeysForTagsForXML { get; set; }
        public bool UseTagsElement { get; set; }
        public bool UseIndenting { get; set; }
        public bool OmitSenseLabels { get; set; }
        public bool IncludeInflectors { get; set; }
        public bool CombineLexemesWithinPartemes { get; set; }
        public bool CombineLexemesWithinSenses { get; set; }
        public bool CombineTags { get; set; }
        public bool IncludeHighestID { get; set; }
        public bool SkipLexemeList { get; set; }
        public bool SkipSenseResolution { get; set; }
        /// <summary>
        /// Used for the binary reader and writer; XML output encoding comes from
        /// GetXMLWriterSettings instead.
        /// </summary>
        public Encoding StringEncoding { get; set; }
        public List<string> LibraryCompositeNameList { get; set; }
        public LexemeExportEnum LexemeExportType { get; set; }
        public bool SortPartemes { get; set; }
        public bool DelayPartemeIndexing { get; set; }
        public bool IsImport { get; set; }
        /// <summary>
        /// Indent string written when UseIndenting is on.
        /// </summary>
        public string XMLSeparator { get; set; }
        public StorageMethodEnum StorageMethod { get; set; }
        /// <summary>
        /// Derived, with no setter: changing the Skip property flips it.
        /// </summary>
        public bool IncludeUnflaggedTokens { get { return !SkipUnflaggedTokens; } }
        public bool IncludeInternalUnflaggedTokens { get { return !SkipInternalUnflaggedTokens; } }
        public bool IncludeUnmarkedTokens { get { return !SkipUnmarkedTokens; } }

        /// <summary>
        /// The defaults equal ClassicXML's XML settings but leave UseKeysForTags true, because
        /// SetStorageMethod(Unknown) returns before the XML key override runs.
        /// </summary>
        public SerializationContext()
        {
            UseVerboseNames = true;
            SkipUnflaggedTokens = false;
            SkipInternalUnflaggedTokens = false;
            SkipUnmarkedTokens = false;
            IncludeTagDefinitions = true;
            UseRigorousTagChecks = true;
            UseKeysForTags = true;
            UseKeysForTagsForXML = false;
            UseTagsElement = true;
            UseIndenting = true;
            OmitSenseLabels = false;
            CombineLexemesWithinPartemes = false;
            CombineLexemesWithinSenses = false;
            CombineTags = false;
            SkipLexemeList = false;
            SkipSenseResolution = false;
            SortPartemes = false;
            DelayPartemeIndexing = true;
            IncludeInflectors = false;
            IsImport = false;
            StringEncoding = Encoding.UTF8;
            LexemeExportType = LexemeExportEnum.All;
            XMLSeparator = "  ";
            LibraryCompositeNameList = new List<string>();
            SetStorageMethod(StorageMethodEnum.Unknown);
        }
        /// <summary>
        /// this() runs first with Unknown, then the requested preset is laid over those defaults.
        /// </summary>
        public SerializationContext(StorageMethodEnum storageMethod) : this()
        {
            SetStorageMethod(storageMethod);
        }

        /// <summary>
        /// Each preset sets only the fields it lists, so fields it leaves out keep whatever value
        /// they had, including values from an earlier preset. ClassicBinary is handled by its own
        /// if and matches no branch of the chain that follows. ReadableXML ends with keys off and
        /// CombineTags cleared, while MinimalXML ends with keys on and CombineTags kept.
        /// </summary>
        public void SetStorageMethod(StorageMethodEnum storageMethod)
        {
            StorageMethod = storageMethod;
            if (StorageMethod == StorageMethodEnum.Unknown) { return; }
            if (StorageMethod == StorageMethodEnum.ClassicBinary)
            {
                UseKeysForTags = true;
                OmitSenseLabels = false;
            }
            if (StorageMethod == StorageMethodEnum.MinimalBinary)
            {
                UseKeysForTags = true;
                OmitSenseLabels = true;
            }
            else if (StorageMethod == StorageMethodEnum.ClassicXML)
            {
                UseVerboseNames = true;
                UseKeysForTagsForXML = false;
                UseTagsElement = true;
                UseIndenting = true;
                OmitSenseLabels = false;
                CombineLexemesWithinPartemes = false;
                CombineLexemesWithinSenses = false;
                CombineTags = false;
                XMLSeparator = "  ";
            }
            else if (StorageMethod == StorageMethodEnum.VerboseXML)
            {
                UseVerboseNames = true;
                UseKeysForTagsForXML = false;
                UseTagsElement = false;
                UseIndenting = true;
                OmitSenseLabels = false;
                CombineLexemesWithinPartemes = false;
                CombineLexemesWithinSenses = false;
                CombineTags = false;
                XMLSeparator = "\t";
            }
            else if (StorageMethod == StorageMethodEnum.ReadableXML)
            {
                UseVerboseNames = false;
                UseKeysForTagsForXML = false;
                UseTagsElement = false;
                UseIndenting = true;
                OmitSenseLabels = false;
                CombineLexemesWithinPartemes = false;
                CombineLexemesWithinSenses = false;
                CombineTags = false;
                XMLSeparator = "\t";
            }
            else if (StorageMethod == StorageMethodEnum.MinimalXML)
            {
                UseVerboseNames = false;
                UseKeysForTagsForXML = true;
                UseTagsElement = false;
                UseIndenting = false;
                OmitSenseLabels = true;
                CombineLexemesWithinPartemes = true;
                CombineLexemesWithinSenses = true;
                CombineTags = true;
                XMLSeparator = "\t";
            }
            // Unknown never reaches this line because of the early return, so its UseKeysForTags
            // stays as it was.
            if (IsBinary(StorageMethod) == false) { UseKeysForTags = UseKeysForTagsForXML; }
            // Tag combining is kept only when keys are on, even if the preset above turned it on.
            if (UseKeysForTags == false) { CombineTags = false; }
        }

        public bool IsBinaryStorage()
        {
            return IsBinary(StorageMethod);
        }
        /// <summary>
        /// Only ClassicBinary and MinimalBinary count as binary; Unknown and every XML method give
        /// false.
        /// </summary>
        public static bool IsBinary(StorageMethodEnum saveMethod)
        {
            if (saveMethod == StorageMethodEnum.ClassicBinary || saveMethod == StorageMethodEnum.MinimalBinary)
            {
                return true;
            }
            else { return false; }
        }


        /// <summary>
        /// Indent stays on but IndentChars is empty when UseIndenting is off, so elements still
        /// start on new lines without leading indentation. The output encoding is always UTF-16,
        /// whatever StringEncoding holds.
        /// </summary>
        public XmlWriterSettings GetXMLWriterSettings()
        {
            return new XmlWriterSettings { Indent = true, IndentChars = UseIndenting ? XMLSeparator : "", Encoding = Encoding.Unicode };
        }
    }
}
