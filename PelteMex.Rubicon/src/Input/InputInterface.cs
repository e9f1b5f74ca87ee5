/*
 * Receives keyboard, mouse, system-button and drag events, converts them to event arguments and
 * forwards them to the input handler of a main window host. A suspension flag drops events. While
 * a scanning input method is active, the configured switch keys are withheld from the handler. For
 * key events and for mouse presses, releases and moves, a tracker is updated before forwarding, so
 * the handler sees current state. Drag events first pass through the injected drag item handlers,
 * which fill a shared data object. Input method changes on the host are re-raised through
 * InputMethodChanged.
 */
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Input.DragHandlers;
using PelteMex.Rubicon.Rubicon;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Input
{
	[RubiconObjectProxyable]
    public class InputInterface : IInputInterface
    {
        private AppManager.MainWindowHostBase _mainWindowHost;
        private readonly IKeyboardStateTracker _keyboardStateTracker;
        private readonly IMouseStateTracker _mouseStateTracker;
        private readonly IEnumerable<IDragItemHandler> _dragItemHandlers;
        /// <summary>
        /// Set by SuspendInput and cleared by ResumeInput. While it is true, every event method
        /// except UpdateKeyState returns before touching the trackers or the handler.
        /// </summary>
        private bool IsSuspended;

        public Action<InputMethod> InputMethodChanged { get; set; }

        public InputInterface(AppManager.MainWindowHostBase mainWindowHost, IKeyboardStateTracker keyboardStateTracker,
            IMouseStateTracker mouseStateTracker, IEnumerable<IDragItemHandler> dragItemHandlers)
        {
            _keyboardStateTracker = keyboardStateTracker;
            _mouseStateTracker = mouseStateTracker;
            _dragItemHandlers = dragItemHandlers;
            _mainWindowHost = mainWindowHost;

            // Subscribes once here so that input method changes on the host reach this object's
            // InputMethodChanged subscribers.
            _mainWindowHost.InputMethodChanged += HandleInputMethodChanged;
        }

        public Task DragEnter(MouseEvent e, DragItem dragItem)
        {
            // The four drag methods differ only in the event type and in which handler callback
            // receives the converted arguments.
            return HandleDragEvent(e, dragItem, DragEventType.Enter, args => _mainWindowHost.InputHandler?.OnDragEnter(args));
        }

        public Task DragOver(MouseEvent e, DragItem dragItem)
        {
            return HandleDragEvent(e, dragItem, DragEventType.Over, args => _mainWindowHost.InputHandler?.OnDragOver(args));
        }

        public Task DragDrop(MouseEvent e, DragItem dragItem)
        {
            return HandleDragEvent(e, dragItem, DragEventType.Drop, args => _mainWindowHost.InputHandler?.OnDragDrop(args));
        }

        public Task DragLeave(MouseEvent e, DragItem dragItem)
        {
            return HandleDragEvent(e, dragItem, DragEventType.Leave, args => _mainWindowHost.InputHandler?.OnDragLeave(args));
        }

        public void KeyDown(KeyboardEvent e)
        {
            KeyEventArgs eventArgs = KeyboardEventConverter.ToEventArgs(e);

            // Filtered switch keys are dropped before the tracker update, so they do not change
            // the tracked modifier state either.
            if (IsSuspended || FilterForInputMethod(eventArgs))
            {
                return;
            }
            _keyboardStateTracker.Update(e);
            _mainWindowHost.InputHandler?.OnKeyDown(eventArgs);
            // A key press is raised after the key down only when the conversion yields arguments
            // for this key.
            var keyPressArgs = KeyboardEventConverter.ToKeyPressEventArgs(e);
            if (keyPressArgs != null)
            {
                _mainWindowHost.InputHandler?.OnKeyPress(keyPressArgs);
            }
        }

        public void KeyUp(KeyboardEvent e)
        {
            var eventArgs = KeyboardEventConverter.ToEventArgs(e);
            if (IsSuspended || FilterForInputMethod(eventArgs))
            {
                return;
            }
            _keyboardStateTracker.Update(e);
            _mainWindowHost.InputHandler?.OnKeyUp(eventArgs);
        }

        public void MouseDown(MouseEvent e)
        {
            if (IsSuspended)
            {
                return;
            }
            // The mouse event is passed to the keyboard tracker so that modifier state also
            // follows mouse presses.
            _keyboardStateTracker.Update(e);
            _mainWindowHost?.InputHandler?.OnMouseDown(MouseEventConverter.ToEventArgs(e, true));
        }

        public void MouseDoubleClick(MouseEvent e)
        {
            if (IsSuspended)
            {
                return;
            }
            // Double clicks and wheel events update no tracker.
            _mainWindowHost?.InputHandler?.OnMouseDoubleClick(MouseEventConverter.ToEventArgs(e, true));
        }

        public void MouseScrollWheel(MouseWheelEvent e)
        {
            if (IsSuspended)
            {
                return;
            }
            _mainWindowHost?.InputHandler?.OnMouseWheel(MouseEventConverter.ToEventArgs(e, false));
        }

        public void MouseUp(MouseEvent e)
        {
            if (IsSuspended)
            {
                return;
            }
            // Button releases and moves update the mouse tracker; presses do not.
            _mouseStateTracker.Update(e);
            // InputHandler is null-checked here and in MouseMove, like the
            // other handlers.
            _mainWindowHost?.InputHandler?.OnMouseUp(MouseEventConverter.ToEventArgs(e, true));
        }

        public void MouseMove(MouseEvent e)
        {
            if(IsSuspended)
            {
                return;
            }
            _mouseStateTracker.Update(e);
            _mainWindowHost?.InputHandler?.OnMouseMove(MouseEventConverter.ToEventArgs(e, false));
        }

        public void SysButtonDown(SysButton e)
        {
            if (IsSuspended)
            {
                return;
            }
            _mainWindowHost.InputHandler?.OnSysButtonDown(e);
        }

        public void SysButtonUp(SysButton e)
        {
            if (IsSuspended)
            {
                return;
            }
            _mainWindowHost.InputHandler?.OnSysButtonUp(e);
        }

        public void UpdateKeyState(KeyStateEvent e)
        {
            // This applies even while input is suspended, so modifier state stays current across a
            // suspension.
            _keyboardStateTracker.Update(e);
        }

        /// <summary>
        /// Null when there is no host.
        /// </summary>
        public InputMethod CurrentInputMethod => _mainWindowHost?.CurrentInputMethod;

        public void SuspendInput()
        {
            IsSuspended = true;
        }

        public void ResumeInput()
        {
            IsSuspended = false;
        }

        #region Helpers

        private Task HandleDragEvent(MouseEvent e, DragItem dragItem, DragEventType type, Action<DragEventArgs> inputHandler)
        {
            if (IsSuspended)
            {
                return Task.CompletedTask;
            }
            var dataObjectHelper = new DataObjectHelper();
            bool dragItemProcesed = false;
            // Every handler is asked, with no early exit, and all of them write into the same data
            // object. The host handler is called once if at least one handler returned true. With
            // an empty handler list, nothing is forwarded.
            foreach (var dragItemHandler in _dragItemHandlers)
            {
                if (dragItemHandler.ProcessDragItem(dragItem, type, dataObjectHelper))
                {
                    dragItemProcesed = true;
                }
            }
            if (dragItemProcesed)
            {
                inputHandler(DragEventConverter.ToEventArgs(e, dataObjectHelper));
            }
            // The work is done synchronously, so the returned task is always already complete.
            return Task.CompletedTask;
        }

        private void HandleInputMethodChanged(InputMethod method)
        {
            InputMethodChanged?.Invoke(method);
        }

        private bool FilterForInputMethod(KeyEventArgs eventArgs)
        {
            //basically if we are scanning, we need to intercept a keypress event
            if (CurrentInputMethod is InputMethodScanning)
            {
                // Settings are read on each key event that reaches this check, so a changed switch
                // key applies immediately. A true result means the event is withheld.
                InputMethodScanning.ScanType mode = LWDataManager.Settings.GetEnum<InputMethodScanning.ScanType>("ScanType",InputMethodScanning.ScanType.SingleSwitch);
                var switch1 = (Keys)LWDataManager.Settings.GetInteger("Switch1Key",(int)Keys.Left);
                // Example: with ScanType unset, the mode is SingleSwitch and Switch1Key defaults
                // to Left, so the Left arrow is withheld while Right still reaches the handler. In
                // DoubleSwitch mode with the defaults, both Left and Right are withheld.
                if (mode == InputMethodScanning.ScanType.SingleSwitch)
                {
                    if (eventArgs.KeyCode == switch1)
                    {
                        return true;
                    }
                }
                var switch2 = (Keys)LWDataManager.Settings.GetInteger("Switch2Key",(int)Keys.Right);
                if (mode == InputMethodScanning.ScanType.DoubleSwitch)
                {
                    if (eventArgs.KeyCode == switch1 || eventArgs.KeyCode == switch2)
                    {
                        return true;
                    }
                }
            }
            return false;            
        }
        #endregion
    }
}
