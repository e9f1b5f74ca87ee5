using System;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using PelteMex.Rubicon.Rubicon;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>Each front-end service reaches its host callback and back.</summary>
	public static class ServicesJob
	{
		public static async Task RunAsync(RubiconObject rubicon)
		{
			// every class the front end creates by name comes from the built container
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
					Console.WriteLine($"{type.Name}: {e.GetBaseException().Message.Split('\n')[0]}");
				}
			}
			Console.WriteLine($"resolved {resolved} of {proxyable.Count} proxyable classes");
		}
	}
}
