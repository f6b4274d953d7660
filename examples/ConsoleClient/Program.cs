using System.ServiceModel;
using Jaltalia.Configuration;
using Jaltalia.Data;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Examples
{
    /// <summary>
    /// Loads a customer through the data access service, changes and commits it, then queries the customers with LINQ.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The service runs on Mono over basicHttpBinding (the default binding is NetTcp); its App.config
            // allows the application "JaltaliaClient".
            DataAccessServerEndpointElement.DefaultBinding = new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue };
            EnvironmentHelper.ApplicationName = "JaltaliaClient";
            JaltaliaConnection.Initialize(false);
            FrameworkConfig.Initialize(new JaltaliaConnection(), ClientLockManager.Instance, TimeSpan.FromMinutes(5));

            using (var context = new DataContext())
            {
                var customer = context.Get<Customer>(1L);
                Console.WriteLine("Loaded:    {0} {1} ({2})", customer.Id, customer.Name, customer.City);
                customer.City = customer.City == "Bern" ? "Zürich" : "Bern";
                context.Commit(true);
                Console.WriteLine("Committed: {0} {1} ({2})", customer.Id, customer.Name, customer.City);
            }

            using (var context = new DataContext())
            {
                var customers = context.GetTable<Customer>().Where(customer => customer.Id <= 3).OrderBy(customer => customer.Name).ToList();
                Console.WriteLine("LINQ query: customers with id <= 3 by name");
                foreach (var customer in customers)
                    Console.WriteLine("  {0} {1} ({2})", customer.Id, customer.Name, customer.City);
            }
        }
    }
}
