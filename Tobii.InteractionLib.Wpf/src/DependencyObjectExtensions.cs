/*
 * Helpers for walking WPF element trees and measuring elements on screen. GetParent and
 * GetChildren choose between the visual and logical trees, and the ancestor, top-level, window and
 * search helpers all walk through them. Bounds are taken in screen pixels via PointToScreen and
 * compared as rectangles, with Rect.Empty meaning the element cannot be measured.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Tobii.InteractionLib.Wpf
{
    internal static class DependencyObjectExtensions
    {
        public static T GetValue<T>(this DependencyObject self, DependencyProperty dp)
        { 
            // Unboxing cast: it throws InvalidCastException when the stored value is not a T, and
            // throws on a null value when T is a value type.
            return (T)self.GetValue(dp);
        }

        public static DependencyObject GetParent(this DependencyObject self)
        { 
            // For visuals, the visual parent is used first and the logical parent only when the
            // visual parent is null. Other objects use only the logical tree.
            return (self is Visual || self is Visual3D)
                ? VisualTreeHelper.GetParent(self) ?? LogicalTreeHelper.GetParent(self)
                : LogicalTreeHelper.GetParent(self);
        }

        public static IEnumerable<DependencyObject> GetChildren(this DependencyObject self)
        {
            // A null object yields an empty sequence instead of throwing.
            if (self == null)
            {
            }
            else if (self is Visual || self is Visual3D)
            {
                // Visuals list only their visual children, with no logical fallback, unlike
                // GetParent.
                var count = VisualTreeHelper.GetChildrenCount(self);

                for (var i = 0; i < count; i++)
                {
                    yield return VisualTreeHelper.GetChild(self, i);
                }
            }
            else
            { 
                foreach (var child in LogicalTreeHelper.GetChildren(self).Cast<DependencyObject>())
                {
                    yield return child;
                }
            }
        }

        public static int GetIndexOfChild(this DependencyObject self, DependencyObject child)
        {
            // A null parent gives index 0. The index is the position in the z-ordered sequence,
            // not the raw child order. For example, a Panel with A (ZIndex 2) then B (ZIndex 0)
            // gives B index 0 and A index 1.
            if (self == null) return 0;

            var i = 0;
            foreach (var currentChild in self.GetOrderedChildren())
            {
                if (currentChild == child) return i;
                i++;
            }

            throw new System.InvalidOperationException("The specified element is not a child of the specified parent.");
        }

        public static IEnumerable<DependencyObject> GetOrderedChildren(this DependencyObject self)
        {
            var children = self.GetChildren();

            if (self is Panel)
            {
                // OrderBy is a stable sort, so children with equal ZIndex keep their tree order.
                // Cast throws if a Panel child is not a UIElement.
                children = children.Cast<UIElement>().OrderBy(child => Panel.GetZIndex(child));
            }

            return children;
        }

        /// <summary>
        /// Recurses up through GetParent until an object has no parent, and returns that root. A
        /// null input returns null.
        /// </summary>
        public static DependencyObject GetTopLevelElement(this DependencyObject self)
        {
            if (self == null) return null;

            var parent = self.GetParent();
            if (parent != null)
            {
                return parent.GetTopLevelElement();
            }

            return self;
        }

        public static Rect GetContentBounds(this FrameworkElement self)
        {
            Rect rect;
            try
            {
                // PointToScreen throws InvalidOperationException when the element is not connected
                // to a presentation source. That case is caught below and returns Rect.Empty.
                var topLeft = self.PointToScreen(new System.Windows.Point(0, 0));
                var bottomRight = self.PointToScreen(new System.Windows.Point(self.ActualWidth, self.ActualHeight));

                // PointToScreen returns screen pixels, the units of the window rectangle that
                // queries use and of the display areas, so the points are taken as they are.
                rect = new Rect(topLeft, bottomRight);
            }
            catch (System.InvalidOperationException)
            {
                return Rect.Empty;
            }
            
            // The size check runs after the corner points were computed. A negative actual size
            // still ends as Rect.Empty.
            if (self.ActualWidth < 0 || self.ActualHeight < 0)
            {
                return Rect.Empty;
            }

            return rect;
        }

        public static bool IntersectsWith(this FrameworkElement self, FrameworkElement other)
        {
            if (other == null)
            {
                return false;
            }

            var otherRect = GetContentBounds(other);
            if (otherRect.IsEmpty)
            {
                return false;
            }

            return IntersectsWith(self, otherRect);
        }

        public static bool IntersectsWith(this FrameworkElement self, Rect bounds)
        {
            // An element that is not in a presentation source cannot be measured on screen, so it
            // never intersects anything.
            if (self == null || PresentationSource.FromVisual(self) == null) return false;
 
            var rect = GetContentBounds(self);
            if (rect.IsEmpty || bounds.IsEmpty) return false;

            // Rect.IntersectsWith also counts edges that only touch as an intersection.
            return rect.IntersectsWith(bounds);
        }

        public static bool TryGetTopLevelWindow(this DependencyObject self, out Window window)
        {
            var topLevelElement = self.GetTopLevelElement();

            // A walk that ends at an adorner continues from the element it decorates, so adorners
            // resolve to that element's window.
            if (topLevelElement is Adorner adorner)
            {
                return adorner.AdornedElement.TryGetTopLevelWindow(out window);
            }

            window = topLevelElement as Window;

            return window != null;
        }

        public static System.IntPtr GetWindowHandle(this DependencyObject self)
        {
            if (self.TryGetTopLevelWindow(out var window))
            {
                var helper = new WindowInteropHelper(window);
                // EnsureHandle creates the native window handle if it does not exist yet, so a
                // window that has not been shown still yields a handle. Objects without a
                // top-level Window get IntPtr.Zero.
                return helper.EnsureHandle();
            }

            return System.IntPtr.Zero;
        }

        public static IEnumerable<DependencyObject> GetAncestors(this DependencyObject self, bool includeSelf = false)
        {
            if (self == null)
            {
                yield break;
            }

            // By default the walk starts at the parent, so the object itself is excluded.
            var current = includeSelf ? self : self.GetParent();
            while (current != null)
            {
                yield return current;
                current = current.GetParent();
            }
        }
        public static DependencyObject FindAncestor(this DependencyObject self, System.Func<DependencyObject, bool> condition)
        {
            // Ancestors are tested nearest first, so the closest match wins. The result is null
            // when none matches.
            return self.GetAncestors().FirstOrDefault(condition);
        }

        public static DependencyObject FindChild(this DependencyObject self, System.Func<DependencyObject, bool> condition)
        {
            // All direct children are tested before any recursion, then each child's subtree is
            // searched in order. A matching direct child therefore wins over a matching grandchild
            // listed earlier.
            var children = self.GetChildren();
            var child = children.FirstOrDefault(condition);
            if (child == null)
            {
                return children.Select(childElement => childElement.FindChild(condition)).FirstOrDefault(foundChild => foundChild != null);
            }
            return child;
        }
    }
}
