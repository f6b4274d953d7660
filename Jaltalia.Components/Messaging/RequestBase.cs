using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Threading;

using Jaltalia.Reflection;

namespace Jaltalia.Messaging
{
	/// <summary>
	/// Base class for request messages.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[DataContract(Namespace = "http://services.example/Messaging")]
	public abstract class RequestBase : IExtensibleDataObject
	{
		/// <summary>
		/// Kept as an int for Interlocked but exposed as long. Unbalanced start and finish calls
		/// would leave it drifting.
		/// </summary>
		private static int asyncRequestExecutingCounter;

		private ExtensionDataObject extensionData;

		/// <summary>
		/// Counter for currently executing requests.
		/// </summary>
		public static long AsyncRequestExecutingCounter => asyncRequestExecutingCounter;
		
		/// <summary>
		/// Every call must be paired with AsyncRequestFinished, or the counter never returns to
		/// zero.
		/// </summary>
		internal static void AsyncRequestStarted() => Interlocked.Increment(ref asyncRequestExecutingCounter);

		internal static void AsyncRequestFinished() => Interlocked.Decrement(ref asyncRequestExecutingCounter);

		/// <summary>
		/// An internal constructor restricts direct subclasses to this assembly.
		/// </summary>
		internal RequestBase()
		{
		}

		/// <summary>
		/// Returns whether or not at least one property value of the current object is non-<c>null</c>.
		/// </summary>
		/// <returns>Whether or not at least one property value of the current object is non-<c>null</c>.</returns>
		public bool IsAnyPropertyGiven => ReflectionExtensions.IsAnyPropertyGiven(this);

		/// <summary>
		/// Trims all the <see cref="string"/> values of this object.
		/// </summary>
		/// <remarks>
		/// String values can be <c>null</c>.
		/// </remarks>
		public void TrimStringValues()
		{
			ReflectionExtensions.TrimStringValues(this);
		}

		/// <summary>
		/// Implement <see cref="IExtensibleDataObject"/> so that all serialized remote objects can be cloned.
		/// </summary>
		[SuppressMessage("Design", "CA1033:Interface methods should be callable by child types")]
		ExtensionDataObject IExtensibleDataObject.ExtensionData
		{
			get
			{
				// Holds unknown data members across a round trip, so newer fields survive clone
				// and serialization.
				return this.extensionData;
			}
			set
			{
				this.extensionData = value;
			}
		}
	}
}
