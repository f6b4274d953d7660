/*
 * Turns process ids into tenant strings and tenant strings into nullable numbers.
 */
namespace Jaltalia.Workflow
{
    public interface ICamundaTenantProvider
    {
        string GetTenant(string processId);
        long? DecodeTenant(string tenant);
    }
}
