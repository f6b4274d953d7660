/*
 * PropertyChanged event data that also carries the changed member's IMemberInfo. The base property
 * name is taken from MemberName, or is null when no member info is given.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.ComponentModel
{
    public sealed class MemberChangedEventArgs : PropertyChangedEventArgs
    {
        public MemberChangedEventArgs(IMemberInfo memberInfo) :
            base(memberInfo?.MemberName)
        {
            this.MemberInformation = memberInfo;
        }

        public IMemberInfo MemberInformation
        {
            get;
        }
    }
}
