/*
 * Searches a language model's symbols, senses, partemes, lexemes, audio and video for a typed term
 * and collects one scored SearchResult per token in ResultList. PrepareSearchParameters and
 * TweakSearchType normalize the term: they lowercase it, strip quotes and turn wildcard,
 * expression, alphacard and "#"/"@" ID syntax into a search type with an optional regex.
 * DoTokenSearch splits the literal term into SearchEntry items, including root and inflection
 * entries. For each entry it loads the Current* properties and sends tokens through a Search*For*
 * method, which checks the static, dynamic and secondary MediaFilter, scores labels with
 * ScoreLabel and hands the match to AddResult. AddResult merges repeats of a token using IsMarked
 * flags on the tokens, or per-type ID dictionaries when IsMultiThreaded is set, and
 * DynamicMediaSorter then scores and sorts the list. SearchLanguage is read without null checks,
 * so SetSearchLanguage must run before any search.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Brevity
{
	/// <summary>
	/// The Search* methods take the token but read the term, type, regex, target part of speech and
	/// language settings from the Current* and language properties. Those properties must therefore
	/// be loaded, by PrepareSearchParameters or PrepareSearchSettings, before any of these methods
	/// is called.
	/// </summary>
	public class SearchBoss
	{
		#region Class Variables
		/// <summary>
		/// Results of the latest search or browse. ClearResults empties it at the start of
		/// DoTokenSearch and DoTokenBrowse, while DoTagSearch only appends to it.
		/// </summary>
		public List<SearchResult> ResultList { get; set;}
		/// <summary>
		/// Checked by FilterTokensStatically, which stores its verdict in each token's IsViable,
		/// and rechecked directly by the *PassesFilters methods when IsMultiThreaded is set.
		/// </summary>
		public MediaFilter StaticMediaFilter { get; set;}
		/// <summary>
		/// Per-search filter: PrepareSearchSettings loads ID lists into it, and DoTokenBrowse adds
		/// a temporary tag rule to it.
		/// </summary>
		public MediaFilter DynamicMediaFilter { get; set;}
		/// <summary>
		/// Checked after the dynamic filter, and only when it is non-null.
		/// </summary>
		public MediaFilter SecondaryMediaFilter { get; set;}
		/// <summary>
		/// Besides sorting, AddResult uses its CompareResults to decide whether a later match of
		/// the same token replaces the stored one.
		/// </summary>
		public MediaSorter DynamicMediaSorter { get; set;}
		public LanguageModel ParentModel { get; set;}
		/// <summary>
		/// Lemma store of the search language; starts as the default language's and is replaced by
		/// SetLanguages. When it is null, lemma-based searches get an empty parteme list, and the
		/// parteme and lexeme steps of ClearAll and FilterTokensStatically are skipped.
		/// </summary>
		public LemmaBoss SearchLemmaBoss { get; private set; }
		public Language SearchLanguage { get; private set; }
		public Language Line1Language { get; private set;}
		public Language Line2Language { get; private set;}
		public Language PrimaryLanguage { get; private set;}
		public Language DefaultLanguage { get; set;}
		/// <summary>
		/// Normalized term that the scoring compares against: lowercased when UseLowercaseSearch
		/// applies, with quotes and wildcard markers stripped. An empty term makes the Search*
		/// methods accept every token that passes the filters, and ID-list searches may blank it.
		/// </summary>
		public string CurrentSearchTerm { get; set;}
		public SearchTypeEnum CurrentSearchType { get; set;}
		public SearchSourceEnum CurrentSearchSource { get; set;}
		/// <summary>
		/// Only set for wildcard, alphacard and expression types. ScoreLabel throws if one of those
		/// types arrives without it.
		/// </summary>
		public System.Text.RegularExpressions.Regex CurrentSearchRegex { get; set;}
		public PartOfSpeech CurrentTargetPOS { get; set;}
		public bool CurrentUsePhonologySearch { get; set;}
		/// <summary>
		/// IDs parsed from "#" or "@" syntax; PrepareSearchSettings passes them to the dynamic
		/// filter for the target token type.
		/// </summary>
		public List<int> CurrentSearchIDList { get; set; }
		/// <summary>
		/// The term as typed, before lowercasing. Root lookups, rhyme checks and "%" alphacards use
		/// it so that letter case is kept.
		/// </summary>
		public string CurrentRawSearchTerm { get; set; }
		public SearchTypeEnum CurrentRawSearchType { get; set; }
		/// <summary>
		/// True when lowercasing changed the typed term. For example "Paris" becomes "paris" and
		/// sets it, while "paris" leaves it false. The capitalization-mismatch logic compares it
		/// with the token's own capitals.
		/// </summary>
		public bool CurrentChangedCapitalization { get; set; }
		/// <summary>
		/// The whole user input, which may hold several terms separated by "|"; SplitSearch breaks
		/// it into entries.
		/// </summary>
		public string LiteralSearchTerm { get; set; }
		public SearchTypeEnum LiteralSearchType { get; set; }
		public bool UseAffixSearch { get; set; }
		public bool UsePhonologySearch { get; set; }
		/// <summary>
		/// When false, the phonology scoring skips pronunciations that carry an inflection type.
		/// </summary>
		public bool IncludeInflectedPhonologies { get; set; }
		/// <summary>
		/// When set, a pronunciation counts toward a phonology score only if IsPerfectRhyme accepts
		/// it against the raw term.
		/// </summary>
		public Phonology RhymePhonology { get; set; }
		/// <summary>
		/// Tag paths that SetStandardSort appends as exact-tag sort rules after the library rules.
		/// </summary>
		public List<string> TertiaryOrderList { get; set; }
		/// <summary>
		/// Switches the per-search bookkeeping from IsMarked and BestResult on the model's tokens
		/// to this instance's ID dictionaries. In this mode FilterTokensStatically does nothing,
		/// and the audio, video, parteme and lexeme filter checks call the static filter
		/// themselves.
		/// </summary>
		public bool IsMultiThreaded;
		/// <summary>
		/// Adds .001 to a score of 4 or more when the letter case of label and query agree. An
		/// exact match then scores 5.001 and ranks above a case-mismatched 5.
		/// </summary>
		public bool UseCapitalizationTweaking { get; set; }
		public bool UseSymbolatePreferences { get; set; }
		/// <summary>
		/// One-shot request: the next single-threaded ClearResults runs ClearAll instead of
		/// clearing per result, then resets this flag.
		/// </summary>
		public bool ForceGlobalClear { get; set; }
		/// <summary>
		/// These five dictionaries exist only when IsMultiThreaded is set and stay null otherwise.
		/// AddResult and SearchSenseForSense key them by token ID to find an earlier result for the
		/// same token.
		/// </summary>
		public Dictionary<int, SearchResult> SymbolToResultDictionary { get; set; }
		public Dictionary<int, SearchResult> PartemeToResultDictionary { get; set; }
		public Dictionary<int, SearchResult> SenseToResultDictionary { get; set; }
		public Dictionary<int, SearchResult> AudioToResultDictionary { get; set; }
		public Dictionary<int, SearchResult> VideoToResultDictionary { get; set; }
		/// <summary>
		/// Pads wildcard terms with "*" according to the search type, so that anchored wildcard
		/// regexes still match inside a label.
		/// </summary>
		public bool UseRubiconExtensions { get; set; }
		public bool HasLiteralSearchTerm
		{
			get
			{
				if (LiteralSearchTerm != null && LiteralSearchTerm.Length > 0) return true;
				return false;
			}
		}

		/// <summary>
		/// Lets the plain label and word search types be turned into wildcard, alphacard or
		/// expression types by the syntax handled in TweakSearchType.
		/// </summary>
		public bool AllowWildcardsAlways = true;
		/// <summary>
		/// Lowercases typed terms and lowercases labels before comparing them. Capitalization
		/// mismatches are then tracked separately instead of failing the match.
		/// </summary>
		public bool UseLowercaseSearch = true;
		#endregion

		#region Creation and Destruction
		/// <summary>
		/// Leaves SearchLanguage, Line1Language and PrimaryLanguage null, so SetSearchLanguage must
		/// follow before searching. The sorter's first rule orders by the ID of the given token
		/// type and its second is Alphabetic.
		/// </summary>
		public SearchBoss(LanguageModel model
			, TokenTypeEnum tokenType
			, Language defaultLanguage
			, bool isMultiThreaded)
		{
			ParentModel = model;
			DefaultLanguage = defaultLanguage;
			SearchLemmaBoss = defaultLanguage.LemmaBoss;
			IsMultiThreaded = isMultiThreaded;
			UseAffixSearch = true;
			UseCapitalizationTweaking = true;
			ResultList = new List<SearchResult>(200);
			CurrentSearchTerm = "";
			CurrentSearchType = SearchTypeEnum.LabelAnywhere;
			CurrentSearchSource = SearchSourceEnum.Raw;

			StaticMediaFilter = new MediaFilter(model);
			DynamicMediaFilter = new MediaFilter(model);
			SecondaryMediaFilter = new MediaFilter(model);

			DynamicMediaSorter = new MediaSorter(model);
			//Sort Rule List will be changed later
			if (tokenType == TokenTypeEnum.Symbol)
				DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolID);
			else if (tokenType == TokenTypeEnum.Sense)
				DynamicMediaSorter.AddSortType(SortTypeEnum.SenseID);
			else if (tokenType == TokenTypeEnum.Parteme)
				DynamicMediaSorter.AddSortType(SortTypeEnum.PartemeID);
			else if (tokenType == TokenTypeEnum.Lexeme)
				DynamicMediaSorter.AddSortType(SortTypeEnum.LexemeID);
			else if (tokenType == TokenTypeEnum.Audio)
				DynamicMediaSorter.AddSortType(SortTypeEnum.AudioID);
			else if (tokenType == TokenTypeEnum.Video)
				DynamicMediaSorter.AddSortType(SortTypeEnum.VideoID);
			DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);

			// The lookup dictionaries are only needed in multi-threaded mode; single-threaded mode
			// marks the tokens themselves.
			if (IsMultiThreaded)
			{
				SymbolToResultDictionary = new Dictionary<int, SearchResult>();
				PartemeToResultDictionary = new Dictionary<int, SearchResult>();
				SenseToResultDictionary = new Dictionary<int, SearchResult>();
				AudioToResultDictionary = new Dictionary<int, SearchResult>();
				VideoToResultDictionary = new Dictionary<int, SearchResult>();
			}
		}
		#endregion

		#region Control
		//Applies the static filter to all tokens before searching
		public void Prepare()
		{
			FilterTokensStatically();
		}
		/// <summary>
		/// Clears the ResultList at all levels.
		/// </summary>
		public void ClearResults()
		{
			// In multi-threaded mode nothing was marked on the tokens, so fresh dictionaries are
			// enough to forget the previous search.
			if (IsMultiThreaded)
			{
				SymbolToResultDictionary = new Dictionary<int, SearchResult>();
				PartemeToResultDictionary = new Dictionary<int, SearchResult>();
				SenseToResultDictionary = new Dictionary<int, SearchResult>();
				AudioToResultDictionary = new Dictionary<int, SearchResult>();
				VideoToResultDictionary = new Dictionary<int, SearchResult>();
			}
			else if (ForceGlobalClear)
			{
				// ClearAll resets marks on every token in the model, including tokens that have no
				// entry in ResultList.
				ClearAll();
				ForceGlobalClear = false;
			}
			else
			{
				foreach (SearchResult result in ResultList) result.Clear();
			}

			// The list is emptied in every mode, and only after the loop above has used the old
			// results.
			ResultList.Clear();
		}
		public void ClearResultHelpers()
		{
			// In multi-threaded mode this does nothing.
			if (IsMultiThreaded) return;
			foreach (SearchResult result in ResultList)
				result.ClearHelpers();
		}
		public void ClearAll()
		{
			// ClearResults in multi-threaded mode never calls ClearAll, so this delegation cannot
			// recurse.
			if (IsMultiThreaded)
			{
				ClearResults();
				return;
			}

			foreach (Sense sense in ParentModel.SenseBoss)
			{
				sense.IsMarked = false;
			}
			foreach (Symbol symbol in ParentModel.SymbolBoss)
			{
				symbol.IsMarked = false;
				// Clearing BestResult stops AddResult from merging a new match into a result left
				// over from an earlier search.
				symbol.BestResult = null;
			}
			foreach (Audio audio in ParentModel.AudioBoss)
				audio.IsMarked = false;
			foreach (Video video in ParentModel.VideoBoss)
				video.IsMarked = false;
			// Partemes are reset through their lexemes' ParentParteme; there is no separate loop
			// over partemes.
			if (SearchLemmaBoss != null)
			{
				foreach (Lexeme lexeme in SearchLemmaBoss.LexemeList)
				{
					lexeme.IsMarked = false;
					lexeme.ParentParteme.IsMarked = false;
				}
			}
		}
		/// <summary>
		/// Stores the static filter's verdict in IsViable so single-threaded searches need not
		/// rerun it. The order matters: senses must be settled before the second symbol pass reads
		/// them, and inactive tokens are never viable.
		/// </summary>
		public void FilterTokensStatically()
		{
			if (IsMultiThreaded) return;

			foreach (Symbol symbol in ParentModel.SymbolBoss.SymbolList)
			{
				if (!symbol.IsActive)
					symbol.IsViable = false;
				else
					symbol.IsViable = StaticMediaFilter.PassesSymbolFilter(symbol);
			}
			foreach (Audio audio in ParentModel.AudioBoss.AudioList)
			{
				if (!audio.IsActive)
					audio.IsViable = false;
				else
					audio.IsViable = StaticMediaFilter.PassesAudioFilter(audio);
			}
			foreach (Video video in ParentModel.VideoBoss.VideoList)
			{
				if (!video.IsActive)
					video.IsViable = false;
				else
					video.IsViable = StaticMediaFilter.PassesVideoFilter(video);
			}
			foreach (Sense sense in ParentModel.SenseBoss.SenseList)
			{   //Changing the sense truly impacts the symbols
				sense.IsViable = false;
				if (sense.IsActive && StaticMediaFilter.PassesSenseFilter(sense))
					sense.IsViable = true;
			}

			// A viable symbol that has senses stays viable only if at least one of its senses is
			// viable. For example, senses A (not viable) and B (viable) keep the symbol viable. A
			// symbol with zero senses keeps its first-pass value.
			foreach (Symbol symbol in ParentModel.SymbolBoss.SymbolList)
			{
				if (symbol.IsViable && symbol.SenseCount != 0)
				{
					symbol.IsViable = false;
					foreach (Sense sense in symbol.Senses)
					{
						if (sense.IsViable)
						{
							symbol.IsViable = true;
							break;
						}
					}
				}
			}
			if (SearchLemmaBoss != null)
			{
				foreach (Parteme parteme in SearchLemmaBoss.PartemeList)
				{
					parteme.IsViable = false;
					if (parteme.IsActive && StaticMediaFilter.PassesPartemeFilter(parteme))
						parteme.IsViable = true;
				}
				foreach (Lexeme lexeme in SearchLemmaBoss.LexemeList)
				{
					lexeme.IsViable = false;
					if (lexeme.IsActive && StaticMediaFilter.PassesLexemeFilter(lexeme))
						lexeme.IsViable = true;
				}
			}
		}

		/// <summary>
		/// Accepts a symbol only if it is active and passes the static, dynamic and secondary
		/// filters in that order; the first failure returns false. Each call first rewrites the
		/// negation flags of the static symbol filters.
		/// </summary>
		public bool SymbolPassesFilters(Symbol symbol)
		{
			// FailAllSymbols rejects every symbol before any filter is evaluated.
			if (!symbol.IsActive || StaticMediaFilter.FailAllSymbols) return false;

			foreach (Filter filter in StaticMediaFilter.SymbolFilterList)
			{
				// Library filters are evaluated un-negated; every other filter is negated, with
				// all of its rules set un-negated.
				if (filter.TagType == TagTypeEnum.Library)
					filter.IsNegated = false;
				else
				{
					filter.IsNegated = true;
					foreach (FilterRule rule in filter.FilterRuleList)
						rule.IsNegated = false;
				}
			}

			if (!StaticMediaFilter.PassesSymbolFilter(symbol)) return false;
			if (!DynamicMediaFilter.PassesSymbolFilter(symbol)) return false;
			if (SecondaryMediaFilter != null
				&& !SecondaryMediaFilter.PassesSymbolFilter(symbol)) return false;
			return true;
		}

		/// <summary>
		/// Accepts a sense only if it is searchable and passes the three filters. Before the check
		/// it sets every static symbol filter to negated, Library filters included, which differs
		/// from SymbolPassesFilters. Whichever of the two runs last leaves its settings on the
		/// filters.
		/// </summary>
		public bool SensePassesFilters(Sense sense)
		{
			if (!sense.IsSearchable) return false;

			foreach (Filter filter in StaticMediaFilter.SymbolFilterList)
			{
				filter.IsNegated = true;
				foreach (FilterRule rule in filter.FilterRuleList)
					rule.IsNegated = false;
			}

			if (!StaticMediaFilter.PassesSenseFilter(sense)) return false;
			if (!DynamicMediaFilter.PassesSenseFilter(sense)) return false;
			if (SecondaryMediaFilter != null
				&& !SecondaryMediaFilter.PassesSenseFilter(sense)) return false;
			return true;
		}
		public bool AudioPassesFilters(Audio audio)
		{
			if (!audio.IsSearchable) return false;
			// In single-threaded mode the static filter is not run here; its result is only
			// recorded in IsViable by FilterTokensStatically.
			if (IsMultiThreaded && !StaticMediaFilter.PassesAudioFilter(audio)) return false;
			if (!DynamicMediaFilter.PassesAudioFilter(audio)) return false;
			if (SecondaryMediaFilter != null
				&& !SecondaryMediaFilter.PassesAudioFilter(audio)) return false;
			return true;
		}
		public bool VideoPassesFilters(Video video)
		{
			if (!video.IsSearchable) return false;
			if (IsMultiThreaded && !StaticMediaFilter.PassesVideoFilter(video)) return false;
			if (!DynamicMediaFilter.PassesVideoFilter(video)) return false;
			if (SecondaryMediaFilter != null
				&& !SecondaryMediaFilter.PassesVideoFilter(video)) return false;
			return true;
		}
		public bool PartemePassesFilters(Parteme parteme)
		{
			if (!parteme.IsSearchable) return false;
			if (IsMultiThreaded && !StaticMediaFilter.PassesPartemeFilter(parteme)) return false;
			if (!DynamicMediaFilter.PassesPartemeFilter(parteme)) return false;
			if (SecondaryMediaFilter != null
				&& !SecondaryMediaFilter.PassesPartemeFilter(parteme)) return false;
			// CurrentTargetPOS is PartOfSpeech.All for raw entries and the root parteme's part of
			// speech for root entries. Root entries therefore only reach partemes of the matching
			// part of speech.
			if (!parteme.MatchesPOS(CurrentTargetPOS)) return false;
			return true;
		}
		public bool LexemePassesFilters(Lexeme lexeme)
		{
			if (!lexeme.IsSearchable) return false;
			if (IsMultiThreaded && !StaticMediaFilter.PassesLexemeFilter(lexeme)) return false;
			if (!DynamicMediaFilter.PassesLexemeFilter(lexeme)) return false;
			if (SecondaryMediaFilter != null
				&& !SecondaryMediaFilter.PassesLexemeFilter(lexeme)) return false;
			return true;
		}
		/// <summary>
		/// Unlike the Search* methods, which accept a score of 0 or more, this requires a score
		/// strictly above 0. The label is lowercased to match the lowercased term.
		/// </summary>
		public bool SymbolPassesSearch(Symbol symbol)
		{
			if (!SymbolPassesFilters(symbol)) return false;

			if (CurrentSearchTerm.Length == 0) return true;

			if (ScoreLabel(symbol.SafetyLabel.ToLower(), CurrentSearchTerm
				, CurrentSearchType, CurrentSearchRegex) <= 0) return false;

			return true;
		}
		/// <summary>
		/// Keeps the best score over the symbol's search labels in SearchLanguage. An empty term
		/// gives 1, or 5 for an ID list. Returns true whenever the filters pass, even when no
		/// result is added because the best score stayed negative.
		/// </summary>
		public bool SearchSymbolForSymbol(Symbol symbol)
		{
			if (!SymbolPassesFilters(symbol)) return false;
			float bestScore = 1;
			string bestLabel = null;
			bool hasCapitalizationMismatch = false;
			if (CurrentSearchTerm.Length > 0)
			{
				// A symbol with no labels in the search language cannot match a typed term.
				if (!symbol.HasSearchLabels(SearchLanguage)) return false;
				bestScore = -1;
				foreach (string label in symbol.GetSearchLabels(SearchLanguage))
				{
					bool checkCap = false;
					string lookLabel = label;
					// Labels are lowercased only for symbols with a capital, and only when the
					// symbol store does not already keep search labels in lowercase.
					if (symbol.HasSearchCapital(SearchLanguage) && !ParentModel.SymbolBoss.AreSearchLabelsLowercase)
						lookLabel = label.ToLower();

					float score = ScoreLabel(lookLabel, CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
					// For strong matches (4 or more) the case of label and query is compared.
					// Query "paris" against label "Paris" flags a mismatch. Query "Paris" against
					// "Paris" earns the .001 bonus when tweaking is on. A lowercase label typed
					// with capitals also flags a mismatch.
					if (UseLowercaseSearch)
					{
						if (score >= 4)
						{
							if (symbol.HasSearchCapital(SearchLanguage)
								&& String.CompareOrdinal(label, lookLabel) != 0)
							{
								if (!CurrentChangedCapitalization)
								{
									checkCap = true;
								}
								else if (UseCapitalizationTweaking)
								{
									score += .001f;
								}
							}
							else if (CurrentChangedCapitalization)
							{
								checkCap = true;
							}
							else if (UseCapitalizationTweaking)
							{
								score += .001f;
							}
						}
						else
						{
							// Weaker matches get no bonus; a mismatch is flagged only from the
							// symbol's capitals against whether the typed term had capitals.
							if (symbol.HasSearchCapital(SearchLanguage))
							{
								if (!CurrentChangedCapitalization)
									checkCap = true;
							}
							else if (CurrentChangedCapitalization) checkCap = true;
						}
					}

					if (score > bestScore)
					{
						if (SearchLanguage == Line1Language)
							bestLabel = label;
						else if (Line1Language != null)
							bestLabel = symbol.GetBestLabel(Line1Language);
						else bestLabel = "";
						bestScore = score;
						hasCapitalizationMismatch = checkCap;
					}
				}
			}
			else if (CurrentSearchType == SearchTypeEnum.IDList)
			{
				if (Line1Language != null)
					bestLabel = symbol.GetBestLabel(Line1Language);
				else bestLabel = "";
				bestScore = 5;
			}
			else
			{
				if (Line1Language != null)
					bestLabel = symbol.GetBestLabel(Line1Language);
				else bestLabel = "";
			}
			// A negative best score means no label matched, so nothing is added. A line-2 label is
			// appended after CRLF, giving for example "dog\r\nchien".
			if (bestScore >= 0)
			{
				if (Line2Language != null)
				{
					string label = symbol.GetBestLabel(Line2Language);
					if (!String.IsNullOrEmpty(label))
					{
						bestLabel = String.Format("{0}\r\n{1}"
							, bestLabel, label);
					}
				}
				AddSymbolResult(symbol, null, null, bestScore
					, bestLabel, hasCapitalizationMismatch);
			}
			return true;
		}

		/// <summary>
		/// Scores the parteme once, by pronunciation or by its label. It then expands each filtered
		/// lexeme's sense to linked senses and adds every filtered symbol of those senses. A symbol
		/// reached through several senses is merged by AddResult.
		/// </summary>
		public bool SearchPartemeForSymbols(Parteme parteme, bool useLower)
		{
			if (!parteme.HasSenses) return false;
			if (!PartemePassesFilters(parteme)) return false;
			float bestScore = 1;
			bool hasCapitalizationMismatch = false;
			// A phonology search replaces label scoring entirely, and partemes without phonologies
			// cannot match.
			if (CurrentUsePhonologySearch)
			{
				if (!parteme.HasPhonologies) return false;
				bestScore = GetPartemePhonologyScore(parteme);
			}
			else if (CurrentSearchTerm.Length > 0)
			{
				// With useLower, a parteme with a capital is compared in lowercase to match the
				// lowercased term; otherwise its label is compared as stored.
				if (useLower && parteme.HasCapital)
				{
					bestScore = ScoreLabel(parteme.SafetyLabel.ToLower(), CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				else
				{
					bestScore = ScoreLabel(parteme.SafetyLabel, CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				// Same case rules as in SearchSymbolForSymbol: for a score of 4 or more a case
				// disagreement flags a mismatch and an agreement earns the .001 bonus.
				if (useLower && bestScore >= 4)
				{
					if (parteme.HasCapital)
					{
						if (!CurrentChangedCapitalization)
							hasCapitalizationMismatch = true;
						else if (UseCapitalizationTweaking)
							bestScore += .001f;
					}
					else if (CurrentChangedCapitalization)
					{
						hasCapitalizationMismatch = true;
					}
					else if (UseCapitalizationTweaking)
					{
						bestScore += .001f;
					}
				}
			}

			if (bestScore < 0) return false;

			foreach (Lexeme lexeme in parteme.Lexemes)
			{
				if (lexeme.Sense != null && LexemePassesFilters(lexeme))
				{
					// A heteronym's lexemes can have different pronunciations, so each lexeme is
					// rescored against its own phonologies. A lexeme with none matching is
					// skipped.
					if (CurrentUsePhonologySearch && parteme.IsHeteronym)
					{
						bestScore = GetLexemePhonologyScore(parteme, lexeme);
						if (bestScore < 0) continue;
					}
					Sense sense = lexeme.Sense;
					//In case the line languages differ from the search language
					List<Sense> senseList = new List<Sense>();
					senseList.Add(sense);
					foreach (Tag tag in sense.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
					{
						if (tag.TagRelation == TagRelationEnum.HasSymbol)
						{
							Sense defaultImageSense = ParentModel.GetSense(tag.LinkID);
							if (defaultImageSense != null)
							{
								senseList.Add(defaultImageSense);
							}
						}
						if (tag.TagRelation == TagRelationEnum.HasMasculine
							|| tag.TagRelation == TagRelationEnum.HasFeminine)
						{
							Sense defaultImageSense = ParentModel.GetSense(tag.LinkID);
							// Counterparts that have their own lexemes in the search language are
							// left out here.
							if (defaultImageSense != null
								&& defaultImageSense.GetLexemeCount(SearchLanguage) == 0)
							{
								senseList.Add(defaultImageSense);
								foreach (Tag tag2 in defaultImageSense
									.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
								{
									if (tag2.TagRelation == TagRelationEnum.HasSymbol)
									{
										Sense moreDefaultImageSense = ParentModel.GetSense(tag2.LinkID);
										if (moreDefaultImageSense != null)
										{
											senseList.Add(moreDefaultImageSense);
										}
									}
								}
							}
						}
						else if (tag.TagRelation == TagRelationEnum.MasculineOf
							|| tag.TagRelation == TagRelationEnum.FeminineOf)
						{
							Sense pairSense = ParentModel.GetSense(tag.LinkID);
							if (pairSense != null) senseList.Add(pairSense);
						}
					}
					foreach (Sense pairSense in senseList)
					{
						// Senses without symbols, or failing the filters, contribute nothing.
						if (pairSense.SymbolCount > 0 && SensePassesFilters(pairSense))
						{
							foreach (Symbol symbol in pairSense.Symbols)
							{
								if (SymbolPassesFilters(symbol))
								{
									string bestLabel = parteme.SafetyLabel;
									if (Line1Language != SearchLanguage)
									{
										if (Line1Language == null)
										{
											bestLabel = "";
										}
										else
										{
											bestLabel = symbol.GetBestLabel(pairSense, Line1Language, false);
											if (bestLabel == null) bestLabel = "";
										}
									}
									if (Line2Language != null)
									{
										string label = symbol.GetBestLabel(pairSense, Line2Language, false);

										if (!String.IsNullOrEmpty(label))
										{
											bestLabel = String.Format("{0}\r\n{1}"
												, bestLabel, label);
										}
									}
									AddSymbolResult(symbol, pairSense, lexeme, bestScore
										, bestLabel, hasCapitalizationMismatch);
								}
							}
						}
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Scores the parteme as SearchPartemeForSymbols does. It first adds media linked directly
		/// to the parteme, attributed to its default lexeme and sense, then media linked to each
		/// lexeme's sense and related senses. Any tokenType other than Audio is handled as Video.
		/// </summary>
		public bool SearchPartemeForMedia(Parteme parteme, TokenTypeEnum tokenType
			, bool useLower)
		{
			if (!parteme.HasSenses) return false;
			if (!PartemePassesFilters(parteme)) return false;
			float bestScore = 1;
			bool hasCapitalizationMismatch = false;
			if (CurrentUsePhonologySearch)
			{
				if (!parteme.HasPhonologies) return false;
				bestScore = GetPartemePhonologyScore(parteme);
			}
			else if (CurrentSearchTerm.Length > 0)
			{
				if (useLower && parteme.HasCapital)
				{
					bestScore = ScoreLabel(parteme.SafetyLabel.ToLower(), CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				else
				{
					bestScore = ScoreLabel(parteme.SafetyLabel, CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				if (useLower && bestScore >= 4)
				{
					if (parteme.HasCapital)
					{
						if (!CurrentChangedCapitalization)
							hasCapitalizationMismatch = true;
						else if (UseCapitalizationTweaking)
							bestScore += .001f;
					}
					else if (CurrentChangedCapitalization)
					{
						hasCapitalizationMismatch = true;
					}
					else if (UseCapitalizationTweaking)
					{
						bestScore += .001f;
					}
				}
			}

			if (bestScore < 0) return false;

			if (tokenType == TokenTypeEnum.Audio)
			{
				foreach (Audio audio in parteme
					.GetLinkedTokenList(TagRelationEnum.HasPartemeAudio))
				{
					if (AudioPassesFilters(audio))
					{
						// Media found on the parteme itself are labelled with the lemma and scored
						// with the parteme's score.
						AddResult(TokenTypeEnum.Audio, null, parteme.DefaultLexemeSense
							, parteme.DefaultLexeme, audio, null, bestScore
							, parteme.Lemma, hasCapitalizationMismatch);
					}
				}
			}
			else
			{    //Video
				foreach (Video video in parteme
					.GetLinkedTokenList(TagRelationEnum.HasPartemeVideo))
				{
					if (VideoPassesFilters(video))
					{
						AddResult(TokenTypeEnum.Video, null, parteme.DefaultLexemeSense
							, parteme.DefaultLexeme, null, video, bestScore
							, parteme.Lemma, hasCapitalizationMismatch);
					}
				}
			}
			foreach (Lexeme lexeme in parteme.Lexemes)
			{
				if (lexeme.Sense != null && LexemePassesFilters(lexeme))
				{
					if (CurrentUsePhonologySearch && parteme.IsHeteronym)
					{
						bestScore = GetLexemePhonologyScore(parteme, lexeme);
						if (bestScore < 0) continue;
					}
					Sense sense = lexeme.Sense;
					//In case the line languages differ from the search language
					List<Sense> senseList = new List<Sense>();
					senseList.Add(sense);
					foreach (Tag tag in sense.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
					{
						if (tag.TagRelation == TagRelationEnum.HasSymbol)
						{
							Sense defaultImageSense = ParentModel.GetSense(tag.LinkID);
							if (defaultImageSense != null)
							{
								senseList.Add(defaultImageSense);
							}
						}
						if (tag.TagRelation == TagRelationEnum.HasMasculine
							|| tag.TagRelation == TagRelationEnum.HasFeminine)
						{
							Sense defaultImageSense = ParentModel.GetSense(tag.LinkID);
							if (defaultImageSense != null
								&& defaultImageSense.GetLexemeCount(SearchLanguage) == 0)
							{
								senseList.Add(defaultImageSense);
								foreach (Tag tag2 in defaultImageSense
									.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
								{
									if (tag2.TagRelation == TagRelationEnum.HasSymbol)
									{
										Sense moreDefaultImageSense = ParentModel.GetSense(tag2.LinkID);
										if (moreDefaultImageSense != null)
										{
											senseList.Add(moreDefaultImageSense);
										}
									}
								}
							}
						}
						else if (tag.TagRelation == TagRelationEnum.MasculineOf
							|| tag.TagRelation == TagRelationEnum.FeminineOf)
						{
							Sense pairSense = ParentModel.GetSense(tag.LinkID);
							if (pairSense != null) senseList.Add(pairSense);
						}
					}
					foreach (Sense pairSense in senseList)
					{
						if (tokenType == TokenTypeEnum.Audio)
						{
							if (pairSense.AudioCount > 0 && SensePassesFilters(pairSense))
							{
								foreach (Audio audio in pairSense
									.GetLinkedTokenList(TagRelationEnum.HasAudio))
								{
									if (AudioPassesFilters(audio))
									{
										// The lemma is the fallback label, which
										// GetBestLabelFromSense may replace with line-language
										// labels.
										string bestLabel = GetBestLabelFromSense(pairSense
											, parteme.Lemma);
										AddAudioResult(audio, pairSense, bestScore
											, bestLabel, hasCapitalizationMismatch);
									}
								}
							}
						}
						else
						{
							if (pairSense.VideoCount > 0 && SensePassesFilters(pairSense))
							{
								foreach (Video video in pairSense
									.GetLinkedTokenList(TagRelationEnum.HasVideo))
								{
									if (VideoPassesFilters(video))
									{
										string bestLabel = GetBestLabelFromSense(pairSense
											, parteme.Lemma);
										AddVideoResult(video, pairSense, bestScore
											, bestLabel, hasCapitalizationMismatch);
									}
								}
							}
						}
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Scores the parteme as the other parteme searches do and adds a sense result for each
		/// filtered related sense. Unlike the symbol and media variants, masculine and feminine
		/// counterparts are added whatever their lexeme count, and senses this one is masculine or
		/// feminine of are not added.
		/// </summary>
		public bool SearchPartemeForSenses(Parteme parteme, bool useLower)
		{
			if (!parteme.HasSenses) return false;
			if (!PartemePassesFilters(parteme)) return false;
			float bestScore = 1;
			bool hasCapitalizationMismatch = false;
			if (CurrentUsePhonologySearch)
			{
				if (!parteme.HasPhonologies) return false;
				bestScore = GetPartemePhonologyScore(parteme);
			}
			else if (CurrentSearchTerm.Length > 0)
			{
				if (useLower && parteme.HasCapital)
				{
					bestScore = ScoreLabel(parteme.SafetyLabel.ToLower(), CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				else
				{
					bestScore = ScoreLabel(parteme.SafetyLabel, CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				if (useLower && bestScore >= 4)
				{
					if (parteme.HasCapital)
					{
						if (!CurrentChangedCapitalization)
							hasCapitalizationMismatch = true;
						else if (UseCapitalizationTweaking)
							bestScore += .001f;
					}
					else if (CurrentChangedCapitalization)
					{
						hasCapitalizationMismatch = true;
					}
					else if (UseCapitalizationTweaking)
					{
						bestScore += .001f;
					}

				}
			}

			if (bestScore < 0) return false;

			foreach (Lexeme lexeme in parteme.Lexemes)
			{
				if (lexeme.Sense != null && LexemePassesFilters(lexeme))
				{
					if (CurrentUsePhonologySearch && parteme.IsHeteronym)
					{
						bestScore = GetLexemePhonologyScore(parteme, lexeme);
						if (bestScore < 0) continue;
					}
					Sense sense = lexeme.Sense;
					//In case the line languages differ from the search language
					List<Sense> senseList = new List<Sense>();
					senseList.Add(sense);
					foreach (Tag tag in sense.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
					{
						if (tag.TagRelation == TagRelationEnum.HasSymbol)
						{
							Sense defaultImageSense = ParentModel.GetSense(tag.LinkID);
							if (defaultImageSense != null)
							{
								senseList.Add(defaultImageSense);
							}
						}
						else if (tag.TagRelation == TagRelationEnum.HasMasculine
							|| tag.TagRelation == TagRelationEnum.HasFeminine)
						{
							Sense defaultImageSense = ParentModel.GetSense(tag.LinkID);
							if (defaultImageSense != null)
							{
								senseList.Add(defaultImageSense);
								foreach (Tag tag2 in defaultImageSense
									.GetTagListFromTagCore(ParentModel.TagBoss.LinkTagCore))
								{
									if (tag2.TagRelation == TagRelationEnum.HasSymbol)
									{
										Sense moreDefaultImageSense = ParentModel.GetSense(tag2.LinkID);
										if (moreDefaultImageSense != null)
										{
											senseList.Add(moreDefaultImageSense);
										}
									}
								}
							}
						}
					}
					foreach (Sense pairSense in senseList)
					{
						if (SensePassesFilters(pairSense))
						{
							string bestLabel = parteme.SafetyLabel;
							if (Line1Language != SearchLanguage)
							{
								if (Line1Language == null)
								{
									bestLabel = "";
								}
								else
								{
									bestLabel = pairSense.GetBestLabel(Line1Language, false);
									if (bestLabel == null) bestLabel = "";
								}
							}
							if (Line2Language != null)
							{
								string label = pairSense
									.GetBestLabel(Line2Language, false);
								if (!String.IsNullOrEmpty(label))
								{
									bestLabel = String.Format("{0}\r\n{1}"
										, bestLabel, label);
								}
							}
							AddSenseResult(pairSense, lexeme, bestScore
								, bestLabel, hasCapitalizationMismatch);
						}
					}
				}
			}
			return true;
		}
		public string GetBestLabelFromSense(Sense sense, string bestLabel)
		{
			//bestLabel defaults to the word asked for
			if (Line1Language != SearchLanguage && Line1Language != null
				&& Line1Language.HasSenses)
			{
				if (sense.GetDefaultLexeme(Line1Language) != null)
				{
					bestLabel = sense.GetDefaultLexeme(Line1Language).LemmaFromParteme;
				}
				else
				{
					List<string> labelList = sense.GetLexemeLabelList(Line1Language, true);
					if (labelList.Count > 0) bestLabel = labelList[0];
				}
			}
			if (Line2Language != null && Line2Language.HasSenses
				&& Line2Language.HasSenses)
			{
				string label2 = "";
				if (sense.GetDefaultLexeme(Line2Language) != null)
					label2 = sense.GetDefaultLexeme(Line2Language).LemmaFromParteme;
				else
				{
					List<string> labelList = sense.GetLexemeLabelList(Line2Language, true);
					if (labelList.Count > 0) label2 = labelList[0];
				}
				if (label2.Length > 0)
					bestLabel = String.Format("{0}\r\n{1}", bestLabel, label2);
			}
			return bestLabel;
		}
		/// <summary>
		/// Returns the best ScoreLabel over the parteme's pronunciations, or -1 if none matches.
		/// The rhyme check is only made for a pronunciation that would raise the score.
		/// </summary>
		public float GetPartemePhonologyScore(Parteme parteme)
		{
			float score = -1;
			foreach (Phonology phonology in parteme.Phonologies)
			{
				if (!phonology.HasInflectionType || IncludeInflectedPhonologies)
				{
					float testScore = ScoreLabel(phonology.Pronunciation
						, CurrentSearchTerm, CurrentSearchType
						, CurrentSearchRegex);
					if (testScore > score)
					{
						if (RhymePhonology == null
							|| RhymePhonology.IsPerfectRhyme(phonology, CurrentRawSearchTerm))
						{
							score = testScore;
						}
					}
				}
			}
			return score;
		}
		/// <summary>
		/// Same as the parteme version but counts only pronunciations tied to this lexeme or to no
		/// lexeme. Unattached pronunciations therefore count for every lexeme.
		/// </summary>
		public float GetLexemePhonologyScore(Parteme parteme, Lexeme lexeme)
		{
			float score = -1;
			foreach (Phonology phonology in parteme.Phonologies)
			{
				if (!phonology.HasInflectionType || IncludeInflectedPhonologies)
				{
					if (phonology.Lexeme == null || phonology.Lexeme == lexeme)
					{
						float testScore = ScoreLabel(phonology.Pronunciation
							, CurrentSearchTerm, CurrentSearchType
							, CurrentSearchRegex);
						if (testScore > score)
						{
							if (RhymePhonology == null
								|| RhymePhonology.IsPerfectRhyme(phonology, CurrentRawSearchTerm))
							{
								score = testScore;
							}
						}
					}
				}
			}
			return score;
		}
		/// <summary>
		/// Returns the parteme's score using its Lemma, with the same case rules as the parteme
		/// searches. An empty term scores 5 for an ID list and 1 otherwise.
		/// hasCapitalizationMismatch is only ever set to true, so the caller must start it false.
		/// </summary>
		public float GetPartemeScore(Parteme parteme, bool useLower
			, ref bool hasCapitalizationMismatch)
		{
			if (CurrentUsePhonologySearch)
			{
				if (!parteme.HasPhonologies) return -1;
				return GetPartemePhonologyScore(parteme);
			}

			if (CurrentSearchTerm.Length > 0)
			{
				float bestScore;
				if (useLower && parteme.HasCapital)
				{
					bestScore = ScoreLabel(parteme.Lemma.ToLower(), CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				else
				{
					bestScore = ScoreLabel(parteme.Lemma, CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				if (useLower && bestScore >= 4)
				{
					if (parteme.HasCapital)
					{
						if (!CurrentChangedCapitalization)
							hasCapitalizationMismatch = true;
						else if (UseCapitalizationTweaking)
							bestScore += .001f;
					}
					else if (CurrentChangedCapitalization)
						hasCapitalizationMismatch = true;
					else if (UseCapitalizationTweaking)
						bestScore += .001f;
				}

				return bestScore;
			}
			else if (CurrentSearchType == SearchTypeEnum.IDList)
			{
				return 5;
			}

			return 1;
		}
		/// <summary>
		/// Scores the parteme by lemma and adds one parteme result with its first viable sense and
		/// that sense's first viable symbol; either may be null. Unlike the other parteme searches,
		/// a parteme without senses is not rejected.
		/// </summary>
		public bool SearchPartemeForParteme(Parteme parteme, bool useLower)
		{
			if (!PartemePassesFilters(parteme)) return false;
			float bestScore = -1;
			bool hasCapitalizationMismatch = false;
			if (CurrentUsePhonologySearch)
			{
				if (!parteme.HasPhonologies) return false;
				bestScore = GetPartemePhonologyScore(parteme);
			}
			else if (CurrentSearchTerm.Length > 0)
			{
				if (useLower && parteme.HasCapital)
				{
					bestScore = ScoreLabel(parteme.Lemma.ToLower(), CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				else
				{
					bestScore = ScoreLabel(parteme.Lemma, CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
				}
				if (useLower && bestScore >= 4)
				{
					if (parteme.HasCapital)
					{
						if (!CurrentChangedCapitalization)
							hasCapitalizationMismatch = true;
						else if (UseCapitalizationTweaking)
							bestScore += .001f;
					}
					else if (CurrentChangedCapitalization)
						hasCapitalizationMismatch = true;
					else if (UseCapitalizationTweaking)
						bestScore += .001f;
				}
			}
			else if (CurrentSearchType == SearchTypeEnum.IDList)
			{
				//The matching parteme is sufficient	
				bestScore = 5;
			}
			else
			{
				bestScore = 1;
			}

			if (bestScore < 0) return false;
			// The sense is picked before the symbol because the symbol is taken from that sense.
			Sense sense = GetDefaultViableSense(parteme);
			Symbol symbol = GetDefaultViableSymbol(sense);

			AddPartemeResult(symbol, sense, parteme, bestScore
				, parteme.Lemma, hasCapitalizationMismatch);
			return true;
		}

		/// <summary>
		/// Scores the lowercased label and adds a result when the score is 0 or more. Case
		/// mismatches are not tracked, and the result shows the label as stored.
		/// </summary>
		public bool SearchAudioForAudio(Audio audio)
		{
			if (!AudioPassesFilters(audio)) return false;
			float bestScore = 1;
			string bestLabel = null;
			if (CurrentSearchTerm.Length > 0)
			{
				bestLabel = audio.SafetyLabel;
				bestScore = ScoreLabel(audio.SafetyLabel.ToLower(), CurrentSearchTerm
					, CurrentSearchType, CurrentSearchRegex);
			}
			else if (CurrentSearchType == SearchTypeEnum.IDList)
			{
				bestLabel = audio.SafetyLabel;
				bestScore = 5;
			}
			else
			{
				bestLabel = audio.SafetyLabel;
			}
			if (bestScore >= 0)
				AddAudioResult(audio, null, bestScore, bestLabel, false);
			return true;
		}

		public bool SearchVideoForVideo(Video video)
		{
			if (!VideoPassesFilters(video)) return false;
			float bestScore = 1;
			string bestLabel = null;
			if (CurrentSearchTerm.Length > 0)
			{
				bestLabel = video.SafetyLabel;
				bestScore = ScoreLabel(video.SafetyLabel.ToLower(), CurrentSearchTerm
					, CurrentSearchType, CurrentSearchRegex);
			}
			else if (CurrentSearchType == SearchTypeEnum.IDList)
			{
				bestLabel = video.SafetyLabel;
				bestScore = 5;
			}
			else
			{
				bestLabel = video.SafetyLabel;
			}
			if (bestScore >= 0)
				AddVideoResult(video, null, bestScore, bestLabel, false);
			return true;
		}
		/// <summary>
		/// In multi-threaded mode the viable symbol is found by rerunning the filters, because
		/// IsViable and DefaultViableSymbol are not maintained in that mode.
		/// </summary>
		private Symbol GetDefaultViableSymbol(Sense sense)
		{
			if (sense == null) return null;
			if (IsMultiThreaded)
			{
				if (sense.SymbolCount == 0) return null;
				foreach (Symbol symbol in sense.Symbols)
					if (SymbolPassesFilters(symbol)) return symbol;
				return null;
			}
			return sense.DefaultViableSymbol;
		}
		/// <summary>
		/// Same approach for senses: in multi-threaded mode it returns the first lexeme sense that
		/// passes the filters.
		/// </summary>
		private Sense GetDefaultViableSense(Parteme parteme)
		{
			if (parteme == null) return null;
			if (IsMultiThreaded)
			{
				if (parteme.LexemeCount == 0) return null;
				foreach (Lexeme lexeme in parteme.Lexemes)
					if (lexeme.Sense != null && SensePassesFilters(lexeme.Sense)) return lexeme.Sense;
				return null;
			}
			return parteme.DefaultViableSense;
		}

		/// <summary>
		/// Lists what sits under a tag, without a search term: its child tags at score 5 and, if
		/// asked, the tokens tagged with it. The reset to an empty term of type Anything lets every
		/// filtered token through the Search* methods.
		/// </summary>
		public void DoTokenBrowse(TagCore baseTagCore
			, TokenTypeEnum targetTokenType
			, bool includeTokens
			, bool includeTags
			, bool useRecursion)
		{
			if (baseTagCore == null) return;
			PrepareSearchParameters("", SearchTypeEnum.Anything);
			ClearResults();
			if (includeTags && baseTagCore.HasChildren)
			{
				ResultOriginEnum resultOrigin = ResultOriginEnum.CurrentCategoryMatch;
				// Children of a category are reported as category matches, children of any other
				// tag as tag matches.
				if (!baseTagCore.IsCategory) resultOrigin = ResultOriginEnum.CurrentTagMatch;
				foreach (TagCore childCore in baseTagCore.ChildList)
				{
					SearchResult result = new SearchResult((Tag)childCore);
					result.MatchScore = 5;
					// The child's full name is requested in PrimaryLanguage, with DefaultLanguage
					// passed as the second language.
					result.BestString = childCore.GetFullName(PrimaryLanguage.ISOName
						, DefaultLanguage.ISOName);
					result.SearchSource = SearchSourceEnum.Raw;
					result.ResultOrigin = resultOrigin;
					ResultList.Add(result);
				}
			}
			if (includeTokens)
			{
				// Tag classes that use references are browsed through their reference lists. Other
				// tag classes are browsed by filtering every sense on the tag.
				if (baseTagCore.TagClass.UsesReferences)
				{
					DoReferenceBrowse(baseTagCore, targetTokenType, useRecursion);
				}
				else
				{
					// useRecursion chooses a family-tag rule over an exact-tag rule, which is the
					// recursive option.
					if (useRecursion)
						DynamicMediaFilter.AddFamilyTag(baseTagCore);
					else DynamicMediaFilter.AddExactTag(baseTagCore);

					// Every sense in the model is visited; symbols, partemes and media are reached
					// through their senses.
					foreach (Sense sense in ParentModel.SenseBoss)
					{
						if (targetTokenType == TokenTypeEnum.Symbol)
							SearchSenseForSymbols(sense);
						else if (targetTokenType == TokenTypeEnum.Sense)
							SearchSenseForSense(sense);
						else if (targetTokenType == TokenTypeEnum.Parteme)
							SearchSenseForPartemes(sense);
						else if (targetTokenType == TokenTypeEnum.Audio)
							SearchSenseForMedia(sense, TokenTypeEnum.Audio);
						else if (targetTokenType == TokenTypeEnum.Video)
							SearchSenseForMedia(sense, TokenTypeEnum.Video);
					}
					// ClearAll empties the whole dynamic filter afterwards, not only the tag rule
					// added above.
					DynamicMediaFilter.ClearAll();
				}
			}
			DynamicMediaSorter.ScoreResults(ResultList, this);
			ResultList.Sort(DynamicMediaSorter.CompareResults);
		}
		/// <summary>
		/// Only references to senses are followed, and only for symbol and parteme targets. Child
		/// tags are visited recursively when useRecursion is set.
		/// </summary>
		private void DoReferenceBrowse(TagCore baseTagCore
			, TokenTypeEnum targetTokenType, bool useRecursion)
		{
			if (baseTagCore.HasReferences)
			{
				foreach (TagReference tagReference in baseTagCore.ReferenceList)
				{
					if (tagReference.ReferenceType == TagReferenceType.Sense)
					{
						if (targetTokenType == TokenTypeEnum.Symbol)
							SearchSenseForSymbols((Sense)tagReference.TaggedObject);
						else if (targetTokenType == TokenTypeEnum.Parteme)
							SearchSenseForPartemes((Sense)tagReference.TaggedObject);
					}
				}
			}
			if (!baseTagCore.HasChildren || !useRecursion) return;
			foreach (TagCore childCore in baseTagCore.ChildList)
			{
				DoReferenceBrowse(childCore, targetTokenType, true);
			}
		}
		/// <summary>
		/// Adds a result for each non-root tag whose full name in the search language scores 0 or
		/// more. A null inclusion list admits every tag class. ResultList is appended to, not
		/// cleared.
		/// </summary>
		public void DoTagSearch(List<TagClass> tagClassInclusionList)
		{
			foreach (TagCore tagCore in ParentModel.TagBoss.GetTagCoreList())
			{
				if (tagCore.DefaultParent != null)
				{
					if (tagClassInclusionList != null)
					{
						bool hasClass = false;
						foreach (TagClass tagClass in tagClassInclusionList)
						{
							if (tagCore.TagClass == tagClass)
							{
								hasClass = true;
								break;
							}
						}
						if (!hasClass) continue;
					}
					string label = tagCore.GetFullName(SearchLanguage.ISOName
						, DefaultLanguage.ISOName);
					// The label is lowercased only when the term was, so the two compare in the
					// same case.
					float score = ScoreLabel(UseLowercaseSearch ? label.ToLower() : label
						, CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);
					if (score >= 0)
					{
						SearchResult result = new SearchResult((Tag)tagCore);
						result.MatchScore = score;
						result.BestString = tagCore.GetFullName(PrimaryLanguage.ISOName
							, DefaultLanguage.ISOName);
						result.SearchSource = CurrentSearchSource;
						if (tagCore.IsCategory) result.ResultOrigin = ResultOriginEnum.CurrentCategoryMatch;
						else result.ResultOrigin = ResultOriginEnum.CurrentTagMatch;
						ResultList.Add(result);
					}
				}
			}
		}

		/// <summary>
		/// TermThenSentence retries in sentence mode only when the term search found nothing. Each
		/// pass starts with ClearResults.
		/// </summary>
		public void DoTokenSearch(SearchMethodEnum searchMethod
			, bool includeTags, SearchSequenceEnum searchSequence)
		{
			if (searchMethod == SearchMethodEnum.SymbolsViaLemmas
				|| searchMethod == SearchMethodEnum.SymbolsViaLemmasAndSymbols)
			{
				//Languages without senses cannot be searched through lemmas
				if (!SearchLanguage.HasSenses)
					searchMethod = SearchMethodEnum.SymbolsViaSymbols;
			}

			if (searchSequence == SearchSequenceEnum.TermOnly)
			{
				DoTokenSearch(searchMethod, includeTags, false);
				return;
			}
			else if (searchSequence == SearchSequenceEnum.TermThenSentence)
			{
				DoTokenSearch(searchMethod, includeTags, false);
				if (ResultList.Count == 0)
				{
					DoTokenSearch(searchMethod, includeTags, true);
				}
			}
			else if (searchSequence == SearchSequenceEnum.SentenceOnly)
			{
				DoTokenSearch(searchMethod, includeTags, true);
			}
		}
		/// <summary>
		/// Maps the method to a target token type, splits the literal term into entries and runs
		/// the method once per entry. Results from all entries accumulate and are sorted once at
		/// the end.
		/// </summary>
		public void DoTokenSearch(SearchMethodEnum searchMethod
			, bool includeTags, bool useSentence)
		{
			ClearResults();
			// Symbol is the target type for every method not mapped below.
			TokenTypeEnum tokenType = TokenTypeEnum.Symbol;
			if (searchMethod == SearchMethodEnum.LexemesViaLemmas)
				tokenType = TokenTypeEnum.Lexeme;
			else if (searchMethod == SearchMethodEnum.PartemesViaLemmas
				|| searchMethod == SearchMethodEnum.PartemesViaSounds)
				tokenType = TokenTypeEnum.Parteme;
			else if (searchMethod == SearchMethodEnum.SensesViaSenses
				|| searchMethod == SearchMethodEnum.SensesViaLemmas
				|| searchMethod == SearchMethodEnum.SensesViaSymbols
				|| searchMethod == SearchMethodEnum.SensesViaSounds)
				tokenType = TokenTypeEnum.Sense;
			else if (searchMethod == SearchMethodEnum.AudiosViaAudios
				|| searchMethod == SearchMethodEnum.AudiosViaLemmas)
				tokenType = TokenTypeEnum.Audio;
			else if (searchMethod == SearchMethodEnum.VideosViaVideos
				|| searchMethod == SearchMethodEnum.VideosViaLemmas)
				tokenType = TokenTypeEnum.Video;

			string[] literalSearchTermArray = SplitSearch(LiteralSearchTerm, useSentence);

			// A null split, such as a sentence that produced no usable words, leaves ResultList
			// empty.
			if (literalSearchTermArray == null) return;
			List<SearchEntry> searchEntryList = GetSearchEntryList(literalSearchTermArray);

			foreach (SearchEntry searchEntry in searchEntryList)
			{
				SearchMethodEnum methodToPerform = searchMethod;
				// ID-list entries go to the direct method for the target type. Those methods scan
				// the tokens themselves, and the ID filter set by PrepareSearchSettings does the
				// selection; for example SymbolsViaLemmas with "#12" runs SymbolsViaSymbols.
				if (searchEntry.SearchType == SearchTypeEnum.IDList)
				{
					if (tokenType == TokenTypeEnum.Symbol)
						methodToPerform = SearchMethodEnum.SymbolsViaSymbols;
					else if (tokenType == TokenTypeEnum.Sense)
						methodToPerform = SearchMethodEnum.SensesViaSenses;
					else if (tokenType == TokenTypeEnum.Parteme)
						methodToPerform = SearchMethodEnum.PartemesViaLemmas;
					else if (tokenType == TokenTypeEnum.Lexeme)
						methodToPerform = SearchMethodEnum.LexemesViaLemmas;
					else if (tokenType == TokenTypeEnum.Audio)
						methodToPerform = SearchMethodEnum.AudiosViaAudios;
					else if (tokenType == TokenTypeEnum.Video)
						methodToPerform = SearchMethodEnum.VideosViaVideos;
				}

				// The Search* methods read the Current* properties, so this must run before the
				// method for each entry.
				PrepareSearchSettings(searchEntry, tokenType);
				if (UseSymbolatePreferences)
				{
					AddSymbolateResults(searchEntry);
				}
				if (methodToPerform == SearchMethodEnum.SymbolsViaSymbols)
				{
					if (searchEntry.SearchType == SearchTypeEnum.IDList)
					{
						// Blanking the term makes SearchSymbolForSymbol take its ID-list branch
						// and score 5. Only the listed IDs are visited, and unknown IDs are
						// skipped.
						CurrentSearchTerm = "";
						foreach (int symbolID in searchEntry.SearchIDList)
						{
							Symbol symbol = ParentModel.GetSymbol(symbolID);
							if (symbol != null)
								SearchSymbolForSymbol(symbol);
						}
					}
					else
					{
						foreach (Symbol symbol in ParentModel.SymbolBoss.SymbolList)
							SearchSymbolForSymbol(symbol);
					}
				}
				else if (methodToPerform == SearchMethodEnum.SensesViaSenses)
				{
					foreach (Sense sense in ParentModel.SenseBoss)
						SearchSenseForSense(sense);
				}
				else if (methodToPerform == SearchMethodEnum.AudiosViaAudios)
				{
					foreach (Audio audio in ParentModel.AudioBoss.AudioList)
						SearchAudioForAudio(audio);
				}
				else if (methodToPerform == SearchMethodEnum.VideosViaVideos)
				{
					foreach (Video video in ParentModel.VideoBoss.VideoList)
						SearchVideoForVideo(video);
				}
				else if (methodToPerform == SearchMethodEnum.SymbolsViaLemmas
					|| methodToPerform == SearchMethodEnum.SymbolsViaSounds)
				{
					// These lemma-based branches pass useLower as true, so partemes with capitals
					// are compared in lowercase.
					foreach (Parteme parteme in GetPartemeListForSearch(searchEntry))
						SearchPartemeForSymbols(parteme, true);
				}
				else if (methodToPerform == SearchMethodEnum.SensesViaLemmas
					|| methodToPerform == SearchMethodEnum.SensesViaSounds)
				{
					foreach (Parteme parteme in GetPartemeListForSearch(searchEntry))
						SearchPartemeForSenses(parteme, true);
				}
				else if (methodToPerform == SearchMethodEnum.AudiosViaLemmas)
				{
					foreach (Parteme parteme in GetPartemeListForSearch(searchEntry))
						SearchPartemeForMedia(parteme, TokenTypeEnum.Audio, true);
				}
				else if (methodToPerform == SearchMethodEnum.VideosViaLemmas)
				{
					foreach (Parteme parteme in GetPartemeListForSearch(searchEntry))
						SearchPartemeForMedia(parteme, TokenTypeEnum.Video, true);
				}
				else if (methodToPerform == SearchMethodEnum.PartemesViaLemmas
					|| methodToPerform == SearchMethodEnum.PartemesViaSounds)
				{
					foreach (Parteme parteme in GetPartemeListForSearch(searchEntry))
						SearchPartemeForParteme(parteme, true);
				}
				else
				{
					// Any method without a branch here throws, including LexemesViaLemmas for
					// entries that are not ID lists.
					throw new NotSupportedException("Unimplemented search mechanism");
				}
				// Tags are searched once per split, with the first entry's settings still loaded,
				// and never for an ID list.
				if (includeTags && searchEntry == searchEntryList[0]
					&& searchEntry.SearchType != SearchTypeEnum.IDList)
				{
					List<TagClass> tagClassInclusionList = new List<TagClass>();
					tagClassInclusionList.Add(ParentModel.TagBoss.CategoryTagClass);
					tagClassInclusionList.Add(ParentModel.TagBoss.GenericTagClass);
					DoTagSearch(tagClassInclusionList);
				}
			}

			// When every entry is an ID list, the results are ordered by symbol ID alone, and the
			// match scores play no part.
			if (AllIDSearches(searchEntryList))
			{
				MediaSorter mediaSorter = new MediaSorter(ParentModel);
				mediaSorter.AddSortType(SortTypeEnum.SymbolID);
				ResultList.Sort(mediaSorter.CompareResults);
			}
			else
			{
				DynamicMediaSorter.ScoreResults(ResultList, this);
				ResultList.Sort(DynamicMediaSorter.CompareResults);
			}
		}
		/// <summary>
		/// An empty entry list counts as not all-ID.
		/// </summary>
		public bool AllIDSearches(List<SearchEntry> searchEntryList)
		{
			if (searchEntryList.Count == 0) return false;
			foreach (SearchEntry searchEntry in searchEntryList)
			{
				if (searchEntry.SearchType != SearchTypeEnum.IDList) return false;
			}
			return true;
		}

		/// <summary>
		/// Only LabelExact searches are narrowed to specific partemes; every other type scans the
		/// full parteme list. It reads CurrentSearchType, so PrepareSearchSettings must have loaded
		/// this entry first.
		/// </summary>
		public List<Parteme> GetPartemeListForSearch(SearchEntry searchEntry)
		{
			List<Parteme> partemeList = null;
			if (SearchLemmaBoss == null)
			{
				return new List<Parteme>();
			}

			if (CurrentSearchType == SearchTypeEnum.LabelExact)
			{
				// Root entries already name their parteme, so no lookup is needed.
				if (searchEntry.TargetParteme != null)
				{
					partemeList = new List<Parteme>(1);
					partemeList.Add(searchEntry.TargetParteme);
				}
				else if (searchEntry.UsePhonology)
				{
					partemeList = SearchLemmaBoss.GetExactPartemeListFromPronunciation(searchEntry.SearchTerm);
				}
				else
				{
					partemeList = SearchLemmaBoss.GetExactPartemeList(searchEntry.SearchTerm);
					// When lowercasing changed the term, exact matches for the term as typed are
					// added as well, so a parteme can appear twice.
					if (CurrentChangedCapitalization)
					{
						partemeList.AddRange(SearchLemmaBoss
							.GetExactPartemeList(searchEntry.LiteralSearchTerm));
					}
				}
			}
			else
			{
				partemeList = SearchLemmaBoss.PartemeList;
			}
			return partemeList;
		}
		/// <summary>
		/// Loads an entry into the Current* properties. The dynamic filter's ID lists are reset
		/// every time, so one entry's IDs never restrict the next entry. An ID list goes to the
		/// filter slot of the target token type.
		/// </summary>
		private void PrepareSearchSettings(SearchEntry searchEntry
			, TokenTypeEnum tokenType)
		{
			CurrentSearchTerm = searchEntry.SearchTerm;
			CurrentSearchType = searchEntry.SearchType;
			CurrentSearchRegex = searchEntry.SearchRegex;
			CurrentSearchSource = searchEntry.SearchSource;
			CurrentSearchIDList = searchEntry.SearchIDList;
			CurrentTargetPOS = searchEntry.TargetPOS;
			CurrentUsePhonologySearch = searchEntry.UsePhonology;
			CurrentChangedCapitalization = searchEntry.ChangedCapitalization;
			DynamicMediaFilter.ResetIDFilters();
			if (CurrentSearchType == SearchTypeEnum.IDList)
			{
				if (tokenType == TokenTypeEnum.Sense)
					DynamicMediaFilter.SetSenseIDList(CurrentSearchIDList);
				else if (tokenType == TokenTypeEnum.Symbol)
					DynamicMediaFilter.SetSymbolIDList(CurrentSearchIDList);
				else if (tokenType == TokenTypeEnum.Parteme)
					DynamicMediaFilter.SetPartemeIDList(CurrentSearchIDList);
				else if (tokenType == TokenTypeEnum.Lexeme)
					DynamicMediaFilter.SetLexemeIDList(CurrentSearchIDList);
				else if (tokenType == TokenTypeEnum.Audio)
					DynamicMediaFilter.SetAudioIDList(CurrentSearchIDList);
				else if (tokenType == TokenTypeEnum.Video)
					DynamicMediaFilter.SetVideoIDList(CurrentSearchIDList);
			}
		}
		/// <summary>
		/// For each raw term, PrepareSearchParameters normalizes it, overwriting the Current*
		/// properties, and the result becomes a Raw entry. Then, for plain label or word types,
		/// root forms found by phonology, lemma lookup or the inflector become extra Root entries.
		/// </summary>
		private List<SearchEntry> GetSearchEntryList(string[] rawSearchTerms)
		{
			bool useAffixSearch = UseAffixSearch;
			// Root and affix entries need an inflector or senses; without either, only raw entries
			// are produced.
			if (!SearchLanguage.HasInflector && !SearchLanguage.HasSenses)
				useAffixSearch = false;

			List<SearchEntry> searchEntryList = new List<SearchEntry>();
			for (int i = 0; i < rawSearchTerms.Length; i++)
			{
				string rawSearchTerm = rawSearchTerms[i];
				if (rawSearchTerm != null) rawSearchTerm = rawSearchTerm.Trim();

				PrepareSearchParameters(rawSearchTerm, LiteralSearchType);
				SearchEntry searchEntry = new SearchEntry(CurrentSearchTerm
					, CurrentSearchType, SearchSourceEnum.Raw
					, CurrentSearchIDList, CurrentChangedCapitalization);
				searchEntry.LiteralSearchTerm = CurrentRawSearchTerm;
				searchEntry.SearchRegex = CurrentSearchRegex;
				searchEntry.UsePhonology = CurrentUsePhonologySearch;
				// A type that needs a regex but has none cannot be scored, so the entry and its
				// root entries are skipped.
				if (SearchUsesRegularExpression(CurrentSearchType)
					&& CurrentSearchRegex == null) continue;
				searchEntryList.Add(searchEntry);

				//Only plain label and word searches use the root and affix methods
				if (useAffixSearch
					&& (CurrentSearchType == SearchTypeEnum.LabelAnywhere
					|| CurrentSearchType == SearchTypeEnum.LabelStart
					|| CurrentSearchType == SearchTypeEnum.LabelExact
					|| CurrentSearchType == SearchTypeEnum.WordStart
					|| CurrentSearchType == SearchTypeEnum.WordExact))
				{
					// Root entries are matched whole. LabelAnywhere and WordStart become
					// WordExact, and LabelStart becomes LabelExact, so for example "running"
					// searched anywhere yields the root "run" matched as a whole word.
					SearchTypeEnum newSearchType = CurrentSearchType;
					if (newSearchType == SearchTypeEnum.LabelAnywhere)
						newSearchType = SearchTypeEnum.WordExact;
					else if (newSearchType == SearchTypeEnum.WordStart)
						newSearchType = SearchTypeEnum.WordExact;
					else if (newSearchType == SearchTypeEnum.LabelStart)
						newSearchType = SearchTypeEnum.LabelExact;


					// In phonology search each root parteme found from the raw pronunciation
					// becomes an entry on its pronunciation, targeted at that parteme and its part
					// of speech.
					if (CurrentUsePhonologySearch)
					{
						string rawSearchTermFromPronunciation
							= CurrentRawSearchTerm;
						List<PartemePhonologyPair> pairList
							= SearchLemmaBoss.GetRootPartemePhonologyPairListFromPronunciation(
							rawSearchTermFromPronunciation, true);
						if (pairList != null && pairList.Count > 0)
						{
							foreach (PartemePhonologyPair pair in pairList)
							{
								Parteme parteme = pair.Parteme;
								searchEntry = new SearchEntry(pair.Phonology.Pronunciation
									, newSearchType, SearchSourceEnum.Root);
								searchEntry.TargetPOS = parteme.POS;
								searchEntry.TargetParteme = parteme;
								searchEntry.UsePhonology = true;
								searchEntryList.Add(searchEntry);
							}
						}
					}
					else
					{
						string lowerSearchTerm
							= CurrentRawSearchTerm.ToLower();

						if (SearchLanguage.HasSenses)
						{
							// The first pass looks up the lowercased term and the second the term
							// as typed. The second pass is skipped when both are identical, for
							// example for "paris".
							for (int k = 0; k < 2; k++)
							{       //The second pass uses the term as typed
								if (k == 1)
								{
									if (String.CompareOrdinal(lowerSearchTerm
										, CurrentRawSearchTerm) == 0) break;
									lowerSearchTerm = CurrentRawSearchTerm;
								}

								List<Parteme> rootPartemeList = null;
								// Terms of more than 3 characters go through root analysis.
								// Shorter ones, such as "ran", are only looked up as irregular
								// forms.
								if (lowerSearchTerm.Length > 3)
								{
									rootPartemeList = SearchLemmaBoss.GetRootPartemeList(
										lowerSearchTerm, true);
								}
								else
								{
									rootPartemeList = SearchLemmaBoss
										.GetRootPartemeListFromIrregular(lowerSearchTerm);
								}
								if (rootPartemeList != null && rootPartemeList.Count > 0)
								{
									foreach (Parteme rootParteme in rootPartemeList)
									{
										searchEntry = new SearchEntry(rootParteme.SafetyLabel
											, newSearchType, SearchSourceEnum.Root);
										// A root label with capitals is searched in lowercase,
										// keeping the original as the literal term and flagging
										// the case change for the mismatch logic.
										if (UseLowercaseSearch
											&& rootParteme.SafetyLabel
											!= rootParteme.SafetyLabel.ToLower())
										{
											searchEntry.SearchTerm = rootParteme.SafetyLabel.ToLower();
											searchEntry.LiteralSearchTerm =
												rootParteme.SafetyLabel;
											searchEntry.ChangedCapitalization = true;
										}
										searchEntry.TargetPOS = rootParteme.POS;

										searchEntry.TargetParteme = rootParteme;
										searchEntryList.Add(searchEntry);
									}
								}
							}
						}
						else if (SearchLanguage.HasInflector)
						{
							Inflector.InflectionVerifier verifier = null;
							// A verifier is supplied only when the dictionary style agrees with
							// the new search type: Label with LabelExact or Word with WordExact.
							// With style All no verifier is passed.
							if (ParentModel.SymbolBoss.SearchDictionaryStyle != DictionaryStyleEnum.All)
							{
								if (ParentModel.SymbolBoss.SearchDictionaryStyle == DictionaryStyleEnum.Label
									&& newSearchType == SearchTypeEnum.LabelExact)
									verifier = new Inflector.InflectionVerifier(ParentModel.SymbolBoss.VerifyInflectionRoot);
								else if (ParentModel.SymbolBoss.SearchDictionaryStyle == DictionaryStyleEnum.Word
									&& newSearchType == SearchTypeEnum.WordExact)
									verifier = new Inflector.InflectionVerifier(ParentModel.SymbolBoss.VerifyInflectionRoot);
							}
							foreach (Morph morph in SearchLemmaBoss.Inflector
								.GetMatchingInflectionList(lowerSearchTerm, verifier, null))
							{
								searchEntry = new SearchEntry(morph.MorphedWord, newSearchType
									, SearchSourceEnum.Root);
								if (UseLowercaseSearch
									&& morph.MorphedWord != morph.MorphedWord.ToLower())
								{
									searchEntry.SearchTerm = morph.MorphedWord.ToLower();
									searchEntry.LiteralSearchTerm = morph.MorphedWord;
									searchEntry.ChangedCapitalization = true;
								}
								// Each inflected form becomes a Root entry restricted to the part
								// of speech the inflection targets.
								searchEntry.TargetPOS = CultureBoss.POSFromVariant(morph.Inflection.TargetPOS);
								searchEntryList.Add(searchEntry);
							}
						}
					}
				}
			}
			return searchEntryList;
		}
		/// <summary>
		/// Alphacard types are listed too, although TweakSearchType turns them into wildcard or
		/// exact types.
		/// </summary>
		private bool SearchUsesRegularExpression(SearchTypeEnum searchType)
		{
			if (searchType == SearchTypeEnum.LabelWildcard
					|| searchType == SearchTypeEnum.LabelExpression
					|| searchType == SearchTypeEnum.WordWildcard
					|| searchType == SearchTypeEnum.WordExpression
					|| searchType == SearchTypeEnum.LabelAlphacard
					|| searchType == SearchTypeEnum.WordAlphacard)
				return true;
			return false;
		}
		public void AddSymbolateResults(SearchEntry searchEntry)
		{
		}
		/// <summary>
		/// Breaks a sentence into candidate words; fewer than two parsed entries returns null.
		/// Languages without senses keep words longer than 2 characters, so "a big dog" gives "big"
		/// and "dog". Otherwise a word is kept once if a root parteme for it is a noun, verb or
		/// adjective.
		/// </summary>
		private string[] SplitSentence(string literalSearchTerm)
		{
			List<string> entryList
				= SimpleParser.Instance.GetEntryList(literalSearchTerm, false);
			if (entryList == null || entryList.Count < 2) return null;

			// This sets LiteralSearchType for later calls as well, so the sentence words are
			// matched as exact labels.
			LiteralSearchType = SearchTypeEnum.LabelExact;
			List<string> entryList2 = new List<string>();
			foreach (string entry in entryList)
			{
				if (SimpleParser.Instance.IsWord(entry))
				{
					if (!SearchLanguage.HasSenses)
					{
						if (entry.Length > 2) entryList2.Add(entry);
					}
					else
					{
						List<Parteme> partemeList
							= SearchLemmaBoss.GetRootPartemeList(entry, false);
						if (partemeList == null || partemeList.Count == 0)
						{
							// A capitalized word with no roots, such as a sentence-initial word,
							// is retried in lowercase.
							if (CultureBoss.IsCapitalized(entry))
							{
								partemeList = SearchLemmaBoss.GetRootPartemeList(
									entry.ToLower(), false);
							}
							if (partemeList == null || partemeList.Count == 0)
								continue;
						}
						foreach (Parteme parteme in partemeList)
						{
							if (parteme.POS == PartOfSpeech.Noun
								|| parteme.POS == PartOfSpeech.Verb
								|| parteme.POS == PartOfSpeech.Adjective)
							{
								if (!entryList2.Contains(entry))
								{
									entryList2.Add(entry);
									break;
								}
							}
						}
					}
				}
			}
			if (entryList2.Count > 0) return entryList2.ToArray();
			return null;
		}
		/// <summary>
		/// Without "|" the input stays one entry, or in sentence mode becomes its content words. A
		/// sentence split that only returns the input unchanged gives null, because the term pass
		/// already covered it.
		/// </summary>
		private string[] SplitSearch(string literalSearchTerm
			, bool useSentence)
		{
			string[] literalSearchTermArray = null;
			if (literalSearchTerm == null || !literalSearchTerm.Contains("|"))
			{
				if (useSentence && literalSearchTerm != null)
				{
					literalSearchTermArray = SplitSentence(literalSearchTerm);
					if (literalSearchTermArray != null
						&& literalSearchTermArray.Length == 1
						&& literalSearchTermArray[0] == literalSearchTerm)
						literalSearchTermArray = null;
				}
				else
				{
					literalSearchTermArray = new string[1];
					literalSearchTermArray[0] = literalSearchTerm;
				}
			}
			else
			{
				// With "|", empty pieces are dropped. "#" or "@" pieces longer than one character
				// are gathered into a single "#" entry placed first. For example "cat|#12|@15|dog"
				// gives "#12 15", "cat", "dog".
				literalSearchTermArray = literalSearchTerm.Split(new char[] { '|' }
					, StringSplitOptions.RemoveEmptyEntries);
				if (literalSearchTermArray != null
					&& literalSearchTermArray.Length > 1)
				{
					List<string> idSearchList = new List<string>();
					List<string> entryList = new List<string>();
					foreach (string term in literalSearchTermArray)
					{
						string termX = term.Trim();
						if (termX.Length > 1 && (termX[0] == '#' || termX[0] == '@'))
							idSearchList.Add(termX.Substring(1));
						else entryList.Add(termX);
					}
					//ID searches have to be done first, so they are gathered
					//into the first entry of the array
					if (idSearchList.Count > 0)
					{
						string searchID = null;
						foreach (string id in idSearchList)
						{
							if (searchID == null) searchID = String.Format("#{0}", id);
							else searchID = String.Format("{0} {1}", searchID, id);
						}
						literalSearchTermArray = new string[entryList.Count + 1];
						literalSearchTermArray[0] = searchID;
						for (int i = 0; i < entryList.Count; i++)
							literalSearchTermArray[i + 1] = entryList[i];
					}
				}
			}
			return literalSearchTermArray;
		}

		/// <summary>
		/// A sense passes only with a strictly positive score on its lowercased label, or with an
		/// empty term after the filters.
		/// </summary>
		public bool SensePassesSearch(Sense sense)
		{
			if (!SensePassesFilters(sense)) return false;

			if (CurrentSearchTerm.Length == 0) return true;

			if (ScoreLabel(sense.SafetyLabel.ToLower(), CurrentSearchTerm
				, CurrentSearchType, CurrentSearchRegex) <= 0) return false;

			return true;
		}
		/// <summary>
		/// With a term, scores each lemma of the sense's lexemes in the search language and keeps
		/// the best. Without one, picks a display label from the default lexeme or from the
		/// referenced SymbolOf sense. Then adds every filtered symbol of the sense with that score
		/// and label.
		/// </summary>
		public bool SearchSenseForSymbols(Sense sense)
		{
			bool useLower = true;
			if (!SensePassesFilters(sense)) return false;
			if (sense.SymbolCount == 0) return false;
			float bestScore = 1;
			bool hasCapitalizationMismatch = false;
			string bestLabel = null;
			Lexeme bestLexeme = null;
			if (CurrentSearchTerm.Length > 0)
			{
				// A sense without lexemes in the search language cannot match a typed term.
				if (sense.GetLexemeCount(SearchLanguage) == 0) return false;
				bestScore = -1;

				float score = 0;
				foreach (Lexeme lexeme in sense.GetLexemes(SearchLanguage))
				{
					string label = lexeme.LemmaFromParteme;
					if (useLower && lexeme.ParentParteme.HasCapital)
						score = ScoreLabel(label.ToLower(), CurrentSearchTerm
							, CurrentSearchType, CurrentSearchRegex);
					else score = ScoreLabel(label
						, CurrentSearchTerm, CurrentSearchType
						, CurrentSearchRegex);

					// Same case rules as the parteme searches: scores of 4 or more are checked for
					// case agreement against the lexeme's parteme.
					if (useLower && score >= 4)
					{
						if (lexeme.ParentParteme.HasCapital)
						{
							if (!CurrentChangedCapitalization)
								hasCapitalizationMismatch = true;
							else if (UseCapitalizationTweaking)
								score += .001f;
						}
						else if (CurrentChangedCapitalization)
							hasCapitalizationMismatch = true;
						else if (UseCapitalizationTweaking)
							score += .001f;
					}

					if (score > bestScore)
					{
						bestLabel = label;
						bestScore = score;
						bestLexeme = lexeme;
					}
				}
			}
			else
			{
				if (SearchLanguage.HasSenses)
				{
					if (sense.GetLexemeCount(SearchLanguage) == 0)
					{
						//BestLabel should go the symbol of the referenced sense
						Sense referenceSense
							= (Sense)sense.GetLinkedToken(
							TagRelationEnum.SymbolOf);
						// A sense without its own lexemes borrows the default lexeme of the sense
						// it is SymbolOf. Failing that, it shows its own label.
						if (referenceSense != null
							&& referenceSense.GetLexemeCount(SearchLanguage) > 0)
						{
							bestLexeme = referenceSense.GetDefaultLexeme(SearchLanguage);
							if (bestLexeme != null)
								bestLabel = bestLexeme.LemmaFromParteme;
						}
						else
						{
							bestLexeme = null;
							bestLabel = sense.SafetyLabel;
						}
					}
					else
					{
						bestLexeme = sense.GetDefaultLexeme(SearchLanguage);
						if (bestLexeme != null)
							bestLabel = bestLexeme.LemmaFromParteme;
					}
				}
				else
				{
					bestLexeme = null;
					bestLabel = "";
				}
				if (Line1Language == null) bestLabel = "";
			}

			foreach (Symbol symbol in sense.Symbols)
			{
				if (SymbolPassesFilters(symbol))
				{
					if (Line1Language != null)
					{
						if (Line1Language != SearchLanguage || bestLexeme == null)
						{
							bestLabel = symbol.GetBestLabel(sense, Line1Language, false);
							if (bestLabel == null) bestLabel = "";
						}
					}
					if (Line2Language != null)
					{
						string label = symbol.GetBestLabel(sense, Line2Language, false);
						if (!String.IsNullOrEmpty(label))
						{
							bestLabel = String.Format("{0}\r\n{1}"
								, bestLabel, label);
						}
					}
					AddSymbolResult(symbol, sense, bestLexeme, bestScore
						, bestLabel, hasCapitalizationMismatch);
				}
			}
			return true;
		}
		/// <summary>
		/// Like SearchSenseForSymbols, but adds the sense's linked audio or video tokens. tokenType
		/// must be Audio or Video; any other value leaves tokenList null.
		/// </summary>
		public bool SearchSenseForMedia(Sense sense, TokenTypeEnum tokenType)
		{
			bool useLower = true;
			if (!SensePassesFilters(sense)) return false;
			if ((tokenType == TokenTypeEnum.Audio && sense.AudioCount == 0)
				|| (tokenType == TokenTypeEnum.Video && sense.VideoCount == 0))
				return false;
			float bestScore = 1;
			bool hasCapitalizationMismatch = false;
			string bestLabel = null;
			Lexeme bestLexeme = null;
			if (CurrentSearchTerm.Length > 0)
			{
				if (sense.GetLexemeCount(SearchLanguage) == 0) return false;
				bestScore = -1;

				float score = 0;
				foreach (Lexeme lexeme in sense.GetLexemes(SearchLanguage))
				{
					string label = lexeme.LemmaFromParteme;
					if (useLower && lexeme.ParentParteme.HasCapital)
						score = ScoreLabel(label.ToLower(), CurrentSearchTerm
							, CurrentSearchType, CurrentSearchRegex);
					else score = ScoreLabel(label, CurrentSearchTerm
						, CurrentSearchType, CurrentSearchRegex);

					if (useLower && score >= 4)
					{
						if (lexeme.ParentParteme.HasCapital)
						{
							if (!CurrentChangedCapitalization)
								hasCapitalizationMismatch = true;
							else if (UseCapitalizationTweaking)
								score += .001f;
						}
						else if (CurrentChangedCapitalization)
							hasCapitalizationMismatch = true;
						else if (UseCapitalizationTweaking)
							score += .001f;
					}

					if (score > bestScore)
					{
						bestLabel = label;
						bestScore = score;
						bestLexeme = lexeme;
					}
				}
			}
			else
			{
				if (SearchLanguage.HasSenses)
				{
					if (sense.GetLexemeCount(SearchLanguage) == 0)
					{
						//BestLabel should go the symbol of the referenced sense
						Sense referenceSense
							= (Sense)sense.GetLinkedToken(
							TagRelationEnum.SymbolOf);
						if (referenceSense != null
							&& referenceSense.GetLexemeCount(SearchLanguage) > 0)
						{
							bestLexeme = referenceSense.GetDefaultLexeme(SearchLanguage);
							if (bestLexeme != null)
								bestLabel = bestLexeme.LemmaFromParteme;
						}
						else
						{
							bestLexeme = null;
							bestLabel = sense.SafetyLabel;
						}
					}
					else
					{
						bestLexeme = sense.GetDefaultLexeme(SearchLanguage);
						if (bestLexeme != null)
							bestLabel = bestLexeme.LemmaFromParteme;
					}
				}
				else
				{
					bestLexeme = null;
					bestLabel = "";
				}
				if (Line1Language == null) bestLabel = "";
			}

			List<Token> tokenList = null;
			if (tokenType == TokenTypeEnum.Audio)
			{
				tokenList = sense.GetLinkedTokenList(TagRelationEnum.HasAudio);
			}
			else if (tokenType == TokenTypeEnum.Video)
			{
				tokenList = sense.GetLinkedTokenList(TagRelationEnum.HasVideo);
			}
			foreach (Token token in tokenList)
			{
				if (tokenType == TokenTypeEnum.Audio)
				{
					if (!AudioPassesFilters((Audio)token)) continue;
				}
				else if (tokenType == TokenTypeEnum.Video)
				{
					if (!VideoPassesFilters((Video)token)) continue;
				}
				string defaultLabel = null;
				if (bestLexeme != null)
				{
					defaultLabel = bestLexeme.LemmaFromParteme;
				}
				else
				{
					defaultLabel = sense.SafetyLabel;
				}
				// The label is built per token: from the best lexeme's lemma or the sense label,
				// then passed through GetBestLabelFromSense for the line languages.
				bestLabel = GetBestLabelFromSense(sense, defaultLabel);
				if (tokenType == TokenTypeEnum.Audio)
				{
					AddResult(tokenType, null, sense, bestLexeme, (Audio)token, null
						, bestScore, bestLabel, hasCapitalizationMismatch);
				}
				else if (tokenType == TokenTypeEnum.Video)
				{
					AddResult(tokenType, null, sense, bestLexeme, null, (Video)token
						, bestScore, bestLabel, hasCapitalizationMismatch);
				}
			}
			return true;
		}
		/// <summary>
		/// No scoring: every lexeme of the sense in the search language is added at score 1 with
		/// its lemma. AddResult merges lexemes of the same parteme into one result.
		/// </summary>
		public bool SearchSenseForPartemes(Sense sense)
		{
			if (!SensePassesFilters(sense)) return false;
			Lexeme[] lexemeList = sense.GetLexemes(SearchLanguage);
			if (lexemeList == null || lexemeList.Length == 0) return false;

			float bestScore = 1;
			Symbol defaultViableSymbol = sense.DefaultViableSymbol;
			foreach (Lexeme lexeme in lexemeList)
			{
				AddPartemeResult(defaultViableSymbol, sense, lexeme
					, bestScore, lexeme.LemmaFromParteme, false);
			}
			return true;
		}
		private SearchResult AddAudioResult(Audio audio
			, Sense sense, float matchScore, string bestLabel
			, bool hasCapitalizationMismatch)
		{
			return AddResult(TokenTypeEnum.Audio, null, sense, null, audio, null, matchScore
				, bestLabel, hasCapitalizationMismatch);
		}
		private SearchResult AddVideoResult(Video video
			, Sense sense, float matchScore, string bestLabel
			, bool hasCapitalizationMismatch)
		{
			return AddResult(TokenTypeEnum.Video, null, sense, null, null, video, matchScore
				, bestLabel, hasCapitalizationMismatch);
		}
		private SearchResult AddSymbolResult(Symbol symbol, Sense sense
			, Lexeme lexeme, float matchScore, string bestLabel
			, bool hasCapitalizationMismatch)
		{
			return AddResult(TokenTypeEnum.Symbol, symbol, sense, lexeme, null
				, null, matchScore, bestLabel, hasCapitalizationMismatch);
		}
		private SearchResult AddSenseResult(Sense sense
			, Lexeme lexeme, float matchScore, string bestLabel
			, bool hasCapitalizationMismatch)
		{
			return AddResult(TokenTypeEnum.Sense, null, sense, lexeme, null
				, null, matchScore, bestLabel, hasCapitalizationMismatch);
		}
		private SearchResult AddPartemeResult(Symbol symbol, Sense sense
			, Lexeme lexeme, float matchScore, string bestLabel
			, bool hasCapitalizationMismatch)
		{
			return AddResult(TokenTypeEnum.Parteme, symbol, sense, lexeme, null
				, null, matchScore, bestLabel, hasCapitalizationMismatch);
		}
		/// <summary>
		/// Builds a result, then looks for an earlier result for the same token of the given type,
		/// through the dictionaries or through IsMarked with a scan of ResultList. If one exists,
		/// the new data overwrites it when the sorter puts the new result first, and the earlier
		/// result is returned. Otherwise the new result is registered and appended.
		/// </summary>
		private SearchResult AddResult(TokenTypeEnum tokenType
			, Symbol symbol, Sense sense, Lexeme lexeme, Audio audio
			, Video video, float matchScore, string bestLabel
			, bool hasCapitalizationMismatch)
		{
			Parteme parteme = null;
			// Parteme results are keyed by the lexeme's parent parteme, not by the lexeme.
			if (lexeme != null)
				parteme = lexeme.ParentParteme;
			SearchResult result = new SearchResult(symbol, sense
				, lexeme, audio, video);
			result.MatchScore = matchScore;
			result.BestString = bestLabel;
			result.HasCapitalizationMismatch = hasCapitalizationMismatch;
			result.SearchSource = CurrentSearchSource;
			SearchResult existingResult = null;
			if (tokenType == TokenTypeEnum.Symbol)
			{
				if (symbol != null)
				{
					if (IsMultiThreaded)
					{
						SymbolToResultDictionary.TryGetValue(symbol.ID, out existingResult);
					}
					else if (symbol.IsMarked)
					{
						// BestResult gives direct access to a marked symbol's result. The list
						// scan is only the fallback when it is null.
						existingResult = symbol.BestResult;
						if (existingResult == null)
						{
							foreach (SearchResult searchResult in ResultList)
							{
								if (searchResult.Symbol == result.Symbol)
								{
									existingResult = searchResult;
									break;
								}
							}
						}
					}
					else symbol.IsMarked = true;
					if (existingResult != null
						&& DynamicMediaSorter.CompareResults(result, existingResult) < 0)
					{
						existingResult.MatchScore = matchScore;
						existingResult.Sense = sense;
						existingResult.Lexeme = lexeme;
						existingResult.Audio = audio;
						existingResult.Video = video;
						existingResult.BestString = bestLabel;
						existingResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
					}
				}
			}
			else if (tokenType == TokenTypeEnum.Sense)
			{
				if (sense != null)
				{
					if (IsMultiThreaded)
					{
						SenseToResultDictionary.TryGetValue(sense.ID, out existingResult);
					}
					else if (sense.IsMarked)
					{
						foreach (SearchResult searchResult in ResultList)
						{
							if (searchResult.Sense == result.Sense)
							{
								existingResult = searchResult;
								break;
							}
						}
					}
					else sense.IsMarked = true;
					if (existingResult != null
						&& DynamicMediaSorter.CompareResults(result, existingResult) < 0)
					{
						existingResult.MatchScore = matchScore;
						existingResult.Symbol = symbol;
						existingResult.Lexeme = lexeme;
						existingResult.BestString = bestLabel;
						existingResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
					}
				}
			}
			else if (tokenType == TokenTypeEnum.Parteme)
			{
				if (parteme != null)
				{
					// The parteme is stored in the Lexeme slot, so one result stands for all of
					// its lexemes and the scan below compares partemes.
					result.Lexeme = parteme;
					if (IsMultiThreaded)
					{
						PartemeToResultDictionary.TryGetValue(parteme.ID, out existingResult);
					}
					else if (parteme.IsMarked)
					{
						foreach (SearchResult searchResult in ResultList)
						{
							if (searchResult.Lexeme == result.Lexeme)
							{
								existingResult = searchResult;
								break;
							}
						}
					}
					else parteme.IsMarked = true;
					if (existingResult != null
						&& DynamicMediaSorter.CompareResults(result, existingResult) < 0)
					{
						existingResult.MatchScore = matchScore;
						existingResult.Symbol = symbol;
						existingResult.Sense = sense;
						existingResult.Audio = audio;
						existingResult.Video = video;
						existingResult.BestString = bestLabel;
						existingResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
					}
				}
			}
			else if (tokenType == TokenTypeEnum.Audio)
			{
				if (audio != null)
				{
					if (IsMultiThreaded)
					{
						AudioToResultDictionary.TryGetValue(audio.ID, out existingResult);
					}
					else if (audio.IsMarked)
					{
						foreach (SearchResult searchResult in ResultList)
						{
							if (searchResult.Audio == result.Audio)
							{
								existingResult = searchResult;
								break;
							}
						}
					}
					else audio.IsMarked = true;
					if (existingResult != null
						&& DynamicMediaSorter.CompareResults(result, existingResult) < 0)
					{
						existingResult.MatchScore = matchScore;
						existingResult.Symbol = symbol;
						existingResult.Sense = sense;
						existingResult.Lexeme = lexeme;
						existingResult.Video = video;
						existingResult.BestString = bestLabel;
						existingResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
					}
				}
			}
			else if (tokenType == TokenTypeEnum.Video)
			{
				if (video != null)
				{
					if (IsMultiThreaded)
					{
						VideoToResultDictionary.TryGetValue(video.ID, out existingResult);
					}
					else if (video.IsMarked)
					{
						foreach (SearchResult searchResult in ResultList)
						{
							if (searchResult.Video == result.Video)
							{
								existingResult = searchResult;
								break;
							}
						}
					}
					else video.IsMarked = true;
					if (existingResult != null
						&& DynamicMediaSorter.CompareResults(result, existingResult) < 0)
					{
						existingResult.MatchScore = matchScore;
						existingResult.Symbol = symbol;
						existingResult.Sense = sense;
						existingResult.Lexeme = lexeme;
						existingResult.Video = video;
						existingResult.BestString = bestLabel;
						existingResult.HasCapitalizationMismatch = hasCapitalizationMismatch;
					}
				}
			}
			// A merged match returns the earlier result; the new object is dropped without being
			// added.
			if (existingResult != null) return existingResult;
			if (IsMultiThreaded)
			{
				if (tokenType == TokenTypeEnum.Symbol)
				{
					if (symbol != null)
						SymbolToResultDictionary[symbol.ID] = result;
				}
				else if (tokenType == TokenTypeEnum.Sense)
				{
					if (sense != null)
						SenseToResultDictionary[sense.ID] = result;
				}
				else if (tokenType == TokenTypeEnum.Parteme)
				{
					if (parteme != null)
						PartemeToResultDictionary[parteme.ID] = result;
				}
				else if (tokenType == TokenTypeEnum.Audio)
				{
					if (audio != null)
						AudioToResultDictionary[audio.ID] = result;
				}
				else if (tokenType == TokenTypeEnum.Video)
				{
					if (video != null)
						VideoToResultDictionary[video.ID] = result;
				}
			}
			else
			{
				// Single-threaded mode records the newest result on its symbol for the fast lookup
				// above, whatever the token type.
				if (symbol != null) symbol.BestResult = result;
			}
			ResultList.Add(result);
			return result;
		}
		/// <summary>
		/// Scores the sense's own label and its simple labels in the search language, keeping the
		/// best; the sense label is displayed. Without a term, the line-1 default lemma is shown
		/// when one exists. A result with the same sense, no symbol and the same label is merged by
		/// raising its score, never lowering it.
		/// </summary>
		public bool SearchSenseForSense(Sense sense)
		{
			if (!SensePassesFilters(sense)) return false;
			float bestScore = 1;
			string bestLabel = null;
			if (CurrentSearchTerm.Length > 0)
			{
				bestLabel = sense.SafetyLabel;
				bestScore = ScoreLabel(sense.SafetyLabel.ToLower(), CurrentSearchTerm
					, CurrentSearchType, CurrentSearchRegex);
				// A simple label can only raise the score above the sense label's score; the
				// displayed label stays the sense label.
				List<string> labelList = sense.GetSimpleLabelList(SearchLanguage);
				if (labelList.Count > 0)
				{
					foreach (string label in labelList)
					{
						float score = ScoreLabel(label.ToLower(), CurrentSearchTerm
							, CurrentSearchType, CurrentSearchRegex);
						if (score > bestScore)
						{
							bestScore = score;
						}
					}
				}
			}
			else if (CurrentSearchType == SearchTypeEnum.IDList)
			{
				bestScore = 5;
			}
			if (bestScore >= 0)
			{
				SearchResult result = new SearchResult((Symbol)null, sense);
				result.MatchScore = bestScore;
				if (bestLabel == null)
				{
					Lexeme nextLexeme = sense.GetDefaultLexeme(Line1Language);
					if (nextLexeme == null)
						bestLabel = sense.SafetyLabel;
					else
					{
						bestLabel = nextLexeme.LemmaFromParteme;
						result.Lexeme = nextLexeme;
					}
				}
				result.BestString = bestLabel;
				result.SearchSource = CurrentSearchSource;
				bool isFound = false;
				if (IsMultiThreaded)
				{
					if (SenseToResultDictionary.ContainsKey(sense.ID))
					{
						foreach (SearchResult foundResult in ResultList)
						{
							if (foundResult.Sense == result.Sense
								&& foundResult.Symbol == result.Symbol
								&& foundResult.BestString == result.BestString)
							{
								if (result.MatchScore > foundResult.MatchScore)
									foundResult.MatchScore = bestScore;
								isFound = true;
								break;
							}
						}
					}
					else
					{
						SenseToResultDictionary[sense.ID] = result;
					}
				}
				else
				{
					if (sense.IsMarked)
					{
						foreach (SearchResult searchResult in ResultList)
						{
							if (searchResult.Sense == result.Sense
								&& searchResult.Symbol == result.Symbol
								&& searchResult.BestString == result.BestString)
							{
								if (result.MatchScore > searchResult.MatchScore)
									searchResult.MatchScore = bestScore;
								isFound = true;
								break;
							}
						}
					}
					else sense.IsMarked = true;
				}
				if (!isFound) ResultList.Add(result);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Makes sure Alphabetic, SymbolID and rules for symbol-focused, interesting tag classes
		/// exist, then moves the chosen rule to the front and re-sorts ResultList. Choosing the
		/// rule that is already first, with isReversible set, also reverses the order.
		/// </summary>
		public void ResetSortOrder(SortTypeEnum primarySortType, TagClass primaryTagClass, bool isReversible)
		{
			SortRule lastPrimarySortRule = null;
			if (DynamicMediaSorter.SortRuleList.Count > 0)
			{
				// The current first rule is captured before any rules are added, so the reversal
				// test sees the ordering in force before this call.
				lastPrimarySortRule = DynamicMediaSorter.SortRuleList[0];
			}
			DynamicMediaSorter.AddSortTypeIfNovel(SortTypeEnum.Alphabetic, (TagCore)null);
			DynamicMediaSorter.AddSortTypeIfNovel(SortTypeEnum.SymbolID, (TagCore)null);
			foreach (TagClass tagClass in ParentModel.TagBoss.TagClassList)
			{
				if (tagClass.HasFocus(TagFocusEnum.Symbol) && tagClass.IsInteresting)
				{
					// Tag classes that support compounds use the TagClassPlus sort type; the
					// others use TagClass.
					if (tagClass.SupportsCompound)
					{
						DynamicMediaSorter.AddSortTypeIfNovel(SortTypeEnum.TagClassPlus, (TagCore)tagClass);
					}
					else
					{
						DynamicMediaSorter.AddSortTypeIfNovel(SortTypeEnum.TagClass, (TagCore)tagClass);
					}
				}
			}

			if (isReversible && lastPrimarySortRule != null
				&& lastPrimarySortRule.SortType == primarySortType
				&& lastPrimarySortRule.TagCore == primaryTagClass)
			{
				DynamicMediaSorter.ReverseSort();
			}
			DynamicMediaSorter.PrioritizeSortRule(primarySortType, primaryTagClass);
			DynamicMediaSorter.ScoreResults(ResultList, this);
			ResultList.Sort(DynamicMediaSorter.CompareResults);

		}

		/// <summary>
		/// True if some static symbol filter has a non-negated family-tag rule for this tag. With
		/// no static symbol filters it returns false.
		/// </summary>
		public bool IsLibraryPassedStatically(TagCore tagCore)
		{
			if (StaticMediaFilter.SymbolFilterList.Count == 0) return false;
			foreach (Filter filter in StaticMediaFilter.SymbolFilterList)
			{
				foreach (FilterRule rule in filter.FilterRuleList)
				{
					if (rule.FilterType == FilterTypeEnum.FamilyTag
						&& !rule.IsNegated && rule.TagCore == tagCore)
					{
						return true;
					}
				}
			}
			return false;
		}
		public bool RemoveLibrary(TagCore tagCore)
		{
			foreach (Filter filter in StaticMediaFilter.SymbolFilterList)
			{
				foreach (FilterRule rule in filter.FilterRuleList)
				{
					if (rule.FilterType == FilterTypeEnum.FamilyTag
						&& !rule.IsNegated && rule.TagCore == tagCore)
					{
						// Returning straight after Remove avoids continuing a foreach over the
						// list that was just changed, which List enumeration does not allow; only
						// the first matching rule is removed.
						filter.FilterRuleList.Remove(rule);
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Only adds the rule; IsViable changes only when FilterTokensStatically runs again, for
		/// example through Prepare.
		/// </summary>
		public void PassLibrary(TagCore tagCore)
		{
			StaticMediaFilter.AddFamilyTag(tagCore);
		}

		//Only applies to rudimentary filters
		public void AddSimpleFilterComponent(TagCore tagCore)
		{
			// In a rudimentary filter each filter's first rule stands for one tag class. A tag of
			// a class already present replaces that rule's tag. Otherwise a new family-tag rule is
			// added with PassMissingTags turned off.
			if (!DynamicMediaFilter.IsRudimentary) return;
			foreach (Filter filter in DynamicMediaFilter.SymbolFilterList)
			{
				// Every filter here must have at least one rule, since the first rule is read
				// without a check.
				FilterRule rule = filter.FilterRuleList[0];
				if (rule.TagCore.TagClass == tagCore.TagClass)
				{
					rule.TagCore = tagCore;
					return;
				}
			}
			DynamicMediaFilter.AddFamilyTag(tagCore);
			DynamicMediaFilter.MostRecentFilterRule.PassMissingTags = false;
		}
		public bool RemoveSimpleFilterComponent(TagCore tagCore)
		{
			// Removes the first filter whose lead rule has the same tag class, whatever its tag,
			// and then resets the filter's pass-all flags.
			if (!DynamicMediaFilter.IsRudimentary) return false;
			for (int i = 0; i < DynamicMediaFilter.SymbolFilterList.Count; i++)
			{
				if (DynamicMediaFilter.SymbolFilterList[i].FilterRuleList[0]
					.TagCore.TagClass == tagCore.TagClass)
				{
					DynamicMediaFilter.SymbolFilterList.RemoveAt(i);
					DynamicMediaFilter.ResetPassAllFlags();
					return true;
				}
			}
			return false;
		}

		#endregion
		#region Scoring
		/// <summary>
		/// Returns the best ScoreLabel over the labels and the label that gave it; on a tie the
		/// earlier label is kept. A null array gives -1 and an empty label.
		/// </summary>
		public float ScoreLabels(string[] labels, string searchTerm
			, SearchTypeEnum searchType, Regex searchRegex, out string bestLabel)
		{
			bestLabel = "";
			if (labels == null) return -1;
			float bestScore = -1;
			float score = -1;
			for (int i = 0; i < labels.Length; i++)
			{
				score = ScoreLabel(labels[i], searchTerm, searchType, searchRegex);
				if (score > bestScore)
				{
					bestScore = score;
					bestLabel = labels[i];
				}
			}
			return bestScore;
		}
		/// <summary>
		/// Returns -1 for no match or an empty label, otherwise a score up to 5, with 4 or more for
		/// a whole word at the start of the label. Comparisons are case-sensitive, so callers
		/// lowercase the label to match the term. Types without a case, such as the alphacard
		/// types, return -1.
		/// </summary>
		public static float ScoreLabel(string label, string searchTerm
			, SearchTypeEnum searchType, Regex searchRegex)
		{
			if (label == null || label.Length == 0) return -1;
			float score = -1;
			switch (searchType)
			{
				case SearchTypeEnum.Anything:
				case SearchTypeEnum.IDList:
					score = 5;
					break;
				case SearchTypeEnum.LabelAnywhere:
					// LabelAnywhere scores only the first occurrence of the term.
					int anywhereIndex = label.IndexOf(searchTerm);
					if (anywhereIndex >= 0)
						score = GetFastMatchScore(label, searchTerm, anywhereIndex);
					break;
				case SearchTypeEnum.LabelStart:
					if (label.StartsWith(searchTerm))
						score = GetFastMatchScore(label, searchTerm, 0);
					break;
				case SearchTypeEnum.LabelExact:
					if (label.Equals(searchTerm))
						score = GetMatchScore(label, searchTerm, searchType);
					break;
				case SearchTypeEnum.LabelEnd:
					if (label.EndsWith(searchTerm))
						score = GetMatchScore(label, searchTerm, searchType);
					break;
				// Accepts an occurrence that starts the label or follows a space or hyphen. For
				// "cat" in "wildcat cat-food", index 4 (after "d") is rejected and index 8 (after
				// the space) is used.
				case SearchTypeEnum.WordStart:
					int wordStartIndex = label.IndexOf(searchTerm);
					while (wordStartIndex >= 0)
					{
						if (wordStartIndex == 0 || label[wordStartIndex - 1] == ' '
							|| label[wordStartIndex - 1] == '-') break;
						wordStartIndex = label.IndexOf(searchTerm, wordStartIndex + 1);
					}
					if (wordStartIndex >= 0)
						score = GetFastMatchScore(label, searchTerm, wordStartIndex);
					break;
				// Accepts an occurrence that starts the label or follows a space, and that ends
				// the label or is followed by a space or punctuation. For "ice" in "nice
				// ice-cream", index 1 is rejected and index 5, followed by a hyphen, is accepted.
				case SearchTypeEnum.WordExact:
					int wordExactIndex = label.IndexOf(searchTerm);
					while (wordExactIndex >= 0)
					{
						if (wordExactIndex == 0 || label[wordExactIndex - 1] == ' ')
						{
							int exactEnd = wordExactIndex + searchTerm.Length;
							if (exactEnd >= label.Length || label[exactEnd] == ' '
								|| Char.IsPunctuation(label[exactEnd])) break;
						}
						wordExactIndex = label.IndexOf(searchTerm, wordExactIndex + 1);
					}
					if (wordExactIndex >= 0)
						score = GetFastMatchScore(label, searchTerm, wordExactIndex);
					break;
				// WordEnd checks only the end of the occurrence, not its start.
				case SearchTypeEnum.WordEnd:
					int wordEndIndex = label.IndexOf(searchTerm);
					while (wordEndIndex >= 0)
					{
						int endEnd = wordEndIndex + searchTerm.Length;
						if (endEnd >= label.Length || label[endEnd] == ' '
							|| Char.IsPunctuation(label[endEnd])) break;
						wordEndIndex = label.IndexOf(searchTerm, wordEndIndex + 1);
					}
					if (wordEndIndex >= 0)
						score = GetFastMatchScore(label, searchTerm, wordEndIndex);
					break;
				case SearchTypeEnum.LabelWildcard:
				case SearchTypeEnum.LabelExpression:
					if (searchRegex == null) throw new Exception("Missing searchRegex.");
					if (searchRegex.IsMatch(label)) score = 5;
					break;
				case SearchTypeEnum.WordWildcard:
				case SearchTypeEnum.WordExpression:
					if (searchRegex == null) throw new Exception("Missing searchRegex.");
					// Each part of the label split on spaces and commas is tested; any match
					// scores 5.
					foreach (string word in label.Split(' ', ','))
					{
						if (searchRegex.IsMatch(word))
						{
							score = 5;
							break;
						}
					}
					break;
			}
			return score;
		}
		/// <summary>
		/// Tiers by position. Terms of 1 or 2 characters score 5 for an equal-length match at 0, 2
		/// plus the length ratio at the start, and the ratio elsewhere. Longer terms at a word
		/// start score 4 (label start) or 3 plus the ratio for a whole word, and 2 or 1 plus a
		/// weighted prefix share for part of a word. Elsewhere they score the ratio.
		/// </summary>
		public static float GetFastMatchScore(string label, string searchTerm, int index)
		{
			if (searchTerm.Length < 3)
			{
				if (index == 0)
				{
					if (searchTerm.Length == label.Length) return 5;
					return 2 + (float)searchTerm.Length / label.Length;
				}
				return (float)searchTerm.Length / label.Length;
			}
			if (index == 0 || label[index - 1] == ' ')
			{
				int termEnd = index + searchTerm.Length;
				if (termEnd > label.Length) termEnd = label.Length;
				int wordEnd = label.IndexOf(' ', termEnd);
				if (wordEnd < 0) wordEnd = label.Length;
				// For "cat food" with "cat" at 0, the word ends at 3, so the score is 4 + 3/8 =
				// 4.375. "cat" against "cat" gives 4 + 1 = 5.
				if (index + searchTerm.Length == wordEnd)
				{
					if (index == 0) return 4 + (float)searchTerm.Length / label.Length;
					return 3 + (float)searchTerm.Length / label.Length;
				}
				if (index == 0)
					return 2 + 0.8f * searchTerm.Length / (wordEnd - index)
						+ 0.2f * searchTerm.Length / label.Length;
				// For "foo" at 4 in "cat food", the word ends at 8, so the score is 1 + 0.8 * 3/4
				// + 0.2 * 3/8 = 1.675.
				return 1 + 0.8f * searchTerm.Length / (wordEnd - index)
					+ 0.2f * searchTerm.Length / label.Length;
			}
			return (float)searchTerm.Length / label.Length;
		}
		/// <summary>
		/// ScoreLabel uses this for LabelExact and LabelEnd hits. An empty label gives 0 rather
		/// than -1, and an empty term or equal lengths give 5 before the type is considered.
		/// </summary>
		public static float GetMatchScore(string label, string searchTerm, SearchTypeEnum searchType)
		{
			if (label == null || label.Length == 0) return 0;
			if (searchTerm == null || searchTerm.Length == 0) return 5;
			if (searchTerm.Length == label.Length) return 5;
			switch (searchType)
			{
				case SearchTypeEnum.Anything:
				case SearchTypeEnum.IDList:
					return 1;
				case SearchTypeEnum.LabelAnywhere:
				case SearchTypeEnum.LabelStart:
				case SearchTypeEnum.WordStart:
					if (searchTerm.Length < 3)
					{
						if (label.StartsWith(searchTerm))
							return 2 + (float)searchTerm.Length / label.Length;
						return (float)searchTerm.Length / label.Length;
					}
					int index = 0;
					if (searchType != SearchTypeEnum.LabelStart)
						index = label.IndexOf(searchTerm);
					return GetFastMatchScore(label, searchTerm, index);
				case SearchTypeEnum.LabelExact:
					return 5;
				case SearchTypeEnum.LabelEnd:
					// A LabelEnd score is the share of the label covered, for example "dog" in
					// "hotdog" scores 3/6 = 0.5.
					return (float)searchTerm.Length / label.Length;
				case SearchTypeEnum.WordExact:
					if (label.StartsWith(searchTerm))
						return 4 + (float)searchTerm.Length / label.Length;
					return 3 + (float)searchTerm.Length / label.Length;
				case SearchTypeEnum.WordEnd:
					if (label.StartsWith(searchTerm))
						return 0.3f + (float)searchTerm.Length / label.Length;
					return (float)searchTerm.Length / label.Length;
				case SearchTypeEnum.LabelWildcard:
				case SearchTypeEnum.LabelExpression:
					return 5;
				case SearchTypeEnum.WordWildcard:
				case SearchTypeEnum.WordExpression:
					return 5;
				default:
					return 0;
			}
		}
		public static float ScorePartemeSound(Parteme parteme, string searchTerm
			, SearchTypeEnum searchType, Regex searchRegex)
		{
			return 5;
		}
		/// <summary>
		/// Resets every Current* property for a new term and lowercases it unless phonology search
		/// is on. It records whether lowercasing changed it, for example "Paris" becomes "paris"
		/// with the flag set. TweakSearchType then interprets the remaining syntax.
		/// </summary>
		public void PrepareSearchParameters(string searchTerm, SearchTypeEnum searchType)
		{
			if (searchTerm == null) searchTerm = "";
			CurrentRawSearchTerm = searchTerm;
			CurrentRawSearchType = searchType;
			CurrentChangedCapitalization = false;
			if (UseLowercaseSearch && !UsePhonologySearch && searchTerm.Length > 0)
			{
				searchTerm = searchTerm.ToLower();
				if (String.CompareOrdinal(searchTerm, CurrentRawSearchTerm) != 0)
					CurrentChangedCapitalization = true;
			}
			CurrentSearchTerm = searchTerm;
			CurrentSearchType = searchType;
			CurrentSearchSource = SearchSourceEnum.Raw;
			CurrentSearchRegex = null;
			CurrentSearchIDList = null;
			CurrentTargetPOS = PartOfSpeech.All;
			CurrentUsePhonologySearch = UsePhonologySearch;
			// Clearing the ID filters stops a previous ID list from restricting the new search.
			DynamicMediaFilter.ResetIDFilters();
			TweakSearchType();
		}
		//Removes the first and last characters of the search terms
		private void TrimSearchTermEnds()
		{
			// Both terms are trimmed together so the raw term stays aligned with the normalized
			// one; callers first check for a length over 2.
			CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
			CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1, CurrentRawSearchTerm.Length - 2);
		}
		/// <summary>
		/// Runs in three stages: surrounding quotes force exact types, wildcard syntax changes the
		/// type when AllowWildcardsAlways is set, and the final type is turned into a regex, an ID
		/// list or Anything. For example "\"new york\"" as LabelAnywhere becomes LabelExact "new
		/// york", and "'cat'" becomes WordExact "cat".
		/// </summary>
		private void TweakSearchType()
		{
			switch (CurrentSearchType)
			{
				case SearchTypeEnum.LabelAnywhere:
				case SearchTypeEnum.LabelStart:
				case SearchTypeEnum.LabelExact:
				case SearchTypeEnum.LabelEnd:
					if (CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith("\"")
						&& CurrentSearchTerm.EndsWith("\""))
					{
						CurrentSearchType = SearchTypeEnum.LabelExact;
						TrimSearchTermEnds();
					}
					else if (CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith("'")
						&& CurrentSearchTerm.EndsWith("'"))
					{
						CurrentSearchType = SearchTypeEnum.WordExact;
						TrimSearchTermEnds();
					}
					break;
				case SearchTypeEnum.WordStart:
				case SearchTypeEnum.WordExact:
				case SearchTypeEnum.WordEnd:
					if (CurrentSearchTerm.Length > 2
						&& ((CurrentSearchTerm.StartsWith("\"") && CurrentSearchTerm.EndsWith("\""))
						|| (CurrentSearchTerm.StartsWith("'") && CurrentSearchTerm.EndsWith("'"))))
					{
						CurrentSearchType = SearchTypeEnum.WordExact;
						TrimSearchTermEnds();
					}
					break;
			}

			if (AllowWildcardsAlways)
			{
				switch (CurrentSearchType)
				{
					case SearchTypeEnum.LabelAnywhere:
					case SearchTypeEnum.LabelStart:
					case SearchTypeEnum.LabelExact:
					case SearchTypeEnum.LabelEnd:
						TweakLabelWildcards();
						break;
					case SearchTypeEnum.WordStart:
					case SearchTypeEnum.WordExact:
					case SearchTypeEnum.WordEnd:
						TweakWordWildcards();
						break;
				}
			}

			switch (CurrentSearchType)
			{
				case SearchTypeEnum.LabelWildcard:
				case SearchTypeEnum.WordWildcard:
					// A wildcard term without "*" or "?" is searched as the exact type instead.
					if (CurrentSearchTerm.IndexOf('*') < 0 && CurrentSearchTerm.IndexOf('?') < 0)
					{
						if (CurrentSearchType == SearchTypeEnum.LabelWildcard)
							CurrentSearchType = SearchTypeEnum.LabelExact;
						else CurrentSearchType = SearchTypeEnum.WordExact;
						return;
					}
					// The term is escaped, then "*" and "?" are restored as ".*" and "." and the
					// pattern is anchored; "c?t*" becomes "^c.t.*$".
					CurrentSearchRegex = new Regex("^" + Regex.Escape(CurrentSearchTerm)
						.Replace("\\*", ".*").Replace("\\?", ".") + "$");
					return;
				case SearchTypeEnum.LabelAlphacard:
				case SearchTypeEnum.WordAlphacard:
					// Without "*", "?", "C", "V" or "D" there is nothing to expand, so the exact
					// type is used. The capitals survive because "%" terms are taken from the raw,
					// un-lowercased term.
					if (CurrentSearchTerm.IndexOfAny(new char[] { '*', '?', 'C', 'V', 'D' }) < 0)
					{
						if (CurrentSearchType == SearchTypeEnum.LabelAlphacard)
							CurrentSearchType = SearchTypeEnum.LabelExact;
						else CurrentSearchType = SearchTypeEnum.WordExact;
						return;
					}
					// The alphacard becomes a wildcard type so ScoreLabel's wildcard branch
					// applies the built regex.
					CurrentSearchRegex = CreateAlphacardRegex(CurrentSearchTerm, SearchLanguage.IsEnglish);
					if (CurrentSearchType == SearchTypeEnum.LabelAlphacard)
						CurrentSearchType = SearchTypeEnum.LabelWildcard;
					else CurrentSearchType = SearchTypeEnum.WordWildcard;
					return;
				case SearchTypeEnum.LabelExpression:
				case SearchTypeEnum.WordExpression:
					try
					{
						CurrentSearchRegex = new Regex(CurrentSearchTerm);
					}
					catch (ArgumentException)
					{
						Console.WriteLine("Illegal regular expression");
						// An invalid expression is replaced by a pattern matching any label that
						// contains a word character.
						CurrentSearchRegex = new Regex("[\\w]");
					}
					break;
				default:
					if (CurrentSearchTerm.Length == 0)
					{
						// An empty term becomes Anything, which ScoreLabel scores 5 for every
						// non-empty label.
						CurrentSearchType = SearchTypeEnum.Anything;
						return;
					}
					if (CurrentSearchTerm.Length > 1 && CurrentSearchTerm.StartsWith("#")
						&& Char.IsNumber(CurrentSearchTerm[1]))
					{
						// Pieces are split on tabs, spaces and commas. "a-b" adds a through b and
						// "a+n" adds a through a+n, while malformed pieces are skipped. "#3 7-9
						// 20+2" gives 3, 7, 8, 9, 20, 21, 22, and the term is blanked.
						string[] idTerms = CurrentSearchTerm.Substring(1).Split(new char[] { '\t', ' ', ',' }
							, StringSplitOptions.RemoveEmptyEntries);
						CurrentSearchIDList = new List<int>();
						foreach (string idTerm in idTerms)
						{
							try
							{
								if (idTerm.Contains("-"))
								{
									string[] bounds = idTerm.Split('-');
									if (bounds.Length == 2)
									{
										int firstID = Convert.ToInt32(bounds[0]);
										int lastID = Convert.ToInt32(bounds[1]);
										for (int id = firstID; id <= lastID; id++)
											CurrentSearchIDList.Add(id);
									}
								}
								else if (idTerm.Contains("+"))
								{
									string[] parts = idTerm.Split('+');
									if (parts.Length == 2)
									{
										int firstID = Convert.ToInt32(parts[0]);
										int lastID = firstID + Convert.ToInt32(parts[1]);
										for (int id = firstID; id <= lastID; id++)
											CurrentSearchIDList.Add(id);
									}
								}
								else
								{
									CurrentSearchIDList.Add(Convert.ToInt32(idTerm));
								}
							}
							catch
							{
								//Malformed IDs are skipped
							}
						}
						CurrentSearchType = SearchTypeEnum.IDList;
						CurrentSearchTerm = "";
						return;
					}
					// "@n" selects n, "@n-m" selects n through m, and "@n-" runs up to the ID of
					// the last sense in SenseList. A reversed range such as "@5-3" is clamped to
					// just 5.
					if (CurrentSearchTerm.Length > 1 && CurrentSearchTerm[0] == '@'
						&& Char.IsNumber(CurrentSearchTerm[1])
						&& new Regex("^@[0-9]+(-[0-9]*)?$").IsMatch(CurrentSearchTerm))
					{
						string[] bounds = CurrentSearchTerm.Substring(1).Split('-');
						int firstID = Convert.ToInt32(bounds[0]);
						int lastID = firstID;
						if (bounds.Length > 1)
						{
							if (bounds[1].Length > 0)
								lastID = Convert.ToInt32(bounds[1]);
							else
								lastID = ParentModel.SenseBoss.SenseList[ParentModel.SenseCount - 1].ID;
							if (lastID < firstID) lastID = firstID;
						}
						CurrentSearchIDList = new List<int>();
						for (int id = firstID; id <= lastID; id++)
							CurrentSearchIDList.Add(id);
						CurrentSearchType = SearchTypeEnum.IDList;
					}
					break;
			}
		}
		/// <summary>
		/// "%x" becomes an alphacard taken from the raw term, "[x]" a label expression and "{x}" a
		/// word expression. Terms with "*" are reduced where possible: "cat*" becomes LabelStart
		/// "cat", "*cat" becomes LabelEnd "cat" and "*cat*" as LabelExact becomes LabelAnywhere
		/// "cat". Anything else, such as "c*t", stays LabelWildcard.
		/// </summary>
		private void TweakLabelWildcards()
		{
			if (CurrentSearchTerm.StartsWith("%") && CurrentSearchTerm.Length > 1)
			{
				// The raw term is used so alphacard capitals such as "C" and "V" survive the
				// earlier lowercasing.
				CurrentSearchTerm = CurrentRawSearchTerm.Substring(1);
				CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1);
				if (UseRubiconExtensions)
				{
					if (CurrentSearchType == SearchTypeEnum.LabelAnywhere)
					{
						if (CurrentSearchTerm[0] != '*')
						{
							CurrentSearchTerm = "*" + CurrentSearchTerm;
							CurrentRawSearchTerm = "*" + CurrentRawSearchTerm;
						}
						if (CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '*')
						{
							CurrentSearchTerm += "*";
							CurrentRawSearchTerm += "*";
						}
					}
					else if (CurrentSearchType == SearchTypeEnum.LabelStart)
					{
						if (CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '*')
						{
							CurrentSearchTerm += "*";
							CurrentRawSearchTerm += "*";
						}
					}
					else if (CurrentSearchType == SearchTypeEnum.LabelEnd
						&& CurrentSearchTerm[0] != '*')
					{
						CurrentSearchTerm = "*" + CurrentSearchTerm;
						CurrentRawSearchTerm = "*" + CurrentRawSearchTerm;
					}
				}
				CurrentSearchType = SearchTypeEnum.LabelAlphacard;
				return;
			}
			if (CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith("[")
				&& CurrentSearchTerm.EndsWith("]"))
			{
				CurrentSearchType = SearchTypeEnum.LabelExpression;
				TrimSearchTermEnds();
				return;
			}
			if (CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith("{")
				&& CurrentSearchTerm.EndsWith("}"))
			{
				CurrentSearchType = SearchTypeEnum.WordExpression;
				TrimSearchTermEnds();
				return;
			}
			// In label mode only "*" triggers a wildcard; a "?" alone keeps the plain type.
			if (!CurrentSearchTerm.Contains("*")) return;
			if ((CurrentSearchType == SearchTypeEnum.LabelStart
				|| CurrentSearchType == SearchTypeEnum.LabelExact)
				&& CurrentSearchTerm.IndexOf('*') == CurrentSearchTerm.Length - 1)
			{
				CurrentSearchTerm = CurrentSearchTerm.Substring(0, CurrentSearchTerm.Length - 1);
				CurrentSearchType = SearchTypeEnum.LabelStart;
				return;
			}
			if ((CurrentSearchType == SearchTypeEnum.LabelEnd
				|| CurrentSearchType == SearchTypeEnum.LabelExact)
				&& CurrentSearchTerm.LastIndexOf('*') == 0)
			{
				CurrentSearchTerm = CurrentSearchTerm.Substring(1);
				CurrentSearchType = SearchTypeEnum.LabelEnd;
				return;
			}
			if (CurrentSearchType == SearchTypeEnum.LabelExact && CurrentSearchTerm.Length > 2
				&& CurrentSearchTerm[0] == '*'
				&& CurrentSearchTerm[CurrentSearchTerm.Length - 1] == '*'
				&& CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2).IndexOf('*') < 0)
			{
				CurrentSearchTerm = CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2);
				CurrentSearchType = SearchTypeEnum.LabelAnywhere;
				return;
			}
			// With the extensions, a LabelAnywhere "c*t" becomes "*c*t*", so the anchored regex
			// can still match inside a label.
			if (UseRubiconExtensions)
			{
				if (CurrentSearchType == SearchTypeEnum.LabelAnywhere)
				{
					if (CurrentSearchTerm[0] != '*')
						CurrentSearchTerm = "*" + CurrentSearchTerm;
					if (CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '*')
						CurrentSearchTerm += "*";
				}
				else if (CurrentSearchType == SearchTypeEnum.LabelStart)
				{
					if (CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '*')
						CurrentSearchTerm += "*";
				}
				else if (CurrentSearchType == SearchTypeEnum.LabelEnd
					&& CurrentSearchTerm[0] != '*')
				{
					CurrentSearchTerm = "*" + CurrentSearchTerm;
				}
			}
			CurrentSearchType = SearchTypeEnum.LabelWildcard;
		}
		/// <summary>
		/// Word version of TweakLabelWildcards. Here "?" also counts as a wildcard unless it is the
		/// last character, so "c?t" becomes a wildcard while "cat?" keeps its plain type.
		/// </summary>
		private void TweakWordWildcards()
		{
			if (CurrentSearchTerm.StartsWith("%") && CurrentSearchTerm.Length > 1)
			{
				CurrentSearchType = SearchTypeEnum.WordAlphacard;
				CurrentSearchTerm = CurrentRawSearchTerm.Substring(1);
				CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1);
				return;
			}
			if ((CurrentSearchTerm.Length > 2 && CurrentSearchTerm.StartsWith("[")
				&& CurrentSearchTerm.EndsWith("]"))
				|| (CurrentSearchTerm.StartsWith("{") && CurrentSearchTerm.EndsWith("}")))
			{
				CurrentSearchType = SearchTypeEnum.WordExpression;
				TrimSearchTermEnds();
				return;
			}
			if (!CurrentSearchTerm.Contains("*")
				&& !(CurrentSearchTerm.Contains("?")
				&& CurrentSearchTerm[CurrentSearchTerm.Length - 1] != '?')) return;
			if ((CurrentSearchType == SearchTypeEnum.WordStart
				|| CurrentSearchType == SearchTypeEnum.WordExact)
				&& CurrentSearchTerm.IndexOf('*') == CurrentSearchTerm.Length - 1)
			{
				CurrentSearchTerm = CurrentSearchTerm.Substring(0, CurrentSearchTerm.Length - 1);
				CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(0, CurrentRawSearchTerm.Length - 1);
				CurrentSearchType = SearchTypeEnum.WordStart;
				return;
			}
			if ((CurrentSearchType == SearchTypeEnum.WordEnd
				|| CurrentSearchType == SearchTypeEnum.WordExact)
				&& CurrentSearchTerm.LastIndexOf('*') == 0)
			{
				CurrentSearchTerm = CurrentSearchTerm.Substring(1);
				CurrentRawSearchTerm = CurrentRawSearchTerm.Substring(1);
				CurrentSearchType = SearchTypeEnum.WordEnd;
				return;
			}
			if (CurrentSearchType == SearchTypeEnum.WordExact && CurrentSearchTerm.Length > 2
				&& CurrentSearchTerm[0] == '*'
				&& CurrentSearchTerm[CurrentSearchTerm.Length - 1] == '*'
				&& CurrentSearchTerm.Substring(1, CurrentSearchTerm.Length - 2).IndexOf('*') < 0)
			{
				// A "*x*" word search becomes a label-anywhere search, and both terms are trimmed.
				TrimSearchTermEnds();
				CurrentSearchType = SearchTypeEnum.LabelAnywhere;
				return;
			}
			CurrentSearchType = SearchTypeEnum.WordWildcard;
		}
		//C stands for a consonant, V for a vowel and DD for a doubled consonant
		public static Regex CreateAlphacardRegex(string alphacard, bool isEnglish)
		{
			string pattern = Regex.Escape(alphacard).Replace("\\*", ".*").Replace("\\?", ".");
			if (isEnglish)
			{
				return new Regex("^" + pattern.Replace("C", "[bcçdfghjklmnñpqrstvwxyz]")
					.Replace("V", "[aeéiou]")
					.Replace("DD", "(bb|cc|dd|ff|gg|hh|jj|kk|ll|mm|nn|pp|qq|rr|ss|tt|vv|ww|xx|zz)") + "$");
			}
			return new Regex("^" + pattern.Replace("C", "[bcçdfghjklmnñpqrstvwxyz]")
				.Replace("V", "[aáàâäåeéèêëiíìîïoóòôöuúùûü]")
				.Replace("DD", "(bb|cc|dd|ff|gg|hh|jj|kk|ll|mm|nn|pp|qq|rr|ss|ß|tt|vv|ww|xx|zz)") + "$");
		}
		/// <summary>
		/// Gives a lowercase label the case the user typed, when the label equals or starts with
		/// the lowercased literal and no regex is in use. "Par" turns "paris" into "Paris", and
		/// "NYC" (all capitals, more than 2 characters) turns "nyc" into "NYC". LiteralSearchTerm
		/// must not be null.
		/// </summary>
		public string GetCaseCorrectedLabel(string label)
		{
			string lowerLiteral = LiteralSearchTerm.ToLower();
			if (UseLowercaseSearch && LiteralSearchTerm.Length > 1 && label.Length > 1
				&& CurrentSearchRegex == null)
			{
				if (label.Equals(lowerLiteral) || label.StartsWith(lowerLiteral))
				{
					if (Char.IsUpper(LiteralSearchTerm[0]) && !Char.IsUpper(LiteralSearchTerm[1]))
					{
						label = Char.ToUpper(label[0]).ToString() + label.Substring(1);
					}
					else if (LiteralSearchTerm.Length > 2)
					{
						string upperLiteral = LiteralSearchTerm.ToUpper();
						if (LiteralSearchTerm.Equals(upperLiteral))
							label = label.ToUpper();
					}
				}
			}
			return label;
		}
		#endregion
		#region Criteria Management
		/// <summary>
		/// PrimaryLanguage falls back to DefaultLanguage when there is no line-1 language. The
		/// sorter's active language comes from the culture settings, not from these arguments.
		/// </summary>
		private void SetLanguages(Language searchLanguage, Language line1Language
			, Language line2Language)
		{
			PrimaryLanguage = line1Language != null ? line1Language : DefaultLanguage;
			SearchLanguage = searchLanguage;
			SearchLemmaBoss = searchLanguage.LemmaBoss;
			Line1Language = line1Language;
			Line2Language = line2Language;
			DynamicMediaSorter.ActiveLanguage = ParentModel.CultureBoss.ActiveLanguage;
		}
		public void SetSearchLanguage(Language searchLanguage)
		{
			SetLanguages(searchLanguage, searchLanguage, null);
		}
		public void SetStandardSenseSort()
		{
			DynamicMediaSorter.ClearAll();
			DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);
		}
		public void SetStandardPartemeSort()
		{
			DynamicMediaSorter.ClearAll();
			DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);
			DynamicMediaSorter.AddSortType(SortTypeEnum.PartemeFrequency);
		}
		//Even when Active Language = Search Language
		public void SetStandardSort(List<string> styleList)
		{
			DynamicMediaSorter.ClearAll();
			DynamicMediaSorter.AddSortType(SortTypeEnum.MatchPerfect);
			DynamicMediaSorter.AddSortType(SortTypeEnum.Origin);
			DynamicMediaSorter.AddSortType(SortTypeEnum.MatchClass);
			DynamicMediaSorter.AddSortType(SortTypeEnum.Source);
			DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);
			DynamicMediaSorter.AddSortType(SortTypeEnum.PartemeInLemmaOrder);
			DynamicMediaSorter.AddSortType(SortTypeEnum.LexemeInPartemeOrder);
			DynamicMediaSorter.AddSortType(SortTypeEnum.SenseID);
			foreach (string style in styleList)
			{
				SortRule sortRule = new SortRule(SortTypeEnum.TagClassStyle);
				sortRule.Style = style;
				sortRule.TagCore = ParentModel.TagBoss.GetTagClass("Library");
				DynamicMediaSorter.AddSortRule(sortRule);
			}
			if (TertiaryOrderList != null)
			{
				foreach (string tagPath in TertiaryOrderList)
				{
					SortRule rule = DynamicMediaSorter.AddSortExactTag(tagPath);
					if (rule != null && rule.TagFocus == TagFocusEnum.Generic)
						rule.TagFocus = TagFocusEnum.Symbol;
				}
			}
			DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolInSenseOrder);
			DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolID);
		}
		//Even when Active Language = Search Language
		public void SetStandardSort(List<TagCore> libraryTagCoreList)
		{
			DynamicMediaSorter.ClearAll();
			DynamicMediaSorter.AddSortType(SortTypeEnum.MatchPerfect);
			DynamicMediaSorter.AddSortType(SortTypeEnum.Origin);
			DynamicMediaSorter.AddSortType(SortTypeEnum.MatchClass);
			DynamicMediaSorter.AddSortType(SortTypeEnum.Source);
			DynamicMediaSorter.AddSortType(SortTypeEnum.Alphabetic);
			DynamicMediaSorter.AddSortType(SortTypeEnum.PartemeInLemmaOrder);
			DynamicMediaSorter.AddSortType(SortTypeEnum.LexemeInPartemeOrder);
			DynamicMediaSorter.AddSortType(SortTypeEnum.SenseID);
			foreach (TagCore tagCore in libraryTagCoreList)
			{
				DynamicMediaSorter.AddSortTag(tagCore, true);
			}
			if (TertiaryOrderList != null)
			{
				foreach (string tagPath in TertiaryOrderList)
				{
					SortRule rule = DynamicMediaSorter.AddSortExactTag(tagPath);
					if (rule != null && rule.TagFocus == TagFocusEnum.Generic)
						rule.TagFocus = TagFocusEnum.Symbol;
				}
			}
			DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolInSenseOrder);
			DynamicMediaSorter.AddSortType(SortTypeEnum.SymbolID);
		}
		#endregion
	}
}
