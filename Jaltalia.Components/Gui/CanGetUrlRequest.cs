using System;
using System.Runtime.Serialization;
using Jaltalia.Messaging;

namespace Jaltalia.Gui;

/// <summary>
/// Asks whether entities of a type can be shared by URL; the reply is true when a URL can be had.
/// </summary>
[DataContract(Namespace = "http://services.example/Messaging/Gui")]
public sealed class CanGetUrlRequest : RequestBase<CanGetUrlRequest, bool>
{
	/// <summary>Assembly-qualified name of <see cref="EntityType"/>; the type travels by name.</summary>
	[DataMember]
	public string? EntityTypeName { get; set; }

	/// <summary>The entity type asked about.</summary>
	[IgnoreDataMember]
	public Type? EntityType
	{
		get => EntityTypeName is null ? null : Type.GetType(EntityTypeName, false);
		set => EntityTypeName = value?.AssemblyQualifiedName;
	}
}
