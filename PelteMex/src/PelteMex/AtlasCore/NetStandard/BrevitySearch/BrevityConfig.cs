/*
 * Builds Brevity symbol-search preferences from the LanguageBoss settings and applies them to a
 * SearchBoss.
 */
namespace PelteMex.AtlasCore.NetStandard.BrevitySearch
{
    using System.Linq;
    using global::BrevitySearch;
    using Brevity;
    using PelteMex.Core;
    using PelteMex.LWData;

    /// <summary>
    /// Utility object that handles configuring the Brevity libraries
    /// </summary>
    public class BrevityConfig : BrevityBase
    {
        public BrevityConfig(string dataPath) : base(dataPath)
        {
        }

        /// <summary>
        /// Generate symbol search preferences from the LanguageBoss
        /// </summary>
        public static SymbolSearchPreferences BuildPreferencesFromAtlas(PelteMex.LWData.LanguageBoss languageBoss)
        {
            var enabledLibraries = languageBoss.GetLibrarySettings();
            var allLibraries = languageBoss.SymbolDataManagers
                .SelectMany(l => l.CompositeNameList)
                .ToList();
            // A library is kept unless its composite name maps to false in the settings. For
            // example, settings {Library:A=false} over the names Library:A and Library:B keep only
            // Library:B, which is sent as B below.
            var libraryList = allLibraries.Where(l => !enabledLibraries.ContainsKey(l) || enabledLibraries[l]);

            // IncludeExplicit is true for HideExplicit or HideWords, and IncludeMature only for
            // HideWords; the other lists are joined with pipes.
            return new SymbolSearchPreferences
            {
                // Only supply the library name not the whole composite here.
                LibraryInfo = string.Join("|", libraryList.Select(r=>r.Replace("Library:", ""))),
                StyleInfo = string.Join("|", languageBoss.GetFamilyList(true)),
                IncludeExplicit = languageBoss.MaturityFilter == MaturityFilterEnum.HideExplicit ||  languageBoss.MaturityFilter == MaturityFilterEnum.HideWords,
                IncludeMature = languageBoss.MaturityFilter == MaturityFilterEnum.HideWords,
                OrderInfo = string.Join("|", languageBoss.LocalSearchBoss.TertiaryOrderList)
            };
        }
        
        public void SetPreferences(SearchBoss searchBoss, SymbolSearchPreferences symbolSearchPreferences)
        {
            ConfigureSearchBoss(searchBoss, symbolSearchPreferences);

            // Static token filtering runs only after the preferences have been configured on the
            // search boss.
            searchBoss.FilterTokensStatically();
        }
    }
}
