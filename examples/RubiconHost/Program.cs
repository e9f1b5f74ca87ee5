// The example host: starts the engine as the front end does (Host.StartAsync), then runs one job,
// named by the first argument (the bridge job when none is given).
using System;
using System.Threading.Tasks;
using RubiconHost.Jobs;

namespace RubiconHost
{
	public static class Program
	{
		public static async Task<int> Main(string[] args)
		{
			var job = args.Length > 0 ? args[0] : "bridge";
			Func<PelteMex.Rubicon.Electron.RubiconObject, Task> run = job switch
			{
				"bridge" => BridgeJob.RunAsync,
				"services" => ServicesJob.RunAsync,
				"activity" => ActivityJob.RunAsync,
				"design" => DesignJob.RunAsync,
				"theme" => ThemeJob.RunAsync,
				"convert" => ConvertJob.RunAsync,
				"network" => NetworkJob.RunAsync,
				"run" => RunJob.RunAsync,
				"typing" => TypingJob.RunAsync,
				"scanning" => ScanningJob.RunAsync,
				"voices" => VoicesJob.RunAsync,
				"print" => PrintJob.RunAsync,
				"richtext" => RichTextJob.RunAsync,
				"symbols" => SymbolsJob.RunAsync,
				_ => null
			};
			if (run == null)
			{
				Console.Error.WriteLine($"unknown job {job}: bridge, services, activity, design, theme, convert, network, voices, print, richtext, symbols, run, typing, scanning");
				return 1;
			}
			await run(await Host.StartAsync());
			// the engine's execution contexts run until the front end's process ends
			Environment.Exit(0);
			return 0;
		}
	}
}
