using System;

namespace Common.NetStandard
{
    /// <summary>
    /// Provides a generic IDisposable.
    /// </summary>
    /// <typeparam name="T">The type of value to be disposed.</typeparam>
    public class Disposer<T>: IDisposable
    {
        private readonly Action<T> _dispose;

        /// <summary>
        /// Gets the values supplied to the constructor.
        /// </summary>
        public T Value { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Disposer{T}"/> class. 
        /// </summary>
        /// <param name="value">The value to give to the dispose delegate.</param>
        /// <param name="dispose">The delegate to call on dispose.</param>
        public Disposer(T value, Action<T> dispose)
        {
            // A null delegate makes Dispose do nothing. Each Dispose call runs the delegate again.
            _dispose = dispose;
            Value = value;
        }

        /// <summary>
        /// Calls the dispose delegate with the value as its argument.
        /// </summary>
        public void Dispose()
        {
            _dispose?.Invoke(Value);
        }
    }

    /// <summary>
    /// Provides a generic IDisposable.
    /// </summary>
    public class Disposer : IDisposable
    {
        private readonly Action _dispose;

        /// <summary>
        /// Initializes a new instance of the <see cref="Disposer"/> class. 
        /// </summary>
        /// <param name="dispose">The delegate to call on dispose.</param>
        public Disposer(Action dispose)
        {
            // A null delegate is allowed, and calling Dispose twice invokes it twice.
            _dispose = dispose;
        }

        /// <summary>
        /// Calls the dispose delegate.
        /// </summary>
        public void Dispose()
        {
            _dispose?.Invoke();
        }
    }
}
