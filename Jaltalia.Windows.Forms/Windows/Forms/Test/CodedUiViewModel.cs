/*
 * Exposes UI-automation and test-support operations as remote commands that an external caller
 * invokes by method name. InitializeComponent creates one SyncInvokerCommand per operation, gives
 * each a MethodName, registers it on commandProvider and subscribes a handler to its RemoteExecute
 * event. When a call arrives, the handler reads the arguments by position from
 * RemoteExecuteEventArgs and forwards them to a static CodedUiHelper member. Queries set e.Result.
 * Grid content, query data and mails are exchanged as StringConvert strings. Each Async command
 * shares its synchronous twin's handler and differs only in not setting ReturnsResult.
 */
using Jaltalia.Windows.Forms.Commands;

namespace Jaltalia.Windows.Forms.Test;

/// <summary>
/// Kept out of the toolbox; it is created in code rather than dropped onto a designer surface.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public sealed class CodedUiViewModel : ViewModelBase
{
    /// <summary>
    /// This container owns the binding source and the command provider, and is released in Dispose.
    /// </summary>
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Created with the components container. At runtime the constructor points its DataSource at
    /// this instance; at design time it keeps the CodedUiViewModel type.
    /// </summary>
    private ViewModelBindingSource viewModelBindingSource;
    /// <summary>
    /// Holds every command below, and its ViewModel is set to this instance. Its registration list
    /// and MethodName values define which remote calls this view model answers.
    /// </summary>
    private Commands.CommandProvider commandProvider;
    /// <summary>
    /// Each SyncInvokerCommand field is created in InitializeComponent and is not itself added to
    /// components. A new remote operation needs all of these: a field, creation, BeginInit/EndInit,
    /// registration on commandProvider, a MethodName and a RemoteExecute subscription.
    /// </summary>
    private Commands.SyncInvokerCommand setValueOfDataGridCellCommand;
    private Commands.SyncInvokerCommand getValueOfDataGridCellCommand;
    private Commands.SyncInvokerCommand executeCommandCommand;
    private Commands.SyncInvokerCommand getControlValueCommand;
    private Commands.SyncInvokerCommand setControlValueCommand;
    private Commands.SyncInvokerCommand selectDataGridRowCommand;
    private Commands.SyncInvokerCommand clickButtonCommand;
    private Commands.SyncInvokerCommand isButtonEnabledCommand;
    private Commands.SyncInvokerCommand confirmDialogCommand;
    private Commands.SyncInvokerCommand setActiveTabPageCommand;
    private Commands.SyncInvokerCommand doubleClickDataGridRowCommand;
    private Commands.SyncInvokerCommand doubleClickDataGridRowAsyncCommand;
    private Commands.SyncInvokerCommand clickButtonAsyncCommand;
    private Commands.SyncInvokerCommand isCommandEnabledCommand;
    private Commands.SyncInvokerCommand executeCommandAsyncCommand;
    private Commands.SyncInvokerCommand isFormDisplayedCommand;
    private Commands.SyncInvokerCommand getDialogMessageCommand;
    private Commands.SyncInvokerCommand executeMethodCommand;
    private Commands.SyncInvokerCommand executeMethodAsyncCommand;
    private Commands.SyncInvokerCommand setControlValueAsyncCommand;
    private Commands.SyncInvokerCommand tryCloseFormCommand;
    private Commands.SyncInvokerCommand tryCloseFormAsyncCommand;
    private Commands.SyncInvokerCommand queryDataCommand;
    private Commands.SyncInvokerCommand queryScalarCommand;
    private Commands.SyncInvokerCommand executeNonQueryCommand;
    private Commands.SyncInvokerCommand getDataGridContentCommand;
    private Commands.SyncInvokerCommand isDialogVisibleCommand;
    private Commands.SyncInvokerCommand isTabPageEnabledCommand;
    private Commands.SyncInvokerCommand getActiveTabPageNameCommand;
    private Commands.SyncInvokerCommand executeRequestCommand;
    private Commands.SyncInvokerCommand printToPdfCommand;
    private Commands.SyncInvokerCommand tagFormCommand;
    private Commands.SyncInvokerCommand hasDataGridContentCommand;
    private Commands.SyncInvokerCommand getLatestAlertTitleCommand;
    private Commands.SyncInvokerCommand getLatestAlertTextCommand;
    private Commands.SyncInvokerCommand getActiveControlNameCommand;
    private Commands.SyncInvokerCommand selectNextControlCommand;
    private Commands.SyncInvokerCommand checkTreeNodeCommand;
    private Commands.SyncInvokerCommand isTreeNodeCheckedCommand;
    private Commands.SyncInvokerCommand getMailsCommand;
    private Commands.SyncInvokerCommand clearMailsCommand;
    private Commands.SyncInvokerCommand isControlVisibleCommand;
    private Commands.SyncInvokerCommand isControlReadOnlyCommand;
    private Commands.SyncInvokerCommand getControlErrorCommand;
    private Commands.SyncInvokerCommand registerModalCallbackCommand;
    private Commands.SyncInvokerCommand isControlEnabledCommand;
    private Commands.SyncInvokerCommand tryConfirmDialogCommand;
    private Commands.SyncInvokerCommand clickNavBarItemCommand;
    private Commands.SyncInvokerCommand clickNavBarItemAsyncCommand;
    private Commands.SyncInvokerCommand setDataGridContentCommand;

    /// <summary>
    /// Passes null, so no container owns this instance; the caller is then responsible for
    /// disposing it.
    /// </summary>
    public CodedUiViewModel() : this(null)
    {
    }

    /// <summary>
    /// When a container is given, it is added before InitializeComponent runs, so the container
    /// already holds this instance while its own components are being built.
    /// </summary>
    public CodedUiViewModel(System.ComponentModel.IContainer? container)
    {
        // Adding to the container makes its owner dispose this view model along with the
        // container.
        container?.Add(this);
        // This must run before the DataSource assignment below, which needs viewModelBindingSource
        // to exist.
        this.InitializeComponent();

        // At design time the binding source keeps the type set in InitializeComponent so the
        // designer can list members. Only at runtime is it bound to this live instance.
        if (Jaltalia.Diagnostics.EnvironmentHelper.IsRuntimeMode)
        {
            this.viewModelBindingSource.DataSource = this;
        }
    }

    private void getValueOfDataGridCellCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Reads five arguments in the order string, string, int, string, bool. A caller that sends
        // the int at any index other than 2 no longer lines up with Get<int>(2).
        e.Result = CodedUiHelper.GetValueOfDataGridCell(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<int>(2), e.Get<string>(3)!, e.Get<bool>(4));
    }

    private void setValueOfDataGridCellCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Takes seven arguments. Index 5 is the new cell value and may be null because it is read
        // with GetNullable. The bool at 6 is extra compared with the getter's five-argument
        // layout.
        CodedUiHelper.SetValueOfDataGridCell(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<int>(2), e.Get<string>(3)!, e.Get<bool>(4), e.GetNullable<object>(5), e.Get<bool>(6));
    }

    private void selectDataGridRowCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Two strings, then the row index at 2, then two flags at 3 and 4. Swapping the flags
        // changes behaviour without any type error.
        CodedUiHelper.SelectDataGridRow(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<int>(2), e.Get<bool>(3), e.Get<bool>(4));
    }

    /// <summary>
    /// Also handles doubleClickDataGridRowAsyncCommand through the same event handler.
    /// </summary>
    private void doubleClickDataGridRowCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The layout matches SelectDataGridRow except that it has one flag instead of two, so
        // index 4 is not read.
        CodedUiHelper.DoubleClickDataGridRow(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<int>(2), e.Get<bool>(3));
    }

    private void hasDataGridContentCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Takes only the two leading strings. The outcome is returned as the result.
        e.Result = CodedUiHelper.HasDataGridContent(e.Get<string>(0)!, e.Get<string>(1)!);
    }

    /// <summary>
    /// The grid content is turned into a string with StringConvert so it can cross the remote
    /// boundary. The caller must parse it back with the matching StringConvert.ToValue.
    /// </summary>
    private void getDataGridContentCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        e.Result = Jaltalia.Serialization.StringConvert.ToString(CodedUiHelper.GetDataGridContent(e.Get<string>(0)!, e.Get<string>(1)!));
    }

    /// <summary>
    /// This mirrors getDataGridContent. The third argument is a StringConvert string that must
    /// deserialize to a CodedUiTable.
    /// </summary>
    private void setDataGridContentCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The string at index 2 is read without the null-forgiving operator and goes straight into
        // StringConvert.ToValue. Its content must be a serialized CodedUiTable, such as one
        // produced by the getter.
        CodedUiHelper.SetDataGridContent(e.Get<string>(0)!, e.Get<string>(1)!, Jaltalia.Serialization.StringConvert.ToValue<Jaltalia.Test.CodedUiTable>(e.Get<string>(2)));
    }

    /// <summary>
    /// Shared by executeCommandCommand and executeCommandAsyncCommand. The async command does not
    /// set ReturnsResult, and this handler never sets e.Result, so both variants run the same code.
    /// </summary>
    private void executeCommandCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        CodedUiHelper.ExecuteCommand(e.Get<string>(0)!, e.Get<string>(1)!, e.GetNullable<string>(2), e.Get<bool>(3));
    }

    private void isCommandEnabledCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The third string is optional and read with GetNullable, matching ExecuteCommand's index
        // 2. There is no bool at index 3 here.
        e.Result = CodedUiHelper.IsCommandEnabled(e.Get<string>(0)!, e.Get<string>(1)!, e.GetNullable<string>(2));
    }

    /// <summary>
    /// Also handles executeMethodAsyncCommand. The method name and the argument array may be null;
    /// the first two strings are read with a null-forgiving cast.
    /// </summary>
    private void executeMethodCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        e.Result = CodedUiHelper.ExecuteMethod(e.Get<string>(0)!, e.Get<string>(1)!, e.GetNullable<string>(2), e.GetNullable<object?[]>(3));
    }

    private void getControlValueCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // All three strings are required here, unlike the command variant, where index 2 is
        // optional.
        e.Result = CodedUiHelper.GetControlValue(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<string>(2)!);
    }

    /// <summary>
    /// Also wired to setControlValueAsyncCommand, which differs only in not setting ReturnsResult.
    /// The options flag arrives as an int and is cast to SetControlValueOptions, so the caller must
    /// send the enum's numeric value.
    /// </summary>
    private void setControlValueCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        CodedUiHelper.SetControlValue(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<string>(2)!, e.GetNullable<object>(3), (Jaltalia.Test.SetControlValueOptions)e.Get<int>(4), e.GetNullable<int?>(5));
    }

    /// <summary>
    /// Also handles clickButtonAsyncCommand. Argument positions must match the order the remote
    /// caller sends them in, because e.Get reads by index and not by name.
    /// </summary>
    private void clickButtonCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        CodedUiHelper.ClickButton(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<bool>(2));
    }

    /// <summary>
    /// Also handles clickNavBarItemAsyncCommand. The three strings are read by position (0, 1, 2),
    /// so adding an argument means appending it and not inserting it.
    /// </summary>
    private void clickNavBarItemCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Differs from ClickButton only by the extra string at index 2, which moves the bool from
        // index 2 to index 3.
        CodedUiHelper.ClickNavBarItem(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<string>(2)!, e.Get<bool>(3));
    }

    private void isButtonEnabledCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Reads the same layout as ClickButton: two strings and a bool at index 2.
        e.Result = CodedUiHelper.IsButtonEnabled(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<bool>(2));
    }

    private void setActiveTabPageCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Reads three strings and a bool at index 3, the same layout as IsTabPageEnabled below.
        CodedUiHelper.SetActiveTabPage(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<string>(2)!, e.Get<bool>(3));
    }

    private void isTabPageEnabledCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        e.Result = CodedUiHelper.IsTabPageEnabled(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<string>(2)!, e.Get<bool>(3));
    }

    /// <summary>
    /// The handler name differs from the command field. It is wired to getActiveTabPageNameCommand
    /// in InitializeComponent.
    /// </summary>
    private void getCurrentTabPageNameCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        e.Result = CodedUiHelper.GetActiveTabPageName(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<bool>(2));
    }

    private void isDialogVisibleCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // No arguments are read, so anything the caller sends is ignored.
        e.Result = CodedUiHelper.IsDialogVisible();
    }

    private void confirmDialogCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The dialog result is sent as the numeric value of JaltaliaDialogResult. A value outside
        // the enum still casts without error.
        CodedUiHelper.ConfirmDialog((Jaltalia.Message.JaltaliaDialogResult)e.Get<int>(0));
    }

    private void tryConfirmDialogCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The result tells the caller whether the confirmation took place, unlike ConfirmDialog,
        // which returns nothing.
        e.Result = CodedUiHelper.TryConfirmDialog(e.Get<string>(0)!, (Jaltalia.Message.JaltaliaDialogResult)e.Get<int>(1));
    }

    private void getDialogMessageCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Like IsDialogVisible, it reads no arguments. It returns the helper's message as the
        // result.
        e.Result = CodedUiHelper.GetDialogMessage();
    }

    private void isFormDisplayedCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Takes one string, which is the only argument read.
        e.Result = CodedUiHelper.IsFormDisplayed(e.Get<string>(0)!);
    }

    /// <summary>
    /// Also handles tryCloseFormAsyncCommand. Any result is discarded, so the caller only learns of
    /// failure through an exception.
    /// </summary>
    private void tryCloseFormCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        CodedUiHelper.TryCloseForm(e.Get<string>(0)!);
    }

    /// <summary>
    /// The query result is flattened to a string with StringConvert. The scalar and non-query
    /// handlers below return their values directly.
    /// </summary>
    private void queryDataCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        e.Result = Jaltalia.Serialization.StringConvert.ToString(CodedUiHelper.QueryData(e.Get<string>(0)!, e.Get<string>(1)!, e.GetNullable<object?[]>(2)));
    }

    private void queryScalarCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Reads the same argument layout as QueryData: two strings, then an optional object array
        // at index 2, which may be null.
        e.Result = CodedUiHelper.QueryScalar(e.Get<string>(0)!, e.Get<string>(1)!, e.GetNullable<object?[]>(2));
    }

    private void executeNonQueryCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Reads the same three-argument layout as QueryData and QueryScalar. The helper's return
        // value becomes the result.
        e.Result = CodedUiHelper.ExecuteNonQuery(e.Get<string>(0)!, e.Get<string>(1)!, e.GetNullable<object?[]>(2));
    }

    private void executeRequestCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The entry type arrives as an int and is cast without a range check. The second string is
        // read without the null-forgiving operator.
        e.Result = CodedUiHelper.ExecuteRequest(e.Get<string>(0)!, e.Get<string>(1), (Jaltalia.Messaging.Internal.RequestCallingType)e.Get<int>(2));
    }

    private void printToPdfCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Index 0 is read with the null-forgiving operator, indexes 1 and 2 are read with plain
        // Get and no operator, and index 3 uses GetNullable. The trailing bool is at index 4.
        CodedUiHelper.PrintToPdf(e.Get<string>(0)!, e.Get<string>(1), e.Get<string>(2), e.GetNullable<string>(3), e.Get<bool>(4));
    }

    private void tagFormCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Takes two strings and sets no result.
        CodedUiHelper.TagForm(e.Get<string>(0)!, e.Get<string>(1)!);
    }

    /// <summary>
    /// These are read from static state on CodedUiHelper and carry no arguments.
    /// </summary>
    private void getLatestAlertTitleCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        e.Result = CodedUiHelper.LatestAlertTitle;
    }

    private void getLatestAlertTextCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Reads a static member of CodedUiHelper, just like the title handler, so both return
        // whatever the helper last stored.
        e.Result = CodedUiHelper.LatestAlertText;
    }

    private void getActiveControlNameCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Takes one string and returns the helper's answer as the result.
        e.Result = CodedUiHelper.GetActiveControlName(e.Get<string>(0)!);
    }

    private void selectNextControlCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The five flags are passed to SelectNextControl in the order they are received. Swapping
        // indices silently changes the navigation behaviour.
        CodedUiHelper.SelectNextControl(e.Get<string>(0)!, e.Get<bool>(1), e.Get<bool>(2), e.Get<bool>(3), e.Get<bool>(4), e.Get<bool>(5));
    }

    private void checkTreeNodeCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Only index 3 is optional. Its command is configured without ReturnsResult, like the
        // Async variants, although its name has no Async suffix.
        CodedUiHelper.CheckTreeNode(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<string>(2)!, e.GetNullable<string>(3), e.Get<bool>(4));
    }

    private void isTreeNodeCheckedCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Reads the same four strings as CheckTreeNode without its bool. Index 3 is read with Get
        // rather than GetNullable here.
        e.Result = CodedUiHelper.IsTreeNodeChecked(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<string>(2)!, e.Get<string>(3));
    }

    private void getMailsCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The whole mail collection is serialized on every call. Use ClearMails between tests to
        // keep later reads limited to new mails.
        e.Result = Jaltalia.Serialization.StringConvert.ToString(CodedUiHelper.MailClient.Mails);
    }

    private void clearMailsCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // This empties the shared collection in place, so any later GetMails call sees only mails
        // captured after this point.
        CodedUiHelper.MailClient.Mails.Clear();
    }

    private void isControlVisibleCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The second string is read without the null-forgiving operator, the same as in the
        // read-only and enabled checks below.
        e.Result = CodedUiHelper.IsControlVisible(e.Get<string>(0)!, e.Get<string>(1));
    }

    private void isControlReadOnlyCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Uses the same two-string layout as IsControlVisible.
        e.Result = CodedUiHelper.IsControlReadOnly(e.Get<string>(0)!, e.Get<string>(1));
    }

    private void isControlEnabledCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Uses the same two-string layout as IsControlVisible.
        e.Result = CodedUiHelper.IsControlEnabled(e.Get<string>(0)!, e.Get<string>(1));
    }

    private void getControlErrorCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // Unlike the visibility, read-only and enabled checks, this reads a bool at index 2, and
        // both strings carry the null-forgiving operator.
        e.Result = CodedUiHelper.GetControlError(e.Get<string>(0)!, e.Get<string>(1)!, e.Get<bool>(2));
    }

    private void registerModalCallbackCommand_RemoteExecute(object? sender, RemoteExecuteEventArgs e)
    {
        // The callback argument is dynamic, so member lookups on it are bound at runtime and fail
        // only when they are invoked.
        CodedUiHelper.RegisterModalCallback(e.Get<dynamic>(0));
    }

    /// <summary>
    /// Disposing components also disposes the binding source and command provider created in
    /// InitializeComponent with that container.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Runs only on explicit disposal. During finalization (disposing false), other managed
        // objects may already be finalized, so components is left alone.
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }

        // The base class is always given a chance to release its own resources, even when
        // components is null.
        base.Dispose(disposing);
    }

    #region Designer generated code

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new(typeof(CodedUiViewModel));
        this.viewModelBindingSource = new ViewModelBindingSource(this.components);
        this.commandProvider = new Commands.CommandProvider(this.components);
        this.getValueOfDataGridCellCommand = new Commands.SyncInvokerCommand();
        this.setValueOfDataGridCellCommand = new Commands.SyncInvokerCommand();
        this.executeCommandCommand = new Commands.SyncInvokerCommand();
        this.executeCommandAsyncCommand = new Commands.SyncInvokerCommand();
        this.isCommandEnabledCommand = new Commands.SyncInvokerCommand();
        this.getControlValueCommand = new Commands.SyncInvokerCommand();
        this.setControlValueCommand = new Commands.SyncInvokerCommand();
        this.setControlValueAsyncCommand = new Commands.SyncInvokerCommand();
        this.selectDataGridRowCommand = new Commands.SyncInvokerCommand();
        this.clickButtonCommand = new Commands.SyncInvokerCommand();
        this.clickButtonAsyncCommand = new Commands.SyncInvokerCommand();
        this.clickNavBarItemCommand = new Commands.SyncInvokerCommand();
        this.clickNavBarItemAsyncCommand = new Commands.SyncInvokerCommand();
        this.isButtonEnabledCommand = new Commands.SyncInvokerCommand();
        this.confirmDialogCommand = new Commands.SyncInvokerCommand();
        this.tryConfirmDialogCommand = new Commands.SyncInvokerCommand();
        this.getDialogMessageCommand = new Commands.SyncInvokerCommand();
        this.setActiveTabPageCommand = new Commands.SyncInvokerCommand();
        this.isTabPageEnabledCommand = new Commands.SyncInvokerCommand();
        this.getActiveTabPageNameCommand = new Commands.SyncInvokerCommand();
        this.doubleClickDataGridRowCommand = new Commands.SyncInvokerCommand();
        this.doubleClickDataGridRowAsyncCommand = new Commands.SyncInvokerCommand();
        this.hasDataGridContentCommand = new Commands.SyncInvokerCommand();
        this.getDataGridContentCommand = new Commands.SyncInvokerCommand();
        this.isFormDisplayedCommand = new Commands.SyncInvokerCommand();
        this.executeMethodCommand = new Commands.SyncInvokerCommand();
        this.executeMethodAsyncCommand = new Commands.SyncInvokerCommand();
        this.tryCloseFormCommand = new Commands.SyncInvokerCommand();
        this.tryCloseFormAsyncCommand = new Commands.SyncInvokerCommand();
        this.queryDataCommand = new Commands.SyncInvokerCommand();
        this.queryScalarCommand = new Commands.SyncInvokerCommand();
        this.executeNonQueryCommand = new Commands.SyncInvokerCommand();
        this.isDialogVisibleCommand = new Commands.SyncInvokerCommand();
        this.executeRequestCommand = new Commands.SyncInvokerCommand();
        this.printToPdfCommand = new Commands.SyncInvokerCommand();
        this.tagFormCommand = new Commands.SyncInvokerCommand();
        this.getLatestAlertTitleCommand = new Commands.SyncInvokerCommand();
        this.getLatestAlertTextCommand = new Commands.SyncInvokerCommand();
        this.getActiveControlNameCommand = new Commands.SyncInvokerCommand();
        this.selectNextControlCommand = new Commands.SyncInvokerCommand();
        this.checkTreeNodeCommand = new Commands.SyncInvokerCommand();
        this.isTreeNodeCheckedCommand = new Commands.SyncInvokerCommand();
        this.getMailsCommand = new Commands.SyncInvokerCommand();
        this.clearMailsCommand = new Commands.SyncInvokerCommand();
        this.isControlVisibleCommand = new Commands.SyncInvokerCommand();
        this.isControlReadOnlyCommand = new Commands.SyncInvokerCommand();
        this.isControlEnabledCommand = new Commands.SyncInvokerCommand();
        this.getControlErrorCommand = new Commands.SyncInvokerCommand();
        this.registerModalCallbackCommand = new Commands.SyncInvokerCommand();
        this.setDataGridContentCommand = new Commands.SyncInvokerCommand();
        ((System.ComponentModel.ISupportInitialize)(this.mainBindingSource)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.viewModelBindingSource)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.commandProvider)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getValueOfDataGridCellCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.setValueOfDataGridCellCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeCommandCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeCommandAsyncCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.isCommandEnabledCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getControlValueCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.setControlValueCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.setControlValueAsyncCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.selectDataGridRowCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.clickButtonCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.clickButtonAsyncCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.clickNavBarItemCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.clickNavBarItemAsyncCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.isButtonEnabledCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.confirmDialogCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.tryConfirmDialogCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getDialogMessageCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.setActiveTabPageCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.isTabPageEnabledCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getActiveTabPageNameCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.doubleClickDataGridRowCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.doubleClickDataGridRowAsyncCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.hasDataGridContentCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getDataGridContentCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.isFormDisplayedCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeMethodCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeMethodAsyncCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.tryCloseFormCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.tryCloseFormAsyncCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.queryDataCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.queryScalarCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeNonQueryCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.isDialogVisibleCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeRequestCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.printToPdfCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.tagFormCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getLatestAlertTitleCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getLatestAlertTextCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getActiveControlNameCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.selectNextControlCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.checkTreeNodeCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.isTreeNodeCheckedCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getMailsCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.clearMailsCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.isControlVisibleCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.isControlReadOnlyCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.isControlEnabledCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.getControlErrorCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.registerModalCallbackCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.setDataGridContentCommand)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
        // 
        // viewModelBindingSource
        // 
        this.viewModelBindingSource.DataSource = typeof(CodedUiViewModel);
        this.viewModelBindingSource.ViewModel = this;
        // 
        // commandProvider
        // 
        this.commandProvider.Commands.Add(this.getValueOfDataGridCellCommand);
        this.commandProvider.Commands.Add(this.setValueOfDataGridCellCommand);
        this.commandProvider.Commands.Add(this.executeCommandCommand);
        this.commandProvider.Commands.Add(this.executeCommandAsyncCommand);
        this.commandProvider.Commands.Add(this.isCommandEnabledCommand);
        this.commandProvider.Commands.Add(this.getControlValueCommand);
        this.commandProvider.Commands.Add(this.setControlValueCommand);
        this.commandProvider.Commands.Add(this.setControlValueAsyncCommand);
        this.commandProvider.Commands.Add(this.selectDataGridRowCommand);
        this.commandProvider.Commands.Add(this.clickButtonCommand);
        this.commandProvider.Commands.Add(this.clickButtonAsyncCommand);
        this.commandProvider.Commands.Add(this.clickNavBarItemCommand);
        this.commandProvider.Commands.Add(this.clickNavBarItemAsyncCommand);
        this.commandProvider.Commands.Add(this.isButtonEnabledCommand);
        this.commandProvider.Commands.Add(this.confirmDialogCommand);
        this.commandProvider.Commands.Add(this.tryConfirmDialogCommand);
        this.commandProvider.Commands.Add(this.getDialogMessageCommand);
        this.commandProvider.Commands.Add(this.setActiveTabPageCommand);
        this.commandProvider.Commands.Add(this.isTabPageEnabledCommand);
        this.commandProvider.Commands.Add(this.getActiveTabPageNameCommand);
        this.commandProvider.Commands.Add(this.doubleClickDataGridRowCommand);
        this.commandProvider.Commands.Add(this.doubleClickDataGridRowAsyncCommand);
        this.commandProvider.Commands.Add(this.hasDataGridContentCommand);
        this.commandProvider.Commands.Add(this.getDataGridContentCommand);
        this.commandProvider.Commands.Add(this.isFormDisplayedCommand);
        this.commandProvider.Commands.Add(this.executeMethodCommand);
        this.commandProvider.Commands.Add(this.executeMethodAsyncCommand);
        this.commandProvider.Commands.Add(this.tryCloseFormCommand);
        this.commandProvider.Commands.Add(this.tryCloseFormAsyncCommand);
        this.commandProvider.Commands.Add(this.queryDataCommand);
        this.commandProvider.Commands.Add(this.queryScalarCommand);
        this.commandProvider.Commands.Add(this.executeNonQueryCommand);
        this.commandProvider.Commands.Add(this.isDialogVisibleCommand);
        this.commandProvider.Commands.Add(this.executeRequestCommand);
        this.commandProvider.Commands.Add(this.printToPdfCommand);
        this.commandProvider.Commands.Add(this.tagFormCommand);
        this.commandProvider.Commands.Add(this.getLatestAlertTitleCommand);
        this.commandProvider.Commands.Add(this.getLatestAlertTextCommand);
        this.commandProvider.Commands.Add(this.getActiveControlNameCommand);
        this.commandProvider.Commands.Add(this.selectNextControlCommand);
        this.commandProvider.Commands.Add(this.checkTreeNodeCommand);
        this.commandProvider.Commands.Add(this.isTreeNodeCheckedCommand);
        this.commandProvider.Commands.Add(this.getMailsCommand);
        this.commandProvider.Commands.Add(this.clearMailsCommand);
        this.commandProvider.Commands.Add(this.isControlVisibleCommand);
        this.commandProvider.Commands.Add(this.isControlReadOnlyCommand);
        this.commandProvider.Commands.Add(this.isControlEnabledCommand);
        this.commandProvider.Commands.Add(this.getControlErrorCommand);
        this.commandProvider.Commands.Add(this.registerModalCallbackCommand);
        this.commandProvider.Commands.Add(this.setDataGridContentCommand);
        this.commandProvider.ViewModel = this;
        // 
        // getValueOfDataGridCellCommand
        // 
        this.getValueOfDataGridCellCommand.MethodName = "GetValueOfDataGridCell";
        this.getValueOfDataGridCellCommand.ReturnsResult = true;
        resources.ApplyResources(this.getValueOfDataGridCellCommand, "getValueOfDataGridCellCommand");
        this.getValueOfDataGridCellCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getValueOfDataGridCellCommand_RemoteExecute);
        // 
        // setValueOfDataGridCellCommand
        // 
        this.setValueOfDataGridCellCommand.MethodName = "SetValueOfDataGridCell";
        this.setValueOfDataGridCellCommand.ReturnsResult = true;
        resources.ApplyResources(this.setValueOfDataGridCellCommand, "setValueOfDataGridCellCommand");
        this.setValueOfDataGridCellCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.setValueOfDataGridCellCommand_RemoteExecute);
        // 
        // executeCommandCommand
        // 
        this.executeCommandCommand.MethodName = "ExecuteCommand";
        this.executeCommandCommand.ReturnsResult = true;
        resources.ApplyResources(this.executeCommandCommand, "executeCommandCommand");
        this.executeCommandCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.executeCommandCommand_RemoteExecute);
        // 
        // executeCommandAsyncCommand
        // 
        this.executeCommandAsyncCommand.MethodName = "ExecuteCommandAsync";
        resources.ApplyResources(this.executeCommandAsyncCommand, "executeCommandAsyncCommand");
        this.executeCommandAsyncCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.executeCommandCommand_RemoteExecute);
        // 
        // isCommandEnabledCommand
        // 
        this.isCommandEnabledCommand.MethodName = "IsCommandEnabled";
        this.isCommandEnabledCommand.ReturnsResult = true;
        resources.ApplyResources(this.isCommandEnabledCommand, "isCommandEnabledCommand");
        this.isCommandEnabledCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.isCommandEnabledCommand_RemoteExecute);
        // 
        // getControlValueCommand
        // 
        this.getControlValueCommand.MethodName = "GetControlValue";
        this.getControlValueCommand.ReturnsResult = true;
        resources.ApplyResources(this.getControlValueCommand, "getControlValueCommand");
        this.getControlValueCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getControlValueCommand_RemoteExecute);
        // 
        // setControlValueCommand
        // 
        this.setControlValueCommand.MethodName = "SetControlValue";
        this.setControlValueCommand.ReturnsResult = true;
        resources.ApplyResources(this.setControlValueCommand, "setControlValueCommand");
        this.setControlValueCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.setControlValueCommand_RemoteExecute);
        // 
        // setControlValueAsyncCommand
        // 
        this.setControlValueAsyncCommand.MethodName = "SetControlValueAsync";
        resources.ApplyResources(this.setControlValueAsyncCommand, "setControlValueAsyncCommand");
        this.setControlValueAsyncCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.setControlValueCommand_RemoteExecute);
        // 
        // selectDataGridRowCommand
        // 
        this.selectDataGridRowCommand.MethodName = "SelectDataGridRow";
        this.selectDataGridRowCommand.ReturnsResult = true;
        resources.ApplyResources(this.selectDataGridRowCommand, "selectDataGridRowCommand");
        this.selectDataGridRowCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.selectDataGridRowCommand_RemoteExecute);
        // 
        // clickButtonCommand
        // 
        this.clickButtonCommand.MethodName = "ClickButton";
        this.clickButtonCommand.ReturnsResult = true;
        resources.ApplyResources(this.clickButtonCommand, "clickButtonCommand");
        this.clickButtonCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.clickButtonCommand_RemoteExecute);
        // 
        // clickButtonAsyncCommand
        // 
        this.clickButtonAsyncCommand.MethodName = "ClickButtonAsync";
        resources.ApplyResources(this.clickButtonAsyncCommand, "clickButtonAsyncCommand");
        this.clickButtonAsyncCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.clickButtonCommand_RemoteExecute);
        // 
        // clickNavBarItemCommand
        // 
        this.clickNavBarItemCommand.MethodName = "ClickNavBarItem";
        this.clickNavBarItemCommand.ReturnsResult = true;
        resources.ApplyResources(this.clickNavBarItemCommand, "clickNavBarItemCommand");
        this.clickNavBarItemCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.clickNavBarItemCommand_RemoteExecute);
        // 
        // clickNavBarItemAsyncCommand
        // 
        this.clickNavBarItemAsyncCommand.MethodName = "ClickNavBarItemAsync";
        resources.ApplyResources(this.clickNavBarItemAsyncCommand, "clickNavBarItemAsyncCommand");
        this.clickNavBarItemAsyncCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.clickNavBarItemCommand_RemoteExecute);
        // 
        // isButtonEnabledCommand
        // 
        this.isButtonEnabledCommand.MethodName = "IsButtonEnabled";
        this.isButtonEnabledCommand.ReturnsResult = true;
        resources.ApplyResources(this.isButtonEnabledCommand, "isButtonEnabledCommand");
        this.isButtonEnabledCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.isButtonEnabledCommand_RemoteExecute);
        // 
        // confirmDialogCommand
        // 
        this.confirmDialogCommand.MethodName = "ConfirmDialog";
        this.confirmDialogCommand.ReturnsResult = true;
        resources.ApplyResources(this.confirmDialogCommand, "confirmDialogCommand");
        this.confirmDialogCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.confirmDialogCommand_RemoteExecute);
        // 
        // tryConfirmDialogCommand
        // 
        this.tryConfirmDialogCommand.MethodName = "TryConfirmDialog";
        this.tryConfirmDialogCommand.ReturnsResult = true;
        resources.ApplyResources(this.tryConfirmDialogCommand, "tryConfirmDialogCommand");
        this.tryConfirmDialogCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.tryConfirmDialogCommand_RemoteExecute);
        // 
        // getDialogMessageCommand
        // 
        this.getDialogMessageCommand.MethodName = "GetDialogMessage";
        this.getDialogMessageCommand.ReturnsResult = true;
        resources.ApplyResources(this.getDialogMessageCommand, "getDialogMessageCommand");
        this.getDialogMessageCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getDialogMessageCommand_RemoteExecute);
        // 
        // setActiveTabPageCommand
        // 
        this.setActiveTabPageCommand.MethodName = "SetActiveTabPage";
        this.setActiveTabPageCommand.ReturnsResult = true;
        resources.ApplyResources(this.setActiveTabPageCommand, "setActiveTabPageCommand");
        this.setActiveTabPageCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.setActiveTabPageCommand_RemoteExecute);
        // 
        // isTabPageEnabledCommand
        // 
        this.isTabPageEnabledCommand.MethodName = "IsTabPageEnabled";
        this.isTabPageEnabledCommand.ReturnsResult = true;
        resources.ApplyResources(this.isTabPageEnabledCommand, "isTabPageEnabledCommand");
        this.isTabPageEnabledCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.isTabPageEnabledCommand_RemoteExecute);
        // 
        // getActiveTabPageNameCommand
        // 
        this.getActiveTabPageNameCommand.MethodName = "GetActiveTabPageName";
        this.getActiveTabPageNameCommand.ReturnsResult = true;
        resources.ApplyResources(this.getActiveTabPageNameCommand, "getActiveTabPageNameCommand");
        this.getActiveTabPageNameCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getCurrentTabPageNameCommand_RemoteExecute);
        // 
        // doubleClickDataGridRowCommand
        // 
        this.doubleClickDataGridRowCommand.MethodName = "DoubleClickDataGridRow";
        this.doubleClickDataGridRowCommand.ReturnsResult = true;
        resources.ApplyResources(this.doubleClickDataGridRowCommand, "doubleClickDataGridRowCommand");
        this.doubleClickDataGridRowCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.doubleClickDataGridRowCommand_RemoteExecute);
        // 
        // doubleClickDataGridRowAsyncCommand
        // 
        this.doubleClickDataGridRowAsyncCommand.MethodName = "DoubleClickDataGridRowAsync";
        resources.ApplyResources(this.doubleClickDataGridRowAsyncCommand, "doubleClickDataGridRowAsyncCommand");
        this.doubleClickDataGridRowAsyncCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.doubleClickDataGridRowCommand_RemoteExecute);
        // 
        // hasDataGridContentCommand
        // 
        this.hasDataGridContentCommand.MethodName = "HasDataGridContent";
        this.hasDataGridContentCommand.ReturnsResult = true;
        resources.ApplyResources(this.hasDataGridContentCommand, "hasDataGridContentCommand");
        this.hasDataGridContentCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.hasDataGridContentCommand_RemoteExecute);
        // 
        // getDataGridContentCommand
        // 
        this.getDataGridContentCommand.MethodName = "GetDataGridContent";
        this.getDataGridContentCommand.ReturnsResult = true;
        resources.ApplyResources(this.getDataGridContentCommand, "getDataGridContentCommand");
        this.getDataGridContentCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getDataGridContentCommand_RemoteExecute);
        // 
        // isFormDisplayedCommand
        // 
        this.isFormDisplayedCommand.MethodName = "IsFormDisplayed";
        this.isFormDisplayedCommand.ReturnsResult = true;
        resources.ApplyResources(this.isFormDisplayedCommand, "isFormDisplayedCommand");
        this.isFormDisplayedCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.isFormDisplayedCommand_RemoteExecute);
        // 
        // executeMethodCommand
        // 
        this.executeMethodCommand.MethodName = "ExecuteMethod";
        this.executeMethodCommand.ReturnsResult = true;
        resources.ApplyResources(this.executeMethodCommand, "executeMethodCommand");
        this.executeMethodCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.executeMethodCommand_RemoteExecute);
        // 
        // executeMethodAsyncCommand
        // 
        this.executeMethodAsyncCommand.MethodName = "ExecuteMethodAsync";
        resources.ApplyResources(this.executeMethodAsyncCommand, "executeMethodAsyncCommand");
        this.executeMethodAsyncCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.executeMethodCommand_RemoteExecute);
        // 
        // tryCloseFormCommand
        // 
        this.tryCloseFormCommand.MethodName = "TryCloseForm";
        this.tryCloseFormCommand.ReturnsResult = true;
        resources.ApplyResources(this.tryCloseFormCommand, "tryCloseFormCommand");
        this.tryCloseFormCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.tryCloseFormCommand_RemoteExecute);
        // 
        // tryCloseFormAsyncCommand
        // 
        this.tryCloseFormAsyncCommand.MethodName = "TryCloseFormAsync";
        resources.ApplyResources(this.tryCloseFormAsyncCommand, "tryCloseFormAsyncCommand");
        this.tryCloseFormAsyncCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.tryCloseFormCommand_RemoteExecute);
        // 
        // queryDataCommand
        // 
        this.queryDataCommand.MethodName = "QueryData";
        this.queryDataCommand.ReturnsResult = true;
        resources.ApplyResources(this.queryDataCommand, "queryDataCommand");
        this.queryDataCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.queryDataCommand_RemoteExecute);
        // 
        // queryScalarCommand
        // 
        this.queryScalarCommand.MethodName = "QueryScalar";
        this.queryScalarCommand.ReturnsResult = true;
        resources.ApplyResources(this.queryScalarCommand, "queryScalarCommand");
        this.queryScalarCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.queryScalarCommand_RemoteExecute);
        // 
        // executeNonQueryCommand
        // 
        this.executeNonQueryCommand.MethodName = "ExecuteNonQuery";
        this.executeNonQueryCommand.ReturnsResult = true;
        resources.ApplyResources(this.executeNonQueryCommand, "executeNonQueryCommand");
        this.executeNonQueryCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.executeNonQueryCommand_RemoteExecute);
        // 
        // isDialogVisibleCommand
        // 
        this.isDialogVisibleCommand.MethodName = "IsDialogVisible";
        this.isDialogVisibleCommand.ReturnsResult = true;
        resources.ApplyResources(this.isDialogVisibleCommand, "isDialogVisibleCommand");
        this.isDialogVisibleCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.isDialogVisibleCommand_RemoteExecute);
        // 
        // executeRequestCommand
        // 
        this.executeRequestCommand.MethodName = "ExecuteRequest";
        this.executeRequestCommand.ReturnsResult = true;
        resources.ApplyResources(this.executeRequestCommand, "executeRequestCommand");
        this.executeRequestCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.executeRequestCommand_RemoteExecute);
        // 
        // printToPdfCommand
        // 
        this.printToPdfCommand.MethodName = "PrintToPdf";
        this.printToPdfCommand.ReturnsResult = true;
        resources.ApplyResources(this.printToPdfCommand, "printToPdfCommand");
        this.printToPdfCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.printToPdfCommand_RemoteExecute);
        // 
        // tagFormCommand
        // 
        this.tagFormCommand.MethodName = "TagForm";
        this.tagFormCommand.ReturnsResult = true;
        resources.ApplyResources(this.tagFormCommand, "tagFormCommand");
        this.tagFormCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.tagFormCommand_RemoteExecute);
        // 
        // getLatestAlertTitleCommand
        // 
        this.getLatestAlertTitleCommand.MethodName = "GetLatestAlertTitle";
        this.getLatestAlertTitleCommand.ReturnsResult = true;
        resources.ApplyResources(this.getLatestAlertTitleCommand, "getLatestAlertTitleCommand");
        this.getLatestAlertTitleCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getLatestAlertTitleCommand_RemoteExecute);
        // 
        // getLatestAlertTextCommand
        // 
        this.getLatestAlertTextCommand.MethodName = "GetLatestAlertText";
        this.getLatestAlertTextCommand.ReturnsResult = true;
        resources.ApplyResources(this.getLatestAlertTextCommand, "getLatestAlertTextCommand");
        this.getLatestAlertTextCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getLatestAlertTextCommand_RemoteExecute);
        // 
        // getActiveControlNameCommand
        // 
        this.getActiveControlNameCommand.MethodName = "GetActiveControlName";
        this.getActiveControlNameCommand.ReturnsResult = true;
        resources.ApplyResources(this.getActiveControlNameCommand, "getActiveControlNameCommand");
        this.getActiveControlNameCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getActiveControlNameCommand_RemoteExecute);
        // 
        // selectNextControlCommand
        // 
        this.selectNextControlCommand.MethodName = "SelectNextControl";
        this.selectNextControlCommand.ReturnsResult = true;
        resources.ApplyResources(this.selectNextControlCommand, "selectNextControlCommand");
        this.selectNextControlCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.selectNextControlCommand_RemoteExecute);
        // 
        // checkTreeNodeCommand
        // 
        this.checkTreeNodeCommand.MethodName = "CheckTreeNode";
        resources.ApplyResources(this.checkTreeNodeCommand, "checkTreeNodeCommand");
        this.checkTreeNodeCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.checkTreeNodeCommand_RemoteExecute);
        // 
        // isTreeNodeCheckedCommand
        // 
        this.isTreeNodeCheckedCommand.MethodName = "IsTreeNodeChecked";
        this.isTreeNodeCheckedCommand.ReturnsResult = true;
        resources.ApplyResources(this.isTreeNodeCheckedCommand, "isTreeNodeCheckedCommand");
        this.isTreeNodeCheckedCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.isTreeNodeCheckedCommand_RemoteExecute);
        // 
        // getMailsCommand
        // 
        this.getMailsCommand.MethodName = "GetMails";
        this.getMailsCommand.ReturnsResult = true;
        resources.ApplyResources(this.getMailsCommand, "getMailsCommand");
        this.getMailsCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getMailsCommand_RemoteExecute);
        // 
        // clearMailsCommand
        // 
        this.clearMailsCommand.MethodName = "ClearMails";
        resources.ApplyResources(this.clearMailsCommand, "clearMailsCommand");
        this.clearMailsCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.clearMailsCommand_RemoteExecute);
        // 
        // isControlVisibleCommand
        // 
        this.isControlVisibleCommand.MethodName = "IsControlVisible";
        this.isControlVisibleCommand.ReturnsResult = true;
        resources.ApplyResources(this.isControlVisibleCommand, "isControlVisibleCommand");
        this.isControlVisibleCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.isControlVisibleCommand_RemoteExecute);
        // 
        // isControlReadOnlyCommand
        // 
        this.isControlReadOnlyCommand.MethodName = "IsControlReadOnly";
        this.isControlReadOnlyCommand.ReturnsResult = true;
        resources.ApplyResources(this.isControlReadOnlyCommand, "isControlReadOnlyCommand");
        this.isControlReadOnlyCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.isControlReadOnlyCommand_RemoteExecute);
        // 
        // isControlEnabledCommand
        // 
        this.isControlEnabledCommand.MethodName = "IsControlEnabled";
        this.isControlEnabledCommand.ReturnsResult = true;
        resources.ApplyResources(this.isControlEnabledCommand, "isControlEnabledCommand");
        this.isControlEnabledCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.isControlEnabledCommand_RemoteExecute);
        // 
        // getControlErrorCommand
        // 
        this.getControlErrorCommand.MethodName = "GetControlError";
        this.getControlErrorCommand.ReturnsResult = true;
        resources.ApplyResources(this.getControlErrorCommand, "getControlErrorCommand");
        this.getControlErrorCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.getControlErrorCommand_RemoteExecute);
        // 
        // registerModalCallbackCommand
        // 
        this.registerModalCallbackCommand.MethodName = "RegisterModalCallback";
        resources.ApplyResources(this.registerModalCallbackCommand, "registerModalCallbackCommand");
        this.registerModalCallbackCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.registerModalCallbackCommand_RemoteExecute);
        // 
        // setDataGridContentCommand
        // 
        this.setDataGridContentCommand.MethodName = "SetDataGridContent";
        this.setDataGridContentCommand.ReturnsResult = true;
        resources.ApplyResources(this.setDataGridContentCommand, "setDataGridContentCommand");
        this.setDataGridContentCommand.RemoteExecute += new System.EventHandler<RemoteExecuteEventArgs>(this.setDataGridContentCommand_RemoteExecute);
        ((System.ComponentModel.ISupportInitialize)(this.mainBindingSource)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.viewModelBindingSource)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.commandProvider)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getValueOfDataGridCellCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.setValueOfDataGridCellCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeCommandCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeCommandAsyncCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.isCommandEnabledCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getControlValueCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.setControlValueCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.setControlValueAsyncCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.selectDataGridRowCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.clickButtonCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.clickButtonAsyncCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.clickNavBarItemCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.clickNavBarItemAsyncCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.isButtonEnabledCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.confirmDialogCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.tryConfirmDialogCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getDialogMessageCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.setActiveTabPageCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.isTabPageEnabledCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getActiveTabPageNameCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.doubleClickDataGridRowCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.doubleClickDataGridRowAsyncCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.hasDataGridContentCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getDataGridContentCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.isFormDisplayedCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeMethodCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeMethodAsyncCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.tryCloseFormCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.tryCloseFormAsyncCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.queryDataCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.queryScalarCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeNonQueryCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.isDialogVisibleCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.executeRequestCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.printToPdfCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.tagFormCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getLatestAlertTitleCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getLatestAlertTextCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getActiveControlNameCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.selectNextControlCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.checkTreeNodeCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.isTreeNodeCheckedCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getMailsCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.clearMailsCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.isControlVisibleCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.isControlReadOnlyCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.isControlEnabledCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.getControlErrorCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.registerModalCallbackCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.setDataGridContentCommand)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

    }

    #endregion
}
