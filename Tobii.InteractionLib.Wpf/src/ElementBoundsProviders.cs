/*
 * Supplies screen bounds for elements by type, and each provider states the type it handles and a
 * precedence. Precedence counts the classes from the handled type up to object, so a provider for
 * a more derived type gets a higher number. Expanders are measured by their header toggle button
 * when one is found.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tobii.InteractionLib.Wpf
{
    public abstract class ElementBoundsProviderBase<TElement> : IElementBoundsProvider where TElement : FrameworkElement
    {
        public Type ElementType => typeof(TElement);

        public int Precedense { get; private set; }

        protected ElementBoundsProviderBase()
        {            
            // Counts each type in the inheritance chain, including TElement and object. For
            // example, FrameworkElement gives 6: FrameworkElement, UIElement, Visual,
            // DependencyObject, DispatcherObject and object.
            for (var elementType = ElementType; elementType != null; elementType = elementType.BaseType)
            {
                Precedense++;
            }
        }

        protected abstract System.Windows.Rect TryGetBounds(TElement element);

        Rect IElementBoundsProvider.GetBounds(FrameworkElement element) => GetBounds(element);

        /// <summary>
        /// The cast throws InvalidCastException when an element of another type is passed in.
        /// </summary>
        protected Rect GetBounds(FrameworkElement element) => TryGetBounds((TElement)element);
    }

    public class FrameworkElementBoundsProvider : ElementBoundsProviderBase<FrameworkElement>
    {
        protected override System.Windows.Rect TryGetBounds(FrameworkElement element) => element.GetContentBounds();
    }

    public class ExpanderBoundsProvider : ElementBoundsProviderBase<Expander>
    {
        protected override Rect TryGetBounds(Expander element)
        {
            var toggleButton = element.GetExpanderHeaderToggleButton();
            // Without a header toggle button, the whole expander's bounds are used.
            if (toggleButton == null) return element.GetContentBounds();

            return toggleButton.GetContentBounds();
        }
    }


}
