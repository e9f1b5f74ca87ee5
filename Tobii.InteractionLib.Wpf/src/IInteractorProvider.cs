/*
 * Contract for finding interactors that intersect a rectangle asynchronously, with cancellation,
 * and for looking one up by id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Tobii.InteractionLib.Wpf
{
    public interface IInteractorProvider
    {
        Task<IEnumerable<IInteractor>> FindIntersectingAsync(Rectangle rect, CancellationToken cancellationToken);

        bool TryGet(string id, out IInteractor interactor);
    }
}
