using System.ComponentModel;
using System.Data;
using Jaltalia.ComponentModel;
using Jaltalia.PersistenceFramework;
using Jaltalia.Security;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>
    /// Basisklasse für alle Commands, die mit <see cref="IBusinessEntity"/>s arbeiten
    /// </summary>
    public abstract class EntityCommandBase : CommandBase
    {
        #region Protected Constructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        protected EntityCommandBase()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Zu verwendende <see cref="ViewModelBindingSource"/>.
        /// Ist immer notwendig, wenn der <see cref="Command"/> per Message getriggert werden soll, ohne dass
        /// eine <see cref="IViewModel"/> zur Verfügung steht.
        /// </summary>
        [Category("Data")]
        [Description("Auf dem DataContext der datengebundenen Business Entity oder Business Entity List wird gearbeitet.")]
        public ViewModelBindingSource BindingSource { get; set; }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Accessor for code paths that cannot run without a binding source; it throws instead of
        /// returning null, so callers need no null check.
        /// </summary>
        internal ViewModelBindingSource BindingSourceChecked
        {
            get
            {
                if (BindingSource == null)
                {
                    // A NoNullAllowedException names the command type and the property, which
                    // points to the form whose BindingSource was not wired up.
                    throw new NoNullAllowedException(JaltaliaErrors.EmptyProperty.FormatWith(GetType().Name, nameof(BindingSource)));
                }

                return BindingSource;
            }
        }

        #endregion

        #region Protected Properties

        /// <inheritdoc/>
        protected override bool HasPermission => BindingSourceChecked.BusinessEntityType is not null && PermissionContext.HasEntityPermission(BindingSourceChecked.BusinessEntityType, BindingSourceChecked.Current, RequiredPermission);

        /// <inheritdoc/>
        protected override internal string PermissionName =>
            (BindingSource?.BusinessEntityType?.FullName is { } fullName ? fullName + " - " : "")
            + LocalizedEnumConverter<EntityPermission>.Current.ValueDictionary[RequiredPermission]
            ?? base.PermissionName;

        #endregion

        #region Private Properties

        /// <summary>
        /// Liefert das aktuelle <see cref="IBusinessEntity"/> zurück
        /// </summary>
        protected IBusinessEntity BusinessEntity => BindingSourceChecked.Current as IBusinessEntity;

        #endregion

        #region Protected Overrides

        /// <inheritdoc/>
        protected internal virtual EntityPermission RequiredPermission => EntityPermission.Edit;

        /// <inheritdoc/>
        protected internal override bool IsTargetReady => BindingSource?.Current is not null;

        #endregion
    }
}
