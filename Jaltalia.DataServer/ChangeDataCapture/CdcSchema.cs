/*
 * Maps table names to the CdcTable column settings of one schema.
 */
using System.Collections.Generic;

namespace Jaltalia.Data.Server.ChangeDataCapture
{
    internal sealed class CdcSchema : Dictionary<string, CdcTable>
    {
    }
}
