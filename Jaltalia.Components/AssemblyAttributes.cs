using System.Runtime.CompilerServices;
using Jaltalia.Reflection;

// Title, version and build date of Jaltalia.Components stand in 004's AssemblyInfo.cs.
[assembly: AssemblyDefaultNamespace("Jaltalia")]
[assembly: InternalsVisibleTo("Jaltalia.PersistenceFramework")]
[assembly: InternalsVisibleTo("Jaltalia.DataServer")]
[assembly: InternalsVisibleTo("Jaltalia.ServiceProcess")]
[assembly: InternalsVisibleTo("Jaltalia.Windows.Forms")]
[assembly: InternalsVisibleTo("Jaltalia.Components.Tests")]
