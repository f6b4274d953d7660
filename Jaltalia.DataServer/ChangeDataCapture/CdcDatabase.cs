/*
 * Maps schema names to the CdcSchema entries of one database; CdcSetup fills it.
 */
using System.Collections.Generic;

namespace Jaltalia.Data.Server.ChangeDataCapture
{
    internal sealed class CdcDatabase : Dictionary<string, CdcSchema>
    {
    }
}
