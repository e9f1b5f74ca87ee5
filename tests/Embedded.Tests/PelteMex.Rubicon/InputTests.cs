/*
 * Drives input from the front end's event objects through InputInterface to whatever the private
 * Host routes it to. That target is either the recording Page, a real MainWindow with two buttons,
 * or a scanning input method over that window. Each test then checks what reached the target.
 * Host.Route can re-point the same host after it is built, which the scanning test relies on.
 * Several tests set process-wide state before wiring: the KeyState modifier getter, the atom
 * renderer registry, the on-screen keyboard and LWDataManager settings.
 */
using Autofac;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Input;
using Xunit;
using Embedded.Tests.PelteMexRubiconAppManager;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Settings;

namespace Embedded.Tests.PelteMexRubiconInput
{
	/// <summary>
	/// Tests in one named xUnit collection never run in parallel with each other, which matters
	/// here because they change the same static engine state.
	/// </summary>
	[Collection(nameof(Embedded.Tests.PelteMexRubiconAppManager.EngineStatics))]
	public class InputTests
	{
		[Fact]
		public void EachKeyStateFromTheFrontEndReplacesTheHeldModifiers()
		{
			// Update takes the whole modifier set from each event: Shift and Ctrl both flagged
			// give Shift | Control.
			var tracker = new KeyboardStateTracker();

			tracker.Update(new KeyboardEvent { Key = "Shift", Code = "ShiftLeft", ShiftKey = true, CtrlKey = true });
			Assert.Equal(Keys.Shift | Keys.Control, tracker.ModifierKeys);

			// A pointer event carries the key state too, and the shift key was let go meanwhile.
			tracker.Update(new MouseEvent { X = 5, Y = 5, CtrlKey = true });
			// The mouse event flags only Ctrl, so Shift is dropped rather than kept from the
			// earlier key event.
			Assert.Equal(Keys.Control, tracker.ModifierKeys);
		}

		[Fact]
		public void EyeTrackingSettingsAreSavedToTheHostsStoreAndReadBack()
		{
			// Settings pass through UserSettingsProvider into the in-memory service, whose Values
			// dictionary shows what the host's store would hold.
			var service = new AppManagerTests.MemorySettingsService();
			var settings = EyeTrackingSettings.Factory(new UserSettings(new UserSettingsProvider(service)));
			int changes = 0;
			// Counts SettingsChanged raises; each of the four setters below raises it once, hence
			// 4 at the end.
			settings.SettingsChanged += s => changes++;

			settings.SetActivationMethod(EyeTrackingActivationMethod.Switch);
			settings.SetDwellTime(1500);
			settings.SetFeedbackType(EyeTrackingFeedbackType.ShrinkingDot);
			settings.SetFeedbackDotSize(EyeTrackingFeedbackDotSize.Large);

			// Values are stored as strings under the EyeGaze keys: the activation method by its
			// enum name and the dwell time as decimal text.
			Assert.Equal("Switch", service.Values["EyeGazeActivationMethod"]);
			Assert.Equal("1500", service.Values["EyeGazeDwellTime"]);
			Assert.Equal(1500, settings.GetDwellTime());
			// The Large dot size, set together with the ShrinkingDot feedback type, reads back as
			// the LargeDot pending selection style.
			Assert.Equal(PendingSelectionStyle.LargeDot, settings.GetFeedbackStyle());
			Assert.Equal(4, changes);
			Assert.Equal("Scanner", EyeTrackingProfile.Factory("Scanner").Name);
		}

		private class Host : global::PelteMex.Rubicon.AppManager.MainWindowHostBase
		{
			/// <summary>
			/// The base is built with null, and Route then aims the base's input handler at the
			/// target. The same host can later be re-pointed, which the scanning test does after
			/// building a scanning method.
			/// </summary>
			public Host(global::PelteMex.Atom.IInputHandler target) : base(null) => Route(target);
			/// <summary>
			/// The second argument is the target as an Atom, or null when the target is not one.
			/// </summary>
			public void Route(global::PelteMex.Atom.IInputHandler target) => _inputHandler.SetTarget(target, target as global::PelteMex.Atom.Atom);
			public override global::PelteMex.Rubicon.Drawing.PageLayout GetPageLayout(global::PelteMex.AppManager.DesignManager designManager) => null;
		}

