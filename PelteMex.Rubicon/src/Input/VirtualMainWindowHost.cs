/*
 * Main window host with no real screen. It builds a MainWindow over a virtual drawing context, and
 * a 16 ms timer drives OnIdle. The input method is picked from the settings cache at construction.
 * One lock serialises input method swaps with idle updates, because the timer ticks on a thread
 * pool thread while InputType may be set from elsewhere.
 */
using System;
using System.Timers;
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
    public class VirtualMainWindowHost : MainWindowHostBase
    {
        private readonly IAtomDC _atomDC;
        private InputMethod _inputMethod;
        private readonly Timer _idleTimer;
        private readonly object _idleLock = new object();

        public VirtualMainWindowHost(PelteMex.Rubicon.AppManager.AppMngr appMngr)
            : base(appMngr)
        {
            _atomDC = new VirtualAtomDC(new NullTextMeasurementService());
            MainWindow = new MainWindow(appMngr, null, this, _atomDC);

            // Set before the timer starts, so the first tick already finds an input method.
            InputType = appMngr.SettingsCache.InputMethodType;
            _idleTimer = new Timer(16);
            _idleTimer.Elapsed += IdleTimerTick;
            _idleTimer.Start();
        }

        public override PelteMex.Rubicon.Drawing.PageLayout GetPageLayout(DesignManager designManager)
        {
            return null;
        }

        public override InputMethod CurrentInputMethod
        {
            get { return _inputMethod; }
        }


        public override InputMethodType InputType
        {
            // Touch is reported while no input method exists.
            get { return _inputMethod != null ? _inputMethod.Type : InputMethodType.Touch; }
            set
            {
                lock (_idleLock)
                {
                    var oldMethod = _inputMethod;

                    // Order matters here. The old method is reset, the new one is built and
                    // announced, and the input handler is retargeted to it before the old one is
                    // disposed, so the handler is moved off the old method before disposal.
                    _inputMethod?.Reset();
                
                    _inputMethod = InputMethod.Factory(value, null, MainWindow);

                    InputMethodChanged?.Invoke(_inputMethod);

                    _inputHandler.SetTarget(_inputMethod, MainWindow);

                    _inputMethod?.Reset();

                    // With no previous method the old type counts as Touch, so setting Touch first
                    // raises no OnInputMethodChanged. Setting the same type again likewise skips
                    // the notification.
                    var oldType = InputMethodType.Touch;
                    if (oldMethod != null)
                    {
                        oldType = oldMethod.Type;
                        oldMethod.Dispose();
                        oldMethod = null;
                    }

                    if (oldType != value)
                    {
                        MainWindow.OnInputMethodChanged(oldType, value);
                    }
                }
            }
        }

        public override bool OnIdle()
        {
            lock (_idleLock)
            {
                // The input method updates even when MainWindow is null. Animation ticks with
                // Environment.TickCount milliseconds only when the window is an Animator. The
                // method always returns false.
                _inputMethod?.Update();

                if (MainWindow == null)
                    return false;

                (MainWindow as Animator)?.Update(Environment.TickCount);

                return false;
            }
        }

        public override void Dispose()
        {
            // Stopping the timer first halts the 16 ms ticks that call OnIdle before the host is
            // torn down.
            _idleTimer.Stop();
            _idleTimer.Dispose();
            base.Dispose();
        }

        private void IdleTimerTick(object sender, EventArgs e)
        {
            OnIdle();
        }

        /// <summary>
        /// Text measurer that caches nothing and reports nothing cached; it gives -1 for both split
        /// calls and null for measurements.
        /// </summary>
        private class NullTextMeasurementService : ITextMeasurementService
        {
            public void CacheMeasurements(System.Collections.Generic.IEnumerable<TextMeasureRequest> measurement) {}

            public int SplitAt(TextSplitRequest splitRequest)
            {
                return -1;
            }

            public int SplitAtExact(TextSplitRequest splitRequest)
            {
                return -1;
            }

            public bool IsCached(TextMeasureRequest measureRequest)
            {
                return false;
            }

            public TextMeasurement MeasureText(TextMeasureRequest measureRequest)
            {
                return null;
            }
        }

    }
}
