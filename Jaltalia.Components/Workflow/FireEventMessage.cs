/*
 * Carries a workflow event, named by its enum, plus optional context properties in data contract
 * form. Only three things are serialized: the enum's type name built by
 * GetAssemblyQualifiedNameLight, the member name and the properties. The Enum value itself is not
 * serialized, so after deserialization it is empty and GetEvent rebuilds it from the name.
 * Messages are built through the Create factories, either from a typed enum or from the two names
 * as text.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using Jaltalia.Reflection;
using Jaltalia.Serialization;

namespace Jaltalia.Workflow
{
    [DataContract(Namespace = "http://vendor.example/Workflow")]
    public sealed class FireEventMessage
    {
        #region ------------------------------------------------------ Fields

        /// <summary>
        /// Not a data member; the constructor sets it and GetEvent caches it.
        /// </summary>
        private Enum eventId;

        [DataMember(Name = "EventTypeName", EmitDefaultValue = false)]
        private readonly string eventTypeName;

        [DataMember(Name = "EventName", EmitDefaultValue = false)]
        private readonly string eventName;

        [DataMember(Name = "Properties", EmitDefaultValue = false)]
        private ContextPropertyContainer properties;

        #endregion

        #region ----------------------------------------------------- Methods

        private FireEventMessage(Enum eventId, ContextPropertyContainer? properties = null)
        {
            this.eventId = eventId ?? throw new ArgumentNullException(nameof(eventId));
            eventTypeName = eventId.GetType().GetAssemblyQualifiedNameLight();
            eventName = eventId.ToString();
            this.properties = properties;
        }

        #endregion

        #region --------------------------------------------------- Properties

        internal ContextPropertyContainer PropertiesCore
        {
            get { return properties; }
        }

        internal bool IsAutoTransferEvent
        {
            get;
            set;
        }

        public ContextPropertyContainer Properties
        {
            // Creates an empty container on first access when none was given or deserialized;
            // PropertiesCore reads the field without creating one.
            get { return LazyInitializer.EnsureInitialized(ref properties); }
        }

        public string EventName
        {
            get { return eventName; }
        }

        public string EventTypeName
        {
            get { return eventTypeName; }
        }

        #endregion

        #region ------------------------------------------- Factory operations

        public static FireEventMessage Create<TEventEnum>(TEventEnum eventId, ContextPropertyContainer? properties = null)
            where TEventEnum : struct, Enum
        {
            return new FireEventMessage(eventId, properties);
        }

        /// <summary>
        /// Creates a message from the event's type name and member name, as they travel in text.
        /// </summary>
        public static FireEventMessage Create(string eventTypeName, string eventName)
        {
            // Type.GetType throws for an unknown type name, and Enum.Parse throws when the name is
            // not a member of that type.
            return new FireEventMessage((Enum)Enum.Parse(Type.GetType(eventTypeName, throwOnError: true), eventName));
        }

        /// <summary>
        /// Returns the event as the machine's own event enum; after deserialization it is parsed
        /// from the event name.
        /// </summary>
        internal TEventEnum GetEvent<TEventEnum>()
            where TEventEnum : struct, Enum
        {
            if (eventId is TEventEnum typedEvent)
                return typedEvent;

            // This path runs when the stored value is missing or belongs to another enum type; a
            // name that is not a member of TEventEnum raises WorkflowException.
            if (!Enum.TryParse(eventName, out TEventEnum parsedEvent))
                throw new WorkflowException(string.Format(WorkflowErrors.EventConversionError, eventName, typeof(TEventEnum).Name, typeof(TEventEnum).Namespace));

            // Caches the parsed value so later calls take the type check above.
            eventId = parsedEvent;
            return parsedEvent;
        }

        #endregion
    }
}
