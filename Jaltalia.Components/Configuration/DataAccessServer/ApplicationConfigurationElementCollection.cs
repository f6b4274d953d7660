/*
 * Typed collection holding the application elements nested under a database element.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    public sealed class ApplicationConfigurationElementCollection : JaltaliaConfigurationElementCollection<ApplicationConfigurationElement>
    {
    }
}
