using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using PelteMex.Rubicon.Electron;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// Switch scanning: the scanning settings are set, then switch presses as the front end sends
	/// them step the highlight through a running board's buttons and select one, whose script runs.
	/// </summary>
	public static class ScanningJob
	{
		public static async Task RunAsync(RubiconObject rubicon)
		{
			// the settings the front end's scanning page sets; the front end holds no proxy to the
			// engine's settings provider, so they go through it on the container (it stores them in the host)
			var settings = Container.Resolve<PelteMex.LWData.IUserSettingsProvider>();
			foreach (var (name, value) in new[] { ("ScanType", "DoubleSwitch"), ("ScanningPattern", "Linear"), ("InputMethod", "Scanning") })
			{
				settings.SetSetting(name, value);
			}

			var board = await RunJob.BuildAsync(rubicon, "Button", ("Yes", "InsertText(\"yes\")"), ("No", "InsertText(\"no\")"), ("Maybe", "InsertText(\"maybe\")"));
			var items = await RunJob.Render(board);
			var labels = RunJob.RunningButtons(items).Select((b, i) => ((string)b["atomId"], board.Buttons.Keys.ElementAt(i)))
				.Append(((string)items.Single(i => (string)i["atomType"] == "MessageWindow")["atomId"], "message window")).ToDictionary(p => p.Item1, p => p.Item2);
			// the renderer's highlight commands name the atom the scan is on
			var highlighted = new List<string>();
			// the drawing surface's command event reaches JavaScript as its handler registration function
			var register = (Func<object, Task<object>>)await Invoke(board.Surface, "invokeGet", Js(("propertyName", "commandReceived")));
			await register(Js(("type", "Add"), ("handlerId", "host"), ("handler", Fn(e =>
			{
				var command = Net(Net(e)["command"] ?? new Dictionary<string, object>());
				if (command.TryGetValue("highlightOn", out var on) && (bool)on)
					highlighted.Add(labels.TryGetValue((string)command["atomId"], out var label) ? label : (string)command["atomId"]);
				return null;
			}))));

			for (int press = 1; press <= 3; press++)
			{
				await Call(board.Input, "sysButtonDown", "ScanSelect1");
				await Call(board.Input, "sysButtonUp", "ScanSelect1");
				await RunJob.Idle(board, 4);
				Console.WriteLine($"switch 1 press {press} -> highlight on {Show(highlighted.LastOrDefault())}");
			}
			await Call(board.Input, "sysButtonDown", "ScanSelect2");
			await Call(board.Input, "sysButtonUp", "ScanSelect2");
			await RunJob.Idle(board);
			Console.WriteLine($"switch 2 -> selected; message window \"{RunJob.MessageWindowText(await RunJob.Render(board)).Text}\"");
		}
	}
}
