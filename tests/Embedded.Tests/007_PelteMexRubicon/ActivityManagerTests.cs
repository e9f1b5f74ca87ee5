using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Embedded.Tests.PelteMexRubiconAppManager;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.Activities.ActivityBrowser;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Electron.Services;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Infrastructure.IoC;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Rubicon;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using ProjectSys;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconActivities
{
	/// <summary>
	/// ActivityManager and DesignerInterface as the front end drives them, over a container built
	/// the way the registration builder's Complete builds it, the host's callbacks played here.
	/// </summary>
	[Collection("AtomModelJobs")]
	public class ActivityManagerTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "activities-" + Guid.NewGuid().ToString("N"));
		private readonly IContainer _container;
		private readonly List<ActivityManager> _opened = new List<ActivityManager>();
		private readonly IRubiconEventFactory _events = RubiconEventBuilder.Instance;
		private readonly IThumbnailGenerator _thumbnails = ThumbnailGeneratorFactory.Create();

		// The host's thumbnail service: a page's thumbnail is its name.
		private class NameThumbnails : IThumbnailGenerator
		{
			public byte[] GenerateThumbnail(Page page, bool forceJpegCompression) => System.Text.Encoding.UTF8.GetBytes(page.Name ?? "");
			public byte[] GenerateThumbnail(global::PelteMex.Atom.Atom atom) => new byte[0];
		}

		private static Func<object, Task<object>> Callback(Func<object, object> answer) => arg => Task.FromResult(answer(arg));

		static ActivityManagerTests()
		{
			// The renderers as the other engine tests leave them: the window's own, none for the rest.
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(global::PelteMex.Atom.Atom)))
				AtomRendererFactory.Register<global::PelteMex.Atom.Atom, Embedded.Tests.PelteMexAtoms.NoDrawRenderer>();
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(MainWindow)))
				AtomRendererFactory.Register<MainWindow, global::PelteMex.Rubicon.Drawing.AtomRenderers.MainWindowRenderer>();
		}

		public ActivityManagerTests()
		{
			var builder = new ContainerBuilder();
			var converter = new JsValueConverter(null);
			RubiconEventBuilder.SetInstance(new RubiconEventFactory(converter));
			ThumbnailGeneratorFactory.Register(new NameThumbnails());
			builder.RegisterInstance(new TextMeasurementService(new Dictionary<string, object>
			{
				["MeasureText"] = Callback(arg => new Dictionary<string, object> { ["width"] = 7.0 * ((TextMeasureRequest)arg).Text.Length, ["height"] = 12.0 }),
				["SplitAt"] = Callback(arg => 0),
				["SplitAtExact"] = Callback(arg => 0),
			}, converter)).As<ITextMeasurementService>();
			builder.RegisterInstance(new global::PelteMex.Rubicon.Electron.Services.TranslationService(new Dictionary<string, object>
			{
				["Translate"] = Callback(arg => null),
				["GetCultureName"] = Callback(arg => "en-US"),
			})).As<ITranslationService>();
			builder.RegisterInstance(new PopupMenuService(new Dictionary<string, object> { ["ShowPopupMenu"] = Callback(arg => null) }, converter)).As<IPopupMenuService>();
			var folders = new AppManagerTests.Folders(_root);
			builder.SetFilePathService(folders);
			builder.RegisterInstance(folders).As<IFilePathService>();
			builder.SetUserSettingsProvider(new global::PelteMex.Rubicon.Settings.UserSettingsProvider(new AppManagerTests.MemorySettingsService()));
			builder.SetMediaServiceManager(new MediaServiceManager(new AudioPlaybackService(new Dictionary<string, object> { ["AudioRequestHandler"] = (Func<dynamic, Task<object>>)(r => Task.FromResult<object>(null)) }, converter), null, null));
			builder.SetProgressReporter(s => { });
			builder.SetRegisterUiServices(true);
			builder.SetIsInTestBuild(true);
			builder.SetProductType(global::PelteMex.Interfaces.ProductType.RubiconSW);
			builder.RegisterType<global::PelteMex.TitanConverter.AtlasPort>().As<IAtlasPort>();
			builder.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
			builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
			builder.RegisterAssemblyModules(typeof(InterfaceSetup).Assembly);
			_container = builder.Build();
			InputManagerFactory.Instance().SetWindowLayout(800, 600, 0, 0);
		}

		public void Dispose()
		{
			_opened.ForEach(m => m.Dispose());
			_container.Dispose();
			RubiconEventBuilder.SetInstance(_events);
			ThumbnailGeneratorFactory.Register(_thumbnails);
			Directory.Delete(_root, true);
		}

		// What the front end does first: a new activity with one page, in design mode.
		private ActivityManager NewActivity(string name = "board")
		{
			var manager = _container.Resolve<IActivityCreator>().CreateActivity(new CreateActivityInfo
			{
				TempFile = Path.Combine(_root, name),
				Type = ProjectFileType.Activity,
				CreateNewPage = true,
				NewPageName = "Home",
				Size = new Size(400, 300),
			});
			_opened.Add(manager);
			return manager;
		}

		private static ActivityTreeNode[] Pages(ActivityManager manager) =>
			manager.GetActivityTree(false).Children.SelectMany(Flatten).Where(n => n.Type == "Page").ToArray();

		private static string[] PageNames(ActivityManager manager) => Pages(manager).Select(n => n.Name).ToArray();

		private static IEnumerable<ActivityTreeNode> Flatten(ActivityTreeNode node) =>
			new[] { node }.Concat((node.Children ?? Enumerable.Empty<ActivityTreeNode>()).SelectMany(Flatten));

		[Fact]
		public void ANewActivityIsLoadedAndItsPageIsHandedToTheFrontEndToDraw()
		{
			var manager = NewActivity();
			string file = manager.GetFileName();
			manager.LoadActivity(file, ApplicationMode.Design);

			Assert.Equal(new[] { "Home" }, PageNames(manager));
			Assert.True(manager.OpenPage(Pages(manager)[0].Id));
			var surface = manager.GetDrawingSurfaceInterface();
			var drawn = surface.GetAtomsToRender(false);
			Assert.Equal(800, Assert.Single(drawn, d => d.AtomType == "MainWindow").Rect.Width);
			surface.RenderingComplete(5);
			Assert.Empty(surface.GetAtomsToRender(true));
		}
	}
}
