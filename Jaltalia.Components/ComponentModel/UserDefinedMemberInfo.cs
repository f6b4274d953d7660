/*
 * Describes one property for display and editing, keeping its name, type and writability and
 * resolving a localized display name on demand. The constructor records the declaring type's
 * handle and the full names of that type's non-generic base classes. GetCultureSpecificName passes
 * these, together with the member name, to DisplayNames.GetDisplayName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Jaltalia.Globalization;

namespace Jaltalia.ComponentModel
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerDisplay("Name = {MemberName}")]
    public class UserDefinedMemberInfo : IMemberInfo
    {
        #region Fields

        private readonly RuntimeTypeHandle typeHandle;

        private readonly IList<string> alternativeTypeNames;
        #endregion

        #region Properties

        public string MemberName { get; }

        /// <summary>
        /// Reads the current UI culture on each access, so the result follows culture changes.
        /// </summary>
        public string DisplayName => this.GetCultureSpecificName(CultureInfo.CurrentUICulture);

        public bool IsReadOnly { get; }

        public Type MemberType { get; }
        #endregion

        #region Constructors

        public UserDefinedMemberInfo(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException(nameof(propertyInfo));
            }

            this.typeHandle = propertyInfo.DeclaringType!.TypeHandle;
            this.MemberName = propertyInfo.Name;
            this.MemberType = propertyInfo.PropertyType;
            // Read-only means the property has no public setter, except that a property whose type
            // implements IBindingList is never read-only.
            this.IsReadOnly = (!propertyInfo.CanWrite || propertyInfo.GetSetMethod() == null) && !typeof(IBindingList).IsAssignableFrom(this.MemberType);
            this.alternativeTypeNames = new List<string>();
            Type currentDeclaringType = propertyInfo.DeclaringType;
            // Example: for a property declared on C, where C derives from B and B from A, the list
            // holds the full names of B and then A. Object is never added, and generic base
            // classes are skipped.
            while (currentDeclaringType.BaseType != null && currentDeclaringType.BaseType != typeof(object))
            {
                currentDeclaringType = currentDeclaringType.BaseType;
                if (!currentDeclaringType.IsGenericType)
                {
                    this.alternativeTypeNames.Add(currentDeclaringType.FullName);
                }
            }
        }
        #endregion

        #region Public Methods

        public string GetCultureSpecificName(CultureInfo cultureInfo)
        {
            return DisplayNames.GetDisplayName(Type.GetTypeFromHandle(this.typeHandle), this.alternativeTypeNames, this.MemberName, cultureInfo);
        }
        #endregion
    }
}
