using System;

namespace Brevity {
	/// <summary>
	/// Used to encapsulate the best information available about
	/// target(s) of a search operation.
	/// </summary>
	public class SearchResult
	{
		public Symbol Symbol { get; set; }
        public Sense Sense { get; set; }
        public Lexeme Lexeme { get; set; }
        public Audio Audio { get; set; }
        public Video Video { get; set; }
        public Tag Tag { get; set; }

        public ResultFlagEnum Flags { get; set; }

        // typically match scores, should be absolutely comparable
        // throughout the field
        public int Score1 { get; set; }
        public int Score2 { get; set; }
        public float MatchScore { get; set; } // combination of Score1 and Score2
        public byte Rating { get; set; }

        public SearchSourceEnum SearchSource { get; set; } // what field the string search that returned this result came from

        public ResultOriginEnum ResultOrigin { get; set; } // relation to the target
        /// <summary>
        /// Static state shared across all results; concurrent searches with different targets would
        /// see each other's value.
        /// </summary>
        public static Symbol TargetSymbol { get; set; }

        public string BestString { get; set; } // the best string to reflect this symbol in lists

        // True when the capitalization-mismatch flag is set
        public bool HasCapitalizationMismatch
        {
            // Flags is a bit set, so only the capitalization bit is tested or changed here and
            // other flags are kept.
            get { return (Flags & ResultFlagEnum.CapitalizationMismatch) != 0; }
            set
            {
                if (value) Flags |= ResultFlagEnum.CapitalizationMismatch;
                else Flags &= ~ResultFlagEnum.CapitalizationMismatch;
            }
        }

        // True for <rating> values > 0
        public bool IsMarked
        {
            get { return Rating > 0; }
            // Setting true stores 1 whatever rating was held before, so a rating of 3 becomes 1
            // and any higher rating is lost.
            set { Rating = value ? (byte)1 : (byte)0; }
        }

        // This result, by source, is likely to have late-established
        // match scores.
        public bool UseMatchScore
        {
            get {
                // Only name and content matches get scores late, so MatchScore is meaningful
                // mainly for these origins.
                return
                    ResultOrigin == ResultOriginEnum.NameMatch
                    || ResultOrigin == ResultOriginEnum.ContentMatch;
            }
        }

        /// <summary>
        /// Create a result for a symbol/sense result
        /// </summary>
        public SearchResult(Symbol symbol, Sense sense)
        {
            this.Symbol = symbol;
            this.Sense = sense;
            // A result starts as a name match; callers change ResultOrigin for other relations.
            this.ResultOrigin = ResultOriginEnum.NameMatch;
        }
        /// <summary>
        /// Create a result for a symbol/sense/lexeme result
        /// </summary>
        public SearchResult(Symbol symbol, Sense sense, Lexeme lexeme)
            : this(symbol, sense)
        {
            this.Lexeme = lexeme;
        }
        /// <summary>
        /// Create a result for a symbol/sense/lexeme/audio/video result
        /// </summary>
        public SearchResult(Symbol symbol, Sense sense, Lexeme lexeme, Audio audio, Video video)
            : this(symbol, sense, lexeme)
        {
            this.Audio = audio;
            this.Video = video;
        }
        /// <summary>
        /// Create a result for a tag/tag group result
        /// </summary>
        public SearchResult(Tag tag)
        {
            this.Tag = tag;
            this.ResultOrigin = ResultOriginEnum.NameMatch;
        }

        /// <summary>
        /// Resets the marks on every linked object, including the lexeme's parent parteme, as well
        /// as this result's own rating and flags. It also drops the symbol's best-result link, so a
        /// later pass can choose a new one.
        /// </summary>
        public void Clear()
        {
            if (Sense != null)
                Sense.IsMarked = false;
            if (Symbol != null)
            {
                Symbol.IsMarked = false;
                Symbol.BestResult = null;
            }
            if (Audio != null)
                Audio.IsMarked = false;
            if (Video != null)
                Video.IsMarked = false;
            if (Lexeme != null)
            {
                Lexeme.IsMarked = false;
                if (Lexeme.ParentParteme != null)
                    Lexeme.ParentParteme.IsMarked = false;
            }

            Rating = 0;
            Flags = ResultFlagEnum.NoFlags;
        }

        /// <summary>
        /// Unlike Clear, this only drops the symbol's best-result link and leaves the marks, rating
        /// and flags in place.
        /// </summary>
        public void ClearHelpers()
        {
			if (Symbol != null)
                Symbol.BestResult = null;
        }

        // To be used in TopResult mode, see if this result's symbol
        // matches the target symbol.
        public static bool MatchesSymbol(SearchResult result)
        {
            // Casting both sides to object forces a reference comparison, so any == overload on
            // Symbol is bypassed. TargetSymbol is static, so it is shared by every result and must
            // be set before this is used.
            return (object)result.Symbol == (object)SearchResult.TargetSymbol;
        }

        /// <summary>
        /// Copies references, not the objects behind them, so both results then point to the same
        /// symbol, sense, lexeme and media. Every instance property is copied; the static
        /// TargetSymbol is shared anyway.
        /// </summary>
        public void CopyFrom(SearchResult sourceResult)
        {
            this.Symbol = sourceResult.Symbol;
            this.Sense = sourceResult.Sense;
            this.Lexeme = sourceResult.Lexeme;
            this.Audio = sourceResult.Audio;
            this.Video = sourceResult.Video;
            this.Tag = sourceResult.Tag;
            this.SearchSource = sourceResult.SearchSource;
            this.ResultOrigin = sourceResult.ResultOrigin;
            this.Flags = sourceResult.Flags;
            this.BestString = sourceResult.BestString;
            this.MatchScore = sourceResult.MatchScore;
            this.Score1 = sourceResult.Score1;
            this.Score2 = sourceResult.Score2;
            this.Rating = sourceResult.Rating;
        }

        public override string ToString()
        {
            // Missing objects print as "NA". A MatchScore of 0.5 prints as 0.500, for example
            // "word 0.500 (12 NA NA) Lexeme NameMatch".
            return string.Format(
                "{0} {1:F3} ({2} {3} {4}) {5} {6}",
                BestString,
                MatchScore,
                this.Symbol != null ? this.Symbol.ID.ToString() : "NA",
                this.Sense != null ? this.Sense.ID.ToString() : "NA",
                this.Tag != null ? this.Tag.TagCore.GetCompositeName() : "NA",
                SearchSource.ToString(),
                ResultOrigin.ToString()
                );
        }
    }
}
