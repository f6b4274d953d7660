/*
 * Type converter between Type objects and their names that also offers a list of selectable types.
 * ConvertFrom resolves a name with Type.GetType and ConvertTo writes a Type's name.
 * GetStandardValues gathers candidate types, either from the context's ITypeDiscoveryService or by
 * scanning loaded assemblies, then filters them through GetStandardValuesCore and sorts them.
 * Subclasses narrow the list by overriding BaseType, RequiredAttributeType or
 * GetStandardValuesCore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Jaltalia.Internal;
using Jaltalia.Reflection;

namespace Jaltalia.ComponentModel
{
    public abstract class TypeConverterBase : TypeConverter
    {
        #region Public Methods

        public override bool CanConvertFrom(ITypeDescriptorContext? context, Type? sourceType)
        {
            // Any non-null source type is accepted here; whether a value really converts is
            // settled in ConvertFrom.
            return sourceType != null;
        }

        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object? value)
        {
            if (value == null)
            {
                return null;
            }

            // The value's text is taken as a type name. When Type.GetType cannot resolve it, the
            // base converter is tried, and its NotSupportedException is swallowed so the result is
            // null.
            string? typeName = value.ToString();
            object? converted = typeName != null ? Type.GetType(typeName) : null;
            try
            {
                if (converted == null)
                {
                    converted = base.ConvertFrom(context, culture, value);
                }
            }
            catch (NotSupportedException)
            {
            }

            return converted;
        }

        public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
        {
            Type? type = value as Type;
            // Only Type values produce text; any other value, or a destination this converter
            // rejects, gives null.
            return value != null && type != null && base.CanConvertTo(destinationType)
                ? type.GetAssemblyQualifiedNameLight()
                : null;
        }

        /// <summary>
        /// False lets users enter type names that are not in the list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context)
        {
            return false;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext? context)
        {
            return true;
        }

        public sealed override StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context)
        {
            // A null BaseType gives an empty list.
            if (this.BaseType == null)
            {
                return new StandardValuesCollection(null);
            }

            // Without a context, the whole application domain is scanned.
            IEnumerable<Type> allTypes = context == null
                ? this.GetTypesFromAppDomain()
                : this.GetTypesFromContext(context);
            // The queries are lazy, so most reflection errors surface inside ToList here and yield
            // an empty list; a missing discovery service throws earlier and propagates.
            try
            {
                // Example: with TypeDescriptorContextMock and the default BaseType, the service
                // returns int, string and byte; none is abstract, so all are kept and sorted as
                // System.Byte, System.Int32, System.String.
                return new StandardValuesCollection(this.GetStandardValuesCore(allTypes).OrderBy(type => type.ToString()).ToList());
            }
            catch (Exception)
            {
                return new StandardValuesCollection(null);
            }
        }
        #endregion

        #region Private Methods

        private IEnumerable<Type> GetTypesFromAppDomain()
        {
            Type? attributeType = this.RequiredAttributeType;
            IEnumerable<Assembly> allAssemblies = AppDomain.CurrentDomain.GetAssemblies()
                                                           .Where(assembly => !assembly.GlobalAssemblyCache);
            // An attribute from outside the core library can only be applied by types in its own
            // assembly or in assemblies that reference it, so the scan is narrowed to those
            // assemblies.
            if (attributeType != null && attributeType.Assembly != typeof(string).Assembly)
            {
                string attributeAssemblyName = attributeType.Assembly.GetName().Name;
                allAssemblies = allAssemblies.Where(AssemblyInspector.IsRelevant)
                                             .Where(assembly => assembly.GetReferencedAssemblies()
                                                                        .Any(reference => reference.Name == attributeAssemblyName)).Union(new[] {attributeType.Assembly});
            }

            Type? baseType = this.BaseType;

            return from type in allAssemblies.SelectMany(AssemblyInspector.GetTypes)
                where baseType.IsAssignableFrom(type)
                select type;
        }

        private IEnumerable<Type> GetTypesFromContext(ITypeDescriptorContext context)
        {
            ITypeDiscoveryService? typeService = (ITypeDiscoveryService?) context.GetService(typeof(ITypeDiscoveryService));
            if (typeService == null)
            {
                throw BasicExceptionBuilder.ArgumentNull(nameof(typeService));
            }
            // Passing true asks the service to exclude global types.
            return typeService.GetTypes(this.BaseType, true).Cast<Type>();
        }

        protected virtual IEnumerable<Type> GetStandardValuesCore(IEnumerable<Type> allTypes)
        {
            Type? requiredAttributeType = this.RequiredAttributeType;
            // Abstract types are dropped; these include interfaces and static classes.
            IEnumerable<Type> baseTypes = allTypes.Where(type => !type.IsAbstract);

            if (requiredAttributeType != null)
            {
                // The attribute must be declared on the type itself; inherited copies do not
                // count.
                baseTypes = baseTypes.Where(type => type.IsDefined(requiredAttributeType, false));
            }
            return baseTypes;
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// By default, object admits every type, and a null attribute type applies no attribute
        /// filter.
        /// </summary>
        protected virtual Type? BaseType => typeof(object);

        protected virtual Type? RequiredAttributeType => null;
        #endregion
    }
}
