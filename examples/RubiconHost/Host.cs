// The JavaScript side's start of the engine, as the Electron front end does it through EdgeJs
// (neither runs here): JS objects are dictionaries, JS functions are Func<object, Task<object>>,
// arrays are object[]. It drives the engine only through RubiconObject and the proxies it returns,
// and answers the services' callbacks as the front end's stores and dialogs do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace RubiconHost
{
	public static class Host
	{
		/// <summary>The host's own folder: every path the engine asks for lies under it.</summary>
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "RubiconHost");

		public static readonly Dictionary<string, string> Settings = new Dictionary<string, string>();

		/// <summary>Advance of one character per unit of font size, in pixels.</summary>
		public const float Advance = 0.6f;

		static readonly string[] PathNames = ("ApplicationPath ExecutablePath ApplicationDataPath TempDataPath LogsPath UserDataPath UserDocumentsPath " +
			"UserTemplatesPath UserProjectsPath UserGadgetsPath UserRecordingsPath UserTextFilesPath SymbolLibraryFolderPath SymbolLibraryDownloadFolderPath " +
			"SharedDataPath StaticTemplatesPath SharedTemplatesPath SharedGadgetsPath SharedDocsPath SharedSoundsPath SharedVideosPath VoxEnginePath VoxDataPath " +
			"FontsPath PredictionStaticDataPath PredictionWorkingDataPath LicensePath BoardmakerSharedDataPath").Split(' ');

		public static IDictionary<string, object> Js(params (string Key, object Value)[] members) =>
			members.ToDictionary(m => m.Key, m => m.Value);

		public static Func<object, Task<object>> Fn(Func<object, object> body) => o => Task.FromResult(body(o));

		/// <summary>A .NET object as EdgeJs hands it to JavaScript: its public properties by name.</summary>
		public static IDictionary<string, object> Net(object value) => value as IDictionary<string, object> ??
			value.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(value));

		/// <summary>
		/// The container the start built. The engine's own callers of the services and of the activity
		/// creator live where the front end can't reach; the jobs call them on it as those callers do.
		/// </summary>
		public static Autofac.IContainer Container =>
			(Autofac.IContainer)typeof(RubiconObject).GetField("_rootContainer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

		/// <summary>A new activity file with one page, as the front end's new-activity dialog has it made.</summary>
		public static PelteMex.Rubicon.Activities.ActivityManager NewActivity(string name) =>
			Autofac.ResolutionExtensions.Resolve<PelteMex.Rubicon.Activities.Helpers.IActivityCreator>(Container).CreateActivity(new PelteMex.Rubicon.Activities.Helpers.CreateActivityInfo
			{
				TempFile = Path.Combine(Folder, "UserProjectsPath", name), Type = ProjectSys.ProjectFileType.Activity, CreateNewPage = true, NewPageName = "Home",
				Size = new System.Drawing.Size(400, 300)
			});

		public static Task<object> Call(object proxy, string methodName, params object[] parameters) =>
			Invoke(proxy, "invokeMethod", Js(("methodName", methodName), ("parameters", parameters)));

		public static Task<object> Invoke(object proxy, string invoker, IDictionary<string, object> args) =>
			((Func<object, Task<object>>)((IDictionary<string, object>)proxy)[invoker])(args);

		public static Task<object> CreateObject(RubiconObject rubicon, string assemblyName, string typeName, params object[] parameters) =>
			rubicon.CreateObject(Js(("assemblyName", assemblyName), ("typeName", typeName), ("parameters", parameters), ("sync", false), ("contextName", "default")));

		public static string Show(object value) => value switch
		{
			null => "null",
			string s => $"\"{s}\"",
			byte[] b => $"<{b.Length} bytes>",
			IDictionary<string, object> d => "{" + string.Join(", ", d.Where(p => p.Value is not Delegate).Select(p => $"{p.Key}: {Show(p.Value)}")) + "}",
			System.Collections.IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]",
			_ => value.ToString()
		};

		static void Say(string what) => Console.WriteLine($"host: {what}");

		/// <summary>Every service the registration builder knows, with the callbacks the front end gives it.</summary>
		public static IDictionary<string, IDictionary<string, object>> Services()
		{
			var http = new HttpClient();
			return new Dictionary<string, IDictionary<string, object>>
			{
				["FilePathService"] = Js(("Paths", PathNames.ToDictionary(n => n, n => (object)Directory.CreateDirectory(Path.Combine(Folder, n)).FullName))),
				["SettingsService"] = Js(
					("TryGetSetting", Fn(name => Settings.TryGetValue((string)name, out var value)
						? Js(("value", value), ("hasSetting", true))
						: Js(("value", null), ("hasSetting", false)))),
					("SetSetting", Fn(o =>
					{
						var setting = Net(o);
						Settings[(string)setting["Name"]] = (string)setting["Value"];
						Say($"setting {setting["Name"]} = {setting["Value"]}");
						return null;
					}))),
				["MessageBoxService"] = Js(("Show", Fn(o =>
				{
					var box = Net(o);
					var answer = box["buttons"]?.ToString().Contains("Yes") == true ? "Yes" : "Ok";
					Say($"message box \"{box["text"]}\" ({box["buttons"]}) -> {answer}");
					return answer;
				}))),
				["PopupMenuService"] = Js(("ShowPopupMenu", Fn(o =>
				{
					var menu = Net(o);
					var items = (IEnumerable<object>)Net(menu["menu"])["items"];
					var command = items.Select(i => Net(i)["id"]).FirstOrDefault();
					Say($"popup menu at {Show(menu["location"])} with {items.Count()} items -> {Show(command)}");
					return command;
				}))),
				["TextMeasurementService"] = Js(
					("MeasureText", Fn(o =>
					{
						var request = Net(o);
						var size = ((dynamic)request["Font"]).Size;
						return Js(("width", Advance * size * ((string)request["Text"]).Length), ("height", 1.2f * size), ("ascent", 0.9f * size), ("descent", 0.3f * size));
					})),
					("SplitAt", Fn(o => Split(Net(o), exact: false))),
					("SplitAtExact", Fn(o => Split(Net(o), exact: true)))),
				["TranslationService"] = Js(
					("Translate", Fn(o => Net(o)["Key"] switch { "Yes" => "Oui", "No" => "Non", "Cancel" => "Annuler", _ => null })),
					("GetCultureName", Fn(_ => "fr-FR"))),
				["HttpService"] = Js(("Request", (Func<object, Task<object>>)(async o =>
				{
					var config = Net(o);
					var response = await http.SendAsync(new HttpRequestMessage(new HttpMethod(config["method"]?.ToString() ?? "GET"), (string)config["url"]));
					Say($"HTTP {config["method"]} {config["url"]} -> {(int)response.StatusCode}");
					return Js(("status", (int)response.StatusCode), ("statusText", response.ReasonPhrase), ("data", await response.Content.ReadAsStringAsync()),
						("headers", response.Content.Headers.ToDictionary(h => h.Key, h => (object)string.Join(",", h.Value))));
				}))),
				["ThumbnailGeneratorService"] = Js(("GenerateThumbnail", Fn(o =>
				{
					var request = Net(o);
					dynamic size = request["size"];
					using var image = new Image<Rgba32>(Math.Max(1, (int)size.Width), Math.Max(1, (int)size.Height), Color.White);
					using var png = new MemoryStream();
					image.SaveAsPng(png);
					Say($"thumbnail of {((Array)request["update"]).Length} render items at {size.Width}x{size.Height}");
					return "data:image/png;base64," + Convert.ToBase64String(png.ToArray());
				}))),
				["PdfGeneratorService"] = Js(("GeneratePdf", Fn(o =>
				{
					var request = Net(o);
					Say($"PDF of {Show(request["pages"]).Length} chars of page data, jpeg {request["useJpegCompression"]}");
					return System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");
				}))),
				["AtomPrintService"] = Js(("Print", (Func<object, Task<object>>)(async o =>
				{
					var options = Net(o);
					Say($"print \"{options["title"]}\" {options["orientation"]}, {options["printPageScaling"]}, fixed sizes {options["hasFixedContentSizes"]}");
					// the print window asks the print manager it was handed for every page's print data
					var pages = (object[])await Call(options["printManager"], "printAllPages", Js(("paperSize", Js(("width", 612f), ("height", 792f))),
						("scaling", options["printPageScaling"]), ("orientation", options["orientation"])));
					Say($"print data of {pages.Length} pages: " + string.Join("; ", pages.Select(Net).Select(p =>
						$"page {p["pageId"]} at scale {Net(p["size"])["scale"]}, {((object[])p["renderData"]).Length} render items")));
					return null;
				}))),
				["AudioPlaybackService"] = Js(("AudioRequestHandler", Fn(o => { Say($"audio request {Show(o)}"); return null; }))),
				["AudioRecordingService"] = Js(
					("StartAudioRecording", Fn(_ => { Say("recording starts"); return true; })),
					("EndAudioRecording", Fn(_ => { Say("recording ends"); return new byte[44]; }))),
				["PerfEventService"] = Js(("HandleEvent", Fn(o => { Say($"perf event {Net(o)["EventXml"]}"); return null; }))),
				["QuerySymbolService"] = Js(("QuerySymbol", Fn(o => { Say($"symbol query \"{o}\" -> Yes, sym-1"); return Js(("result", "Yes"), ("symbolId", "sym-1")); }))),
				["QueryFileService"] = Js(("QueryFile", Fn(o =>
				{
					var path = Path.Combine(Folder, "UserDocumentsPath", "chosen.txt");
					Say($"file dialog \"{Net(o)["title"]}\" -> {path}");
					return path;
				}))),
				["TextToSpeechService"] = Js(("VoiceEnginePath", AppContext.BaseDirectory), ("VoiceDataPath", Path.Combine(Folder, "VoxDataPath"))),
				["PredictionService"] = Js(),
			};
		}

		/// <summary>How many characters of the text fit the width; a word split comes back to the last space.</summary>
		static object Split(IDictionary<string, object> request, bool exact)
		{
			var text = (string)request["Text"];
			var fit = Math.Min(text.Length, (int)((float)request["MaxWidth"] / (Advance * ((dynamic)request["Font"]).Size)));
			var space = text.LastIndexOf(' ', Math.Max(0, fit - 1));
			return exact || fit == text.Length || space <= 0 ? fit : space + 1;
		}

		/// <summary>Initialise, register every service, complete: the front end's start.</summary>
		public static async Task<RubiconObject> StartAsync()
		{
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			// the lexicon and symbol library the engine loads at its start
			Jobs.SymbolsJob.WriteLexicon(Path.Combine(Folder, "SymbolLibraryFolderPath"));
			var rubicon = new RubiconObject();
			Console.WriteLine($"initialize -> {await rubicon.Initialize(Js(("processType", "Renderer"), ("productType", "Classic")))}");

			var registrationBuilder = await rubicon.CreateRegistrationBuilder(Js(("isTestBuild", true)));
			foreach (var service in Services())
			{
				await Call(registrationBuilder, "register", service.Key, service.Value);
			}
			await Call(registrationBuilder, "complete", Fn(message => { Say($"progress {message}"); return null; }));
			return rubicon;
		}
	}
}
