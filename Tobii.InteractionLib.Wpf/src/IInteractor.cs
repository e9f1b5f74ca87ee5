/*
 * Interactor contracts: each exposes ids, window, Z, deleted and enabled flags, bounds, a mask
 * with nullable MaskBounds, and behaviors, and is checksummable. The cached-bounds variant adds
 * change events and a deletion setter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    public interface ICachedBoundsInteractor : IInteractor
    {
        event EventHandler CachedBoundsChanged;
        event EventHandler AnyDataChanged;

        Rectangle CachedBounds { get; }

        void SetIsDeleted(bool isDeleted);
    }

    public interface IInteractor : IChecksummable
    {
        string Id { get; }
        string ParentId { get; }
        string WindowId { get; }
        double Z { get; }

        bool IsDeleted { get; }
        bool IsEnabled { get; }

        Rectangle GetBounds();
        IEnumerable<IBehavior> Behaviors { get; }

        IMask Mask { get; }
        Rectangle? MaskBounds { get; }

        bool TryGetBehavior(BehaviorType behaviorType, out IBehavior behavior);

        void HandleEvent(InteractionEvent interactionEvent);
    }

    /// <summary>
    /// A mask sized by ColumnCount and RowCount, with its raw Data bytes, and also checksummable.
    /// </summary>
    public interface IMask : IChecksummable
    {
        int ColumnCount { get; }
        int RowCount { get; }

        byte[] Data { get; }
    }
}
