using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Jaltalia.Configuration;
using Jaltalia.Diagnostics;

namespace Jaltalia.Internal
{
	/// <summary>
	/// INTERNAL: DO NOT USE, used in your application
	/// </summary>
	/// <typeparam name="TInitializer">The own type</typeparam>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class InitializationHelperBase<TInitializer>
		where TInitializer : InitializationHelperBase<TInitializer>
	{
		/// <summary>
		/// Being static on a generic type, each derived TInitializer gets its own value.
		/// </summary>
		[SuppressMessage("Design", "CA1000:Do not declare static members on generic types")]
		public static IApplicationInitializer ApplicationInitializer {get;protected set;}

		/// <exception cref="TargetInvocationException">An exception occurred when initializing this type</exception>
		[SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "XDev: Wird nur auf nicht-generischen Ableitungen aufgerufen")]
		public static void EnsureInitialized()
		{
			// Do this explicitly to ensure static initializer is called
			initializer.EnsureInitialized();
		}

		#region Initializer inner class

		/// <summary>
		/// Created when the static fields of this closed generic type are initialised, so the
		/// TInitializer constructor runs once per type.
		/// </summary>
		private static readonly Initializer initializer = new Initializer();

		private sealed class Initializer
		{
			private readonly Exception initializationException;

			/// <exception cref="TargetInvocationException">An exception occurred when initializing this type</exception>
			internal Initializer()
			{
				try
				{
					// The true argument allows a non-public constructor; its work is the side
					// effect, the instance itself is dropped.
					_ = Activator.CreateInstance(typeof(TInitializer), true);
				}
				catch (TargetInvocationException ex)
				{
					// Only constructor failures are caught and kept; other exception types escape
					// the field initialiser.
					JaltaliaLog<TInitializer>.Log.Error("Fehler im Konstruktor", ex);

					// The stored failure is rethrown on every later EnsureInitialized call.
					this.initializationException = ex.WrapWithInnerException();
				}
			}

			internal void EnsureInitialized()
			{
				if (this.initializationException != null)
				{
					// A wrapped clone is thrown each time so the stored exception itself is never
					// thrown.
					throw this.initializationException.WrapWithClone();
				}
			}
		}

		#endregion Initializer inner class
	}

	/// <summary>
	/// INTERNAL: DO NOT USE, used in your application
	/// </summary>
	/// <typeparam name="TInitializer">The own type</typeparam>
	/// <typeparam name="TConfigSection">Section where configuration is expected</typeparam>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class ServiceInitializationHelperBase<TInitializer, TConfigSection> : InitializationHelperBase<TInitializer>
		where TInitializer : ServiceInitializationHelperBase<TInitializer, TConfigSection>
		where TConfigSection : JaltaliaServiceConfigurationSectionBase<TConfigSection>, new()
	{
		protected static TInterface CreateInstance<TInterface>(String typeName)
		{
			// throwOnError makes an unresolvable type name throw rather than pass null to
			// Activator.
			return (TInterface)Activator.CreateInstance(Type.GetType(typeName, throwOnError: true));
		}
	}
}
