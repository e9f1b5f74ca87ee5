/*
 * Turns a flat set of interactors into a list where each parent comes before its children, and
 * splits event ids at the first '/' into an agent part and an interactor part. BuildInteractorTree
 * follows each interactor's parent chain through the given lookup until it reaches the root id or
 * an id already added, so no id is listed twice.
 */
using System;
using System.Collections.Generic;

namespace Tobii.InteractionLib.Wpf
{
    internal static class InteractorAgentHelper
    {
        public delegate bool TryGetInteractorDelegate(string interactorId, out IInteractor interactor);

        public static IEnumerable<IInteractor> BuildInteractorTree(IEnumerable<IInteractor> interactors, TryGetInteractorDelegate tryGetInteractor)
        {
            var ubrella = new List<IInteractor>();
            var addedInteractorIds = new HashSet<string>();

            foreach (var interactor in interactors)
            {
                if (addedInteractorIds.Contains(interactor.Id))
                {
                    continue;
                }

                var newInteractors = new Stack<IInteractor>();
                newInteractors.Push(interactor);
                addedInteractorIds.Add(interactor.Id);

                var parentId = interactor.ParentId;
                while (!IsRootInteractor(parentId) && !addedInteractorIds.Contains(parentId))
                {
                    IInteractor parent;
                    if (!tryGetInteractor(parentId, out parent))
                    {
                        // If any parent cannot be found, the whole result is dropped and an empty
                        // list is returned.
                        return new List<IInteractor>();
                    }
                    newInteractors.Push(parent);
                    addedInteractorIds.Add(parentId);

                    parentId = parent.ParentId;
                }

                // A stack yields the last item pushed first, so the chain C→B→A is added as A, B,
                // C.
                ubrella.AddRange(newInteractors);
            }

            return ubrella;
        }

        private static bool IsRootInteractor(string parentId)
        {
            return parentId == Literals.RootId;
        }

        public static string GenerateInteractorId()
        {
            return Guid.NewGuid().ToString("D");
        }

        public static string GetAgentIdForEvent(InteractionEvent interactionEvent)
        {
            // The id must contain a '/'. The agent id is the text before the first one.
            return interactionEvent.InteractorId.Substring(0, interactionEvent.InteractorId.IndexOf(Separator));
        }

        public static string GetInteractorIdForEvent(InteractionEvent interactionEvent)
        {
            // This takes everything after the first '/', so "a/b/c" gives "b/c". With no
            // separator, IndexOf gives -1 and the whole id is returned.
            return interactionEvent.InteractorId.Substring(interactionEvent.InteractorId.IndexOf(Separator) + 1);
        }

        private const char Separator = '/';
    }
}
