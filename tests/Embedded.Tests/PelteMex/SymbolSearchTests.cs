/*
 * Tests symbol search, symbolation, spell checking and symbol picture loading against a small
 * lexicon and symbol library written into a temporary folder. WriteLexicon copies the language
 * rules into that folder. It builds a model holding three words, saves it in binary form and
 * writes a library file with one picture. Open then sets up the static LWDataManager with
 * in-memory settings and points its language manager at that folder. Because that state is shared,
 * the class joins the EngineStatics collection, and xUnit does not run it in parallel with other
 * tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Brevity;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.LWData;
using Xunit;
using SearchType = PelteMex.Interfaces.SearchType;
using SearchEntry = PelteMex.LWData.SearchEntry;
using SearchResultType = PelteMex.LWData.SearchResultType;

namespace Embedded.Tests.PelteMexProjects
{
	// Sets the data manager's shared settings, like the other engine-static tests.
	[Collection("EngineStatics")]
	public class SymbolSearchTests : IDisposable
	{
		/// <summary>
		/// A separate GUID-named folder for each test instance; Dispose deletes it.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "symbols-" + Guid.NewGuid().ToString("N"));

		/// <summary>The language rules the lexicon tests use.</summary>
		private static string LanguageData([CallerFilePath] string sourcePath = "") =>
			Path.Combine(Path.GetDirectoryName(sourcePath), "..", "Brevity", "Data");

		/// <summary>The settings store the host hands in.</summary>
		private class Settings : IUserSettingsProvider
		{
			private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
			public WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; } = new WeakMessageSource<UserSettingsChangedMessage>();
			/// <summary>
			/// Returns false for any name never set, which is how Open leaves the library setting
			/// absent when given null.
			/// </summary>
			public bool TryGetSetting(string name, out string value) => _values.TryGetValue(name, out value);
			public void SetSetting(string name, string value) => _values[name] = value;
		}

		public void Dispose()
		{
			// Removes the copied language rules, the lexicon and the library files together.
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// A lexicon of "cat" and "box" (tagged explicit), written by the lexicon's own writers into a
		/// symbol library folder with the language rules beside it, then loaded as the program does.
		/// </summary>
		private void WriteLexicon()
		{
			string languages = Path.Combine(_folder, "Languages");
			// CallerFilePath is filled in at compile time with this source file's path, so the
			// rules are read from the source tree, not the build output folder.
			foreach (string file in Directory.GetFiles(LanguageData(), "*", SearchOption.AllDirectories))
			{
				// The relative layout under Data is kept in the Languages copy.
				string target = Path.Combine(languages, Path.GetRelativePath(LanguageData(), file));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			var model = new LanguageModel("Lexicon") { PartemeLazyIndexing = true };
			model.CultureBoss.SetCapabilities(languages, languages);
			// The new lemma boss is not kept in a variable here, only constructed against the
			// current language and the model.
			new LemmaBoss(model.CultureBoss.CurrentLanguage, model);
			model.CultureBoss.ReIndexInUseLanguages();
			Language english = model.CultureBoss.CurrentLanguage;
			model.TagBoss.CreateTagCore(@"Legacy:Label\en-US").TagClass.SupportsValue = true;
			TagCore library = model.TagBoss.CreateTagCore("Library:Test", TagTypeEnum.Library);
			// Ids 1 to 3 are the symbol ids; id 1 must match the picture record "1" written below.
			Embedded.Tests.Brevity.LexiconTests.AddSymbol(model, english, 1, "cat", PartOfSpeech.Noun, library, model.TagBoss.CreateTagCore("Cat:Animals"));
			// The Warning:Explicit tag is what the maturity filter test expects to hide.
			Embedded.Tests.Brevity.LexiconTests.AddSymbol(model, english, 2, "box", PartOfSpeech.Noun, library, model.TagBoss.CreateTagCore("Warning:Explicit"));
			Embedded.Tests.Brevity.LexiconTests.AddSymbol(model, english, 3, "bake", PartOfSpeech.Verb, library);
			model.InitializeAfterLoad();
			// Tag definitions are saved with the lexicon, so the loaded model can match
			// Cat:Animals by name.
			model.SaveToBinary(new FileSystemSymbolFileProvider(_folder).BrevityLanguagePath,
				new SerializationContext { LoadTagDefinitions = true, IncludeTagDefinitions = true, SortPartemes = true });

			// the symbol library that the lexicon's symbols belong to
			var libraryFile = new DataManager.DataManager();
			Assert.True(libraryFile.Open(Path.Combine(_folder, "Test.library")));
			// The folder's composite name matches the Library:Test tag given to each symbol.
			var pictures = (SymbolDataFolder)libraryFile.RootFolder.Add(new SymbolDataFolder("Test", false) { LibraryName = "Test", CompositeNameList = new List<string> { "Library:Test" } });
			// the cat's picture, stored under the symbol's id
			pictures.Add(new SymbolDataRecord("1")).SaveSpecificAltStream(0, (writer, tag) => { writer.Write(CatPicture); return true; }, null, DataManager.RecordCompressionEnum.None);
			// Close must succeed so the library file is written before Open reads the folder.
			Assert.True(libraryFile.Close());
		}

		private LanguageBoss Open(MaturityFilterEnum maturity, string librarySettings = "1-Test")
		{
			WriteLexicon();
			var settings = new Settings();
			// The filter is stored by its enum name, as a string setting.
			settings.SetSetting("SymbolMaturityFilter", maturity.ToString());
			if (librarySettings != null)
				settings.SetSetting("SymbolLibrarySettings", librarySettings);
			LWDataManager.OpenLite(null, settings, null);
			// The language manager looks in _folder for files with the .library extension, which
			// finds Test.library.
			LWDataManager.LanguageManager.Initialize(new FileSystemSymbolFileProvider(_folder), ".library");
			Assert.NotNull(LWDataManager.LanguageManager.Model);
			return LWDataManager.LanguageManager;
		}

		private static string[] Search(string term)
		{
			var results = new SearchHelper(SearchType.Symbol).DoSearch(new SearchEntry(term), SearchHelper.CheckMatch, SearchHelper.ScoreText, SearchHelper.CompareResults);
			// Only symbol results are kept, so tag and folder matches do not affect the
			// assertions.
			return results.Where(r => r.ResultType == SearchResultType.Symbol).Select(r => r.BestString).ToArray();
		}

		[Fact]
		public void SymbolsAreFoundSymbolatedAndSpellChecked()
		{
			LanguageBoss language = Open(MaturityFilterEnum.Off);

			Assert.Equal(new[] { "cat" }, Search("cat"));
			Assert.Equal(new[] { "box" }, Search("bo"));
			// Tags are matched by the part after the colon, so "animals" finds Cat:Animals.
			Assert.Equal(new[] { "Cat:Animals" }, language.GetMatchingTagCoreList(SearchHelper.CheckMatch, new SearchEntry("animals")).Select(t => t.GetCompositeName()));

			// The plural "Cats" resolves to the cat symbol, whose reference identifier carries a
			// "SYM:" prefix.
			SymbolReference symbol = LWDataManager.GetBestSymbolRef("Cats", null);
			Assert.Equal("SYM:" + language.Model.GetSymbol(1).Identifier, symbol.Identifier);
			// bake was added as a verb, so the nouns-only search finds nothing and the verbs
			// search finds it.
			Assert.Null(LWDataManager.GetBestSymbolRef("bake", SymbolateWordType.Nouns, null, null));
			Assert.NotNull(LWDataManager.GetBestSymbolRef("bake", SymbolateWordType.Verbs, null, null));

			var spelling = new SpellChecker(new FileSystemLanguageFileProvider(_folder));
			// The plural and the capitalized form both pass the check.
			Assert.True(spelling.CheckWord(LWDataManager.ActiveLemmaBoss, "cats"));
			Assert.True(spelling.CheckWord(LWDataManager.ActiveLemmaBoss, "Box"));
			Assert.False(spelling.CheckWord(LWDataManager.ActiveLemmaBoss, "qzxv"));
			Assert.Null(LWDataManager.GetBestSymbolRef("qzxv", null));
		}

		/// <summary>
		/// A 3×2 picture, the default width, stored as the cat's picture in WriteLexicon.
		/// </summary>
		private static readonly byte[] CatPicture = Picture();

		private static byte[] Picture(int width = 3)
		{
			// Every pixel gets green 160, so a decoded copy can be checked against a single pixel.
			using var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(width, 2, new SixLabors.ImageSharp.PixelFormats.Rgba32(0, 160, 0, 255));
			using var stream = new MemoryStream();
			SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, stream);
			return stream.ToArray();
		}

		// The symbol picker asks for a library symbol's picture by its identifier and gets it as a data URL.
		[Fact]
		public void ALibrarySymbolsPictureIsLoadedAsADataUrl()
		{
			// the app's image type, as the bridge registers it on completing (other tests register the same)
			global::PelteMex.Atom.Render.ImageFactory.Register<global::PelteMex.Rubicon.Electron.Services.Images.ImageSharpAtomImage>();
			// Open writes the lexicon and library, so the picture for symbol 1 exists before it is
			// loaded.
			LanguageBoss language = Open(MaturityFilterEnum.Off);
			var loader = new global::PelteMex.Rubicon.Images.ImageLoaderInterface(null);

			var url = loader.LoadSymbolImage("SYM:" + language.Model.GetSymbol(1).Identifier);

			Assert.StartsWith("data:image/png;base64,", url);
			// The base64 data after the first comma of the data URL is decoded back into an image.
			using var image = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(Convert.FromBase64String(url.Substring(url.IndexOf(',') + 1)));
			// Size 3×2 and green 160 show the stored cat picture came back, not some other image.
			Assert.Equal((3, 2, (byte)160), (image.Width, image.Height, image[0, 0].G));
		}

		// A record with two colour pictures and then a mono one: a mono request gets the mono one.
		[Fact]
		public void AMonoPictureIsTheOneAfterTheColourPictures()
		{
			global::PelteMex.Atom.Render.ImageFactory.Register<global::PelteMex.Rubicon.Electron.Services.Images.ImageSharpAtomImage>();
			// This test skips WriteLexicon, so it creates the folder itself.
			Directory.CreateDirectory(_folder);
			string path = Path.Combine(_folder, "Mono.library");
			var libraryFile = new DataManager.DataManager();
			Assert.True(libraryFile.Open(path));
			var pictures = (SymbolDataFolder)libraryFile.RootFolder.Add(new SymbolDataFolder("Mono", false) { LibraryName = "Mono" });
			// Widths 1, 2 and 3 go into slots 0, 1 and 2, so with one mono frame slot 2 is the
			// mono picture and its width shows which slot was read.
			var record = (SymbolDataRecord)pictures.Add(new SymbolDataRecord("1") { MonoFrameCount = 1 });
			// colour pictures 1 and 2 wide, the mono picture 3 wide
			foreach (int width in new[] { 1, 2, 3 })
				record.SaveSpecificAltStream(width - 1, (writer, tag) => { writer.Write(Picture(width)); return true; }, null, DataManager.RecordCompressionEnum.None);
			Assert.True(libraryFile.Close());

			var symbols = new SymbolDataManager();
			Assert.True(symbols.Open(path));
			Assert.Equal(3, symbols.GetImage("1", ColorPreferenceEnum.MonoOnly).Width);
			Assert.Equal(3, symbols.GetImage("1", ColorPreferenceEnum.MonoThenColor).Width);
			// A colour request gets the first colour slot, width 1.
			Assert.Equal(1, symbols.GetImage("1", ColorPreferenceEnum.Color).Width);
			symbols.Close();
		}

		// A first start has no library setting saved: the libraries the defaults do not name are searched.
		[Fact]
		public void WithNoLibrarySettingSavedTheLibrariesAreSearched()
		{
			// Passing null means SymbolLibrarySettings is never set, so the settings store reports
			// it missing.
			Open(MaturityFilterEnum.Off, null);
			Assert.Equal(new[] { "cat" }, Search("cat"));
		}

		[Fact]
		public void MaturityFilterHidesExplicitSymbols()
		{
			Open(MaturityFilterEnum.HideExplicit);
			// box carries Warning:Explicit, so HideExplicit removes it from the results while cat
			// stays.
			Assert.Empty(Search("box"));
			Assert.Equal(new[] { "cat" }, Search("cat"));
		}
	}
}
