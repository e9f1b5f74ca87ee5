/*
 * Reports the current modifier keys by calling a function injected through SetModiferKeysGetting.
 * That call must run before ModifierKeys is read, because invoking the unset delegate throws
 * NullReferenceException.
 */
using System;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    public static class KeyState
    {
        private static Func<Keys> _modifierKeysGetter;

        public static void SetModiferKeysGetting(Func<Keys> getStateGetter)
        {
            _modifierKeysGetter = getStateGetter;
        }

        public static Keys ModifierKeys => _modifierKeysGetter.Invoke();
    }
}
