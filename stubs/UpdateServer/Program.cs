// Stand-in for the maker's update web API: see PackageServer.cs.
//   UpdateServer serve <package folder> [port]                                   (port 5080 unless given)
//   UpdateServer pack <app folder> <product id> <version> <platform> <zip file>   (makes a package)
using System;
using System.Threading;

namespace UpdateServer
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 6 && args[0] == "pack")
			{
				PackageServer.Pack(args[1], args[2], args[3], args[4], args[5]);
				Console.WriteLine("packed " + args[5]);
				return 0;
			}
			if (args.Length >= 2 && args[0] == "serve")
			{
				using var server = new PackageServer(args[1], args.Length > 2 ? int.Parse(args[2]) : 5080);
				Console.WriteLine($"serving {args[1]} at {server.BaseUrl}");
				Thread.Sleep(Timeout.Infinite);
			}
			Console.Error.WriteLine("usage: UpdateServer serve <package folder> [port] | pack <app folder> <product id> <version> <platform> <zip file>");
			return 1;
		}
	}
}
