using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Jaltalia.PostgreSqlServer")]
[assembly: InternalsVisibleTo("Jaltalia.DataAccessService")]
