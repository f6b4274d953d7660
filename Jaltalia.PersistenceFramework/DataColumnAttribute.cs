/*
 * Property attribute that records a data column name, stored as given without any argument check.
 */
using System;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class DataColumnAttribute : System.Attribute
    {
        public DataColumnAttribute(string name)
        {
            this.Name = name;
        }

        public string Name
        {
            get;
        }
    }
}
