/*
 * Collects edge descriptions per type for a class diagram and writes them to a Graph as merged
 * edges. Callers first add infos per type. AddToGraph then takes each info in turn: it merges the
 * info into an existing relation that fits, drops it when the base class or an interface already
 * shows the same link, or keeps it as a new relation. The surviving relations become one Edge
 * each. Because merging and suppression only look at relations collected earlier, the output
 * depends on the order of types and infos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Visualization;

namespace Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram
{
	/// <summary>
	/// This class provides option to combine multiple relations together to provide efficient output. 
	/// </summary>
	internal sealed class ClassAssociationDictionary
	{
		/// <summary>
		/// Keyed by the type whose node the infos describe. Repeated adds for the same type append
		/// to its list.
		/// </summary>
		private readonly Dictionary<Type, List<ClassAssociationInfo>> associatedNodeInfos = new Dictionary<Type, List<ClassAssociationInfo>>();

		internal void AddAssociationInfosInTypeList(Type type, IEnumerable<ClassAssociationInfo> infos)
		{
			AddKeyAndListIfNotExists(type);

			associatedNodeInfos[type].AddRange(infos);
		}

		/// <summary>
		/// Example: an existing relation A→B with tail Vee and head None, followed by an info B→A
		/// with the same arrows. The info can merge because the names match in reverse and the
		/// tails are equal. Merge then sets the head to Vee, giving a single edge with arrows at
		/// both ends instead of two edges.
		/// </summary>
		internal void AddToGraph(Graph graph)
		{
			IList<ClassRelationInformation> existingRelations = new List<ClassRelationInformation>();

			foreach (var type in associatedNodeInfos.Keys)
			{
				foreach (var relation in associatedNodeInfos[type])
				{
					MergeOrAddRelation(type, existingRelations, relation);
				}
			}

			AddEdges(existingRelations, graph);
		}

		private void AddKeyAndListIfNotExists(Type type)
		{
			if (!associatedNodeInfos.ContainsKey(type))
			{
				associatedNodeInfos.Add(type, new List<ClassAssociationInfo>());
			}
		}

		/// <summary>
		/// Returns true when the info should be dropped. A type with no same-namespace base returns
		/// false before any check. Otherwise the info is dropped when the base class node already
		/// has a matching inheritance or reference relation to the same target. A plain reference
		/// (Vee tail, no head) is also dropped when an ancestor found through the type's interfaces
		/// has a Vee-tailed info to the same target as one of this type's infos.
		/// </summary>
		private bool HasBaseClassAssociation(Type type, IList<ClassRelationInformation> existingRelations, ClassAssociationInfo associationInfo)
		{
			var classNodeInfo = new ClassNodeInfoProperties(type);

			if (classNodeInfo.BaseType == null)
			{
				return false;
			}

			if (existingRelations.Any(relation => CheckInheritance(relation, associationInfo, classNodeInfo) || CheckAggregation(relation, associationInfo, classNodeInfo)))
			{
				return true;
			}

			if (associationInfo.ArrowTailType == ArrowType.Vee && associationInfo.ArrowHeadType == ArrowType.None && HasAnyInterfaceAggregation(type, classNodeInfo.Interfaces))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Walks up the BaseClassNodeInfo chain recursively until it reaches null. At each level it
		/// looks for a Vee-tailed info of type and a Vee-tailed info of that ancestor that share a
		/// target name.
		/// </summary>
		private bool HasBaseClassAggregation(Type type, ClassNodeInfoProperties classNodeInfoBase)
		{
			if (classNodeInfoBase == null)
			{
				return false;
			}

			if (associatedNodeInfos.ContainsKey(type) && associatedNodeInfos.ContainsKey(classNodeInfoBase.UnderlyingType) && associatedNodeInfos[type].Any(underlyingType => associatedNodeInfos[classNodeInfoBase.UnderlyingType]
					.Any(baseType => (underlyingType.ArrowTailType == ArrowType.Vee && baseType.ArrowTailType == ArrowType.Vee) && underlyingType.TargetName == baseType.TargetName)))
			{
				return true;
			}

			return HasBaseClassAggregation(type, classNodeInfoBase.BaseClassNodeInfo);
		}

		/// <summary>
		/// Searches depth-first through each interface, its base chain and then its own interfaces,
		/// stopping at the first hit.
		/// </summary>
		private bool HasAnyInterfaceAggregation(Type type, IEnumerable<Type> interfaces)
		{
			if (!interfaces.Any())
			{
				return false;
			}

			foreach (var interfaceType in interfaces)
			{
				var nodeInfo = new ClassNodeInfoProperties(interfaceType);

				if (HasBaseClassAggregation(type, nodeInfo))
				{
					return true;
				}

				if (HasAnyInterfaceAggregation(type, nodeInfo.Interfaces))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Matches any reference-style relation (Vee or Normal tail) from the direct base class
		/// node to the same target, whatever its head or edge style.
		/// </summary>
		private static bool CheckAggregation(ClassRelationInformation relation, ClassAssociationInfo associationInfo, ClassNodeInfoProperties classNodeInfo)
		{
			if (relation.ArrowTailType == ArrowType.Vee || relation.ArrowTailType == ArrowType.Normal)
			{
				if (relation.TargetName == associationInfo.TargetName)
				{
					return relation.SourceName == classNodeInfo.BaseClassNodeInfo?.NodeName;
				}
			}

			return false;
		}

		/// <summary>
		/// Requires an exact match of head, tail, target and edge style, with the source being the
		/// direct base class node. Edge direction is not compared.
		/// </summary>
		private static bool CheckInheritance(ClassRelationInformation relationInformation, ClassAssociationInfo associationInfo, ClassNodeInfoProperties classNodeInfo)
		{
			if (relationInformation.ArrowHeadType == associationInfo.ArrowHeadType && relationInformation.ArrowTailType == associationInfo.ArrowTailType && relationInformation.TargetName == associationInfo.TargetName)
			{
				if (relationInformation.SourceName == classNodeInfo.BaseClassNodeInfo?.NodeName)
				{
					return relationInformation.EdgeStyleType == associationInfo.EdgeStyleType;
				}
			}

			return false;
		}

		/// <summary>
		/// Merging comes before suppression: the first existing relation that accepts the info
		/// absorbs it, and the base-class checks run only when none does.
		/// </summary>
		private void MergeOrAddRelation(Type type, IList<ClassRelationInformation> existingRelations, ClassAssociationInfo associationInfo)
		{
			var relation = existingRelations.FirstOrDefault(item => item.CanMerge(associationInfo));

			if (relation != null)
			{
				relation.Merge(associationInfo);
			}
			else
			{
				if (!HasBaseClassAssociation(type, existingRelations, associationInfo))
				{
					existingRelations.Add(new ClassRelationInformation(associationInfo));
				}
			}
		}

		/// <summary>
		/// Each relation becomes one edge that carries its head, tail, style and direction.
		/// </summary>
		private static void AddEdges(IList<ClassRelationInformation> existingRelations, Graph graph)
		{
			foreach (var relation in existingRelations)
			{
				graph.Add(new Edge(relation.SourceName, relation.TargetName, new Arrow(relation.ArrowHeadType),
					new Jaltalia.Visualization.Attributes.ArrowTail(relation.ArrowTailType), new EdgeStyle(relation.EdgeStyleType), new Jaltalia.Visualization.Attributes.EdgeDirection(relation.EdgeDirectionType)));
			}
		}
	}
}
