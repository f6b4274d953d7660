/*
 * Reads domain names, enabled user logins and group memberships from the ldap tables of the
 * UtilsIntern database into dictionaries for ClientIdentity. Every query goes through one static
 * connection.
 */
using System.Data;
using Jaltalia.Data;
using System.Collections.Concurrent;

namespace Jaltalia.Security.Internal;

internal static class AuthorizationHelper
{
    private const string databaseName = "UtilsIntern";
    private static readonly JaltaliaConnection connection = new(databaseName);

    internal static IDictionary<string, string> GetDomains()
    {
        using var dataTable = connection.QueryData("select FullDomainName, DomainName from ldap.Domains");

        // Maps full domain name to short name using the default case-sensitive comparer. A
        // duplicate full name makes ToDictionary throw.
        return dataTable.AsEnumerable().ToDictionary(row => row.Field<string>(0), row => row.Field<string>(1));
    }

    internal static IDictionary<string, ISet<string>> GetAuthorizationsForUsers(IEnumerable<string> authorizedGroups)
    {
        // Group names are queried in chunks of 1000 to keep each IN clause bounded. The rows are
        // then grouped by login case-insensitively into sets of group names; for example, rows (A,
        // bob) and (B, BOB) become bob → {A, B}.
        return authorizedGroups.GetChunks(1000)
            .SelectMany(GetIdentitiesForAuthorizations)
            .GroupBy(item => item.UserLogin, item => item.GroupName, StringComparer.OrdinalIgnoreCase)
            .Select(item => (key: item.Key, value: item.ToSet(StringComparer.OrdinalIgnoreCase)))
            .ToDictionary(item => item.key, item => item.value, StringComparer.OrdinalIgnoreCase);
    }

    private static IEnumerable<(string GroupName, string UserLogin)> GetIdentitiesForAuthorizations(IEnumerable<string> authorizedGroups)
    {
        var queryBuilder = new QueryBuilder("select GroupName, UserLogin from ldap.DomainGroupMembers where", CompareOperation.And);
        queryBuilder.AddInClause("GroupName", "GroupName", ParameterFormats.None, authorizedGroups);

        using var dataTable = connection.QueryData(queryBuilder.ToString(), queryBuilder.Parameters);
        // Need to enumerate the sequence here, otherwise the DataTable is empty
        return dataTable.AsEnumerable().Select(row => (groupName: row.Field<string>(0), userLogin: row.Field<string>(1))).ToList();
    }

    internal static IDictionary<string, string> GetUserLogins()
    {
        using var dataTable = connection.QueryData("select UserPrincipalName, UserLogin from ldap.DomainUsers where UserState = 'Enabled'");
        // Only enabled users are included, keyed case-insensitively by principal name. A duplicate
        // principal name makes ToDictionary throw.
        return dataTable.AsEnumerable().ToDictionary(row => row.Field<string>(0), row => row.Field<string>(1), StringComparer.OrdinalIgnoreCase);
    }
}
