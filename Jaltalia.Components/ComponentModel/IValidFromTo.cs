/*
 * Defines a validity period as read-only start and end timestamps.
 */
using System;

namespace Jaltalia.ComponentModel
{
  public interface IValidFromTo
  {
    DateTime ValidFrom { get; }
    DateTime ValidTo { get; }
  }
}
