using System.ComponentModel;

namespace Jaltalia.Diagnostics
{
    /// <summary>
    /// Disposable, so each logger instance is scoped and must be disposed when the work ends.
    /// </summary>
    public interface IMethodLogger : System.IDisposable
    {
        /// <summary>
        /// If a method execution takes longer than this then it is logged.
        /// </summary>
        System.TimeSpan MaxExecutionDuration { get; set; }

        string EndpointAddress { get; set; }

        void LogWarning([Localizable(false)]string message);

        void LogWarning(System.Exception exception);

        void LogError(System.Exception exception);

        /// <summary>
        /// executionStep names where in the method the failure happened.
        /// </summary>
        void LogError(System.Exception exception,
            string executionStep);
        /// <summary>
        /// locals carries extra values to record along with the exception.
        /// </summary>
        void LogError(System.Exception exception,
            string executionStep,
            params object[] locals);

        /// <summary>
        /// Returns the exception to throw, which may differ from the one passed in.
        /// </summary>
        System.Exception FilterException(System.Exception exception);

        /// <param name="result">May be null.</param>
        TResult LogResult<TResult>(TResult result);
    }
}