		// What reaches the page: the engine's own event arguments, in order.
		private class Page : global::PelteMex.Atom.InputHandler
		{
			/// <summary>
			/// Each engine callback is logged as a short string. One assertion can then check both
			/// the order and the converted values: button, position, click count, wheel delta, key
			/// data and char.
			/// </summary>
			public readonly System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();
			public override void OnMouseDown(global::PelteMex.AtlasCore.Base.Input.MouseEventArgs e) => Seen.Add($"down {e.Button} {e.X},{e.Y} x{e.Clicks}");
			public override void OnMouseMove(global::PelteMex.AtlasCore.Base.Input.MouseEventArgs e) => Seen.Add($"move {e.Button} {e.X},{e.Y}");
			public override void OnMouseUp(global::PelteMex.AtlasCore.Base.Input.MouseEventArgs e) => Seen.Add($"up {e.Button} {e.X},{e.Y}");
			public override void OnMouseWheel(global::PelteMex.AtlasCore.Base.Input.MouseEventArgs e) => Seen.Add($"wheel {e.Delta}");
			/// <summary>
			/// KeyData is logged in hex, so modifier flags show up as high bits next to the key
			/// code.
			/// </summary>
			public override void OnKeyDown(global::PelteMex.AtlasCore.Base.Input.KeyEventArgs e) => Seen.Add($"key {(int)e.KeyData:X}");
			public override void OnKeyPress(global::PelteMex.AtlasCore.Base.Input.KeyPressEventArgs e) => Seen.Add($"char {e.KeyChar}");
			public override void OnSysButtonDown(global::PelteMex.Atom.SysButton eBtn) => Seen.Add($"switch {eBtn}");
			public override void OnDragEnter(global::PelteMex.AtlasCore.Base.Input.DragEventArgs e) => Seen.Add($"drag enter {e.X},{e.Y}");
			public override void OnDragLeave(System.EventArgs e) => Seen.Add("drag leave");
			public override void OnDragDrop(global::PelteMex.AtlasCore.Base.Input.DragEventArgs e) => Seen.Add($"drop {e.X},{e.Y}");
		}

		// A design tool that takes only dragged symbols.
		private class SymbolsOnly : global::PelteMex.Rubicon.Input.DragHandlers.IDragItemHandler
		{
			/// <summary>
			/// Accepts a drag item only when its Type is exactly draggable/Symbol; any other item
			/// is refused, which the drag test uses to keep a refused item away from the page.
			/// </summary>
			public bool ProcessDragItem(DragItem item, global::PelteMex.Rubicon.Input.DragHandlers.DragEventType eventType, DataObjectHelper dataObjectHelper) => item.Type == "draggable/Symbol";
		}

		private static (InputInterface, Page) Wire()
		{
			var page = new Page();
			// Drag events read the held keys as the input module wires them.
			global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.SetModiferKeysGetting(() => Keys.None);
			// SymbolsOnly is the only drag handler, so only symbol items are taken.
			var input = new InputInterface(new Host(page), new KeyboardStateTracker(), new MouseStateTracker(), new[] { new SymbolsOnly() });
			return (input, page);
		}

		[Fact]
		public void PointerKeyAndSwitchEventsFromTheFrontEndReachThePage()
		{
			var (input, page) = Wire();

			// Buttons = 1 marks the left button as held; the move below carries that state and is
			// logged as Left although it sets no Button.
			input.MouseDown(new MouseEvent { X = 10, Y = 20, Button = 0, Buttons = 1 });
			input.MouseMove(new MouseEvent { X = 15, Y = 25, Buttons = 1 });
			input.MouseUp(new MouseEvent { X = 15, Y = 25, Button = 0 });
			// A DeltaY of 120 arrives as Delta -120, so the sign is flipped on the way in.
			input.MouseScrollWheel(new MouseWheelEvent { X = 15, Y = 25, DeltaY = 120 });
			input.KeyDown(new KeyboardEvent { Key = "a", Code = "KeyA" });
			input.KeyDown(new KeyboardEvent { Key = "Enter", Code = "Enter", ShiftKey = true });
			input.SysButtonDown(global::PelteMex.Atom.SysButton.DeviceSwitch1);

			// The plain "a" gives a KeyDown logged as 41 and then a KeyPress char. Shift+Enter
			// gives only a KeyDown, whose data carries the Shift flag (1000D). The switch press
			// arrives under its SysButton name.
			Assert.Equal(new[] { "down Left 10,20 x1", "move Left 15,25", "up Left 15,25", "wheel -120",
				"key 41", "char a", "key 1000D", "switch DeviceSwitch1" }, page.Seen);
		}

