/*
 * Works out which properties and interfaces a type declares itself, as opposed to those it gets
 * from its entity base class or its interfaces, and formats property and method lines for
 * class-diagram labels. When the base type implements IBusinessEntity, a ClassNodeInfoProperties
 * is built for it with all options, and that one builds its own base in turn, so the whole entity
 * chain is walked. Each interface is also examined through a new instance of its own.
 */
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram;
using Jaltalia.Visualization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;

namespace Jaltalia.PersistenceFramework.Visualization.Internal
{
  [DebuggerDisplay("{NodeName}")]
  internal class ClassNodeInfoProperties : ClassNodeInfoPropertiesBase
  {
    /// <summary>
    /// These strings are entity-escaped so that the HTML-like label shows them as literal
    /// stereotype brackets.
    /// </summary>
    private readonly string readonlyModifier = "&lt;&lt;readonly&gt;&gt;";
    private readonly string mirroredModifier = "&lt;&lt;mirrored&gt;&gt;";
    private readonly string clearName = "&lang;{0}&rang;";
    private readonly string publicModifier = "+";
    private readonly string privateModifier = "-";

    internal ClassNodeInfoProperties(System.Type classType)
        : this(classType, ClassDiagramOptions.All)
    {
    }

    internal ClassNodeInfoProperties(System.Type classType, ClassDiagramOptions options)
        : base(classType, options)
    {
      // The recursion stops at the first base type that is null or not an IBusinessEntity.
      if (this.BaseType != null && typeof(IBusinessEntity).IsAssignableFrom(this.BaseType))
      {
        this.BaseClassNodeInfo = new ClassNodeInfoProperties(this.BaseType);
      }

      // These results depend on BaseClassNodeInfo, so they must be computed after it is set.
      this.NotInheritedPropertyMembers = GetNotInheritedPropertyMembers();
      this.NotInheritedPropertyMembersOfTypeEntity = GetNotInheritedPropertyMembersOfTypeEntity();
      this.NotInheritedInterfaces = GetNotInheritedInterfaces();
    }

    internal IEnumerable<IMemberInfo> NotInheritedPropertyMembers { get; }
    internal IEnumerable<IMemberInfo> NotInheritedPropertyMembersOfTypeEntity { get; }
    internal ClassNodeInfoProperties BaseClassNodeInfo { get; }
    internal IEnumerable<Type> NotInheritedInterfaces { get; }

    /// <summary>
    /// Produces lines such as "+ Name : T &lt;&lt;mirrored&gt;&gt; &lt;&lt;readonly&gt;&gt;", where
    /// T comes from the type-name helper. The mirrored tag depends on the runtime type of the
    /// member info. With ClearNames set, the display name is escaped with SecurityElement.Escape
    /// before it is put into the label.
    /// </summary>
    protected void AddPropertiesToStringBuilder(IMemberInfo memberInfo, StringBuilder lineContent)
    {
      var typeName = memberInfo.MemberType.GetTypeNameForClassDiagram(true);

      lineContent.Append(this.publicModifier).Append(' ').Append(memberInfo.MemberName).Append(" : ").Append(typeName);

      if (typeof(IMirroredMemberInfo).IsAssignableFrom(memberInfo.GetType()))
      {
        lineContent.Append(" ").Append(this.mirroredModifier);
      }

      if (memberInfo.IsReadOnly)
        lineContent.Append(" ").Append(this.readonlyModifier);

      if (this.Options.HasFlag(ClassDiagramOptions.ClearNames))
      {
        lineContent.Append(' ').Append(this.clearName.FormatWith(SecurityElement.Escape(memberInfo.DisplayName)));
      }
    }

    protected void AddMethodsToStringBuilder(MethodInfo methodInfo, StringBuilder lineContent)
    {
      var typeName = methodInfo.ReturnType.GetTypeNameForClassDiagram(true);

      // Only private methods get "-". Every other accessibility is shown as "+".
      if (methodInfo.IsPrivate)
        lineContent.Append(this.privateModifier).Append(' ');
      else
        lineContent.Append(this.publicModifier).Append(' ');

      WriteMethod(lineContent, methodInfo);

      // Void methods show no return type.
      if (methodInfo.ReturnType != typeof(void))
        lineContent.Append(" : ").Append(typeName);
    }

