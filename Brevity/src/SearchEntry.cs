using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Brevity {
    public class SearchEntry
    {
        /// <summary>
        /// When SearchRegex is set, LiteralSearchTerm holds the plain text used for highlighting;
        /// SearchRegex stays null for plain-string searches.
        /// </summary>
        public string SearchTerm { get; set; }
            // the original search term(s)
        public string LiteralSearchTerm { get; set; }
            // if search term is a regex, this is the literal version, for use in some highlighting/feedback
        public Regex SearchRegex { get; set; }
            // will be null if it's a plain-string search
        public SearchTypeEnum SearchType { get; set; }
            // search a grammar term, or conlang term
        public SearchSourceEnum SearchSource { get; set; }
            // lexeme, or sense
        public PartOfSpeech TargetPOS { get; set; }
            // target part of speech to search for
        public Parteme TargetParteme { get; set; }
            // target part system to search for
        public List<int> SearchIDList { get; set; }
            // if not null, results must be within this ID list
        public bool ChangedCapitalization { get; set; }

        // if this search potentially includes tokens, and tokens include
        // phonologies, should we compare to phonologies?
        public bool UsePhonology { get; set; }

        /// <summary>
        /// Convenience form for a search with no ID limit and no capitalization change.
        /// </summary>
        public SearchEntry(
            string searchTerm,
            SearchTypeEnum searchType,
            SearchSourceEnum searchSource)
            : this(
                searchTerm,
                searchType,
                searchSource,
                null,
                false) { }

        /// <summary>
        /// A null searchIDList means no ID restriction, which is what the shorter constructor
        /// passes along with changedCapitalization false.
        /// </summary>
        public SearchEntry(
            string searchTerm,
            SearchTypeEnum searchType,
            SearchSourceEnum searchSource,
            List<int> searchIDList,
            bool changedCapitalization)
        {
            this.SearchTerm = searchTerm;
            this.SearchType = searchType;
            this.SearchSource = searchSource;
            this.SearchIDList = searchIDList;
            this.ChangedCapitalization = changedCapitalization;

            // Every search starts unrestricted by part of speech and without phonology comparison;
            // callers narrow these after construction if needed.
            TargetPOS = PartOfSpeech.All;
            UsePhonology = false;
        }
    }
}
