/*
 * Lists the kinds of Electron process: None, Main and Renderer.
 */
namespace PelteMex.Rubicon.Electron
{
    public enum ElectronProcessType
    {
        None,
        Main,
        Renderer,
    }
}
