/*
 * Factory that yields a sequence of IJaltaliaServerManager instances.
 */
using System.Collections.Generic;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.ServiceModel
{
    public interface IJaltaliaServerManagerFactory
    {
        IEnumerable<IJaltaliaServerManager> CreateJaltaliaServerManagers();
    }
}
