/*
 * Non-generic provider that gives the generic base a factory building plain WpfInteractor
 * instances.
 */
using System.Windows;
using Tobii.InteractionLib;

namespace Tobii.InteractionLib.Wpf
{
    public class WpfInteractorProvider : WpfInteractorProvider<WpfInteractor>
    {
        public WpfInteractorProvider() : base(CreateInteractorInstance)
        {

        }

        static WpfInteractor CreateInteractorInstance(FrameworkElement element, WpfInteractorAgent<WpfInteractor> sender, string id)
        {
            return new WpfInteractor(element, sender, id);
        }
    }
}