    /// <summary>
    /// For a method M(a, out b) this writes "M(a : A, b : out B)", with A and B taken from the
    /// type-name helper. Commas go only between parameters, and a method with no parameters gives
    /// "M()".
    /// </summary>
    private static void WriteMethod(StringBuilder lineContent, MethodInfo methodInfo)
    {
      lineContent.Append(methodInfo.Name);
      lineContent.Append('(');

      var parameterInfos = methodInfo.GetParameters();
      for (int i = 0; i < parameterInfos.Length; i++)
      {
        lineContent.Append(parameterInfos[i].Name).Append(" : ");
        if (parameterInfos[i].IsOut)
        {
          lineContent.Append("out ");
        }
        lineContent.Append(parameterInfos[i].ParameterType.GetTypeNameForClassDiagram(true));
        if (i < parameterInfos.Length - 1)
          lineContent.Append(", ");
      }

      lineContent.Append(')');
    }

    /// <summary>
    /// A property counts as the type's own unless the base class or an interface has one with the
    /// same name and the same MemberType. A redeclared property with a different type therefore
    /// stays in the list.
    /// </summary>
    private IEnumerable<IMemberInfo> GetNotInheritedPropertyMembers()
    {
      var allProperties = new List<IMemberInfo>();
      allProperties.AddRange(GetPropertiesFromBaseClass());
      allProperties.AddRange(GetPropertiesFromInterfaces());

      // The query is lazy and is evaluated again on each enumeration, against the captured list.
      return from property in this.PropertyMembers
             where !allProperties.Any(prop => prop.MemberName == property.MemberName && prop.MemberType == property.MemberType)
             select property;
    }

    private IEnumerable<IMemberInfo> GetPropertiesFromInterfaces()
    {
      IList<IMemberInfo> propertyMembers = new List<IMemberInfo>();

      // Each interface is analysed through its own ClassNodeInfoProperties built with all options.
      foreach (var item in this.Interfaces)
      {
        propertyMembers.Add(new ClassNodeInfoProperties(item).PropertyMembers);
      }
      return propertyMembers;
    }

    private IEnumerable<IMemberInfo> GetPropertiesFromBaseClass()
    {
      // When there is no entity base class, nothing is excluded on the base side.
      if (this.BaseClassNodeInfo == null)
      {
        return Enumerable.Empty<IMemberInfo>();
      }

      return this.BaseClassNodeInfo.PropertyMembers;
    }

    private IEnumerable<IMemberInfo> GetNotInheritedPropertyMembersOfTypeEntity()
    {
      var allProperties = new List<IMemberInfo>();
      allProperties.AddRange(GetEntityPropertiesFromBaseClass());
      allProperties.AddRange(GetEntityPropertiesFromInterfaces());

      return from property in this.PropertyMembersOfTypeEntity
             where !allProperties.Any(prop => prop.MemberName == property.MemberName && prop.MemberType == property.MemberType)
             select property;
    }

    private IEnumerable<IMemberInfo> GetEntityPropertiesFromInterfaces()
    {
      IList<IMemberInfo> propertyMembers = new List<IMemberInfo>();

      foreach (var item in this.Interfaces)
      {
        propertyMembers.Add(new ClassNodeInfoProperties(item).PropertyMembersOfTypeEntity);
      }

      return propertyMembers;
    }

    private IEnumerable<IMemberInfo> GetEntityPropertiesFromBaseClass()
    {
      if (this.BaseClassNodeInfo == null)
      {
        return Enumerable.Empty<IMemberInfo>();
      }

      return this.BaseClassNodeInfo.PropertyMembersOfTypeEntity;
    }

    /// <summary>
    /// Interfaces that the base node info already lists are dropped. Without an entity base, every
    /// interface is returned.
    /// </summary>
    private IEnumerable<Type> GetNotInheritedInterfaces()
    {
      if (this.BaseClassNodeInfo == null)
      {
        return this.Interfaces;
      }

      return from type in this.Interfaces
             where !this.BaseClassNodeInfo.Interfaces.Contains(type)
             select type;
    }
  }
}
