/*
 * Defines service settings: a main assembly name, assemblies to load automatically, and a WCF
 * timeout.
 */
using System;

namespace Jaltalia.Configuration
{
  public interface IJaltaliaServiceConfigurationSection
  {
    string MainAssemblyName { get; }

    AutoLoadAssemblyConfigurationElementCollection AutoLoadAssemblies {
      get;
    }

    TimeSpan WcfTimeout { get; }
  }
}
