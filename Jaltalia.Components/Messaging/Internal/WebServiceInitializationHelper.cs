/*
 * Empty class that supplies itself and JaltaliaWebServiceConfigurationSection as type arguments to
 * ServiceInitializationHelperBase, from which it takes all of its behavior.
 */
using System.Collections.Immutable;
using Jaltalia.Configuration;
using Jaltalia.Configuration.WebService;
using Jaltalia.Internal;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging.Internal
{
	internal sealed class WebServiceInitializationHelper
				: ServiceInitializationHelperBase<WebServiceInitializationHelper,
						JaltaliaWebServiceConfigurationSection>
	{
	}
}
