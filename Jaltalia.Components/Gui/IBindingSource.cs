/*
 * Exposes a bound source's data source and data member, its current item, two list views and the
 * list item type, along with its container control and flags for editing and bolding the key.
 */
using System;
using System.Collections;

namespace Jaltalia.Gui;

public interface IBindingSource
{
	object ContainerControl { get; }
	object Current { get; }
	object DataSource { get; }
	string DataMember { get; }
	string MemberName { get; }
	bool IsKeyEditable { get; }
	bool IsKeyBold { get; }
	IList List { get; }
	IList RealList { get; }
	Type ListItemType { get; }
}
