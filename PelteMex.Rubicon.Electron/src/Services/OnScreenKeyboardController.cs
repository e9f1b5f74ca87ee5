/*
 * Fulfils the on-screen keyboard interface without any behaviour: show, hide and set-receiver
 * calls do nothing, and the keyboard is always reported as not focused.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Differentiators;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService("OnScreenKeyboardControllerServiceConfig")]
  public class OnScreenKeyboardController : IOnScreenKeyboardController
  {
    public void ShowKeyboard(KeyboardIntent intent)
    {
    }

    public void HideKeyboard()
    {
    }

    public void SetInputReceiver(IOnScreenKeyboardInput inputReceiver)
    {
    }

    /// <summary>
    /// Returns false rather than null, so callers always get a definite answer of no focus.
    /// </summary>
    public bool? KeyboardHasFocus => false;
  }
}
