/*
 * Typed collection of the application entries listed under one application group.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    public sealed class ApplicationForApplicationGroupConfigurationElementCollection : JaltaliaConfigurationElementCollection<ApplicationForApplicationGroupConfigurationElement>
    {
    }
}
