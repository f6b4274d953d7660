/*
 * Lists the modes a service process can start in, chosen from command-line switches.
 */
namespace Jaltalia.ServiceProcess
{
    public enum ServiceAction
    {
        Run,
        ExecuteDirect,
        Install,
        Uninstall
    }
}
