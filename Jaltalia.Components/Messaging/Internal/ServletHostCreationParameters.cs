/*
 * Holds the contract and service types for the extended and simple service variants of a servlet
 * host, and rejects null for any of the four at construction.
 */
using System;

namespace Jaltalia.Messaging.Internal
{
    internal sealed class ServletHostCreationParameters
    {
        internal Type ExtendedContractType { get; }
        internal Type ExtendedServiceType { get; }
        internal Type SimpleContractType { get; }
        internal Type SimpleServiceType { get; }

        internal ServletHostCreationParameters(Type extendedContractType, Type extendedServiceType, Type simpleContractType, Type simpleServiceType)
        {
            // Arguments are checked in parameter order, so the exception names the first null one.
            ExtendedContractType = extendedContractType ?? throw new ArgumentNullException("extendedContractType");
            ExtendedServiceType = extendedServiceType ?? throw new ArgumentNullException("extendedServiceType");
            SimpleContractType = simpleContractType ?? throw new ArgumentNullException("simpleContractType");
            SimpleServiceType = simpleServiceType ?? throw new ArgumentNullException("simpleServiceType");
        }
    }
}
