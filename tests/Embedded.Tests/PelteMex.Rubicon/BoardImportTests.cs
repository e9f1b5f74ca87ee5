/*
 * Builds small board packages in memory, zips them into a temporary folder and runs them through
 * AtlasPort.ConvertActivity into a new activity project. The tests then check the pages, button
 * texts, Selected scripts, progress reports and warning keys that come out. Run opens the
 * converted home page in a headless main window whose engine records its messages, so a test can
 * press buttons and pump the context until each script finishes. The static constructor makes the
 * shared registrations once per class, and InFolder gives every test its own folder and deletes it
 * afterwards. Convert blocks on the completion callback for up to 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using PelteMex.Rubicon.Rubicon;
using PelteMex.TitanConverter;
using Embedded.Tests.PelteMexAtoms;
using PelteMex.Atom;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconBoards
{
	/// <summary>
	/// Tests in the same xUnit collection never run in parallel. MessageWindowTextTests joins this
	/// collection too, and both classes set the same static registrations.
	/// </summary>
	[Collection("AtomModelJobs")]
	public class BoardImportTests
	{
		/// <summary>
		/// Runs once before the first test. The renderer, settings and text-rendering steps are
		/// guarded by checks, so a registration already made by another class is kept. The
		/// thumbnail generator is registered unconditionally.
		/// </summary>
		static BoardImportTests()
		{
			if (!global::PelteMex.Atom.Render.AtomRendererFactory.IsAtomTypeRegistered(typeof(global::PelteMex.Atom.Atom)))
				global::PelteMex.Atom.Render.AtomRendererFactory.Register<global::PelteMex.Atom.Atom, NoDrawRenderer>();
			if (global::PelteMex.LWData.LWDataManager.Settings == null)
				global::PelteMex.LWData.LWDataManager.Settings = new global::PelteMex.LWData.UserSettings(new MemorySettings());
			// Thumbnail requests made during conversion get empty byte arrays, so no image work is
			// done.
			ThumbnailGeneratorFactory.Register(new NoThumbnails());
			if (global::PelteMex.Rubicon.Drawing.Text.TextRendering.Service == null)
				global::PelteMex.Rubicon.Drawing.Text.TextRendering.Register(new global::Embedded.Tests.PelteMexText.FixedAdvanceMeasurement());
			// The host reports the pointer, which the window reads when an exclusive script starts.
			global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMousePositionGetter(() => System.Drawing.Point.Empty);
			// Goes with the position getter above: no mouse buttons are ever reported as pressed.
			global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMouseButtonsGetter(() => global::PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.MouseButtons.None);
		}

		/// <summary>Keeps what the engine reports while scripts run (an unknown action, a wrong argument count).</summary>
		private class ScriptLog : global::PelteMex.AseCore.Base.IAseDebugger
		{
			/// <summary>
			/// Every DebugPrint call is appended here. The tests assert the list is empty to show
			/// that the converted scripts ran without the engine complaining.
			/// </summary>
			public readonly List<string> Messages = new List<string>();
			public void DebugPrint(string str) => Messages.Add(str);
			/// <summary>
			/// Returning true lets every node run, so the debugger never holds execution back.
			/// </summary>
			public bool ShouldExecute(global::PelteMex.AseCore.Engine.AseContext context, global::PelteMex.AseCore.Ast.AstNode currentNode) => true;
			public void NotifyContextChanged(global::PelteMex.AseCore.Base.DebuggerContextChangeType notifyType, global::PelteMex.AseCore.Engine.AseContext context) { }
			public void BreakScriptExecution() { }
		}

		private class NoThumbnails : IThumbnailGenerator
		{
			/// <summary>
			/// Both overloads return an empty array whatever page or atom they are given.
			/// </summary>
			public byte[] GenerateThumbnail(global::PelteMex.Atom.Page page, bool forceJpegCompression) => new byte[0];
			public byte[] GenerateThumbnail(global::PelteMex.Atom.Atom atom) => new byte[0];
		}

		/// <summary>Writes one board in the stand-in's layout: buttons of (label, picture bytes or null, actions).</summary>
		private static byte[] Board(string name, params (string label, byte[] picture, (TitanActionEnum type, string arg)[] actions)[] buttons)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream, Encoding.UTF8);
			// The header is the ASCII tag "TBRD", version 1, the board name and an 800x600 size.
			// BinaryWriter writes each string with a length prefix followed by its UTF-8 bytes.
			w.Write(Encoding.ASCII.GetBytes("TBRD")); w.Write(1); w.Write(name); w.Write(800); w.Write(600);
			// The button count comes before the buttons so the reader knows how many records
			// follow.
			w.Write(buttons.Length);
			int x = 0;
			foreach (var button in buttons)
			{
				// x += 100 yields the new value, so the first three buttons sit at x 100, 200 and
				// 300, each at y 10 and 90 by 90 in size.
				w.Write((byte)TitanButtonType.Action); w.Write(0); w.Write(x += 100); w.Write(10); w.Write(90); w.Write(90); w.Write(button.label);
				// The item count is 1 for a text item alone and 2 when a bitmap item follows it.
				w.Write(button.picture == null ? 1 : 2);
				w.Write((byte)TitanItemEnum.Text); w.Write(0); w.Write(0); w.Write(0); w.Write(90); w.Write(20); w.Write(button.label);
				if (button.picture != null)
				{
					// The bitmap item fills the 90x70 area below the 20-high text strip. A 32-bit
					// value comes first, then the byte length of the picture, then the picture
					// bytes.
					w.Write((byte)TitanItemEnum.Bitmap); w.Write(0); w.Write(0); w.Write(20); w.Write(90); w.Write(70);
					w.Write(0xFFFFFFFFu); w.Write(button.picture.Length); w.Write(button.picture);
				}
				w.Write(button.actions.Length);
				// Each action is written as its int type, a long zero and the string argument.
				foreach (var action in button.actions) { w.Write((int)action.type); w.Write(0L); w.Write(action.arg); }
			}
			w.Write(0);
			// Flush pushes any buffered bytes into the stream before ToArray copies them.
			w.Flush();
			return stream.ToArray();
		}

		private static byte[] Picture()
		{
			// A blank 4x4 RGBA image saved as BMP, so the bitmap item carries real image bytes.
			MemoryStream stream = new MemoryStream();
			using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(4, 4))
				SixLabors.ImageSharp.ImageExtensions.SaveAsBmp(image, stream);
			return stream.ToArray();
		}

		private static string Package(string folder, params (string name, byte[] data)[] files)
		{
			// Every entry is placed under "pack/". A name such as "pack/more.bm2" therefore ends
			// up as "pack/pack/more.bm2", one folder deeper, and the converted page is found as
			// "pack/more".
			string path = Path.Combine(folder, "pack.zip");
			// The archive is only complete once the using block disposes it, so the path is
			// returned after that.
			using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
				foreach (var file in files)
					using (Stream entry = zip.CreateEntry("pack/" + file.name).Open())
						entry.Write(file.data, 0, file.data.Length);
			return path;
		}

		private static (global::ProjectSys.MpsManager manager, List<ConvertActivityProgress> progress, string[] warnings) Convert(string folder, string package)
		{
			// Each call gets a fresh activity project whose output file is out.mpa inside the
			// test's folder.
			var manager = global::ProjectSys.MpsManager.CreateProjecManager(new global::ProjectSys.NewProjectData { DestFilename = Path.Combine(folder, "out.mpa"), Type = global::ProjectSys.ProjectFileType.Activity });
			var progress = new List<ConvertActivityProgress>();
			string[] warnings = null;
			// The conversion reports its end through a callback. That callback stores the warnings
			// and sets this event; warnings stays null until then.
			var done = new ManualResetEventSlim();
			// Every progress report is appended in the order it arrives. The canceled flag passed
			// to the completion callback is ignored.
			new AtlasPort(null).ConvertActivity(package, new BareAppMngr(), manager.RootProject, p => progress.Add(p), (canceled, w) => { warnings = w; done.Set(); });
			// Wait returns false after 30 seconds, so a conversion that never finishes fails the
			// test instead of hanging it.
			Assert.True(done.Wait(30000));
			return (manager, progress, warnings);
		}

		private static void InFolder(Action<string> test)
		{
			// The "N" format gives 32 hex digits with no hyphens, so each call gets a distinct
			// folder name.
			string folder = Path.Combine(Path.GetTempPath(), "boards-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				test(folder);
			}
			finally
			{
				// The folder and its contents are removed recursively, even when the test throws.
				Directory.Delete(folder, true);
			}
		}

		/// <summary>The converted activity opened to run: its engine's messages logged, its home page's buttons, and a focused message window below them.</summary>
		private static (global::ProjectSys.MpsContext context, ScriptLog log, MainWindow window, MessageWindow message, List<global::PelteMex.Atom.Button> buttons) Run(global::ProjectSys.MpsManager manager, TextAppMngr app)
		{
			var engine = new global::PelteMex.AseAtom.AseAtomEngine(null);
			var log = new ScriptLog();
			// Setting the debugger before the context is built means every message the engine
			// prints lands in the log.
			engine.SetDebugger(log);
			var context = new global::ProjectSys.MpsContext(manager, engine, null);
			var host = new HeadlessHost();
			var window = new MainWindow(app, context, host, new HeadlessDC());
			// The host is created first and only then pointed back at the window that was built
			// with it.
			host.MainWindow = window;
			window.BoundingBox = new System.Drawing.Rectangle(0, 0, 800, 600);
			// Only Button children are kept, in the page's child order, which matches the board's
			// button order.
			var buttons = window.PageOpen(manager.RootProject.GetPageRelative("home").RecordID).Children.OfType<global::PelteMex.Atom.Button>().ToList();
			// The message window takes the bottom 100 pixels, below the button row that ends at y
			// 100.
			var message = new MessageWindow(window) { BoundingBox = new System.Drawing.Rectangle(0, 500, 800, 100) };
			message.ResizeContent(true);
			// Focusing the message window lets the text written by converted Type actions be read
			// back from it.
			window.Focus = message;
			return (context, log, window, message, buttons);
		}

		[Fact]
		public void APackageOfTwoBoardsBecomesPagesWithButtonsLinksAndActions()
		{
			InFolder(folder =>
			{
				// The home board has three buttons. The first speaks, the second carries a picture
				// and links to the second board, and the third uses an action with no counterpart.
				string package = Package(folder,
					("home.bm2", Board("home", ("Hello", null, new[] { (TitanActionEnum.Speak, "Hello there") }), ("More", Picture(), new[] { (TitanActionEnum.ChangeBoard, "more.bm2") }), ("Beam", null, new[] { (TitanActionEnum.SendInfrared, "") }))),
					("more.bm2", Board("more", ("Back", null, new[] { (TitanActionEnum.Return, "") }))));
				var (manager, progress, warnings) = Convert(folder, package);
				Assert.Equal(2, manager.RootProject.GetTotalNumPages());
				var home = manager.RootProject.GetPageRelative("home");
				// A context without a debugger is enough here, because this test only inspects the
				// scripts and does not run them.
				var context = new global::ProjectSys.MpsContext(manager, new global::PelteMex.AseAtom.AseAtomEngine(null), null);
				var window = new MainWindow(new BareAppMngr(), context, new HeadlessHost(), new HeadlessDC());
				var buttons = window.PageOpen(home.RecordID).Children.OfType<global::PelteMex.Atom.Button>().ToList();
				Assert.Equal(new[] { "Hello", "More", "Beam" }, buttons.Select(b => b.Text));
				Assert.Equal("SpeakText(\"Hello there\")", buttons[0].Events[global::PelteMex.Atom.ScriptEventType.Selected]);
				// The linked board's file name loses its ".bm2" extension and becomes the page
				// name passed to OpenPage.
				Assert.Equal("OpenPage(\"more\")", buttons[1].Events[global::PelteMex.Atom.ScriptEventType.Selected]);
				// Only the second button was given picture bytes, and its SymbolRef shows the
				// picture was converted.
				Assert.NotNull(buttons[1].SymbolRef);
				// The final progress report must reach 100 percent.
				Assert.Equal(100f, progress.Last().Percentage);
				// The infrared action has no counterpart: it is listed, not converted.
				Assert.Equal(new[] { "converterWarningInfrared" }, warnings);
			});
		}

		[Fact]
		public void ALinkToABoardInASubfolderOpensItsPageAndTheConvertedScriptsRunInTheEngine()
		{
			InFolder(folder =>
			{
				// The second board is stored one folder deeper, yet the home board links to it by
				// bare file name.
				string package = Package(folder,
					("home.bm2", Board("home", ("Hello", null, new[] { (TitanActionEnum.Type, "Hello there"), (TitanActionEnum.Speak, "Hello there"), (TitanActionEnum.Delay, "0") }), ("More", null, new[] { (TitanActionEnum.ChangeBoard, "more.bm2") }))),
					("pack/more.bm2", Board("more", ("Back", null, new[] { (TitanActionEnum.Return, "") }))));
				var (manager, progress, warnings) = Convert(folder, package);
				Assert.Empty(warnings);
				var more = manager.RootProject.GetPageRelative("pack/more");
				Assert.NotNull(more);

				var (context, log, window, message, buttons) = Run(manager, new TextAppMngr());
				void Press(global::PelteMex.Atom.Atom button)
				{
					// Asserts that the evaluator returns a result for the Selected script text
					// before the script is started.
					Assert.NotNull(new global::PelteMex.AseCore.Compiler.AseEvaluator().EvaluateScript(button.Events[ScriptEventType.Selected]));
					button.HandleEvent(ScriptEventType.Selected);
					// Pumps the context until Update reports Done and nothing is running, failing
					// after 10 seconds. The Delay action with argument "0" must also finish inside
					// this loop.
					for (DateTime until = DateTime.Now.AddSeconds(10); context.Update() != global::PelteMex.AseCore.Engine.AseUpdateResult.Done || context.IsRunning; )
						Assert.True(DateTime.Now < until);
				}

				Press(buttons[0]);
				// The Type action wrote its text into the focused message window.
				Assert.Equal("Hello there", message.GetText(GetTextType.Plain, false, false, false).Trim());
				Press(buttons[1]);
				// After More is pressed, the page from the subfolder is the current page.
				Assert.Equal(more.RecordID, window.CurrentPage.PageId);
				Press(window.CurrentPage.Children.OfType<global::PelteMex.Atom.Button>().Single());
				// The Return action on the second board goes back to the home page.
				Assert.Equal("home", window.CurrentPage.Name);
				Assert.Empty(log.Messages);
			});
		}

		[Fact]
		public void ConvertedScriptsReadTheButtonThePageTheMessageWindowAndTheClockAndPlayTheBoardsSound()
		{
			InFolder(folder =>
			{
				// These bytes are compared byte for byte with the file the playback service
				// receives.
				byte[] ding = Encoding.ASCII.GetBytes("RIFF ding");
				string package = Package(folder,
					("home.bm2", Board("home",
						("Hello", null, new[] { (TitanActionEnum.Type, "{svButtonText} on {svBoardName} at {svHour}"), (TitanActionEnum.PlaySound, "ding.wav"), (TitanActionEnum.AssignVariable, "hour\t{svHour}") }),
						("Again", null, new[] { (TitanActionEnum.Type, " / {svDisplayText}"), (TitanActionEnum.ReturnFalse, "") }))),
					("ding.wav", ding));
				var (manager, progress, warnings) = Convert(folder, package);
				Assert.Empty(warnings);

				// The media test class supplies a working sound queue and records every playback
				// request that reaches it.
				var media = new global::Embedded.Tests.PelteMexRubiconMedia.MediaSoundQueueTests();
				var (context, log, _, message, buttons) = Run(manager, new TextAppMngr { SoundManager = media.SoundManager });
				// The hour is read before the presses, because the expected text is built from it.
				int hour = DateTime.Now.Hour;
				foreach (var button in buttons)
				{
					button.HandleEvent(ScriptEventType.Selected);
					for (DateTime until = DateTime.Now.AddSeconds(10); context.Update() != global::PelteMex.AseCore.Engine.AseUpdateResult.Done || context.IsRunning; )
						Assert.True(DateTime.Now < until);
				}

				Assert.Empty(log.Messages);
				string said = "Hello on home at " + hour;
				// The second button's {svDisplayText} reads the window's current text. With H as
				// the hour, the result is "Hello on home at H / Hello on home at H".
				Assert.Equal(said + " / " + said, message.GetText(GetTextType.Plain, false, false, false).Trim());
				// The board's sound, embedded in the activity, reaches the playback service as a file.
				for (DateTime until = DateTime.Now.AddSeconds(5); media.Plays().Length == 0; Thread.Sleep(20))
					Assert.True(DateTime.Now < until);
				Assert.Equal(ding, File.ReadAllBytes(media.Plays().Single().RequestUri.Substring("media://".Length)));
			});
		}

		[Fact]
		public void AFileThatIsNotABoardIsListedAsAnInvalidBoard()
		{
			InFolder(folder =>
			{
				// The entry has the board extension but not the board layout.
				string package = Package(folder, ("notes.bm2", Encoding.UTF8.GetBytes("just some notes")));
				var (manager, progress, warnings) = Convert(folder, package);
				// The bad board adds no page and produces exactly one warning key.
				Assert.Equal(0, manager.RootProject.GetTotalNumPages());
				Assert.Equal(new[] { "converterWarningInvalidBoard" }, warnings);
			});
		}

		[Fact]
		public void APackageThatCannotBeOpenedIsReportedAsAnInvalidBoard()
		{
			InFolder(folder =>
			{
				string package = Path.Combine(folder, "pack.zip");
				// The package path holds plain text, so it cannot be opened as an archive. The
				// completion callback must still fire for Convert's wait to succeed.
				File.WriteAllText(package, "not a package");
				var (manager, progress, warnings) = Convert(folder, package);
				Assert.Equal(0, manager.RootProject.GetTotalNumPages());
				Assert.Equal(new[] { "converterWarningInvalidBoard" }, warnings);
			});
		}
	}
}
