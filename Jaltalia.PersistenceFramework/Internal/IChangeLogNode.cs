using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal
{	/// <summary>Identifies a node in a change log object graph that describes objects and actions to be perfomed on commit.
	/// This interface identifies a node of the underlying object graph.</summary>
	internal interface IChangeLogNode
	{
		#region Properties
		/// <summary>Identifies an intermediate node that will not contain content.</summary>
		bool IsIntermediate { get; }

		/// <summary>Identifies the next neighbour node.</summary>
		ChangeLogEntry? Next { get; set; }
		#endregion

		#region Methods
		/// <summary>Identifies wether the contents of a node does affect other business entity instances instead
		/// of the one for which the internal change cascade has been started.</summary>
		/// <param name="entities">Identifies the list of already processed instances to determine circular calls..</param>
		/// <returns><strong>true</strong> if nodes' contents does affect other business entity instances; otherwise <strong>false</strong>.</returns>
		bool AffectsAny(HashSet<IBusinessEntity> entities);
		#endregion
	}
}
