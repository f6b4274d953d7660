/*
 * Supplies a property's display name, looking it up first in DisplayNames for the current UI
 * culture and, when that yields only whitespace, in a member info built from the property by
 * reflection. [CallerMemberName] fills propertyName with the name of the property the attribute is
 * applied to, so only the type must be given. The member info is created on the first fallback and
 * kept, so a missing property surfaces as MissingMemberException then, not at construction.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Jaltalia.Globalization;
using System.Runtime.CompilerServices;
using Jaltalia.ComponentModel.Internal;

namespace Jaltalia.ComponentModel;

[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public class PropertyDisplayNameAttribute : DisplayNameAttribute
{
    private readonly RuntimeTypeHandle typeHandle;

    private IMemberInfo? memberInfo;

    public PropertyDisplayNameAttribute(Type type, [CallerMemberName] string? propertyName = "")
    {
        if (type is null) throw new ArgumentNullException(nameof(type));
        if (propertyName.IsNullOrEmpty()) throw new ArgumentNullException(nameof(propertyName));
        // Only the handle is stored; Type turns it back into a Type on each access.
        typeHandle = type.TypeHandle;
        PropertyName = propertyName;
    }

    public Type Type { get { return Type.GetTypeFromHandle(typeHandle); } }
    public string PropertyName { get; }

    protected virtual IMemberInfo CreateMemberInfo()
    {
        var propInfo = Type.GetProperty(PropertyName);
        if (propInfo is null)
            throw new MissingMemberException(Type.ToString(), PropertyName);
        return new UserDefinedMemberInfo(propInfo);
    }

    public override string DisplayName
    {
        get
        {
            var displayName = DisplayNames.GetDisplayName(Type, PropertyName, CultureInfo.CurrentUICulture, false);
            if (displayName.IsNullOrWhiteSpace())
            {
                memberInfo ??= CreateMemberInfo();
                displayName = memberInfo.DisplayName;
            }
            return displayName;
        }
    }
}
