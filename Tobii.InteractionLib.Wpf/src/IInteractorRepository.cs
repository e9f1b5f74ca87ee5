/*
 * A mutable interactor store built on IInteractorProvider, offering add, remove by id, clear and
 * predicate search; the generic form adds typed Add and Find overloads.
 */
using System;
using System.Collections.Generic;

namespace Tobii.InteractionLib.Wpf
{
    public interface IInteractorRepository : IInteractorProvider
    {
        void Add(IInteractor interactor);

        void Remove(string interactorId);

        void Clear();

        IEnumerable<IInteractor> Find(Func<IInteractor, bool> predicate);
    }

    public interface IInteractorRepository<TInteractor> : IInteractorRepository where TInteractor : IInteractor
    {
        void Add(TInteractor interactor);

        IEnumerable<TInteractor> Find(Func<TInteractor, bool> predicate);
    }
}
