/*
 * Enumerations for data-access settings: change logging, metadata inclusion, schema object kind,
 * stream and column option flags, string trimming, system kind and update kind. All of them except
 * StringTrimOption are data contracts. Their EnumMember values give short codes, so the serialized
 * text of a member is its code rather than its name or number.
 */
using System;
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    public enum LogChangesKind
    {
        [EnumMember(Value = "n")]
        Never = 0,
        [EnumMember(Value = "c")]
        OnlyWhenChanged = 1,
        [EnumMember(Value = "a")]
        Always = 2
    }

    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    public enum MetadataOption
    {
        [EnumMember(Value = "i")]
        IncludeMetadata = 0,
        [EnumMember(Value = "e")]
        ExcludeMetadata = 1,
        [EnumMember(Value = "o")]
        OnlyMetadata = 2
    }

    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    public enum SchemaKind
    {
        [EnumMember(Value = "t")]
        Table = 0,
        [EnumMember(Value = "s")]
        Sequence = 1
    }

    [Flags]
    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    public enum StreamOptions
    {
        /// <summary>
        /// None has no EnumMember, so it is not a named member of the data contract; only
        /// IsCompressed carries a code.
        /// </summary>
        None = 0,
        [EnumMember(Value = "c")]
        IsCompressed = 1
    }

    public enum StringTrimOption
    {
        None = 0,
        Start = 1,
        End = 2,
        /// <summary>
        /// Both equals Start | End numerically (1 | 2 = 3), even though this enum has no Flags
        /// attribute.
        /// </summary>
        Both = 3
    }

    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    public enum SystemKind
    {
        [EnumMember(Value = "d")]
        Dev = 0,
        [EnumMember(Value = "t")]
        Test = 1,
        [EnumMember(Value = "p")]
        PreProd = 2,
        [EnumMember(Value = "s")]
        Training = 3,
        [EnumMember(Value = "rt")]
        RegressionTest = 4,
        [EnumMember(Value = "l")]
        Live = 5,
        [EnumMember(Value = "demo")]
        Demo = 6
    }

    /// <summary>
    /// The bit values 1, 2, 4 and 8 combine freely, so LogValue | PrimaryKeyField is 10. No member
    /// has the value 0.
    /// </summary>
    [Flags]
    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    public enum UpdateColumnOptions
    {
        [EnumMember(Value = "d")]
        DoNotChangeValue = 1,
        [EnumMember(Value = "l")]
        LogValue = 2,
        [EnumMember(Value = "w")]
        UseInWhereClause = 4,
        [EnumMember(Value = "p")]
        PrimaryKeyField = 8
    }

    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    public enum UpdateKind
    {
        [EnumMember(Value = "i")]
        Insert = 0,
        [EnumMember(Value = "u")]
        Update = 1,
        [EnumMember(Value = "d")]
        Delete = 2
    }
}
