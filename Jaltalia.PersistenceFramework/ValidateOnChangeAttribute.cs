/*
 * Repeatable class attribute pairing a member name with a reference name, both required through
 * Check.Argument. Each instance creates a ValidationInfo and passes itself as its argument.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ValidateOnChangeAttribute : PersistenceFrameworkCoreAttribute
    {
        public ValidateOnChangeAttribute(string memberName, string referenceName)
        {
            this.MemberName = Check.Argument(memberName, nameof(memberName));
            this.ReferenceName = Check.Argument(referenceName, nameof(referenceName));
        }

        public string MemberName
        {
            get;
        }

        public string ReferenceName
        {
            get;
        }

        internal override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            // The entity type is the first generic argument here, before the data type, the
            // reverse of StorageKindAttribute.
            CreateInstance(typeof(ValidationInfo<,>).MakeGenericType(entityType!, dataType), this);
        }
    }
}
