namespace Jaltalia.ComponentModel
{
	using System;

	/// <summary>
	/// Defines the custom key for an <see cref="Internal.IUpdatableItem"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class KeyAttribute : Attribute
	{
		/// <summary>
		/// Gets the custom key used for comparisions.
		/// </summary>
		public string Key { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="KeyAttribute"/> class.
		/// </summary>
		/// <param name="key">The custom key.</param>
		public KeyAttribute(string key) => this.Key = key;
	}
}
