using System;

namespace Jaltalia.Security.Internal
{
    public interface ISupportsPermissions
    {
        /// <summary>
        /// die Implementierung der Jaltalia Datenbank (Userdef4) erlaubt nicht den Vergleich mit Messageverb bzw. IsNull, daher 
        /// wird eine Verbindung dorthin immer als nicht unterstützt aufgebaut
        /// </summary>
        bool IsSupported { get; }

        /// <summary>
        /// The entity type that HasEntityPermission checks permissions against.
        /// </summary>
        Type EntityType { get; }

        /// <summary>
        /// verifiziert die angegebene Berechtigung (bzgl. EntityType)
        /// </summary>
        bool HasEntityPermission(EntityPermission permission);
    }
}
