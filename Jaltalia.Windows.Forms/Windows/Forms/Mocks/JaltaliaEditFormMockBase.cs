/*
 * Test edit form that records what Initialize receives while the Edit overloads do nothing.
 * Initialize merges the given parameters into EditParameters and stores the view model, so tests
 * can inspect both afterwards. DialogResult and IsModal keep their defaults unless a subclass sets
 * them.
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
    public abstract class JaltaliaEditFormMockBase : IJaltaliaEditForm
    {
        [NotNull]
        public virtual ParameterDictionary EditParameters { get; protected set; } = new();

        protected JaltaliaEditFormMockBase()
        {
        }

        public virtual ViewModelBase? MainViewModel { get; protected set; }

        public virtual void Initialize(ViewModelBase mainViewModel, IDictionary<string, object?>? editParameters)
        {
            // Null parameters are skipped; otherwise entries are added to the existing dictionary,
            // which is not cleared first.
            if(editParameters != null)
            {
                EditParameters.Add(editParameters);
            }

            MainViewModel = mainViewModel;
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

        public virtual bool HasFixedLayout { get; set; }

        public virtual bool IsModal { get; protected set; }

        /// <summary>
        /// Stays None until a subclass assigns a result.
        /// </summary>
        public virtual DialogResult DialogResult { get; protected set; } = DialogResult.None;

        /// <summary>
        /// Only suppresses finalization; nothing is released.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
