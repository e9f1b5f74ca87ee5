/*
 * Covers grid snapping for design positions, and the activity helper services as an open
 * activity's container scope supplies them. Each scope test creates a fresh activity file in the
 * temp folder, opens a headless main window over it, and builds a lifetime scope. That scope holds
 * the manager, the context, an open-page manager and a window-backed atom lookup, while the helper
 * modules supply the rest. The static constructor registers a process-wide thumbnail generator and
 * a renderer that draws nothing. The collection attribute keeps these tests from running alongside
 * others in the same collection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Autofac;
using Embedded.Tests.PelteMexAtoms;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Activities;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Design;
using PelteMex.Rubicon.Design.AtomProperties;
using PelteMex.Rubicon.AppManager;
using ProjectSys;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconActivities
{
	public class DesignSnapTests
	{
		[Fact]
		public void NegativePositionsSnapAwayFromZeroAndPositiveOnesToTheNearestLine()
		{
			// A negative value moves to the next grid line away from zero: -1 snaps to -10, and
			// -20 is already on a line.
			Assert.Equal(-10, DesignSnap.SnapToGrid(-1, 10));
			Assert.Equal(-20, DesignSnap.SnapToGrid(-20, 10));
			// Positive values go to the nearest line, with the halfway point rounding up: 14
			// becomes 10 and 15 becomes 20.
			Assert.Equal(10, DesignSnap.SnapToGrid(14, 10));
			Assert.Equal(20, DesignSnap.SnapToGrid(15, 10));
			// With TopRight snapping, -7 snaps to -10.
			Assert.Equal(-10, DesignSnap.SnapToGrid(-7, 10, DesignSnapType.TopRight));

			// Traced: left -3 ends at 0 and right 7 at 10, while top 13 moves to 10 and bottom 23
			// to 30. That gives (0, 10, 10, 20).
			var rect = new Rectangle(-3, 13, 10, 10);
			DesignSnap.ExpandToGrid(ref rect, 10);
			Assert.Equal(new Rectangle(0, 10, 10, 20), rect);
		}
	}

	/// <summary>
	/// The activity helpers as the container gives them to an open activity's scope: the
	/// activity's manager, context and window registered in the scope, the rest from the modules.
	/// </summary>
	[Collection("AtomModelJobs")]
	public class ActivityScopeTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own activity path.
		/// </summary>
		private readonly string _path = Path.Combine(Path.GetTempPath(), "activity-" + Guid.NewGuid().ToString("N") + ".mpa");
		private readonly MpsManager _manager;
		private readonly MainWindow _window;
		private readonly ILifetimeScope _scope;

		// The host's thumbnail service: a page's thumbnail is its name.
		private class NameThumbnails : IThumbnailGenerator
		{
			/// <summary>
			/// A page's thumbnail bytes are its name in UTF-8, or empty for a null name.
			/// </summary>
			public byte[] GenerateThumbnail(Page page, bool forceJpegCompression) => System.Text.Encoding.UTF8.GetBytes(page.Name ?? "");
			public byte[] GenerateThumbnail(global::PelteMex.Atom.Atom atom) => new byte[0];
		}

		// The window host's part: atoms found by id in the open window.
		private class WindowLookup : IAtomLookup
		{
			private readonly MainWindow _window;
			public WindowLookup(MainWindow window) => _window = window;
			public global::PelteMex.Atom.Atom FindAtomById(string atomId) => _window.FindUniqueId(atomId);
		}

		/// <summary>
		/// The registrations are process-wide. The renderer is added only when no other test has
		/// registered one for Atom already.
		/// </summary>
		static ActivityScopeTests()
		{
			ThumbnailGeneratorFactory.Register(new NameThumbnails());
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(global::PelteMex.Atom.Atom)))
				AtomRendererFactory.Register<global::PelteMex.Atom.Atom, NoDrawRenderer>();
		}

		public ActivityScopeTests()
		{
			// Creates the activity project file at the temp path.
			_manager = MpsManager.CreateProjecManager(new NewProjectData { DestFilename = _path, Type = ProjectFileType.Activity });
			var context = new MpsContext(_manager, new global::PelteMex.AseAtom.AseAtomEngine(null), null);
			var host = new HeadlessHost();
			_window = new MainWindow(new BareAppMngr(), context, host, new HeadlessDC());
			// The host needs a reference back to the window it hosts.
			host.MainWindow = _window;
			_window.BoundingBox = new Rectangle(0, 0, 800, 600);

			var builder = new ContainerBuilder();
			// Every module in the assembly that holds ProjectVariableInterface is registered,
			// supplying the helper services.
			builder.RegisterAssemblyModules(typeof(ProjectVariableInterface).Assembly);
			// The activity-specific instances are added only in the child scope, the way an open
			// activity's scope holds them.
			_scope = builder.Build().BeginLifetimeScope(b =>
			{
				b.RegisterInstance(_manager);
				b.RegisterInstance(context);
				b.RegisterInstance(new OpenPageManager(_manager));
				b.RegisterInstance<IAtomLookup>(new WindowLookup(_window));
			});
		}

		/// <summary>
		/// The scope is disposed before the manager closes, and the file is deleted last.
		/// </summary>
		public void Dispose()
		{
			_scope.Dispose();
			_manager.Close();
			File.Delete(_path);
		}

		[Fact]
		public void PagesAddedUnderATakenNameGetTheNextFreeOneAndAreRemovedOnce()
		{
			var pages = _scope.Resolve<IPageRecordService>();

			Page page = pages.AddPage(_window, "Page", 400, 300);
			Page second = pages.AddPage(_window, "Page", 400, 300);

			Assert.Equal(new Size(400, 300), page.Size);
			// A taken name gets the next free number, so the second "Page" becomes "Page 2".
			Assert.Equal("Page 2", second.Name);
			Assert.Equal(new[] { "Page", "Page 2" }, MpsFolder.GetPages(_manager.RootProject, true).Select(p => p.Name));
			Assert.True(pages.DeletePage(page.PageId));
			// Deleting the same page id a second time returns false.
			Assert.False(pages.DeletePage(page.PageId));
			Assert.Equal(new[] { "Page 2" }, MpsFolder.GetPages(_manager.RootProject, true).Select(p => p.Name));
		}

		[Fact]
		public void ProjectVariablesAreReadAndWrittenThroughTheirInterface()
		{
			_manager.RootProject.VariableStore.AddVariable(new MpsVariable("score", new global::PelteMex.AseCore.Ast.AseSingleVar(1.0), 0));
			// Reset is called on the new variable before it is read through the interface.
			_manager.RootProject.VariableStore["score"].Reset();
			var variables = _scope.Resolve<ProjectVariableInterface>();

			// SetVariable returns true for a known name and false for an unknown one.
			Assert.True(variables.SetVariable("score", 5.0));
			Assert.False(variables.SetVariable("missing", 1.0));

			var score = Assert.Single(variables.GetVariables());
			Assert.Equal("score", score.Name);
			Assert.Equal(1.0, score.InitialValue);
			// InitialValue stays 1.0 while Value reports the 5.0 that was set.
			Assert.Equal(5.0, score.Value);
			Assert.Null(variables.GetVariable("missing"));
		}

		[Fact]
		public void AButtonsLabelAndHiddenFlagChangeThroughAtomValues()
		{
			var pages = _scope.Resolve<IPageRecordService>();
			Page page = pages.AddPage(_window, "Page", 400, 300);
			// The page is shown in the window before the button is added to it.
			_window.ChangePage(page, false);
			var button = new Button(_window) { Name = "go", Text = "Go" };
			page.AddChild(button);
			// The button needs a unique id before the property service can find it.
			button.GenerateUniqueId();
			var properties = _scope.Resolve<IAtomPropertyService>();

			var changed = properties.SetAtomPropertyValues(new[]
			{
				new AtomValueChanges { AtomId = button.UniqueId, Changes = new() { new AtomPropertyValue("Text", "Stop", AtomPropertyType.Text), new AtomPropertyValue("Hidden", "true", AtomPropertyType.Hidden) } },
				new AtomValueChanges { AtomId = "gone", Changes = new() { new AtomPropertyValue("Text", "x", AtomPropertyType.Text) } },
			}).Result;

			// The change for the unknown id "gone" is skipped, so only the button is reported.
			Assert.Same(button, Assert.Single(changed));
			Assert.Equal("Stop", button.Text);
			Assert.True(button.Hidden);
			Assert.Contains(properties.GetAtomPropertyValues(button.UniqueId).PropertyValues, v => v.Name == "Text" && (string)v.Value == "Stop" && v.Type == AtomPropertyType.Text);
			// The page also needs a unique id before its values can be looked up.
			page.GenerateUniqueId();
			var pageValues = properties.GetAtomPropertyValues(page.UniqueId);
			Assert.Equal("Page", pageValues.Type);
			Assert.Contains(pageValues.PropertyValues, v => v.Name == "BgColor" && v.Type == AtomPropertyType.BgColor);
			// An unknown id returns null instead of throwing.
			Assert.Null(properties.GetAtomPropertyValues("gone"));
		}
	}
}
