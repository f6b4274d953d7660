/*
 * Reports a workflow transition as the states before and after an event fired, plus context
 * properties, in data contract form. The wire form holds one state type name, taken from the
 * before state, and the two member names. The Enum fields are not serialized; on first access they
 * are parsed back from those names.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using Jaltalia.Reflection;
using Jaltalia.Serialization;

namespace Jaltalia.Workflow
{
    [DataContract(Namespace = "http://vendor.example/Workflow")]
    public sealed class FireEventReply
    {
        #region ------------------------------------------------------ Fields

        [DataMember(Name = "StateTypeName", IsRequired = true)]
        private readonly string stateTypeName;

        [DataMember(Name = "StateBeforeName", IsRequired = true)]
        private readonly string stateBeforeName;

        [DataMember(Name = "StateAfterName", IsRequired = true)]
        private readonly string stateAfterName;

        [DataMember(Name = "Properties", EmitDefaultValue = false)]
        private ContextPropertyContainer properties;

        private Enum? stateBefore;
        private Enum? stateAfter;

        #endregion

        #region ----------------------------------------------------- Methods

        private FireEventReply(Enum stateBefore, Enum stateAfter, ContextPropertyContainer properties)
        {
            this.stateBefore = stateBefore;
            this.stateAfter = stateAfter;
            // Both states share this one type name; the generic Create keeps them the same enum
            // type.
            stateTypeName = stateBefore.GetType().GetAssemblyQualifiedNameLight();
            stateBeforeName = stateBefore.ToString();
            stateAfterName = stateAfter.ToString();
            this.properties = properties;
        }

        private Enum GetState(string stateName)
        {
            // Throws if the type cannot be loaded or the name is not a member of it.
            return (Enum)Enum.Parse(Type.GetType(stateTypeName, throwOnError: true), stateName);
        }

        #endregion

        #region --------------------------------------------------- Properties

        public Enum StateBefore
        {
            // The field is null after deserialization, so the first read parses stateBeforeName
            // and keeps the result.
            get { return LazyInitializer.EnsureInitialized(ref stateBefore, () => GetState(stateBeforeName)); }
        }

        public Enum StateAfter
        {
            get { return LazyInitializer.EnsureInitialized(ref stateAfter, () => GetState(stateAfterName)); }
        }

        public ContextPropertyContainer Properties
        {
            // Creates an empty container on first access if none was supplied or deserialized.
            get { return LazyInitializer.EnsureInitialized(ref properties); }
        }

        #endregion

        #region ------------------------------------------- Factory operations

        public static FireEventReply Create<TStateEnum>(TStateEnum stateBefore, TStateEnum stateAfter, ContextPropertyContainer? properties = null)
            where TStateEnum : struct, Enum
        {
            return new FireEventReply(stateBefore, stateAfter, properties);
        }

        /// <summary>
        /// Wraps this reply in a FireEventReply&lt;TStateEnum&gt; built from it.
        /// </summary>
        public FireEventReply<TStateEnum> AsGeneric<TStateEnum>()
            where TStateEnum : struct, Enum
        {
            return new FireEventReply<TStateEnum>(this);
        }

        #endregion
    }
}
