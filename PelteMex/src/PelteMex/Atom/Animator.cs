using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// An object with an animated position, scale and rotation; Update moves each one on to the
    /// given tick and reports what changed.
    /// </summary>
    public class Animator
    {
        protected VectorAnimation _animPos = new VectorAnimation();
        protected VectorAnimation _animScale = new VectorAnimation(new PointF(1, 1));
        // The rotation in degrees is kept in X.
        protected VectorAnimation _animRot = new VectorAnimation();
        protected AnimStatus _status;

        public virtual Point Position
        {
            get { return Point.Round(_animPos.Current); }
            set { _animPos.MoveTo(value, 0, 0); }
        }

        public virtual PointF Scale
        {
            get { return _animScale.Current; }
            set { _animScale.MoveTo(value, 0, 0); }
        }

        public virtual float Rotation
        {
            get { return _animRot.Current.X; }
            set { _animRot.MoveTo(value, 0, 0, 0); }
        }

        public AnimStatus Status
        {
            get { return _status; }
        }

        public void MoveTo(Point position, float seconds, AnimFlag flags)
        {
            _animPos.MoveTo(position, seconds, flags);
            _status |= _animPos.Status;
        }

        public void ScaleTo(PointF scale, float seconds, AnimFlag flags)
        {
            _animScale.MoveTo(scale, seconds, flags);
            _status |= _animScale.Status;
        }

        public void RotateTo(float degrees, float seconds, AnimFlag flags)
        {
            _animRot.MoveTo(degrees, 0, seconds, flags);
            _status |= _animRot.Status;
        }

        /// <summary>
        /// Moves every animation on to curTic; the result holds Running while any still runs.
        /// </summary>
        public virtual AnimStatus Update(int curTic)
        {
            _status = _animPos.Update(curTic) | _animScale.Update(curTic) | _animRot.Update(curTic);
            return _status;
        }
    }
}
