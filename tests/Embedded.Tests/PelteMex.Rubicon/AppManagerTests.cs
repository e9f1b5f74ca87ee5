/*
 * Tests that a setting written through UserSettings reaches both the host's store and a change
 * tracker, and that an AppMngr built from in-memory host services sets up its parts and binds,
 * finds and removes hot keys. The nested helpers for the settings store, folders and media service
 * are internal, and ActivityManagerTests also uses the settings store and folders to build its
 * container. The class belongs to the EngineStatics collection, which turns off parallel runs
 * because the engine's settings and input manager are process-wide.
 */
using System.Collections.Generic;
using PelteMex.LWData;
using PelteMex.Rubicon.Settings;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconAppManager
{
	// These tests set the engine's shared settings and input manager, so they run apart from
	// every other test.
	[CollectionDefinition(nameof(EngineStatics), DisableParallelization = true)]
	public class EngineStatics { }

	/// <summary>
	/// Tests in this collection never run alongside any other test.
	/// </summary>
	[Collection(nameof(EngineStatics))]
	public class AppManagerTests
	{
		// The host's settings store, as the front end hands it in.
		internal class MemorySettingsService : ISettingsService
		{
			/// <summary>
			/// Public so tests can check what the engine wrote, as the raw strings it stored.
			/// </summary>
			public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

			/// <summary>
			/// Answers false with a null value when the name was never set.
			/// </summary>
			public bool TryGetSetting(string name, out string value) => Values.TryGetValue(name, out value);

			/// <summary>
			/// A second write to the same name overwrites the first.
			/// </summary>
			public void SetSetting(string name, string value) => Values[name] = value;
		}

		private class Tracker : IWeakMessageHandler<UserSettingsChangedMessage>
		{
			public readonly List<ChangedUserSettings> Changes = new List<ChangedUserSettings>();

			/// <summary>
			/// Keeps the change set of every message in the order received.
			/// </summary>
			public void Handle(UserSettingsChangedMessage message) => Changes.Add(message.Changes);
		}

		[Fact]
		public void ASettingWrittenThroughTheEngineReachesTheSettingsTrackersAndTheStore()
		{
			var service = new MemorySettingsService();
			var settings = new UserSettings(new UserSettingsProvider(service));
			var tracker = new Tracker();
			settings.AddSettingsChangeTracker(tracker);

			// The integer is stored as the string "1500", one change message reaches the tracker,
			// and the value reads back as 1500.
			settings.SetInteger("ScanningSpeedMSec", 1500);

			Assert.Equal("1500", service.Values["ScanningSpeedMSec"]);
			var change = Assert.Single(tracker.Changes);
			Assert.True(change.TryGetInteger("ScanningSpeedMSec", 0, out int speed));
			Assert.Equal(1500, speed);
			Assert.Equal(1500, settings.GetInteger("ScanningSpeedMSec", 0));
		}

		/// <summary>
		/// Every folder property maps to a subfolder of the given root.
		/// </summary>
		internal class Folders : global::PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces.IFilePathService
		{
			private readonly string _root;
			public Folders(string root) => _root = root;
			/// <summary>
			/// Creates the folder and any missing parents on every read and returns its full path,
			/// so a property can be read before anything has been written under it.
			/// </summary>
			private string Dir(string name) => System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_root, name)).FullName;
			public string ApplicationPath => Dir("app");
			public string ApplicationDataPath => Dir("appdata");
			public string TempDataPath => Dir("temp");
			public string LogsPath => Dir("logs");
			public string UserDataPath => Dir("user");
			public string UserDocumentsPath => Dir("user/documents");
			public string UserTemplatesPath => Dir("user/templates");
			public string UserProjectsPath => Dir("user/projects");
			public string UserGadgetsPath => Dir("user/gadgets");
			public string UserRecordingsPath => Dir("user/recordings");
			public string UserTextFilesPath => Dir("user/text");
			public string SymbolLibraryFolderPath => Dir("symbols");
			public string SymbolLibraryDownloadFolderPath => Dir("symbols/downloads");
			public string SharedDataPath => Dir("shared");
			public string StaticTemplatesPath => Dir("shared/static");
			public string SharedGadgetsPath => Dir("shared/gadgets");
			public string SharedDocsPath => Dir("shared/docs");
			public string SharedSoundsPath => Dir("shared/sounds");
			public string SharedVideosPath => Dir("shared/videos");
			public string VoxDataPath => Dir("vox");
			public string VoxEnginePath => Dir("vox/engine");
			public string SharedTemplatesPath => Dir("shared/templates");
			public string FontsPath => Dir("fonts");
			/// <summary>
			/// No symbol or language file provider is supplied; both are null.
			/// </summary>
			public global::PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces.ISymbolFileProvider SymbolFileProvider => null;
			public global::PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces.ILanguageFileProvider LanguageFileProvider => null;
			public string PredictionStaticDataPath => Dir("prediction");
			public string PredictionWorkingDataPath => Dir("prediction/work");
		}

		// The host's media service: the app starts it once its themes are in.
		internal class Media : global::PelteMex.AtlasCore.NetStandard.Media.IMediaServiceManager
		{
			/// <summary>
			/// Set only by StartService, so the test can check that the app started the service.
			/// </summary>
			public bool Started;
			public global::PelteMex.AtlasCore.NetStandard.Media.ISoundManager SoundManager => null;
			/// <summary>
			/// Media file names come back unchanged as URIs.
			/// </summary>
			public string BuildUri(string atomMediaFile) => atomMediaFile;
			public void StartService() => Started = true;
			public System.Threading.Tasks.Task Initialize() => System.Threading.Tasks.Task.CompletedTask;
			public void SuspendService() { }
			public void ResumeService() { }
		}

		/// <summary>
		/// Collects every event XML string the app's performance event manager passes on.
		/// </summary>
		private class PerfLog : global::PelteMex.AppManager.IPerfEventHandler
		{
			public readonly List<string> Events = new List<string>();
			public override void HandleEvent(string eventXml) => Events.Add(eventXml);
		}

		[Fact]
		public void TheAppManagerStartsWithTheHostsServicesAndKeepsItsHotKeys()
		{
			// A fresh folder under the temp path, deleted in the finally block even when an
			// assertion fails.
			string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "appmngr-" + System.Guid.NewGuid().ToString("N"));
			var folders = new Folders(root);
			var media = new Media();
			var perf = new PerfLog();
			var progress = new List<string>();
			try
			{
				var ui = new global::PelteMex.Rubicon.AppManager.AppManagerUI(folders, null, null);
				// Progress messages are collected in a list, and the PerfLog handler is the only
				// performance event handler.
				var app = new global::PelteMex.Rubicon.AppManager.AppMngr(ui, folders, new UserSettingsProvider(new MemorySettingsService()),
					progress.Add, media, null, global::PelteMex.Interfaces.ProductType.RubiconSW, new global::PelteMex.AppManager.IPerfEventHandler[] { perf }, false, true);

				// The app strings at indexes 16 and 20 are expected to hold the user and shared
				// template paths.
				Assert.Equal(folders.UserTemplatesPath, ui.AppStrings[16]);
				Assert.Equal(folders.SharedTemplatesPath, ui.AppStrings[20]);
				Assert.NotNull(app.TemplateCache);
				Assert.NotNull(app.ScriptEngine);
				Assert.NotNull(app.DesignManager);
				Assert.NotNull(app.SettingsCache);
				// The app starts the media service while it is being constructed.
				Assert.True(media.Started);
				// A theme id that was never registered gives the default theme.
				Assert.Same(app.DefaultTheme, app.GetTheme(System.Guid.NewGuid()));
				// The static InputManager.AppMngr now points at this app, one of the shared
				// statics that keep this collection from running in parallel.
				Assert.Same(app, global::PelteMex.Rubicon.Input.InputManager.AppMngr);
				// The progress callback receives "Initializing Themes..." during startup.
				Assert.Contains("Initializing Themes...", progress);
				// A sent event reaches the handler as the same string.
				app.PerfEventMngr.SendEvent("<event/>");
				Assert.Equal(new[] { "<event/>" }, perf.Events);

				// A key bound to a switch is found again, is not taken over unless asked, and goes.
				var f5 = global::PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.F5;
				var none = global::PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys.None;
				// F5 with no modifier binds to ScanSelect1, and the binding comes back through the
				// out parameter.
				Assert.True(app.SetHotKey(f5, none, global::PelteMex.Atom.SysButton.ScanSelect1, false, out var hotKey));
				Assert.Same(hotKey, app.FindHotKey(global::PelteMex.Atom.SysButton.ScanSelect1));
				// Binding F5 again to ScanSelect2 without taking it over fails and hands back the
				// existing binding.
				Assert.False(app.SetHotKey(f5, none, global::PelteMex.Atom.SysButton.ScanSelect2, false, out var taken));
				Assert.Same(hotKey, taken);
				// A key event for F5 is matched against the hot-key list and resolves to
				// ScanSelect1.
				var keyDown = new global::PelteMex.AtlasCore.Base.Input.KeyEventArgs(f5, f5, none, (int)f5, false, false, false);
				Assert.Equal(global::PelteMex.Atom.SysButton.ScanSelect1, app.HotKeyList.Find(keyDown).SysBtn);
				// Once removed, the binding can no longer be found for its switch.
				Assert.True(app.RemoveHotKey(hotKey));
				Assert.Null(app.FindHotKey(global::PelteMex.Atom.SysButton.ScanSelect1));
			}
			finally
			{
				// Recursive delete, so the folders that Folders created go with the root.
				System.IO.Directory.Delete(root, true);
			}
		}
	}
}
