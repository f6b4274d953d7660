namespace Jaltalia.Internal;

internal sealed partial class LiteralFormat
{
    /// <summary>
    /// Returns the text with doubled braces unescaped.
    /// </summary>
    public string Evaluate(object value) => LiteralText.Replace("{{", "{").Replace("}}", "}");
}
