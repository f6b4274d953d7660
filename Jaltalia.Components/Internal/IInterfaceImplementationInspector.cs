/*
 * Exposes the implementation types it found and accepts listeners that receive type sequences.
 * Registering a listener is hidden from editor browsing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jaltalia.Internal
{
    public interface IInterfaceImplementationInspector
    {
        IEnumerable<Type> ImplementationTypes { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void RegisterListener(IInterfaceImplementationInspectionListener listener);
    }
}
