using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Jaltalia.Collections;
using Jaltalia.PersistenceFramework.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
	// ReSharper disable InconsistentNaming
	// ReSharper disable once PartialTypeWithSinglePart
	public abstract partial class BusinessEntity<TEntity, TData>
		// ReSharper restore InconsistentNaming
	{
		/// <summary>
		/// Defines a discriminator that matches specified rows and initializes them..
		/// <para>
		/// Never direcly use this class with other entities than a direct ancestor. Discriminators must follow the inheritance
		/// order of the related entities.
		/// </para>
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		// ReSharper disable once InconsistentNaming
		protected internal sealed class Discriminator : DiscriminatorBase<TEntity, TData>
		{
			/// <summary>
			/// Initializes a new instance of the Discriminator class.
			/// </summary>
			/// <param name="match">The condition to match this discriminator.</param>
			/// <param name="init">Initializes the entity to match this discriminator.</param>
			/// <param name="propertyName">The name of the property used in match.</param>
			/// <param name="values">All property values that belongs to this discriminator.</param>
			public Discriminator(Func<TData, bool> match, Action<TData> init, string propertyName, IEnumerable values)
				: base(match, init, propertyName, values)
			{ }

			/// <summary>
			/// Private constructor used by the <c>Default</c> overloads with an initialization.
			/// </summary>
			private Discriminator(Action<TData> init)
				: base(init)
			{ }

			/// <summary>
			/// Private constructor used by <see cref="Default()" />.
			/// </summary>
			private Discriminator()
				: base(null)
			{ }

			public static Discriminator Matches<TField, TMember>(DataMemberInfo<TData, TField, TMember> info, params TMember[] values)
			{
				// Null or empty values yield no discriminator; otherwise a row matches any of the
				// values, and new rows are initialized with the first one.
				return ListExtensions.IsNullOrEmpty(values) ? null : new Discriminator(match: x => info.Matches(x, values), init: x => info.SetMemberValue(x, values.First(), true), propertyName: JaltaliaAssert.IsNotNull(info, nameof(info)).MemberName, values: values);
			}

			/// <summary>
			/// The default discriminator has no match and no initialization.
			/// </summary>
			public static Discriminator Default()
			{
				return new Discriminator();
			}

			/// <summary>
			/// The default discriminator initializes new rows with the given value but matches
			/// none.
			/// </summary>
			public static Discriminator Default<TMember, TField>(DataMemberInfo<TData, TField, TMember> info, TMember initialValue)
			{
				return new Discriminator(entity => info.SetMemberValue(entity, initialValue, true));
			}

			public static Discriminator Default(Action<TData> initialization)
			{
				return new Discriminator(initialization);
			}
		}
		/// <summary>
		/// Represents a data member on the business entity level, on top of the regular data members
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		// ReSharper disable once InconsistentNaming
		public abstract class EntityMemberInfo<TMember> : Internal.EntityMemberInfo<TEntity, TData, TMember>
		{
			/// <summary>
			/// Initializes a new instance of the EntityMemberInfo class.
			/// </summary>
			/// <param name="memberName">The name of the property of the entity.</param>
			internal EntityMemberInfo(string memberName)
				: base(memberName)
			{ }
		}

		/// <summary>
		/// Represents a reference to another business entity based on property of the string data type.
		/// </summary>
		// ReSharper disable once InconsistentNaming
		[EditorBrowsable(EditorBrowsableState.Never)]
		public abstract class ReferenceMemberInfo<TRefEntity> : Internal.ReferenceMemberInfo<TEntity, TData, TRefEntity>
			where TRefEntity : class, IBusinessEntity
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="ReferenceMemberInfo&lt;TRefEntity&gt;" /> class.
			/// </summary>
			/// <param name="memberName">The name of the referenced business entity member in this entity. Must match a reference edit property in one way or another.</param>
			internal ReferenceMemberInfo(string memberName)
				: base(memberName)
			{ }
		}

		/// <summary>
		/// Represents a reference to another business entity based on a collection property.
		/// </summary>
		[System.Diagnostics.DebuggerTypeProxy(typeof(EntityReferenceDebugView<,,>))]
		// ReSharper disable once InconsistentNaming
		[EditorBrowsable(EditorBrowsableState.Never)]
		public abstract class EntityReference<TRefEntity> : EntityReferenceBase<TEntity, TData, TRefEntity>
			where TRefEntity : class, IBusinessEntity
		{
			/// <summary>
			/// The internal constructor limits subclasses to this assembly.
			/// </summary>
			internal EntityReference()
			{ }
		}
	}
}
