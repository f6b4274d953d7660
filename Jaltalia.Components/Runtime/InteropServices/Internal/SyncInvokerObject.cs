/*
 * Publishes one COM-visible object per process through which named commands can be called
 * late-bound. Commands are kept in a concurrent dictionary by name. The object answers IReflect
 * queries by reporting each command as a SyncInvokerMethodInfo plus one generic InvokeMethod
 * entry, and InvokeMember forwards every call to InvokeMethod. A static instance is created on
 * first use under the application name and can be replaced by setting DisplayName, which disposes
 * the old one. Lookups poll for a bounded time, so a caller that arrives before its command is
 * registered waits instead of failing, and the Suspended flag lifts that bound entirely.
 */
namespace Jaltalia.Runtime.InteropServices.Internal
{
    using JetBrains.Annotations;
    using Jaltalia.Diagnostics;
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Objekt, über das die Kommunikation aufgebaut wird.
    /// </summary>
    [ComVisible(true)]
    [Guid("6A4E5AE5-5CDB-40E2-9438-B1CC36ED6EE4")]
    [ClassInterface(ClassInterfaceType.None)]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypesShouldBeCreatable", Justification = "Auf das Objekt darf nur über die ROT zugegriffen werden")]
    [DebuggerDisplay("{DisplayName}")]
    public sealed partial class SyncInvokerObject:ISyncInvokerObject, IDisposable, InvokeHelper.IReflect
    {
        static readonly JaltaliaLog logger = new JaltaliaLog(typeof(SyncInvokerObject));

        /// <summary>
        /// Shared current instance; it is written here only through Interlocked, so concurrent
        /// readers see either the old or the new object.
        /// </summary>
        static SyncInvokerObject instance;

        /// <summary>
        /// Upper bound for the polling in GetCommand and for the first wait in GetMethods; with the
        /// default of 10 seconds and 100 ms steps, GetCommand tries about 100 times.
        /// </summary>
        internal static TimeSpan MaxGetCommandWaitTime { get; set; } = TimeSpan.FromSeconds(10);

        const int waitMilliseconds = 100;

        static FieldInfo[] EmptyFieldInfoItems { get; } = Array.Empty<FieldInfo>();

        static PropertyInfo[] EmptyPropertyInfoItems { get; } = Array.Empty<PropertyInfo>();

        static MemberInfo[] EmptyMemberInfoItems { get; } = Array.Empty<MemberInfo>();

        /// <summary>
        /// Gibt es eine Suspendable
        /// </summary>
        public static bool Suspended
        {
            // While true, GetCommand and GetMethods keep waiting past MaxGetCommandWaitTime until
            // the flag is cleared again.
            get; set;
        }

        /// <summary>
        /// Wird ausgelöst, bevor ein Kommando ausgeführt wird.
        /// </summary>
        public static event EventHandler<EventArgs> ServerExecute;

        /// <summary>
        /// The dictionary is keyed by command name with the default string equality, so names are
        /// case-sensitive.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISyncInvokerCommand> commands = new ConcurrentDictionary<string, ISyncInvokerCommand>();

