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


	/// <summary>Null is allowed as input even if the type does not allow it.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, Inherited = false)]
	public sealed class AllowNullAttribute : Attribute
	{
	} // class AllowNullAttribute



	/// <summary>Null is not allowed as input even if the type allows it.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, Inherited = false)]
	public sealed class DisallowNullAttribute : Attribute
	{
	} // class DisallowNullAttribute



	/// <summary>The output may be null even if the type does not allow it.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
	public sealed class MaybeNullAttribute : Attribute
	{
	} // class MaybeNullAttribute



	/// <summary>The output is not null even if the type allows it.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
	public sealed class NotNullAttribute : Attribute
	{
	} // class NotNullAttribute



	/// <summary>The out parameter may be null when the method returns the given value.</summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	public sealed class MaybeNullWhenAttribute : Attribute
	{
		public MaybeNullWhenAttribute (bool returnValue) => ReturnValue = returnValue;

		public bool ReturnValue { get; }
	} // class MaybeNullWhenAttribute



	/// <summary>The out parameter is not null when the method returns the given value.</summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	public sealed class NotNullWhenAttribute : Attribute
	{
		public NotNullWhenAttribute (bool returnValue) => ReturnValue = returnValue;

		public bool ReturnValue { get; }
	} // class NotNullWhenAttribute



	/// <summary>The output is not null if the named parameter is not null.</summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
	public sealed class NotNullIfNotNullAttribute : Attribute
	{
		public NotNullIfNotNullAttribute (string parameterName) => ParameterName = parameterName;

		public string ParameterName { get; }
	} // class NotNullIfNotNullAttribute



	/// <summary>The method does not return when the parameter has the given value.</summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	public sealed class DoesNotReturnIfAttribute : Attribute
	{
		public DoesNotReturnIfAttribute (bool parameterValue) => ParameterValue = parameterValue;

		public bool ParameterValue { get; }
	} // class DoesNotReturnIfAttribute



	/// <summary>The listed members are not null when the method or property returns.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
	public sealed class MemberNotNullAttribute : Attribute
	{
		public MemberNotNullAttribute (string member) => Members = new[] { member };

		public MemberNotNullAttribute (params string[] members) => Members = members;

		public string[] Members { get; }
	} // class MemberNotNullAttribute



	/// <summary>The listed members are not null when the method returns the given value.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
	public sealed class MemberNotNullWhenAttribute : Attribute
	{
		public MemberNotNullWhenAttribute (bool returnValue, string member) : this(returnValue, new[] { member }) { }

		public MemberNotNullWhenAttribute (bool returnValue, params string[] members)
		{
			ReturnValue = returnValue;
			Members = members;
		} // MemberNotNullWhenAttribute()

		public bool ReturnValue { get; }

		public string[] Members { get; }
	} // class MemberNotNullWhenAttribute
}
