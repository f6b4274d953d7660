/*
 * Stands in for a form provider in tests and also serves as the edit form it hands out. Both
 * GetEditForm overloads return this same instance, edit forms are reported for every type, and
 * search forms for none. Initialize, the Edit overloads and Dispose do nothing that affects state.
 * Subclasses override single members to give tests specific answers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Jaltalia.Annotations;
using Jaltalia.ComponentModel;
using Jaltalia.Collections.Generic;
using Jaltalia.Internal;
using Jaltalia.Windows.Forms.EntitySupport;
using Jaltalia.PersistenceFramework;
using JetBrains.Annotations;

namespace Jaltalia.Windows.Forms.Mocks
{
    public abstract class FormProviderMockBase : IFormProvider, IJaltaliaEditForm
    {
        protected FormProviderMockBase()
        {
            // Created once and never refilled by Initialize here, so it stays empty unless a
            // subclass or test writes to it.
            EditParameters = new();
        }

        /// <summary>
        /// The layout is ignored and the provider itself is returned, so every requested edit form
        /// shares this object's state.
        /// </summary>
        public virtual IJaltaliaEditForm GetEditForm(Type entityType, string? layout)
        {
            return this;
        }

        public virtual IJaltaliaEditForm GetEditForm(string entityTypeName, string? layout)
        {
            return this;
        }

        /// <summary>
        /// Returns null, consistent with HasSearchForm reporting false.
        /// </summary>
        public virtual IJaltaliaForm? GetSearchForm(Type entityType, string? layout)
        {
            return null;
        }

        public virtual bool HasSearchForm(Type entityType)
        {
            return false;
        }

        public virtual bool HasEditForm(Type entityType)
        {
            return true;
        }

        public virtual bool HasEditForm(string entityTypeName)
        {
            return true;
        }

        /// <summary>
        /// Reports false for every parameter and mode.
        /// </summary>
        public virtual bool LocateEditForm(FormLocateParameter parameter, bool showModal)
        {
            return false;
        }

        public virtual bool HasFixedLayout { get; set; }

        public ParameterDictionary EditParameters { get; }

        public virtual ViewModelBase? MainViewModel { get; set; }

        /// <summary>
        /// Both arguments are ignored; MainViewModel changes only through its setter.
        /// </summary>
        [MayOmitBaseMethodCall]
        public virtual void Initialize(ViewModelBase mainViewModel, IDictionary<string, object?> editParameters)
        {
        }

        [MayOmitBaseMethodCall]
        public virtual void Edit(Type entityType, IGuiEditable entity, bool showModal, bool alwaysReadOnly)
        {
        }
        
        [MayOmitBaseMethodCall]
        public virtual void Edit(string entityTypeName, EntityKey entityKey, bool showModal, bool alwaysReadOnly)
        {
        }
        
        [MayOmitBaseMethodCall]
        public virtual void Edit(IGuiEditable entity, bool showModal, ViewModelBase? dataContextMaster, bool takeDataContextOwnership)
        {
        }

        public virtual string? FormLayout { get; set; }

        public virtual bool IsModal { get; set; }

        /// <summary>
        /// Always None and not settable, unlike the edit form mock base.
        /// </summary>
        public virtual DialogResult DialogResult => DialogResult.None;

        /// <summary>
        /// Only suppresses finalization; nothing is released.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