		// A window that the host shows, on a board page of a "yes" button at the left and a "no" button
		// at the right; the list gets the name of each button pressed. The host's input goes to the window if asked.
		private static (global::PelteMex.Atom.MainWindow window, System.Collections.Generic.List<string> pressed) YesNoBoard(Host host, bool routeToWindow)
		{
			var window = new global::PelteMex.Atom.MainWindow(new Embedded.Tests.PelteMexAtoms.BareAppMngr(), null, host, new Embedded.Tests.PelteMexAtoms.HeadlessDC());
			host.MainWindow = window;
			// With routing left off, the caller points the host elsewhere; the scanning test
			// routes it to a scanning method built over this window.
			if (routeToWindow)
				host.Route(window);
			window.BoundingBox = new System.Drawing.Rectangle(0, 0, 800, 600);
			var page = new global::PelteMex.Atom.Page(window) { Name = "board" };
			page.BoundingBox = new System.Drawing.Rectangle(0, 0, 800, 600);
			var pressed = new System.Collections.Generic.List<string>();
			// Both buttons are 200 by 100 at y 100: "yes" spans x 100 to 300 and "no" spans x 500
			// to 700, leaving x 300 to 500 and everything below y 200 empty.
			foreach (var (name, x) in new[] { ("yes", 100), ("no", 500) })
			{
				var button = new global::PelteMex.Atom.Button(window) { Name = name, Text = name };
				button.BoundingBox = new System.Drawing.Rectangle(x, 100, 200, 100);
				// Each select adds the sender's Name, so the list shows which buttons fired and in
				// what order.
				button.OnButtonSelect += (s, e) => pressed.Add(((global::PelteMex.Atom.Button)s).Name);
				page.AddChild(button);
			}
			window.ChangePage(page, false);
			return (window, pressed);
		}

		// The pointer from the front end through the app's own chain: the input interface, the
		// window host's system button filter, the main window and the page's buttons. Uses the
		// headless window pieces of PelteMex's AtomModelJobTests.
		[Fact]
		public void AClickPressesTheButtonUnderItAndAClickOutsideEveryAtomPressesNothing()
		{
			// The renderer registry is process-wide and another test may already hold an entry for
			// Atom, so the entry is added only when missing.
			if (!global::PelteMex.Atom.Render.AtomRendererFactory.IsAtomTypeRegistered(typeof(global::PelteMex.Atom.Atom)))
				global::PelteMex.Atom.Render.AtomRendererFactory.Register<global::PelteMex.Atom.Atom, Embedded.Tests.PelteMexAtoms.NoDrawRenderer>();
			OnScreenKeyboardFactory.Instance = new Embedded.Tests.PelteMexAtoms.NoKeyboard();
			var host = new Host(null);
			var (_, pressed) = YesNoBoard(host, true);
			var input = new InputInterface(host, new KeyboardStateTracker(), new MouseStateTracker(), new global::PelteMex.Rubicon.Input.DragHandlers.IDragItemHandler[0]);

			// 550,150 lies inside "no" (500..700, 100..200), so this down/up pair presses it.
			// 400,400 is below and between both buttons, so the second pair presses nothing.
			input.MouseDown(new MouseEvent { X = 550, Y = 150, Button = 0, Buttons = 1 });
			input.MouseUp(new MouseEvent { X = 550, Y = 150, Button = 0 });
			input.MouseDown(new MouseEvent { X = 400, Y = 400, Button = 0, Buttons = 1 });
			input.MouseUp(new MouseEvent { X = 400, Y = 400, Button = 0 });

			Assert.Equal(new[] { "no" }, pressed);
		}

		[Fact]
		public void SwitchPressesFromTheFrontEndStepTheScanAndSelectTheHighlightedButton()
		{
			var settings = new Embedded.Tests.PelteMexAtoms.MemorySettings();
			// DoubleSwitch with a Linear pattern means one switch steps the highlight and the
			// other selects; both values go into the global settings before the scanning method is
			// made.
			settings.Values["ScanType"] = "DoubleSwitch";
			settings.Values["ScanningPattern"] = "Linear";
			global::PelteMex.LWData.LWDataManager.Settings = new global::PelteMex.LWData.UserSettings(settings);
			if (!global::PelteMex.Atom.Render.AtomRendererFactory.IsAtomTypeRegistered(typeof(global::PelteMex.Atom.Atom)))
				global::PelteMex.Atom.Render.AtomRendererFactory.Register<global::PelteMex.Atom.Atom, Embedded.Tests.PelteMexAtoms.NoDrawRenderer>();
			var host = new Host(null);
			// The window is not routed here; the scanning method built on it is, so switch presses
			// go to the scan instead of straight to the window.
			var (window, pressed) = YesNoBoard(host, false);
			var scanning = global::PelteMex.Atom.InputMethod.Factory(global::PelteMex.Atom.InputMethodType.Scanning, window, window);
			host.Route(scanning);
			// Reset starts the scan before any switch press arrives.
			scanning.Reset();
			var input = new InputInterface(host, new KeyboardStateTracker(), new MouseStateTracker(), new global::PelteMex.Rubicon.Input.DragHandlers.IDragItemHandler[0]);

			// Two press/release pairs on switch 1 step the highlight twice; the test expects it to
			// rest on "no", the second button, which the switch 2 press then selects.
			for (int i = 0; i < 2; i++)
			{
				input.SysButtonDown(global::PelteMex.Atom.SysButton.ScanSelect1);
				input.SysButtonUp(global::PelteMex.Atom.SysButton.ScanSelect1);
			}
			input.SysButtonDown(global::PelteMex.Atom.SysButton.ScanSelect2);
			input.SysButtonUp(global::PelteMex.Atom.SysButton.ScanSelect2);

			Assert.Equal(new[] { "no" }, pressed);
		}

