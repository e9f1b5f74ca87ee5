/*
 * Hosts a rich text editor around one message window and exposes it to callers. LoadEditor builds
 * a child Autofac scope per editor, creates the window host and message window inside that scope's
 * configuration, loads the markup and registers the host so that releasing the scope shuts its
 * main window down. The drawing surface and input interface are then taken from that scope.
 * Editing calls act on the current message window, and formatting changes are grouped into undo
 * frames. Caret and selection changes raise TextPropsChanged with a fresh TextProps snapshot.
 * LoadEditor must run before any other member, because until then the message window is null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Autofac;
using Common.NetStandard;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Input.DragHandlers;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RichText
{
    [RubiconObjectProxyable]
    public class RichTextEditorInterface : IDisposable
    {
        public event TextPropsChangedEventHandler TextPropsChanged;

        /// <summary>
        /// Parent of every editor scope; it stays alive across LoadEditor calls, while
        /// _currentEditorScope is replaced on each one.
        /// </summary>
        private readonly ILifetimeScope _rootScope;
        private ILifetimeScope _currentEditorScope;
        private AtomMainWindowHost _atomWindowHost;

        private readonly  IAtomLookup _atomLookup;

        private MessageWindow _messageWindow;

        private ActivityDrawingSurfaceInterface _drawingSurfaceInterface;
        private IInputInterface _inputInterface;
        AppMngr _appMngr;

        public RichTextEditorInterface(AppManager.AppMngr appMngr, IAtomLookup atomLookup, ILifetimeScope rootScope)
        {
            _appMngr = appMngr;
            _rootScope = rootScope;
            _atomLookup = atomLookup;
        }

        public void LoadEditor(string markup,string ownerAtomId)
        {
            // Disposing the previous scope releases the previous host, and its OnRelease handler
            // shuts down that host's main window before the new one is built.
            _currentEditorScope?.Dispose();
            // Autofac runs this configuration lambda while it builds the scope, so _atomWindowHost
            // and _messageWindow are already set when the resolves after it run.
            _currentEditorScope = _rootScope.BeginLifetimeScope(builder =>
            {
                _atomWindowHost = new AtomMainWindowHost(_appMngr, _rootScope.Resolve<ITextMeasurementService>());

                // The window starts with a zero-size box and symbols off; the symbol mode is set
                // again below from the loaded text.
                _messageWindow = new MessageWindow(_atomWindowHost.MainWindow)
                {
                    ForceFocus = true,
                    SymbolMode = SymbolMode.Off,
                    BoundingBox = new Rectangle(0, 0, 0, 0)
                };

                _messageWindow.Clear();
                _messageWindow.AudioCue = " ";
                // The window is hosted before the markup is inserted, so the text is loaded into a
                // window that already has its host.
                _atomWindowHost.SetHostedAtom(_messageWindow);
                _messageWindow.SpellMode = MessageWindowSpellMode.AsYouType;
                _messageWindow.InsertText(markup);
                _messageWindow.Focus = true;
                _messageWindow.MoveCursor(CursorMove.DocumentEnd);
                _messageWindow.RefreshSpelling();
                _messageWindow.SpeakOnEntry = false;
                _messageWindow.Autocapitalize = false;
                _messageWindow.Autospace = false;
                _messageWindow.ClearAfterSpeech = false;
                _messageWindow.BorderWidth = 0;
                _messageWindow.ScrollMode = MessageWindowScrollMode.NoScroll;

                // When no atom has this id, the window keeps its own background settings.
                var owner = _atomLookup.FindAtomById(ownerAtomId);
                if (owner != null)
                {
                    _messageWindow.BgColor = owner.BgColor.CurVal;
                    _messageWindow.BgGradientColor = owner.BgGradientColor;
                    _messageWindow.BgGradient = owner.BgGradient;
                }

                // Reads the properties at the cursor, which is at the end of the inserted markup,
                // and turns symbol mode on if that text is symbolated.
                var props = GetTextProps();
                _messageWindow.SymbolMode = props.Symbolate ? SymbolMode.Active : SymbolMode.Off;
                // The handlers are attached only after the markup is inserted and the cursor
                // moved, so that setup happens before they are listening.
                _messageWindow.CurrentPosChanged += HandleCurrentPositionChange;
                _messageWindow.SelectionChanged += HandleSelectionChanged;
                // Registered as a single instance for both its own type and MainWindowHostBase;
                // OnRelease shuts the main window down when the editor scope is disposed.
                builder.RegisterInstance(_atomWindowHost).AsSelf().As<MainWindowHostBase>().SingleInstance()
                    .OnRelease(m =>
                    {
                    m.MainWindow.Shutdown();
                });
            });

            // Resolved from the editor scope, so any dependency on MainWindowHostBase gets this
            // editor's host rather than one from the root scope.
            _drawingSurfaceInterface = _currentEditorScope.Resolve<ActivityDrawingSurfaceInterface>();
            _inputInterface = new InputInterface(_atomWindowHost, 
                _currentEditorScope.Resolve<IKeyboardStateTracker>(),
                _currentEditorScope.Resolve<IMouseStateTracker>(),
                _currentEditorScope.Resolve<IEnumerable<IDragItemHandler>>());
        }

        public ActivityDrawingSurfaceInterface GetDrawingSurfaceInterface()
        {
            return _drawingSurfaceInterface;
        }

        public IInputInterface GetInputInterface()
        {
            return _inputInterface;
        }

        /// <summary>
        /// This contains images and tokens in line as well as any discrete images and tokens
        /// </summary>
        public string GetMarkedUpText()
        {
            // The null-conditional makes this return null before LoadEditor, while the other
            // getters throw NullReferenceException in that state.
            return _messageWindow?.GetText(GetTextType.FullText, true, true,
                true);
        }

        public string GetContentText()
        {
            return _messageWindow.GetText(GetTextType.ContentText, false, true,
                true);
        }

        public string GetReadableText()
        {
            return _messageWindow.TextContent.GetText(null, null);
        }

        public TextProps GetTextProps()
        {
            // The new instance is overwritten by the out call; it only gives the variable a value.
            TextProperties props = new TextProperties();
            _messageWindow.GetTextProperties(out props);
            return MapTextProps(props);
        }
        
        public void Undo()
        {
            if (_messageWindow.CanUndo())
            {
                _messageWindow.Undo();
            }
        }

        public void Redo()
        {
            if (_messageWindow.CanRedo())
            {
                _messageWindow.Redo();
            }
        }

        public void Cut()
        {
            _messageWindow.CutToClipboard();
        }

        public void Copy()
        {
            _messageWindow.CopyToClipboard();
        }

        public void Paste()
        {
            _messageWindow.PasteFromClipboard();
        }

        public void ToggleBold()
        {
            _messageWindow.ToggleFontStyle(TextFontStyle.Bold);
        }

        public void ToggleUnderline()
        {
            _messageWindow.ToggleFontStyle(TextFontStyle.Underline);
        }

        public void ToggleItalic()
        {
            _messageWindow.ToggleFontStyle(TextFontStyle.Italic);
        }

        public void SetHorizontalJustification(HorizontalJust hJust)
        {
            using (DoWithUndoFrame())
            {
                // Acts as a toggle: picking the current justification resets it to Left. For
                // example, Center while already Center gives Left, and Right while Center gives
                // Right.
                _messageWindow.HorzJust = _messageWindow.HorzJust == hJust ? HorizontalJust.Left : hJust;
            }
            // Raises TextPropsChanged here so listeners see the new justification, then moves the
            // caret to the end of the document.
            UpdateTextProperties();
            ResetCursor();
        }

        public void SetVerticalJustification(VerticalJust vJust)
        {
            using (DoWithUndoFrame())
            {
                // Same toggle as the horizontal case, falling back to Top.
                _messageWindow.VertJust = _messageWindow.VertJust == vJust ? VerticalJust.Top : vJust;
            }
            UpdateTextProperties();
            ResetCursor();
        }

        public void SetSelectedTextColor(Color color)
        {
            using (DoWithUndoFrame())
            {
                // The change is wrapped in its own undo frame, so one Undo reverts it; no
                // TextPropsChanged is raised here.
                _messageWindow.SetSelectedTextColor(color);
            }
        }

        public void SetSelectedTextBackgroundColor(Color color)
        {
            using (DoWithUndoFrame())
            {
                _messageWindow.SetSelectedTextBkgColor(color);
            }
        }

        public void SetSelectedTextFontSize(float size)
        {
            using (DoWithUndoFrame())
            {
                _messageWindow.SetSelectedFontSize(size);
            }
        }

        public void SetSelectedFontFamily(string family)
        {
            using (DoWithUndoFrame())
            {
                _messageWindow.SetSelectedFontFace(family);
            }
        }

        public void ToggleSymbolate()
        {
            using (DoWithUndoFrame())
            {
                // Flips the mode based on the window's current Symbolate state, inside one undo
                // frame.
                _messageWindow.SymbolMode = _messageWindow.Symbolate ? SymbolMode.Off : SymbolMode.Active;
            }
        }

        public void ResetCursor()
        {
            _messageWindow.MoveCursor(CursorMove.DocumentEnd);
        }

        private void HandleCurrentPositionChange(object sender, TextPosition position)
        {
            // While text is selected, caret moves are skipped, and HandleSelectionChanged reports
            // the properties instead.
            if (_messageWindow.HasSelection())
            {
                return;
            }
            UpdateTextProperties();
        }

        private void HandleSelectionChanged(object sender, TextPosition selectionStart, TextPosition selectionEn)
        {
            UpdateTextProperties();
        }

        private void UpdateTextProperties()
        {
            TextProperties props = new TextProperties();
            _messageWindow.GetTextProperties(out props);
            TextPropsChanged?.Invoke(MapTextProps(props));
        }

        /// <summary>
        /// Copies the fields one by one into the public TextProps shape; a field added to
        /// TextProperties has to be mapped here as well.
        /// </summary>
        private TextProps MapTextProps(TextProperties props)
        {
            return new TextProps
            {
                Bold = props._bold,
                Italic = props._italic,
                Underline = props._underline,
                Strikeout = props._strikeout,
                SpeechStyle = props._speechStyle,
                Symbolate = props._symbolate,
                Slot = props._slot,
                FontSize = props._fontSize,
                FontName = props._fontName,
                HorizontalJust = props._hJust,
                VerticalJust = props._vJust,
                HasBullet = props._hasBullet,
                BulletChar = props._bulletChar,
                TextColor = props._textColor,
                TextBackgroundColor = props._textBackgroundColor
            };
        }

        /// <summary>
        /// Opens the frame at once and returns an object whose disposal closes it, so with using
        /// the frame is closed even if the edit throws.
        /// </summary>
        private IDisposable DoWithUndoFrame()
        {
            _messageWindow.OpenUndoFrame();
            return new Disposer(() =>
            {
                _messageWindow.CloseUndoFrame();
            });
        }

        public void Dispose()
        {
            // Drawing is suspended, the editor scope disposed (shutting its main window down) and
            // the host dropped.
            _atomWindowHost?.MainWindow?.SuspendDrawing();
            _currentEditorScope?.Dispose();
            _currentEditorScope = null;
            _atomWindowHost = null;
            // The drawing surface is disposed after the scope that created it.
            _drawingSurfaceInterface?.Dispose();
            // Clearing the event removes every subscriber at once.
            TextPropsChanged = null;
        }

    }
}
