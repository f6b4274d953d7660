/*
 * Defines the test model the test classes share. It covers orders with their lines as one
 * aggregate, customer orders that refer to customers by foreign key, cached setup tables for
 * countries and tenants, and tenant-keyed articles. It also holds the validators, a trigger and a
 * plain copy target. Each entity pairs a data class, whose Persistence attribute names database,
 * schema and table, with a BusinessEntity subclass. That subclass has static member infos that map
 * each data field to its column and supply the getter and setter that GetValue and SetValue use.
 * MockDataAccess has to run before a test touches the framework, since it replaces the server rows
 * and the static configuration.
 */
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;
using Jaltalia.Mocks;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Validation;

// The framework's caches and configuration are static: the tests run one after the other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Jaltalia.PersistenceFramework.Tests.Model
{
    /// <summary>The data access of the program on the in-memory server with the rows of Mocks/MockXml, fresh for each test.</summary>
    internal static class MockDataAccess
    {
        /// <summary>
        /// Called from the test constructors: it resets the mock server rows, then the framework
        /// configuration with a new connection and the shared client lock manager.
        /// </summary>
        internal static void Initialize()
        {
            MockHelper.InitializeDataAccessMocks();
            FrameworkConfig.Initialize(new JaltaliaConnection(), ClientLockManager.Instance, TimeSpan.FromMinutes(5));
        }
    }

    [Persistence("TestDb", "dbo", "Orders")]
    public sealed class OrderData
    {
        public long? Id;
        public string Name;
    }

    public sealed class Order : BusinessEntity<Order, OrderData>, IAggregateRoot
    {
        /// <summary>
        /// Maps the Id property to the ID column; the lambdas read and write the field on the
        /// entity's data object.
        /// </summary>
        public static readonly Properties<OrderData>.LongMemberInfo IdInfo = new("Id", "ID", data => data.Id, (data, value) => data.Id = value);
        public static readonly Properties<OrderData>.StringMemberInfo NameInfo = new("Name", "NAME", data => data.Name, (data, value) => data.Name = value);
        /// <summary>
        /// A master-detail reference: Order's ID is matched to OrderLine's ORDER_ID, so inserting
        /// or deleting an order carries its lines along, as EntityTests checks.
        /// </summary>
        public static readonly ReferenceMemberInfo<OrderLine> LinesInfo = ReferenceHelper.CreateMemberInfo<Order, OrderData, OrderLine, OrderLineData>(
            "Lines", EntityReferenceOptions.MasterDetail, order => order.lines, ReferenceHelper.DefineKey(IdInfo), ReferenceHelper.DefineKey(OrderLine.OrderIdInfo));

        /// <summary>
        /// Created for each order from LinesInfo, whose accessor returns this field for a given
        /// order.
        /// </summary>
        private readonly EntityReference<OrderLine> lines = LinesInfo.CreateReference();

        public long Id { get => GetValue(IdInfo); set => SetValue(IdInfo, value); }

        public string Name { get => GetValue(NameInfo); set => SetValue(NameInfo, value); }

        /// <summary>
        /// The reference's item list, through which lines are added and read.
        /// </summary>
        public BusinessEntityList<OrderLine> Lines => lines.InternalItems;
    }

    /// <summary>
    /// Aggregated ties the line table to the order's data class, placing lines inside the order
    /// aggregate.
    /// </summary>
    [Persistence("TestDb", "dbo", "OrderLines"), Aggregated(typeof(OrderData))]
    public sealed class OrderLineData
    {
        public long? OrderId;
        public long? LineNo;
        public string Item;
    }

    public sealed class OrderLine : BusinessEntity<OrderLine, OrderLineData>, IAggregated<Order>
    {
        public static readonly Properties<OrderLineData>.LongMemberInfo OrderIdInfo = new("OrderId", "ORDER_ID", data => data.OrderId, (data, value) => data.OrderId = value);
        public static readonly Properties<OrderLineData>.LongMemberInfo LineNoInfo = new("LineNo", "LINE_NO", data => data.LineNo, (data, value) => data.LineNo = value);
        public static readonly Properties<OrderLineData>.StringMemberInfo ItemInfo = new("Item", "ITEM", data => data.Item, (data, value) => data.Item = value);

        public long OrderId { get => GetValue(OrderIdInfo); set => SetValue(OrderIdInfo, value); }

        public long LineNo { get => GetValue(LineNoInfo); set => SetValue(LineNoInfo, value); }

        public string Item { get => GetValue(ItemInfo); set => SetValue(ItemInfo, value); }
    }

    [Persistence("TestDb", "dbo", "Customers")]
    public sealed class CustomerData
    {
        public long? Id;
    }

    public sealed class Customer : BusinessEntity<Customer, CustomerData>, IAggregateRoot
    {
        /// <summary>
        /// The customer's only column is its key, which CustomerOrder's reference targets.
        /// </summary>
        public static readonly Properties<CustomerData>.LongMemberInfo IdInfo = new("Id", "ID", data => data.Id, (data, value) => data.Id = value);
    }

    /// <summary>An order of a customer, referring to it by key.</summary>
    [Persistence("TestDb", "dbo", "CustomerOrders")]
    public sealed class CustomerOrderData
    {
        public long? Id;
        public long? CustomerId;
    }

    public sealed class CustomerOrder : BusinessEntity<CustomerOrder, CustomerOrderData>, IAggregateRoot
    {
        public static readonly Properties<CustomerOrderData>.LongMemberInfo IdInfo = new("Id", "ID", data => data.Id, (data, value) => data.Id = value);
        public static readonly Properties<CustomerOrderData>.LongMemberInfo CustomerIdInfo = new("CustomerId", "CUSTOMER_ID", data => data.CustomerId, (data, value) => data.CustomerId = value);
        /// <summary>
        /// CUSTOMER_ID is matched against the customer's ID. The reference resolves to an entity of
        /// the same context when one with that key exists, as the test with customer 103 shows.
        /// </summary>
        public static readonly ReferenceMemberInfo<Customer> CustomerInfo = ReferenceHelper.CreateMemberInfo<CustomerOrder, CustomerOrderData, Customer, CustomerData>(
            "Customer", EntityReferenceOptions.ForeignKey, order => order.customer, ReferenceHelper.DefineKey(CustomerIdInfo), ReferenceHelper.DefineKey(Customer.IdInfo));

        private readonly EntityReference<Customer> customer = CustomerInfo.CreateReference();

        public long CustomerId { get => GetValue(CustomerIdInfo); set => SetValue(CustomerIdInfo, value); }

        /// <summary>
        /// There is no setter; the customer follows CustomerId.
        /// </summary>
        public Customer Customer => GetValue(CustomerInfo);
    }

    /// <summary>
    /// Setup marks the table for full caching, so reads after the first one are served without a
    /// select call.
    /// </summary>
    [Persistence("TestDb", "dbo", "Countries"), Setup]
    public sealed class CountryData
    {
        public string Code;
        public string Name;
        public string Member;
    }

    /// <summary>A setup entity: the whole table is cached.</summary>
    public sealed class Country : BusinessEntity<Country, CountryData>, ISetupEntity
    {
        public static readonly Properties<CountryData>.StringMemberInfo CodeInfo = new(nameof(Code), "CODE", d => d.Code, (d, v) => d.Code = v);
        public static readonly Properties<CountryData>.StringMemberInfo NameInfo = new(nameof(Name), "NAME", d => d.Name, (d, v) => d.Name = v);
        /// <summary>
        /// Stored in a string column but exposed as bool; the LINQ tests show true stored as "J"
        /// and false as "N".
        /// </summary>
        public static readonly Properties<CountryData>.StringBoolMemberInfo MemberInfo = new(nameof(Member), "MEMBER", d => d.Member, (d, v) => d.Member = v);

        public string Code { get => GetValue(CodeInfo); set => SetValue(CodeInfo, value); }
        public string Name { get => GetValue(NameInfo); set => SetValue(NameInfo, value); }
        public bool Member { get => GetValue(MemberInfo); set => SetValue(MemberInfo, value); }
    }

    [Persistence("TestDb", "dbo", "Tenants"), Setup]
    public sealed class TenantData
    {
        public long? Id;
        public string Name;
    }

    /// <summary>
    /// Also the tenant type given to EntityBasedTenantManager, which looks a tenant up by the key
    /// passed to DataContext.
    /// </summary>
    public sealed class Tenant : BusinessEntity<Tenant, TenantData>, ISetupEntity, ITenant
    {
        public static readonly Properties<TenantData>.LongMemberInfo IdInfo = new("Id", "ID", d => d.Id, (d, v) => d.Id = v);
        public static readonly Properties<TenantData>.StringMemberInfo NameInfo = new("Name", "NAME", d => d.Name, (d, v) => d.Name = v);

        /// <summary>
        /// The name serves as both the display name and the string identifier.
        /// </summary>
        string ITenant.DisplayName => GetValue(NameInfo);
        string ITenant.StringIdentifier => GetValue(NameInfo);
        long ITenant.NumericalIdentifier => GetValue(IdInfo);
    }

    /// <summary>Keyed per tenant; the table has a pseudo-delete column.</summary>
    [Persistence("TestDb", "dbo", "Articles")]
    public sealed class ArticleData
    {
        public long? TenantId;
        public long? Id;
        public string Name;
    }

    public sealed class Article : BusinessEntity<Article, ArticleData>, IAggregateRoot
    {
        /// <summary>
        /// The tenant member info is what lets queries in a tenant's context filter on TENANT_ID
        /// without the query naming it.
        /// </summary>
        public static readonly Properties<ArticleData>.LongTenantMemberInfo TenantIdInfo = new("TenantId", "TENANT_ID", d => d.TenantId, (d, v) => d.TenantId = v);
        public static readonly Properties<ArticleData>.LongMemberInfo IdInfo = new("Id", "ID", d => d.Id, (d, v) => d.Id = v);
        public static readonly Properties<ArticleData>.StringMemberInfo NameInfo = new("Name", "NAME", d => d.Name, (d, v) => d.Name = v);
    }

    /// <summary>An order must have a name.</summary>
    [PropertyValidator(nameof(Order.Name), PropertyValidationActions.CommittingEntity)]
    public sealed class OrderNameValidator : IPropertyValidator<Order, string>
    {
        /// <summary>
        /// Returning null accepts the value, and a returned exception is reported as the error; the
        /// check runs when the order is committed.
        /// </summary>
        public Exception Validate(Order entity, string newValue) => string.IsNullOrEmpty(newValue) ? new ArgumentException("An order needs a name.") : null;
    }

    /// <summary>An order line names its item.</summary>
    [EntityValidator(EntityValidationAction.CommittingEntity)]
    public sealed class OrderLineValidator : IEntityValidator<OrderLine>
    {
        /// <summary>
        /// The whole line is checked at commit, so a line left without an item blocks the commit.
        /// </summary>
        public Exception Validate(OrderLine entity) => string.IsNullOrEmpty(entity.Item) ? new ArgumentException("An order line needs an item.") : null;
    }

    public sealed class OrderTrigger : Trigger<Order>
    {
        /// <summary>
        /// Static and shared across tests; nothing clears it, so tests only check that a key is
        /// present.
        /// </summary>
        internal static readonly List<long> Inserted = new();

        /// <summary>
        /// Runs for each order inserted by a commit and records its key.
        /// </summary>
        protected override void OnInsert(Order newEntity) => Inserted.Add(newEntity.Id);
    }

    /// <summary>Plain object for the copy helpers.</summary>
    public sealed class OrderDto
    {
        /// <summary>
        /// Its property names match Order's, and the copy helpers pair Id and Name between the two.
        /// </summary>
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
