/*
 * Keeps a fixed snapshot of an interactor that has been removed, so its removal can still be
 * reported after the live object is gone. The constructor copies the source's Id, ParentId,
 * WindowId and current bounds, and marks the snapshot as deleted. Two snapshots are equal when the
 * three ids and the bounds match, and the hash and checksum are built from the same values.
 */
using System;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    internal sealed class DeletedInteractor : Interactor, IEquatable<DeletedInteractor>
    {
        /// <summary>
        /// Filled once in the constructor, so later changes to the source interactor's bounds never
        /// reach this snapshot.
        /// </summary>
        private readonly Rectangle _bounds;

        public DeletedInteractor(IInteractor interactor)
            : base(interactor.Id)
        {
            IsDeleted = true;
            ParentId = interactor.ParentId;
            WindowId = interactor.WindowId;
            _bounds = interactor.GetBounds();
        }

        protected override int GetAdditionalChecksumData()
        {
            // Multiplication binds tighter than XOR, so this is (base * 4049) ^ GetHashCode(). It
            // mixes the snapshot's ids and bounds into the inherited checksum.
            return base.GetAdditionalChecksumData() * 4049 ^ GetHashCode();
        }

        public override Rectangle GetBounds()
        {
            return _bounds;
        }

        public bool Equals(DeletedInteractor other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality here rests on the ids and the captured bounds.
            return Equals(Id, other.Id) && Equals(ParentId, other.ParentId) && Equals(WindowId, other.WindowId) && _bounds.Equals(other._bounds);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Because the class is sealed, the exact-type check passes only for another
            // DeletedInteractor.
            return obj.GetType() == GetType() && Equals((DeletedInteractor)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Id.GetHashCode() * 397;
                // If ParentId is null, the lifted XOR yields null. The running value is then
                // replaced by the empty string's hash rather than combined with it, and is
                // multiplied by 397 afterwards.
                hashCode = ((hashCode ^ ParentId?.GetHashCode()) ?? string.Empty.GetHashCode()) * 397;
                hashCode = ((hashCode ^ WindowId?.GetHashCode()) ?? string.Empty.GetHashCode()) * 397;
                return (hashCode ^ _bounds.GetHashCode());
            }
        }
    }
}
