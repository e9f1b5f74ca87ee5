/*
 * Runs atoms end to end in a window with no screen. The stub classes stand in for the host window,
 * app manager, UI, theme, settings, highlighting, on-screen keyboard, drawing surface and
 * renderer. The tests drive grid layout, hit testing, button presses, binary and XML page loading,
 * two-switch scanning, popups, radio groups, page navigation in a project and a button's script.
 * The static constructor sets process-wide factories once, and NewWindow and GridPage build the
 * window and page of named buttons most tests start from. Tests that open a project write a
 * temporary .mpa file and delete it in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AppManager;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Themes;
using Xunit;
using Atom = PelteMex.Atom.Atom;

namespace Embedded.Tests.PelteMexAtoms
{
	/// <summary>The window the engine draws into, as a host without a screen gives it.</summary>
	internal class HeadlessHost : IMainWindowHost
	{
		/// <summary>
		/// Set after the MainWindow is made, because the window takes this host in its constructor.
		/// </summary>
		public MainWindow MainWindow { get; set; }
		/// <summary>
		/// Starts in Use mode, and no test here changes it.
		/// </summary>
		public ApplicationMode Mode { get; set; } = ApplicationMode.Use;
		/// <summary>
		/// Left at its default except in the scanning test, which sets Scanning before the page
		/// opens.
		/// </summary>
		public InputMethodType InputType { get; set; }
		public MainWindowDialogRetrievalMode DialogMode { get; set; }
		public bool IsPrint => false;
		public bool Capture { get; set; }
		public AtomCursor Cursor { get; set; } = AtomCursors.Default;
		/// <summary>
		/// Focus is always reported as taken; the invalidate, update and input-method calls below
		/// do nothing.
		/// </summary>
		public bool Focus() => true;
		public void Update() { }
		public Rectangle GetInvalidateRect() => Rectangle.Empty;
		public void Invalidate(Rectangle rect) { }
		/// <summary>
		/// Client and screen points are the same, so the tests' mouse positions are window
		/// coordinates.
		/// </summary>
		public Point PointToClient(Point p) => p;
		public Point PointToScreen(Point p) => p;
		public void ResetInputMethod() { }
		public void SuspendInputMethod() { }
		public void ResumeInputMethod(bool rebuild) { }
		public void ReloadInputMethod() { }
		public void OnPrePageEdit(Page page, string name) { }
		public void OnPostPageEdit(Page page, string name) { }
		public void OnChildTransformChanged(Atom child, AtomTransformType type) { }
		public void OnAtomTransFormTypeSizeChanged(IAtomDC atomDC) { }
		public void UpdateMousePosition(MouseEventArgs e) { }
		public void SetDialogReturn(DialogReturn dialogReturn) { }
		public void CompleteOpenEditInPlace(bool canEdit) { }
		public void CancelLastDragDrop() { }
		public void Dispose() { }
	}

	/// <summary>An app with no services: no themes, sound, scripts or prediction.</summary>
	internal class BareAppMngr : IAppMngr
	{
		public IAppManagerUI AppUI { get; } = new QuietAppUI();
		private ISettingsCache _settingsCache;
		/// <summary>
		/// Made on first use and kept; SettingsCache is given this app manager.
		/// </summary>
		public ISettingsCache SettingsCache => _settingsCache ??= new SettingsCache(this);
		/// <summary>
		/// Each of these services is null, as is every product type.
		/// </summary>
		public global::PelteMex.AtlasCore.NetStandard.Media.ISoundManager SoundManager => null;
		public global::PelteMex.AtlasCore.NetStandard.Media.IMediaServiceManager MediaServiceManager => null;
		public global::PelteMex.AseAtom.AseAtomEngine ScriptEngine => null;
		public Predictor Predictor => null;
		public global::PelteMex.Prediction.IPredictionService PredictionEngine => null;
		public IPerfEventMngr PerfEventMngr => null;
		public global::PelteMex.AtlasCore.NetStandard.LWData.TemplateCache TemplateCache => null;
		public ProductType HostProduct => default;
		public ProductType Product => default;
		/// <summary>
		/// Stays empty; GetTheme ignores the id and returns DefaultTheme.
		/// </summary>
		public Dictionary<Guid, global::PelteMex.Themes.ITheme> Themes { get; } = new Dictionary<Guid, global::PelteMex.Themes.ITheme>();
		public global::PelteMex.Themes.ITheme DefaultTheme { get; set; } = new BareTheme();
		public global::PelteMex.Themes.ITheme GetTheme(Guid themeID) => DefaultTheme;
		public T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog => default;
	}

	/// <summary>A user interface that asks nothing: no window to save into, no dialogs.</summary>
	internal class QuietAppUI : IAppManagerUI
	{
		public string[] AppStrings { get; } = new string[2];
		public List<IMainWindowHost> OpenWindows { get; } = new List<IMainWindowHost>();
		public IMainWindowHost CurrentWindow { get; set; }
		/// <summary>
		/// Save prompts answer No and page-name prompts Cancel, so nothing waits on a user.
		/// </summary>
		public QueryResult QuerySavePage(Page page, bool allowCancel) => QueryResult.No;
		public QueryResult QueryPageName(Page page, bool saveAs, SavePageData data) => QueryResult.Cancel;
		/// <summary>
		/// The async queries finish at once with null, as if nothing were picked.
		/// </summary>
		public System.Threading.Tasks.Task<QuerySymbolResult> QuerySymbol(string symbolText, global::ProjectSys.MpsMediaCacheManager cacheManager) => System.Threading.Tasks.Task.FromResult<QuerySymbolResult>(null);
		public System.Threading.Tasks.Task<string> QueryFile(FilePickerOperation dialogType, string prompt, string defaultPath, global::PelteMex.Core.FileExtInfo[] filters) => System.Threading.Tasks.Task.FromResult<string>(null);
		/// <summary>
		/// Any project file version is accepted.
		/// </summary>
		public bool CheckFileVersion(global::ProjectSys.MpsManager mpsProject) => true;
		public void PageAdded(Page page, int projectID) { }
		public void PageUpdated(Page page) { }
		public void PageUpdated(int pageId, bool reloadPage) { }
		public void OnEditStatusChanged(MainWindow mainWindow, bool bStatus) { }
		public T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog => default;
		public void ShowPageTabs(bool show) { }
		public void ShowRulers(bool show) { }
		public void OnUnitTypeChanged(UnitType newUnitType) { }
		public void DragDrop(bool isPending) { }
		public void OnModeChanged(IMainWindowHost appWindow, ApplicationMode oldMode, ApplicationMode newMode) { }
		public void OnUndoChanged(IMainWindowHost appWindow) { }
		/// <summary>
		/// Handlers are accepted and dropped, so this event is never raised.
		/// </summary>
		public event Action OnPageUpdated { add { } remove { } }
		public void TryExitRun() { }
		public void ExitApp(bool alwaysExit) { }
	}

	/// <summary>A theme with one plain subclass for every class: client areas are the whole atom.</summary>
	internal class BareTheme : ITheme, IClassCollection, IThemeClass, IThemeSubClass
	{
		public Guid UniqueID { get; } = Guid.NewGuid();
		/// <summary>
		/// The theme is its own class collection, class and subclass: Classes, the indexer and
		/// GetSubClass all return this same object.
		/// </summary>
		public IClassCollection Classes => this;
		public ThemeIndexCollection<ThemeColor> Colors { get; } = new ThemeIndexCollection<ThemeColor>(new List<ThemeColor>());
		public TextFormatting DefaultTextFormatting => null;
		public string ColorName(ThemeColorRef clrRef) => null;
		/// <summary>
		/// Reports one class and enumerates only itself.
		/// </summary>
		public int Count => 1;
		public IThemeClass this[ThemeClassType themeClass] => this;
		public System.Collections.IEnumerator GetEnumerator() { yield return this; }
		public ThemeIndexCollection<IThemePart> Parts { get; } = new ThemeIndexCollection<IThemePart>(new List<IThemePart>());
		public IThemeSubClass GetSubClass(ThemeSubClassId id) => this;
		public string Name => "plain";
		public void AttachProp(ThemeProp prop) { }
		/// <summary>
		/// Parts measure 0 and GetRect returns the rectangle it is given unchanged.
		/// </summary>
		public int GetPartDimension(int partIdx, ThemePartDimension dim) => 0;
		public Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props) => rect;
		public TextFormatting GetTextFormatting(ThemeProp props) => null;
	}

	/// <summary>Settings kept in memory, as the host's store keeps them.</summary>
	internal class MemorySettings : global::PelteMex.LWData.IUserSettingsProvider
	{
		public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
		/// <summary>
		/// An unknown name gives false with a null value.
		/// </summary>
		public bool TryGetSetting(string name, out string value) => Values.TryGetValue(name, out value);
		/// <summary>
		/// Overwrites any earlier value; nothing is sent on SettingChanged.
		/// </summary>
		public void SetSetting(string name, string value) => Values[name] = value;
		public global::PelteMex.LWData.WeakMessageSource<global::PelteMex.LWData.UserSettingsChangedMessage> SettingChanged { get; }
			= new global::PelteMex.LWData.WeakMessageSource<global::PelteMex.LWData.UserSettingsChangedMessage>();
	}

	/// <summary>Records which atoms the input method highlights, as the host's screen would show them.</summary>
	internal class HighlightLog : IScreenModelHelper
	{
		public readonly List<string> On = new List<string>();
		public bool HighlightScreenModelItem(IScreenModelItem item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
		{
			// Only highlights turned on are logged, in order, by the target atom's name (null when
			// there is no target), so the list is the order the scan moved in.
			if (highlightOn) On.Add(item.TargetAtom?.Name);
			return true;
		}
		/// <summary>
		/// The other highlight calls report success without recording anything.
		/// </summary>
		public bool HighlightArbitraryScreenArea(Rectangle area, Color highlightColor, bool removePrevious) => true;
		public bool HighlightArbitraryScreenArea(Rectangle[] areas, Color highlightColor, bool removePrevious) => true;
		public bool HighlightAtom(Atom item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed) => true;
		public bool ShowPendingSelection(IScreenModelItem item, ushort percentage, Color highlightColor) => true;
	}

	/// <summary>
	/// Put in as the on-screen keyboard so showing and hiding it does nothing.
	/// </summary>
	internal class NoKeyboard : global::PelteMex.Rubicon.Input.IOnScreenKeyboardController
	{
		public void ShowKeyboard(KeyboardIntent intent) { }
		public void HideKeyboard() { }
	}

	/// <summary>
	/// A drawing context with no surface: it keeps no state and reports success for every
	/// client-space change.
	/// </summary>
	internal class HeadlessDC : IAtomDC
	{
		public bool IsPrintDc => false;
		public AtomDcState GetState() => new AtomDcState();
		public void SetState(AtomDcState state) { }
		public void ResetClipping() { }
		public bool SetClientSpace(AtomMatrix transform, Size size) => true;
		public bool SetClientSpace(AtomMatrix transform, Rectangle clipRect) => true;
		public void Resize(Size size) { }
		public void Dispose() { }
	}

	/// <summary>Draws nothing; atoms need a renderer registered before they are made.</summary>
	internal class NoDrawRenderer : IAtomRenderer<Atom>
	{
		/// <summary>
		/// The atom argument is accepted and not kept.
		/// </summary>
		public NoDrawRenderer(Atom atom) { }
		public Atom.DrawResult Draw() => Atom.DrawResult.Nothing;
		public Atom.DrawResult Draw(IAtomDC dc, ref AtomMatrix screenMatrix) => Atom.DrawResult.Nothing;
		public void InvalidateCache() { }
		public bool ShowCaret(Atom atom) => false;
		public bool HideCaret(Atom atom) => false;
		/// <summary>
		/// Null gives no custom answer for containment or screen intersection.
		/// </summary>
		public bool? CustomContainsLocalPoint(Point point) => null;
		public bool? CustomIntersectsWithScreenRect(Rectangle rect) => null;
	}

	/// <summary>The jobs set the engine's shared settings, so they run on their own, after the other tests.</summary>
	[CollectionDefinition("AtomModelJobs", DisableParallelization = true)]
	public class AtomModelJobsCollection { }

	[Collection("AtomModelJobs")]
	public class AtomModelJobTests
	{
		/// <summary>
		/// Runs once before this class's first test. The renderer is registered only if no renderer
		/// is registered yet for Atom. The keyboard and the mouse getters are replaced each time,
		/// reporting the pointer at the origin with no buttons down.
		/// </summary>
		static AtomModelJobTests()
		{
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(Atom)))
				AtomRendererFactory.Register<Atom, NoDrawRenderer>();
			global::PelteMex.Rubicon.Input.OnScreenKeyboardFactory.Instance = new NoKeyboard();
			global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMousePositionGetter(() => Point.Empty);
			global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMouseButtonsGetter(() => MouseButtons.None);
		}

		/// <summary>
		/// Builds a window with no project context, links host and window both ways, and gives it
		/// the 800 by 600 bounds the page layouts divide.
		/// </summary>
		private static MainWindow NewWindow(out HeadlessHost host)
		{
			host = new HeadlessHost();
			var window = new MainWindow(new BareAppMngr(), null, host, new HeadlessDC());
			host.MainWindow = window;
			window.BoundingBox = new Rectangle(0, 0, 800, 600);
			return window;
		}

		/// <summary>
		/// Makes a columns by rows grid of buttons named b plus row then column, so b12 is row 1,
		/// column 2, with the text cell plus the same digits. The page is not opened; callers use
		/// ChangePage or PageOpen when it must be shown.
		/// </summary>
		private static Page GridPage(MainWindow window, int columns, int rows)
		{
			var page = new Page(window) { Name = "board" };
			page.BoundingBox = new Rectangle(0, 0, 800, 600);
			page.LayoutType = AtomLayoutType.Grid;
			page.GridColumns = columns;
			page.GridRows = rows;
			for (int row = 0; row < rows; row++)
				for (int col = 0; col < columns; col++)
				{
					var button = new Button(window) { Name = "b" + row + col, Text = "cell " + row + col };
					button.GridLocation = new Point(col, row);
					page.AddChild(button);
				}
			return page;
		}

		[Fact]
		public void GridPageGivesEachButtonItsCell()
		{
			MainWindow window = NewWindow(out _);
			Page page = GridPage(window, 4, 3);

			var b21 = (Button)page.ChildFind("b21", typeof(Button), false, true);
			// 800 by 600 over 4 columns and 3 rows gives 200 by 200 cells; b21 is column 1, row 2,
			// so it starts at 200, 400.
			Assert.Equal(new Rectangle(200, 400, 200, 200), b21.BoundingBox);
			Assert.All(page.Children, c => Assert.Equal(new Size(200, 200), c.Size));
		}

		[Fact]
		public void AHitOnTheOpenPageFindsTheButtonUnderThePoint()
		{
			MainWindow window = NewWindow(out _);
			Page page = GridPage(window, 4, 3);
			// The page must be current for the window's HitTest to reach its buttons.
			window.ChangePage(page, false);

			// 450, 250 falls in column 450 / 200 = 2 and row 250 / 200 = 1, hence b12.
			Atom hit = window.HitTest(new Point(450, 250), Capability.Selectable, HitTestContext.Unspecified);
			Assert.Equal("b12", hit.Name);
		}

		[Fact]
		public void PressingAButtonRaisesItsSelect()
		{
			MainWindow window = NewWindow(out _);
			Page page = GridPage(window, 2, 1);
			window.ChangePage(page, false);
			var pressed = new List<string>();
			foreach (Button b in page.Children.OfType<Button>())
				b.OnButtonSelect += (s, e) => pressed.Add(((Button)s).Name);

			// Two columns over 800 make 400-wide cells, so x 600 is column 1 of the single row:
			// b01. Down then up at the same point makes one press.
			var at = new MouseEventArgs(MouseButtons.Left, 1, 600, 300, 0);
			window.OnMouseDown(at);
			window.OnMouseUp(at);

			Assert.Equal(new[] { "b01" }, pressed);
		}

		[Fact]
		public void APageSavedAndLoadedBackKeepsItsButtonsAndLayout()
		{
			MainWindow window = NewWindow(out _);
			Page page = GridPage(window, 3, 2);
			var stream = new MemoryStream();
			// The stream is rewound so LoadDynamic reads from the start.
			Assert.True(page.SaveDynamic(stream));
			stream.Position = 0;

			var loaded = (Page)Atom.LoadDynamic(window, stream);

			Assert.Equal(AtomLayoutType.Grid, loaded.LayoutType);
			Assert.Equal(6, loaded.Children.Count);
			var b12 = (Button)loaded.ChildFind("b12", typeof(Button), false, true);
			Assert.Equal("cell 12", b12.Text);
			// Three columns over 800 and two rows over 600 give cells about 266.67 by 300; column
			// 2 starts at 533.33 and runs to 800, so b12 is 533 wide 267, row 1 from 300.
			Assert.Equal(new Rectangle(533, 300, 267, 300), b12.BoundingBox);
		}

		[Fact]
		public void TwoSwitchScanningStepsThroughTheButtonsAndSelectsTheHighlightedOne()
		{
			var settings = new MemorySettings();
			// The scanning input reads these: two switches, stepped in a linear pattern.
			settings.Values["ScanType"] = "TwoSwitch";
			settings.Values["ScanningPattern"] = "Linear";
			global::PelteMex.LWData.LWDataManager.Settings = new global::PelteMex.LWData.UserSettings(settings);
			var log = new HighlightLog();
			// The log takes the screen helper's place, so each highlight turned on appears as a
			// name in log.On.
			ScreenModelHelperFactory.RegisterHelper(log);
			MainWindow window = NewWindow(out HeadlessHost host);
			// The host reports scanning as its input type before the page opens.
			host.InputType = InputMethodType.Scanning;
			Page page = GridPage(window, 3, 1);
			window.ChangePage(page, false);
			var pressed = new List<string>();
			foreach (Button b in page.Children.OfType<Button>())
				b.OnButtonSelect += (sender, e) => pressed.Add(((Button)sender).Name);

			InputMethod scanning = InputMethod.Factory(InputMethodType.Scanning, window, window);
			scanning.Reset();
			// Each press of the first switch moves the highlight one step: b00, b01, b02, then
			// round to b00 on the three-button row; the second switch then selects the highlighted
			// button.
			for (int i = 0; i < 4; i++)
			{
				scanning.OnSysButtonDown(SysButton.ScanSelect1);
				scanning.OnSysButtonUp(SysButton.ScanSelect1);
			}
			scanning.OnSysButtonDown(SysButton.ScanSelect2);
			scanning.OnSysButtonUp(SysButton.ScanSelect2);

			Assert.Equal(new[] { "b00", "b01", "b02", "b00" }, log.On.ToArray());
			Assert.Equal(new[] { "b00" }, pressed);
		}

		[Fact]
		public void APopupCoversThePageUntilItIsRemoved()
		{
			MainWindow window = NewWindow(out _);
			Page page = GridPage(window, 2, 1);
			window.ChangePage(page, false);
			Page popup = GridPage(window, 1, 1);
			popup.Name = "popup";
			popup.BoundingBox = new Rectangle(100, 100, 300, 200);

			// The popup has one button, also named b00, so the hit at 150, 150 is told apart by
			// its page name; the popup's 100, 100, 300 by 200 bounds cover that point.
			Assert.True(popup.ShowPopup(false, Color.Empty, Point.Empty, HorizontalJust.Left, VerticalJust.Top));
			Assert.Equal("popup", window.HitTest(new Point(150, 150), Capability.Selectable, HitTestContext.Unspecified).PageOf().Name);

			Assert.True(window.PopupRemove(popup));
			// Once the popup is gone, the same point hits the page's own b00 in the first 400-wide
			// column.
			Assert.Equal("b00", window.HitTest(new Point(150, 150), Capability.Selectable, HitTestContext.Unspecified).Name);
		}

		[Fact]
		public void APageWrittenAsXmlLoadsItsAtomsByClassName()
		{
			MainWindow window = NewWindow(out _);
			// Each atomwrapper names the class to build; the label sits inside the page's atomOpen
			// element.
			const string xml =
				"<atomwrapper class=\"PelteMex.Atom.Page\" key=\"page\"><page name=\"home\">" +
				"<atomOpen name=\"home\"><layoutType value=\"Fill\" />" +
				"<atom name=\"home\"><boundingBox X=\"0\" Y=\"0\" Width=\"400\" Height=\"300\" /></atom>" +
				"<atomwrapper class=\"PelteMex.Atom.Label\" key=\"label\"><label name=\"title\"><text value=\"Hello\" />" +
				"<atomClosed name=\"title\"><atom name=\"title\"><boundingBox X=\"5\" Y=\"5\" Width=\"50\" Height=\"20\" /></atom></atomClosed>" +
				"</label></atomwrapper></atomOpen></page></atomwrapper>";

			var page = (Page)Atom.LoadDynamic(window, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));

			var title = (Label)page.ChildFind("title", typeof(Label), false, true);
			Assert.Equal("Hello", title.Text);
			// Under the page's Fill layout the label takes the page's whole 400 by 300, not the 5,
			// 5, 50 by 20 box saved for it.
			Assert.Equal(new Rectangle(0, 0, 400, 300), title.BoundingBox);
		}

		[Fact]
		public void AButtonOutsideTheGridIsHiddenAndHitsNothing()
		{
			MainWindow window = NewWindow(out _);
			Page page = GridPage(window, 2, 1);
			// Column 2 lies beyond a two-column grid.
			var outside = new Button(window) { Name = "outside", GridLocation = new Point(2, 0) };
			page.AddChild(outside);
			window.ChangePage(page, false);

			Assert.False(outside.Visible);
			// With two 400-wide columns, x 700 is in b01.
			Assert.Equal("b01", window.HitTest(new Point(700, 300), Capability.Selectable, HitTestContext.Unspecified).Name);
			// Three columns make cells about 266.67 wide, so column 2 starts near 533 and 700, 300
			// now hits the outside button.
			page.GridColumns = 3;
			Assert.True(outside.Visible);
			Assert.Equal("outside", window.HitTest(new Point(700, 300), Capability.Selectable, HitTestContext.Unspecified).Name);
		}

		[Fact]
		public void CheckingARadioButtonUnchecksItsSiblingsButNotCheckBoxes()
		{
			MainWindow window = NewWindow(out _);
			var page = new Page(window);
			// a and b are radio buttons on the same page; box is a plain checkbox. Checking b
			// after a is expected to uncheck a but leave box checked.
			var a = new Checkbox(window) { CheckboxType = CheckboxType.Radio };
			var b = new Checkbox(window) { CheckboxType = CheckboxType.Radio };
			var box = new Checkbox(window);
			page.AddChild(a);
			page.AddChild(b);
			page.AddChild(box);

			a.Checked = true;
			box.Checked = true;
			b.Checked = true;

			Assert.False(a.IsChecked);
			Assert.True(b.IsChecked);
			Assert.True(box.IsChecked);
		}

		[Fact]
		public void TheWindowOpensAProjectPageThenTheNextAndPopsOneUp()
		{
			// A unique temporary path, deleted in finally even when an assertion fails.
			string path = Path.Combine(Path.GetTempPath(), "atoms-" + Guid.NewGuid().ToString("N") + ".mpa");
			try
			{
				var manager = ProjectSys.MpsManager.CreateProjecManager(new ProjectSys.NewProjectData { DestFilename = path, Type = ProjectSys.ProjectFileType.Activity });
				var first = (ProjectSys.MpsPage)manager.RootProject.Add(new ProjectSys.MpsPage("first"));
				var second = (ProjectSys.MpsPage)manager.RootProject.Add(new ProjectSys.MpsPage("second"));
				var help = (ProjectSys.MpsPage)manager.RootProject.Add(new ProjectSys.MpsPage("help"));
				var host = new HeadlessHost();
				// Unlike NewWindow, this window gets a project context, so it can open pages saved
				// in the project by record id.
				var context = new ProjectSys.MpsContext(manager, new global::PelteMex.AseAtom.AseAtomEngine(null), null);
				var window = new MainWindow(new BareAppMngr(), context, host, new HeadlessDC());
				host.MainWindow = window;
				window.BoundingBox = new Rectangle(0, 0, 800, 600);
				// Each record gets its own 2 by 2 grid page, saved into the project before any
				// page is opened.
				foreach (var record in new[] { first, second, help })
				{
					Page made = GridPage(window, 2, 2);
					Assert.True(record.SavePage(made));
				}

				Assert.NotNull(window.PageOpen(first.RecordID));
				Assert.Equal(first.RecordID, window.CurrentPage.PageId);
				// A script running on the page tells the context which page it runs on.
				context.SetCurrentPage(window.CurrentPage.PageRecord);
				// NextPage moves from first to second, the order the records were added.
				Assert.True(window.HasNextPage());
				window.NextPage();
				Assert.Equal(second.RecordID, window.CurrentPage.PageId);
				// The second page loads back with its four buttons.
				Assert.Equal(4, window.CurrentPage.Children.Count);

				// help opens as a popup and becomes the top page; after it is removed, second is
				// on top again.
				Page popup = window.PopupOpen(help.RecordID, Point.Empty, HorizontalJust.Left, VerticalJust.Top, false, Color.Empty);
				Assert.NotNull(popup);
				Assert.Equal(help.RecordID, window.TopPage.PageId);
				Assert.True(window.PopupRemove(popup));
				Assert.Equal(second.RecordID, window.TopPage.PageId);
				// The manager is closed before the file is deleted.
				manager.Close();
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void PressingAButtonRunsItsSelectedScript()
		{
			string path = Path.Combine(Path.GetTempPath(), "atoms-" + Guid.NewGuid().ToString("N") + ".mpa");
			try
			{
				var manager = ProjectSys.MpsManager.CreateProjecManager(new ProjectSys.NewProjectData { DestFilename = path, Type = ProjectSys.ProjectFileType.Activity });
				var root = manager.RootProject;
				// score starts at 5 and is flagged to be saved to the user.
				Assert.True(root.VariableStore.AddVariable(new ProjectSys.MpsVariable("score", new global::PelteMex.AseCore.Ast.AseSingleVar(5), ProjectSys.MpsVarFlags.SaveToUser)));
				var record = (ProjectSys.MpsPage)root.Add(new ProjectSys.MpsPage("board"));
				var host = new HeadlessHost();
				var context = new ProjectSys.MpsContext(manager, new global::PelteMex.AseAtom.AseAtomEngine(null), null);
				var window = new MainWindow(new BareAppMngr(), context, host, new HeadlessDC());
				host.MainWindow = window;
				window.BoundingBox = new Rectangle(0, 0, 800, 600);
				// The script added to b01 just below runs when that button is selected and is
				// saved with the page.
				Page made = GridPage(window, 2, 1);
				((Button)made.ChildFind("b01", typeof(Button), false, true)).Events.Add(new ScriptEvent(ScriptEventType.Selected, "score = score + 4"));
				Assert.True(record.SavePage(made));
				window.PageOpen(record.RecordID);

				// 600, 300 falls in b01, the right half of the two-column row.
				var at = new MouseEventArgs(MouseButtons.Left, 1, 600, 300, 0);
				window.OnMouseDown(at);
				window.OnMouseUp(at);
				// The script goes on over calls to Update; this calls it up to ten times and stops
				// once it reports Done, so a script that never finishes cannot hang the test.
				for (int i = 0; i < 10 && context.Update() != global::PelteMex.AseCore.Engine.AseUpdateResult.Done; i++) { }

				// 5 + 4 = 9 shows the script ran exactly once.
				Assert.Equal(9, Convert.ToInt32(root.VariableStore.GetVariable("score").Var.Value));
				manager.Close();
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
