/*
 * Contract for computing a FrameworkElement's Rect bounds, tagged with an element Type and a
 * Precedense value.
 */
using System;
using System.Windows;

namespace Tobii.InteractionLib.Wpf
{
    public interface IElementBoundsProvider
    {
        Type ElementType { get; }
        int Precedense { get; }
        Rect GetBounds(FrameworkElement element);
    }
}
