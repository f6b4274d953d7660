/*
 * Class attribute naming a field whose value is auto-incremented, with an optional left padding
 * character. It is valid only on data holders and produces an AutoIncrementInfo for the data type
 * from the name and the padding character.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class AutoIncrementAttribute : PersistenceFrameworkCoreAttribute
    {
        public AutoIncrementAttribute(string fieldName)
        {
            this.FieldName = Check.Argument(fieldName, nameof(fieldName));
        }

        public string FieldName
        {
            get;
        }

        /// <summary>
        /// Holds the char default '\0' unless set in the attribute usage, and is passed unchanged
        /// to AutoIncrementInfo.
        /// </summary>
        public char LeftPaddingChar
        {
            get; set;
        }

        internal override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            if (entityType != null)
            {
                throw AttributeValidOnlyForDataHolder(entityType);
            }

            CreateInstance(typeof(AutoIncrementInfo<>).MakeGenericType(dataType), this.FieldName, this.LeftPaddingChar);
        }
    }
}
