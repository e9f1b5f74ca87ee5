/*
 * Contract for reacting to an event on a FrameworkElement, given untyped event arguments.
 */
using System;
using System.Windows;

namespace Tobii.InteractionLib.Wpf
{
    public interface IElementEventEffect
    {
        void OnEvent(FrameworkElement element, Object args);
    }
}