        /// <summary>
        /// Reference point for GetMethods, which waits relative to this moment; it starts at
        /// construction.
        /// </summary>
        private DateTime lastChanged = DateTime.UtcNow;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "PNo: Ist hier so gewollt")]
        internal static string DisplayName
        {
            get
            {
                // Reading does not create an instance; before first use the name is empty.
                return instance?.displayName ?? string.Empty;
            }

            set
            {
                if (DisplayName == value)
                {
                    return;
                }

                // The new object starts with an empty command table, so commands registered on the
                // old one are not carried over. The old one is disposed, which releases its
                // moniker.
                Interlocked.Exchange(ref instance, new SyncInvokerObject(value))?.Dispose();
            }
        }


        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "PNo: Ist hier so gewollt")]
        internal static SyncInvokerObject Instance
        {
            get
            {
                if (instance == null)
                {
                    var tempInstance = new SyncInvokerObject(Diagnostics.EnvironmentHelper.ApplicationName);
                    // If another thread installed an instance first, the one built here is dropped
                    // and disposed; its constructor only stored a name, so this costs little.
                    if (Interlocked.CompareExchange(ref instance, tempInstance, null) != null)
                    {
                        tempInstance.Dispose();
                    }
                }

                return instance;
            }
        }



        private readonly string displayName;
        private JaltaliaMoniker moniker;

        private SyncInvokerObject(string displayName)
        {
            this.displayName = displayName;
        }

        [SuppressMessage("Microsoft.Interoperability", "CA1407:AvoidStaticMembersInComVisibleTypes", Justification = "Soll über COM nicht verfügbar sein!")]
        public static IDisposable RegisterCommand(string commandName, ISyncInvokerCommand command)
        {
            // Going through Instance creates the default instance if none exists. The returned
            // wrapper unregisters the name from whatever instance is current when the wrapper is
            // disposed.
            Instance.RegisterCommandCore(commandName, command);
            return new SyncInvokerCommandWrapper(commandName);
        }

        // wird intern verwendet
        private static object InvokeCommandCore(ISyncInvokerCommand command, [CanBeNull]object[] parameters)
        {
            // Handlers run synchronously before every command, with the command as sender; an
            // exception from a handler keeps the command from running.
            ServerExecute?.Invoke(command, EventArgs.Empty);

            return command.Execute(parameters);
        }

        internal static InvokeMethodParameters GetInvokeMethodParameters(string methodName, params object[] parameters)
        {
            // A null argument list is treated as empty.
            parameters ??= Array.Empty<object>();

            if (methodName != SyncInvokerMethodInfo.InvokeMethod.Name)
            {
                return new InvokeMethodParameters(methodName, parameters);
            }

            // Calls to the generic InvokeMethod entry carry the real command name first.
            // ("InvokeMethod", "Save", {1, 2}) gives Save with {1, 2}, and ("InvokeMethod",
            // "Save", 5) gives Save with {5}. ("InvokeMethod", "Save", 1, 2) gives Save with {1,
            // 2}, and ("InvokeMethod", "Save") gives Save with {}. A non-string first argument
            // throws InvalidCastException, and an empty list throws IndexOutOfRangeException.
            methodName = (string)parameters[0];
            if (parameters.Length != 2)
            {
                return new InvokeMethodParameters(methodName, parameters.Skip(1).ToArray());
            }

            return parameters[1] is object[] arr ? new InvokeMethodParameters(methodName, arr) : new InvokeMethodParameters(methodName, new object[] { parameters[1] });
        }

        internal ISyncInvokerCommand GetCommand(string methodName)
        {
            var endTime = DateTime.UtcNow + MaxGetCommandWaitTime;
            // The deadline is fixed on entry; while Suspended is set the loop ignores it and polls
            // indefinitely without logging.
            while (DateTime.UtcNow < endTime || Suspended)
            {
                if (commands.TryGetValue(methodName, out var result))
                {
                    return result;
                }
                else
                {
                    if (!Suspended)
                    {
                        logger.InfoFormat("{0}: GetCommand({1}) - commands.TryGetValue() failed", this, methodName);
                    }

                    Thread.Sleep(waitMilliseconds);
                }
            }

            logger.WarnFormat("{0}: GetCommand({1}) - commands.TryGetValue() really failed", this, methodName);

            // After the timeout, a MissingMethodException naming this instance and the command is
            // thrown; GetMethod relies on this to reject unknown names.
            throw new MissingMethodException(displayName, methodName);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "RSt: Wird gemacht")]
        private void CreateMoniker()
        {
            // A second call keeps the existing moniker, and a racing thread that loses the
            // compare-exchange disposes its own copy.
            if (moniker != null)
            {
                return;
            }

            var tempMoniker = new JaltaliaMoniker(displayName, this);

            if (Interlocked.CompareExchange(ref moniker, tempMoniker, null) != null)
            {
                tempMoniker.Dispose();
            }
        }

        private void DisposeMoniker()
        {
            // Exchange hands the moniker to exactly one caller, so concurrent or repeated calls
            // dispose it at most once.
            Interlocked.Exchange(ref moniker, null)?.Dispose();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.</returns>
        public override string ToString()
        {
            // Uses the static DisplayName, that is, the name of the current instance rather than
            // this object's own field.
            return "{" + DisplayName + "}";
        }

        /// <summary>
        /// Gibt den nicht verwalteten Ressourcen, die von diesem Objekt belegt wird frei.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "moniker", Justification = "PNo: Machen wir doch")]
        public void Dispose()
        {
            // Only the moniker is released; the command table stays as it is.
            DisposeMoniker();
        }

        /// <summary>
        /// Ruft das Kommando mit dem angegebenen Namen auf.
        /// </summary>
        /// <param name="name">The <see cref="string" />.</param>
        /// <param name="invokeAttr">The <see cref="BindingFlags" />.</param>
        /// <param name="binder">The <see cref="Binder" />.</param>
        /// <param name="target">The <see cref="object" />.</param>
        /// <param name="args">The <see cref="object" />[].</param>
        /// <param name="modifiers">The <see cref="ParameterModifier" />[].</param>
        /// <param name="culture">The <see cref="CultureInfo" />.</param>
        /// <param name="namedParameters">The <see cref="string" />[].</param>
        /// <returns>
        /// Das Ergebnis des Kommandos.
        /// </returns>
        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters)
        {
            // Binding flags, binder, target, modifiers, culture and named parameters are ignored;
            // only the name and the positional arguments reach InvokeMethod.
            return InvokeMethod(name, args);
        }


        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public MethodInfo[] GetMethods(BindingFlags bindingAttr)
        {
            // First waits while no command is registered, for up to MaxGetCommandWaitTime after
            // lastChanged, or for as long as Suspended is set.
            while ((commands.IsEmpty && lastChanged + MaxGetCommandWaitTime > DateTime.UtcNow) || Suspended)
            {
                Thread.Sleep(waitMilliseconds);
            }

            // Then waits until lastChanged is at least 100 ms old before the command list is read.
            while (lastChanged + TimeSpan.FromMilliseconds(waitMilliseconds) > DateTime.UtcNow)
            {
                Thread.Sleep(waitMilliseconds);
            }

            // One descriptor per registered name, with the shared InvokeMethod entry appended
            // last.
            var res = commands.Keys.Select(key => new SyncInvokerMethodInfo(key)).Concat(SyncInvokerMethodInfo.InvokeMethod).ToArray();
            return res;
        }


        #region IDispatch

        /// <summary>
        /// Gets the underlying system type for the reflection object.
        /// </summary>
        /// <returns>A <see cref="T:System.Type" /> instance that represents the underlying system type for the reflection object.</returns>
        public Type UnderlyingSystemType
        {

            get
            {
                return GetType();
            }
        }


        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public FieldInfo GetField(string name, BindingFlags bindingAttr)
        {
            // Fields and properties are never exposed; callers see commands only as methods.
            return null;
        }

        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public FieldInfo[] GetFields(BindingFlags bindingAttr)
        {
            return EmptyFieldInfoItems;
        }

        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            // Even a registered command name yields no member here; only GetMethod resolves names.
            return EmptyMemberInfoItems;
        }

        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public MemberInfo[] GetMembers(BindingFlags bindingAttr)
        {
            return EmptyMemberInfoItems;
        }

        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public MethodInfo GetMethod(string name, BindingFlags bindingFlags)
        {
            // The generic entry is answered at once with the shared descriptor, without a lookup.
            if (name == SyncInvokerMethodInfo.InvokeMethod.Name)
            {
                return SyncInvokerMethodInfo.InvokeMethod;
            }

            //Wirft ggf Exception wenn Komando nicht vorhanden
            _ = GetCommand(name);

            // A new descriptor is built on each call and carries only the name.
            return new SyncInvokerMethodInfo(name);
        }

        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public MethodInfo GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            // Binder, parameter types and modifiers are ignored, so overloads cannot be told
            // apart.
            return GetMethod(name, bindingAttr);
        }

        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public PropertyInfo[] GetProperties(BindingFlags bindingAttr)
        {
            return EmptyPropertyInfoItems;
        }

        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return null;
        }

        [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
        public PropertyInfo GetProperty(string name, BindingFlags bindingAttr)
        {
            return null;
        }

        #endregion
    }
}
