/*
 * Tests the word prediction engine built over the n-gram SDK and the en_US model archive in the
 * output's PredictionData folder. Working folders sit under a per-test temp root that Dispose
 * removes. Engine calls answer through callbacks, so Callback turns each one into a task that
 * fails after ten seconds. WaitFor polls a condition for background work such as learning. The
 * tests cover predictions with capitalisation, punctuation actions, sentence starts, learning that
 * survives a new engine, and a language without an archive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Prediction;
using Briteza.Prediction.SwiftKey;
using PredictionSdk;
using Xunit;

namespace Embedded.Tests.BritezaPredictionSwiftKey
{
	/// <summary>
	/// Builds the engine as the app's prediction service does, over the n-gram SDK stand-in and
	/// PredictionData/en_US.zip.
	/// </summary>
	public class WordPredictionTests : IDisposable
	{
		/// <summary>
		/// The static and dynamic working folders sit under Root, a fresh temp folder, while the
		/// model archives and the punctuation file are read from the test output folder.
		/// </summary>
		private class Paths : IBritezaSwiftkeyPathProvider
		{
			public string Root = Path.Combine(Path.GetTempPath(), "prediction-" + Guid.NewGuid().ToString("N"));
			public string SwiftKeyModelArchivePath => Path.Combine(AppContext.BaseDirectory, "PredictionData");
			public string StaticWorkingPath => Path.Combine(Root, "Static");
			public string DynamicWorkingPath => Path.Combine(Root, "Dynamic");
			public string DesiredTempPath => Root;
			public string SwiftKeyDefaultPunctuationFilePath => Path.Combine(SwiftKeyModelArchivePath, "punctuation.txt");
		}

		/// <summary>
		/// Keeps every logged message in a thread-safe queue, because tests read it while the
		/// engine may still be logging.
		/// </summary>
		private class Log : IBritezaPredictionLogger
		{
			public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
			public void LogAndTrackError(string message) => Messages.Enqueue(message);
			public void LogAndTrackError(Exception exception, string message) => Messages.Enqueue(message);
		}

		private class Zip : IBritezaPredictionZipFileService
		{
			public void ExtractZipFile(string sourceArchivePath, string destinationFolderPath) => ZipFile.ExtractToDirectory(sourceArchivePath, destinationFolderPath);
		}

		private readonly Paths _paths = new Paths();
		private readonly Log _log = new Log();

		public void Dispose() => Directory.Delete(_paths.Root, true);

		private SwiftKeyPredictionEngine Engine() => new SwiftKeyPredictionEngine(new NGramSdk(), _paths, _log, new Zip(), string.Empty);

		private static Task<T> Callback<T>(Action<Action<T>> call)
		{
			// RunContinuationsAsynchronously keeps the awaiting test from running inline on the
			// engine's callback thread. SetResult throws if the engine calls back twice.
			var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			call(result.SetResult);
			// WaitAsync faults the task with TimeoutException if no callback arrives within ten
			// seconds.
			return result.Task.WaitAsync(TimeSpan.FromSeconds(10));
		}

		private static Task<IReadOnlyList<string>> Predict(ISwiftKeyWordPredictor predictor, string history, string word, CapitalizationHint hint = CapitalizationHint.LowerCase) =>
			Callback<IReadOnlyList<string>>(done => predictor.GetPredictions(history, word, string.Empty, 5, done, hint));

		private static async Task WaitFor(Func<bool> condition)
		{
			// Polls up to 100 times at 100 ms, about ten seconds. The final assert checks once
			// more, so a condition met on the last poll still passes.
			for (int i = 0; i < 100 && !condition(); i++)
			{
				await Task.Delay(100);
			}
			Assert.True(condition());
		}

		[Fact]
		public async Task PredictsTheWordsThatFollowTheContextFirstWithTheCapitalisationHintApplied()
		{
			using var predictor = Engine().CreateWordPredictor("en-US");

			Assert.Equal(new[] { "drink", "drive" }, await Predict(predictor, "I want to ", "dri"));
			Assert.Equal(new[] { "Drink", "Drive" }, await Predict(predictor, "I want to ", "Dri", CapitalizationHint.InitialUpperCase));
		}

		[Fact]
		public async Task GivesPunctuationActionsAndFindsSentenceStarts()
		{
			using var predictor = Engine().CreateWordPredictor("en");

			// a full stop joins the word before it (punctuation.txt) and takes a space after it
			Assert.Equal(new[] { PunctuatorAction.Backspace, PunctuatorAction.InsPrediction, PunctuatorAction.InsSpace },
				await Callback<IEnumerable<PunctuatorAction>>(done => predictor.GetPunctuatorActions("I want a drink ", ".", string.Empty, done)));
			Assert.Equal(new[] { PunctuatorAction.InsPrediction, PunctuatorAction.InsSpace },
				await Callback<IEnumerable<PunctuatorAction>>(done => predictor.GetPunctuatorActions("I want to dri", string.Empty, "drink", done)));
			Assert.True(await Callback<bool>(done => predictor.IsSentenceInitial("I want a drink. ", done)));
			Assert.False(await Callback<bool>(done => predictor.IsSentenceInitial("I want a ", done)));
		}

		[Fact]
		public async Task LearnedWordsRankHigherAndAreKeptInTheDynamicModelFolder()
		{
			using (var predictor = Engine().CreateWordPredictor("en"))
			{
				// learning starts once the predictor has loaded
				Assert.Equal("drink", (await Predict(predictor, "I want to ", "dri"))[0]);
				// The text contains "to drive" twice, so its learned count in ngrams.tsv reaches
				// 2.
				predictor.UpdateDynamicModel("You want to drive. I want to drive home.");

				var learned = Path.Combine(_paths.DynamicWorkingPath, "en_US", "ngrams.tsv");
				// The learned file is written in the background, so the test polls for the count
				// of 2 before predicting again.
				await WaitFor(() => File.Exists(learned) && File.ReadAllText(learned).Contains("to drive\t2"));
				Assert.Equal(new[] { "drive", "drink" }, await Predict(predictor, "I want to ", "dri"));
			}

			// A fresh engine reads the dynamic folder left by the first predictor, so drive still
			// ranks first.
			using var again = Engine().CreateWordPredictor("en");
			Assert.Equal(new[] { "drive", "drink" }, await Predict(again, "I want to ", "dri"));
		}

		[Fact]
		public async Task ALanguageWithoutItsArchiveIsNotOfferedAndItsPredictorOnlyLogs()
		{
			IPredictionEngine engine = Engine();
			Assert.True(engine.HasLanguage("en"));
			Assert.False(engine.HasLanguage("fr"));

			// FactoryWordPredictor still returns a predictor for fr even though HasLanguage is
			// false. Its loading fails in the background and is only logged.
			var french = (ISwiftKeyWordPredictor)engine.FactoryWordPredictor("fr");
			bool called = false;
			french.GetPredictions("je ", "v", string.Empty, 5, _ => called = true);
			await WaitFor(() => _log.Messages.Contains("Failed to load WordPredictor."));
			// The callback never runs, because the predictor never loaded.
			Assert.False(called);

			// a language the engine has no model for gets the empty stub predictor at once
			Assert.Empty(await Callback<IReadOnlyList<string>>(done => engine.FactoryWordPredictor("xx").GetPredictions("", "a", 5, done)));
		}
	}
}
