using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;

namespace RubiconHost.Jobs
{
	public static class NetworkJob
	{
		public static Task RunAsync(RubiconObject rubicon) => Task.CompletedTask;
	}
}
