using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Autofac;
using AtlasCore.Refactor.RubiconRefactorInterfaces;
using Common.NetStandard.RubiconInterface;
using PelteMex.AppManager;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Electron;
using PelteMex.Rubicon.Input.Menus;
using PelteMex.Rubicon.Printing;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Settings;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// Each front-end service reaches its host callback and back. The engine's callers of most of these
	/// live in an open activity's pages and scripts; here they are called as those callers do, on the
	/// container that the start built.
	/// </summary>
	public static class ServicesJob
	{
		public static async Task RunAsync(RubiconObject rubicon)
		{
			// every class the front end creates by name from the root container; the others take the host's
			// arguments, come from an open activity's scope, or are handed out by the engine
			var proxyable = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("PelteMex")).SelectMany(a => a.GetTypes())
				.Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(RubiconObjectProxyableAttribute), false)).ToList();
			var resolved = 0;
			foreach (var type in proxyable)
			{
				try
				{
					await CreateObject(rubicon, type.Assembly.GetName().Name, type.FullName);
					resolved++;
				}
				catch (Exception e)
				{
					Console.WriteLine($"  {type.Name}: {e.GetBaseException().Message.Split(" has not")[0]}");
				}
			}
			Console.WriteLine($"resolved from the container: {resolved} of {proxyable.Count} proxyable classes");

			var container = Container;
			var appMngr = container.Resolve<AppMngr>();

			Console.WriteLine($"message box -> {MessageBox.Show("Save the board?", "Board", MessageBoxButtons.YesNo)}");
			container.Resolve<IPopupMenuService>().ShowPopupMenu(new PopupMenu { Items = { new PopupMenuItem("Copy", () => Console.WriteLine("engine: Copy runs")) } }, new AtomPoint(30, 40));

			var settings = container.Resolve<ISettingsService>();
			settings.SetSetting("Volume", "80");
			Console.WriteLine($"setting Volume -> {settings.TryGetSetting("Volume", out var volume)} {volume}");

			Console.WriteLine($"file query -> {await appMngr.AppUI.QueryFile(PelteMex.Atom.FilePickerOperation.OpenFile, "Open a board", Folder, new PelteMex.Core.FileExtInfo[0])}");
			var symbol = await appMngr.AppUI.QuerySymbol("cat", null);
			Console.WriteLine($"symbol query -> {symbol.Result}, symbol {symbol.SymbolRef?.ToString() ?? "none in the library"}");

			// the front end's HTTP request, to a server of the job's own
			using var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:5091/");
			listener.Start();
			var served = listener.GetContextAsync().ContinueWith(t =>
			{
				using var writer = new StreamWriter(t.Result.Response.OutputStream);
				writer.Write($"hello from {t.Result.Request.Url.AbsolutePath}");
			});
			var response = await container.Resolve<IHttpService>().Request<string>(new HttpRequestConfig { Url = "http://127.0.0.1:5091/status" });
			await served;
			Console.WriteLine($"HTTP -> {response.Status} \"{response.Data}\"");

			container.Resolve<IAudioPlaybackService>().ProcessAudioPlaybackRequest(new PlayAudioFromUriRequest { RequestUri = Path.Combine(Folder, "SharedSoundsPath", "chime.wav"), RequestId = "chime" });
			Console.WriteLine($"recording -> started {appMngr.SoundManager.StartAudioRecording()}, {appMngr.SoundManager.EndAudioRecording().Length} bytes back");

			var pdf = container.Resolve<IPdfGeneratorService>().GeneratePdf(new[] { new PrintPageRenderData { PageId = "page-1", RenderData = new() } }, false);
			Console.WriteLine($"PDF -> {pdf.Length} bytes");
			// a print of a new activity's pages, with the print manager its designer hands out
			var activity = NewActivity("board");
			// the engine prints from its own execution context, where the print manager's proxy is bound
			await PelteMex.Rubicon.Interface.Javascript.ExecutionContexts.RubiconExecutionContexts.DefaultExecutionContext.RunAsync(async () =>
			{
				await container.Resolve<IAtomPrintService>().PrintAsync(activity.GetDesignerInterface().GetPrintManager(), "board", PrintPageScaling.Fit, true);
				return null;
			});
			appMngr.PerfEventMngr.SendEvent("<perf event=\"BoardOpened\"/>");

			// speech through the speech library over its stand-in
			var speech = container.Resolve<PelteMex.Rubicon.TTS.ITextToSpeechService>();
			var spoken = new TaskCompletionSource<bool>();
			// before the front end sets a speech language: the default voice, which speaks when no voice is chosen
			var defaultVoice = Net(await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.TTS.TextToSpeechInterface"), "getDefaultVoice"));
			Console.WriteLine($"getDefaultVoice -> {defaultVoice["displayName"]} ({defaultVoice["languageCode"]})");
			speech.Speak("hello from the host", (text, e, tag) =>
			{
				Console.WriteLine($"speech {e.Trigger} {text}");
				if (e.Trigger == Briteza.Tts.ReadTextTrigger.End) spoken.TrySetResult(true);
			});
			await spoken.Task;

			// predictions from the model archive the install puts in the prediction folder
			using (var archive = ZipFile.Open(Path.Combine(Folder, "PredictionStaticDataPath", "en_US.zip"), ZipArchiveMode.Create))
			using (var ngrams = new StreamWriter(archive.CreateEntry("ngrams.tsv").Open()))
			{
				ngrams.Write("I\t40\nwant\t30\nto\t60\ndrink\t12\ndrive\t20\nI want\t20\nwant to\t25\nto drink\t8\nto drive\t12\n");
			}
			CultureInfo.CurrentUICulture = new CultureInfo("en-US");
			Console.WriteLine($"predictions for \"I want to dr\" -> {Show(await appMngr.PredictionEngine.GetPredictionListAsync("I want to dr"))}");

			Console.WriteLine($"translation of Cancel -> {PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces.TranslationService.Instance.Translate(new TranslatableString("Cancel", "Cancel"))}");
			var thumbnail = container.Resolve<IThumbnailGeneratorService>().GenerateThumbnail(new AtomRenderData[0], new AtomSizeF(64, 48), false);
			Console.WriteLine($"thumbnail -> {thumbnail.Length} bytes of PNG");
		}
	}
}
