/*
 * Maps the customer table of the sales schema in database Pg to an entity of the persistence
 * framework. CustomerData holds the raw column values, and Customer exposes them as typed
 * properties that read and write through static member descriptors.
 */
using Jaltalia.PersistenceFramework;

namespace Jaltalia.DataServer.Tests
{
    [Persistence("Pg", "sales", "customer")]
    public sealed class CustomerData
    {
        public long? Id;
        public string Name;
        public string City;
    }

    public sealed class Customer : BusinessEntity<Customer, CustomerData>, IAggregateRoot
    {
        /// <summary>
        /// Each descriptor pairs a property name with its column name and with a getter and setter
        /// on CustomerData; the properties below go through GetValue and SetValue with them.
        /// </summary>
        public static readonly Properties<CustomerData>.LongMemberInfo IdInfo = new("Id", "id", data => data.Id, (data, value) => data.Id = value);
        public static readonly Properties<CustomerData>.StringMemberInfo NameInfo = new("Name", "name", data => data.Name, (data, value) => data.Name = value);
        public static readonly Properties<CustomerData>.StringMemberInfo CityInfo = new("City", "city", data => data.City, (data, value) => data.City = value);

        public long Id { get => GetValue(IdInfo); set => SetValue(IdInfo, value); }
        public string Name { get => GetValue(NameInfo); set => SetValue(NameInfo, value); }
        public string City { get => GetValue(CityInfo); set => SetValue(CityInfo, value); }
    }
}
