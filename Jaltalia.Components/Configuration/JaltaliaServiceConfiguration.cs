/*
 * Holds one process-wide, settable service configuration section, null until assigned.
 */
namespace Jaltalia.Configuration
{
    public static class JaltaliaServiceConfiguration
    {
        public static IJaltaliaServiceConfigurationSection Current { get; set; }
    }
}