		[Fact]
		public void WhileInputIsSuspendedOnlyTheKeyStateGoesOn()
		{
			var (input, page) = Wire();
			// The input from Wire is replaced by one over a tracker kept here, so key state can be
			// checked while input is suspended. Wire is still called for its page and for the
			// static modifier getter.
			var keys = new KeyboardStateTracker();
			input = new InputInterface(new Host(page), keys, new MouseStateTracker(), new global::PelteMex.Rubicon.Input.DragHandlers.IDragItemHandler[0]);

			input.SuspendInput();
			input.MouseDown(new MouseEvent { X = 1, Y = 1 });
			input.KeyDown(new KeyboardEvent { Key = "a", Code = "KeyA" });
			// During suspension UpdateKeyState still reaches the tracker. The mouse and key events
			// above are dropped rather than queued, so after resume only the new mouse down
			// appears.
			input.UpdateKeyState(new KeyStateEvent { CtrlKey = true });
			Assert.Empty(page.Seen);
			Assert.Equal(Keys.Control, keys.ModifierKeys);

			input.ResumeInput();
			input.MouseDown(new MouseEvent { X = 1, Y = 1 });
			Assert.Single(page.Seen);
		}

		[Fact]
		public void ADragReachesThePageOnlyWhenAToolTakesTheItemAndLeavesWhenItEndsOutside()
		{
			var (input, page) = Wire();
			var symbol = new DragItem { Type = "draggable/Symbol", Id = "7", Name = "cat" };

			// DragEnter returns a Task, so each call is waited on before the page is checked;
			// SymbolsOnly refuses the unknown type and the page sees nothing.
			input.DragEnter(new MouseEvent { X = 3, Y = 4 }, new DragItem { Type = "draggable/Unknown" }).Wait();
			Assert.Empty(page.Seen);

			input.DragEnter(new MouseEvent { X = 3, Y = 4 }, symbol).Wait();
			// Leaving at x -1, off the page, gives a drag leave and no drop.
			input.DragLeave(new MouseEvent { X = -1, Y = 4 }, symbol).Wait();
			Assert.Equal(new[] { "drag enter 3,4", "drag leave" }, page.Seen);
		}

		[Fact]
		public void TheContainerHandsOutTheOneInputManagerAndItsScanMenuReachesTheFrontEnd()
		{
			var builder = new Autofac.ContainerBuilder();
			// The module registers the input manager so that resolving it yields the factory's
			// single instance, also under IInputCommander.
			builder.RegisterModule(new global::PelteMex.Rubicon.Input.IoC.InputModule());
			using var container = builder.Build();
			var manager = container.Resolve<InputManager>();
			Assert.Same(InputManagerFactory.Instance(), manager);
			Assert.Same(manager, container.Resolve<global::PelteMex.Rubicon.IInputCommander>());

			string shown = null;
			var picked = new System.Collections.Generic.List<global::PelteMex.Atom.InputMethodScanning.ScanAction>();
			// The handler formats the three flags and the position, so one string shows which menu
			// buttons were offered and where.
			manager.ShowScanMenu += (back, reset, cancel, x, y) => shown = $"{back} {reset} {cancel} {x},{y}";
			var helper = new ScanningHelper(manager);
			helper.OnScanAction += picked.Add;
			// Registers the Up item's box, id and spoken text; GetMenuItem below returns an item
			// carrying that text.
			manager.RegisterScanMenuItem(global::PelteMex.Atom.InputMethodScanning.ScanAction.Up, 0, 0, 50, 20, "menu-up", "Go back");

			var up = helper.GetMenuItem(global::PelteMex.Atom.InputMethodScanning.ScanAction.Up);
			// With only the Up item in the list, back is offered and reset and cancel are not, at
			// the given 30,40.
			helper.ShowMenu(new System.Collections.Generic.List<global::PelteMex.Atom.InputMethodScanning.ScanMenuItem> { up }, 30, 40);
			// Going back from the menu raises OnScanAction with Up on the helper.
			manager.DoScanMenuBack();

			Assert.Equal("Go back", up.SpeakingText);
			Assert.Equal("True False False 30,40", shown);
			Assert.Equal(new[] { global::PelteMex.Atom.InputMethodScanning.ScanAction.Up }, picked);
		}
	}
}
