namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Attribut für Properties bei denen der Wert direkt im Target reflektiert wird.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class UpdatablePropertyAttribute : Attribute
{
	public string AlternateTargetPropertyNames { get; set; }

	/// <summary>
	/// Semicolon separated names, e.g. "A;B" gives two targets; empty or null falls back to the
	/// property's own name.
	/// </summary>
	public string[] GetTargetPropertyNames(string defaultValue)
	{
		if (!this.AlternateTargetPropertyNames.IsNullOrEmpty())
			return this.AlternateTargetPropertyNames.Split(';');
		else
			return new[] { defaultValue };
	}
}
