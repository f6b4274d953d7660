/*
 * Turns enum values into localized display strings and back, reading each member's text from an
 * assembly's EnumNames resources and its description from EnumDescriptions resources, under a key
 * built from the enum type name and member name. ConvertTo and ConvertFrom read the names
 * resources directly and defer to EnumConverter when there is no resource set or no text matches.
 * Values, the lookup dictionaries and the sorted list are built lazily with the UI culture current
 * on first access, then kept for the instance's life. The generic subclass keeps one instance per
 * UI culture and exposes the same maps keyed by the concrete enum type.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Globalization;

namespace Jaltalia.ComponentModel;

using Jaltalia.Collections.Generic;

public class LocalizedEnumConverter : EnumConverter
{
    /// <summary>
    /// Shared per-assembly resource manager caches; the fields they fill are nullable, and each use
    /// goes through HasNamesManager or HasDescriptionsManager first.
    /// </summary>
    private static readonly ResourceManagerCache defaultNamesManagers = new("EnumNames.resources");
    private static readonly ResourceManagerCache descriptionsManagers = new("EnumDescriptions.resources");
    private readonly ResourceManager? namesManager;
    private readonly ResourceManager? descriptionsManager;
    private readonly string namePattern;
    /// <summary>
    /// Lazily built snapshots; each is filled once through LazyInitializer and never refreshed, so
    /// a converter keeps the texts of the UI culture that was current when they were first built.
    /// </summary>
    private ReadOnlyCollection<(Enum value, string name)>? values;
    private ReadOnlyCollection<(Enum value, string name)>? sortedValues;
    private ReadOnlyDictionary<Enum, string>? valueDictionary;
    private ReadOnlyDictionary<string, Enum>? inverseDictionary;
    private ReadOnlyDictionary<Enum, string>? descriptionDictionary;

    /// <summary>
    /// The default pattern "{0}_{1}" joins type and member name, so Color.Red is looked up as
    /// "Color_Red".
    /// </summary>
    public LocalizedEnumConverter(Type type)
        : this(type, defaultNamesManagers, "{0}_{1}")
    {
    }

    /// <summary>
    /// namePattern must place the enum type name at {0} and the member name at {1}; descriptions
    /// always come from the shared EnumDescriptions cache, whichever namesManagers is passed.
    /// </summary>
    protected LocalizedEnumConverter(Type type, ResourceManagerCache namesManagers, string namePattern)
        : base(type)
    {
        if (type is null) throw new ArgumentNullException(nameof(type));
        if (namesManagers is null) throw new ArgumentNullException(nameof(namesManagers));
        if (namePattern.IsNullOrEmpty()) throw new ArgumentNullException(nameof(namePattern));

        namesManager = namesManagers[type.Assembly];
        descriptionsManager = descriptionsManagers[type.Assembly];
        this.namePattern = namePattern;
    }

    private bool HasNamesManager { get { return namesManager is not null; } }
    private bool HasDescriptionsManager { get { return descriptionsManager is not null; } }

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object? value)
    {
        if (HasNamesManager)
        {
            if (value is string str)
            {
                // Scans members in declaration order and compares localized text with ordinal,
                // case-sensitive equality, so the first matching member wins; unmatched or
                // non-string input goes to EnumConverter, which parses member names.
                foreach (var enumValueName in Enum.GetNames(EnumType))
                {
                    var enumResourceKey = namePattern.FormatWith(EnumType.Name, enumValueName);
                    var enumValue = namesManager.GetString(enumResourceKey, culture);
                    if (enumValue == str)
                        return Enum.Parse(EnumType, enumValueName);
                }
            }
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
    {
        if (HasNamesManager && destinationType == typeof(string))
        {
            if (value is Enum enumValue)
            {
                var stringValue = GetStringValue(namesManager, enumValue, culture);
                // GetString gives null for a missing key and an empty text is treated the same, so
                // such values fall through to the base conversion.
                if (!stringValue.IsNullOrEmpty())
                    return stringValue;
            }
        }
        // A value that already has the requested type is returned unchanged rather than passed to
        // EnumConverter.
        if (value is not null && value.GetType() == destinationType)
            return value;
        return base.ConvertTo(context, culture, value, destinationType);
    }

    private string? GetStringValue(ResourceManager resourceManager, Enum? enumValue, CultureInfo? culture)
    {
        // Builds the same key as ConvertFrom from the value's runtime enum type, e.g. Color.Red
        // with "{0}_{1}" reads "Color_Red" in the given culture.
        return resourceManager.GetString(namePattern.FormatWith(enumValue?.GetType().Name, Enum.GetName(enumValue!.GetType(), enumValue)), culture);
    }

    protected internal ReadOnlyCollection<(Enum value, string name)> Values { get { return LazyInitializer.EnsureInitialized(ref this.values, CreateValues); } }

    private ReadOnlyCollection<(Enum value, string name)> CreateValues()
    {
        // One entry per value from Enum.GetValues, named through ConvertTo, so a member with no
        // localized text gets whatever EnumConverter produces.
        return Enum.GetValues(EnumType).Cast<Enum>().Select(enumValue => (value: enumValue, name: ConvertToString(null, CultureInfo.CurrentUICulture, enumValue)!)).ToList().AsReadOnly();
    }

    public ReadOnlyDictionary<Enum, string> ValueDictionary { get { return LazyInitializer.EnsureInitialized(ref this.valueDictionary, CreateValueDictionary); } }

    private ReadOnlyDictionary<Enum, string> CreateValueDictionary()
    {
        return new ReadOnlyDictionary<Enum, string>(this.Values.ToDictionary(item => item.value, item => item.name));
    }

    public ReadOnlyDictionary<string, Enum> InverseDictionary { get { return LazyInitializer.EnsureInitialized(ref this.inverseDictionary, CreateInverseDictionary); } }

    private ReadOnlyDictionary<string, Enum> CreateInverseDictionary()
    {
        // Two members with equal localized names would give ToDictionary a repeated key, which it
        // rejects with ArgumentException.
        return new ReadOnlyDictionary<string, Enum>(this.Values.ToDictionary(item => item.name, item => item.value));
    }


    public ReadOnlyDictionary<Enum, string> DescriptionDictionary { get { return LazyInitializer.EnsureInitialized(ref this.descriptionDictionary, CreateDescriptionDictionary); } }

    private ReadOnlyDictionary<Enum, string> CreateDescriptionDictionary()
    {
        // Members with no description text, or an assembly without EnumDescriptions resources, map
        // to an empty string instead of being left out.
        return new ReadOnlyDictionary<Enum, string>(this.Values.ToDictionary(item => item.value, item => GetDescription(item.value, CultureInfo.CurrentUICulture)));
    }

    private string GetDescription(Enum enumValue, CultureInfo culture)
    {
        if (!HasDescriptionsManager)
            return string.Empty;
        return GetStringValue(descriptionsManager, enumValue, culture) ?? string.Empty;
    }

    protected internal ReadOnlyCollection<(Enum value, string name)> SortedValues
    {
        get { return LazyInitializer.EnsureInitialized(ref this.sortedValues, CreateSortedValues); }
    }

    private ReadOnlyCollection<(Enum value, string name)> CreateSortedValues()
    {
        // Ordered by localized name using the default culture-sensitive comparison; OrderBy is
        // stable, so equal names keep declaration order.
        return this.Values.OrderBy(pair => pair.name).ToList().AsReadOnly();
    }


    public string GetSelectSqlPart(string columnName, string? tableIdentifier)
    {
        return GetSelectSqlPart(columnName, tableIdentifier, false);
    }

    /// <summary>
    /// Emits a SQL CASE expression that maps stored member names to localized text: for column
    /// STATUS, table t and one member Active localized as Won't do, it yields lines case t.STATUS,
    /// when 'Active' then 'Won''t do', end as "STATUS". Each value is written through its ToString,
    /// single quotes in names are doubled, and suppressColumnNaming drops the alias.
    /// </summary>
    public string GetSelectSqlPart(string columnName, string? tableIdentifier, bool suppressColumnNaming)
    {
        if (columnName.IsNullOrEmpty()) throw new ArgumentNullException(nameof(columnName));
        var sb = new StringBuilder("case ");
        if (!tableIdentifier.IsNullOrEmpty())
            sb.Append(tableIdentifier).Append('.');
        sb.Append(columnName);
        foreach (var (value, name) in this.Values)
        {
            sb.AppendLine().Append("  when '").Append(value).Append("' then '").Append(name?.Replace("'", "''")).Append('\'');
        }
        sb.AppendLine().Append("end");
        if (!suppressColumnNaming)
        {
            sb.Append(" as \"").Append(columnName).Append('"');
        }
        sb.AppendLine();
        return sb.ToString();
    }
}

/// <summary>
/// The private constructor means instances come only from Current, one per UI culture, so each
/// culture's texts are built once and reused.
/// </summary>
public class LocalizedEnumConverter<TEnum> : LocalizedEnumConverter
    where TEnum : struct, Enum
{
    private static readonly CacheDictionary<CultureInfo, LocalizedEnumConverter<TEnum>> cache = new CacheDictionary<CultureInfo, LocalizedEnumConverter<TEnum>>();
    private ReadOnlyDictionary<TEnum, string>? valueDictionary;
    private ReadOnlyDictionary<string, TEnum>? inverseDictionary;
    private ReadOnlyDictionary<string, TEnum>? inverseUpperDictionary;
    private ReadOnlyDictionary<TEnum, string>? descriptionDictionary;

    private LocalizedEnumConverter()
        : base(typeof(TEnum))
    {
    }

    /// <summary>
    /// Keyed by CultureInfo.CurrentUICulture at each call, so switching a thread's UI culture
    /// selects, or creates, a separate converter with its own lazily built maps.
    /// </summary>
    public static LocalizedEnumConverter<TEnum> Current { get { return cache.GetValue(CultureInfo.CurrentUICulture, _ => new LocalizedEnumConverter<TEnum>()); } }

    /// <summary>
    /// Null gives null; a value missing from ValueDictionary, such as an undefined integer cast to
    /// TEnum, makes the indexer throw KeyNotFoundException.
    /// </summary>
    public static string? GetName(TEnum? value)
    {
        if (value is null) return null;
        return Current.ValueDictionary[value.Value];
    }

    public new ReadOnlyDictionary<TEnum, string> ValueDictionary { get { return LazyInitializer.EnsureInitialized(ref this.valueDictionary, CreateValueDictionary); } }
    public new ReadOnlyDictionary<string, TEnum> InverseDictionary { get { return LazyInitializer.EnsureInitialized(ref this.inverseDictionary, CreateInverseDictionary); } }
    /// <summary>
    /// Same entries as InverseDictionary with keys upper-cased by the invariant culture, for
    /// lookups on input upper-cased the same way; names differing only in case would collide here.
    /// </summary>
    public ReadOnlyDictionary<string, TEnum> InverseUpperDictionary { get { return LazyInitializer.EnsureInitialized(ref this.inverseUpperDictionary, CreateInverseUpperDictionary); } }
    public new ReadOnlyDictionary<TEnum, string> DescriptionDictionary { get { return LazyInitializer.EnsureInitialized(ref this.descriptionDictionary, CreateDescriptionDictionary); } }

    private ReadOnlyDictionary<TEnum, string> CreateValueDictionary()
    {
        return Convert(base.ValueDictionary);
    }

    private ReadOnlyDictionary<string, TEnum> CreateInverseDictionary()
    {
        return new ReadOnlyDictionary<string, TEnum>(base.InverseDictionary.ToDictionary(item => item.Key, item => (TEnum)item.Value));
    }

    private ReadOnlyDictionary<string, TEnum> CreateInverseUpperDictionary()
    {
        return new ReadOnlyDictionary<string, TEnum>(InverseDictionary.ToDictionary(item => item.Key.ToUpperInvariant(), item => item.Value));
    }

    private ReadOnlyDictionary<TEnum, string> CreateDescriptionDictionary()
    {
        return Convert(base.DescriptionDictionary);
    }

    private static ReadOnlyDictionary<TEnum, string> Convert(ReadOnlyDictionary<Enum, string> dictionary)
    {
        // Each boxed Enum key is unboxed to TEnum; the base maps were built for typeof(TEnum), so
        // the casts match.
        return new ReadOnlyDictionary<TEnum, string>(dictionary.ToDictionary(item => (TEnum)item.Key, item => item.Value));
    }
}
