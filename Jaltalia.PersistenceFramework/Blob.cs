using System.IO;

namespace Jaltalia.PersistenceFramework
{
    /// <summary>
    /// A wrapper of any type of structured binary data. (See remarks.)
    /// </summary>
    /// <remarks>
    /// The added value in comparison to using an array of bytes directly is, that the PersistenceFramework
    /// will create appropriate binary comparisons when this type is used for a property of an entity.
    /// 
    /// The blob may be empty, i.e. may have a length of zero bytes, but the blob itself may not be null.
    /// Whenever possible, Blob will allocate no or only a minimum amount of memory during operations.
    /// </remarks>
    public readonly struct Blob
    {
        internal byte[] UnderlyingData
        {
            get;
        }

        internal object MemberValue
        {
            get;
        }

        /// <summary>
        /// A blob built from a plain array has a null MemberValue.
        /// </summary>
        internal Blob(byte[] underlyingData) :
            this(underlyingData, memberValue: null)
        { }

        /// <summary>
        /// ToArray copies the stream contents, so later writes to the stream do not change
        /// UnderlyingData. The stream itself is kept as MemberValue.
        /// </summary>
        internal Blob(MemoryStream memoryStream) :
            this(memoryStream.ToArray(), memoryStream)
        { }

        internal Blob(byte[] underlyingData, object? memberValue)
        {
            this.UnderlyingData = underlyingData;
            this.MemberValue = memberValue;
        }
    }
}
