/*
 * Factory methods for the framework's standard exceptions. Each method builds an exception and
 * returns it without throwing, so callers write throw with the result. Reasons that carry
 * parameters go through Format, and the default message texts come from JaltaliaErrors.
 */
using System.ComponentModel;
using System.Globalization;

namespace Jaltalia
{
    /// <summary>
    /// Creates the common exceptions of the framework with their standard messages.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class BasicExceptionBuilder
    {
        /// <summary>
        /// Formats the reason with the parameters in the current culture; without parameters the reason is
        /// returned unchanged.
        /// </summary>
        public static string Format(string reason, params object[] parameters)
            => parameters == null || parameters.Length == 0 ? reason : string.Format(CultureInfo.CurrentCulture, reason, parameters);

        /// <summary>
        /// No message is given, so the exception uses the runtime's default ArgumentNullException
        /// text.
        /// </summary>
        public static Exception ArgumentNull(string argName) => new ArgumentNullException(argName);

        /// <summary>
        /// Format leaves the reason untouched when no parameters are passed, so literal braces in
        /// such a reason cause no format error.
        /// </summary>
        public static Exception ArgumentNull(string argName, string reason, params object[] parameters)
            => new ArgumentNullException(argName, Format(reason, parameters));

        /// <summary>
        /// The parameter name is null, so the exception names no argument and only the formatted
        /// reason describes the range.
        /// </summary>
        public static Exception DataOutOfRange(string reason, params object[] parameters)
            => new ArgumentOutOfRangeException(null, Format(reason, parameters));

        public static ArgumentOutOfRangeException IndexOutOfRange(object value)
            => IndexOutOfRange(value, JaltaliaErrors.IndexOutOfRange);

        /// <summary>
        /// The parameter name is always "index", and the rejected value is kept as the exception's
        /// ActualValue.
        /// </summary>
        public static ArgumentOutOfRangeException IndexOutOfRange(object value, string reason)
            => new ArgumentOutOfRangeException("index", value, reason);

        /// <summary>
        /// The message format gets the value as its first argument and argName as its second.
        /// </summary>
        public static Exception InvalidArgumentValue(string argName, object value)
            => new ArgumentException(Format(JaltaliaErrors.InvalidArgumentValue, value, argName), argName);

        /// <summary>
        /// displayName serves as the parameter name, and the value appears both as ActualValue and
        /// inside the message.
        /// </summary>
        public static Exception InvalidEnumValue(string displayName, object value)
            => new ArgumentOutOfRangeException(displayName, value, Format(JaltaliaErrors.UnknownEnumMember, value));

        public static Exception InvalidOperation() => new InvalidOperationException(JaltaliaErrors.InvalidOperation);

        public static Exception InvalidOperation(string reason, params object[] parameters)
            => new InvalidOperationException(Format(reason, parameters));

        /// <summary>
        /// The inner exception is kept as InnerException, so the original failure stays reachable.
        /// </summary>
        public static Exception InvalidOperation(Exception inner, string reason, params object[] parameters)
            => new InvalidOperationException(Format(reason, parameters), inner);

        public static Exception NotSupported() => new NotSupportedException(JaltaliaErrors.NotSupported);

        public static Exception NotSupported(string reason, params object[] parameters)
            => new NotSupportedException(Format(reason, parameters));

        /// <summary>
        /// The params array named value holds format arguments for reason, so ActualValue stays
        /// unset.
        /// </summary>
        public static ArgumentOutOfRangeException OutOfRange(string argName, string reason, params object[] value)
            => new ArgumentOutOfRangeException(argName, Format(reason, value));

        /// <summary>
        /// For the default branch of a switch that the value should never reach.
        /// </summary>
        public static Exception SwitchClauseDefaultError(object value)
            => new InvalidOperationException($"{JaltaliaErrors.DefaultSwitchCaseHit} ({value?.GetType().Name}: {value})");
    }
}
