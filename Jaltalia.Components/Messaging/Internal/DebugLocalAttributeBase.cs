/*
 * Decides per request type whether a request runs in-process instead of being dispatched, but only
 * while a debugger is attached or unit tests run. Each decision is cached by type handle, and the
 * two configuration switches are read lazily from the client configuration section. Cleanup clears
 * both switches and the cache, so changed settings take effect only after it. The order of
 * precedence is: message-queue switch (unless the type has ComMethodContract), then an attribute
 * declared on the type, then the web-services switch for non-queue requests.
 */
using Jaltalia.Collections.Concurrent;
using Jaltalia.Configuration;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using Jaltalia.Runtime.InteropServices;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia.Messaging.Internal
{
    [CLSCompliant(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    [SuppressMessage("Naming", "CA1710:Identifiers should have correct suffix")]
    public abstract class DebugLocalAttributeBase : Attribute
    {
        /// <summary>
        /// Filled only through ShouldExecuteLocal, so outside a debugger or test run it stays
        /// empty.
        /// </summary>
        private readonly static ICacheDictionary<RuntimeTypeHandle, bool> cache = new CacheDictionary<RuntimeTypeHandle, bool>();

        private static bool? executeWebServicesLocal;
        private static bool? executeMessageQueueServicesLocal;
        private readonly bool shouldExecuteLocal;

        internal DebugLocalAttributeBase(bool shouldExecuteLocal) => this.shouldExecuteLocal = shouldExecuteLocal;

        /// <summary>
        /// Null means not yet read; when the configuration section is unavailable, false is cached
        /// and reused until Cleanup.
        /// </summary>
        private static bool ShouldExecuteWebServicesLocal => executeWebServicesLocal ?? (executeWebServicesLocal = JaltaliaClientConfigurationSection.IsAvailable && JaltaliaClientConfigurationSection.Settings.DebugWebServicesLocal).Value;

        private static bool ShouldExecuteMessageQueueServicesLocal => executeMessageQueueServicesLocal ?? (executeMessageQueueServicesLocal = JaltaliaClientConfigurationSection.IsAvailable && JaltaliaClientConfigurationSection.Settings.DebugMessageQueueServicesLocal).Value;

        internal static bool ShouldExecuteLocal(IRequestBase request)
        {
            // Returns before touching the cache or configuration, so normal runs never do the
            // reflection below.
            if (!EnvironmentHelper.IsDebuggerPresent && !EnvironmentHelper.IsUnitTestRunning)
                return false;

            return cache.GetValue(request.GetType().TypeHandle, ShouldExecuteLocalCore);
        }

        internal static void Cleanup()
        {
            executeWebServicesLocal = null;
            executeMessageQueueServicesLocal = null;
            cache.Clear();
        }

        private static bool ShouldExecuteLocalCore(RuntimeTypeHandle typeHandle)
        {
            Type type = Type.GetTypeFromHandle(typeHandle);
            bool isMessageQueueRequest = ServiceRepository.Dispatcher.IsMessageQueueRequest(type);
            // Example: a queue request type with the queue switch on and no ComMethodContract runs
            // locally, whatever attribute it carries.
            if (ShouldExecuteMessageQueueServicesLocal && isMessageQueueRequest && !type.IsDefined(typeof(ComMethodContractAttribute), false))
                return true;

            // Inherited lookup is off, so only an attribute declared on the type itself counts;
            // its value overrides the web-services switch, e.g. false keeps the request remote
            // even with the switch on.
            DebugLocalAttributeBase debugLocalAttribute = type.GetCustomAttributes<DebugLocalAttributeBase>(false).FirstOrDefault();
            if (debugLocalAttribute != null)
                return debugLocalAttribute.shouldExecuteLocal;

            // Reached only by types without such an attribute; queue requests end here as remote.
            return ShouldExecuteWebServicesLocal && !isMessageQueueRequest;
        }
    }
}
