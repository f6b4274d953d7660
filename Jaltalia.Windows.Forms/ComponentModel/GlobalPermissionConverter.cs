/*
 * Converts values for the enum type that the edited object names through IHasGlobalPermissionType,
 * and lists its members in a custom sort order. Every TypeConverter override here forwards to a
 * SortedEnumConverter that is built anew on each call from the context. No state is kept between
 * calls, so the enum type can change whenever the instance or its GlobalPermissionType changes.
 * Without a usable context, the calls fall back to a converter built for typeof(Enum).
 */
using System;
using Jaltalia.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Jaltalia.ComponentModel;

/// <summary>Represents a <seealso cref="TypeConverter"/> that can specify sorted enumeration values within a specified <see cref="IHasGlobalPermissionType.GlobalPermissionType"/> object.</summary>
public sealed class GlobalPermissionConverter : TypeConverter
{
    /// <summary>
    /// An EnumConverter whose only change is the comparer it uses to order the standard values.
    /// </summary>
    private sealed class SortedEnumConverter : EnumConverter
    {
        /// <summary>
        /// Private, so instances are created only through Get, which picks the enum type from the
        /// context.
        /// </summary>
        private SortedEnumConverter(Type type) : base(type) {}

        /// <summary>
        /// Returns a new converter on every call and caches nothing. A null context, a null
        /// Instance, an instance that does not implement IHasGlobalPermissionType, or a null
        /// GlobalPermissionType all give the typeof(Enum) fallback.
        /// </summary>
        internal static SortedEnumConverter Get(ITypeDescriptorContext context)
        {
            // The pattern variable is bound inside the negated condition. It can be read below
            // only because every failing case has already returned.
            if (!((context?.Instance is IHasGlobalPermissionType hasPermType) && (hasPermType.GlobalPermissionType != null)))
                return new(typeof(Enum));

            return new(hasPermType.GlobalPermissionType);
        }

        /// <summary>
        /// EnumConverter sorts its standard values with this comparer, so the value list follows
        /// EnumComparer.Default rather than the default ordering.
        /// </summary>
        protected override System.Collections.IComparer Comparer => EnumComparer.Default;
    }

    /// <inheritdoc cref="M:System.ComponentModel.TypeConverter.CanConvertFrom(ITypeDescriptorContext, Type)"/>
    /// <param name="context" />
    /// <param name="sourceType" />
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => SortedEnumConverter.Get(context).CanConvertFrom(context, sourceType);

    /// <inheritdoc cref="M:System.ComponentModel.TypeConverter.CanConvertTo(ITypeDescriptorContext?,Type)"/>
    /// <param name="context" />
    /// <param name="destinationType" />
    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType) => SortedEnumConverter.Get(context).CanConvertTo(context, destinationType);

    /// <inheritdoc cref="M:System.ComponentModel.TypeConverter.ConvertFrom(ITypeDescriptorContext?,CultureInfo?,object)"/>
    /// <param name="context" />
    /// <param name="culture" />
    /// <param name="value" />
    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object? value) => SortedEnumConverter.Get(context).ConvertFrom(context, culture, value);

    /// <inheritdoc cref="M:System.ComponentModel.TypeConverter.ConvertTo(ITypeDescriptorContext?,CultureInfo?,object?,Type)"/>
    /// <param name="context" />
    /// <param name="culture" />
    /// <param name="value" />
    /// <param name="destinationType" />
    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType) => SortedEnumConverter.Get(context).ConvertTo(context, culture, value, destinationType);

    /// <inheritdoc cref="M:System.ComponentModel.TypeConverter.GetStandardValues(ITypeDescriptorContext?)"/>
    /// <param name="context" />
    public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context) => SortedEnumConverter.Get(context).GetStandardValues(context)!;

    /// <inheritdoc cref="M:System.ComponentModel.TypeConverter.GetStandardValuesExclusive(ITypeDescriptorContext?)"/>
    /// <param name="context" />
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context) => SortedEnumConverter.Get(context).GetStandardValuesExclusive(context);

    /// <inheritdoc cref="M:System.ComponentModel.TypeConverter.GetStandardValuesSupported(ITypeDescriptorContext?)"/>
    /// <param name="context" />
    public override bool GetStandardValuesSupported(ITypeDescriptorContext? context) => SortedEnumConverter.Get(context).GetStandardValuesSupported(context);
}
