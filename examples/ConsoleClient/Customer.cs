/*
 * Maps the sales.customer row to CustomerData and wraps it in Customer, a business entity and
 * aggregate root whose Id, Name and City properties have no fields of their own and get and set
 * their values through the static member infos.
 */
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Examples
{
    /// <summary>A row of sales.customer in the database "Jaltalia" of the data access service.</summary>
    [Persistence("Jaltalia", "sales", "customer")]
    public sealed class CustomerData
    {
        public long? Id;
        public string Name;
        public string City;
    }

    public sealed class Customer : BusinessEntity<Customer, CustomerData>, IAggregateRoot
    {
        /// <summary>
        /// Each info pairs the entity property's name with the stored field's lowercase name, plus
        /// a getter and a setter on CustomerData.
        /// </summary>
        public static readonly Properties<CustomerData>.LongMemberInfo IdInfo = new(nameof(Id), "id", d => d.Id, (d, v) => d.Id = v);
        public static readonly Properties<CustomerData>.StringMemberInfo NameInfo = new(nameof(Name), "name", d => d.Name, (d, v) => d.Name = v);
        public static readonly Properties<CustomerData>.StringMemberInfo CityInfo = new(nameof(City), "city", d => d.City, (d, v) => d.City = v);

        public long Id { get => GetValue(IdInfo); set => SetValue(IdInfo, value); }
        public string Name { get => GetValue(NameInfo); set => SetValue(NameInfo, value); }
        public string City { get => GetValue(CityInfo); set => SetValue(CityInfo, value); }
    }
}
