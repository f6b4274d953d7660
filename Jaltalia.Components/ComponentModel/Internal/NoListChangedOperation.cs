/*
 * Scope that turns off ListChanged events on a BindingList for the span of a using block and
 * restores the previous setting on Dispose.
 */
using System;
using System.ComponentModel;

namespace Jaltalia.ComponentModel.Internal
{
    internal readonly struct NoListChangedOperation<T> : IDisposable
    {
        #region Fields

        private readonly BindingList<T> bindingSource;

        private readonly bool oldRaiseListChangedEvents;
        #endregion

        #region Constructors

        internal NoListChangedOperation(BindingList<T> bindingSource)
        {
            if (bindingSource == null)
            {
                throw new ArgumentNullException(nameof(bindingSource));
            }

            this.bindingSource = bindingSource;
            // Saving the old value lets nested scopes unwind correctly: an inner scope restores
            // false, and only the outer scope restores true.
            this.oldRaiseListChangedEvents = bindingSource.RaiseListChangedEvents;
            bindingSource.RaiseListChangedEvents = false;
        }
        #endregion

        #region Public Methods
        public void Dispose()
        {
            this.bindingSource.RaiseListChangedEvents = this.oldRaiseListChangedEvents;
        }
        #endregion
    }
}
