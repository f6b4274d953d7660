namespace Jaltalia.Runtime.InteropServices
{
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Tri-state boolean exposed to COM; Null is zero and so the default value.
    /// </summary>
    [ComVisible(true)]
    [Guid("5E227B70-58D2-4953-B39B-C92634C66E99")]
    public enum NullableBoolean
    {
        [EnumMember]
        Null = 0,

        [EnumMember]
        True = 1,

        [EnumMember]
        False = 2
    }
}
