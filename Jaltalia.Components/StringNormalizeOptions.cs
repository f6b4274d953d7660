/*
 * Defines combinable normalization flags; All is 3, meaning Hyphen and Space together.
 */
using System;

namespace Jaltalia
{
  [Flags]
  public enum StringNormalizeOptions
  {
    None = 0,
    Hyphen = 1,
    Space = 2,
    All = 3,
  }
}
