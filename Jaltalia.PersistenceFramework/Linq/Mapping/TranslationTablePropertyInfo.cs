/*
 * Wraps a property so that its reported type comes from a reference's member type. Every other
 * reflection member, from the name and declaring type to the accessors, value access and custom
 * attributes, is forwarded to the wrapped list property. Code that reads PropertyType therefore
 * sees a single entity, while any other reflection query or call still acts on the real property.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Jaltalia.PersistenceFramework.Linq.Mapping
{
    /// <summary>
    /// The list property of a translation table reference seen as a single entity: its type is the
    /// referenced entity type, so the join to the translated table has cardinality one (and gets the
    /// LCID condition). Everything else is the list property's.
    /// </summary>
    internal sealed class TranslationTablePropertyInfo : PropertyInfo
    {
        /// <summary>
        /// The wrapped property; every override except PropertyType delegates to it.
        /// </summary>
        private readonly PropertyInfo listProperty;

        /// <summary>
        /// Neither argument is checked; with a null listProperty every delegating member throws
        /// NullReferenceException when called.
        /// </summary>
        internal TranslationTablePropertyInfo(IReferenceInfo referenceInfo, PropertyInfo listProperty)
        {
            ReferenceInfo = referenceInfo;
            this.listProperty = listProperty;
        }

        /// <summary>
        /// Kept beside the wrapped property; PropertyType reads its MemberType.
        /// </summary>
        internal IReferenceInfo ReferenceInfo { get; }

        /// <summary>
        /// The only override not taken from listProperty. For example, if listProperty is a
        /// collection of T and MemberType is T, this reports T.
        /// </summary>
        public override Type PropertyType => ReferenceInfo.MemberType;
        public override string Name => listProperty.Name;
        public override Type DeclaringType => listProperty.DeclaringType;
        public override Type ReflectedType => listProperty.ReflectedType;
        public override PropertyAttributes Attributes => listProperty.Attributes;
        public override bool CanRead => listProperty.CanRead;
        public override bool CanWrite => listProperty.CanWrite;

        public override MethodInfo[] GetAccessors(bool nonPublic) => listProperty.GetAccessors(nonPublic);
        public override MethodInfo GetGetMethod(bool nonPublic) => listProperty.GetGetMethod(nonPublic);
        public override MethodInfo GetSetMethod(bool nonPublic) => listProperty.GetSetMethod(nonPublic);
        public override ParameterInfo[] GetIndexParameters() => listProperty.GetIndexParameters();

        /// <summary>
        /// Returns the list property's own value, so the returned object has the list property's
        /// type, not PropertyType.
        /// </summary>
        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            => listProperty.GetValue(obj, invokeAttr, binder, index, culture);

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            => listProperty.SetValue(obj, value, invokeAttr, binder, index, culture);

        /// <summary>
        /// Attribute queries, IsDefined included, see only the list property's attributes.
        /// </summary>
        public override object[] GetCustomAttributes(bool inherit) => listProperty.GetCustomAttributes(inherit);
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) => listProperty.GetCustomAttributes(attributeType, inherit);
        public override bool IsDefined(Type attributeType, bool inherit) => listProperty.IsDefined(attributeType, inherit);
    }
}
