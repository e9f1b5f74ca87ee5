/*
 * Tests ServiceBaseLoader.LoadLatestServiceBase, which loads the named plug-in from version-named
 * subfolders under a root folder. Each folder is filled with the test output's assemblies except
 * the shared ServiceBase one. One test checks version ordering, and that with the third argument
 * true older version folders are removed while non-version folders stay. The other checks that the
 * assemblies of a newer folder that fails to load are unloaded once the loader falls back to an
 * older folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Briredex.Updater.ServiceLoader;
using Xunit;

namespace Embedded.Tests.ServiceLoader
{
	public class ServiceBaseLoaderTests
	{
		private const string PluginName = "Briredex.Updater.UpdaterCore.dll";

		/// <summary>
		/// A version folder holding the real plug-in and its dependencies, without the shared ServiceBase assembly.
		/// </summary>
		private static void PlacePlugin(string folder)
		{
			Directory.CreateDirectory(folder);
			// Every DLL except Briredex.Updater.ServiceBase.dll is copied.
			foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Where(f => !f.EndsWith("Briredex.Updater.ServiceBase.dll")))
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
		}

		/// <summary>
		/// Kept out of line, so the assembly list it builds lives only in this call's frame and not
		/// in the caller's while collections run.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool LoadedFrom(string folder) => AppDomain.CurrentDomain.GetAssemblies().Any(a => !a.IsDynamic && a.Location.StartsWith(folder));

		[Fact]
		public void AFolderThatFailsToLoadIsUnloadedWhenTheLoaderFallsBackToAnOlderOne()
		{
			var root = Directory.CreateTempSubdirectory("loader-").FullName;
			try
			{
				// the newer folder's plug-in file holds no service, so its load fails after its references are loaded
				var failing = Path.Combine(root, "2.0.0");
				PlacePlugin(failing);
				// Overwrites the plug-in with a copy of the Common assembly, so the file loads but
				// holds no service type.
				File.Copy(Path.Combine(failing, "Briredex.Updater.Common.dll"), Path.Combine(failing, PluginName), true);
				PlacePlugin(Path.Combine(root, "1.0.0"));

				// A non-null result means the loader fell back to the 1.0.0 folder.
				Assert.NotNull(ServiceBaseLoader.LoadLatestServiceBase(root, PluginName));
				// Unloading finishes only after garbage collection, so up to 10
				// collect-and-finalize rounds run until no assembly is loaded from the failing
				// folder.
				for (var attempt = 0; attempt < 10 && LoadedFrom(failing); attempt++)
				{
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
				Assert.False(LoadedFrom(failing));
			}
			finally
			{
				try { Directory.Delete(root, true); } catch { }
			}
		}

		[Fact]
		public void LoadsTheNewestVersionFolderSkipsOthersAndCleansOlderOnes()
		{
			var root = Directory.CreateTempSubdirectory("loader-").FullName;
			try
			{
				// An empty root holds no version folder, so the result is null.
				Assert.Null(ServiceBaseLoader.LoadLatestServiceBase(root, PluginName, true));

				PlacePlugin(Path.Combine(root, "1.2.0"));
				PlacePlugin(Path.Combine(root, "1.10.0"));
				PlacePlugin(Path.Combine(root, "latest"));

				var serviceBase = ServiceBaseLoader.LoadLatestServiceBase(root, PluginName, true);

				Assert.NotNull(serviceBase);
				Assert.Equal("Briredex.Updater.UpdaterCore.UpdaterServiceBase", serviceBase.GetType().FullName);
				// 1.10.0 wins over 1.2.0, so versions compare as numbers: as strings, "1.2.0"
				// would sort higher.
				Assert.Equal(Path.Combine(root, "1.10.0", PluginName), serviceBase.GetType().Assembly.Location);
				Assert.Equal(new Version(1, 0, 0, 0), serviceBase.GetVersion());
				// The older version folder was deleted, while "latest", which is not a version,
				// was left alone.
				Assert.False(Directory.Exists(Path.Combine(root, "1.2.0")));
				Assert.True(Directory.Exists(Path.Combine(root, "latest")));
			}
			finally
			{
				try { Directory.Delete(root, true); } catch { }
			}
		}
	}
}
