/*
 * Property attribute that records the name of another property it depends on; it can be applied
 * several times and is not inherited.
 */
namespace Jaltalia.ComponentModel
{
   using System;

   /// <summary>
   /// Attribute to mark dependency between related properties. 
   /// </summary>
   [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
   public sealed class DependsOnAttribute : Attribute
   {
      #region Constructor

      public DependsOnAttribute(String name)
      {
         Name = name;
      }

      #endregion

      #region Properties

      public String Name { get; }

      #endregion
   }
}
