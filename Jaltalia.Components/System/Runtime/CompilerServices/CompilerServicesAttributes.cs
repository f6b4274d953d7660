/*
 * Declares attribute and marker types in the System.Runtime.CompilerServices namespace, under the
 * full names the C# compiler looks up. This lets it emit and read nullable metadata, caller
 * argument expressions, init-only setters and required members. The types hold only the values
 * their constructors receive and have no behavior of their own.
 */
namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// The compiler fills the marked optional parameter with the source text of the argument passed
	/// for the parameter named in ParameterName.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
	public sealed class CallerArgumentExpressionAttribute : Attribute
	{
		public CallerArgumentExpressionAttribute (string parameterName)
		{
			ParameterName = parameterName;
		} // CallerArgumentExpressionAttribute()


		public string ParameterName { get; }
	} // class CallerArgumentExpressionAttribute



	[AttributeUsage(
		AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
		AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
		AllowMultiple = false, Inherited = false)]
	public sealed class NullableAttribute : Attribute
	{
		public readonly byte[] NullableFlags;


		/// <summary>
		/// A single byte becomes a one-element array, which applies one nullable state to the whole
		/// annotated type.
		/// </summary>
		public NullableAttribute (byte nullableFlags)
		{
			NullableFlags = new[] { nullableFlags };
		} // NullableAttribute()


		public NullableAttribute (byte[] nullableFlags)
		{
			NullableFlags = nullableFlags;
		} // NullableAttribute()
	} // class NullableAttribute



	/// <summary>
	/// Gives the default nullable state for members inside the marked item that carry no
	/// NullableAttribute of their own.
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method |
		AttributeTargets.Interface | AttributeTargets.Delegate,
		AllowMultiple = false, Inherited = false)]
	public sealed class NullableContextAttribute : Attribute
	{
		public readonly byte Flag;


		public NullableContextAttribute (byte flag)
		{
			Flag = flag;
		} // NullableContextAttribute()
	} // class NullableContextAttribute


	/// <summary>Lets the compiler use init-only setters.</summary>
	public static class IsExternalInit
	{
	} // class IsExternalInit



	/// <summary>Marks a type that has required members.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	public sealed class RequiredMemberAttribute : Attribute
	{
	} // class RequiredMemberAttribute



	/// <summary>Tells the compiler that the marked item needs the named compiler feature.</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
	public sealed class CompilerFeatureRequiredAttribute : Attribute
	{
		/// <summary>
		/// nameof makes each constant equal to its own name, the feature string the compiler checks
		/// for.
		/// </summary>
		public const string RefStructs = nameof(RefStructs);
		public const string RequiredMembers = nameof(RequiredMembers);

		public CompilerFeatureRequiredAttribute (string featureName) => FeatureName = featureName;

		public string FeatureName { get; }

		/// <summary>
		/// The init accessor compiles because IsExternalInit is declared in this namespace.
		/// </summary>
		public bool IsOptional { get; init; }
	} // class CompilerFeatureRequiredAttribute
}
