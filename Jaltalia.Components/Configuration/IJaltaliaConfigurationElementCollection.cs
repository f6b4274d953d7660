/*
 * Defines a configuration collection that exposes its elements as an IBindingList.
 */
using System.ComponentModel;

namespace Jaltalia.Configuration
{
  public interface IJaltaliaConfigurationElementCollection
  {
    IBindingList BindingList { get; }
  }
}
