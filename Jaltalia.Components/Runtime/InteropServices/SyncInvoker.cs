using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Jaltalia.Collections;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using Jaltalia.Runtime.InteropServices.Internal;
using Jaltalia.Serialization;

namespace Jaltalia.Runtime.InteropServices
{
    /// <summary>
    /// Provides a COM synchronous caller.
    /// </summary>
    public sealed partial class SyncInvoker : System.Dynamic.DynamicObject
    {
        /// <summary>
        /// RPC_S_SERVER_UNAVAILABLE as an HRESULT means the COM server process has gone away.
        /// </summary>
        private const int RpcServerUnavailable = unchecked((int)0x800706BA);

        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(SyncInvoker));
        private static readonly TimeSpan DefaultConnectTimeout = TimeSpan.FromSeconds(60);
        private readonly Process process;
        private readonly Action<bool, string> waitForInputIdle;
        private readonly bool useSimpleInvokeMember;
        private readonly Func<bool, object, Type, string, BindingFlags, object[], object> invokeMember;

        private object proxyObject;
        private Type proxyType;
        private readonly string fullServerObjectName;

        /// <summary>
        /// Gets the name of the COM server object.
        /// </summary>
        public string? ServerObjectName { get; }

        /// <summary>
        /// Gets or sets the time to wait for the server to respond at startup.
        /// </summary>
        public TimeSpan ConnectTimeout { get; set; } = DefaultConnectTimeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncInvoker"/> class.
        /// </summary>
        /// <param name="serverObjectName">Any fully qualified name representing progid.servername.applicationname, where servername and applicationname are optional identifiers. Example: MyApplication.Server.MyApplication where MyApplication is the application name and Server is the object name.</param>
        public SyncInvoker(string? serverObjectName) : this(serverObjectName, true)
        {
        }

        /// <summary>
        /// Invoke the specified method using the specified parameters and return the result.
        /// </summary>
        /// <typeparam name="T">The expected return type.</typeparam>
        /// <param name="methodName">The member name.</param>
        /// <param name="parameters">The method parameters.</param>
        [return: MaybeNull]
        public T Invoke<T>(string methodName, params object[] parameters)
        {
            logger.InfoFormat("{0}: Invoke<{1}>({2})", this, typeof(T), methodName);
            LoadProxy(false);

            T result;
            try
            {
                result = Cast<T, T>(InvokeMember(methodName, BindingFlags.InvokeMethod, parameters));
            }
            catch (COMException exception)
            {
                logger.WarnFormat(exception, "{0}: Invoke<{1}>({2}) - Error", this, typeof(T), methodName);

                // Only a lost server is retried; other COM errors are rethrown after being
                // rewrapped.
                if (exception.ErrorCode != RpcServerUnavailable)
                    throw ReviseException(exception);

                // Force reload the proxy and try again
                LoadProxy(true);
                // A single retry: if the reloaded proxy fails too, that exception escapes
                // uncaught.
                result = Cast<T, T>(InvokeMember(methodName, BindingFlags.InvokeMethod, parameters));
            }
            catch (InvalidComObjectException exception)
            {
                // A COM object whose RCW was already released is always reloaded and retried once.
                logger.WarnFormat(exception, "{0}: Invoke<{1}>({2}) - Error", this, typeof(T), methodName);

                // Force reload the proxy and try again
                LoadProxy(true);
                result = Cast<T, T>(InvokeMember(methodName, BindingFlags.InvokeMethod, parameters));
            }

            logger.InfoFormat("{0}: Invoke<{1}>({2}); Result: {3}", this, typeof(T), methodName, result);
            return result;
        }

        /// <summary>
        /// Invoke the specified method using the specified parameters.
        /// </summary>
        /// <param name="methodName">The member name.</param>
        /// <param name="parameters">The method parameters.</param>
        public void Invoke(string methodName, params object[] parameters)
        {
            logger.InfoFormat("{0}: Invoke({1})", this, methodName);
            LoadProxy(false);

            try
            {
                InvokeMember(methodName, BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn, parameters);
            }
            catch (COMException exception)
            {
                logger.WarnFormat(exception, "{0}: Invoke({1}) - Error", this, methodName);

                if (exception.ErrorCode != RpcServerUnavailable)
                    throw ReviseException(exception);

                // Force reload the proxy and try again
                LoadProxy(true);
                InvokeMember(methodName, BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn, parameters);
            }
            catch (InvalidComObjectException exception)
            {
                logger.WarnFormat(exception, "{0}: Invoke({1}) - Error", this, methodName);

                // Force reload the proxy and try again
                LoadProxy(true);
                InvokeMember(methodName, BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn, parameters);
            }
        }

