/*
 * Maps an entity member of type TMember onto a Blob field that holds raw bytes, and leaves
 * decoding those bytes to an IBlobMapper. Reads go through GetMemberValue, which decodes only when
 * needed and writes the decoded value back into the field. Database writes receive only the bytes.
 * XML and string input carry base64 content whose first four bytes are an Int32 length, followed
 * by that many payload bytes. Blob members cannot be keys and do not use the column default.
 */
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Validation;
using Jaltalia.Xml;
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;

namespace Jaltalia.PersistenceFramework.Internal
{
    public abstract class BlobMemberInfo<TData, TMember> :
        DataMemberInfo<TData, Blob, TMember>
        where TData : class, new()
    {
        /// <summary>
        /// Kept in its own field because GetMemberValue(byte[]) is needed, and the IDataMapper type
        /// of the base Mapper property does not offer it.
        /// </summary>
        private readonly IBlobMapper<TMember> mapper;

        internal BlobMemberInfo(string memberName, string dbFieldName, Func<TData, Blob> getter, Action<TData, Blob> setter, IBlobMapper<TMember> mapper)
            : base(memberName, dbFieldName, getter, setter, mapper)
        {
            this.mapper = mapper;
        }

        /// <summary>
        /// Always default(Blob), without loading metadata, so a column default never becomes the
        /// blob's default and SetDefault clears the field.
        /// </summary>
        public sealed override Blob DefaultValue
        {
            get
            {
                return default(Blob);
            }
        }

        /// <summary>
        /// A blob member can never take part in an entity key.
        /// </summary>
        internal sealed override EntityKey AddKey(EntityKey key, TData data)
        {
            throw this.CannotBeKey();
        }

        /// <summary>
        /// The database receives the raw byte array, not the Blob wrapper.
        /// </summary>
        internal sealed override object GetDbValue(TData data)
        {
            return this.GetFieldValue(data).UnderlyingData;
        }

        /// <summary>
        /// There are three steps. A non-null value from mapper.ToMember is returned as is.
        /// Otherwise null or empty bytes give default(TMember). Otherwise the bytes are decoded,
        /// and if that yields a value the field is rewritten as a Blob holding the same bytes and
        /// that value, so the next call takes the first step. A null decode result is not stored,
        /// so it is decoded again next time.
        /// </summary>
        internal sealed override TMember GetMemberValue(TData data)
        {
            var field = this.GetFieldValue(data);

            var ret = this.mapper.ToMember(field);
            
            if (ret != null)
            {
                return ret;
            }

            if (field.UnderlyingData.IsNullOrEmpty())
            {
                return default(TMember);
            }
            
            ret = this.mapper.GetMemberValue(field.UnderlyingData);
            
            if (ret != null)
            {
                this.SetFieldValue(data, new Blob(field.UnderlyingData, ret));
            }
            
            return ret;
        }
        /// <summary>
        /// Returns a fresh copy, so changes to the result do not reach the stored bytes; null or
        /// empty storage gives an empty array.
        /// </summary>
        public byte[] GetRawData<TEntity>(TEntity entity)
            where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            var blob = this.GetFieldValue(entity.DataHolder).UnderlyingData;
            if (blob.IsNullOrEmpty())
            {
                return Array.Empty<byte>();
            }

            var ret = new byte[blob.Length];
            blob.CopyTo(ret, 0);

            return ret;
        }

        public void SetRawData<TEntity>(TEntity entity, byte[] value)
            where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            // Decodes the member value at once and stores it together with the bytes.
            this.SetFieldValue(JaltaliaAssert.IsNotNull(entity, nameof(entity)).DataHolder, new Blob(value, this.mapper.GetMemberValue(value)));
        }

        internal sealed override TMember FromObject(object value)
        {
            // A value of another type throws InvalidCastException.
            return (TMember)value;
        }

        /// <summary>
        /// Fills the whole buffer. ReadContentAsBase64 may return fewer bytes than asked, so it
        /// loops, and a zero return means the content ended early.
        /// </summary>
        private void ReadArray(byte[] buffer, XmlReader reader)
        {
            var remaining = buffer.Length;
            var index = 0;
            while (remaining > 0)
            {
                var read = reader.ReadContentAsBase64(buffer, index, remaining);
                if (read == 0)
                {
                    throw this.WrongXml();
                }

                remaining -= read;
                index += read;
            }
        }

        private byte[] ReadBlob(int size, XmlReader reader)
        {
            // The chunk is at most 4096 bytes and the stream grows only as data is read; for size
            // 10000 the reads ask for 4096, 4096 and 1808 bytes.
            var chunk = new byte[Math.Min(size, 4096)];
            using (var stream = new MemoryStream())
            {
                var remaining = size;
                while (remaining > 0)
                {
                    var read = reader.ReadContentAsBase64(chunk, 0, Math.Min(chunk.Length, remaining));
                    if (read == 0)
                    {
                        throw this.WrongXml();
                    }

                    stream.Write(chunk, 0, read);
                    remaining -= read;
                }

                return stream.ToArray();
            }
        }

        internal sealed override void ReadStringContent(TData data, string xmlValue)
        {
            Blob blob;

            // Unlike the base, empty text clears the field instead of leaving it unchanged.
            if (xmlValue.IsNullOrEmpty())
            {
                blob = default(Blob);
            }
            else if (!this.TryParse(xmlValue, out blob))
            {
                throw this.WrongXml();
            }

            this.SetFieldValue(data, blob);
        }

        internal sealed override void ReadXmlContent(TData data, XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // The content starts with a four-byte length, decoded by BitConverter in the
            // platform's byte order.
            var sizeBytes = new byte[4];
            this.ReadArray(sizeBytes, reader);
            var size = BitConverter.ToInt32(sizeBytes, 0);
            if (size < 0)
            {
                throw this.WrongXml();
            }

            // Zero length stores default(Blob); any payload is read in chunks.
            if (size == 0)
            {
                this.SetFieldValue(data, default(Blob));
            }
            else
            {
                var buffer = this.ReadBlob(size, reader);

                this.SetFieldValue(data, new Blob(buffer));
            }
        }

        internal sealed override bool TryParse(string expression, out Blob value)
        {
            value = default(Blob);

            if (expression.IsNullOrEmpty())
            {
                return false;
            }

            var buffer = Convert.FromBase64String(expression);
            if (buffer.Length < sizeof(int))
            {
                return false;
            }

            var size = BitConverter.ToInt32(buffer, 0);
            // The length must fit in the decoded bytes after the prefix: 10 decoded bytes allow a
            // length of at most 6, and any bytes past the length are dropped.
            if (size < 0 || size > buffer.Length - sizeof(int))
            {
                return false;
            }

            if (size == 0)
            {
                // Zero length counts as success with default(Blob).
                return true;
            }

            // Moves the payload to the front and then trims the array; with length 6 in 10 bytes,
            // bytes 4 to 9 become the whole array.
            Buffer.BlockCopy(buffer, sizeof(int), buffer, 0, size);
            Array.Resize(ref buffer, size);

            value = new Blob(buffer);

            return true;
        }

        /// <summary>
        /// There is no blob-specific rule; the base still checks null and IsValidField before
        /// reaching this.
        /// </summary>
        internal sealed override Exception ValidateCore(Blob value)
        {
            return null;
        }

        private Exception WrongXml()
        {
            // Reports "Blob" rather than the text that failed.
            return ExceptionBuilder.WrongXmlFormat<TMember>("Blob", this.DisplayName);
        }
    }
}
