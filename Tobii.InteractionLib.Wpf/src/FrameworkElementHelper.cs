/*
 * Helpers for driving WPF controls from code. One finds the first ToggleButton inside an
 * Expander's visual tree. The other invokes a control's non-public OnClick method through
 * reflection.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Tobii.InteractionLib.Wpf
{
    internal static class FrameworkElementHelper
    {
        /// <summary>
        /// Depth-first search through the visual tree. The element itself is tested first, then
        /// each child subtree in index order, so the first ToggleButton found in that order is
        /// returned. It returns null when the subtree has none.
        /// </summary>
        private static ToggleButton FindExpanderHeaderToggleButton(DependencyObject element)
        {
            var res = element as ToggleButton;

            if (res != null)
            {
                return res;
            }

            var childrenCount = VisualTreeHelper.GetChildrenCount(element);

            for (var i = 0; i < childrenCount; i++)
            {
                res = FindExpanderHeaderToggleButton(VisualTreeHelper.GetChild(element, i));
                // Stop at the first match. Otherwise a later child without a ToggleButton would
                // overwrite res with null.
                if (res != null)
                {
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Starts at the expander itself, so any ToggleButton reached first in its template is the
        /// one returned.
        /// </summary>
        public static ToggleButton GetExpanderHeaderToggleButton(this Expander expander)
        {
            return FindExpanderHeaderToggleButton(expander);
        }


        /// <summary>
        /// Runs the element's own click handling as if the user had clicked it.
        /// </summary>
        public static void ClickElement(this FrameworkElement element)
        {
            try
            {
                // Looks up a non-public instance method named OnClick by name. Elements without
                // one are left untouched. Any exception from the lookup or the call is caught and
                // ignored.
                var mi = element.GetType().GetMethod("OnClick",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (mi != null)
                {
                    mi.Invoke(element, null);
                }
            }
            catch { }
        }
    }
}
