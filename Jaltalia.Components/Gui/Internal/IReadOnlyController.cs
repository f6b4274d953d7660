/*
 * Decides whether a GUI-editable entity is read-only and adds that entity's read-only members to a
 * collection the caller passes in. The internal generic variant adds strongly typed overloads,
 * limited to reference types that implement IGuiEditable, next to the untyped members it inherits.
 */
using Jaltalia.Internal;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jaltalia.Gui.Internal;

[EditorBrowsable( EditorBrowsableState.Never )]
public interface IReadOnlyController
{
	bool IsReadOnly( IGuiEditable entity );
	/// <summary>
	/// The caller supplies the collection, and this member fills it instead of returning a new one.
	/// </summary>
	void AddReadOnlyProperties( IGuiEditable entity, ICollection<IMemberInfo> properties );
}

internal interface IReadOnlyController<TEntity> : IReadOnlyController
	where TEntity : class, IGuiEditable
{
	bool IsReadOnly( TEntity entity );
	void AddReadOnlyProperties( TEntity entity, ICollection<IMemberInfo> properties );
}
