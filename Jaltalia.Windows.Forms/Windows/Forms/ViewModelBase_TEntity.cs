/*
 * Narrows the base view model's untyped root entity to TEntity by hiding the inherited property,
 * throwing when nothing is loaded or the loaded entity has another type.
 */
using System;
using System.ComponentModel;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Windows.Forms
{

	/// <summary>
	/// Represents a base class for View Models
	/// </summary>
	public abstract class ViewModelBase<TEntity> : ViewModelBase where TEntity : class, IBusinessEntity
	{

		#region Properties

		/// <inheritdoc />
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new TEntity RootEntity
		{
			get
			{
				if (base.RootEntity == null)
				{
					throw new InvalidOperationException(FormErrors.NoEntityLoaded);
				}
				// The pattern match also accepts subclasses of TEntity.
				if (base.RootEntity is TEntity typedEntity)
				{
					return typedEntity;
				}
				// The message names TEntity's type.
				throw new InvalidOperationException(FormErrors.WrongEntityLoaded.FormatWith(typeof(TEntity).Name));
			}
		}

		#endregion

	}
}
