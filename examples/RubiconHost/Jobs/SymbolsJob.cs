using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brevity;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Electron;
using static RubiconHost.Host;
using SearchEntry = PelteMex.LWData.SearchEntry;
using SearchResultType = PelteMex.LWData.SearchResultType;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// Symbols: the host installs a small lexicon and symbol library where the engine loads them at its
	/// start; a word is searched in it and the found symbol's picture loaded, and words typed into the
	/// rich text editor are symbolated.
	/// </summary>
	public static class SymbolsJob
	{
		/// <summary>
		/// The lexicon (Brevity.dat, with the English affix rules it inflects by) and a symbol library
		/// "Test" holding the cat's picture, as an install leaves them in the symbol library folder, and
		/// the library switched on in the settings store.
		/// </summary>
		public static void WriteLexicon(string folder)
		{
			var languages = Path.Combine(folder, "Languages");
			Directory.CreateDirectory(Path.Combine(languages, "English"));
			File.WriteAllText(Path.Combine(languages, "English", "Inflector.Data"), "NEW\tNN\tNNS\tYES\tYES\nx\txes\nA\tAs\n");
			var model = new LanguageModel("Lexicon") { PartemeLazyIndexing = true };
			model.CultureBoss.SetCapabilities(languages, languages);
			new LemmaBoss(model.CultureBoss.CurrentLanguage, model);
			model.CultureBoss.ReIndexInUseLanguages();
			var english = model.CultureBoss.CurrentLanguage;
			model.TagBoss.CreateTagCore(@"Legacy:Label\en-US").TagClass.SupportsValue = true;
			var library = model.TagBoss.CreateTagCore("Library:Test", TagTypeEnum.Library);
			var id = 0;
			foreach (var (word, pos, tag) in new[] { ("cat", PartOfSpeech.Noun, "Cat:Animals"), ("dog", PartOfSpeech.Noun, "Cat:Animals"), ("box", PartOfSpeech.Noun, "Cat:Things"), ("eat", PartOfSpeech.Verb, "Cat:Actions") })
			{
				var symbol = new Symbol(++id, model) { SafetyLabel = word };
				symbol.SetLabels(word, english);
				symbol.AddTag(library);
				symbol.AddTag(model.TagBoss.CreateTagCore(tag));
				model.SymbolBoss.AddSymbol(symbol);
				model.SenseBoss.AddSense(new List<Symbol> { symbol }, new List<Lexeme> { english.LemmaBoss.AddLexeme(word, pos, QualifierEnum.None) }, english);
			}
			model.InitializeAfterLoad();
			model.SaveToBinary(new FileSystemSymbolFileProvider(folder).BrevityLanguagePath,
				new SerializationContext { LoadTagDefinitions = true, IncludeTagDefinitions = true, SortPartemes = true });

			var libraryFile = new DataManager.DataManager();
			libraryFile.Open(Path.Combine(folder, "Test.library"));
			var pictures = (SymbolDataFolder)libraryFile.RootFolder.Add(new SymbolDataFolder("Test", false) { LibraryName = "Test", CompositeNameList = new List<string> { "Library:Test" } });
			using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(4, 3, new SixLabors.ImageSharp.PixelFormats.Rgba32(200, 120, 0, 255)))
			using (var png = new MemoryStream())
			{
				SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, png);
				// the cat's picture, under the symbol's id
				pictures.Add(new SymbolDataRecord("1")).SaveSpecificAltStream(0, (writer, tag) => { writer.Write(png.ToArray()); return true; }, null, DataManager.RecordCompressionEnum.None);
			}
			libraryFile.Close();
			// the user's library choice, kept in the settings store
			Settings["SymbolLibrarySettings"] = "1-Test";
		}

		public static async Task RunAsync(RubiconObject rubicon)
		{
			// the search the symbol finder runs over the loaded lexicon: the engine's own, to which the
			// front end holds no proxy
			string[] Search(string word) => new SearchHelper(PelteMex.Interfaces.SearchType.Symbol)
				.DoSearch(new SearchEntry(word), SearchHelper.CheckMatch, SearchHelper.ScoreText, SearchHelper.CompareResults)
				.Where(r => r.ResultType == SearchResultType.Symbol).Select(r => r.BestString).ToArray();
			Console.WriteLine($"search \"cat\" -> {Show(Search("cat"))}, \"d\" -> {Show(Search("d"))}, \"zebra\" -> {Show(Search("zebra"))}");
			var cat = LWDataManager.GetBestSymbolRef("cats", null);
			Console.WriteLine($"best symbol for \"cats\" -> {cat.Identifier}");

			// its picture, as the symbol finder shows it
			var images = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Images.ImageLoaderInterface");
			var url = (string)await Call(images, "loadSymbolImage", cat.Identifier);
			Console.WriteLine($"loadSymbolImage -> {url?.Substring(0, Math.Min(url.Length, 40))}... ({url?.Length} chars)");

			// words typed into the rich text editor, symbolated; the editor is shown in a window of its
			// own, whose layout the renderer reports before it draws it
			var manager = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Activities.ActivityManager");
			await Call(manager, "loadActivity", NewActivity("symbols").GetFileName(), "Design", true);
			var editor = await Call(manager, "getRichTextEditorInterface");
			await Call(editor, "loadEditor", "", null);
			var input = await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory"), "factory");
			await Call(input, "setWindowLayout", 400, 200, 0, 0);
			var surface = await Call(editor, "getDrawingSurfaceInterface");
			await Call(surface, "onMainWindowCreated");
			await Call(surface, "getAtomsToRender", false);
			var keys = await Call(editor, "getInputInterface");
			foreach (var c in "the cats eat")
				await Call(keys, "keyDown", Js(("key", c.ToString())));
			await Call(editor, "toggleSymbolate");
			Console.WriteLine($"typed \"the cats eat\", toggleSymbolate -> symbolate {Net(await Call(editor, "getTextProps"))["symbolate"]}, {Show(await Call(editor, "getContentText"))}");
			Console.WriteLine($"  marked up: {Show(await Call(editor, "getMarkedUpText"))}");
			var drawn = ((IEnumerable<object>)await Call(surface, "getAtomsToRender", true)).Select(Net).Single(r => (string)r["atomType"] == "MessageWindow");
			Console.WriteLine($"  drawn: {string.Join(", ", ((IEnumerable<object>)drawn["text"]).Select(t => Net(t)["type"]).GroupBy(t => t).Select(g => $"{g.Count()} {g.Key}"))}");
			await Call(editor, "dispose");
			await Call(manager, "dispose");
		}
	}
}
