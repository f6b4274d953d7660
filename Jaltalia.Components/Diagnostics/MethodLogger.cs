/*
 * Wraps one call of an enum-identified method with logging: the static Get factory builds a
 * per-call MethodLoggerImplementation whose constructor logs the start and bumps performance
 * counters. While the call runs, LogResult, LogWarning and LogError add entries, and
 * FilterException logs a failure under a fresh GUID and turns it into the exception handed to the
 * caller. Dispose must run when the call ends; it writes the finishing line unless LogResult
 * already did, warns on slow calls and feeds the SQL duration log. Limits come from static fields
 * read once per enum type from the client or server configuration section.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using Jaltalia.Configuration;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using System.ServiceModel;
using Jaltalia;
using Jaltalia.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace Jaltalia.Diagnostics
{
	/// <summary>
	/// Provides method loggers.
	/// </summary>
	public static class MethodLogger
	{
		/// <summary>
		/// Retrieves the content of a request, read from its input stream if there is one.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="encoding">The encoding of the input stream.</param>
		/// <returns>
		/// The request content.
		/// </returns>
		private static string? RequestToString(object? request, Encoding encoding)
		{
			// GetPropertyValueOrDefault looks up a property named InputStream of type Stream; a
			// null request skips the lookup and yields null.
			var inputStream = request != null ? request.GetPropertyValueOrDefault<Stream>("InputStream") : null;
			if (inputStream == null)
			{
				// With no input stream the request's own ToString is the content, and a null
				// request gives null.
				return request?.ToString();
			}

			// The reader is disposed on return, and because leaveOpen is not set this also closes
			// inputStream.
			using var reader = new StreamReader(inputStream, encoding);
			return reader.ReadToEnd();
		}

        /// <summary>
        /// Creates a method logger.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="parameters">The method parameters for logging.</param>
        /// <returns>
        /// A method logger.
        /// </returns>
        public static IMethodLogger Get<TMethod>(TMethod method, JaltaliaLog logger, params object[] parameters)
        where TMethod : struct, Enum
        {
			// Passing null as the exception type makes FilterException fall back to
			// ApplicationException for business errors.
			return Get<TMethod>(null, method, logger, parameters);
        }

		/// <summary>
		/// Creates a method logger.
		/// </summary>
		/// <param name="applicationSpecificExceptionType">The application-specific business exception type.</param>
		/// <param name="method">The method.</param>
		/// <param name="logger">The logger.</param>
		/// <param name="parameters">The method parameters for logging.</param>
		/// <returns>
		/// A method logger.
		/// </returns>
		public static IMethodLogger Get<TMethod>(Type applicationSpecificExceptionType, TMethod method, JaltaliaLog logger, params object[] parameters)
		where TMethod : struct, Enum
		{
			// Each call gets a new instance, and its constructor writes the start entry
			// immediately, so Get should be called at method entry.
			return new MethodLoggerImplementation<TMethod>(applicationSpecificExceptionType, method, logger, parameters);
		}

        #region Nested MethodLogger

        /// <summary>
        /// Disposable per-call logger; static fields are per closed generic type, so each TMethod
        /// enum reads configuration and owns its default counter separately.
        /// </summary>
        internal sealed class MethodLoggerImplementation<TMethod> : IMethodLogger where TMethod : struct, Enum
        {
            /// <summary>
            /// The client section wins over the server section; with neither present output is cut
            /// at 1024 characters.
            /// </summary>
            private static readonly int maxParameterLengthForLogging =
                JaltaliaClientConfigurationSection.IsAvailable
                    ? JaltaliaClientConfigurationSection.Settings.MaxParameterLengthForLogging
                    : JaltaliaServerConfigurationSection.IsAvailable
                        ? JaltaliaServerConfigurationSection.Settings.MaxParameterLengthForLogging
                        : 1024;

            /// <summary>
            /// Configured values are in seconds; with no section a call is slow after 15 seconds.
            /// </summary>
            private static readonly TimeSpan defaultMaxExecutionDuration = TimeSpan.FromSeconds(
                JaltaliaClientConfigurationSection.IsAvailable
                    ? JaltaliaClientConfigurationSection.Settings.WcfMaxDuration
                    : JaltaliaServerConfigurationSection.IsAvailable
                        ? JaltaliaServerConfigurationSection.Settings.WcfMaxDuration
                        : 15);

			/// <summary>
			/// Details are on unless a client section exists and turns them off, so server-only and
			/// unconfigured processes log parameter values.
			/// </summary>
			private static readonly bool DefaultLogDetails = !JaltaliaClientConfigurationSection.IsAvailable || JaltaliaClientConfigurationSection.Settings.WcfLogDetails;

			/// <summary>
			/// Stays null when no server threshold is configured, which turns off the SQL duration
			/// check in Dispose.
			/// </summary>
			private static readonly JaltaliaLog? sqlDurationLogger;
			private static readonly TimeSpan sqlDurationThreshold;
			private static readonly string[] sqlDurationMethods;
			private static readonly string[] sqlDurationExcludedTables;

			/// <summary>
			/// Counter for the enum's default value, created on first use and shared by all
			/// instances of this TMethod.
			/// </summary>
			private static JaltaliaPerformanceCounter? defaultCounter;

			static MethodLoggerImplementation()
			{
				// The threshold is nullable; leaving it unset disables SQL duration logging for
				// the whole process.
				if (JaltaliaServerConfigurationSection.IsAvailable && JaltaliaServerConfigurationSection.Settings.SqlDurationThreshold != null)
				{
					sqlDurationLogger = new("SqlDuration");
					sqlDurationThreshold = TimeSpan.FromSeconds(JaltaliaServerConfigurationSection.Settings.SqlDurationThreshold.Value);
					sqlDurationMethods = new[] { "ExecuteNonQuery", "ExecuteProcedure", "QueryData", "QueryObjects", "QueryScalar", "SerializeObjects", "UpdateData" };
					// "Orders, Customers" becomes ["Orders", "Customers"]; empty segments from
					// ",," are dropped before trimming.
					sqlDurationExcludedTables = JaltaliaServerConfigurationSection.Settings.SqlDurationExcludedTables.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim()).ToArray();
				}
				else
				{
					// MaxValue keeps the time > threshold comparison false as a second guard
					// besides the null logger.
					sqlDurationThreshold = TimeSpan.MaxValue;
					sqlDurationMethods = Array.Empty<string>();
					sqlDurationExcludedTables = Array.Empty<string>();
				}
			}

			/// <summary>
			/// Starts from the configured default; callers may raise it before Dispose compares it
			/// with the elapsed time.
			/// </summary>
			public TimeSpan MaxExecutionDuration { get; set; }
            public bool LogDetails { get; set; }

            private readonly Type? applicationSpecificExceptionType;
            private readonly JaltaliaLog? logger;
            private readonly string name;
            /// <summary>
            /// Captured when the instance is created, so all reported durations include the
            /// constructor's own logging.
            /// </summary>
            private readonly DateTime startTime = DateTime.UtcNow;
            /// <summary>
            /// Set by LogResult so Dispose does not write a second finishing line.
            /// </summary>
            private bool resultWritten;
            private readonly object?[] methodParameters;
            public string? EndpointAddress { get; set; }

            internal MethodLoggerImplementation(Type? applicationSpecificExceptionType, TMethod method, JaltaliaLog? logger, params object?[] parameters)
            {
				this.applicationSpecificExceptionType = applicationSpecificExceptionType;

                MaxExecutionDuration = defaultMaxExecutionDuration;
                LogDetails = DefaultLogDetails;
                this.logger = logger;
                this.methodParameters = parameters;
                // The name appears in every message and is matched against sqlDurationMethods by
                // string, so renaming an enum member changes that matching.
                name = Enum.GetName(typeof(TMethod), method)!;

				if (logger?.IsInfoEnabled == true)
				{
					// Parameters go through WriteParameters, so they are empty when LogDetails is
					// off and truncated otherwise.
					logger.InfoFormat("Starting: {0}({1})", name, WriteParameters(parameters));
				}

				// Counters are touched only when warnings are enabled and the enum type carries
				// JaltaliaPerformanceCategoryAttribute directly.
				if (logger?.IsWarnEnabled == true && typeof(TMethod).IsDefined(typeof(JaltaliaPerformanceCategoryAttribute), false))
				{
					if (defaultCounter == null)
					{
						defaultCounter = JaltaliaPerformanceCounter.Get(default(TMethod));
					}

					// Increment the default counter and the specific counter
					defaultCounter.Increment();
					// The per-member counter is looked up on every call, while the default counter
					// is cached.
					JaltaliaPerformanceCounter.Get(method).Increment();
				}

				EndpointAddress = "localhost";
			}

			/// <summary>
			/// Returns its argument unchanged so a return expression can be wrapped; result reaches
			/// WriteParameters as a one-element array, so a null result is written as &lt;null&gt;.
			/// </summary>
			public TResult LogResult<TResult>(TResult result)
            {
                if (logger != null && logger.IsInfoEnabled)
                {
					var executionTime = DateTime.UtcNow - startTime;
					logger.InfoFormat("Finishing: {0}({1}) - {2} - {3} - Result: {4}", name, WriteParameters(methodParameters), executionTime, EndpointAddress, WriteParameters(result));
                }
                // Set even when Info is disabled, so Dispose also skips its finishing line in that
                // case.
                resultWritten = true;

                return result;
            }

            public void LogWarning(string message)
            {
                if (logger == null || !logger.IsWarnEnabled) return;

                // Formatting parameters can throw; a non-fatal failure is logged as a shorter
                // warning instead of propagating out of the logging call.
                try
                {
                    string parameters = WriteParameters(methodParameters);
                    logger.WarnFormat(LogMessages.WarningInMethod, name, parameters, message);
                }
                catch (Exception ex) when (!ex.IsFatal())
                {
                    logger.WarnFormat(ex, "LogWarning failed -  Method: '{0}' - Message: '{1}'", name, message);
                }
            }

            public void LogWarning(Exception exception)
            {
                if (logger == null || !logger.IsWarnEnabled) return;

                try
                {
                    // GetLogMessage with no step or locals picks the plain ErrorInMethod template.
                    logger.Warn(GetLogMessage(), exception);
                }
                catch (Exception ex) when (!ex.IsFatal())
                {
                    logger.WarnFormat(exception, "LogWarning failed - Method: '{0}' - Inner: '{1}'", name, ex);
                }
            }

            public void LogError(Exception exception)
            {
                LogError(exception, null, null);
            }

            public void LogError(Exception exception, string? executionStep)
            {
                LogError(exception, executionStep, null);
            }

            /// <summary>
            /// executionStep and locals only choose which template GetLogMessage uses; the
            /// exception is attached unchanged.
            /// </summary>
            public void LogError(Exception exception, string? executionStep, params object?[]? locals)
            {
                if (logger == null || !logger.IsErrorEnabled) return;

                try
                {
                    logger.Error(GetLogMessage(executionStep, locals), exception);
                }
                catch (Exception ex) when (!ex.IsFatal())
                {
                    logger.WarnFormat(exception, "LogError failed - Method: '{0}' - Inner: '{1}'", name, ex);
                }
            }

			/// <summary>
			/// Logs the failure under a new GUID and returns what the caller should rethrow: the
			/// original exception for trusted clients, otherwise a new instance of the business
			/// type built through its string constructor.
			/// </summary>
			public Exception FilterException(Exception exception)
			{
				if (exception == null) throw new ArgumentNullException(nameof(exception));

				// Stays empty when neither a WCF operation context nor a host context supplies the
				// request.
				var requestContent = string.Empty;
				if (OperationContext.Current is not null)
				{
					// Mono cannot print a message whose body the operation has already read.
					try { requestContent = OperationContext.Current.RequestContext.RequestMessage.ToString(); }
					catch (InvalidOperationException) { }
				}
				else if (CallContext.HostContext is { } hostContext)
				{
					// In a hosted context the request object's Request property is read as UTF-8
					// text.
					requestContent = RequestToString(hostContext.GetPropertyValueOrDefault<object>("Request"), Encoding.UTF8);
				}

				// The same GUID goes into both log entries and into the message returned to
				// untrusted clients, so a reported error can be matched to the log.
				var guid = Guid.NewGuid().ToString();
                // Business errors are instances of the application type or its subclasses,
                // ApplicationException or NoNullAllowedException; they are logged at Info, not
                // Error, and keep their own message.
                if (applicationSpecificExceptionType?.IsAssignableFrom(exception.GetType()) == true || exception is ApplicationException || exception is NoNullAllowedException)
                {
                    logger?.Info(guid, exception);
					logger?.InfoFormat(LogMessages.ErrorInMethodWithGuid, guid, GetLogMessage(), requestContent);
                    return EnvironmentHelper.IsTrustedClient
                        ? exception
                        : (Exception)Activator.CreateInstance(applicationSpecificExceptionType ?? typeof(ApplicationException), exception.Message)!;
				}

				// A failure while logging is swallowed so the filtered exception is still
				// returned.
				try
				{
					logger?.Error(guid, exception);
					logger?.ErrorFormat(LogMessages.ErrorInMethodWithGuid, guid, GetLogMessage(), requestContent);
				}
				catch (Exception innerException) when (!innerException.IsFatal())
				{
				}

				// Unexpected errors reach untrusted clients only as the generic
				// UnexpectedException text carrying the GUID, never the original message.
				return EnvironmentHelper.IsTrustedClient
                    ? exception
                    : (Exception)Activator.CreateInstance(applicationSpecificExceptionType ?? typeof(ApplicationException), JaltaliaErrors.UnexpectedException.FormatWith(guid))!;
            }

            /// <summary>
            /// Retrieves the log message (method name with signature).
            /// </summary>
            /// <param name="executionStep">The current execution step.</param>
            /// <param name="locals">The local variables while executing in the method.</param>
            /// <returns>
            /// A log message string containing the method name with signature.
            /// </returns>
            private string GetLogMessage(string? executionStep = null, object?[]? locals = null)
            {
                string? parameters = WriteParameters(methodParameters);
                // Four templates by which extras are present: with step "Load" and no locals the
                // ErrorInMethodStep template is used; with both, ErrorInMethodStepLocals.
                if (executionStep.IsNullOrEmpty() && locals.IsNullOrEmpty())
                {
                    return LogMessages.ErrorInMethod.FormatWith(name, parameters, EndpointAddress);
                }
                else if (locals.IsNullOrEmpty())
                {
                    return LogMessages.ErrorInMethodStep.FormatWith(name, parameters, executionStep, EndpointAddress);
                }
                else if (executionStep.IsNullOrEmpty())
                {
                    return LogMessages.ErrorInMethodLocals.FormatWith(name, parameters, WriteParameters(locals), EndpointAddress);
                }
                else
                {
                    return LogMessages.ErrorInMethodStepLocals.FormatWith(name, parameters, executionStep, WriteParameters(locals), EndpointAddress);
                }
            }

            /// <summary>
            /// Retrieves the string representation of method parameters.
            /// </summary>
            /// <param name="logParameters">The log parameters.</param>
            /// <returns>
            /// A string representation of method parameters.
            /// </returns>
            private string? WriteParameters(params object?[]? logParameters)
            {
                // Disabled details, null and empty arrays all give an empty string, not null.
                if (!LogDetails || logParameters.IsNullOrEmpty()) return string.Empty;

                var builder = new StringBuilder(logParameters.Length * 20);
                bool delimiter = false;

                foreach (object? parameter in logParameters)
                {
                    if (delimiter)
                    {
                        builder.Append(", ");
                    }
                    else
                    {
                        delimiter = true;
                    }

                    // The limit is checked before each parameter, so one long value can overshoot;
                    // the final trim cuts it back.
                    if (builder.Length > maxParameterLengthForLogging)
                    {
                        break;
                    }

                    if (parameter is null)
                    {
                        builder.Append("<null>");
                    }
                    else if (parameter is string stringParameter)
                    {
                        builder.Append('"').Append(stringParameter).Append('"');
                    }
                    else if (parameter is IEnumerable enumerable)
                    {
                        // Update containers are enumerable but are serialized whole rather than
                        // item by item.
                        if (enumerable is IUpdateDatabaseContainer)
                        {
							builder.Append(SerializationHelper.ToString(parameter));
						}
                        else
                        {
                            WriteEnum(builder, enumerable);
                        }
                    }
                    else
                    {
                        builder.Append(SerializationHelper.ToString(parameter));
                    }
                }

                // With a 1024 limit and 1200 characters built, the output becomes the first 1024
                // characters plus "...", 1027 in total.
                if (builder.Length > maxParameterLengthForLogging)
                {
                    builder.Length = maxParameterLengthForLogging;
                    builder.Append("...");
                }

                return builder.ToString();
            }

            /// <summary>
            /// Write an enumerable to a StringBuilder.
            /// </summary>
            /// <param name="builder">The StringBuilder.</param>
            /// <param name="parameter">The enumerable.</param>
            private static void WriteEnum(StringBuilder builder, IEnumerable parameter)
            {
                // An extra enumerator is created only to test for emptiness; an empty sequence is
                // written through its ToString without braces.
                if (!parameter.GetEnumerator().MoveNext())
                {
                    builder.Append(parameter.ToString());
                    return;
                }

				bool delimiter = false;

                builder.Append(TypeDisplayHelper.GetShortTypeName(parameter.GetType())).Append('{');

                foreach (object? iterator in parameter)
                {
                    if (delimiter)
                    {
                        builder.Append(", ");
                    }
                    else
                    {
                        delimiter = true;
                    }

                    // The builder is shared with WriteParameters and nested calls, so the limit
                    // counts the whole output, not just this sequence.
                    if (builder.Length > maxParameterLengthForLogging)
                    {
                        break;
                    }

                    if (iterator is null)
                    {
                        builder.Append("<null>");
                    }
                    else if (iterator is string stringIterator)
                    {
                        builder.Append('"').Append(stringIterator).Append('"');
                    }
                    else if (iterator is IEnumerable iteratorEnumerable)
                    {
                        // Nested sequences recurse into the same builder, giving braces inside
                        // braces.
                        WriteEnum(builder, iteratorEnumerable);
                    }
                    else
                    {
                        builder.Append(SerializationHelper.ToString(iterator));
                    }
                }

                builder.Append('}');
            }

            public void Dispose()
            {
                var time = DateTime.UtcNow - startTime;
                if (logger != null)
                {
                    // The slow-call warning is skipped under a debugger, where paused breakpoints
                    // would inflate the time.
                    if (logger.IsWarnEnabled && time > MaxExecutionDuration && !EnvironmentHelper.IsDebuggerPresent)
                    {
                        logger.WarnFormat(LogMessages.ExecutionDurationWarning, name, WriteParameters(methodParameters), MaxExecutionDuration, time, EndpointAddress);
                    }

                    if (!resultWritten && logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("Finishing: {0}({1}) - {2} - {3}", name, WriteParameters(methodParameters), time, EndpointAddress);
                    }
                }

                // Only calls named in sqlDurationMethods and slower than the configured threshold
                // reach the SQL duration log.
                if (sqlDurationLogger != null && time > sqlDurationThreshold && sqlDurationMethods.Contains(name))
				{
					// With excluded table "Orders", a slow UpdateData whose parameter reports
					// RelevantName "Orders" is not logged, while a slow QueryData is.
					if (name != nameof(IPersistenceDataAccess.UpdateData) || !sqlDurationExcludedTables.Contains(GetRelevantName()))
					{
						sqlDurationLogger.WarnFormat("{0} {1}({2})", time, name, WriteParameters(methodParameters));
					}
				}
			}

			internal string? GetRelevantName()
			{
				// Takes the first parameter that implements the interface, else the first element
				// of the first parameter that is a sequence of them; with neither, the result is
				// null.
				var logAwareParameter = methodParameters?.OfType<IMethodLoggerAwareParameter>().FirstOrDefault()
					?? methodParameters?.OfType<IEnumerable<IMethodLoggerAwareParameter>>().FirstOrDefault()?.FirstOrDefault();
				return logAwareParameter?.RelevantName;
			}
		}
		#endregion
	}
}
