/*
 * Renders a chain of inner exceptions as indented text. Swaps wrapper exceptions for a rebuilt
 * copy of the exception they carry, and sorts exceptions into fatal, user-caused or communication
 * groups. Every wrap goes through WrapException, which picks the new exception's type. The
 * user-caused check reads static state that Initialize replaces, so calls made before Initialize
 * see only the two default data exception types and no predicate. The communication checks compare
 * exact runtime type handles, so subclasses of the listed types do not match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Text;

using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using Jaltalia.ServiceModel;


namespace Jaltalia
{
	public static class ExceptionExtensions
	{
		/// <summary>
		/// Signature of the (message, innerException) constructor that WrapException looks for.
		/// </summary>
		static readonly Type[] innerExceptionConstructorTypes = new[] { typeof(string), typeof(Exception) };

		static readonly Type[] defaultUserCausedExceptionTypes =
			new[]
			{
				typeof(System.Data.NoNullAllowedException),
				typeof(System.Data.RowNotInTableException)
			};

		static readonly IList<RuntimeTypeHandle> endpointNotAvailableExceptionTypes = new[]
			{
				typeof(ServerTooBusyException).TypeHandle,
				typeof(EndpointNotFoundException).TypeHandle
			};

		/// <summary>
		/// Starts as a copy of the endpoint list, so both endpoint types also count here.
		/// </summary>
		static readonly IList<RuntimeTypeHandle> onOtherChannelItCouldWorkExceptionTypes =
			new List<RuntimeTypeHandle>(endpointNotAvailableExceptionTypes)
				{
					typeof(ObjectDisposedException).TypeHandle,
					typeof(CommunicationObjectAbortedException).TypeHandle,
					typeof(ProtocolException).TypeHandle,
					typeof(QuotaExceededException).TypeHandle,
					typeof(SocketException).TypeHandle,
					typeof(CommunicationException).TypeHandle
				};

		static readonly IList<RuntimeTypeHandle> isDisconnectedExceptionTypes =
			new List<RuntimeTypeHandle>(endpointNotAvailableExceptionTypes)
				{
					typeof(TimeoutException).TypeHandle,
					typeof(CommunicationObjectAbortedException).TypeHandle
				};

		/// <summary>
		/// Initialize replaces this list, but it always keeps the defaults.
		/// </summary>
		static IList<Type> userCausedExceptionTypes = defaultUserCausedExceptionTypes;
		static Func<Exception, bool> isUserCausedException;



		public static void Initialize (Type[] userCausedExceptionTypes = null, Func<Exception, bool> isUserCausedException = null)
		{
			// A null argument resets the list to the defaults. Otherwise Union merges the given
			// types with the defaults and drops duplicates.
			ExceptionExtensions.userCausedExceptionTypes =
				userCausedExceptionTypes == null
					? defaultUserCausedExceptionTypes
					: userCausedExceptionTypes.Union(defaultUserCausedExceptionTypes).ToList();

			// Overwritten on every call, so passing null removes a predicate set earlier.
			ExceptionExtensions.isUserCausedException = isUserCausedException;
		} // Initialize()



		public static string ToString (this Exception exception, bool recursive)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");

			if (!recursive)
				return exception.ToString();

			// The builder starts with room for 8192 chars and grows if the text is longer.
			var builder = new StringBuilder(8192);

			exception.WriteTo(builder);

			return builder.ToString();
		} // ToString()


		public static void WriteTo (this Exception exception, StringBuilder result)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");

			if (result == null)
				throw new ArgumentNullException("result");

			var ex = exception;

			// Each deeper exception is indented two more spaces: 0 for the outer one, 2 for its
			// inner one, 4 for the next. The separator line itself is not indented.
			var indent = 0;
			do
			{
				// Type name, message and stack trace are split into lines so each line gets the
				// indent. Empty lines, such as a missing stack trace, are dropped.
				foreach (var line in (ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries))
					result.Append(' ', indent).AppendLine(line);

				// ReSharper disable AssignNullToNotNullAttribute
				ex = ex.InnerException;
				if (ex != null)
				{
					result
						.AppendLine()
						.AppendLine("------------ next InnerException ------------");
					indent += 2;
				}
				// ReSharper restore AssignNullToNotNullAttribute
			} while (ex != null);
		} // WriteTo()



		/// <exception cref="InvalidOperationException"></exception>
		static Exception WrapException (Exception sourceException, Exception newInnerException, string message)
		{
			// GetConstructor with a Type array finds only public instance constructors. When one
			// exists, the new exception has the same type as the source.
			var exceptionType = sourceException.GetType();

			// The exception class will wrap the inner exception in the Ctor call:
			if (exceptionType.GetConstructor(innerExceptionConstructorTypes) != null)
				return (Exception)Activator.CreateInstance(exceptionType, message, newInnerException);

			if (sourceException is FaultException faultException)
			{
				// Hier ist der Ctor nicht brauchbar, denn FaultException(string, innerException)
				// löscht alle Eigenschaftswerte des sourceException:
				var result = new FaultException(faultException.Reason, faultException.Code, faultException.Action);
				// Hands the new inner exception to SetFieldValue under the field name
				// _innerException, because the result is built without a constructor that takes
				// one.
				result.SetFieldValue("_innerException", newInnerException);

				return result;
			} // if

			// Otherwise we create a default exception:
			return new InvalidOperationException(message, newInnerException);
		} // WrapException()



		public static Exception WrapWithInnerException (this TargetInvocationException exception)
		{
			return WrapWithInnerExceptionCore(exception);
		} // WrapWithInnerException()


		public static Exception WrapWithInnerException (this TypeInitializationException exception)
		{
			return WrapWithInnerExceptionCore(exception);
		} // WrapWithInnerException()


		public static Exception WrapWithInnerException (this AggregateException exception)
		{
			return WrapWithInnerExceptionCore(exception);
		} // WrapWithInnerException()


		/// <summary>
		/// Only layers assignable to TException are peeled off. An AggregateException is followed
		/// through its InnerException property, which holds only its first inner exception.
		/// </summary>
		static Exception WrapWithInnerExceptionCore <TException>(TException exception)
			where TException : Exception
		{
			return exception.WrapWithInnerException(new[] { typeof(TException) });
		} // WrapWithInnerExceptionCore()


		[EditorBrowsable(EditorBrowsableState.Never)]
		public static Exception WrapWithInnerException (this Exception exception, IEnumerable<Type> exceptionTypes)
		{
			var innerException = exception.GetInnerException(exceptionTypes);

			// Example: a TargetInvocationException around an ArgumentException. The
			// ArgumentException type has a (string, Exception) constructor, so the result is a new
			// ArgumentException with the same message and the whole TargetInvocationException as
			// its inner exception.
			return innerException != null && innerException != exception
				? WrapException(innerException, exception, innerException.Message)
				: exception;
		} // WrapWithInnerException()


		[EditorBrowsable(EditorBrowsableState.Never)]
		public static Exception GetInnerException (this Exception exception, IEnumerable<Type> exceptionTypes)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");

			var inner = exception;

			// Walks down while the current exception matches any listed type, so nested wrappers
			// of the same kind are all skipped.
			while (
				inner != null &&
				exceptionTypes.Any(type => type.IsAssignableFrom(inner.GetType())))
				inner = inner.InnerException;

			// If every level matched, inner ends as null and the original comes back.
			// WrapWithInnerException then returns it unwrapped.
			return inner ?? exception;
		} // GetInnerException()



		public static Exception WrapWithClone (this Exception exception)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");

			// The exception is both the template and the inner exception, so the result has its
			// type and message and carries the original inside.
			return WrapException(exception, exception, exception.Message);
		} // WrapWithClone()



		public static string GetResponseText (this WebException exception)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");

			// No response means empty text instead of an exception.
			if (exception.Response == null)
				return string.Empty;

			// ReSharper disable AccessToDisposedClosure
			using (var stream = new System.IO.StreamReader(exception.Response.GetResponseStream()))
				return stream.ReadToEnd();

			// ReSharper restore AccessToDisposedClosure
		} // GetResponseText()


		public static Exception WrapWithMessage (this Exception inner, string message)
		{
			if (inner == null)
				throw new ArgumentNullException("inner");

			return WrapException(inner, inner, message);
		} // WrapWithMessage()


		public static Exception WrapWithMessage (this Exception inner, string message, params object[] args)
		{
			return WrapWithMessage(inner, message.FormatWith(args));
		} // WrapWithMessage()



		/// <summary>
		/// A public mutable list, so any change a caller makes is seen by every later reader.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static IList<Type> DefaultUnwrapExceptionTypes { get; } =
			new List<Type>
				{
					typeof(FaultException<FaultDetail>),
					typeof(AggregateException),
					typeof(TargetInvocationException),
					typeof(TypeInitializationException)
				};



		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool IsFatal (this Exception exception)
		{
			// Uses is tests, so subclasses of these two types also count as fatal.
			return exception is OutOfMemoryException || exception is StackOverflowException;
		} // IsFatal()


		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool IsUserCaused (this Exception exception)
		{
			if (exception == null)
				throw new ArgumentNullException(nameof(exception));

			var exceptionType = exception.GetType();

			// Three checks, tried in order. The listed types match subclasses through
			// IsAssignableFrom. The attribute must be declared on the exact type, because inherit
			// is false. The optional predicate counts only when it returns true.
			return
				userCausedExceptionTypes.Any(type => type.IsAssignableFrom(exceptionType)) ||
				exceptionType.IsDefined(typeof(UserCausedExceptionAttribute), false) ||
				isUserCausedException?.Invoke(exception) == true;
		} // IsUserCaused()



		public static bool IsEndpointNotAvailableException (this Exception exception)
		{
			if (exception == null)
				throw new ArgumentNullException(nameof(exception));

			// Contains on type handles matches the exact type only. A subclass of
			// EndpointNotFoundException returns false.
			return endpointNotAvailableExceptionTypes.Contains(exception.GetType().TypeHandle);
		} // IsEndpointNotAvailableException()


		public static bool IsOnOtherChannelItCouldWorkException (this Exception exception)
		{
			if (exception == null)
				throw new ArgumentNullException(nameof(exception));

			return onOtherChannelItCouldWorkExceptionTypes.Contains(exception.GetType().TypeHandle);
		} // IsOnOtherChannelItCouldWorkException()


		public static bool IsDisconnected (this Exception exception)
		{
			if (exception == null)
				throw new ArgumentNullException(nameof(exception));

			return isDisconnectedExceptionTypes.Contains(exception.GetType().TypeHandle);
		} // IsDisconnected()
	} // class ExceptionExtensions
}
