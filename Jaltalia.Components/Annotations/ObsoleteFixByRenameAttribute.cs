/*
 * Declares an attribute for methods, properties and fields that stores a replacement name as
 * given, without any check, so null is stored too.
 */
using System;

namespace Jaltalia.Annotations
{
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
  public sealed class ObsoleteFixByRenameAttribute : Attribute
  {
    public ObsoleteFixByRenameAttribute(string newName)
    {
      NewName = newName;
    }
    public string NewName { get; private set; }
  }
}
