using System.Runtime.CompilerServices;

// The persistence framework builds on the internal members of the components (IntervalTimer.Create,
// AssemblyInspector.GetTypes, DisplayNames.TryGetDisplayName, ...).
[assembly: InternalsVisibleTo("Jaltalia.PersistenceFramework")]
