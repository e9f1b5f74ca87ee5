/*
 * Lets subscribers intercept system button presses before the default InputHandler handling.
 * OnHandleSystemButton raises HandleSystemButton with the button and its direction. Only when no
 * subscriber sets Handled does it fall through to OnSysButtonDown or OnSysButtonUp.
 */
using System;

using PelteMex.Atom;

namespace PelteMex.Rubicon.AppManager
{
    public class SystemButtonEventArgs : EventArgs
    {
        public SystemButtonEventArgs(SysButton btn, bool down)
        {
            Btn = btn;
            Down = down;
        }

        public SysButton Btn { get; }

        public bool Down { get; }

        /// <summary>
        /// All subscribers share one args object, so any one setting this suppresses the default
        /// handling even if others leave it false.
        /// </summary>
        public bool Handled { get; set; }
    }

    public class SystemButtonInputFilter : InputHandler
    {
        public event EventHandler<SystemButtonEventArgs> HandleSystemButton;

        protected virtual void OnHandleSystemButton(SysButton btn, bool down)
        {
            SystemButtonEventArgs e = new SystemButtonEventArgs(btn, down);

            if (HandleSystemButton != null)
            {
                HandleSystemButton(this, e);
            }

            if (!e.Handled) 
            { 
                if (down)
                {
                    OnSysButtonDown(btn);
                }
                else
                {
                    OnSysButtonUp(btn);
                }
            } 
        }
    }
}
