/*
 * TextTheme answers every class, subclass and text lookup with the same formatting, and
 * TextAppMngr wraps BareAppMngr with that theme and a settable sound manager. Together they let a
 * MainWindow lay out text without a real theme. The tests build a headless main window holding one
 * 300x200 message window and read results back as plain text or as markup. They cover editing,
 * undo and redo, selection, caret movement, markup round trips, saving and loading, spell mode,
 * hosted keyboard output and file loading. Tests that replace the global user settings restore the
 * previous value in a finally block.
 */
using System.Drawing;
using System.IO;
using Common.Base.DataTypes;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Text;
using Xunit;
using Atom = PelteMex.Atom.Atom;

namespace Embedded.Tests.PelteMexAtoms
{
	/// <summary>A plain theme whose text is 12 pt black Arial.</summary>
	internal class TextTheme : global::PelteMex.Themes.ITheme, global::PelteMex.Themes.IClassCollection, global::PelteMex.Themes.IThemeClass, global::PelteMex.Themes.IThemeSubClass
	{
		/// <summary>
		/// A new TextFormatting is built on every access, so callers never share an instance.
		/// </summary>
		private static TextFormatting Format => new TextFormatting(new FontDescr("Arial", 12, AtomFontStyle.Regular), Color.Black, Color.Transparent);
		public System.Guid UniqueID { get; } = System.Guid.NewGuid();
		/// <summary>
		/// The theme is its own class collection, class and subclass: the indexer and GetSubClass
		/// return this, and the enumerator yields only this.
		/// </summary>
		public global::PelteMex.Themes.IClassCollection Classes => this;
		public global::PelteMex.Themes.ThemeIndexCollection<global::PelteMex.Themes.ThemeColor> Colors { get; } = new global::PelteMex.Themes.ThemeIndexCollection<global::PelteMex.Themes.ThemeColor>(new System.Collections.Generic.List<global::PelteMex.Themes.ThemeColor>());
		public TextFormatting DefaultTextFormatting => Format;
		/// <summary>
		/// There are no named colors, and the Colors and Parts collections are empty.
		/// </summary>
		public string ColorName(global::PelteMex.Themes.ThemeColorRef clrRef) => null;
		public int Count => 1;
		public global::PelteMex.Themes.IThemeClass this[global::PelteMex.Themes.ThemeClassType themeClass] => this;
		public System.Collections.IEnumerator GetEnumerator() { yield return this; }
		public global::PelteMex.Themes.ThemeIndexCollection<global::PelteMex.Themes.IThemePart> Parts { get; } = new global::PelteMex.Themes.ThemeIndexCollection<global::PelteMex.Themes.IThemePart>(new System.Collections.Generic.List<global::PelteMex.Themes.IThemePart>());
		public global::PelteMex.Themes.IThemeSubClass GetSubClass(global::PelteMex.Themes.ThemeSubClassId id) => this;
		public string Name => "text";
		public void AttachProp(global::PelteMex.Themes.ThemeProp prop) { }
		public int GetPartDimension(int partIdx, global::PelteMex.Themes.ThemePartDimension dim) => 0;
		/// <summary>
		/// Rectangles come back unchanged and part dimensions are zero, so theming adds no insets
		/// to the layout.
		/// </summary>
		public Rectangle GetRect(global::PelteMex.Themes.ThemeRect rectType, Rectangle rect, global::PelteMex.Themes.ThemeProp props) => rect;
		public TextFormatting GetTextFormatting(global::PelteMex.Themes.ThemeProp props) => Format;
	}

	internal class TextAppMngr : global::PelteMex.AppManager.IAppMngr
	{
		/// <summary>
		/// Only AppUI and SettingsCache are passed through to BareAppMngr; most of the other
		/// services are null or default.
		/// </summary>
		private readonly BareAppMngr _bare = new BareAppMngr();
		public global::PelteMex.AppManager.IAppManagerUI AppUI => _bare.AppUI;
		public global::PelteMex.AppManager.ISettingsCache SettingsCache => _bare.SettingsCache;
		/// <summary>
		/// Settable so BoardImportTests can plug in a working sound queue.
		/// </summary>
		public global::PelteMex.AtlasCore.NetStandard.Media.ISoundManager SoundManager { get; set; }
		public global::PelteMex.AtlasCore.NetStandard.Media.IMediaServiceManager MediaServiceManager => null;
		public global::PelteMex.AseAtom.AseAtomEngine ScriptEngine => null;
		public Predictor Predictor => null;
		public global::PelteMex.Prediction.IPredictionService PredictionEngine => null;
		public global::PelteMex.AppManager.IPerfEventMngr PerfEventMngr => null;
		public global::PelteMex.AtlasCore.NetStandard.LWData.TemplateCache TemplateCache => null;
		public global::PelteMex.Interfaces.ProductType HostProduct => default;
		public global::PelteMex.Interfaces.ProductType Product => default;
		public System.Collections.Generic.Dictionary<System.Guid, global::PelteMex.Themes.ITheme> Themes { get; } = new System.Collections.Generic.Dictionary<System.Guid, global::PelteMex.Themes.ITheme>();
		public global::PelteMex.Themes.ITheme DefaultTheme { get; } = new TextTheme();
		/// <summary>
		/// The theme id is ignored, and every lookup gets the single text theme.
		/// </summary>
		public global::PelteMex.Themes.ITheme GetTheme(System.Guid themeID) => DefaultTheme;
		public T GetSystemDialog<T>(MainWindow mainWindow) where T : global::PelteMex.Interfaces.IAtomSystemDialog => default;
	}

