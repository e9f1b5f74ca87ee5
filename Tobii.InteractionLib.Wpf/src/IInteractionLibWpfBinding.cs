using System;
using System.Threading.Tasks;
using System.Windows;

namespace Tobii.InteractionLib.Wpf
{
    public interface IInteractionLibWpfBinding : IDisposable
    {
        /// <summary>
        /// Searches within the given bounds and reports a Result when the work completes.
        /// </summary>
        Task<Result> Update(Rectangle interactorSearchBounds);

        // Takes care of binding interactors in the window with this context as they are added.
        WpfInteractorAgent AddWindow(Window window);
    }
}
