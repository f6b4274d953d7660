using JetBrains.Annotations;

namespace Jaltalia.Components.Validation
{
    /// <summary>
    /// Überprüft, ob die als Ressourcen annotierten Properties eines Typs auch als Key
    /// in der entsprechenden Ressourcendatei hinterlegt sind.
    /// </summary>
    [PublicAPI]
    public sealed class ResourcesValidator
    {
    }
}
