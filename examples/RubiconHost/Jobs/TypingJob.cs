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
			// the red squiggle under a misspelt word, read back as the word it spans
			var marks = ((IEnumerable<object>)window["misspellings"] ?? new object[0]).Select(m => Convert.ToDouble(Net(Net(m)["start"])["x"])).ToList();
			var plain = RunJob.MessageWindowText(items).Text;
			var flagged = "none";
			if (marks.Count > 0)
			{
				var text = Net(((IEnumerable<object>)window["text"]).Select(Net).First(t => (string)t["type"] == "Text")["rect"]);
				var advance = Convert.ToDouble(text["width"]) / plain.Length;
				flagged = $"\"{plain.Substring((int)Math.Round((marks.Min() - Convert.ToDouble(text["x"])) / advance)).Split(' ')[0]}\"";
			}
			Console.WriteLine($"{what} -> message window \"{plain}\", predictions {Host.Show(predictions)}, misspelling marked: {flagged}");
		}

		public static async Task RunAsync(RubiconObject rubicon)
		{
			// the prediction model archive the install puts in the prediction folder, as the services job writes it
			using (var archive = ZipFile.Open(Path.Combine(Folder, "PredictionStaticDataPath", "en_US.zip"), ZipArchiveMode.Create))
			using (var ngrams = new StreamWriter(archive.CreateEntry("ngrams.tsv").Open()))
			{
				ngrams.Write("dog\t30\ncat\t30\neat\t40\neats\t12\nthe\t90\ndog eats\t9\ndog eat\t4\n");
			}
			CultureInfo.CurrentUICulture = new CultureInfo("en-US");
			// the user's message window preference, in the front end's settings store
			Settings["MsgWndCheckSpelling"] = "true";

			var board = await RunJob.BuildAsync(rubicon, "WordPrediction", ("1", ""), ("2", ""));
			await Show(board, "running");
			await Type(board, "dog ea");
			await Show(board, "typed \"dog ea\"");
			await Type(board, "t teh cat ");
			await Show(board, "typed \"t teh cat \"");
			await Key(board, "z", "KeyZ", ctrl: true);
			await Show(board, "ctrl+z");
		}
	}
}
