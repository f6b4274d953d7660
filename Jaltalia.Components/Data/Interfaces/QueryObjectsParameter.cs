/*
 * Describes an object query against one table: database, schema and table names, metadata option,
 * timeout and a dictionary of named filter values, all serialised as a data contract.
 * TableIdentifier is a view over the three name properties. Reading it builds a new identifier,
 * and assigning one splits it back into the names. ToString gives a readable summary, writing
 * array values as an in-list and other values as name = value. Clone copies the scalar members and
 * gives the copy its own dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Jaltalia.Data.Interfaces
{
    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    [KnownType(typeof(object[]))]
    public sealed class QueryObjectsParameter : IQueryParameter, IQueryTableParameter
    {
        /// <summary>
        /// The field is serialised directly because Parameters only exposes it. Callers editing
        /// through Parameters change this same dictionary.
        /// </summary>
        [DataMember]
        private Dictionary<string, object> parameters = new Dictionary<string, object>();

        [DataMember(EmitDefaultValue = false)]
        public MetadataOption MetadataOption { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan? CommandTimeout { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string DatabaseName { get; set; } = string.Empty;
        
        [DataMember(EmitDefaultValue = false)]
        public string SchemaName { get; set; } = string.Empty;

        [DataMember(EmitDefaultValue = false)]
        public string TableName { get; set; } = string.Empty;

        public IDictionary<string, object> Parameters => parameters;

        public TableIdentifier TableIdentifier
        {
            // Each read creates a new TableIdentifier, whose constructor turns null names into
            // empty strings.
            get => new TableIdentifier(DatabaseName, SchemaName, TableName);
            set
            {
                if (value is null)
                    throw new ArgumentNullException(nameof(value));
                DatabaseName = value.DatabaseName;
                SchemaName = value.SchemaName;
                TableName = value.TableName;
            }
        }

        public void Add<T>(string name, T value)
        {
            // Dictionary.Add throws on a duplicate or null name rather than overwriting.
            parameters.Add(name, value);
        }

        public override string ToString()
        {
            // The capacity is only an estimate: 50 plus 20 per parameter, e.g. 110 for three.
            var sb = new StringBuilder(50 + (parameters.Count * 20));
            sb.Append(DataAccessContract.BuildElementName(DatabaseName, SchemaName, TableName));
            sb.Append(" - ").Append(MetadataOption.ToString());
            if (parameters.Count > 0)
            {
                sb.Append(" - ");
                SerializeParameters(sb);
            }
            return sb.ToString();
        }

        private void SerializeParameters(StringBuilder sb)
        {
            // Despite its name, first turns true once a pair has been written, so from then on it
            // means a separator is needed.
            var first = false;
            foreach (var pair in parameters)
            {
                if (first)
                {
                    sb.Append(", ");
                }
                else
                {
                    first = true;
                }

                // Arrays become an in-list; for example, "Id" mapped to new object[] { 1, 2 }
                // gives Id in (1, 2).
                if (pair.Value is object[] values)
                {
                    SerializeInClause(sb, pair.Key, values);
                }
                else
                {
                    sb.Append(pair.Key).Append(" = ");
                    // Null prints as <null>, strings go inside single quotes as they are, and
                    // other values use ToString. For example, Name = "A" and Age = 3 give Name =
                    // 'A', Age = 3.
                    if (pair.Value == null)
                    {
                        sb.Append("<null>");
                    }
                    else if (pair.Value is string)
                    {
                        sb.Append('\'').Append(pair.Value.ToString()).Append('\'');
                    }
                    else
                    {
                        sb.Append(pair.Value.ToString());
                    }
                }
            }
        }


        /// <summary>
        /// Values go through StringBuilder.Append(object), so a null element adds nothing between
        /// its commas. An empty array gives name in ().
        /// </summary>
        private static void SerializeInClause(StringBuilder sb, string parameterName, IList<object> parameterValues)
        {
            sb.Append(parameterName).Append(" in (");
            var isFirst = true;
            foreach (var value in parameterValues)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    sb.Append(", ");
                }
                sb.Append(value);
            }
            sb.Append(')');
        }

        public QueryObjectsParameter Clone()
        {
            // Names, options and timeout are copied. The clone gets its own copy of the
            // dictionary, so it starts with the same parameters and shares no dictionary.
            var result = (QueryObjectsParameter)MemberwiseClone();
            result.parameters = new Dictionary<string, object>(parameters);
            return result;
        }
    }
}
