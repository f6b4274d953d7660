/*
 * A mutable copy of an association that ClassAssociationDictionary keeps as one diagram edge, able
 * to absorb a matching association in either direction. CanMerge requires the same pair of names
 * in either order and at least one equal arrow type between any two ends. Merge then fills an
 * empty end so that a single edge shows both directions.
 */
using System.Diagnostics;
using Jaltalia.Visualization;

namespace Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram
{
	[DebuggerDisplay("{SourceName} => {TargetName}")]
	internal sealed class ClassRelationInformation : ClassAssociationInfo
	{
		internal ClassRelationInformation(ClassAssociationInfo associationInformation)
		{
			SourceName = associationInformation.SourceName;

			TargetName = associationInformation.TargetName;

			ArrowHeadType = associationInformation.ArrowHeadType;

			ArrowTailType = associationInformation.ArrowTailType;

			EdgeStyleType = associationInformation.EdgeStyleType;

			EdgeDirectionType = associationInformation.EdgeDirectionType;
		}

		internal bool IsMerged { get; private set; }

		internal bool CanMerge(ClassAssociationInfo candidate)
		{
			return IsRelationSame(candidate) && IsArrowTypeSame(candidate);
		}

		/// <summary>
		/// An info with no tail and a Vee or Normal head sets this tail, provided this head is not
		/// None. The mirror case, a Vee or Normal tail with no head, sets this head, provided this
		/// tail is not None. Any other info leaves the relation unchanged and is simply absorbed.
		/// IsMerged becomes true only when an end was set.
		/// </summary>
		internal void Merge(ClassAssociationInfo associationInfo)
		{
			if (associationInfo.ArrowTailType == ArrowType.None)
			{
				if (associationInfo.ArrowHeadType == ArrowType.Vee || associationInfo.ArrowHeadType == ArrowType.Normal)
				{
					if (ArrowHeadType != ArrowType.None)
					{
						ArrowTailType = associationInfo.ArrowHeadType;

						IsMerged = true;
					}
				}
			}

			if (associationInfo.ArrowHeadType == ArrowType.None)
			{
				if (associationInfo.ArrowTailType == ArrowType.Vee || associationInfo.ArrowTailType == ArrowType.Normal)
				{
					if (ArrowTailType != ArrowType.None)
					{
						ArrowHeadType = associationInfo.ArrowTailType;

						IsMerged = true;
					}
				}
			}
		}

		private bool IsRelationSame(ClassAssociationInfo comparer)
		{
			return (SourceName == comparer.SourceName && TargetName == comparer.TargetName) || (SourceName == comparer.TargetName && TargetName == comparer.SourceName);
		}

		private bool IsArrowTypeSame(ClassAssociationInfo comparer)
		{
			// Equal None ends also count, so two infos between the same names that both have an
			// Empty head and no tail will match.
			return ArrowTailType == comparer.ArrowTailType || ArrowHeadType == comparer.ArrowTailType || ArrowTailType == comparer.ArrowHeadType || ArrowHeadType == comparer.ArrowHeadType;
		}
	}
}
