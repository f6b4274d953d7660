/*
 * Validates an object while a set of already validated objects is passed along.
 */
using System.Collections.Generic;

namespace Jaltalia.Serialization.Internal
{
    internal interface IDataContractValidator
    {
        void Validate(object toValidate, HashSet<object> alreadyValidated);
    }
}
