/*
 * Test search form that goes through the motions of a search without finding anything. Search sets
 * Visible to true, replaces SearchParameters with a fresh copy of the given parameters, returns
 * default, and then hides again. When the form started hidden, VisibleChanged fires twice per
 * search. The internal ExecuteSearch path records the entity type before delegating to Search.
 */
using System;
using System.Collections.Generic;
using Jaltalia.ComponentModel;
using Jaltalia.Collections.Generic;
using Jaltalia.Windows.Forms.EntitySupport;
using JetBrains.Annotations;

namespace Jaltalia.Windows.Forms.Mocks
{
    public abstract class JaltaliaSearchFormMockBase<TEntity> : IJaltaliaSearchFormInternal
        where TEntity : class
    {
        [NotNull]
        public ParameterDictionary SearchParameters { get; private set; } = new();

        protected JaltaliaSearchFormMockBase()
        {
        }

        /// <summary>
        /// Holds default until ExecuteSearch sets it; calling Search directly leaves it unchanged.
        /// </summary>
        protected Type EntityType { get; private set; } = default!;

        public virtual string? FormLayout { get; set; }

        public virtual bool IsModal { get; protected set; }

        private bool visible;

        public virtual bool Visible
        {
            get => visible;
            set
            {
                // Setting the current value again raises no event.
                if(visible == value)
                {
                    return;
                }

                visible = value;

                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public virtual bool IsCached { get; set; }

        [CanBeNull]
        public virtual TEntity Search([CanBeNull, ItemCanBeNull] IDictionary<string, object?>? parameters)
        {
            // The finally block hides the form again even if copying the parameters throws.
            Visible = true;

            try
            {
                // A new dictionary per call keeps parameters from an earlier search out of this
                // one.
                SearchParameters = new();

                if(parameters != null)
                {
                    SearchParameters.Add(parameters);
                }

                // The base always returns null; subclasses override Search to return an entity.
                return default;
            }
            finally
            {
                Visible = false;
            }
        }

        object? IJaltaliaSearchFormInternal.ExecuteSearch(Type entityType, IDictionary<string, object?>? parameters)
        {
            EntityType = entityType;
            
            return Search(parameters);
        }

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public event EventHandler? VisibleChanged;
    }
}