	/// <summary>
	/// The message window's text jobs, run as the engine runs them: in a main window with no
	/// screen, text measured by a host that gives each character a fixed advance.
	/// </summary>
	[Collection("AtomModelJobs")]
	public class MessageWindowTextTests
	{
		/// <summary>
		/// Registers the keyboard factory and the text measurement unconditionally, unlike the
		/// guarded steps in BoardImportTests. The shared collection keeps the two classes from
		/// running at the same time.
		/// </summary>
		static MessageWindowTextTests()
		{
			if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(Atom)))
				AtomRendererFactory.Register<Atom, NoDrawRenderer>();
			global::PelteMex.Rubicon.Input.OnScreenKeyboardFactory.Instance = new NoKeyboard();
			TextRendering.Register(new global::Embedded.Tests.PelteMexText.FixedAdvanceMeasurement());
		}

		public MessageWindowTextTests()
		{
			// Settings are created only when none exist, which keeps a value another test
			// installed.
			if (global::PelteMex.LWData.LWDataManager.Settings == null)
				global::PelteMex.LWData.LWDataManager.Settings = new global::PelteMex.LWData.UserSettings(new MemorySettings());
		}

		private static MessageWindow NewMessageWindow()
		{
			var host = new HeadlessHost();
			// The main window gets no project context, since these tests only touch text.
			var window = new MainWindow(new TextAppMngr(), null, host, new HeadlessDC());
			host.MainWindow = window;
			window.BoundingBox = new Rectangle(0, 0, 800, 600);
			var msg = new MessageWindow(window);
			msg.BoundingBox = new Rectangle(0, 0, 300, 200);
			// The caret test relies on text wrapping inside this 300-pixel width.
			msg.ResizeContent(true);
			return msg;
		}

		private static string Plain(MessageWindow msg) => msg.GetText(GetTextType.Plain, false, false, false);

		[Fact]
		public void ASavedMessageWindowLoadsBackWhereItStood()
		{
			MessageWindow msg = NewMessageWindow();
			// The bounds are changed after construction so the loaded copy has to take them from
			// the saved XML.
			msg.BoundingBox = new Rectangle(20, 30, 360, 60);
			var xml = new System.Text.StringBuilder();
			// Leaving out the XML declaration lets the fragment be embedded inside the wrapper
			// element below.
			using (var writer = System.Xml.XmlWriter.Create(xml, new System.Xml.XmlWriterSettings { OmitXmlDeclaration = true }))
				msg.Save(writer);

			// LoadDynamic builds the atom from the wrapper's class and key attributes and the
			// saved content.
			Atom loaded = Atom.LoadDynamic(msg.MainWindow, new System.Xml.XPath.XPathDocument(new StringReader(
				$"<atomwrapper class=\"PelteMex.Atom.MessageWindow\" key=\"messageWindow\">{xml}</atomwrapper>")));

			Assert.Equal(new Rectangle(20, 30, 360, 60), loaded.BoundingBox);
		}

		[Fact]
		public void TheFocusedMessageWindowChecksSpellingWhenTheUserAsks()
		{
			var settings = new MemorySettings();
			// With this setting on, focusing the window must switch it to show-and-suggest
			// spelling.
			settings.Values["MsgWndCheckSpelling"] = "true";
			var before = global::PelteMex.LWData.LWDataManager.Settings;
			global::PelteMex.LWData.LWDataManager.Settings = new global::PelteMex.LWData.UserSettings(settings);
			try
			{
				MessageWindow msg = NewMessageWindow();
				msg.MainWindow.Focus = msg;
				Assert.Equal(MessageWindowSpellMode.ShowAndSuggest, msg.SpellMode);
			}
			finally
			{
				global::PelteMex.LWData.LWDataManager.Settings = before;
			}
		}

		[Fact]
		public void TypingIsUndoneAndRedone()
		{
			MessageWindow msg = NewMessageWindow();

			// Two separate inserts mean Undo removes only the second, leaving "Hello ".
			msg.InsertText("Hello ");
			msg.InsertText("world");
			Assert.Equal("Hello world", Plain(msg));

			msg.Undo();
			Assert.Equal("Hello ", Plain(msg));
			msg.Redo();
			Assert.Equal("Hello world", Plain(msg));
		}

		[Fact]
		public void SelectionIsDeletedAndTheDeleteUndone()
		{
			MessageWindow msg = NewMessageWindow();
			// "{:p}" starts a new paragraph, giving the paragraphs "one two" and "three".
			msg.InsertText("one two{:p}three");
			TextContent content = msg.TextContent;
			TextPosition start, end;
			content.Find("two", true, null, null, out start, out end);

			// The selection runs from the start of "two" to the start of the second paragraph,
			// taking the word and the break. What remains is "one " + "three" = "one three".
			msg.SetSelection(start, content.Paragraphs[1].StartPositionOf());
			msg.DeleteSelection();

			Assert.Equal("one three", Plain(msg));
			msg.Undo();
			// Plain text joins paragraphs with a newline.
			Assert.Equal("one two\nthree", Plain(msg));
		}

		[Fact]
		public void CaretMovesByWordAndLineAndGivesTheWordUnderIt()
		{
			MessageWindow msg = NewMessageWindow();
			// The words do not fit on one line of the window, so the last ones wrap onto a second.
			msg.InsertText("alpha beta gamma delta epsilon zeta eta theta iota kappa");

			// After the insert the caret is at the end, so the first WordBack lands on the last
			// word.
			msg.MoveCursor(CursorMove.WordBack);
			Assert.Equal("kappa", msg.GetCurrentWord());
			msg.MoveCursor(CursorMove.WordBack);
			Assert.Equal("iota", msg.GetCurrentWord());
			// Home moves to the start of the caret's line, which is the second, wrapped line.
			msg.MoveCursor(CursorMove.Home);
			Assert.Equal(1, msg.CurrentPosition.LineIdx);
			Assert.Equal(0, msg.CurrentPosition.ChunkIdx + msg.CurrentPosition.InChunkIdx);
			msg.MoveCursor(CursorMove.Up);
			Assert.Equal(0, msg.CurrentPosition.LineIdx);
		}

		[Fact]
		public void FormatOfASelectionComesBackInTheMarkup()
		{
			MessageWindow msg = NewMessageWindow();
			msg.InsertText("plain bold");
			TextContent content = msg.TextContent;
			TextPosition start, end;
			content.Find("bold", true, null, null, out start, out end);

			// The selection runs from the start of "bold" to the end of the text.
			msg.SetSelection(start, content.EndPositionOf());
			msg.SetSelectionStyle(AtomFontStyle.Bold);
			string markup = msg.GetText(GetTextType.DocumentMarkup, true, true, true);

			MessageWindow loaded = NewMessageWindow();
			loaded.InsertText(markup);
			// Inserting markup into a new window and asking for markup again must give the same
			// string.
			Assert.Equal(markup, loaded.GetText(GetTextType.DocumentMarkup, true, true, true));
			loaded.TextContent.Find("bold", true, null, null, out start, out end);
			// The mask tests only the bold bit, so other style bits do not affect the check.
			Assert.Equal(AtomFontStyle.Bold, loaded.TextContent.TextFormatAt(start).FontDescr.Style & AtomFontStyle.Bold);
		}

		// A keyboard page hosted in a form: OK hands back what was typed on it, one line per paragraph.
		[Fact]
		public void AHostedKeyboardClosedWithOkGivesTheTypedText()
		{
			var before = global::PelteMex.LWData.LWDataManager.Settings;
			// Fresh, empty settings are installed so the keyboard manager sees only default
			// values.
			global::PelteMex.LWData.LWDataManager.Settings = new global::PelteMex.LWData.UserSettings(new MemorySettings());
			try
			{
				MessageWindow msg = NewMessageWindow();
				var page = new Page(msg.MainWindow);
				page.AddChild(msg);
				var keyboard = new SystemKeyboardManager(msg.MainWindow);
				// The form is registered with a prompt and starting text "one", and the message
				// window's page is the hosted content.
				keyboard.RegisterAtomHostForm(new HeadlessHost(), page, "Name?", "one", false);

				// The text is appended after the starting "one", giving three paragraphs: "one
				// two", "three" and "four".
				msg.InsertText(" two{:p}three{:p}four");
				keyboard.OKAndCloseSystemKeyboard(null, true);

				Assert.Equal("one two\nthree\nfour", keyboard.GetAtomHostFormOutput(out bool addCr));
				Assert.True(addCr);
			}
			finally
			{
				global::PelteMex.LWData.LWDataManager.Settings = before;
			}
		}

		[Fact]
		public void TextFileLoadsIntoTheWindow()
		{
			// A unique name in the temp folder; the file is deleted in the finally block even if
			// an assert fails.
			string path = Path.Combine(Path.GetTempPath(), "msgwnd-" + System.Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(path, "first line\nsecond line");
			try
			{
				MessageWindow msg = NewMessageWindow();

				Assert.True(msg.LoadFile(path));

				Assert.Equal("first line\nsecond line", Plain(msg));
				// The single newline in the file splits it into two paragraphs.
				Assert.Equal(2, msg.TextContent.Paragraphs.Count);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
