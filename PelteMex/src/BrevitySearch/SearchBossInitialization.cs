/*
 * Loads a language model from a binary data file, assigns each library tag a display style chosen
 * from its path, and applies user search preferences to a SearchBoss. The BrevityBase constructor
 * does all the loading. ConfigureSearchBoss then turns the pipe-separated strings of a
 * SymbolSearchPreferences into library filters, a style sort, a tertiary order and content-warning
 * exclusions, all against the shared Model. SymbolSearchPreferences also defines value equality
 * over most of its settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using Brevity;

namespace BrevitySearch
{
    public class BrevityBase
    {
        /// <summary>
        /// Stays null when the constructor returns early on an empty or missing data path. Every
        /// other member dereferences it, so searches must not be configured in that case.
        /// </summary>
        public readonly LanguageModel Model;

        
        /// <summary>
        /// Prepares the model in a fixed order: point capabilities at the languages folder, load
        /// the binary, run post-load initialisation, update references, reset symbol languages, set
        /// search labels, purge legacy labels, then assign library styles.
        /// </summary>
        public BrevityBase(string dataPath)
        {
            if (string.IsNullOrEmpty(dataPath) || !File.Exists(dataPath))
            {
                return;
            }

            string directoryName = Path.GetDirectoryName(dataPath);

            if (string.IsNullOrEmpty(directoryName))
            {
                throw new Exception("Returned path from Get Directory Name was NULL...");
            }

            // Language files are expected beside the data file. For D:\data\core.bin the folder is
            // D:\data\Languages and the model is named core.
            var languagesFolderPath = Path.Combine(directoryName, "Languages");

            Model = new LanguageModel(Path.GetFileNameWithoutExtension(dataPath))
            {
                UseStringInterning = true, PartemeLazyIndexing = true
            };

            Model.CultureBoss.SetCapabilities(languagesFolderPath, languagesFolderPath);

            var context = new SerializationContext
            {
                LoadTagDefinitions = true, IncludeTagDefinitions = true, SortPartemes = true
            };

            Model.LoadFromBinary(dataPath, context);

            Model.InitializeAfterLoad();
            Model.UpdateReferences();

            // The cast selects the Language[] overload of SetSymbolLanguages for the null
            // argument.
            Model.CultureBoss.SetSymbolLanguages((Language[])null);

            Model.SymbolBoss.SetAllSearchLabels(true, DictionaryStyleEnum.Default);
            Model.SymbolBoss.PurgeLegacyLabels();

            InitializeLibraryStyles();

            // Interning is enabled only while loading and preparing, and is switched off once
            // styles are assigned.
            Model.UseStringInterning = false;
        }

        /// <summary>
        /// Tests the composite name of each tag of class Library against prefixes in order; tags of
        /// other classes keep their style. The first matching branch wins, so a more specific
        /// prefix must stay ahead of a general one within a group.
        /// </summary>
        private void InitializeLibraryStyles()
        {
            var libraryTagClass = Model.TagBoss.GetTagClass("Library");

            foreach (var tagCore in Model.TagBoss.GetTagCoreList())
            {
                // Example: Library:PCS\Scenes\Photo\Beach becomes Photo, Library:PCS\Scenes\Park
                // becomes Scenes, Library:PCS\Food becomes Classic, Library:Tango\X becomes
                // Persona, and Library:Other becomes Unknown.
                if (tagCore.TagClass == libraryTagClass)
                {
                    if (tagCore.GetCompositeName().StartsWith("Library:PCS"))
                    {
                        if (tagCore.GetCompositeName().StartsWith("Library:PCS\\Adult"))
                        {
                            tagCore.Style = "ThinLine";
                        }
                        else if (tagCore.GetCompositeName().StartsWith("Library:PCS\\Content\\Adult"))
                        {
                            tagCore.Style = "ThinLine";
                        }
                        else if (tagCore.GetCompositeName().StartsWith("Library:PCS\\Sign Language"))
                        {
                            tagCore.Style = "Sign Language";
                        }
                        else if (tagCore.GetCompositeName().StartsWith("Library:PCS\\Visual Impairment"))
                        {
                            tagCore.Style = "Visual Impairment";
                        }
                        else if (tagCore.GetCompositeName().StartsWith("Library:PCS\\Scenes"))
                        {
                            // The Photo subfolder of Scenes is split out first; any other Scenes
                            // tag keeps the broader Scenes style.
                            tagCore.Style =
                                tagCore.GetCompositeName().StartsWith("Library:PCS\\Scenes\\Photo") ? "Photo" : "Scenes";
                        }
                        else
                        {
                            tagCore.Style = "Classic";
                        }
                    }
                    else if (tagCore.GetCompositeName().StartsWith("Library:Tango"))
                    {
                        tagCore.Style = "Persona";
                    }
                    else if (tagCore.GetCompositeName().StartsWith("Library:Special"))
                    {
                        tagCore.Style = "System";
                    }
                    else
                    {
                        tagCore.Style = "Unknown";
                    }
                }
            }
        }

        protected void ConfigureSearchBoss(SearchBoss searchBoss, SymbolSearchPreferences preferences)
        {
            ConfigureLibrary(searchBoss, preferences.LibraryInfo);
            ConfigureExtraLibrarySettings(searchBoss, preferences.ExtraLibraryInfo);
            ConfigureStyles(searchBoss, preferences.StyleInfo);
            ConfigureOrderList(searchBoss, preferences.OrderInfo);

            // Excluding explicit content adds Warning:Explicit as a negated exact tag. If the
            // model has no such tag, nothing is filtered for it. Mature content below follows the
            // same rule.
            if (!preferences.IncludeExplicit)
            {
                TagCore explicitTag = Model.TagBoss.GetTagCore("Warning:Explicit");
                if (explicitTag != null)
                    searchBoss.StaticMediaFilter.AddExactTag(explicitTag).IsNegated = true;
            }

            if (!preferences.IncludeMature)
            {
                TagCore matureTag = Model.TagBoss.GetTagCore("Warning:Mature");
                if (matureTag != null)
                    searchBoss.StaticMediaFilter.AddExactTag(matureTag).IsNegated = true;
            }
        }

        /// <summary>
        /// Splits on '|' and drops empty pieces, so A||B gives [A, B]. Null or empty input still
        /// assigns a new, empty list.
        /// </summary>
        private void ConfigureOrderList(SearchBoss boss, string orderInfo)
        {
            var orderList = new List<string>();

            if (!string.IsNullOrEmpty(orderInfo))
            {
                var orderNames = orderInfo.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                if (orderNames.Length > 0)
                {
                    orderList.AddRange(orderNames);
                }
            }

            boss.TertiaryOrderList = orderList;
        }

        /// <summary>
        /// Each name is prefixed with Library: and looked up; unknown names are skipped and repeats
        /// are dropped. The Where runs lazily inside the loop, so its Contains check sees tags
        /// added by earlier iterations: PCS|PCS yields one tag. Results go to the dynamic filter as
        /// family tags, and empty input adds nothing.
        /// </summary>
        private void ConfigureExtraLibrarySettings(SearchBoss boss, string extraLibraryInfo)
        {
            var extraLibraryTagCoreList = new List<TagCore>();

            if (!string.IsNullOrEmpty(extraLibraryInfo))
            {
                var libraryNames = extraLibraryInfo.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                if (libraryNames.Length > 0)
                {
                    foreach (var libraryTagCore in libraryNames.Select(
                        libraryName => Model.TagBoss.GetTagCore($"Library:{libraryName}"))
                        .Where(libraryTagCore =>  libraryTagCore != null && 
                                                  !extraLibraryTagCoreList.Contains(libraryTagCore)))
                    {
                        extraLibraryTagCoreList.Add(libraryTagCore);
                    }
                }
            }

            if (extraLibraryTagCoreList.Count > 0)
            {
                foreach (var extraLibraryTagCore in extraLibraryTagCoreList)
                {
                    boss.DynamicMediaFilter.AddFamilyTag(extraLibraryTagCore);
                }
            }
        }

        /// <summary>
        /// Passes the split style names to SetStandardSort in their given order. The default
        /// StyleInfo gives eight names, and empty input passes an empty list.
        /// </summary>
        private void ConfigureStyles(SearchBoss boss, string styleInfo)
        {
            var styleList = new List<string>();

            if (!string.IsNullOrEmpty(styleInfo))
            {
                var styleNames = styleInfo.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                if (styleNames.Length > 0)
                {
                    styleList.AddRange(styleNames);
                }
            }
            
            boss.SetStandardSort(styleList);
        }

        /// <summary>
        /// Resolves names the same way as the extra libraries but targets the static filter. With
        /// no valid names the whole Library family is added by name. Otherwise tags with children
        /// become family tags and leaf tags become exact tags. Example: PCS|Bogus|PCS leaves one
        /// PCS tag.
        /// </summary>
        private void ConfigureLibrary(SearchBoss boss, string libraryInfo)
        {
            var libraryTagCoreList = new List<TagCore>();

            if (!string.IsNullOrEmpty(libraryInfo))
            {
                var libraryNames = libraryInfo.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                
                if (libraryNames.Length > 0)
                {
                    foreach (var libraryTagCore in libraryNames.Select(
                        libraryName => Model.TagBoss.GetTagCore($"Library:{libraryName}"))
                        .Where(libraryTagCore => libraryTagCore != null && 
                                                 !libraryTagCoreList.Contains(libraryTagCore)))
                    {
                        libraryTagCoreList.Add(libraryTagCore);
                    }
                }
            }

            if (libraryTagCoreList.Count == 0)
            {
                boss.StaticMediaFilter.AddFamilyTag("Library");
            }
            else
            {
                foreach (var libraryTagCore in libraryTagCoreList)
                {
                    if (libraryTagCore.HasChildren)
                    {
                        boss.StaticMediaFilter.AddFamilyTag(libraryTagCore);
                    }
                    else
                    {
                        boss.StaticMediaFilter.AddExactTag(libraryTagCore);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Equality and hashing cover every property except StyleInfo and OrderInfo, so two instances
    /// differing only in those compare equal. The hash depends on settable properties, so an
    /// instance must not be changed while it is a dictionary key or set member.
    /// </summary>
    [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
    public class SymbolSearchPreferences : IEquatable<SymbolSearchPreferences>
    {
        public string LibraryInfo { get; set; }

        /// <summary>
        /// Defaults to empty, which adds no dynamic library filters.
        /// </summary>
        public string ExtraLibraryInfo { get; set; } = string.Empty;

        /// <summary>
        /// Lists every style InitializeLibraryStyles can assign except Unknown, in the order they
        /// are handed to SetStandardSort.
        /// </summary>
        public string StyleInfo { get; set; } = "ThinLine|Classic|Persona|Scenes|Photo|Visual Impairment|Sign Language|System";

        public string OrderInfo { get; set; }

        public bool IncludeExplicit { get; set; }

        public bool IncludeMature { get; set; }

        public string IsoLanguageName { get; set; }

        public string FormOrder { get; set; }

        public string GenderOrder { get; set; }

        public string SkinOrder { get; set; }

        public string AgeOrder { get; set; }

        public bool Equals(SymbolSearchPreferences other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // Strings are compared ordinally, and two nulls count as equal.
            return string.Equals(LibraryInfo, other.LibraryInfo) &&
                   string.Equals(ExtraLibraryInfo, other.ExtraLibraryInfo) &&
                   IncludeExplicit == other.IncludeExplicit && IncludeMature == other.IncludeMature &&
                   string.Equals(IsoLanguageName, other.IsoLanguageName) && 
                   string.Equals(FormOrder, other.FormOrder) &&
                   string.Equals(GenderOrder, other.GenderOrder) && string.Equals(SkinOrder, other.SkinOrder) &&
                   string.Equals(AgeOrder, other.AgeOrder);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a derived-class instance never equals a base
            // instance here.
            if (obj.GetType() != GetType()) return false;

            return Equals((SymbolSearchPreferences)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 can overflow, and unchecked makes it wrap instead of throwing.
            // Null strings contribute 0.
            unchecked
            {
                var hashCode = LibraryInfo != null ? LibraryInfo.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (ExtraLibraryInfo != null ? ExtraLibraryInfo.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IncludeExplicit.GetHashCode();
                hashCode = (hashCode * 397) ^ IncludeMature.GetHashCode();
                hashCode = (hashCode * 397) ^ (IsoLanguageName != null ? IsoLanguageName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (FormOrder != null ? FormOrder.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (GenderOrder != null ? GenderOrder.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SkinOrder != null ? SkinOrder.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AgeOrder != null ? AgeOrder.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
