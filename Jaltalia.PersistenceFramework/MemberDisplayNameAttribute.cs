/*
 * Property attribute whose display name comes from member information for a type. For business
 * entity types it first asks the data context helper for that type and falls back to the base
 * lookup.
 */
using System;
using System.Runtime.CompilerServices;
using Jaltalia;
using Jaltalia.ComponentModel;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class MemberDisplayNameAttribute : PropertyDisplayNameAttribute
    {
        /// <summary>
        /// CallerMemberName fills propertyName with the name of the decorated property when the
        /// argument is omitted.
        /// </summary>
        public MemberDisplayNameAttribute(Type type, [CallerMemberName] string propertyName = "") :
            base(type, propertyName)
        { }

        protected override IMemberInfo? CreateMemberInfo()
        {
            if (typeof(BusinessEntityBase).IsAssignableFrom(this.Type))
            {
                IDataContextHelper? helper = DataContextHelper.GetHelper(this.Type);
                if (helper != null)
                {
                    // A helper that knows no member of that name returns null, which falls back to
                    // the base lookup.
                    return helper.GetMemberInformation(this.PropertyName) ?? base.CreateMemberInfo();
                }
            }

            return base.CreateMemberInfo();
        }
    }
}
