using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Wire contract for a raw SQL data query.
    /// </summary>
    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    [DebuggerDisplay("{" + nameof(SqlCommand) + "}")]
    public sealed class QueryDataParameter : IQueryParameter
    {
        [DataMember(EmitDefaultValue = false)]
        public int? MaxRecordCount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int? MaxStringLength { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public MetadataOption MetadataOption { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public object[] Parameters { get; set; }

        /// <summary>
        /// When null, GetConstraints derives the value from ApplyConstraints.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DataTableConstraints? Constraints { get; set; }

        /// <summary>
        /// Gets the data constraints. 
        /// </summary>
        /// <remarks>  
        /// When <see cref="Constraints"/> are specified they take priority over <see cref="ApplyConstraints"/>.
        /// Otherwise if <see cref="ApplyConstraints"/> is false then it defaults to <see cref="DataTableConstraints.RequiresData"/>.
        /// And if <see cref="ApplyConstraints"/> is true then it uses the constraints for <see cref="DataTableConstraints.All"/>.
        /// </remarks>
        internal DataTableConstraints GetConstraints()
        {
            // Example: Constraints null and ApplyConstraints false gives RequiresData. Any
            // explicit Constraints value wins.
            return Constraints ?? (ApplyConstraints ? DataTableConstraints.All : DataTableConstraints.RequiresData);
        }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan? CommandTimeout { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string DatabaseName { get; set; } = string.Empty;

        [DataMember(EmitDefaultValue = false)]
        public string SqlCommand { get; set; } = string.Empty;

        /// <summary>
        /// A false value is not emitted. The serializer does not run this initializer, so the
        /// receiver also sees false.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool ApplyConstraints { get; set; } = true;

        [DataMember(EmitDefaultValue = false)]
        public bool ShouldEncodeAttributeNames { get; set; }
    }
}
