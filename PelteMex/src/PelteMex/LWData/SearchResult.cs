/*
 * Holds one search hit: the found object with its kind, origin, score, best-matching display
 * string and ID, plus an optional sense, lexeme and forced symbol. The derived properties store
 * nothing: ResultSymbol casts ResultObject, ResultParteme follows ResultLexeme to its parent, and
 * UsesMatchScore uses the origin to decide whether MatchScore applies. Every constructor ends in
 * the four-argument one, and only the origin overload sets ResultOrigin after that.
 */
namespace PelteMex.LWData
{
	using System;
    using Brevity;
    using PelteMex.LWData;
    using ICSharpCode.SharpZipLib.Zip;

    public class SearchResult
    {
        #region public properties
        public object ResultObject { get; set; }
        public Sense ResultSense { get; set; }
        public Lexeme ResultLexeme { get; set; }
        public SearchResultType ResultType { get; set; }
        public ResultOriginEnum ResultOrigin { get; set; }
        public double MatchScore { get; set; }
        public string BestString { get; set; }      // Displayable string that was the best match (if any) for this result
        public string ID { get; set; }              // Not necessarily unique but often will be. At least it is unique within this result attempt.
        public Symbol ForceSymbol { get; set; }

        public bool UsesMatchScore
        {
            get
            {
                // True only for the NameMatch and ContentMatch origins.
                if (ResultOrigin == ResultOriginEnum.NameMatch || ResultOrigin == ResultOriginEnum.ContentMatch)
                    return true;
                return false;
            }
        }

        public Symbol ResultSymbol
        {
            get
            {
                // Null when ResultObject is null or is not a Symbol, because of the as cast.
                return this.ResultObject as Symbol;
            }
        }

        public Parteme ResultParteme
        {
            get
            {
                if (this.ResultLexeme != null)
                    return this.ResultLexeme.ParentParteme;
                return null;
            }
        }
        #endregion public properties





        #region constructors
        /// <summary>
        /// Chains with a null BestString and ID, so ResultOrigin stays at the enum's default value.
        /// </summary>
        public SearchResult(Object resultObject, SearchResultType resultType) : this(resultObject, resultType, null, null)
        {
        }

        public SearchResult(Object resultObject, SearchResultType resultType, ResultOriginEnum resultOrigin)
            : this(resultObject, resultType)
        {
            this.ResultOrigin = resultOrigin;
        }

        public SearchResult(Object resultObject, SearchResultType resultType, string bestString) : this(resultObject, resultType, bestString, null)
        {
        }

        public SearchResult(Object resultObject, SearchResultType resultType, string bestString, string id)
        {
            this.ResultObject = resultObject;
            this.ResultType = resultType;
            this.BestString = bestString;
            this.ID = id;
        }
        #endregion constructors





        #region public methods
        // Case sensitive test.
        public bool MatchesBestString(SearchResult searchResult)
        {
            // Ordinal, case-sensitive comparison: two null BestStrings count as a match, and a
            // null never matches a non-null string.
            if (String.CompareOrdinal(searchResult.BestString, this.BestString) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// The assignments copy references, so ResultObject and ForceSymbol end up shared with the
        /// source rather than cloned.
        /// </summary>
        public void CopyFrom(SearchResult sourceResult)
        {
            this.ID = sourceResult.ID;
            this.MatchScore = sourceResult.MatchScore;
            this.ResultObject = sourceResult.ResultObject;
            this.ResultOrigin = sourceResult.ResultOrigin;
            this.ResultType = sourceResult.ResultType;
            this.BestString = sourceResult.BestString;
            this.ForceSymbol = sourceResult.ForceSymbol;
        }
        #endregion public methods
    }
}
