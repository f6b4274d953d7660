/*
 * Fields of a request record used in data contract serialization. Each member is written under the
 * upper-case text in its EnumMember value, not under its C# name, so renaming a member is safe for
 * the wire format while editing a Value string changes it. The numeric order of the members
 * carries no serialized meaning.
 */
namespace Jaltalia.Runtime.InteropServices.Internal
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://jaltalia.example/Messaging")]
    internal enum RequestField
    {
        [EnumMember(Value = "ID")]
        Id,

        [EnumMember(Value = "QUEUEID")]
        QueueId,

        [EnumMember(Value = "PRIORITY")]
        Priority,

        [EnumMember(Value = "REQUESTNAME")]
        RequestName,

        [EnumMember(Value = "METHOD")]
        MethodName,

        [EnumMember(Value = "PARAMCOUNT")]
        ParameterCount,

        [EnumMember(Value = "PARAMETERS")]
        Parameters,

        [EnumMember(Value = "REQUESTMETADATA")]
        RequestMetadata,

        [EnumMember(Value = "SCHEDULEDATE")]
        ScheduleDate,

        [EnumMember(Value = "STATE")]
        State,

        [EnumMember(Value = "STARTDATE")]
        StartDate,

        [EnumMember(Value = "ENDDATE")]
        EndDate,

        [EnumMember(Value = "ERRORCODE")]
        ErrorCode,

        [EnumMember(Value = "RESULT")]
        Result,

        [EnumMember(Value = "OBJECTTYPE")]
        ObjectType,

        [EnumMember(Value = "OBJECTKEY")]
        ObjectKey,

        [EnumMember(Value = "PARENTID")]
        ParentId,

        [EnumMember(Value = "RETRYNUMBER")]
        RetryNumber,

        /// <summary>
        /// The creation and last-change fields use short serialized codes that bear no resemblance
        /// to the member names. Any mapping to stored columns has to follow these Value strings
        /// exactly, not the C# names.
        /// </summary>
        [EnumMember(Value = "NDAT")]
        CreationDate,

        [EnumMember(Value = "NUSER")]
        CreationUser,

        [EnumMember(Value = "LDAT")]
        LastChangeDate,

        [EnumMember(Value = "LUSER")]
        LastChangeUser,

        [EnumMember(Value = "OWNERID")]
        OwnerId
    }
}
