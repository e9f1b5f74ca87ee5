using System.Windows;

namespace Tobii.InteractionLib.Wpf
{
    // Using "Xaml" in property names is conventional in the WPF space since FrameworkElements originate from XAML.
    internal interface IWpfInteractorAgentXaml
    {
        // Finds the WpfInteractor associated with a particular element.
        // Will return null if no such association exists.
        WpfInteractor FindInteractor(FrameworkElement element);

        // Adds a WpfInteractor for a particular FrameworkElement.
        // Returns null if there are no interactive behaviors attached to the element.
        WpfInteractor AddInteractorFor(FrameworkElement element);
    }
}
