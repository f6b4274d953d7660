using System;
using System.ComponentModel;

namespace Jaltalia.ComponentModel
{
	/// <summary>
	/// Class to hook Silverlight models up with a generation implementation that can be passed
	/// to WCF. The WCF proxy generator does not support generic classes so we cannot use
	/// IBasket&lt;IInvoice&gt; for example.
	///
	/// This type provider is used to provide .net types support to a Silverlight abstract
	/// implementation. This allows to make the primary implementation generic which makes code
	/// generation simpler.
	///
	/// Examples that can be found using google suggest to add the provider to the type
	/// descriptor, but neglect to add a call to the base provider.
	/// </summary>
	/// <typeparam name="TAbstract">Abstract class for which to overrides are provided.</typeparam>
	/// <typeparam name="TDerived">Derived class that should be used instead.</typeparam>
	public sealed class AbstractComponentDescriptionProvider<TAbstract, TDerived> : TypeDescriptionProvider
	{
		/// <summary>
		/// Chains to the provider already registered for TAbstract, so every other request is still
		/// answered by it.
		/// </summary>
		public AbstractComponentDescriptionProvider()
			: base(TypeDescriptor.GetProvider(typeof(TAbstract)))
		{
		}

		public sealed override Type GetReflectionType(Type objectType, object instance)
		{
			// Only TAbstract itself is redirected; other types fall through to the parent
			// provider.
			if (objectType == typeof(TAbstract))
				return typeof(TDerived);

			return base.GetReflectionType(objectType, instance);
		}

		public sealed override object CreateInstance(IServiceProvider provider, Type objectType, Type[] argTypes, object[] args)
		{
			// Creation requests for TAbstract create TDerived, so the arguments must match a
			// TDerived constructor.
			if (objectType == typeof(TAbstract))
				objectType = typeof(TDerived);

			return base.CreateInstance(provider, objectType, argTypes, args);
		}
	}
}
