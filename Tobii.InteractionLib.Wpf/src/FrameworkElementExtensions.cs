using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Provides extensions to the <see cref="System.Windows.FrameworkElement"/> class used by the framework.
    /// </summary>
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Property used to attach an interactor to a framework element.
        /// </summary>
        public static readonly DependencyProperty InteractorProperty = DependencyProperty.RegisterAttached("Interactor",
                                                                                                            typeof (WpfInteractor),
                                                                                                            typeof (WpfInteractor),
                                                                                                            new PropertyMetadata(null));

        /// <summary>
        /// Sets the interactor to use when binding <see cref="IBehavior"/> to a <see cref="System.Windows.FrameworkElement"/>.
        /// </summary>
        /// <param name="element">The element to set the interactor for.</param>
        /// <param name="interactor">The interactor to bind to the element.</param>
        public static void SetInteractor(this FrameworkElement element, WpfInteractor interactor)
        {
            element.SetValue(InteractorProperty, interactor);
        }

        /// <summary>
        /// Gets the interactor to use when binding <see cref="IBehavior"/> to a <see cref="System.Windows.FrameworkElement"/>.
        /// </summary>
        /// <param name="self">The element to get the interactor for.</param>
        public static WpfInteractor GetInteractor(this FrameworkElement self)
        {
            return self.GetValue<WpfInteractor>(InteractorProperty);
        }

        /// <summary>
        /// Enables you to modify an already existing behavior.
        /// </summary>
        /// <typeparam name="TBehavior">The type of the behavior to modify.</typeparam>
        /// <param name="element">The framework element associated with the behavior.</param>
        /// <param name="action">The action to use when modifying the behavior.</param>
        internal static void ModifyBehavior<TBehavior>(this FrameworkElement element, System.Action<TBehavior> action) where TBehavior : class, IBehavior
        {
            var interactor = element.GetInteractor();

            if (interactor == null)
            {
                return;
            }

            interactor.ModifyBehavior(action);
        }

        /// <summary>
        /// Walks up from a non-element node, trying the visual parent first and the logical parent
        /// when there is none, until a FrameworkElement or the root is reached.
        /// </summary>
        private static FrameworkElement GetParent(DependencyObject depObj)
        {
            var parent = DependencyObjectExtensions.GetParent(depObj);

            if (parent is FrameworkElement)
            {
                return parent as FrameworkElement;
            }

            if (parent == null)
            {
                return null;
            }

            return GetParent(parent);
        }
        /// <summary>
        /// Returns the nearest FrameworkElement above this element. The visual tree wins over the
        /// logical tree, so templated parts resolve to their template parent chain rather than
        /// their logical owner.
        /// </summary>
        public static FrameworkElement GetParent(this FrameworkElement self)
        {
            var visualParent = VisualTreeHelper.GetParent(self) ;

            if (visualParent is FrameworkElement)
            {
                return visualParent as FrameworkElement;
            }

            var logicalParent = LogicalTreeHelper.GetParent(self);

            if (logicalParent is FrameworkElement)
            {
                return logicalParent as FrameworkElement;
            }

            // Neither direct parent is a FrameworkElement, so the search climbs past non-element
            // nodes (for example a ContentElement), still preferring the visual path.
            return (visualParent != null)
                ? GetParent(visualParent)
                : (logicalParent != null)
                    ? GetParent(logicalParent)
                    : null;
        }

        /// <summary>
        /// Lazily yields ancestors from nearest to farthest. A null receiver yields nothing instead
        /// of throwing.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetAncestors(this FrameworkElement self, bool includeSelf = false)
        {
            if (self == null)
            {
                yield break;
            }

            FrameworkElement current = includeSelf ? self : self.GetParent();

            while (current != null)
            {
                yield return current;
                current = current.GetParent();
            }
        }

        public static FrameworkElement FindAncestor(this FrameworkElement self, Func<FrameworkElement, bool> condition)
        {
            return self.GetAncestors().FirstOrDefault(condition);
        }

        public static TElement FindAncestor<TElement>(this FrameworkElement self) where TElement : FrameworkElement
        {
            // The cast is unchecked only in form. The predicate admits TElement instances alone,
            // so the result is either null or a TElement.
            return (TElement) self.FindAncestor(element => element is TElement);
        }

        /// <summary>
        /// Returns the highest visual ancestor that still shares this element's window handle, so
        /// an element inside a popup stops at the popup root rather than the owning window.
        /// </summary>
        public static FrameworkElement GetTopLevelElement(this FrameworkElement self)
        {
            if (self == null)
            {
                return null;
            }

            var startingWindowHandle = self.GetWindowHandle();

            // Without a handle (no HwndSource and no window) there is nothing to compare against,
            // so the containing Window is used, which may be null.
            if (startingWindowHandle == IntPtr.Zero)
            {
                return self.GetTopLevelWindow();
            }

            Func<FrameworkElement, FrameworkElement> findRecursive = null;

            findRecursive = element =>
            {
                var parent = VisualTreeHelper.GetParent(element) as FrameworkElement;

                if (parent != null)
                {
                    // Crossing into a different handle means the previous element was the root of
                    // this element's own window.
                    if (parent.GetWindowHandle() != startingWindowHandle)
                    {
                        return element;
                    }

                    return findRecursive(parent);
                }

                return element;
            };

            return findRecursive(self);
        }

        public static Window GetTopLevelWindow(this FrameworkElement self)
        {
            return Window.GetWindow(self);
        }

        /// <summary>
        /// Falls back to the containing Window's handle when the element is not presented through
        /// an HwndSource. IntPtr.Zero means no window could be found.
        /// </summary>
        public static IntPtr GetWindowHandle(this FrameworkElement element)
        {
            var source = PresentationSource.FromVisual(element) as HwndSource;

            if (source == null)
            {
                var window = element.GetTopLevelWindow();
                return (window == null) ? IntPtr.Zero : window.GetHandle();
            }

            return source.Handle;
        }
    }
}
