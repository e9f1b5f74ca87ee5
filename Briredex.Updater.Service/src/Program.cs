/*
 * Loads a service base from the application's directory, prints the version it reports, then hands
 * it the command-line arguments to run.
 */
using System;
using System.IO;
using System.Runtime.Loader;
using Briredex.Updater.ServiceBase;
using Briredex.Updater.ServiceLoader;

namespace Briredex.Updater.Service
{
	static class Program
	{
		private const string ServiceBaseAssemblyName = "Briredex.Updater.UpdaterCore.dll";

		private static IServiceBase LoadServiceBase()
		{
			// AppContext.BaseDirectory normally ends with a separator, so GetDirectoryName only
			// strips that trailing separator and yields the base directory itself.
			return ServiceBaseLoader.LoadLatestServiceBase(Path.GetDirectoryName(AppContext.BaseDirectory), ServiceBaseAssemblyName, true);
		}

		static void Main(string[] args)
		{
			IServiceBase serviceBase = LoadServiceBase();

			Console.WriteLine($"Running Service Base Version: {serviceBase.GetVersion()}");

			serviceBase.RunServiceSynchronous(args);
		}
	}
}
