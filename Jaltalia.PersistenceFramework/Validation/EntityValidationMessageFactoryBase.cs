using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Validation
{
	/// <summary>
	/// A message factory for business entities
	/// </summary>
	internal abstract class EntityValidationMessageFactoryBase : IUserMessageFactory, IEquatable<EntityValidationMessageFactoryBase>
	{
		private readonly BusinessEntityBase entity;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="entity"></param>
		internal EntityValidationMessageFactoryBase(BusinessEntityBase entity)
		{
			Check.Entity(entity);

			this.entity = entity;
		}

		/// <summary>
		/// Does not know how to show a validation message (override for proper behavior)
		/// </summary>
		/// <param name="helper"></param>
		/// <param name="property"></param>
		/// <param name="exception"></param>
		/// <returns></returns>
		internal abstract bool ShouldShow(IDataContextHelper helper, string property, Exception exception);

		/// <summary>
		/// Gets messages
		/// </summary>
		/// <returns></returns>
		/// <see cref="IUserMessageFactory.CreateMessages" />
		public IEnumerable<UserMessage> CreateMessages()
		{
			// A disposed context, a detached or deleted row, or a failed capture all yield no
			// messages rather than throwing.
			if (entity.IsContextDisposed)
			{
				return Array.Empty<UserMessage>();
			}

			var rowState = entity.GetRowState();
			if (rowState == System.Data.DataRowState.Detached || rowState == System.Data.DataRowState.Deleted)
			{
				return Array.Empty<UserMessage>();
			}

			if (entity.CaptureErrorInfo() == false)
			{
				return Array.Empty<UserMessage>();
			}

			var dataContext = entity.Helper;

			var displayName = entity.DisplayName;
			if (displayName.IsNullOrEmpty())
			{
				// Falls back to the runtime class name so every message has a caption.
				displayName = entity.GetType().Name;
			}

			// Flattens property to error lists into one message per exception; materialised so
			// later entity changes don't alter the result.
			return entity
				.CapturedErrors
				.SelectMany(errorInfo => errorInfo.Value, (errorInfo, exception) => new { errorInfo.Key, exception })
				.Where(info => this.ShouldShow(dataContext, info.Key, info.exception))
				.Select(info => new UserMessage(displayName, info.exception.Message, MessageKind.Error))
				.ToList();
		}

		/// <summary>
		/// Override for comparing message factories
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			var other = obj as EntityValidationMessageFactoryBase;
			return ((IEquatable<EntityValidationMessageFactoryBase>)this).Equals(other);
		}

		/// <summary>
		/// Two factories are equal when they wrap the same entity instance, so a cache keeps one
		/// per entity.
		/// </summary>
		bool IEquatable<EntityValidationMessageFactoryBase>.Equals(EntityValidationMessageFactoryBase other)
		{
			return other != null && object.ReferenceEquals(this.entity, other.entity);
		}

		/// <summary>
		/// Hash code, used for caching
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return this.entity.GetHashCode();
		}
	}
}
