using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// Typing into a running board's message window: keys as the front end sends them, word
	/// predictions on the board's prediction buttons, a misspelt word marked, and undo.
	/// </summary>
	public static class TypingJob
	{
		static async Task Key(RunJob.Board board, string key, string code, bool ctrl = false)
		{
			var e = Js(("key", key), ("code", code), ("ctrlKey", ctrl), ("shiftKey", key.Length == 1 && char.IsUpper(key[0])));
			await Call(board.Input, "keyDown", e);
			await Call(board.Input, "keyUp", e);
		}

		static Task Type(RunJob.Board board, string text) =>
			text.Aggregate(Task.CompletedTask, async (before, c) =>
			{
				await before;
				await Key(board, c.ToString(), c == ' ' ? "Space" : "Key" + char.ToUpperInvariant(c));
			});

		static async Task Show(RunJob.Board board, string what)
		{
			await RunJob.Idle(board, 10);
			var items = await RunJob.Render(board);
			var predictions = new List<object>();
			foreach (var button in RunJob.RunningButtons(items))
			{
				predictions.Add(await Call(board.Designer, "getAtomTextPlain", button["atomId"]));
			}
			var window = items.Single(i => (string)i["atomType"] == "MessageWindow");
			Console.WriteLine($"{what} -> message window \"{RunJob.MessageWindowText(items).Text}\", predictions {Host.Show(predictions)}, " +
				$"misspelling marks {((IEnumerable<object>)window["misspellings"])?.Count() ?? 0}");
		}

		public static async Task RunAsync(RubiconObject rubicon)
		{
			// the prediction model archive the install puts in the prediction folder, as the services job writes it
			using (var archive = ZipFile.Open(Path.Combine(Folder, "PredictionStaticDataPath", "en_US.zip"), ZipArchiveMode.Create))
			using (var ngrams = new StreamWriter(archive.CreateEntry("ngrams.tsv").Open()))
			{
				ngrams.Write("I\t40\nwant\t30\nto\t60\ndrink\t12\ndrive\t20\ndream\t5\nI want\t20\nwant to\t25\nto drink\t8\nto drive\t12\nto dream\t3\n");
			}
			CultureInfo.CurrentUICulture = new CultureInfo("en-US");

			var board = await RunJob.BuildAsync(rubicon, "WordPrediction", ("1", ""), ("2", ""));
			await Show(board, "running");
			await Type(board, "I want to dr");
			await Show(board, "typed \"I want to dr\"");
			await Type(board, "ive to teh ");
			await Show(board, "typed \"ive to teh \"");
			await Key(board, "z", "KeyZ", ctrl: true);
			await Show(board, "ctrl+z");
		}
	}
}
