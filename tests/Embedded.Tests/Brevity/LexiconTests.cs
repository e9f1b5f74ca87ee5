/*
 * Tests the Brevity language model: a model of three symbols is built in memory, saved in binary
 * or XML form under a temporary path, loaded into a fresh model with the start-up calls, then
 * checked for partemes, labels, tags, affix rules, pronunciations, searches and languages. Each
 * test builds its own model. Searches go through NewSearch and Find, which read back each result's
 * BestString. Affix rules come from the Data folder beside this source file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Brevity;
using Xunit;

namespace Embedded.Tests.Brevity
{
	public class LexiconTests
	{
		/// <summary>
		/// CallerFilePath fills sourcePath with this file's path at compile time, so Data is found
		/// beside the source, not beside the built assembly; pass no argument.
		/// </summary>
		private static string DataFolder([CallerFilePath] string sourcePath = "") =>
			Path.Combine(Path.GetDirectoryName(sourcePath), "Data");

		/// <summary>
		/// Every save and load gets the same three flags, so each reader is set up as its writer
		/// was.
		/// </summary>
		private static SerializationContext Context() =>
			new SerializationContext { LoadTagDefinitions = true, IncludeTagDefinitions = true, SortPartemes = true };

		/// <summary>An empty model whose English lemmas load the test affix rules, as the program sets one up.</summary>
		private static LanguageModel NewModel()
		{
			var model = new LanguageModel("Test") { PartemeLazyIndexing = true };
			model.CultureBoss.SetCapabilities(DataFolder(), DataFolder());
			new LemmaBoss(model.CultureBoss.CurrentLanguage, model);
			model.CultureBoss.ReIndexInUseLanguages();
			return model;
		}

		/// <summary>Symbols "cat" (Cat:Animals), "box" (Cat:Things, Warning:Explicit) and "bake", each with a sense and a lexeme.</summary>
		private static LanguageModel BuildModel()
		{
			var model = NewModel();
			var english = model.CultureBoss.CurrentLanguage;
			model.TagBoss.CreateTagCore(@"Legacy:Label\en-US").TagClass.SupportsValue = true;
			// Later tests rely on these ids: GetSymbol(2) must be box, and the id list "#1 3" must
			// find cat and bake.
			AddSymbol(model, english, 1, "cat", PartOfSpeech.Noun, model.TagBoss.CreateTagCore("Cat:Animals"));
			AddSymbol(model, english, 2, "box", PartOfSpeech.Noun, model.TagBoss.CreateTagCore("Cat:Things"), model.TagBoss.CreateTagCore("Warning:Explicit"));
			AddSymbol(model, english, 3, "bake", PartOfSpeech.Verb);
			// numbers the tags, which the writers store as keys
			model.InitializeAfterLoad();
			return model;
		}

		// A symbol with its labels, tags, sense and lexeme; the symbol search tests write their lexicon with it too.
		internal static void AddSymbol(LanguageModel model, Language language, int id, string word, PartOfSpeech pos, params TagCore[] tags)
		{
			var symbol = new Symbol(id, model) { SafetyLabel = word };
			symbol.SetLabels(word, language);
			foreach (var tag in tags)
				symbol.AddTag(tag);
			model.SymbolBoss.AddSymbol(symbol);
			var lexeme = language.LemmaBoss.AddLexeme(word, pos, QualifierEnum.None);
			// One sense joins the one symbol to the one lexeme; the round-trip test reads the
			// lemma back through that sense.
			model.SenseBoss.AddSense(new List<Symbol> { symbol }, new List<Lexeme> { lexeme }, language);
		}

		/// <summary>Saves a built model, then loads it into a new one the way the program's startup does.</summary>
		private static LanguageModel RoundTrip(Action<LanguageModel, string> save, Action<LanguageModel, string> load)
		{
			// The binary writer uses this name as a file and the XML writer as a folder, so the
			// finally block removes whichever was made; File.Delete does nothing when no file
			// exists.
			var path = Path.Combine(Path.GetTempPath(), "brevity-" + Guid.NewGuid().ToString("N"));
			try
			{
				save(BuildModel(), path);
				var model = new LanguageModel("Loaded") { PartemeLazyIndexing = true };
				model.CultureBoss.SetCapabilities(DataFolder(), DataFolder());
				load(model, path);
				model.InitializeAfterLoad();
				model.UpdateReferences();
				model.CultureBoss.SetSymbolLanguages((Language[])null);
				model.SymbolBoss.SetAllSearchLabels(true, DictionaryStyleEnum.None);
				model.CultureBoss.ReIndexInUseLanguages();
				return model;
			}
			finally
			{
				if (Directory.Exists(path)) Directory.Delete(path, true);
				else File.Delete(path);
			}
		}

		private static LanguageModel BinaryRoundTrip() =>
			RoundTrip((m, p) => m.SaveToBinary(p, Context()), (m, p) => m.LoadFromBinary(p, Context()));

		/// <summary>
		/// SaveToXML needs the folder to exist. Tags.xml is read before the sense, symbol and
		/// English lemma files, under the names the loader expects.
		/// </summary>
		private static LanguageModel XmlRoundTrip() =>
			RoundTrip((m, p) => { Directory.CreateDirectory(p); m.SaveToXML(p, false, Token.CurrentFileVersion, Context()); },
				(m, p) =>
				{
					m.TagBoss.LoadTagDefinitionsFromXML(Path.Combine(p, "Tags.xml"), Context());
					foreach (var name in new[] { "Senses", "Symbols", "Lemmas English" })
						m.LoadFromXML(Path.Combine(p, name + ".xml"), Context());
				});

		private static SearchBoss NewSearch(LanguageModel model)
		{
			var search = new SearchBoss(model, TokenTypeEnum.Symbol, model.CultureBoss.CurrentLanguage, false);
			search.SetSearchLanguage(model.CultureBoss.CurrentLanguage);
			search.UseLowercaseSearch = true;
			search.SetStandardSort(new List<string>());
			search.FilterTokensStatically();
			return search;
		}

		/// <summary>
		/// Returns each result's BestString in result order, using Weighted and Bucket unless
		/// given; ResultList stays on the search, so a test can then read each result's Symbol,
		/// Lexeme or Tag.
		/// </summary>
		private static string[] Find(SearchBoss search, string term, SearchTypeEnum type, SearchMethodEnum method = SearchMethodEnum.Weighted,
			SearchSequenceEnum sequence = SearchSequenceEnum.Bucket)
		{
			search.LiteralSearchTerm = term;
			search.LiteralSearchType = type;
			search.DoTokenSearch(method, false, sequence);
			return search.ResultList.Select(r => r.BestString).ToArray();
		}

		[Fact]
		public void ModelKeepsPartemesLabelsAndTagsThroughBinaryAndXml()
		{
			foreach (var model in new[] { BinaryRoundTrip(), XmlRoundTrip() })
			{
				var english = model.CultureBoss.CurrentLanguage;
				Assert.Equal(new[] { "bake", "box", "cat" }, english.LemmaBoss.PartemeList.Select(p => p.Lemma).OrderBy(l => l));
				Assert.Equal(PartOfSpeech.Verb, english.LemmaBoss.GetExactParteme("bake").POS);
				// Joining labels with | makes an extra label fail the match as well as a missing
				// one.
				Assert.Equal(new[] { "cat", "box", "bake" }, model.SymbolList.Select(s => string.Join("|", s.GetSimpleLabelList(english))));
				var box = model.GetSymbol(2);
				Assert.True(box.HasTagCore("Warning:Explicit"));
				Assert.Equal("box", box.Senses.Single().GetLexemes(english).Single().LemmaFromParteme);
			}
		}

		[Fact]
		public void LemmasInflectAndDisinflectByTheAffixRules()
		{
			var lemmas = BuildModel().CultureBoss.CurrentLanguage.LemmaBoss;
			// fly is added only here, giving flies a root; dog is never added, so asking for its
			// plural gives null.
			lemmas.AddLexeme("fly", PartOfSpeech.Noun, QualifierEnum.None);
			Assert.Equal("boxes", lemmas.InflectRoot("box", "NN", "NNS"));
			Assert.Equal("flies", lemmas.InflectRoot("fly", "NN", "NNS"));
			Assert.Equal("baking", lemmas.InflectRoot("bake", "VB", "VBG"));
			Assert.Equal(new[] { "cat", "cats" }, lemmas.GetAllInflectedForms(lemmas.GetExactParteme("cat")));
			Assert.Null(lemmas.InflectRoot("dog", "NN", "NNS"));
			Assert.Equal("fly", lemmas.GetRootPartemeList("flies", false).Single().Lemma);
			Assert.True(lemmas.IsKnownWord("flies"));
			Assert.False(lemmas.IsKnownWord("flx"));
			// At distance 1 from bax only box qualifies; bake and cat each differ in two places.
			Assert.Equal(new[] { "box" }, lemmas.GetWordListFromNeighbors("bax", 1));
			Assert.Equal(new[] { "bake", "box" }, lemmas.GetInexactPartemeListFromStem("b").Select(p => p.Lemma).OrderBy(l => l));
		}

		[Fact]
		public void RemovingAWordsLastLexemeTakesAllItsPronunciationsOutOfTheIndex()
		{
			var lemmas = BuildModel().CultureBoss.CurrentLanguage.LemmaBoss;
			var box = lemmas.GetExactParteme("box");
			box.AddPhonology(new Phonology { Pronunciation = "bɑks" });
			box.AddPhonology(new Phonology { Pronunciation = "bɑksɪz", InflectionType = "NNS" });
			lemmas.IndexPartemePhonologies(box);
			Assert.Same(box, lemmas.GetValidPartemeListFromPronunciation("bɑksɪz").Single());

			// box has only this lexeme, so the parteme goes, and both pronunciations, base and
			// plural, then give null rather than an empty list.
			lemmas.RemoveLexeme(box.Lexemes.Single(), true);
			Assert.Null(lemmas.GetExactParteme("box"));
			Assert.Null(lemmas.GetValidPartemeListFromPronunciation("bɑks"));
			Assert.Null(lemmas.GetValidPartemeListFromPronunciation("bɑksɪz"));
		}

		[Fact]
		public void SymbolSearchForAPluralFindsTheSymbolLabelledWithItsRoot()
		{
			var search = NewSearch(BinaryRoundTrip());
			// the calls the program's symbol and exact-label look-ups make
			Assert.Equal(new[] { "cat" }, Find(search, "cats", SearchTypeEnum.LabelStart, SearchMethodEnum.Weighted, SearchSequenceEnum.Alpha));
			Assert.Equal("cat", search.ResultList.Single().Symbol.SafetyLabel);
			Assert.Equal(new[] { "cat" }, Find(search, "Cats", SearchTypeEnum.Exact));

			search.SetStandardPartemeSort();
			Assert.Equal(new[] { "bake", "box" }, Find(search, "b", SearchTypeEnum.StartsWith, SearchMethodEnum.Literal));
			Assert.All(search.ResultList, r => Assert.NotNull(r.Lexeme));
		}

		[Fact]
		public void SoloSearchLabelsAnswerTheSymbolVerifierForOneLanguage()
		{
			var model = BinaryRoundTrip();
			var symbols = model.SymbolBoss;
			// With solo labels set for English the verifier accepts boxes as an inflection of box;
			// dog is unknown, and setting them for a null language makes it reject boxes too.
			symbols.SetSoloSearchLabels(model.CultureBoss.CurrentLanguage, true, DictionaryStyleEnum.Word);
			Assert.True(symbols.VerifyInflectionRoot(null, null, "boxes", "box"));
			Assert.False(symbols.VerifyInflectionRoot(null, null, "dogs", "dog"));
			Assert.Equal(new[] { "cat" }, symbols.GetSymbol(1).SoloSearchLabels);
			symbols.SetSoloSearchLabels(null, true, DictionaryStyleEnum.Word);
			Assert.False(symbols.VerifyInflectionRoot(null, null, "boxes", "box"));
		}

		[Fact]
		public void SearchTypesSelectByWildcardExpressionAndIdList()
		{
			var search = NewSearch(BinaryRoundTrip());
			// An empty term at label start returns all three symbols in label order; the id list
			// "#1 3" gives cat and bake in id order.
			Assert.Equal(new[] { "bake", "box", "cat" }, Find(search, "", SearchTypeEnum.LabelStart));
			Assert.Equal(new[] { "bake", "box" }, Find(search, "b*", SearchTypeEnum.LabelWildcard));
			Assert.Equal(new[] { "cat" }, Find(search, "c?t", SearchTypeEnum.LabelWildcard, SearchMethodEnum.SymbolsViaSymbols));
			Assert.Equal(new[] { "box" }, Find(search, "^b.x$", SearchTypeEnum.LabelExpression));
			Assert.Equal(new[] { "cat", "bake" }, Find(search, "#1 3", SearchTypeEnum.LabelAnywhere, SearchMethodEnum.SymbolsViaSymbols));
			Assert.Empty(Find(search, "dog", SearchTypeEnum.LabelStart));
		}

		[Fact]
		public void TagFiltersBrowsingAndTagSearchSelectByTag()
		{
			var model = BinaryRoundTrip();
			var search = NewSearch(model);
			// With Warning:Explicit in the static filter, box is left out, so b finds only bake
			// and boxes finds nothing; ClearAll comes before the browse, which expects box back.
			search.StaticMediaFilter.AddExactTag(model.TagBoss.GetTagCore("Warning:Explicit"));
			Assert.Equal(new[] { "bake" }, Find(search, "b", SearchTypeEnum.LabelStart));
			Assert.Empty(Find(search, "boxes", SearchTypeEnum.Exact));
			search.StaticMediaFilter.ClearAll();

			// Browsing Cat with these flags lists its child tags Animals and Things before the
			// symbols box and cat; browsing Cat:Animals with the last two flags false gives only
			// cat.
			search.DoTokenBrowse(model.TagBoss.GetTagCore("Cat"), TokenTypeEnum.Symbol, true, true, true);
			Assert.Equal(new[] { "Animals", "Things", "box", "cat" }, search.ResultList.Select(r => r.BestString));
			search.DoTokenBrowse(model.TagBoss.GetTagCore("Cat:Animals"), TokenTypeEnum.Symbol, true, false, false);
			Assert.Equal(new[] { "cat" }, search.ResultList.Select(r => r.BestString));

			search.LiteralSearchTerm = "anim";
			search.LiteralSearchType = SearchTypeEnum.LabelStart;
			// With true as the second argument the result is a tag: anim matches the start of
			// Animals, and the single result names Cat:Animals.
			search.DoTokenSearch(SearchMethodEnum.Weighted, true, SearchSequenceEnum.Bucket);
			Assert.Equal("Cat:Animals", search.ResultList.Single().Tag.TagCore.GetCompositeName());
		}

		[Fact]
		public void LanguagesSitInTheirIdSlotsAndAnUnknownOneIsRefused()
		{
			var model = NewModel();
			var culture = model.CultureBoss;
			// Every language but BadLanguage must sit at its own ID, so a look-up by ID returns
			// the same object.
			foreach (var language in culture.LanguageList.Where(l => l.ID != LanguageID.BadLanguage))
				Assert.Same(language, culture.GetLanguageFromLanguageID(language.ID));
			Assert.Equal("de", culture.GetLanguageFromLanguageID(LanguageID.German).ISOName);
			Assert.Null(culture.GetLanguageFromISOLanguageName("xx-XX"));
			// An unknown ISO name gives null, while en-CA with true gives the current language;
			// SetLanguage with an unknown name throws a plain Exception.
			Assert.Same(culture.CurrentLanguage, culture.GetLanguageFromISOLanguageName("en-CA", true));
			var error = Assert.Throws<Exception>(() => culture.CurrentLanguage.LemmaBoss.SetLanguage("xx-XX"));
			Assert.Contains("Unknown Language", error.Message);
		}
	}
}
