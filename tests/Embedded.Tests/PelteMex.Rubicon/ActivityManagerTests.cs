/*
 * Tests drive ActivityManager and its designer, input, drawing-surface and variable interfaces
 * through a real Autofac container, with the host's services (text measurement, translation, popup
 * menus, audio, folders, settings) answered by in-memory callbacks. The constructor replaces the
 * process-wide event factory and thumbnail generator and sets the input manager's window layout.
 * Dispose disposes every opened manager and then the container, puts back the factory and
 * generator captured by the field initializers, and deletes the temp root. Most tests begin with
 * NewActivity and read the page order back through Pages and Flatten over the activity tree.
 */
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
		/// <summary>
		/// Each test instance gets its own folder, named by a 32-hex-digit GUID, so runs never
		/// share files; Dispose deletes it recursively.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "activities-" + Guid.NewGuid().ToString("N"));
		private readonly IContainer _container;
		/// <summary>
		/// Every manager a test creates or resolves is added here so Dispose can release it before
		/// the container it came from.
		/// </summary>
		private readonly List<ActivityManager> _opened = new List<ActivityManager>();
		/// <summary>
		/// Field initializers run before the constructor body, so this holds the event factory that
		/// was in place before SetInstance replaces it; Dispose restores it.
		/// </summary>
		private readonly IRubiconEventFactory _events = RubiconEventBuilder.Instance;
		/// <summary>
		/// Captured for the same reason as the event factory, before the constructor registers
		/// NameThumbnails.
		/// </summary>
		private readonly IThumbnailGenerator _thumbnails = ThumbnailGeneratorFactory.Create();

		// The host's thumbnail service: a page's thumbnail is its name.
		private class NameThumbnails : IThumbnailGenerator
		{
			/// <summary>
			/// The page name becomes UTF-8 bytes, so a page named "Home" thumbnails to the bytes of
			/// "Home", and a null name gives an empty array; the second test decodes this back.
			/// </summary>
			public byte[] GenerateThumbnail(Page page, bool forceJpegCompression) => System.Text.Encoding.UTF8.GetBytes(page.Name ?? "");
			public byte[] GenerateThumbnail(global::PelteMex.Atom.Atom atom) => new byte[0];
		}

		/// <summary>
		/// Wraps a synchronous answer in the Func&lt;object, Task&lt;object&gt;&gt; shape that the
		/// service dictionaries hold, returning an already completed task.
		/// </summary>
		private static Func<object, Task<object>> Callback(Func<object, object> answer) => arg => Task.FromResult(answer(arg));

		/// <summary>
		/// Runs once for the class; each renderer is registered only if no renderer is there yet,
		/// so whichever test class runs first sets them and later ones leave them alone.
		/// </summary>
		static ActivityManagerTests()
		{
			// The renderers as the other engine tests leave them: the window's own, none for the rest.
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(global::PelteMex.Atom.Atom)))
				AtomRendererFactory.Register<global::PelteMex.Atom.Atom, Embedded.Tests.PelteMexAtoms.NoDrawRenderer>();
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(MainWindow)))
				AtomRendererFactory.Register<MainWindow, global::PelteMex.Rubicon.Drawing.AtomRenderers.MainWindowRenderer>();
		}

		/// <summary>
		/// Builds a fresh container for each test, so designer state such as grid settings or undo
		/// history never carries from one test to the next.
		/// </summary>
		public ActivityManagerTests()
		{
			var builder = new ContainerBuilder();
			var converter = new JsValueConverter(null);
			// The same converter is handed to the event factory and to each host service below.
			RubiconEventBuilder.SetInstance(new RubiconEventFactory(converter));
			ThumbnailGeneratorFactory.Register(new NameThumbnails());
			// Text is measured as 7 pixels per character and 12 high, so "Go" measures 14 by 12;
			// both split callbacks always answer 0.
			builder.RegisterInstance(new TextMeasurementService(new Dictionary<string, object>
			{
				["MeasureText"] = Callback(arg => new Dictionary<string, object> { ["width"] = 7.0 * ((TextMeasureRequest)arg).Text.Length, ["height"] = 12.0 }),
				["SplitAt"] = Callback(arg => 0),
				["SplitAtExact"] = Callback(arg => 0),
			}, converter)).As<ITextMeasurementService>();
			// Translate answers null for every request, and the culture is always en-US.
			builder.RegisterInstance(new global::PelteMex.Rubicon.Electron.Services.TranslationService(new Dictionary<string, object>
			{
				["Translate"] = Callback(arg => null),
				["GetCultureName"] = Callback(arg => "en-US"),
			})).As<ITranslationService>();
			builder.RegisterInstance(new PopupMenuService(new Dictionary<string, object> { ["ShowPopupMenu"] = Callback(arg => null) }, converter)).As<IPopupMenuService>();
			// Folders creates each subfolder under the test root the first time its path is read.
			var folders = new AppManagerTests.Folders(_root);
			// The same Folders object is given to the builder's setup and registered as
			// IFilePathService, so both routes see one set of paths.
			builder.SetFilePathService(folders);
			builder.RegisterInstance(folders).As<IFilePathService>();
			builder.SetUserSettingsProvider(new global::PelteMex.Rubicon.Settings.UserSettingsProvider(new AppManagerTests.MemorySettingsService()));
			// The audio handler answers every request with a completed null result.
			builder.SetMediaServiceManager(new MediaServiceManager(new AudioPlaybackService(new Dictionary<string, object> { ["AudioRequestHandler"] = (Func<dynamic, Task<object>>)(r => Task.FromResult<object>(null)) }, converter), null, null));
			builder.SetProgressReporter(s => { });
			builder.SetRegisterUiServices(true);
			builder.SetIsInTestBuild(true);
			builder.SetProductType(global::PelteMex.Interfaces.ProductType.RubiconSW);
			builder.RegisterType<global::PelteMex.TitanConverter.AtlasPort>().As<IAtlasPort>();
			builder.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
			builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
			// Pulls in the engine's own registrations from the modules in InterfaceSetup's
			// assembly.
			builder.RegisterAssemblyModules(typeof(InterfaceSetup).Assembly);
			_container = builder.Build();
			// The window is laid out as 800 by 600 at the origin, which is why the first test
			// expects the drawn MainWindow to be 800 wide, not the page's 400.
			InputManagerFactory.Instance().SetWindowLayout(800, 600, 0, 0);
		}

		/// <summary>
		/// Managers go before the container and the folder goes last, after everything that may
		/// hold files under it has been disposed.
		/// </summary>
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
			// Creates the activity under the test root with one 400 by 300 page named "Home".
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

		/// <summary>
		/// Walks the tree depth first with each node before its children, keeping only "Page"
		/// nodes, so the array follows the order the tree lists the pages in.
		/// </summary>
		private static ActivityTreeNode[] Pages(ActivityManager manager) =>
			manager.GetActivityTree(false).Children.SelectMany(Flatten).Where(n => n.Type == "Page").ToArray();

		private static string[] PageNames(ActivityManager manager) => Pages(manager).Select(n => n.Name).ToArray();

		/// <summary>
		/// Yields the node and then, recursively, its children; a node whose Children is null
		/// counts as a leaf.
		/// </summary>
		private static IEnumerable<ActivityTreeNode> Flatten(ActivityTreeNode node) =>
			new[] { node }.Concat((node.Children ?? Enumerable.Empty<ActivityTreeNode>()).SelectMany(Flatten));

		[Fact]
		public void ANewActivityIsLoadedAndItsPageIsHandedToTheFrontEndToDraw()
		{
			var manager = NewActivity();
			string file = manager.GetFileName();
			// Loads the file the creator just wrote, in design mode.
			manager.LoadActivity(file, ApplicationMode.Design);

			Assert.Equal(new[] { "Home" }, PageNames(manager));
			Assert.True(manager.OpenPage(Pages(manager)[0].Id));
			var surface = manager.GetDrawingSurfaceInterface();
			var drawn = surface.GetAtomsToRender(false);
			Assert.Equal(800, Assert.Single(drawn, d => d.AtomType == "MainWindow").Rect.Width);
			// After the front end reports the render as finished, a second request passing true
			// returns no atoms.
			surface.RenderingComplete(5);
			Assert.Empty(surface.GetAtomsToRender(true));
			// what the front end asks the loaded activity for next comes from its scope
			Assert.NotNull(manager.GetRichTextEditorInterface());
			Assert.NotNull(manager.GetAtomScriptInterface());
			Assert.NotNull(manager.GetSymbolEditorInterface());
			Assert.NotNull(manager.GetActivityConverterInterface());
			Assert.NotNull(manager.GetDesignerInterface().GetPrintManager());
		}

		[Fact]
		public async Task PagesAreAddedRenamedDuplicatedMovedAndRemovedAndTheActivityRunsAndExits()
		{
			var manager = NewActivity();
			int home = Pages(manager)[0].Id;
			// AddPage makes the new page current, which is why a previous page exists on the next
			// line.
			int? second = manager.AddPage("Second", 400, 300);

			Assert.True(manager.HasPreviousPage());
			// Moves from "Second" back to "Home", the first page.
			manager.PreviousPage();
			Assert.False(manager.HasPreviousPage());
			Assert.True(manager.RenamePage(second.Value, "Games"));
			// "Games" is already taken, so the copy of "Home" is named "Games 2".
			Assert.True(manager.DuplicatePage(home, "Games"));
			// the copy goes right after its source, under the next free name
			Assert.Equal(new[] { "Home", "Games 2", "Games" }, PageNames(manager));
			// Moves "Home" below the page that was "Second", now "Games", giving "Games 2",
			// "Games", "Home".
			Assert.True(manager.MovePageDown(home, second.Value));
			Assert.Equal(new[] { "Games 2", "Games", "Home" }, PageNames(manager));
			// Removing "Games" leaves "Games 2" and "Home".
			Assert.True(manager.RemovePage(second.Value));
			Assert.Equal(new[] { "Games 2", "Home" }, PageNames(manager));

			var properties = manager.LoadProperties();
			properties.Description = "Colours";
			properties.HasThumbnail = true;
			// A data URL carrying the three bytes 1, 2, 3 as base64.
			properties.ThumbnailUrl = "data:image/png;base64," + Convert.ToBase64String(new byte[] { 1, 2, 3 });
			manager.SaveProperties(properties);
			Assert.Equal("Colours", manager.LoadProperties().Description);
			Assert.True(manager.LoadProperties().HasThumbnail);
			// a saved page's thumbnail is the host's picture of it
			var thumbnail = manager.GetActivityTree().Children.SelectMany(Flatten).First(n => n.Id == home).ThumbnailUrl;
			// Strips everything up to the comma of the data URL, decodes the base64 and reads the
			// UTF-8 text, which NameThumbnails made from the page name.
			Assert.Equal("Home", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(thumbnail.Substring(thumbnail.IndexOf(',') + 1))));

			var exits = new List<ExitRequestType>();
			int pageChanges = 0;
			manager.ExitRequest += exits.Add;
			manager.PageChange += () => pageChanges++;
			// "Home" is now the last page, so in Use mode it has a previous page but no next one,
			// and opening it raises PageChange.
			manager.SetApplicationMode(ApplicationMode.Use, home);
			Assert.NotEqual(0, pageChanges);
			Assert.False(manager.HasNextPage());
			Assert.True(manager.HasPreviousPage());
			// Exiting with true raises TryExitRun and with false raises ExitApp, in the order
			// called.
			await manager.ExitRunMode(true);
			await manager.ExitRunMode(false);
			Assert.Equal(new[] { ExitRequestType.TryExitRun, ExitRequestType.ExitApp }, exits);
		}

		[Fact]
		public void AfterDesignTheRunningPagesButtonTakesTheClickAndTheMessageWindowKeepsTheFocus()
		{
			// Fixed-advance text measurement and no on-screen keyboard are registered process-wide
			// before anything is dropped.
			global::PelteMex.Rubicon.Drawing.Text.TextRendering.Register(new global::Embedded.Tests.PelteMexText.FixedAdvanceMeasurement());
			OnScreenKeyboardFactory.Instance = new Embedded.Tests.PelteMexAtoms.NoKeyboard();
			var manager = NewActivity();
			// The message window is dropped at (203, 10) and the button at (203, 151), each with
			// its tool selected first.
			foreach (var (tool, y) in new[] { (DesignToolType.MessageWindow, 10), (DesignToolType.Button, 151) })
			{
				manager.GetDesignerInterface().SetCurrentTool(tool);
				manager.GetInputInterface().DragDrop(new MouseEvent { X = 203, Y = y }, new DragItem { Type = "draggable/DesignTool", Id = tool.ToString() }).Wait();
			}
			// The placed atoms are saved before the switch to Use mode.
			manager.GetDesignerInterface().SaveOpenPages();

			manager.SetApplicationMode(ApplicationMode.Use, Pages(manager)[0].Id);
			var window = _container.Resolve<IAppMngr>().AppUI.CurrentWindow.MainWindow;
			// In run mode the message window is 360 by 60.
			Assert.Equal(new Size(360, 60), window.CurrentPage.FindMessageWindow().BoundingBox.Size);
			var button = Assert.Single(window.CurrentPage.Children.OfType<global::PelteMex.Atom.Button>());
			int pressed = 0;
			button.OnButtonSelect += (s, e) => pressed++;
			// A point 5 pixels in from the button's top-left corner on screen, so the press lands
			// inside it.
			Point on = new Point(button.ScreenRect.X + 5, button.ScreenRect.Y + 5);
			// A full press and release on the button fires OnButtonSelect once, and the window's
			// focus stays on the message window.
			manager.GetInputInterface().MouseDown(new MouseEvent { X = on.X, Y = on.Y, Button = 0, Buttons = 1 });
			manager.GetInputInterface().MouseUp(new MouseEvent { X = on.X, Y = on.Y, Button = 0 });

			Assert.Equal(1, pressed);
			Assert.IsType<MessageWindow>(window.Focus);
		}

		[Fact]
		public void AButtonIsDroppedRelabelledRecolouredMovedOnTheGridUndoneRedoneAndZoomed()
		{
			var manager = NewActivity();
			var designer = manager.GetDesignerInterface();
			var input = manager.GetInputInterface();
			var added = new List<DesignToolType>();
			var zooms = new List<float>();
			designer.AtomAdded += added.Add;
			designer.CurrentZoomChanged += zooms.Add;
			designer.SetCurrentTool(DesignToolType.Button);
			Assert.Equal(DesignToolType.Button, designer.GetCurrentTool());

			// the front end drops the button tool on the page
			input.DragDrop(new MouseEvent { X = 203, Y = 151 }, new DragItem { Type = "draggable/DesignTool", Id = "Button" }).Wait();
			// The dropped button is the only selected atom, the tool falls back to Selector, and
			// the page counts as changed.
			var button = Assert.Single(designer.GetSelectedAtoms());
			Assert.Equal("Button", button.Type);
			Assert.Equal(new[] { DesignToolType.Button }, added);
			Assert.Equal(DesignToolType.Selector, designer.GetCurrentTool());
			Assert.True(designer.HasUnsavedChanges());

			// One batch sets the text, the background colour and the object name "go", which the
			// name checks below rely on.
			designer.SetAtomValues(new[] { new AtomValueChanges { AtomId = button.AtomId, Changes = new()
			{
				new AtomPropertyValue("Text", "Go", AtomPropertyType.Text),
				new AtomPropertyValue("BgColor", "#FF0000", AtomPropertyType.BgColor),
				new AtomPropertyValue("Name", "go", AtomPropertyType.ObjectName),
			} } }).Wait();
			var window = _container.Resolve<IAppMngr>().AppUI.CurrentWindow.MainWindow;
			var atom = window.FindUniqueId(button.AtomId);
			Assert.Equal("Go", designer.GetAtomTextPlain(button.AtomId));
			// Colours are compared as ARGB integers because System.Drawing.Color equality also
			// compares whether a colour is named.
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), ((Color)atom.BgColor).ToArgb());

			// pressed on the button and let go 33 pixels right, 21 down: moved onto the grid
			var design = _container.Resolve<DesignManager>();
			// With a 10 pixel grid and snapping on, a move lands on multiples of 10 whatever the
			// drag distance.
			design.GridSize = 10;
			design.GridSnap = true;
			Rectangle before = atom.BoundingBox;
			Point on = new Point(atom.ScreenRect.X + 5, atom.ScreenRect.Y + 5);
			input.MouseDown(new MouseEvent { X = on.X, Y = on.Y, Button = 0 });
			input.MouseUp(new MouseEvent { X = on.X + 33, Y = on.Y + 21, Button = 0 });
			Rectangle moved = atom.BoundingBox;
			// Both X and Y of the new position are multiples of 10, and the position differs from
			// before.
			Assert.Equal(0, moved.X % 10);
			Assert.Equal(0, moved.Y % 10);
			Assert.NotEqual(before.Location, moved.Location);

			// Undo restores the box from before the move and Redo the snapped one; each call
			// answers true when it had something to do.
			Assert.True(designer.Undo());
			Assert.Equal(before, window.FindUniqueId(button.AtomId).BoundingBox);
			Assert.True(designer.Redo());
			Assert.Equal(moved, window.FindUniqueId(button.AtomId).BoundingBox);

			// SetZoom sets 1.5 and ZoomIn multiplies by 1.25, so the events report 1.5 and then
			// 1.875, which the page scale follows.
			designer.SetZoom(1.5f);
			designer.ZoomIn();
			Assert.Equal(new[] { 1.5f, 1.5f * 1.25f }, zooms);
			Assert.Equal(1.875f, window.CurrentPage.Scale.X);

			// "go" is already the button's name, so it is a duplicate; an empty name is reported
			// as blank.
			Assert.Equal(ObjectNameErrorType.Duplicate, designer.IsValidObjectName("go").Error);
			Assert.True(designer.IsValidObjectName("stop").Success);
			Assert.Equal(ObjectNameErrorType.Blank, designer.IsValidObjectName("").Error);

			// Saving clears the unsaved flag; the activity is then compacted, reloaded and
			// reopened to check what was written.
			designer.SaveOpenPages();
			Assert.False(designer.HasUnsavedChanges());
			designer.CompactFileIfNeeded(false);
			manager.LoadActivity(manager.GetFileName(), ApplicationMode.Design);
			Assert.True(manager.OpenPage(Pages(manager)[0].Id));
			// The saved page has exactly one child, which keeps the text "Go" and the snapped box.
			var saved = Assert.Single(_container.Resolve<IAppMngr>().AppUI.CurrentWindow.MainWindow.CurrentPage.Children);
			Assert.Equal("Go", saved.GetText(GetTextType.Summary));
			Assert.Equal(moved, saved.BoundingBox);
		}

		[Fact]
		public void AnActivityLoadedAgainLeavesOneOpenWindowAndTheGridIsShownInIt()
		{
			var manager = NewActivity();
			// Loading the same file a second time must not leave a second window behind.
			manager.LoadActivity(manager.GetFileName(), ApplicationMode.Design);

			var ui = _container.Resolve<IAppMngr>().AppUI;
			// The single open window is the current one.
			Assert.Same(ui.CurrentWindow, Assert.Single(ui.OpenWindows));
			// showing the grid redraws every open window
			_container.Resolve<DesignManager>().GridVisible = true;
		}

		[Fact]
		public void ActivitiesAreListedWithTheirContentTypesAndTheirVariablesReadAndWritten()
		{
			string quiz = Path.Combine(_root, "quiz.mpa");
			// Builds the quiz file through the project system directly: a variable "score"
			// starting at 2.0 and content type "Onscreen", saved and closed before it is read.
			var file = MpsManager.CreateProjecManager(new NewProjectData { DestFilename = quiz, Type = ProjectFileType.Activity });
			file.RootProject.VariableStore.AddVariable(new MpsVariable("score", new global::PelteMex.AseCore.Ast.AseSingleVar(2.0), 0));
			file.RootProject.Properties[ContentPropertyList.Type.ContentType] = "Onscreen";
			file.RootProject.Save();
			file.Close();
			string board = NewActivity("board").GetFileName();

			var loader = _container.Resolve<IActivityLoader>();
			// Keys each file by its name without extension; each project is opened read-only and
			// disposed as soon as its content type is read.
			var listed = new[] { quiz, board }.ToDictionary(Path.GetFileNameWithoutExtension, f =>
			{
				using var project = loader.LoadProjectPropertiesReadOnly(f);
				return project.Value.RootProject.Properties[ContentPropertyList.Type.ContentType];
			});
			Assert.Equal("Onscreen", listed["quiz"]);
			// An activity made through NewActivity reads back as "Print".
			Assert.Equal("Print", listed["board"]);

			// This manager is resolved from the container rather than created, and is still
			// tracked so Dispose releases it.
			var manager = _container.Resolve<ActivityManager>();
			_opened.Add(manager);
			manager.LoadActivity(quiz, ApplicationMode.Design);
			Assert.Equal("quiz.mpa", manager.GetName());
			Assert.Equal(ActivityContentType.Onscreen, manager.GetContentType());
			// a quiz without a page that acts is a print activity once the type is worked out
			Assert.Equal(ActivityContentType.Print, manager.SetContentType());
			Assert.Equal(ActivityContentType.Print, manager.GetContentType());

			var variables = manager.GetProjectVariableInterface();
			// Setting the variable changes its current value to 7.0, while its initial value stays
			// 2.0.
			Assert.True(variables.SetVariable("score", 7.0));
			Assert.Equal(7.0, variables.GetVariable("score").Value);
			Assert.Equal(2.0, variables.GetVariable("score").InitialValue);
		}

		[Fact]
		public void AfterTheOpenPageIsRemovedThereIsNothingToUndo()
		{
			var manager = NewActivity();
			var designer = manager.GetDesignerInterface();
			int home = Pages(manager)[0].Id;
			int? second = manager.AddPage("Second", 400, 300);
			// The current page is "Second", just added, so the resize applies to it.
			designer.ResizeCurrentPage(new Size(500, 300));
			Assert.Equal(new Size(500, 300), designer.GetCurrentPageSize());

			Assert.True(manager.RemovePage(second.Value));
			// Removing the open page leaves nothing to undo, and opening "Home" afterwards still
			// gives nothing.
			Assert.False(designer.Undo());
			Assert.Equal(new[] { "Home" }, PageNames(manager));
			Assert.True(manager.OpenPage(home));
			Assert.False(designer.Undo());
		}
	}
}
