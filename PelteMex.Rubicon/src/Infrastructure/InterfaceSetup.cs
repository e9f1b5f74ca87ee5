using System;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Input;

namespace PelteMex.Rubicon.Infrastructure
{
    /// <summary>
    /// Readies the engine's static registries before the host builds its container; the
    /// container's modules are the ones in this assembly. Pages are drawn and take input only where
    /// the UI services are registered, so only there are the atom renderers, the input helper
    /// that draws highlights and the scan menu registered.
    /// </summary>
    public static class InterfaceSetup
    {
        public static void Initialize(bool registerUiServices, Action<string> reportProgress)
        {
            if (!registerUiServices)
            {
                return;
            }
            AtomRendererRegistry.Register();
            InputHelperRegistry.Register();
            ScanningHelperFactory.Register(() => new ScanningHelper(InputManager.Instance));
        }
    }
}
