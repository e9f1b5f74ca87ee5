using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace PelteMex.Core
{
    /// <summary>
    /// Animation class for moving points along a path
    /// Basically an animated vector / point.
    /// </summary>
    public class VectorAnimation
    {
        /// <summary>
        /// A point animated over time, either interpolated with easing or pulled by a spring toward
        /// the goal.
        /// </summary>
        protected PointF _start;				// start vector
        protected PointF _cur;					// current vector
        protected PointF _goal;					// goal vector
        protected PointF _velocity;			// velocity for spring animation

        protected AnimStatus _status;			// status flags
        protected int _startTic;				// start time
        protected int _endTic;					// end time
        protected int _totalTics;

        protected AnimFlag _flags;          // animation flags
        protected int _delay;                 // delay before start in milliseconds
        protected int _numLoops;              // number of cycles to animate (if AnimLoop)
        protected int _curLoop;
        protected bool _springing;

        /// <summary>
        /// The spring is integrated in Update as acceleration = -k * (cur - goal) - damping *
        /// velocity.
        /// </summary>
        protected float _springConst = 300.0f;	// spring constant
        protected float _springDamping = 10.0f;	// spring dampening
        /// <summary>
        /// When the acceleration on both axes falls within plus or minus this value, the spring
        /// phase ends.
        /// </summary>
        protected float _springEpsilon = 0.9f;	// how far from start to goal the animation ends

        public AnimStatus Status
        {
            get => _status;
        }

        public PointF Current
        {
            get => _cur;
        }

        public int Loops
        {
            get => _numLoops;
            set => _numLoops = value;
        }

        public int Delay
        {
            get => _delay;
            set => _delay = value;
        }

        public float SpringConstant
        {
            get => _springConst;
            set => _springConst = value;
        }

        public float SpringDamping
        {
            get => _springDamping;
            set => _springDamping = value;
        }

        public float SpringEpsilon
        {
            get => _springEpsilon;
            set => _springEpsilon = value;
        }

        /// <summary>
        /// Copies only settings and the current point. Status, goal, flags and timing start fresh,
        /// and the epsilon goes back to its default.
        /// </summary>
        public VectorAnimation Clone()
        {
            var vm = new VectorAnimation
            {
                _numLoops = _numLoops,
                _delay = _delay,
                _springConst = _springConst,
                _springDamping = _springDamping,
                _cur = _cur,
            };

            return vm;
        }

        /// <summary>
        /// Constructor - Default values for animation.
        /// </summary>
        public VectorAnimation() : this(new PointF(0.0f, 0.0f))
        {
        }

        /// <summary>
        /// Constructor (cont.) - default values for animation.
        /// </summary>
        public VectorAnimation(PointF start) 
        {
            _start = start;
            _cur = start;
        }

        /// <summary>
        /// Test for existence of an animation flag.
        /// </summary>
        /// <param name="flags">Flag to test.</param>
        /// <returns>True if exists, false if not.</returns>
        public bool HasFlag(AnimFlag flags)
        {
            return (_flags & flags) != 0;
        }

        /// <summary>
        /// Test for an existence of an animation status.
        /// </summary>
        /// <param name="status">Status to test.</param>
        /// <returns>True if exists, false if not.</returns>
        public bool HasStatus(AnimStatus status)
        {
            return (_status & status) != 0;
        }

        /// <summary>
        /// Move an animator, with timing in seconds.
        /// </summary>
        /// <param name="delta">MoveBy delta</param>
        /// <param name="fSeconds">Time allotted to move in seconds</param>
        /// <param name="flags">Type of movement.</param>
        public void MoveBy(PointF delta, float fSeconds, AnimFlag flags)
        {
            // Flags
            _status = AnimStatus.None;
            // Every move resets the status, flags and loop count, so starting a new move cancels
            // the one in progress.
            _flags = flags;
            _curLoop = 0;

            // moving
            _start = _cur;
            _goal = _cur;
            _springing = false;

            // select our goal point
            _goal = new PointF(_goal.X + delta.X,  _goal.Y + delta.Y);


            // you may not have moved.
            if (_goal == _cur)
                return;

            // bump
            if (fSeconds > 0.0f)
            {
                _startTic = Environment.TickCount;

                // create a stopping point
                _totalTics = (int)(fSeconds * 1000.0f);
                _endTic = _startTic + _totalTics;

                // move
                _status = AnimStatus.Running;

                // wait
                if (_delay > 0)
                    _status |= AnimStatus.VectorChanged;
            }
            else // immediate set
            {
                // A duration of zero or less jumps straight to the goal with no Running status.
                _cur = _goal;
                _status = AnimStatus.VectorChanged;
            }

            return;
        }

        /// <summary>
        /// MoveBy... floating point version.
        /// </summary>
        /// <param name="fX">Float x val.</param>
        /// <param name="fY">Float y val.</param>
        /// <param name="fSeconds">Seconds of animation.</param>
        /// <param name="flags">Animation flags.</param>
        public void MoveBy(float fX, float fY, float fSeconds, AnimFlag flags)
        {
            var ptDelta = new PointF(fX, fY);

            MoveBy(ptDelta, fSeconds, flags);
        }

        /// <summary>
        /// Move an animator to a point.
        /// </summary>
        /// <param name="pt">Point to move to.</param>
        /// <param name="fSeconds">Seconds to move to.</param>
        /// <param name="flags">Animation flags.</param>
        public void MoveTo(PointF pt, float fSeconds, AnimFlag flags)
        {
            var ptDelta = new PointF(pt.X - _cur.X, pt.Y - _cur.Y);

            MoveBy(ptDelta, fSeconds, flags);
        }

        /// <summary>
        /// Float version.
        /// </summary>
        /// <param name="fX">FLoat X val.</param>
        /// <param name="fY">FLoat Y val./param>
        /// <param name="fSeconds">Seconds of animation.</param>
        /// <param name="flags">Animation flags.</param>
        public void MoveTo(float fX, float fY, float fSeconds, AnimFlag flags)
        {
            // Absolute coordinates, delegated to the point overload of MoveTo.
            var ptDelta = new PointF(fX, fY);

            MoveTo(ptDelta, fSeconds, flags);
        }
        /// <summary>
        /// Perform the animation.
        /// </summary>
        /// <returns>status (also accessible via _status).</returns>
        public AnimStatus Update()
        {
            return Update(Environment.TickCount);
        }

        /// <summary>
        /// Perform the animation with extra information (type int).
        /// </summary>
        /// <param name="curTic">Extra type int information.</param>
        /// <returns>Status(also accessible via _status).</returns>
        public AnimStatus Update(int curTic)
        {
            // When not running, this returns the pending status once and then clears the Result
            // bits, so the next call sees them gone.
            if ((_status & AnimStatus.Running) == 0)
            {
                var stat = _status;
                _status &= ~AnimStatus.Result;

                return stat;
            }

            // Keeps a tick earlier than the start from giving a negative elapsed time.
            if (curTic < _startTic)
                curTic = _startTic;

            if (_delay > 0)
            {
                if (curTic >= (_startTic + _delay))
                {
                    // Once the delay has passed, the timeline restarts from now. The delay is
                    // zeroed, so a later move has none unless Delay is set again.
                    _delay = 0;
                    _startTic = Environment.TickCount;
                    _endTic = _startTic + _totalTics;
                }

                return _status;
            }

            var loopEnabled = false;
            // Loops are counted from 0 to _numLoops inclusive while this flag is computed.
            if (_numLoops > 0 && _curLoop <= _numLoops)
                loopEnabled = true; // loop/bounce enabled (until loops is reached)

            if (curTic >= _endTic)
            {
                // The spring phase starts after the timed move ends and runs until the epsilon
                // test ends it.
                if (!loopEnabled && HasFlag(AnimFlag.Spring) && !_springing)
                {
                    // The velocity is the distance from start to goal over the move's duration in
                    // seconds.
                    _velocity.X = (_goal.X - _start.X) / (_totalTics / 1000.0f);
                    _velocity.Y = (_goal.Y - _start.Y) / (_totalTics / 1000.0f);

                    _startTic = Environment.TickCount;
                    // An end far in the future, so the spring runs until it settles.
                    _endTic = curTic + 1000000;
                    _springing = true;
                }
                else if (HasFlag(AnimFlag.Loop))
                {
                    if (_numLoops > 0 && _curLoop >= _numLoops)
                    {
                        SetPosition(_goal.X, _goal.Y);
                        _status &= ~AnimStatus.Running;
                        EndAnimating(AnimResult.Done);
                    }
                    else
                    {
                        // Loop jumps back to the start and plays the same path again.
                        _cur = _start;
                        _startTic = Environment.TickCount;
                        _endTic = _startTic + _totalTics;
                        _curLoop++;
                        _springing = false;
                    }
                }
                else if (HasFlag(AnimFlag.Bounce))
                {
                    if (_numLoops > 0 && _curLoop >= _numLoops)
                    {
                        _cur = _goal;
                        _status &= ~AnimStatus.Running;
                        EndAnimating(AnimResult.Done);
                    }
                    else
                    {
                        // Bounce swaps the start and goal, so each cycle reverses direction.
                        _cur = _goal;
                        _goal = _start;
                        _start = _cur;
                        _startTic = Environment.TickCount;
                        _endTic = _startTic + _totalTics;
                        _curLoop++;
                        _springing = false;
                    }
                }
                else
                {
                    SetPosition(_goal.X, _goal.Y);
                    _status &= ~AnimStatus.Running;
                    EndAnimating(AnimResult.Done);
                }
            }
            else
            {
                if (_springing)
                {
                    // The step is at most 10 ms, and the elapsed time is integrated in those
                    // steps.
                    float fDeltaSecs = 0.01f;
                    var fTotalSecs = (curTic - _startTic) / 1000.0f;

                    // Each frame integrates only the time since the previous frame.
                    _startTic = curTic;

                    float fTimeStep;
                    if (fDeltaSecs < fTotalSecs)
                        fTimeStep = fDeltaSecs;
                    else
                        fTimeStep = fTotalSecs;

                    // If the elapsed time is zero, the step is zero and the loop body never runs,
                    // so the loop cannot spin forever.
                    for (var fTime = fTotalSecs; fTime > 0.0f; fTime -= fTimeStep)
                    {
                        var accelX = -(_springConst * (_cur.X - _goal.X)) - _springDamping * _velocity.X;
                        var accelY = -(_springConst * (_cur.Y - _goal.Y)) - _springDamping * _velocity.Y;

                        _velocity.X += accelX * fTimeStep;
                        _velocity.Y += accelY * fTimeStep;
                        _cur.X += _velocity.X * fTimeStep;
                        _cur.Y += _velocity.Y * fTimeStep;

                        SetPosition(_cur.X, _cur.Y);

                        if (accelX > -_springEpsilon && accelX < _springEpsilon
                            && accelY > -_springEpsilon && accelY < _springEpsilon)
                        {
                            // Setting the end to now makes the next Update take the
                            // end-of-animation branch. The spring is already active there, so the
                            // move completes.
                            _endTic = curTic;
                        }
                    }
                }
                else
                {
                    // A _totalTics of zero is excluded, because MoveBy only sets Running for a
                    // positive duration.
                    var t = (float)(curTic - _startTic) / (float)_totalTics;
                    if (t > 1.0f) t = 1.0f;
                    if (t < 0.0f) t = 0.0f;

                    const float PI = (float)Math.PI;
                    const float PI_OVER_2 = PI / 2.0f;
                    var fHalf = 0.5f;

                    if (HasFlag(AnimFlag.EaseIn) && HasFlag(AnimFlag.EaseOut))
                    {
                        // Sine ease in and out. t = 0.5 gives (sin 0 + 1) / 2 = 0.5, and the ends
                        // map to 0 and 1.
                        t = ((float)Math.Sin(-PI_OVER_2 + t * PI) + 1.0f) * fHalf;
                    }
                    else if (HasFlag(AnimFlag.EaseIn))
                    {
                        // Ease-in: t = 0 gives 1 + sin(-pi/2) = 0, and t = 1 gives 1.
                        t = 1.0f + (float)Math.Sin(-PI_OVER_2 + t * PI_OVER_2);
                    }
                    else if (HasFlag(AnimFlag.EaseOut))
                    { 
                        // Ease-out: t = 1 gives sin(pi/2) = 1.
                        t = (float) Math.Sin(t * PI_OVER_2);
                    }

                    if (t > 1.0f) t = 1.0f;

                    SetPosition(_start.X + (_goal.X - _start.X) * t, _start.Y + (_goal.Y - _start.Y) * t);
                }
            }

            // Set on every running frame, including the one that ends the animation.
            _status |= AnimStatus.VectorChanged;
            return _status;
        }

        /// <summary>
        /// Add a status for the flags,
        /// </summary>
        /// <param name="status">Status to add.</param>
        protected void AddStatus(AnimStatus status)
        {
            _status |= status;
        }

        /// <summary>
        /// Remove the specified status.
        /// </summary>
        /// <param name="status">Status to remove.</param>
        protected void RemoveStatus(AnimStatus status)
        {
            _status &= ~status;
        }

        /// <summary>
        /// Set the position of the object in this animation.
        /// </summary>
        /// <param name="x">X position to set.</param>
        /// <param name="y">Y position to set.</param>
        /// <returns>True if done, false if not.</returns>
        protected virtual bool SetPosition(float x, float y)
        {
            _cur.X = x;
            _cur.Y = y;

            return true;
        }

        /// <summary>
        /// Handler for the animation end.  Is virtual.
        /// </summary>
        /// <param name="result">Result of the animation.</param>
        protected virtual void EndAnimating(AnimResult result)
        {
        }
    }
}
