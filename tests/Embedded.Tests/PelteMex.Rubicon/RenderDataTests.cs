/*
 * Checks what the drawing pipeline produces for pages of buttons, labels, tabs and message
 * windows. It looks at the render data an AtomDC collects over a full or partial render cycle,
 * page and screen coordinates under scale and rotation, thumbnails, and what the front end gets
 * through the drawing surface interface. Each test builds an 800 by 600 window and board page with
 * Board, adds atoms, themes them and makes the page current before drawing. The static constructor
 * installs fixed-width text measurement and the renderers the tests need, once for the class.
 * Tests that rely on other global state set it first, and some put it back.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.AppManager;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing.Commands;
using Embedded.Tests.PelteMexAtoms;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.CoordinateConversion;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Drawing.Text;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.RubiconThemes;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Settings;
using PelteMex.Themes;
using Embedded.Tests.PelteMexRubiconAppManager;
using Xunit;
using Atom = PelteMex.Atom.Atom;

namespace Embedded.Tests.PelteMexRubiconDrawing
{
	/// <summary>
	/// In the same collection as the print tests, which also change the renderer registry, so the
	/// two never run in parallel.
	/// </summary>
	[Collection("AtomModelJobs")]
	public class RenderDataTests
	{
		// A page of its own type, as another test may have given plain pages a renderer of its own.
		private class BoardPage : Page
		{
			public BoardPage(MainWindow window) : base(window)
			{
			}
		}

		// Text as the host measures it: every character as wide as half the font is high.
		private class FixedWidthText : ITextMeasurementService
		{
			/// <summary>
			/// Height is the font size and width is half the size per character: 5 characters at
			/// size 20 measure 50 wide.
			/// </summary>
			public TextMeasurement MeasureText(TextMeasureRequest request) =>
				new TextMeasurement(request.Font.Size, request.Text.Length * request.Font.Size / 2, request.Font.Size * 0.8f, request.Font.Size * 0.2f);
			/// <summary>
			/// The inverse of the width rule: the number of characters that fit in MaxWidth, so 100
			/// at size 20 gives 10.
			/// </summary>
			public int SplitAt(TextSplitRequest request) => (int)(request.MaxWidth * 2 / request.Font.Size);
			public int SplitAtExact(TextSplitRequest request) => SplitAt(request);
		}

		static RenderDataTests()
		{
			// Registers this measurement for the whole process before any label is laid out.
			TextRendering.Register(new FixedWidthText());
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(Label)))
				AtomRendererFactory.Register(typeof(Label), typeof(LabelRenderData).Assembly.GetType("PelteMex.Rubicon.Drawing.AtomRenderers.LabelRenderer"));
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(MainWindow)))
				AtomRendererFactory.Register<MainWindow, MainWindowRenderer>();
			// BoardPage is private to this class, so its renderer is registered without a check.
			AtomRendererFactory.Register<BoardPage, PageRenderer>();
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(Button)))
				AtomRendererFactory.Register<Button, ButtonRenderer>();
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(TabControl)))
				AtomRendererFactory.Register(typeof(TabControl), typeof(LabelRenderData).Assembly.GetType("PelteMex.Rubicon.Drawing.AtomRenderers.TabControlRenderer"));
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(Tab)))
				AtomRendererFactory.Register(typeof(Tab), typeof(LabelRenderData).Assembly.GetType("PelteMex.Rubicon.Drawing.AtomRenderers.TabRenderer"));
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(Tab.TabSmartSym)))
				AtomRendererFactory.Register(typeof(Tab.TabSmartSym), typeof(LabelRenderData).Assembly.GetType("PelteMex.Rubicon.Drawing.AtomRenderers.NullAtomRenderer"));
		}

		// An 800 by 600 window that its host shows, and an empty board page as large.
		private static (MainWindow window, BoardPage page) Board(IAppMngr app, IMainWindowHost host, AtomDC dc, System.Action<MainWindow> show)
		{
			var window = new MainWindow(app, null, host, dc);
			// show runs before the bounds are set, so the caller can hand the window to its host
			// first.
			show(window);
			window.BoundingBox = new Rectangle(0, 0, 800, 600);
			var page = new BoardPage(window) { Name = "board" };
			page.BoundingBox = new Rectangle(0, 0, 800, 600);
			return (window, page);
		}

		[Fact]
		public void APageRendersEachAtomOnceInZOrderAndAnUpdateHoldsOnlyWhatChanged()
		{
			var host = new HeadlessHost();
			var dc = new AtomDC(null);
			var (window, page) = Board(new BareAppMngr(), host, dc, w => host.MainWindow = w);
			var left = new Button(window) { Name = "left", Text = "left" };
			var right = new Button(window) { Name = "right", Text = "right" };
			var caption = new Label(window) { Name = "caption", Text = "hello" };
			page.AddChild(left);
			page.AddChild(right);
			page.AddChild(caption);
			var tabs = new TabControl(window) { Name = "tabs" };
			var tab = new Tab(window) { Name = "first" };
			page.AddChild(tabs);
			tabs.AddChild(tab);
			// Bounds are set after AddChild; the tab control holds a single tab.
			tabs.BoundingBox = new Rectangle(10, 300, 400, 200);
			caption.BoundingBox = new Rectangle(10, 200, 200, 40);
			left.BoundingBox = new Rectangle(10, 10, 100, 50);
			right.BoundingBox = new Rectangle(300, 10, 100, 50);
			var theme = new BmsDfltTheme(null);
			// Every atom in the tree gets the same theme, where it has a ThemePropHelper.
			foreach (Atom atom in new Atom[] { window, page, left, right, caption, tabs, tab })
				if (atom.ThemePropHelper != null) atom.ThemePropHelper.Theme = theme;
			window.ChangePage(page, false);

			// InvalidateAll makes this first cycle collect every atom.
			dc.StartNewRenderCycle(AtomDC.InvalidateAll);
			window.Draw(dc);
			var all = dc.GetRenderUpdates();

			// No id repeats, so each atom was rendered exactly once.
			Assert.Equal(all.Count, all.Select(r => r.AtomId).Distinct().Count());
			var buttons = all.Where(r => r.AtomType == nameof(Button)).ToList();
			Assert.Equal(new[] { left.UniqueId, right.UniqueId }, buttons.Select(r => r.AtomId));
			// left was added before right, so it comes first and lower in z-order.
			Assert.True(buttons[0].ZOrder < buttons[1].ZOrder);
			// In the page's own space: its client area starts inside its border.
			Assert.Equal(new Rectangle(300 + page.ClientRect.X, 10 + page.ClientRect.Y, 100, 50), (Rectangle)buttons[1].Rect);
			Assert.Contains(all, r => r.AtomId == page.UniqueId);
			Assert.Single(all, r => r.AtomId == tabs.UniqueId);
			var label = Assert.IsType<LabelRenderData>(Assert.Single(all, r => r.AtomId == caption.UniqueId));
			// The label, added after both buttons, lies above them.
			Assert.True(label.ZOrder > buttons[1].ZOrder);
			Assert.Equal("hello", string.Concat(label.Shapes.OfType<TextDrawShape>().Select(t => t.Text)));
			var background = ((ButtonRenderData)buttons[1]).Background;
			// The first fill found among the background shapes, whether path or rectangle, must
			// match the theme's background colour for the button.
			var fill = background.Select(b => (b as PathDrawShape)?.Fill ?? (b as RectDrawShape)?.Fill).First(f => f != null);
			Assert.Equal(right.ThemePropHelper.GetBgColor(null).ToArgb(), fill.Color.ToArgb());

			// This cycle invalidates only right's screen rectangle and passes the ids already
			// sent. The update then holds right, but not the untouched left button or the caption.
			dc.StartNewRenderCycle(right.ScreenRect, all.Select(r => r.AtomId));
			window.Draw(dc);
			var update = dc.GetRenderUpdates();

			Assert.Contains(update, r => r.AtomId == right.UniqueId);
			Assert.DoesNotContain(update, r => r.AtomId == left.UniqueId || r.AtomId == caption.UniqueId);
		}
		[Fact]
		public void ARunningMessageWindowDrawsItsMisspellingMarks()
		{
			// Settings, renderer, keyboard and translation service are process-wide, so each is
			// set only where no other test has set it already.
			if (global::PelteMex.LWData.LWDataManager.Settings == null)
				global::PelteMex.LWData.LWDataManager.Settings = new global::PelteMex.LWData.UserSettings(new Embedded.Tests.PelteMexAtoms.MemorySettings());
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(MessageWindow)))
				AtomRendererFactory.Register<MessageWindow, MessageWindowRenderer>();
			global::PelteMex.Rubicon.Input.OnScreenKeyboardFactory.Instance = new Embedded.Tests.PelteMexAtoms.NoKeyboard();
			if (global::PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces.TranslationService.Instance == null)
				global::PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces.TranslationService.SetInstance(new global::PelteMex.Rubicon.Electron.Services.TranslationService(new Dictionary<string, object>
				{
					["Translate"] = (System.Func<object, System.Threading.Tasks.Task<object>>)(_ => System.Threading.Tasks.Task.FromResult<object>(null)),
					["GetCultureName"] = (System.Func<object, System.Threading.Tasks.Task<object>>)(_ => System.Threading.Tasks.Task.FromResult<object>("en-US")),
				}));
			var host = new HeadlessHost();
			var dc = new AtomDC(null);
			var (window, page) = Board(new Embedded.Tests.PelteMexAtoms.TextAppMngr(), host, dc, w => host.MainWindow = w);
			var msg = new MessageWindow(window);
			page.AddChild(msg);
			msg.BoundingBox = new Rectangle(10, 10, 300, 60);
			msg.ResizeContent(true);
			page.ThemePropHelper.Theme = msg.ThemePropHelper.Theme = new BmsDfltTheme(null);
			window.ChangePage(page, false);
			// with no spell checker loaded (as another test may have left one) every word counts as misspelt
			var spellCheck = typeof(global::PelteMex.LWData.LWDataManager).GetField("spellCheck", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			// The current checker is kept and put back right after the text goes in, so other
			// tests find it unchanged.
			var checker = spellCheck.GetValue(null);
			spellCheck.SetValue(null, null);
			msg.SpellMode = MessageWindowSpellMode.Show;
			msg.SpeakOnEntry = false;
			// Marks are shown and speaking on entry is off while the text is inserted.
			msg.InsertText("teh cat ");
			spellCheck.SetValue(null, checker);
			Assert.NotEmpty(msg.Misspellings);

			dc.StartNewRenderCycle(AtomDC.InvalidateAll);
			window.Draw(dc);

			// The message window's single render data carries the misspellings found when the text
			// went in.
			Assert.NotEmpty(Assert.Single(dc.GetRenderUpdates().OfType<MessageWindowRenderData>()).Misspellings);
		}

		[Fact]
		public void AButtonsLabelIsDrawnOverItsBackground()
		{
			var host = new HeadlessHost();
			var dc = new AtomDC(null);
			var (window, page) = Board(new BareAppMngr(), host, dc, w => host.MainWindow = w);
			var button = new Button(window) { Name = "greet", Text = "Hello" };
			page.AddChild(button);
			button.BoundingBox = new Rectangle(10, 10, 100, 50);
			page.ThemePropHelper.Theme = button.ThemePropHelper.Theme = new BmsDfltTheme(null);
			window.ChangePage(page, false);

			dc.StartNewRenderCycle(AtomDC.InvalidateAll);
			window.Draw(dc);

			// The button's text is drawn as a separate LabelRenderData whose parent is the button,
			// although the button has no child atoms.
			var label = Assert.Single(dc.GetRenderUpdates().OfType<LabelRenderData>(), r => r.ParentAtomId == button.UniqueId);
			Assert.Equal("Hello", string.Concat(label.Shapes.OfType<TextDrawShape>().Select(t => t.Text)));
			Assert.Empty(button.Children);
		}

		[Fact]
		public void CoordinatesFollowAButtonsScaleAndRotation()
		{
			var host = new HeadlessHost();
			var (window, page) = Board(new BareAppMngr(), host, new AtomDC(null), w => host.MainWindow = w);
			// The page is moved and shrunk so that page and screen coordinates differ.
			page.BoundingBox = new Rectangle(50, 30, 700, 500);
			var button = new Button(window) { Name = "turned" };
			page.AddChild(button);
			button.BoundingBox = new Rectangle(100, 100, 40, 20);
			window.ChangePage(page, false);
			// Twice as large and a quarter turn about its centre: 80 by 40 stood up as 40 by 80.
			button.SetTransform(null, new PointF(2, 2), 90f, null, null);

			// Traced from the asserts: scaled from its top-left, the button covers 80 by 40 at
			// 100,100, with its centre at 140,120. The quarter turn about that centre gives 40 by
			// 80 at 120,80 in the page's client space.
			RectangleF onPage = CoordinateConverter.ToPageRectF(button, page);
			RectangleF onScreen = CoordinateConverter.ScreenRectF(button);

			Assert.Equal(new SizeF(40, 80), Round(onPage).Size);
			Assert.Equal(page.ClientRect.X + 100 + 20, Round(onPage).X);
			Assert.Equal(page.ClientRect.Y + 100 - 20, Round(onPage).Y);
			// Converting the screen rectangle back to page space gives the same rectangle. So does
			// offsetting the screen rectangle by the page's screen origin.
			Assert.Equal(Round(onPage), Round(CoordinateConverter.ScreenToPageF(onScreen, page)));
			Assert.Equal(Round(new RectangleF(onScreen.X - page.ScreenRect.X, onScreen.Y - page.ScreenRect.Y, 40, 80)), Round(onPage));
		}

		[Fact]
		public void AThumbnailHoldsThePageAndItsButtonsAtTheThumbnailsScale()
		{
			var host = new HeadlessHost();
			var (window, page) = Board(new BareAppMngr(), host, new AtomDC(null), w => host.MainWindow = w);
			var button = new Button(window) { Name = "one" };
			page.AddChild(button);
			button.BoundingBox = new Rectangle(10, 10, 100, 50);
			var theme = new BmsDfltTheme(null);
			page.ThemePropHelper.Theme = theme;
			button.ThemePropHelper.Theme = theme;
			window.ChangePage(page, false);

			// Render data for the page alone at 0.25 scale.
			var thumbnail = new RenderDataGenerator(null).GetRenderData(page, 0.25f, null);

			var pageData = Assert.Single(thumbnail, r => r.AtomId == page.UniqueId);
			Assert.Equal(0.25f, pageData.Scale.X);
			Assert.Single(thumbnail, r => r.AtomId == button.UniqueId);
			// The page is put back as it was.
			Assert.Equal(new PointF(1, 1), page.Scale);
		}

		// The window's host as the front end's side sees it: a render surface and nothing more.
		private class SurfaceHost : MainWindowHostBase
		{
			/// <summary>
			/// Makes its own AtomDC as MainDC, which the tests pass to Board as the window's DC.
			/// </summary>
			public SurfaceHost() : base(null)
			{
				MainDC = new AtomDC(null);
			}

			public override PageLayout GetPageLayout(DesignManager designManager) => null;
		}

		// Events as the front end receives them, kept in the order raised.
		private class RecordedEvents : IRubiconEventFactory
		{
			/// <summary>
			/// Both raise paths append to the shared list directly, in the order raised.
			/// </summary>
			public readonly List<object> Raised = new List<object>();
			public IRubiconEvent<T> Create<T>() where T : class => new Recorder<T>(Raised);

			private class Recorder<T> : IRubiconEvent<T>
			{
				private readonly List<object> _raised;
				public Recorder(List<object> raised) => _raised = raised;
				public Task RaiseAsync(T param) { _raised.Add(param); return Task.CompletedTask; }
				public void RaiseSync(T param) => _raised.Add(param);
			}
		}

		[Fact]
		public void TheFrontEndGetsRedrawRequestsHoverCommandsAndOnlyTheChangedAtoms()
		{
			var events = new RecordedEvents();
			// The global event builder is replaced so that the surface's events land in Raised.
			RubiconEventBuilder.SetInstance(events);
			var host = new SurfaceHost();
			var (window, page) = Board(new BareAppMngr(), host, host.MainDC, w => host.MainWindow = w);
			var left = new Button(window) { Name = "left" };
			var right = new Button(window) { Name = "right" };
			page.AddChild(left);
			page.AddChild(right);
			left.BoundingBox = new Rectangle(10, 10, 100, 50);
			right.BoundingBox = new Rectangle(300, 10, 100, 50);
			var theme = new BmsDfltTheme(null);
			foreach (Atom atom in new Atom[] { page, left, right })
				atom.ThemePropHelper.Theme = theme;
			window.ChangePage(page, false);
			// the window the surface fills, as the front end reports it
			global::PelteMex.Rubicon.Input.InputManagerFactory.Instance().SetWindowLayout(800, 600, 0, 0);
			var surface = new ActivityDrawingSurfaceInterface(host);
			// The surface is attached after the page is current. The first GetAtomsToRender(false)
			// returns a full set, and RenderingComplete(0) closes that frame.
			surface.OnMainWindowCreated();

			var first = surface.GetAtomsToRender(false);
			surface.RenderingComplete(0);
			Assert.Contains(first, r => r.AtomId == left.UniqueId);

			// Cleared so that the next assertion sees only what invalidating one button raises:
			// exactly one Draw command event.
			events.Raised.Clear();
			right.Invalidate();
			var redraw = Assert.IsType<AtomRendererCommandEvent>(Assert.Single(events.Raised));
			Assert.Equal(RendererCommandOptions.Draw, redraw.Options);
			// The update request returns the invalidated button and not the untouched one.
			var update = surface.GetAtomsToRender(true);
			Assert.Contains(update, r => r.AtomId == right.UniqueId);
			Assert.DoesNotContain(update, r => r.AtomId == left.UniqueId);

			// The hover command is forwarded as the latest raised event, naming the left button as
			// its only affected atom.
			surface.SendCommandAsync(new SetHoverAtomCommand(left.UniqueId, SelectionFrameStyle.Ghost));
			var hover = Assert.IsType<SetHoverAtomCommand>(((AtomRendererCommandEvent)events.Raised.Last()).Command);
			Assert.Equal(new[] { left.UniqueId }, hover.GetAffectedAtomsIds());
		}

		private static Color Fill(List<AtomRenderData> renderData, Atom atom)
		{
			// Takes the last non-null fill among the background shapes of a button's or a page's
			// render data; any other type fails the cast.
			var data = Assert.Single(renderData, r => r.AtomId == atom.UniqueId);
			var shapes = (data as ButtonRenderData)?.Background ?? ((PageRenderData)data).Background;
			return shapes.Select(b => (b as PathDrawShape)?.Fill ?? (b as RectDrawShape)?.Fill).Last(f => f != null).Color;
		}

		[Fact]
		public void SwitchingTheProjectThemeFromTheAppsListRedrawsThePageInTheNewThemesColours()
		{
			// Uses temporary folders and an app manager with its own theme list; the event builder
			// is swapped for a recorder and restored in finally.
			var folders = new AppManagerTests.Folders(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "themes-" + System.Guid.NewGuid().ToString("N")));
			var events = RubiconEventBuilder.Instance;
			RubiconEventBuilder.SetInstance(new RecordedEvents());
			try
			{
				var app = new AppMngr(new AppManagerUI(folders, null, null), folders, new UserSettingsProvider(new AppManagerTests.MemorySettingsService()),
					_ => { }, new AppManagerTests.Media(), null, global::PelteMex.Interfaces.ProductType.RubiconSW, new global::PelteMex.AppManager.IPerfEventHandler[0], false, true);
				var host = new SurfaceHost();
				var (window, page) = Board(app, host, host.MainDC, w => host.MainWindow = w);
				var button = new Button(window) { Name = "accent" };
				page.AddChild(button);
				button.BoundingBox = new Rectangle(10, 10, 100, 50);
				// The theme's "Colored Fill" button style in its first accent colour.
				button.SubClassId = new ThemeSubClassId(ThemeSubClassGroup.PropertyGroup, 1, 0);
				window.ChangePage(page, false);
				global::PelteMex.Rubicon.Input.InputManagerFactory.Instance().SetWindowLayout(800, 600, 0, 0);
				var surface = new ActivityDrawingSurfaceInterface(host);
				surface.OnMainWindowCreated();
				var first = surface.GetAtomsToRender(false);
				surface.RenderingComplete(0);
				// In the default theme, the first accent colour fills the button with 79,129,189.
				Assert.Equal(Color.FromArgb(79, 129, 189), Fill(first, button));

				ITheme primary = app.Themes.Values.Single(t => t is BmsPrimaryTheme);
				// Switching the project theme by its id makes the next update draw both button and
				// page in the primary theme's colours.
				page.OnProjectThemeChanged(primary.UniqueID);
				var update = surface.GetAtomsToRender(true);
				surface.RenderingComplete(0);

				Assert.Same(primary, button.Theme);
				Assert.Equal(Color.FromArgb(255, 0, 0), Fill(update, button));
				Assert.NotEqual(Fill(first, page).ToArgb(), Fill(update, page).ToArgb());
				// A left press at 50,30 lies inside the button's 10,10 to 110,60, and its next
				// render shows a different fill, 204,0,0.
				var at = new global::PelteMex.AtlasCore.Base.Input.MouseEventArgs(global::PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.Left, 1, 50, 30, 0);
				window.OnMouseDown(at);
				Assert.Equal(Color.FromArgb(204, 0, 0), Fill(surface.GetAtomsToRender(true), button));
			}
			finally
			{
				RubiconEventBuilder.SetInstance(events);
			}
		}

		private static RectangleF Round(RectangleF rect)
		{
			// Rounds position and size to whole numbers and widens back to RectangleF, so float
			// error from scaling and rotation does not break equality.
			return Rectangle.Round(rect);
		}
	}
}
