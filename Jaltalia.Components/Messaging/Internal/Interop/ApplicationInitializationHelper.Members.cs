using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace Jaltalia.Messaging.Internal.Interop;

public sealed partial class ApplicationInitializationHelper
{
    /// <summary>
    /// The assembly name a binding redirect points at: name, new version, culture and public key token.
    /// </summary>
    private static AssemblyName CreateAssemblyName(string name, Version version, XAttribute? culture, XAttribute? publicKeyToken)
    {
        var result = new AssemblyName(name)
        {
            Version = version,
            CultureInfo = IsNeutralCulture(culture) ? CultureInfo.InvariantCulture : new CultureInfo(culture!.Value),
        };
        if (publicKeyToken != null && publicKeyToken.Value != "null")
            result.SetPublicKeyToken(GetPublicKeyToken(publicKeyToken.Value));

        return result;
    }

    /// <summary>
    /// Satellite resource and serializer assemblies are left to the runtime; every other assembly is resolved.
    /// </summary>
    private static bool ShouldLoadAssembly(string assemblyName)
    {
        var name = new AssemblyName(assemblyName).Name;
        return !name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase)
            && !name.EndsWith(".XmlSerializers", StringComparison.OrdinalIgnoreCase);
    }
}
