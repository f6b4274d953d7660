/*
 * Base record for editable GUI data objects that exposes their browsable public properties as
 * member descriptors and raises change notifications. The member descriptors and the
 * dependee-to-dependents map are built lazily, once per concrete TGuiEditable type, from
 * reflection and DependsOn attributes. Raising a property change invokes PropertyChanged for the
 * property, then for each property depending on it, then DataChanged. A counter, driven by
 * disposable suspender structs, silences all of this while any suspender is alive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using Jaltalia.Annotations;
using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.Reflection;

namespace Jaltalia.Gui {
    /// <summary>
    /// TGuiEditable is the concrete derived type, so each static cache below is held separately for
    /// each derived type.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/Gui")]
    public abstract record GuiEditable<TGuiEditable>
        : IGuiEditable, INotifyPropertyChanged where TGuiEditable : GuiEditable<TGuiEditable> {

        #region IGuiEditable members
        /// <summary>
        /// Name-to-descriptor map shared by all instances of one TGuiEditable and filled on first
        /// access through AllMembers.
        /// </summary>
        private static IDictionary<string, IMemberInfo> allMembers;

        [MayOmitBaseMethodCall]
        protected virtual void AddReadOnlyProperties(ICollection<IMemberInfo> properties) {}

        void IGuiEditable.AddReadOnlyProperties(ICollection<IMemberInfo> properties) {
            AddReadOnlyProperties(properties);
        }

        #region Members
        /// <summary>
        /// LazyInitializer stores a single map even if concurrent first callers each run
        /// GetAllMembersCore.
        /// </summary>
        private static IDictionary<string, IMemberInfo> AllMembers => 
            LazyInitializer.EnsureInitialized(ref allMembers, GetAllMembersCore);

        protected static IEnumerable<IMemberInfo> GetAllMembers() {
            return AllMembers.Values;
        }

        /// <summary>
        /// Throws KeyNotFoundException for any name that is not one of the browsable public
        /// properties.
        /// </summary>
        protected static IMemberInfo GetMember(string memberName) {
            return AllMembers[memberName];
        }

        IEnumerable<IMemberInfo> IGuiEditable.GetAllMembers() {
            return GetAllMembers();
        }

        /// <summary>
        /// A property is kept only when TypeDescriptor reports it browsable and reflection also
        /// finds it as a public instance property, so members marked [Browsable(false)], such as
        /// IsReadOnly, are left out.
        /// </summary>
        private static IDictionary<string, IMemberInfo> GetAllMembersCore() {
            var browsable = TypeDescriptor.GetProperties(typeof(TGuiEditable)).Cast<PropertyDescriptor>()
                .Where(property => property.IsBrowsable)
                .Select(property => property.Name).ToHashSet<string>();
            return typeof(TGuiEditable).GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public)
                .Where(property => browsable.Contains(property.Name))
                .ToDictionary(property => property.Name, property => (IMemberInfo)new UserDefinedMemberInfo(property));
        }
        #endregion Members

        #region Dependencies
        /// <summary>
        /// Dictionary from dependee to dependents.
        /// If a method or property of the dependee was called, the dependents are expected to be changed, too.
        /// </summary>
        private static Dictionary<string, IList<PropertyChangedEventArgs>> dependencies;

        private static Dictionary<string, IList<PropertyChangedEventArgs>> Dependencies => 
            LazyInitializer.EnsureInitialized(ref dependencies, CreateDependencies);

        /// <summary>
        /// Maps each dependee name to change args for the properties that name it in DependsOn. For
        /// example, if Total carries a DependsOn attribute whose Name is Quantity, and Quantity is
        /// a browsable member, the entry is Quantity -&gt; [Total]. The join drops attribute names
        /// that match no browsable member.
        /// </summary>
        internal static Dictionary<string, IList<PropertyChangedEventArgs>> CreateDependencies() {
            var dependees = from property in typeof(TGuiEditable).GetPropertyInfos(typeof(object), true)
                            from attribute in property.GetCustomAttributes<DependsOnAttribute>(false)
                            select new { property, attribute };

            var dependees_dependents = from a in dependees
                                       join dependingProperty in GetAllMembers() on a.attribute.Name equals dependingProperty.MemberName
                                       select new { a, dependingProperty };

            // Grouping by dependee collects several dependents under one key, so the Add below
            // never meets a duplicate key.
            var groupedByDependee = dependees_dependents.GroupBy(a => a.dependingProperty.MemberName, a => a.a.property.Name);
            var dictionary = new Dictionary<string, IList<PropertyChangedEventArgs>>();
            foreach (var group in groupedByDependee) {
                dictionary.Add(group.Key, group.Select(name => new PropertyChangedEventArgs(name)).ToList());
            }
            return dictionary;
        }
        #endregion Dependencies

        [Browsable(false)]
        public virtual bool IsReadOnly => false;

        public event EventHandler DataChanged;

        private void FireDataChanged() {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no PropertyChanged subscribers, no args are built and only DataChanged is raised;
        /// otherwise the args overload raises both.
        /// </summary>
        protected void FirePropertyChanged([CallerMemberName] string propertyName = "") {
            if (IsFirePropertyChangedSuspended) return;

            if (PropertyChanged == null) {
                // still fire data changed:
                FireDataChanged();
            }
            else {
                FirePropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Dependents are notified one level deep only, because their own dependents are not looked
        /// up. DataChanged follows whether or not PropertyChanged has subscribers.
        /// </summary>
        protected virtual void FirePropertyChanged(PropertyChangedEventArgs args) {
            args.EnsureNotNull(nameof(args));
            if (IsFirePropertyChangedSuspended) return;

            // Copying the delegate keeps one fixed subscriber list for the property and all of its
            // dependents.
            var handler = PropertyChanged;
            if (handler != null) {
                handler.Invoke(this, args);

                if (!args.PropertyName.IsNullOrEmpty() && Dependencies.TryGetValue(args.PropertyName, out var dependents)) {
                    // notify all dependent members of the node
                    foreach (var dependent in dependents) {
                        handler.Invoke(this, dependent);
                    }
                }
            }

            FireDataChanged();
        }
        #endregion INotifyPropertyChanged members

        void IGuiEditable.AddWasDeletedListener(IGuiEditableList list) { }
        void IGuiEditable.RemoveWasDeletedListener(IGuiEditableList list) { }

        /// <summary>
        /// Derives the id property from the binding name: CustomerBinding is cut to Customer, and
        /// CustomerId receives the entity's first key, or null when the entity is not an
        /// IKeyedItemBase or has no keys. A null, empty or non-Binding-suffixed name throws
        /// MissingMemberException.
        /// </summary>
        public virtual void SetReference(IGuiEditable entity, string bindingName) {
            if (bindingName.IsNullOrEmpty() || !bindingName.EndsWith("Binding", StringComparison.Ordinal)) {
                throw new MissingMemberException(TypeDisplayHelper.GetShortTypeName(GetType()), bindingName);
            }
            string idName = bindingName.Substring(0, bindingName.Length - "Binding".Length);
            object idValue = entity is IKeyedItemBase keyedItem ? keyedItem.Keys?.FirstOrDefault() : null;
            this.SetPropertyValue(idName + "Id", idValue);
        }

        #region IFirePropertyChangedSuspender
        /// <summary>
        /// Meant for a using block; notifications resume once the count is back to zero, so
        /// suspenders can be nested.
        /// </summary>
        public FirePropertyChangedSuspender SuspendFirePropertyChanged() {
            return new FirePropertyChangedSuspender(this);
        }

        [Browsable(false)]
        public bool IsFirePropertyChangedSuspended => firePropertyChangedSuspensionCount > 0;
        private int firePropertyChangedSuspensionCount = 0;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly struct FirePropertyChangedSuspender : IDisposable {
            private readonly GuiEditable<TGuiEditable> parent;

            public FirePropertyChangedSuspender(GuiEditable<TGuiEditable> parent) {
                this.parent = parent.EnsureNotNull(nameof(parent));
                // increment suspension count
                Interlocked.Increment(ref this.parent.firePropertyChangedSuspensionCount);
            }

            public void Dispose() {
                // decrement suspension count
                Interlocked.Decrement(ref parent.firePropertyChangedSuspensionCount);
            }
        }
        #endregion IFirePropertyChangedSuspender members
    }
}
