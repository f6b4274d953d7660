namespace System.Diagnostics.CodeAnalysis
{
	/// <summary>
	/// Tells flow analysis that a call to the marked method never returns normally.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	public sealed class DoesNotReturnAttribute : Attribute
	{
	} // class DoesNotReturnAttribute



	/// <summary>
	/// Tells the compiler that the marked constructor sets all required members.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
	public sealed class SetsRequiredMembersAttribute : Attribute
	{
	} // class SetsRequiredMembersAttribute
}
