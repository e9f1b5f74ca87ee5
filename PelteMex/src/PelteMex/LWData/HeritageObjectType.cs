/*
 * Heritage object type codes, plus a language-model service for symbol lookup.
 */
namespace PelteMex.LWData;

using System.Collections.Generic;
using PelteMex.Atom.Render;
using ProjectSys;

public enum HeritageObjectType
{
    /// <summary>
    /// Codes are explicit: Unknown is 2000 and the rest run from 2030 to 2033.
    /// </summary>
    Unknown         = 2000,
    Recording       = 2030,
    RecordingCluster= 2031,
    Lemma           = 2032,
    LemmaCluster    = 2033,
}

/// <summary>
/// Finds symbol references for words through a media cache manager. It also returns library symbol
/// images by id and index or as a whole array, and tells whether a symbol record exists.
/// </summary>
public interface ILanguageModelDelegate
{
    List<SymbolReference> GetSymbolRefListForSymbolate(string word, SymbolReference additionalSymbolRef, MpsMediaCacheManager mediaCacheManager);
    SymbolReference GetBestSymbolRef(string word, MpsMediaCacheManager mediaCacheManager);
    SymbolReference GetBestSymbolRef(string word, SymbolateWordType wordsToSymbolate, List<string> wordList, MpsMediaCacheManager mediaCacheManager);
    IImage GetImage(string librarySymbolId, int index);
    IImage[] GetImages(string librarySymbolId);
    bool HasSymbolRecord(string librarySymbolId);
}
