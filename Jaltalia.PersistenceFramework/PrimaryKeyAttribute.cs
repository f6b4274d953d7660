/*
 * Class attribute listing the key column names of a data holder in order. The overloads for one to
 * eight names and the params overload all end in one stored array. The indexer and Count read that
 * list, and CreatePersistenceFrameworkInfo passes it to PrimaryKeyDefinition for the data type,
 * rejecting use on entity classes.
 */
using System;
using System.Collections.Generic;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PrimaryKeyAttribute : PersistenceFrameworkCoreAttribute
    {
        /// <summary>
        /// The order of names is the key column order; the array given to the params constructor is
        /// stored as is.
        /// </summary>
        private readonly IList<string> keyNames;

        /// <summary>
        /// Each fixed-arity overload wraps its names in a new array; PrimaryKeyAttribute("A", "B")
        /// stores ["A", "B"] and Count is 2.
        /// </summary>
        public PrimaryKeyAttribute(string keyName) :
            this(new string[] { keyName })
        { }

        public PrimaryKeyAttribute(string keyName1, string keyName2) :
            this(new string[] { keyName1, keyName2 })
        { }

        public PrimaryKeyAttribute(string keyName1, string keyName2, string keyName3) :
            this(new string[] { keyName1, keyName2, keyName3 })
        { }

        public PrimaryKeyAttribute(string keyName1, string keyName2, string keyName3, string keyName4) :
            this(new string[] { keyName1, keyName2, keyName3, keyName4 })
        { }

        public PrimaryKeyAttribute(string keyName1, string keyName2, string keyName3, string keyName4, string keyName5) :
            this(new string[] { keyName1, keyName2, keyName3, keyName4, keyName5 })
        { }

        public PrimaryKeyAttribute(string keyName1, string keyName2, string keyName3, string keyName4, string keyName5, string keyName6) :
            this(new string[] { keyName1, keyName2, keyName3, keyName4, keyName5, keyName6 })
        { }

        public PrimaryKeyAttribute(string keyName1, string keyName2, string keyName3, string keyName4, string keyName5, string keyName6, string keyName7) :
            this(new string[] { keyName1, keyName2, keyName3, keyName4, keyName5, keyName6, keyName7 })
        { }

        public PrimaryKeyAttribute(string keyName1, string keyName2, string keyName3, string keyName4, string keyName5, string keyName6, string keyName7, string keyName8) :
            this(new string[] { keyName1, keyName2, keyName3, keyName4, keyName5, keyName6, keyName7, keyName8 })
        { }

        /// <summary>
        /// Called with no names, the list is empty and Count is 0.
        /// </summary>
        public PrimaryKeyAttribute(params string[] keyNames)
        {
            this.keyNames = keyNames;
        }

        /// <summary>
        /// Index must lie between 0 and Count - 1; outside that range the list throws.
        /// </summary>
        public string this[int index]
        {
            get { return this.keyNames[index]; }
        }

        public int Count
        {
            get { return this.keyNames.Count; }
        }

        internal sealed override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            // Key definitions are accepted only on data holders, not on entity classes.
            if (entityType != null)
            {
                throw AttributeValidOnlyForDataHolder(entityType);
            }

            CreateInstance(typeof(PrimaryKeyDefinition<>).MakeGenericType(dataType), this.keyNames);
        }
    }
}
