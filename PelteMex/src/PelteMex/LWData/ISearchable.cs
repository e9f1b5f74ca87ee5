/*
 * A searchable source. GetMatches fills resultList for a search entry using caller-supplied match,
 * scoring and comparison delegates. GetDirectories lists entries from a start directory,
 * optionally with files and recursion.
 */
namespace PelteMex.LWData;

using System;
using System.Collections.Generic;

public interface ISearchable
{
    TagRefType GetTagRefType();
    object GetRootDirectory();

    void GetMatches(
        List<SearchResult>      resultList,
        SearchEntry             searchEntry,
        IsSearchMatchDelegate   IsSearchMatch,
        ScoreTextDelegate       ScoreText,
        Comparison<SearchResult> CompareResults
        );

    void GetDirectories(
        List<SearchResult>      resultList,
        object                  startDir,
        bool                    getFiles,
        bool                    recurseFiles,
        Comparison<SearchResult> CompareResults
        );
}
