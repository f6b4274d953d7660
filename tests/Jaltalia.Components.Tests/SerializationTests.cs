/*
 * Tests DataContract serialization, DataContract validation, XML helpers, change sets of data
 * tables and the conversion of exceptions to WCF faults and back. Each test builds its input
 * inline, mostly from the nested Order and Shipment contracts, and compares the result after a
 * round trip or conversion.
 */
using System.Data;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Internal;
using Jaltalia.Serialization;
using Jaltalia.ServiceModel;
using Jaltalia.Test;
using Xunit;

namespace Jaltalia.Components.Tests;

/// <summary>DataContract round trips, validation and WCF fault marshalling.</summary>
public class SerializationTests
{
    /// <summary>
    /// Number is marked IsRequired, which the validation tests rely on. Lines starts as an empty
    /// list so that the collection initializer in Sample can add to it.
    /// </summary>
    [DataContract(Namespace = "http://tests")]
    public sealed class Order
    {
        [DataMember(IsRequired = true)]
        public string Number { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public List<string> Lines { get; set; } = new();
    }

    /// <summary>
    /// Holds the order in a public field, not a property, so validation must also follow data
    /// member fields.
    /// </summary>
    [DataContract(Namespace = "http://tests")]
    public sealed class Shipment
    {
        [DataMember]
        public Order Order;
    }

    /// <summary>
    /// A new instance on each access, so no test can change the sample another test sees.
    /// </summary>
    private static Order Sample => new() { Number = "A-17", Amount = 12.5m, Lines = { "x", "y" } };

    [Fact]
    public void Xml_and_binary_xml_round_trips_keep_all_members()
    {
        var xml = SerializationHelper.ToXml(Sample);
        var fromXml = SerializationHelper.ToObject<Order>(xml);
        // The binary XML form is round-tripped too, and both results are checked for all three
        // members.
        var fromBinary = SerializationHelper.ToObject<Order>(SerializationHelper.ToBinaryXml(Sample));

        Assert.Contains("A-17", xml);
        foreach (var order in new[] { fromXml, fromBinary })
        {
            Assert.Equal("A-17", order.Number);
            Assert.Equal(12.5m, order.Amount);
            Assert.Equal(new[] { "x", "y" }, order.Lines);
        }
    }

    [Fact]
    public void Validation_rejects_a_missing_required_member()
    {
        Sample.Validate();

        // An empty Number counts as missing for the required member, and Validate<Order> on null
        // throws the same exception.
        Assert.Throws<NoNullAllowedException>(() => new Order { Number = "" }.Validate());
        Assert.Throws<NoNullAllowedException>(() => DataContractValidator.Validate<Order>(null));
    }

    [Fact]
    public void Writing_from_a_reader_copies_every_following_sibling()
    {
        using var reader = XmlReader.Create(new StringReader("<a/><b/><c/>"), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment });
        var xml = new StringBuilder();
        // MoveToContent puts the reader on <a/>. Write must then copy that element and its
        // siblings b and c, not just the current node.
        reader.MoveToContent();
        using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            writer.Write(reader);

        // XmlWriter writes empty elements with a space before the slash.
        Assert.Equal("<a /><b /><c />", xml.ToString());
    }

    [Fact]
    public void Meta_table_is_read_from_xml_that_starts_with_a_declaration()
    {
        // FromXml has to get past the XML declaration in front of the root.
        var table = MetaTable.FromXml("<?xml version=\"1.0\"?><MetaTable><TableIdentifier DatabaseName=\"db\" SchemaName=\"dbo\" TableName=\"Orders\" /></MetaTable>");

        Assert.Equal("Orders", table.Identifier.TableName);
    }

    [Fact]
    public void Change_set_of_a_table_without_log_settings_finds_rows_by_their_key()
    {
        var table = new DataTable { ExtendedProperties = { ["DatabaseName"] = "db", ["SchemaName"] = "dbo", ["TableName"] = "Orders" } };
        table.PrimaryKey = new[] { table.Columns.Add("Id", typeof(int)) };
        table.Columns.Add("Number", typeof(string));
        table.Rows.Add(7, "A-17");
        // AcceptChanges marks the row unchanged, so the edit below is its only change and
        // GetChanges reports it.
        table.AcceptChanges();
        table.Rows[0]["Number"] = "A-18";

        var columns = DataTableHelper.GetChanges(table).Tables[0].Objects[0].Columns;

        // Only the primary key Id goes into the where clause; the changed Number column does not.
        Assert.Equal(new[] { "Id" }, columns.Where(column => column.UseInWhereClause).Select(column => column.Name));
    }

    [Fact]
    public void Coded_ui_table_made_from_a_data_table_numbers_its_rows()
    {
        var data = new DataTable();
        data.Columns.Add("Name");
        data.Rows.Add("Ann");
        data.Rows.Add("Bob");
        data.Rows.Add("Cy");

        var table = data.ToCodedUiTable();

        // Row indexes start at zero and follow the order of the data table's rows.
        Assert.Equal(new[] { 0, 1, 2 }, table.Rows.Select(row => row.Index));
    }

    [Fact]
    public void Validation_follows_a_data_member_field_into_its_contract()
    {
        new Shipment { Order = Sample }.Validate();

        // The empty Number inside the nested order is found through the Shipment field.
        Assert.Throws<NoNullAllowedException>(() => new Shipment { Order = new Order { Number = "" } }.Validate());
    }

    [Fact]
    public void Fault_round_trip_restores_type_message_and_cancellation_id()
    {
        var fault = ExceptionConverter.GetFaultException(new ArgumentException("bad value", "value"));
        var original = ExceptionConverter.GetOriginalException(fault);

        var argumentException = Assert.IsType<ArgumentException>(original);
        Assert.Equal("value", argumentException.ParamName);
        // StartsWith is used because ArgumentException.Message appends the parameter name to the
        // given text.
        Assert.StartsWith("bad value", argumentException.Message);

        // The cancellation id belongs to the derived exception type and must come back together
        // with that type.
        var canceled = ExceptionConverter.GetOriginalException(ExceptionConverter.GetFaultException(
            new JaltaliaOperationCanceledException(new OperationCanceledException("stop"), "c-42")));
        Assert.Equal("c-42", Assert.IsType<JaltaliaOperationCanceledException>(canceled).CancellationId);
    }

    [Fact]
    public void Streamed_fault_keeps_data_whose_key_is_no_xml_name()
    {
        var exception = new InvalidOperationException("stop");
        // The key contains a space and so is not a valid XML name, yet it must survive writing and
        // reading back.
        exception.Data["Error Path"] = "Lines[2]";
        var xml = new StringBuilder();
        using (var writer = XmlWriter.Create(xml))
            ExceptionConverter.SerializeException(exception, writer);

        using var reader = XmlReader.Create(new StringReader(xml.ToString()));
        // MoveToContent places the reader on the root element before GetOriginalException reads
        // it.
        reader.MoveToContent();
        Assert.Equal("Lines[2]", ExceptionConverter.GetOriginalException(reader).Data["Error Path"]);
    }
}
