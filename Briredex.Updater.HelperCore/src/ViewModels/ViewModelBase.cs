/*
 * Common ReactiveObject base that gives view models change notification such as
 * RaiseAndSetIfChanged.
 */
using ReactiveUI;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
        public ViewModelBase()
        {
        }
    }

}
