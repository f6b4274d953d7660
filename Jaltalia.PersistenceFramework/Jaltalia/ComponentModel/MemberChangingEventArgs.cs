/*
 * Abstract PropertyChanging event data carrying the member's IMemberInfo and a NewValue with
 * getter and setter. The base property name is null when no member info is given, and only this
 * assembly can create instances.
 */
using System.ComponentModel;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.ComponentModel
{
    public abstract class MemberChangingEventArgs : PropertyChangingEventArgs
    {
        internal MemberChangingEventArgs(IMemberInfo memberInfo) :
            base(memberInfo?.MemberName)
        {
            this.MemberInformation = memberInfo;
        }

        public IMemberInfo MemberInformation
        {
            get;
        }

        public abstract object NewValue
        {
            get; set;
        }
    }
}
