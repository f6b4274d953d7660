/*
 * Operating system family, with Unknown as the zero default value.
 */
namespace Jaltalia.Diagnostics
{
    public enum OperatingSystemName
    {
        Unknown,
        Linux,
        Windows
    }
}
