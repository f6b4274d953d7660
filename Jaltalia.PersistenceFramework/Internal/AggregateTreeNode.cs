/*
 * Builds a tree that describes an aggregate. The root node stands for an aggregate root type, and
 * each child node is tied to the reference info through which its parent owns it. Find searches
 * the tree for the node whose entity type accepts a given type. LoadOwnerList starts at a child
 * node and works up toward the root, loading each owning entity by key, and returns the list that
 * holds an aggregated entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jaltalia.Diagnostics;

namespace Jaltalia.PersistenceFramework.Internal {

    internal class AggregateTreeNode {
        /// <summary>
        /// Only the root node sets a real handle here; child nodes pass an empty handle and
        /// override EntityType instead.
        /// </summary>
        private readonly RuntimeTypeHandle rootTypeHandle;

        private List<AggregateTreeNode> children;

        /// <summary>
        /// The root has no parent, so IsRoot is true for it.
        /// </summary>
        internal AggregateTreeNode(Type rootType) : this(rootType.TypeHandle, null) {
            Check.TypeIs<IAggregateRoot>(rootType);
        }

        private AggregateTreeNode(RuntimeTypeHandle rootTypeHandle, AggregateTreeNode parent) {
            this.rootTypeHandle = rootTypeHandle;
            this.Parent = parent;
        }

        internal AggregateTreeNode AddChild<TEntity, TData>(IReferenceInfo<TData> childReferenceInfo)
            where TEntity : class, IBusinessEntity<TData>
            where TData : class, new() {

            var node = new AggregateChildNode<TEntity, TData>(this, Check.Argument(childReferenceInfo));
            // The list is created when the first child is added, so IsLeaf stays true until then.
            LazyInitializer.EnsureInitialized(ref children).Add(node);
            return node;
        }

        internal bool IsLeaf => children == null;

        internal bool IsRoot => Parent == null;

        internal AggregateTreeNode Parent { get; }

        internal virtual AggregateTreeNode Root => this;

        internal virtual Type EntityType => Type.GetTypeFromHandle(rootTypeHandle);

        internal virtual IReferenceInfo ReferenceInfo => null;

        /// <summary>
        /// Depth-first search: this node is returned if its entity type accepts the given type,
        /// otherwise the first match among the children in the order they were added, or null when
        /// nothing matches.
        /// </summary>
        internal AggregateTreeNode Find(Type type) {
            if (EntityType.IsAssignableFrom(type)) {
                return this;
            }
            if (children == null) {
                return null;
            }
            return children.Select(item => item.Find(type)).FirstOrDefault(found => found != null);
        }

        internal IBusinessEntityList LoadOwnerList(IBusinessEntity rootEntity, IBusinessEntity aggregatedEntity) {
            // Reads the values of the TheirKeyDefinition fields from the aggregated entity, in
            // field order, to use as the key of its owner.
            return LoadOwnerList(rootEntity, ReferenceInfo.TheirKeyDefinition.Select(field => field.GetValue(aggregatedEntity)).ToList());
        }

        protected virtual IBusinessEntityList LoadOwnerList(IBusinessEntity rootEntity, IList<object> keyValues) {
            return null;
        }

        public override string ToString() {
            return "Root[" + TypeDisplayHelper.GetShortTypeName(EntityType) + "]";
        }

        private sealed class AggregateChildNode<TEntity, TData> : AggregateTreeNode
           where TEntity : class, IBusinessEntity<TData>
           where TData : class, new() {

            private readonly IReferenceInfo<TData> referenceInfo;
            private readonly List<int> keyIndexMap;

            internal AggregateChildNode(AggregateTreeNode parent, IReferenceInfo<TData> referenceInfo)
                : base(DataCache.EmptyTypeHandle, parent) {
                this.referenceInfo = referenceInfo;
                if (parent.IsRoot) {
                    return;
                }
                // Maps each of the parent's TheirKeyDefinition fields to its position in this
                // child's MyKeyDefinition. For example, parent fields [A, B] and child keys [X, A,
                // B] give [1, 2]. If any field is missing, the map stays null and the owner's
                // ancestors are later reached through the loaded owner entity.
                var childKeys = referenceInfo.MyKeyDefinition.ToList();
                var newKeyIndexMap = new List<int>();
                foreach (var field in parent.ReferenceInfo.TheirKeyDefinition) {
                    var index = childKeys.IndexOf(field);
                    if (index < 0) {
                        return;
                    }
                    newKeyIndexMap.Add(index);
                }
                keyIndexMap = newKeyIndexMap;
            }

            internal sealed override Type EntityType => referenceInfo.MemberType;

            internal sealed override IReferenceInfo ReferenceInfo => referenceInfo;

            internal override AggregateTreeNode Root => Parent.Root;

            /// <summary>
            /// Direct children of the root read their list straight from the root entity. Deeper
            /// nodes load the single owner row for the key, bind it to the root entity's context,
            /// and return that owner's list for this reference.
            /// </summary>
            protected sealed override IBusinessEntityList LoadOwnerList(IBusinessEntity rootEntity, IList<object> keys) {
                if (Parent.IsRoot) {
                    return referenceInfo.GetList(rootEntity);
                }
                if (keyIndexMap != null) {
                    // With a map, the parent's chain is loaded first, using the key values the map
                    // selects.
                    Parent.LoadOwnerList(rootEntity, keyIndexMap.Select(i => keys[i]).ToArray());
                }
                var key = referenceInfo.OwnerKeyDefinition.CreateKey(keys, rootEntity.Context.TenantInfo);
                TEntity entity;
                Exception ex = JaltaliaAssert.IsNotNull(referenceInfo.OwnerKeyDefinition.LoadRowList(key, false, false, rootEntity.Context)).Single().SafeInContext(rootEntity.Context, (IAggregateRoot)rootEntity, out entity);
                // A failure reported by SafeInContext is thrown here.
                if (ex != null) {
                    throw ex;
                }
                if (keyIndexMap == null) {
                    // Without a map, the parent's chain is loaded from the field values of the
                    // owner entity itself.
                    Parent.LoadOwnerList(rootEntity, entity);
                }
                return referenceInfo.GetList(entity);
            }

            public sealed override string ToString() {
                return string.Format("Node[{0}]", referenceInfo);
            }
        }
    }
}
