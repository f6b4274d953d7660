using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Jaltalia.ServiceProcess.Tests")]
