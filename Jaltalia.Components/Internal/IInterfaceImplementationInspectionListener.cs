/*
 * Callback that receives a sequence of types to inspect.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Internal
{
    public interface IInterfaceImplementationInspectionListener
    {
        void InspectTypes(IEnumerable<Type> types);
    }
}
