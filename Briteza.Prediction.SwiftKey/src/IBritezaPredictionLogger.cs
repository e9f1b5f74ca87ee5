namespace Briteza.Prediction
{
    using System;

    /// <summary>
    /// Logs the errors of the prediction engines.
    /// </summary>
    public interface IBritezaPredictionLogger
    {
        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogAndTrackError(string message);

        /// <summary>
        /// Logs an exception with a message.
        /// </summary>
        /// <param name="exception">The exception; may be null.</param>
        /// <param name="message">The message.</param>
        void LogAndTrackError(Exception exception, string message);
    }
}
