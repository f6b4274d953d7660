namespace Jaltalia.Office.Automation.Excel.Internal
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Dieser Typ ist Bestandteil der COM-Typbibliothek.
    /// </summary>
    [Guid("00024413-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [GeneratedCode("Microsoft.Office.Interop.Excel", "15.0.0.0")]
    internal interface IAppEvents
    {
        [DispId(1559)]
        void SheetBeforeDoubleClick(object Sh, object Target, ref bool Cancel);

        [DispId(1560)]
        void SheetBeforeRightClick(object Sh, object Target, ref bool Cancel);

        [DispId(1561)]
        void SheetActivate(object Sh);

        [DispId(1562)]
        void SheetDeactivate(object Sh);

        [DispId(1563)]
        void SheetCalculate(object Sh);

        [DispId(1564)]
        void SheetChange(object Sh, object Target);

        [DispId(1565)]
        void NewWorkbook(object Wb);

        [DispId(1556)]
        void WindowActivate(object Wb, object Wn);

        [DispId(1557)]
        void WindowDeactivate(object Wb, object Wn);

        [DispId(1554)]
        void WindowResize(object Wb, object Wn);

        [DispId(1567)]
        void WorkbookOpen(object Wb);

        [DispId(1568)]
        void WorkbookActivate(object Wb);

        [DispId(1569)]
        void WorkbookDeactivate(object Wb);

        [DispId(1570)]
        void WorkbookBeforeClose(object Wb, ref bool Cancel);

        [DispId(1571)]
        void WorkbookBeforeSave(object Wb, bool SaveAsUI, ref bool Cancel);

        [DispId(1572)]
        void WorkbookBeforePrint(object Wb, ref bool Cancel);

        [DispId(1573)]
        void WorkbookNewSheet(object Wb, object Sh);

        [DispId(1574)]
        void WorkbookAddinInstall(object Wb);

        [DispId(1575)]
        void WorkbookAddinUninstall(object Wb);

        [DispId(2612)]
        void AfterCalculate();

        [DispId(3079)]
        void SheetBeforeDelete(object Sh);

        [DispId(3080)]
        void WorkbookModelChange(object Wb, object Changes);

        [DispId(2895)]
        void SheetPivotTableAfterValueChange(object Sh, object TargetPivotTable, object TargetRange);

        [DispId(3075)]
        void SheetLensGalleryRenderComplete(object Sh);

        [DispId(2896)]
        void SheetPivotTableBeforeAllocateChanges(object Sh,
            object TargetPivotTable, int ValueChangeStart, int ValueChangeEnd, ref bool Cancel);

        [DispId(2898)]
        void SheetPivotTableBeforeDiscardChanges(object Sh,
            object TargetPivotTable, int ValueChangeStart, int ValueChangeEnd);

        [DispId(2897)]
        void SheetPivotTableBeforeCommitChanges(object Sh,
            object TargetPivotTable, int ValueChangeStart, int ValueChangeEnd, ref bool Cancel);

        [DispId(2157)]
        void SheetPivotTableUpdate(object Sh,
            object Target);

        [DispId(2160)]
        void WorkbookPivotTableCloseConnection(object Wb,
            object Target);

        [DispId(2161)]
        void WorkbookPivotTableOpenConnection(object Wb,
            object Target);

        [DispId(1558)]
        void SheetSelectionChange(object Sh, object Target);

        [DispId(1854)]
        void SheetFollowHyperlink(object Sh,
             object Target);

        [DispId(2289)]
        void WorkbookSync(object Wb, object SyncEventType);

        [DispId(2290)]
        void WorkbookBeforeXmlImport(object Wb, object Map, string Url,
            bool IsRefresh, ref bool Cancel);

        [DispId(2291)]
        void WorkbookAfterXmlImport(object Wb, object Map, bool IsRefresh,
            object Result);

        [DispId(2292)]
        void WorkbookBeforeXmlExport(object Wb, object Map, string Url,
             ref bool Cancel);

        [DispId(2293)]
        void WorkbookAfterXmlExport(object Wb, object Map, string Url,
             object Result);

        [DispId(2611)]
        void WorkbookRowsetComplete(object Wb,  string Description,  string Sheet,
            bool Success);

        [DispId(2909)]
        void ProtectedViewWindowActivate(object Pvw);

        [DispId(2906)]
        void ProtectedViewWindowBeforeClose(object Pvw,
             object Reason, ref bool Cancel);

        [DispId(2905)]
        void ProtectedViewWindowBeforeEdit(object Pvw, ref bool Cancel);

        [DispId(2910)]
        void ProtectedViewWindowDeactivate(object Pvw);

        [DispId(2903)]
        void ProtectedViewWindowOpen(object Pvw);

        [DispId(2908)]
        void ProtectedViewWindowResize(object Pvw);

        [DispId(2911)]
        void WorkbookAfterSave(object Wb, bool Success);

        [DispId(2912)]
        void WorkbookNewChart(object Wb, object Ch);

        [DispId(3076)]
        void SheetTableUpdate(object Sh,
            object Target);
    }
}
