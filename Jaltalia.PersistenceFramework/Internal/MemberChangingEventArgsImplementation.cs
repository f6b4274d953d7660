/*
 * Event arguments for a pending member change carry the proposed value as TMember; handlers may
 * replace it through NewValue, and WasChanged records that they did.
 */
using Jaltalia.ComponentModel;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class MemberChangingEventArgsImplementation<TMember> : MemberChangingEventArgs
    {
        internal MemberChangingEventArgsImplementation(PropertyUpdateLock<TMember> updateLock, TMember newValue, bool isNull)
            : base(updateLock.MemberInfo)
        {
            this.Value = newValue;
            this.IsNull = isNull;
        }

        internal bool WasChanged { get; private set; }

        /// <summary>
        /// Separates a null proposal from default(TMember), which for value types would otherwise
        /// look the same.
        /// </summary>
        internal bool IsNull { get; private set; }

        internal TMember Value { get; private set; }

        public sealed override object NewValue
        {
            get
            {
                if (this.IsNull)
                {
                    return null;
                }

                return this.Value;
            }
            set
            {
                // Setting null when it is already null changes nothing. Any non-null set counts as
                // a change even if the value is equal, and a value of another type throws
                // InvalidCastException.
                if (value == null)
                {
                    if (this.IsNull)
                    {
                        return;
                    }

                    this.IsNull = this.WasChanged = true;
                    this.Value = default(TMember);

                    return;
                }

                this.Value = (TMember)value;
                this.IsNull = false;
                this.WasChanged = true;
            }
        }
    }
}
