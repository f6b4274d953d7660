using System.Collections.Concurrent;
using Jaltalia.Collections.Generic;
using Jaltalia.Serialization.Internal;

namespace Jaltalia.Serialization
{
    /// <summary>
    /// Checks a data contract and the data contracts it references: required members set, custom
    /// <see cref="System.ComponentModel.DataAnnotations.IValidatableObject"/> rules kept.
    /// </summary>
    public static class DataContractValidator
    {
        private static readonly ConcurrentDictionary<Type, IDataContractValidator> validators = new ConcurrentDictionary<Type, IDataContractValidator>();

        /// <summary>
        /// Validates by the object's own type, so members of a derived contract are checked as well.
        /// </summary>
        /// <exception cref="System.Data.DataException">A rule is broken.</exception>
        public static void Validate<TDataContract>(this TDataContract dataContract)
        {
            var alreadyValidated = new HashSet<object>(ReferenceComparer<object>.Default);
            if (dataContract == null || dataContract.GetType() == typeof(TDataContract))
            {
                DataContractValidatorImplementation<TDataContract>.Validate(dataContract, alreadyValidated);
                return;
            }

            validators.GetOrAdd(dataContract.GetType(), type => (IDataContractValidator)Activator.CreateInstance(typeof(DataContractValidatorImplementation<>).MakeGenericType(type)))
                .Validate(dataContract, alreadyValidated);
        }
    }
}
