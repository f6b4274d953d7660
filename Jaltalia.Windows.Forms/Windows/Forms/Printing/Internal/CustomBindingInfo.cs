/*
 * Data-contract records that describe custom bindings for printing. Each CustomBindingInfo holds
 * five strings: field, property, data source, data member and format. CustomBindingSet groups
 * these records into four lists. Because EmitDefaultValue is false, null strings and null lists
 * are left out of the serialized output.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Jaltalia.Windows.Forms.Printing.Internal
{
    [DataContract(Namespace = "http://framework.example/Printing")]
    internal sealed class CustomBindingInfo
    {
        /// <summary>
        /// Leaves every property null. DataContractSerializer does not run constructors, so
        /// deserialized instances also keep null for members absent from the data.
        /// </summary>
        internal CustomBindingInfo()
        {
        }

        /// <summary>
        /// The NotNull annotations are not enforced; null values are stored and then omitted when
        /// serializing.
        /// </summary>
        internal CustomBindingInfo([NotNull] string field, [NotNull] string property, [NotNull] string dataSource,
                                   [NotNull] string dataMember, [NotNull] string format)
        {
            Field = field;
            Property = property;
            DataSource = dataSource;
            DataMember = dataMember;
            Format = format;
        }

        [DataMember(EmitDefaultValue = false)]
        internal string Field { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        internal string Property { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        internal string DataSource { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        internal string DataMember { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        internal string Format { get; private set; }
    }

    [DataContract(Namespace = "http://framework.example/Printing")]
    internal sealed class CustomBindingSet
    {
        internal CustomBindingSet()
        {
            // A newly constructed set has four empty lists, so HasBindings is false until
            // something is added.
            BindingInfos           = new();
            ReportBaseBindings     = new();
            CalculatedFieldBindings = new();
            FormattingRuleBindings = new();
        }

        /// <summary>
        /// True if any of the four lists has an entry; for example, a single item in
        /// FormattingRuleBindings alone makes it true. Null lists count as empty.
        /// </summary>
        internal bool HasBindings => !BindingInfos.IsNullOrEmpty() || !ReportBaseBindings.IsNullOrEmpty() ||
                                     !CalculatedFieldBindings.IsNullOrEmpty() || !FormattingRuleBindings.IsNullOrEmpty();

        /// <summary>
        /// Nullable because deserialization can leave a missing list null; the private setter still
        /// lets the serializer fill it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        internal List<CustomBindingInfo>? BindingInfos { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        internal List<CustomBindingInfo>? ReportBaseBindings { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        internal List<CustomBindingInfo>? CalculatedFieldBindings { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        internal List<CustomBindingInfo>? FormattingRuleBindings { get; private set; }
    }
}