        /// <summary>
        /// Invokes the member using the specified arguments.
        /// </summary>
        public override bool TryInvokeMember(System.Dynamic.InvokeMemberBinder? binder, object?[]? args, [MaybeNullWhen(false)] out object? result)
        {
            if (binder == null)
                return base.TryInvokeMember(binder, args, out result);

            // Calls that throw their result away are sent with IgnoreReturn.
            if(IsResultDiscarded(binder))
            {
                Invoke(binder.Name, args);
                result = null;
            }
            else
            {
                result = Invoke<object>(binder.Name, args);
            }

            return true;
        }

        /// <summary>
        /// Gets if the binder result is discarded.
        /// </summary>
        private static bool IsResultDiscarded(System.Dynamic.DynamicMetaObjectBinder? binder)
        {
            // The framework's private binder flags are read by reflection, first as a field and
            // then as a property, so this depends on runtime internals.
            return StringConvert.ToString(ReflectionExtensions.GetFieldValueOrDefault<object>(binder!, "m_flags") ??
                ReflectionExtensions.GetPropertyValueOrDefault<object>(binder!, "Flags")) == "ResultDiscarded";
        }

        internal Exception ReviseException(COMException exception)
        {
            // Win32Exception only supplies the system text for this HRESULT; messages are compared
            // as text, so this depends on the OS language.
            var ex = new Win32Exception(unchecked((int)0x80010109));
            if (exception.Message != ex.Message)
                return exception.WrapWithClone();

            return exception.WrapWithMessage(ComponentErrors.ApplicationIsBlocked, ServerObjectName);
        }

        /// <summary>
        /// Invokes the member using the specified parameters and bind flags.
        /// </summary>
        /// <param name="methodName">The member name.</param>
        /// <param name="bindingFlags">The binding flags.</param>
        /// <param name="parameters">The method parameters.</param>
        private object InvokeMember(string methodName, BindingFlags bindingFlags, object[] parameters)
        {
            // Called with true before and false after every call, even when the call fails.
            waitForInputIdle?.Invoke(true, methodName);
            try
            {
                return invokeMember(useSimpleInvokeMember, proxyObject!, proxyType!, methodName, bindingFlags, parameters);
            }
            catch (TargetInvocationException exception)
            {
                // The reflection wrapper is removed so callers see the COM server's own exception.
                throw exception.WrapWithInnerException();
            }
            finally
            {
                waitForInputIdle?.Invoke(false, methodName);
            }
        }

        /// <summary>
        /// Loads the proxy and gets the type of the object.
        /// </summary>
        /// <param name="force">Force a reload even if the proxy is already loaded.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void LoadProxy(bool force)
        {
            // Without a target process, the default loader runs with force; with a process, force
            // is ignored.
            if (process == null)
            {
                LoadProxyDefault(force);
                return;
            }

            LoadProxyForProcess();
        }

        /// <summary>
        /// Raised when proxy loading fails.
        /// </summary>
        public event EventHandler<EventArgs>? LoadProxyFailed;

        private void WaitForRotEntry()
        {
            // Polls every 500 ms until ConnectTimeout runs out; if it never appears, proxyObject
            // may be left null.
            var maxTimeout = EnvironmentHelper.Now + ConnectTimeout;
            while (EnvironmentHelper.Now < maxTimeout)
            {
                Thread.Sleep(500);
                if (RunningObjectTable.TryGetRunningComObject(fullServerObjectName, out proxyObject))
                    break;
                // Lets finalizers release dead COM references between polls.
                GC.WaitForPendingFinalizers();
            }
        }

        private void FinishLoadProxy()
        {
            // Lets the server bring its window to the front, which Windows would otherwise block
            // for a background process.
            if (proxyObject is MarshalByRefObject remoteProxy)
                NativeMethods.CoAllowSetForegroundWindow(remoteProxy, IntPtr.Zero);

            proxyType = proxyObject.GetType();
        }

        private static bool TryFindApplication(string applicationName, [NotNullWhen(true), MaybeNullWhen(false)] out string applicationLocation)
        {
            var found = false;
            applicationLocation = null;

            // On 64-bit Windows, the name with 64 added is tried first, and the plain name is the
            // fallback.
            if (Environment.Is64BitOperatingSystem)
                found = Io.FileFinder.TryFindApplication(applicationName + "64", out applicationLocation);
            if (!found)
                found = Io.FileFinder.TryFindApplication(applicationName, out applicationLocation);

            return found;
        }

        /// <summary>
        /// Gets a string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            return "{" + fullServerObjectName + "}";
        }

        /// <summary>
        /// Cast an object.
        /// </summary>
        internal static U Cast<T, U>(object value)
        {
            // A direct cast: a boxed value must match U exactly, so a boxed int cast to long
            // throws.
            return (U)value;
        }
    }
}
