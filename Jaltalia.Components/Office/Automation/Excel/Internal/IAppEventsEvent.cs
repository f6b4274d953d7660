namespace Jaltalia.Office.Automation.Excel.Internal
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices;

    [GeneratedCode("Microsoft.Office.Interop.Excel", "15.0.0.0")]
    [ComEventInterface(typeof(IAppEvents), typeof(IAppEvents))]
    [ComVisible(false)]
    internal interface IAppEventsEvent
    {
        event EventHandler SheetBeforeDoubleClick;

        event EventHandler SheetBeforeRightClick;

        event EventHandler SheetActivate;

        event EventHandler SheetDeactivate;

        event EventHandler SheetCalculate;

        event EventHandler SheetChange;

        event EventHandler NewWorkbook;

        event EventHandler WindowActivate;

        event EventHandler WindowDeactivate;

        event EventHandler WindowResize;

        event EventHandler WorkbookOpen;

        event EventHandler WorkbookActivate;

        event EventHandler WorkbookDeactivate;

        event EventHandler WorkbookBeforeClose;

        event EventHandler WorkbookBeforeSave;

        event EventHandler WorkbookBeforePrint;

        event EventHandler WorkbookNewSheet;

        event EventHandler WorkbookAddinInstall;

        event EventHandler WorkbookAddinUninstall;

        event EventHandler AfterCalculate;

        event EventHandler SheetBeforeDelete;

        event EventHandler WorkbookModelChange;

        event EventHandler SheetPivotTableAfterValueChange;

        event EventHandler SheetLensGalleryRenderComplete;

        event EventHandler SheetPivotTableBeforeAllocateChanges;

        event EventHandler SheetPivotTableBeforeDiscardChanges;

        event EventHandler SheetPivotTableBeforeCommitChanges;

        event EventHandler SheetFollowHyperlink;

        event EventHandler SheetPivotTableUpdate;

        event EventHandler WorkbookPivotTableCloseConnection;

        event EventHandler WorkbookPivotTableOpenConnection;

        event EventHandler SheetSelectionChange;

        event EventHandler WorkbookSync;

        event EventHandler WorkbookBeforeXmlImport;

        event EventHandler WorkbookAfterXmlImport;

        event EventHandler WorkbookBeforeXmlExport;

        event EventHandler WorkbookAfterXmlExport;

        event EventHandler WorkbookRowsetComplete;

        event EventHandler ProtectedViewWindowActivate;

        event EventHandler ProtectedViewWindowBeforeClose;

        event EventHandler ProtectedViewWindowBeforeEdit;

        event EventHandler ProtectedViewWindowDeactivate;

        event EventHandler ProtectedViewWindowOpen;

        event EventHandler ProtectedViewWindowResize;

        event EventHandler WorkbookAfterSave;

        event EventHandler WorkbookNewChart;

        event EventHandler SheetTableUpdate;
    }
}
