using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Handle any requested events of the type TArg.
    /// The defined class overrides <see cref="OnEvent"/> to apply any actions when the event is raised.  
    /// </summary>
    public abstract class ElementEventEffect<TArgs> : IElementEventEffect
    {
        /// <summary>
        /// Invoked when the behavior event associated with this instance is raised.
        /// </summary>
        /// <param name="element">The <see cref="FrameworkElement"/> associated with the event invokation.</param>
        /// <param name="args">Event args associated with the behavior event.</param>
        protected abstract void OnEvent(FrameworkElement element, TArgs args);

        void IElementEventEffect.OnEvent(FrameworkElement element, object args)
        {
            // Disabled elements are ignored, so gaze never activates a disabled control.
            if (!this.CanHandleElement(element)) return;

            // The cast throws if the event raises arguments of another type.
            this.OnEvent(element, (TArgs)args);
        }

        /// <summary>
        /// If true, <see cref="OnEvent"/> will be invoked, otherwise nothing will happen.
        /// </summary>
        protected virtual bool CanHandleElement(FrameworkElement element) => element.IsEnabled;
    }

    public abstract class ElementEventEffect<TElement, TArgs> : ElementEventEffect<TArgs> where TElement : FrameworkElement
    {
        /// <summary>
        /// Invoked when the behavior event associated with this instance is raised.
        /// </summary>
        /// <param name="element">The <see cref="FrameworkElement"/> associated with the event invokation, cast to TElement.</param>
        /// <param name="args">Event args associated with the behavior event.</param>
        protected abstract void OnEvent(TElement element, TArgs args);

        protected sealed override void OnEvent(FrameworkElement element, TArgs args)
        {
            this.OnEvent((TElement)element, args);
        }

        /// <summary>
        /// Elements of another type are skipped instead of failing the cast in OnEvent.
        /// </summary>
        protected override bool CanHandleElement(FrameworkElement element) => element is TElement && base.CanHandleElement(element);
    }

    /// <summary>
    /// Invokes the button's command.
    /// </summary>
    public class ActivatableButtonClickEffect : ElementEventEffect<ButtonBase, BehaviorEventArgs>
    {
        protected override void OnEvent(ButtonBase element, BehaviorEventArgs args)
        {
            element.ClickElement();
        }
    }

    public class ActivatableExpanderToggleEffect : ElementEventEffect< System.Windows.Controls.Expander, BehaviorEventArgs>
    {
        protected override void OnEvent(System.Windows.Controls.Expander element, BehaviorEventArgs args)
        {
            var toggleButton = element.GetExpanderHeaderToggleButton();
            if (toggleButton == null) return;

            toggleButton.ClickElement();
        }
    }

    /// <summary>
    /// Selects the tab item.
    /// </summary>
    public class ActivatableTabItemSelectEffect : ElementEventEffect<TabItem, BehaviorEventArgs>
    {
        protected override void OnEvent(TabItem element, BehaviorEventArgs args)
        {
            element.IsSelected = true;
        }
    }

    public class ActivatableComboBoxDropDownEffect : ElementEventEffect<System.Windows.Controls.ComboBox, BehaviorEventArgs>
    {
        protected override void OnEvent(System.Windows.Controls.ComboBox element, BehaviorEventArgs args)
        {
            // Activation toggles, so a second activation closes an open drop-down.
            element.IsDropDownOpen = !element.IsDropDownOpen;
        }
    }

    public class ActivatableListBoxItemSelectEffect : ElementEventEffect<System.Windows.Controls.ListBoxItem, BehaviorEventArgs>
    {
        protected override void OnEvent(System.Windows.Controls.ListBoxItem element, BehaviorEventArgs args)
        {
            // Focus is taken first so keyboard focus follows the gaze selection.
            element.Focus();

            if (element is System.Windows.Controls.ComboBoxItem comboBoxItem)
            {
                var comboBox = element.FindAncestor<System.Windows.Controls.ComboBox>();
                if (comboBox == null) return;

                comboBox.SelectedItem = comboBox.ItemContainerGenerator.ItemFromContainer(comboBoxItem);
                // The drop-down is closed after selecting, matching a mouse pick.
                comboBox.IsDropDownOpen = false;
                return;
            }

            if (element is System.Windows.Controls.ListViewItem listViewItem)
            {
                var listView = element.FindAncestor<System.Windows.Controls.ListView>();
                if (listView == null) return;

                listView.SelectedItem = listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
                return;
            }

            // Plain list items toggle, so a second activation deselects.
            element.IsSelected = !element.IsSelected;
        }
    }

    /// <summary>
    /// Invokes the menu item's command.
    /// </summary>
    public class ActivatableMenuItemClickEffect : ElementEventEffect<MenuItem, BehaviorEventArgs>
    {
        protected override void OnEvent(MenuItem element, BehaviorEventArgs args)
        {
            // The submenu state is toggled before the click so a parent item opens or closes its
            // submenu as well as firing its command.
            element.IsSubmenuOpen = !element.IsSubmenuOpen;
            element.ClickElement();
        }
    }
}
