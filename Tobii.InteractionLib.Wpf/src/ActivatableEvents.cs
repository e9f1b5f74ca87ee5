/*
 * Declares the callback that reports an interactor's tentative and full activation focus state.
 */
using System.Collections.Concurrent;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    public delegate void ActivationFocusChangedCallback(string interactorId, bool hasTentativeActivationFocus, bool hasActivationFocus);
}
