using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Jaltalia.PostgreSqlServer")]
