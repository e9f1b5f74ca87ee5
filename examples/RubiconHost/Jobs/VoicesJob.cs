using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// The voice settings page: voices are listed and one previewed, a voice package is installed with
	/// its progress reported through the speech interface's event, then removed, all through its proxy.
	/// </summary>
	public static class VoicesJob
	{
		public static async Task RunAsync(RubiconObject rubicon)
		{
			var speech = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.TTS.TextToSpeechInterface");
			var voices = ((object[])await Call(speech, "getVoiceList")).Select(Net).ToList();
			Console.WriteLine($"getVoiceList -> {string.Join(", ", voices.Select(v => $"{v["displayName"]} ({v["languageCode"]}, removable {v["canUninstall"]})"))}");

			var voice = voices.First();
			Console.WriteLine($"previewVoice \"{voice["displayName"]}\" -> {Show(await Call(speech, "previewVoice", "This is my voice", voice["voiceKey"], 0, 80))}");
			var audio = Path.Combine(Folder, "VoxDataPath", "audio");
			for (var i = 0; i < 100 && !(Directory.Exists(audio) && Directory.GetFiles(audio).Length > 0); i++)
				await Task.Delay(50);
			Console.WriteLine($"preview audio -> {string.Join(", ", Directory.GetFiles(audio).Select(f => $"{Path.GetFileName(f)} {new FileInfo(f).Length} bytes"))}");
			Console.WriteLine($"haltPreview -> {Show(await Call(speech, "haltPreview"))}");

			// a voice package as the voice store downloads it: the voice's data and header files in its folder
			var package = Path.Combine(Folder, "VoxDataPath", "serena.zip");
			using (var archive = ZipFile.Open(package, ZipArchiveMode.Create))
			{
				using (var writer = new StreamWriter(archive.CreateEntry("serena/eng_serena_embedded-pro_2-0-1.dat").Open()))
					writer.Write("Gender=Female\nAge=Adult\n");
				archive.CreateEntry("serena/ve_pipeline_eng_serena_22_embedded-pro_2-0-1.hdr");
			}
			var installed = new TaskCompletionSource<IDictionary<string, object>>();
			// the progress event is a property: its value is the function the front end registers its handler with
			var progressEvent = (Func<object, Task<object>>)await Invoke(speech, "invokeGet", Js(("propertyName", "sendOperationProgress")));
			await progressEvent(Js(("type", "Add"), ("handlerId", "voices-page"), ("handler", Fn(a =>
			{
				var progress = Net(a);
				Console.WriteLine($"host: install progress {progress["progress"]}, complete {progress["complete"]}, error {progress["error"]}");
				if ((bool)progress["complete"]) installed.TrySetResult(progress);
				return null;
			}))));
			await Call(speech, "installVoice", Js(("displayName", "Serena"), ("languageCode", "en-GB"), ("age", "Adult"), ("gender", "Female"), ("canUninstall", true)), package);
			var done = await installed.Task;
			await progressEvent(Js(("type", "Remove"), ("handlerId", "voices-page")));
			var serena = Net(await Call(speech, "getVoice", Net(done["voiceInfo"])["voiceKey"]));
			Console.WriteLine($"installVoice -> {serena["displayName"]} ({serena["languageCode"]}, removable {serena["canUninstall"]}); " +
				$"voices now {string.Join(", ", ((object[])await Call(speech, "getVoiceList")).Select(v => Net(v)["displayName"]))}");

			Console.WriteLine($"removeVoice Serena -> {Show(await Call(speech, "removeVoice", serena))}; " +
				$"voices now {string.Join(", ", ((object[])await Call(speech, "getVoiceList")).Select(v => Net(v)["displayName"]))}");
			Console.WriteLine($"removeVoice {voice["displayName"]} (built in) -> {Show(await Call(speech, "removeVoice", voice))}");
		}
	}
}
