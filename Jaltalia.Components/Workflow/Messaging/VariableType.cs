namespace Jaltalia.Workflow.Messaging;

///<summary>
/// A type of a state variable.
///</summary>
public enum VariableType
{
    /// <summary>
    /// A boolean state variable.
    /// </summary>
    Boolean,

    /// <summary>
    /// A byte array state variable.
    /// </summary>
    Bytes,

    /// <summary>
    /// A short state variable.
    /// </summary>
    Short,

    /// <summary>
    /// An integer state variable.
    /// </summary>
    Integer,

    /// <summary>
    /// A long state variable.
    /// </summary>
    Long,

    /// <summary>
    /// A double state variable.
    /// </summary>
    Double,

    /// <summary>
    /// A date-time state variable.
    /// </summary>
    Date,

    /// <summary>
    /// A string state variable.
    /// </summary>
    String,

    /// <summary>
    /// A decimal state variable.
    /// </summary>
    Number,

    /// <summary>
    /// A null state variable. No type. No value.
    /// </summary>
    Null,

    /// <summary>
    /// A file state variable (The path to this file is stored as a string).
    /// </summary>
    File,

    /// <summary>
    /// A binary state variable
    /// </summary>
    Object,

    /// <summary>
    /// A json state variable
    /// </summary>
    Json,

    /// <summary>
    /// A xml state variable
    /// </summary>
    Xml
}
