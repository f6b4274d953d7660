using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Visualization.Internal;
using Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram;
using Jaltalia.Visualization;
using Jaltalia.Visualization.Attributes;
using Jaltalia.Visualization.Internal;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Jaltalia.PersistenceFramework.Visualization
{
    /// <summary>
    /// Builds a directed Graph of the business entity types in one namespace, with optional
    /// colouring of table groups and aggregates.
    /// </summary>
    public sealed class ClassDiagramCreator
    {
        private const string standardColor = "transparent";

        /// <summary>
        /// Fixed seed, so every run gives the same colours in the same order.
        /// </summary>
        private readonly Random colors = new Random(1);
        private readonly IList<Type> entityTypes;
        private readonly string entityNamespace;
        private readonly ClassDiagramOptions options;
        private readonly IEnumerable<ClassNodeInfo> nodeInfos;
        private readonly ClassAssociationDictionary associatedNodeInfos = new ClassAssociationDictionary();

        private ClassDiagramCreator(string entityNamespace, IList<Type> entityTypes, ClassDiagramOptions options)
        {
            this.options = options;
            this.entityNamespace = entityNamespace;
            this.entityTypes = entityTypes;
            this.nodeInfos = GenerateAllNodeInfos();
        }

        /// <summary>
        /// Creates a <see cref="Graph"/> out of a given assembly and an entity namespace
        /// </summary>
        /// <param name="assembly">The assembly to search for entity types</param>
        /// <param name="entityNamespace">The namespace in which the entity types can be found</param>
        /// <returns>A <see cref="Graph"/> containing the class diagram</returns>
        /// <exception cref="ArgumentNullException"><paramref name="assembly"/> or <paramref name="entityNamespace"/> are <see langword="null"/></exception>
        public static Graph CreateGraph(Assembly assembly, string entityNamespace) => CreateGraph(assembly, entityNamespace, ClassDiagramOptions.All);

        /// <summary>
        /// Creates a <see cref="Graph"/> out of a given assembly and an entity namespace
        /// </summary>
        /// <param name="assembly">The assembly to search for entity types</param>
        /// <param name="entityNamespace">The namespace in which the entity types can be found</param>
        /// <param name="options">The options to include in the class diagram</param>
        /// <returns>A <see cref="Graph"/> containing the class diagram</returns>
        /// <exception cref="ArgumentNullException"><paramref name="assembly"/> or <paramref name="entityNamespace"/> are <see langword="null"/></exception>
        public static Graph CreateGraph(Assembly assembly, string entityNamespace, ClassDiagramOptions options)
        {
            Check.Argument(assembly, nameof(assembly));
            Check.Argument(entityNamespace, nameof(entityNamespace));

            // Matches the namespace exactly; types in sub-namespaces are left out.
            var entityTypes = assembly.GetTypes().Where(type => typeof(IBusinessEntity).IsAssignableFrom(type) && (type.Namespace == entityNamespace)).ToList();

            return new ClassDiagramCreator(entityNamespace, entityTypes, options).CreateGraphCore();
        }

        private Graph CreateGraphCore()
        {
            // Dots are swapped for underscores because the namespace becomes the graph's name.
            var result = new Graph(entityNamespace.Replace('.', '_'), GraphType.Digraph, GraphLayoutType.Undirected, SplinesType.Ortho);
            result.Add(new TextLabel($"Namespace: {entityNamespace}"));


            // Colour must be set before the nodes are added, because each node writes its colour
            // when added.
            if (options.HasFlag(ClassDiagramOptions.Colorize))
                ColorizeGroupsAndAggregates();

            // Nodes are added before associations.
            foreach (var item in nodeInfos)
                item.AddToGraph(result);

            associatedNodeInfos.AddToGraph(result);

            return result;
        }

        /// <summary>
        /// Runs in the constructor, where each node registers its associations in
        /// associatedNodeInfos.
        /// </summary>
        private IEnumerable<ClassNodeInfo> GenerateAllNodeInfos()
        {
            var result = new List<ClassNodeInfo>();

            foreach (var entityType in entityTypes)
                result.Add(new ClassNodeInfo(entityType, associatedNodeInfos, options, standardColor));

            return result;
        }

        /// <summary>
        /// Each table group draws one colour. Aggregated nodes are skipped here and get their
        /// colour from their aggregate root instead. Nodes that already have a colour keep it.
        /// </summary>
        private void ColorizeGroupsAndAggregates()
        {
            foreach (var group in GetTableGrouping())
            {
                var colorValue = ClassNodeExtensions.GetColorValue(colors.Next());
                foreach (var item in group)
                {
                    if (item.Color != standardColor || item.Helper.IsAggregated)
                        continue;

                    item.Color = colorValue;
                    SetColorForChildren(item.Helper, colorValue);
                }
            }
        }

        /// <summary>
        /// Spreads the colour down aggregate-member references. Already coloured children are
        /// skipped, which also stops cycles. Referenced types outside the namespace have no node
        /// and are ignored.
        /// </summary>
        private void SetColorForChildren(ClassQueryHelper helper, string color)
        {
            foreach (var refInfo in helper.References)
            {
                if (!refInfo.IsAggregateMember)
                    continue;

                var child = nodeInfos.FirstOrDefault(info => info.NodeName == ClassNodeExtensions.GetTypeNameForClassDiagram(refInfo.MemberType, false));

                if (child is null)
                    continue;

                if (child.Color != standardColor)
                    continue;

                child.Color = color;
                SetColorForChildren(child.Helper, color);
            }
        }

        /// <summary>
        /// Entities that map to the same table fall into one group.
        /// </summary>
        private IEnumerable<IGrouping<TableIdentifier, ClassNodeInfo>> GetTableGrouping()
            => nodeInfos.GroupBy(info => info.Helper.TableIdentifier);
    }
}
