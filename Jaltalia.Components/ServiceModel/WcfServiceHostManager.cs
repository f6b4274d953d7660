/*
 * Builds and opens one WcfServiceHost for each service listed in the executable's serviceModel
 * configuration, in configuration order. If any host fails to open, Dispose closes every host and
 * the exception is rethrown. Service type names are resolved by ResolveType and GetTypes. Dispose
 * notifies HostingHelper, closes all hosts and empties the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Configuration;
using Jaltalia.Configuration;
using Jaltalia.Diagnostics;
using Jaltalia.Messaging.Internal;


namespace Jaltalia.ServiceModel
{
	public sealed class WcfServiceHostManager : IDisposable
	{
		public WcfServiceHostManager()
		{
			var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

			var serviceElements = ServiceModelSectionGroup.GetSectionGroup(configuration).Services.Services;
			hosts = serviceElements.OfType<ServiceElement>().Select(CreateServiceHost).ToList();

			try
			{
				hosts.ForEach(host => host.Open());
			}
			catch
			{
				// Hosts that opened before the failure are closed too; WcfServiceHost.Close logs
				// and swallows its own errors.
				Dispose();
				throw;
			}
		}

		private static WcfServiceHost CreateServiceHost(ServiceElement element)
		{
			// With throwOnError set, a name that cannot be resolved throws instead of returning
			// null.
			var serviceType = Type.GetType(element.Name, null, ResolveType, true)!;
			var host = new WcfServiceHost(serviceType);
			HostingHelper.OnServiceHostCreated(host, serviceType);

			return host;
		}

		private static Type? ResolveType(Assembly? primaryAssembly, string typeName, bool ignoreCase)
		{
			if (primaryAssembly != null)
				return GetTypes(primaryAssembly).FirstOrDefault(type => type.FullName == typeName);

			// With no assembly in the name, only loaded assemblies without a public key are
			// searched, and the first matching full name wins.
			var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.GetName().GetPublicKey().IsNullOrEmpty());

			return assemblies.SelectMany(assembly => GetTypes(assembly), (assembly, type) => new { assembly, type }).Where(a => a.type.FullName == typeName).Select(a => a.type).FirstOrDefault();
		}

		private static IEnumerable<Type> GetTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException reflectionTypeLoadException)
			{
				// Uses the first loader exception when there is one, otherwise the
				// ReflectionTypeLoadException itself, and logs it before throwing.
				var exception = GetTypeLoadException(reflectionTypeLoadException);
				logger.ErrorFormat(exception, "{0}.GetTypes() failed", assembly);

				throw exception;
			}
		}

		private static Exception GetTypeLoadException(ReflectionTypeLoadException exception)
		{
			return exception.LoaderExceptions.IsNullOrEmpty() ? exception.WrapWithClone() : exception.LoaderExceptions[0].WrapWithClone();
		}

		public void Dispose()
		{
			HostingHelper.OnServiceHostClosing(this);

			hosts.ForEach(host => host.Close());

			hosts.Clear();
		}


		private readonly List<WcfServiceHost> hosts;


		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(WcfServiceHostManager));
	}
}
