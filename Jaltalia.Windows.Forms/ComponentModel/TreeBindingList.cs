using System;
using DevExpress.XtraTreeList;
using static DevExpress.XtraTreeList.TreeList;
using Jaltalia.Reflection;

namespace Jaltalia.ComponentModel;

/// <summary>Данные привязки древовидного списка.</summary>
/// <typeparam name="T">Описывает элемент древовидного списка.</typeparam>
public class TreeBindingList<T> : SortableBindingList<T>, IVirtualTreeListData where T : ITreeNode
{
    /// <summary>Обрабатывает событие <see cref="TreeList.VirtualTreeGetChildNodes"/>.</summary>
    /// <param name="info">Описывает удаленный узел и его дочерние узлы.</param>
    protected virtual void VirtualTreeGetChildNodes(VirtualTreeGetChildNodesInfo info)
    {
        // A null info is rejected, since the tree list always supplies one.
        if (info == null)
            throw new ArgumentNullException(nameof(info));

        // Only nodes of type T supply children; for any other node the children are left as they
        // were.
        if (info.Node is T node)
            info.Children = node.Children;
    }

    /// <summary>Обрабатывает событие <see cref="TreeList.VirtualTreeGetCellValue"/>.</summary>
    /// <param name="info">Предоставляет данные событию <see cref="TreeList.VirtualTreeGetCellValue"/>.</param>
    protected virtual void VirtualTreeGetCellValue(VirtualTreeGetCellValueInfo info)
    {
        if (info == null)
            throw new ArgumentNullException(nameof(info));

        // Skips columns without a field name, such as unbound columns, to avoid a property lookup
        // with an empty name. Here the node itself is not checked for null.
        if (!((info.Column == null) || info.Column.FieldName.IsNullOrEmpty()))
            info.CellData = info.Node.GetPropertyValue<object>(info.Column.FieldName);
    }

    /// <summary>Обрабатывает событие <see cref="TreeList.VirtualTreeSetCellValue"/>.</summary>
    /// <param name="info">Предоставляет данные событию <see cref="TreeList.VirtualTreeSetCellValue"/>.</param>
    protected virtual void VirtualTreeSetCellValue(VirtualTreeSetCellValueInfo info)
    {
        if (info == null)
            throw new ArgumentNullException(nameof(info));

        // The setter additionally checks for a null node, leaving the value unassigned instead of
        // throwing.
        if (!((info.Node == null) || (info.Column == null) || info.Column.FieldName.IsNullOrEmpty()))
            info.Node.SetPropertyValue(info.Column.FieldName, info.NewCellData);
    }

    /// <inheritdoc cref="VirtualTreeGetChildNodes(VirtualTreeGetChildNodesInfo)"/>
    void IVirtualTreeListData.VirtualTreeGetChildNodes(VirtualTreeGetChildNodesInfo info) => VirtualTreeGetChildNodes(info);

    /// <inheritdoc cref="VirtualTreeGetCellValue(VirtualTreeGetCellValueInfo)"/>
    void IVirtualTreeListData.VirtualTreeGetCellValue(VirtualTreeGetCellValueInfo info) => VirtualTreeGetCellValue(info);

    /// <inheritdoc cref="VirtualTreeSetCellValue(VirtualTreeSetCellValueInfo)"/>
    void IVirtualTreeListData.VirtualTreeSetCellValue(VirtualTreeSetCellValueInfo info) => VirtualTreeSetCellValue(info);
}
