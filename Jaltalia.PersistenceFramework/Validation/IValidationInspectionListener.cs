/*
 * Receives a sequence of types to inspect for validation.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Validation
{
    internal interface IValidationInspectionListener
    {
        void InspectTypes(IEnumerable<Type> types);
    }
}
