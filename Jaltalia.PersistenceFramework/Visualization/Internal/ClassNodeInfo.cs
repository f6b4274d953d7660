/*
 * Builds one node of a class diagram. During construction the base classes work out the type's own
 * members. Init then renders the property lines, entity-reference lines and method lines into
 * string lists, each only when its option flag is set, and records the type's inheritance and
 * reference associations in the shared ClassAssociationDictionary. Later, AddToGraph wraps the
 * heading, colour, border and the three lists in a ClassTextLabel on a record node.
 */
using Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram;
using Jaltalia.Visualization;
using Jaltalia.Visualization.Attributes;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Visualization.Internal
{
  using System.Diagnostics;

  [DebuggerDisplay("{NodeName}")]
  internal sealed class ClassNodeInfo : ClassNodeInfoProperties
  {
    private const string abstractHeading = "<I>{0}</I>";
    private const string interfaceHeading = "<I> &lt;&lt;interface&gt;&gt;</I><BR/>{0}";
    private const int standardRootBorder = 2;
    private const float margin = 0.03f;
    private readonly int border;
    private readonly ClassAssociationDictionary associatedNodeInfos;

    /// <summary>
    /// Uses every diagram option and a transparent colour.
    /// </summary>
    internal ClassNodeInfo(
      System.Type classType,
      ClassAssociationDictionary associatedNodeInfos)
      : this(classType, associatedNodeInfos, ClassDiagramOptions.All, "transparent")
    {
    }

    internal ClassNodeInfo(
      System.Type classType,
      ClassAssociationDictionary associatedNodeInfos,
      ClassDiagramOptions options,
      string standardColor)
      : base(classType, options)
    {
      this.Color = standardColor;
      this.associatedNodeInfos = associatedNodeInfos;

      // Only the type that equals Helper.RootType, has no BaseType and has the RootBorder flag set
      // gets the thicker border. Every other node keeps the default border of 0.
      if (Helper.RootType == this.UnderlyingType && this.BaseType == null && options.HasFlag(ClassDiagramOptions.RootBorder))
      {
        border = standardRootBorder;
      }

      // Init has to run after associatedNodeInfos is assigned, because
      // InitInheritanceAndReferences writes into that dictionary.
      Init();
    }

    /// <summary>
    /// Field initializers run before any constructor body, so these lists already exist when Init
    /// fills them.
    /// </summary>
    private readonly IList<string> propertyContent = new List<string>();
    private readonly IList<string> methodContent = new List<string>();
    private readonly IList<string> referencedPropertyContent = new List<string>();

    internal string Color { get; set; }

    internal void AddToGraph(Graph graph)
    {
      var node = new Node(this.NodeName, new Margin(margin));
      node.Add(NodeShape);

      var nodeLabel = new ClassTextLabel(this.ClassHeading, this.Color, this.border, this.propertyContent, this.referencedPropertyContent, this.methodContent);
      node.Add(nodeLabel);

      graph.Add(node);
    }

    /// <summary>
    /// One StringBuilder is reused and cleared for each member, so each member adds exactly one
    /// string, in enumeration order. An empty sequence leaves the list unchanged.
    /// </summary>
    private static void InitContent<T>(IList<string> content, IEnumerable<T> memberInfos, System.Action<T, System.Text.StringBuilder> AddMethod)
    {
      var _lineContent = new System.Text.StringBuilder();

      foreach (var item in memberInfos)
      {
        _lineContent.Clear();
        AddMethod.Invoke(item, _lineContent);

        content.Add(_lineContent.ToString());
      }
    }

    private void InitInheritanceAndReferences()
    {
      associatedNodeInfos.AddAssociationInfosInTypeList(this.UnderlyingType, new ClassInheritanceHelper(this).GetAssociationInfos());
      associatedNodeInfos.AddAssociationInfosInTypeList(this.UnderlyingType, new ClassReferenceHelper(this).GetAssociationInfos());
    }

    private string ClassHeading
    {
      get
      {
        // Interfaces are excluded here, so they reach the stereotype branch even when IsAbstract
        // is also true for them. Abstract classes get an italic name.
        if (this.IsAbstract && !this.IsInterface)
        {
          return abstractHeading.FormatWith(this.NodeName);
        }
        else if (this.IsInterface)
        {
          return interfaceHeading.FormatWith(this.NodeName);
        }

        return this.NodeName;
      }
    }

    private void Init()
    {
      if (this.Options.HasFlag(ClassDiagramOptions.Properties))
      {
        InitContent(this.propertyContent, this.NotInheritedPropertyMembers, this.AddPropertiesToStringBuilder);
      }

      if (this.Options.HasFlag(ClassDiagramOptions.PropertiesOfTypeEntity))
      {
        // Entity-typed properties use the same line format as ordinary properties but go into
        // their own list.
        InitContent(this.referencedPropertyContent, this.NotInheritedPropertyMembersOfTypeEntity, this.AddPropertiesToStringBuilder);
      }

      if (this.Options.HasFlag(ClassDiagramOptions.Methods))
      {
        InitContent(this.methodContent, this.Methods, this.AddMethodsToStringBuilder);
      }

      // Associations are recorded whatever option flags are set.
      InitInheritanceAndReferences();
    }
  }
}
