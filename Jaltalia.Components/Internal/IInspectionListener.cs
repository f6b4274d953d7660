/*
 * Callback that receives an assembly together with an array of types to inspect.
 */
using System;
using System.Reflection;

namespace Jaltalia.Internal
{
    public interface IInspectionListener
    {
        void InspectAssembly(Assembly assembly, Type[] types);
    }
}
