/*
 * Checks every non-abstract aggregate-root type in an entity assembly against the framework's
 * reference and aggregation rules, running the check inside an AppDomainWrapper. Inside, DoTest
 * points the mock server manager at the mock XML resources. It then initialises FrameworkConfig
 * with this instance as the data access, whose interface members are stubs. The only exception is
 * QueryObjects, which feeds metadata from the mock manager. Failures are collected per root and
 * per reference, then thrown together as one AggregateException whose message joins all the
 * individual messages.
 */
namespace Jaltalia.PersistenceFramework.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using Data.Interfaces;
    using Internal;
    using Jaltalia.Diagnostics;
    using Jaltalia.Internal;
    using Locking;
    using Mocks;
    using Reflection;

    /// <summary>
    /// Serializable lets the instance, the target of the DoTest delegate passed to the wrapper, be
    /// copied by value.
    /// </summary>
    [Serializable]
    public sealed class EntityTester : IPersistenceDataAccess
    {
        private readonly Assembly entityAssembly;
        private readonly Assembly mockAssembly;
        private IJaltaliaServerManager manager;

        public static void TestAssembly(Assembly entityAssembly)
        {
            Check.Argument(entityAssembly, "entityAssembly");
            // The wrapper is disposed once Execute returns, even when the test throws.
            using (var wrapper = new AppDomainWrapper())
                wrapper.Execute(new EntityTester(entityAssembly).DoTest);
        }

        public static void TestAssembly(Type type)
        {
            TestAssembly(Check.Argument(type, "type").Assembly);
        }

        private EntityTester(Assembly assembly)
        {
            this.entityAssembly = assembly;
            // The mock resource assembly is captured here so DoTest can assign the same value
            // again where it runs.
            this.mockAssembly = JaltaliaServerManagerMock.MetaTableResourceAssembly;
        }

        private void DoTest()
        {
            JaltaliaServerManagerMock.MetaTableResourceAssembly = mockAssembly;
            var defaultNamespace = mockAssembly.GetDefaultNamespace();
            // For a default namespace N, metadata resources are looked up under
            // "N.Mocks.MockXml.MetaTable.", and entity resources under
            // "N.Mocks.MockXml.BusinessEntity.".
            JaltaliaServerManagerMock.MetaTableResourceBase = defaultNamespace + ".Mocks.MockXml.MetaTable.";
            JaltaliaServerManagerMock.BusinessEntityResourceAssembly = mockAssembly;
            JaltaliaServerManagerMock.BusinessEntityResourceBase = defaultNamespace + ".Mocks.MockXml.BusinessEntity.";
            this.manager = new JaltaliaServerManagerMock();

            // This instance becomes the framework's data access, so metadata requests reach
            // QueryObjects below instead of a database.
            FrameworkConfig.Initialize(this, new ZeroClientLockManager(), TimeSpan.Zero, false);

            List<Exception> exceptions = null;
            foreach (var type in entityAssembly.GetTypes()
                                               .Where(t => typeof(IAggregateRoot).IsAssignableFrom(t) && !t.IsAbstract))
            {
                try
                {
                    CheckRootEntity(type);
                }
                catch (Exception ex) when (!ex.IsFatal())
                {
                    (exceptions ?? (exceptions = new List<Exception>())).Add(ex);
                }
            }

            if (exceptions != null)
                throw CreateException(exceptions);
        }

        private static Exception CreateException(IList<Exception> exceptions)
        {
            // Only the messages, one per line, go into the result. The original exceptions are not
            // attached as inner exceptions.
            return new AggregateException(string.Join(Environment.NewLine, exceptions.Select(e => e.Message)))
                .Flatten();
        }

        private static void CheckRootEntity(Type type)
        {
            // Nur wenn ein Root Entity gelten Aggregationsregeln
            Check.TypeIs<IAggregateRoot>(type);

            // Records every visited type and the clone dependencies between them. Items still
            // counted after SortItems are reported as circular references.
            var aggregateTypes = new DependencySorter<Type>();
            CheckReferences(type, type, aggregateTypes);

            aggregateTypes.SortItems();
            // Any item left lists its qualified type name on its own line under the
            // circular-reference message.
            if (aggregateTypes.Count > 0)
            {
                var sb = new StringBuilder(InternalErrors.CircularReferences);
                foreach (var item in aggregateTypes.Items)
                    sb.AppendLine().Append(TypeDisplayHelper.GetQualifiedTypeName(item));
                throw new InvalidOperationException(sb.ToString());
            }
        }

        /// <summary>
        /// Walks the references of type, recursing into aggregated member types. All of them are
        /// checked against the same rootType and share one sorter.
        /// </summary>
        private static void CheckReferences(Type type, Type rootType, DependencySorter<Type> aggregateTypes)
        {
            // Prevent cycles
            if (!aggregateTypes.AddItem(type))
                return;

            IList<Exception> exceptions = null;
            var helper = DataContextHelper.GetHelper(type);
            // The root's helper is needed to confirm that each aggregated type is reachable from
            // the root.
            var rootHelper = DataContextHelper.GetHelper(rootType);

            // alle Schlüssel durchgehen
            foreach (var reference in helper.References)
            {
                try
                {
                    // Anzahl Schlüssel prüfen
                    var myKeyCount = reference.MyKeyDefinition.Count();
                    var theirKeyCount = reference.TheirKeyDefinition.Count();
                    // For example, a reference with two local key members but one foreign key
                    // member is reported as "KeyLengthMismatch".
                    if (myKeyCount != theirKeyCount)
                        throw WrongReference(reference, "KeyLengthMismatch");

                    var memType = reference.MemberType;
                    if (reference.IsAggregateMember)
                    {
                        // A reference back to the root itself skips the aggregation checks and the
                        // recursion, but can still add a clone dependency.
                        if (memType != rootType)
                        {
                            if (!HasValidAggregation(rootType, memType))
                                throw WrongReference(reference, "Aggregated");
                            if (rootHelper.FindAggregateNode(memType) == null)
                                throw WrongReference(reference, "No AggregatePath");

                            // Errors thrown by the nested call are caught below and become one
                            // entry of this type's list.
                            CheckReferences(memType, rootType, aggregateTypes);
                        }

                        if (reference.MustClone)
                            aggregateTypes.AddDependency(memType, type);
                    }
                    else
                    {
                        // Prüfen auf direct reference ohne Root
                        if (reference.GetType().GetGenericTypeDefinition() == typeof(DirectReferenceMemberInfo<,,,>)
                            && !typeof(IAggregateRoot).IsAssignableFrom(memType))
                        {
                            throw WrongReference(reference, "AggregateRoot");
                        }
                        // Prüfen auf entweder Clone/CascadeDelete Einstellung
                        if (reference.MustClone)
                        {
                            // Outside an aggregate, MustClone is not allowed and is reported as
                            // "ReferenceOptions".
                            throw WrongReference(reference, "ReferenceOptions");
                        }
                    }
                }
                catch (Exception ex)
                {
                    (exceptions ?? (exceptions = new List<Exception>())).Add(ex);
                }
            }

            if (exceptions != null)
                throw CreateException(exceptions);
        }

        /// <summary>
        /// Returns true when memberType implements IAggregated. A class type passes on that alone.
        /// An interface must also carry EntityInterfaceAttribute, and the data type of its abstract
        /// entity must have an AggregatedAttribute whose root data type equals the root's data
        /// type.
        /// </summary>
        private static bool HasValidAggregation(Type rootType, Type memberType)
        {
            // Reference ist nicht des Entity Typen
            // dann Prüfung ob ein gültiges Aggregat vorliegt
            if (!typeof(IAggregated).IsAssignableFrom(memberType))
                return false;

            if (memberType.IsInterface)
            {
                // Prüfung ob ein gültige Interface vorliegt
                var entityInterfaceAttribute =
                    memberType.GetCustomAttributes<EntityInterfaceAttribute>(true).FirstOrDefault();
                if (entityInterfaceAttribute == null)
                    return false;

                // Prüfung ob das aggregierte Interface Aggregiert ist
                var aggregatedAttribute = EntityTypeInspector
                                          .GetDataType(entityInterfaceAttribute.AbstractEntityType)
                                          .GetCustomAttributes<AggregatedAttribute>(false)
                                          .FirstOrDefault();
                if (aggregatedAttribute == null)
                    return false;

                // Prüfung ob der Root des Aggregats übereinstimmt
                if (aggregatedAttribute.AggregateRootDataType != EntityTypeInspector.GetDataType(rootType))
                {
                    return false;
                }
            }

            return true;
        }

        private static Exception WrongReference(IReferenceInfo reference, string cause)
        {
            // The reference's ToString text and the short cause string end up in the error
            // message.
            return ExceptionBuilder.InvalidOperation(InternalErrors.ReferenceError, reference.ToString(), cause);
        }

        /// <summary>
        /// A new empty list on each read, so the framework sees no databases.
        /// </summary>
        IList<DatabaseDetails> IPersistenceDataAccess.Databases => new List<DatabaseDetails>();

        void IPersistenceDataAccess.QueryObjects(Action<XmlReader> objectDeserializationCallback, Action<MetaTable> metadataCallback, ICollection<QueryObjectsParameter> parameters)
        {
            // Only the first parameter is used, and an empty collection makes First throw. Objects
            // are never deserialised; only the metadata callback is called, once.
            var tableIdentifier = parameters.First().TableIdentifier;
            metadataCallback(this.manager.GetMetaTable(EnvironmentHelper.UserPrincipalName, EnvironmentHelper.ApplicationName, tableIdentifier.DatabaseName, tableIdentifier.SchemaName, tableIdentifier.TableName, false));
        }

        object IPersistenceDataAccess.GetSequenceValue(string databaseName, string schemaName, string sequenceName)
        {
            // The remaining members are fixed stubs: an empty string, zero, default(T), no
            // callback, and this same instance for cancellation.
            return string.Empty;
        }

        int IPersistenceDataAccess.UpdateData(ICollection<UpdateDatabase> changes, string sessionIdForReleaseLocks)
        {
            return 0;
        }

        void IPersistenceDataAccess.QueryDataStreamed(Action<Stream> readerCallback, params QueryDataParameter[] queries)
        {
        }

        T IPersistenceDataAccess.QueryScalar<T>(string database, string sqlCommand, object[] sqlParameters)
        {
            return default(T);
        }

        int IPersistenceDataAccess.ExecuteNonQuery(string database, string sqlCommand, object[] sqlParameters, bool skipTransaction)
        {
            return 0;
        }

        IPersistenceDataAccess IPersistenceDataAccess.WithCancellation(CancellationToken cancellationToken)
        {
            return this;
        }
    }
}
