/*
 * Drives the application's WinForms and DevExpress user interface from outside for automated UI
 * tests, working on forms, controls, commands, grids, trees, tab pages and modal dialogs by name.
 * Nearly every public entry point resolves a form through GetForm, which throws when a different
 * modal form is open unless ignoreModal is set, then finds a control through the per-form
 * ControlsForForm cache. Many actions reach private members by reflection, or simulate key and
 * mouse input by invoking On... methods directly. Shared static state holds the tagged-form map,
 * the control cache, the mail capture client and the modal-callback registration with its message
 * filter. Helpers also run SQL, serialized requests and mail capture for the same test driver.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Layout.ViewInfo;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraLayout;
using DevExpress.XtraNavBar;
using DevExpress.XtraTab;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Handler;
using DevExpress.XtraTreeList.Nodes;
using Jaltalia.Collections;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Collections.Generic;
using Jaltalia.ComponentModel;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.Internal;
using Jaltalia.Mail;
using Jaltalia.Mail.Internal;
using Jaltalia.Message;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;
using Jaltalia.Office.Excel;
using Jaltalia.Mapping;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Linq;
using Jaltalia.Reflection;
using Jaltalia.Serialization;
using Jaltalia.Serialization.Internal;
using Jaltalia.Test;
using Jaltalia.Windows.Forms.Commands;
using Jaltalia.Windows.Forms.ComponentModel;
using Jaltalia.Windows.Forms.Controls;
using Jaltalia.Windows.Forms.Dialogs;
using Jaltalia.Windows.Forms.Internal;
using Jaltalia.Windows.Forms.Test.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using PropertyMapping = Jaltalia.Mapping.PropertyMapping;
using TypeInfo = Jaltalia.Serialization.Internal.TypeInfo;

namespace Jaltalia.Windows.Forms.Test
{
  /// <summary>
  /// The class keeps all its state in static fields, so it is meant to be used from the UI thread
  /// of the application under test.
  /// </summary>
  public static class CodedUiHelper
  {
    /// <summary>
    /// One ControlsForForm per form, keyed by a weak reference to that form; GetControl creates the
    /// entry on first lookup of any control in that form.
    /// </summary>
    private static readonly WeakReferenceCache<Jaltalia.Internal.WeakReference<Form>, ControlsForForm> controlsForForms =
      new WeakReferenceCache<Jaltalia.Internal.WeakReference<Form>, ControlsForForm>();

    /// <summary>
    /// Maps tag names containing '~' to forms registered by TagForm; TryGetForm hides these forms
    /// from lookups by type name once they are tagged.
    /// </summary>
    private static readonly WeakReferenceCache<string, Form> taggedForms = new WeakReferenceCache<string, Form>();
    /// <summary>
    /// Compared against COMException.HResult in ModalFormActivated to detect that the registered
    /// callback can no longer be reached.
    /// </summary>
    private const int rpcServerUnavailable = -2147023174;
    /// <summary>
    /// Read by reflection from a static field of BaseView and used as the key into a DataGridView's
    /// Events list in SetValueOfDataGridViewCell.
    /// </summary>
    private static readonly object keyDownEventId = typeof(BaseView).GetFieldValue<object>("keyDown");

    /// <summary>
    /// Mail client that both mailers are pointed at by InitializeMailer, so mails sent by the
    /// application are kept in its Mails list.
    /// </summary>
    internal static CodedUiMailClient MailClient { get; } = new CodedUiMailClient();

    /// <summary>
    /// Added while the thread is modal and removed afterwards; it calls ModalFormActivated, which
    /// forwards to the registered callback.
    /// </summary>
    private static readonly ModalMessageFilter filter = new ModalMessageFilter(ModalFormActivated);

    /// <summary>
    /// ExecuteCore uses the first setter whose Matches accepts the tab control, so order matters;
    /// WizardTabPageSetter matches by type name and comes last.
    /// </summary>
    private static readonly IEnumerable<ITabPageSetter> tabPageSetters = new ITabPageSetter[]
    {
      new TabPageSetter<TabbedControlGroup, LayoutControlGroup>((group, tabPage) => group.SelectedTabPage = tabPage,
        page => page.PageEnabled, group => group.SelectedTabPage?.Name),
      new TabPageSetter<TabControl, TabPage>(
        (group, tabPage) => group.SelectedTab = tabPage, page => page.Enabled, group => group.SelectedTab?.Name),
      new TabPageSetter<XtraTabControl, XtraTabPage>(
        (group, tabPage) => group.SelectedTabPage = tabPage, page => page.PageEnabled, group => group.SelectedTabPage?.Name),
      new WizardTabPageSetter()
    };

    /// <summary>
    /// Guards against subscribing to the modal events twice; it is cleared again when the callback
    /// becomes unreachable.
    /// </summary>
    private static bool areApplicationEventsSet;

    public static string ApplicationName { get; set; }

    /// <summary>
    /// Late-bound object whose ModalFormDisplayed method receives the form name and message of each
    /// modal form the filter reports.
    /// </summary>
    private static object callback;

    public static void ClickButton(string formName, string buttonName, bool ignoreModal)
    {
      // The control is dynamic because buttons of unrelated types are handled; Enabled and
      // PerformClick are resolved at run time.
      dynamic control = GetControl(formName, buttonName, ignoreModal);
      if (!control.Enabled)
      {
        // A disabled button gets up to five seconds to become enabled. Raising Idle and pumping
        // messages lets the application's idle-time updates run, since those may enable it.
        IntervalTimer timer = new IntervalTimer(TimeSpan.FromSeconds(5));
        do
        {
          Application.RaiseIdle(EventArgs.Empty);
          Application.DoEvents();
        } while (!timer.IsElapsed && !control.Enabled);

        if (!control.Enabled)
          throw new InvalidOperationException(FormErrors.CodedUiTestCommandNotEnabled.FormatWith(buttonName));
      }

      // A button that cannot take focus gets its click raised by invoking FireClick by reflection
      // rather than through PerformClick.
      if (control is BaseButton button && !button.CanSelect)
      {
        button.Invoke("FireClick");
        return;
      }

      // Check buttons are toggled instead of clicked, so a call flips their state.
      if (control is CheckButton checkButton)
      {
        checkButton.Toggle();
        return;
      }

      control.PerformClick();
    }

    public static bool IsButtonEnabled(string formName, string buttonName, bool ignoreModal) =>
      ((dynamic)GetControl(formName, buttonName, ignoreModal)).Enabled;

    public static object ExecuteMethod(string formName, string methodName, string userControlName, object[] parameters) =>
      GetViewModel(formName, userControlName, true).Invoke<object>(methodName, parameters);

    public static void ExecuteCommand(string formName, string commandName, string userControlName, bool ignoreModal) =>
      ExecuteCommandCore(GetCommand(formName, commandName, userControlName, ignoreModal));

    public static bool IsCommandEnabled(string formName, string commandName, string userControlName)
    {
      var command = GetCommand(formName, commandName, userControlName, true);
      // Asks the owning provider to refresh command states first, so IsEffectiveEnabled reflects
      // the current UI rather than a stale value.
      command.CommandProvider?.OnUpdate(false);
      return command.IsEffectiveEnabled;
    }

    public static void PrintToPdf(string formName, string filename, string commandName, string userControlName, bool ignoreModal)
    {
      // Commands that are not entity print commands are ignored silently.
      if (!(GetCommand(formName, commandName, userControlName, ignoreModal) is EntityPrintCommand command))
        return;

      // The filename directs the print command's output to a PDF; the finally block clears it
      // again so that later runs of the same command print normally even if this run throws.
      command.PdfFilename = filename;
      try
      {
        ExecuteCommandCore(command);
      }
      finally
      {
        command.PdfFilename = null;
      }
    }

    public static string LatestAlertTitle => AlertHelper.LatestTitle;

    public static string LatestAlertText => AlertHelper.LatestText;

    private static void ExecuteCommandCore(CommandBase command)
    {
      // Any result other than Disabled is taken as done, so only a disabled command leads to
      // waiting.
      if (command.TryExecute() != TryExecuteCommandResult.Disabled)
        return;

      // Same five-second wait as ClickButton, but the command provider is also refreshed each
      // round, because the command's enabled state is only recomputed by OnUpdate.
      IntervalTimer timer = new IntervalTimer(TimeSpan.FromSeconds(5));
      do
      {
        Application.RaiseIdle(EventArgs.Empty);
        Application.DoEvents();
        command.CommandProvider?.OnUpdate(false);
      } while (!timer.IsElapsed && !command.IsEffectiveEnabled);

      // The second attempt accepts any result but Disabled; a command that is still disabled after
      // the wait gives an InvalidOperationException.
      if (command.TryExecute() == TryExecuteCommandResult.Disabled)
        throw new InvalidOperationException(FormErrors.CodedUiTestCommandNotEnabled.FormatWith(command.Name));
    }

    private static CommandBase GetCommand(string formName, string commandName, string userControlName, bool ignoreModal)
    {
      // Lookup order: a field on the view model named exactly commandName, then any command of
      // that Name in the view model's CommandProvider fields, else an exception naming the view
      // model type.
      ViewModelBase viewModel = GetViewModel(formName, userControlName, ignoreModal);
      CommandBase command = viewModel.GetFieldValueOrDefault<CommandBase>(commandName);
      if (command != null)
        return command;

      command = viewModel.GetFieldValuesOfType<CommandProvider>()
                .SelectMany(provider => provider.Commands)
                .FirstOrDefault(command => command.Name == commandName) as CommandBase;
      if (command != null)
        return command;

      throw new InvalidOperationException(FormErrors.CodedUiTestCommandNotFound.FormatWith(commandName, viewModel.GetType().FullName));
    }

    private static ViewModelBase GetViewModel(string formName, string userControlName, bool ignoreModal)
    {
      IComponent target;
      // Without a user control name the form's own view model is used; otherwise the named
      // control, unwrapped from a UserControlProxy so the real user control is examined.
      if (userControlName.IsNullOrEmpty())
      {
        target = GetForm(formName, ignoreModal);
      }
      else
      {
        target = GetControl(formName, userControlName, ignoreModal);
        if (target is UserControlProxy proxy)
          target = proxy.GetUserControl();
      }

      // The public MainViewModel property is tried first and the private mainViewModel field
      // second; null comes back only when no target was found.
      ViewModelBase viewModel = target?.GetPropertyValueOrDefault<ViewModelBase>("MainViewModel");
      if (viewModel == null)
      {
        if (target == null)
          return null;
        viewModel = target.GetFieldValue<ViewModelBase>("mainViewModel");
      }

      return viewModel;
    }

    public static object GetControlValue(string formName, string controlName, string propertyName)
    {
      propertyName.EnsureNotNullOrEmpty();

      // Resolves dotted property names, so "Customer.Name" reads the Name of the control's
      // Customer value. An EntityKey result is reduced to its first key value.
      object control = GetControl(formName.EnsureNotNullOrEmpty(), controlName.EnsureNotNullOrEmpty(), true);
      ResolveNestedProperty(ref control, ref propertyName);

      object value = control.GetPropertyValue<object>(propertyName);
      return value is EntityKey entityKey ? entityKey.Values[0] : value;
    }

    public static void SetControlValue(string formName, string controlName, string propertyName, object value, SetControlValueOptions options, int? partialIndex)
    {
      // Read-only and enabled checks apply only to visual controls; non-visual components found by
      // name are set without checks or focus.
      Form form = GetForm(formName, options.HasFlag(SetControlValueOptions.IgnoreModal));
      IComponent control = GetControl(form, controlName);

      if (control is Control visualControl)
      {
        if (!options.HasFlag(SetControlValueOptions.IgnoreReadOnly) &&
            (!visualControl.Enabled || ReadOnlyInformation.Get(visualControl).GetIsReadOnly(visualControl)))
          throw new InvalidOperationException(FormErrors.CodedUiTestControlIsReadOnly.FormatWith(formName, controlName, propertyName));

        // Focus is moved to the control before the value is set, imitating a user who enters the
        // field.
        visualControl.Focus();
      }

      SetValueCore(control, propertyName, value, options, partialIndex);

      if (options.HasFlag(SetControlValueOptions.PressEnter))
      {
        // When the form has KeyPreview it gets the Enter first, as with real typing; the control
        // gets it only if the form did not handle it or the form has no key preview.
        if (!form.KeyPreview || !TryPressEnter(form))
          TryPressEnter(control);
      }
    }

    public static string GetActiveControlName(string formName)
    {
      // Starts from the innermost active control and walks up parents until one has a non-empty
      // Name; null if none has one.
      Control control = GetActiveControl(GetForm(formName, true));
      for (; control != null && control.Name.IsNullOrEmpty(); control = control.Parent)
      { }

      return control?.Name;
    }

    public static bool IsControlVisible(string formName, string controlName) =>
      GetControl(formName, controlName, true) is Control control && control.Visible;

    public static bool IsControlReadOnly(string formName, string controlName) =>
      GetControl(formName, controlName, true) is Control control && ReadOnlyInformation.Get(control).GetIsReadOnly(control);

    public static bool IsControlEnabled(string formName, string controlName) =>
      GetControl(formName, controlName, true) is Control control && control.Enabled;

    public static string GetControlError(string formName, string controlName, bool ignoreModal)
    {
      // Errors come from the form's BindingSourceProxy error providers; the first non-empty error
      // for the control wins, otherwise null.
      if (!(GetControl(formName, controlName, ignoreModal) is Control control))
        return null;

      foreach (BindingSourceProxy proxy in GetBindingSourceProxies(formName, ignoreModal))
      {
        string errorText = proxy.ErrorProvider.GetError(control);
        if (!errorText.IsNullOrEmpty())
          return errorText;
      }

      return null;
    }

    public static void SelectNextControl(string formName, bool forward, bool tabStopOnly, bool nested, bool wrap, bool ignoreModal)
    {
      Form form = GetForm(formName, ignoreModal);
      // The active control is the innermost one found by GetActiveControl, so the move starts from
      // the focused leaf.
      form.SelectNextControl(GetActiveControl(form), forward, tabStopOnly, nested, wrap);
    }

    private static void SetValueCore(object instance, string propertyName, object value, SetControlValueOptions options, int? partialIndex)
    {
      // After this step instance and propertyName refer to the last object in the dotted path and
      // the final property name.
      ResolveNestedProperty(ref instance, ref propertyName);
      if (propertyName == "Text")
      {
        // For image combo boxes, Text selects the item whose description matches, instead of
        // assigning raw text.
        if (instance is ImageComboBoxEdit imageComboBoxEdit)
        {
          imageComboBoxEdit.SelectItemByDescription(value as string);
          return;
        }
      }

      if (propertyName == "Text")
      {
        // After Text is set, a character is typed and deleted again, so the text stays the same
        // but the control also receives real keyboard input.
        if (instance is JaltaliaRichEditControl richEdit)
        {
          instance.SetPropertyValue(propertyName, value);
          SendKeysTo(richEdit, "\u200B{BACKSPACE}"); // Zero-Width Space
          return;
        }
      }

      if (propertyName == "Text")
      {
        if (instance is SelectorLookupEdit selectorLookupEdit)
        {
          // With AllowPartialMatch the lookup edit may replace the given text with a revised
          // value; partialIndex is passed on to decide among candidates.
          if (options.HasFlag(SetControlValueOptions.AllowPartialMatch))
            value = selectorLookupEdit.ReviseSelectedValue(value, value as string, partialIndex);
        }
      }

      // Default path: plain property assignment by reflection, with no key events.
      instance.SetPropertyValue(propertyName, value);
    }

    private static void SendKeysTo(Control control, string keys)
    {
      control.Select();
      // Focus may not arrive at once, so up to ten attempts are made with message pumping and a 20
      // ms pause, about 200 ms at most, before giving up with an exception.
      for (int attemptNumber = 0; attemptNumber < 10; attemptNumber++)
      {
        control.Focus();
        Application.DoEvents();
        if (control.Focused)
          break;
        Thread.Sleep(20);
      }

      if (!control.Focused)
        throw new InvalidOperationException(FormErrors.NoFocusForSendKeysTo.FormatWith(control));

      // SendWait blocks until the keys have been processed, so the caller sees their effect when
      // this returns.
      SendKeys.SendWait(keys);
    }

    private static bool TryPressEnter(IComponent control)
    {
      // A null control, such as a grid without an active editor, gives false.
      if (control == null)
        return false;

      // Simulates Enter in the order KeyPress, KeyDown, KeyUp. A handled KeyPress counts as
      // success on its own; otherwise only a handled KeyDown counts.
      var keyPressEventArgs = new KeyPressEventArgs('\r');
      control.TryInvoke("OnKeyPress", keyPressEventArgs);
      if (keyPressEventArgs.Handled)
        return true;

      KeyEventArgs keyEventArgs = new KeyEventArgs(Keys.Return);
      control.TryInvoke("OnKeyDown", keyEventArgs);
      if (!keyEventArgs.Handled)
        return false;

      // Handled is cleared so that KeyUp starts unhandled; the same args object is reused.
      keyEventArgs.Handled = false;
      control.TryInvoke("OnKeyUp", keyEventArgs);
      return true;
    }

    private static IComponent GetControl(string formName, string controlName, bool ignoreModal) =>
      GetControl(GetForm(formName, ignoreModal), controlName);

    /// <summary>
    /// A new weak reference wraps the form on each call and serves as the cache key for the form's
    /// ControlsForForm.
    /// </summary>
    private static IComponent GetControl(Form form, string controlName) =>
      controlsForForms.GetValue(new Jaltalia.Internal.WeakReference<Form>(form), item => new ControlsForForm(item.Target)).GetControl(controlName);

    /// <summary>
    /// Controls inside a user control are addressed as "userControlName.controlName" in the form's
    /// control lookup.
    /// </summary>
    private static IComponent GetControl(string formName, string userControlName, string controlName, bool ignoreModal) =>
      !userControlName.IsNullOrEmpty()
        ? GetControl(formName, userControlName + "." + controlName, ignoreModal)
        : GetControl(formName, controlName, ignoreModal);

    private static void ResolveNestedProperty(ref object instance, ref string propertyName)
    {
      // Example: "Customer.Address.City" reads Customer, then Address from it, and leaves
      // propertyName as "City". A name without dots leaves both unchanged.
      for (int index = propertyName.IndexOf('.', StringComparison.Ordinal); index >= 0;
           index = propertyName.IndexOf('.', StringComparison.Ordinal))
      {
        instance = instance.GetPropertyValue<object>(propertyName.Left(index));
        propertyName = propertyName.Substring(index + 1);
      }
    }

    private static Control GetActiveControl(Form form)
    {
      // A Form is itself an IContainerControl, so the loop follows ActiveControl down through
      // nested containers; if a container has no active control the result is null.
      Control control = form;
      while (control is IContainerControl container)
        control = container.ActiveControl;

      return control;
    }

    internal static CodedUiTable QueryData(string databaseName, string sqlCommand, object[] sqlParameters)
    {
      // Each query opens a connection object of its own, tagged with ApplicationName.
      JaltaliaConnection connection = new JaltaliaConnection(databaseName, ApplicationName);
      return CodedUiTableConverter.ToCodedUiTable(connection.QueryData(sqlCommand, sqlParameters));
    }

    internal static object QueryScalar(string databaseName, string sqlCommand, object[] sqlParameters)
    {
      JaltaliaConnection connection = new JaltaliaConnection(databaseName, ApplicationName);
      return connection.QueryScalar<object>(sqlCommand, sqlParameters);
    }

    internal static int ExecuteNonQuery(string databaseName, string sqlCommand, object[] sqlParameters)
    {
      JaltaliaConnection connection = new JaltaliaConnection(databaseName, ApplicationName);
      // Non-queries go through the retrying execution path and return the count it reports.
      return connection.ExecuteNonQueryWithRetry(sqlCommand, sqlParameters);
    }

    /// <summary>
    /// Only modal message boxes, exception dialogs and input boxes count; other modal forms are
    /// reported as no dialog.
    /// </summary>
    public static bool IsDialogVisible() => TryGetModalDialog(out _);

    public static void ConfirmDialog(JaltaliaDialogResult dialogResult) =>
      ExecuteForDialog(
        dialogResult, 
        (form, b) => ConfirmXtraDialog(form, b), 
        (form, b) => ConfirmExceptionDialog(form, b),
        (form, b) => ConfirmInputBox(form, b));

    /// <summary>
    /// Confirms only when a supported dialog is open and its message matches pattern
    /// case-insensitively; an empty message or no match gives false and leaves the dialog open.
    /// </summary>
    public static bool TryConfirmDialog(string pattern, JaltaliaDialogResult dialogResult)
    {
      if (!TryGetModalDialog(out Form dialog))
        return false;

      string dialogMessage = GetDialogMessageCore(dialog);
      if (dialogMessage.IsNullOrWhiteSpace())
        return false;

      if (!Regex.IsMatch(dialogMessage, pattern, RegexOptions.IgnoreCase))
        return false;

      // The dialog already found is passed on, so the one whose message was checked is the one
      // confirmed.
      ExecuteForDialog(dialogResult, (form, b) => ConfirmXtraDialog(form, b), (form, b) => ConfirmExceptionDialog(form, b), (form, b) => ConfirmInputBox(form, b), dialog);
      return true;
    }

    private static bool TryGetModalForm([MaybeNullWhen(false), NotNullWhen(true)] out Form dialog)
    {
      // LastOrDefault picks the most recently opened modal form in Application.OpenForms.
      dialog = Application.OpenForms.OfType<Form>().LastOrDefault(form => form.Modal);
      return dialog != null;
    }

    private static bool TryGetModalDialog([MaybeNullWhen(false), NotNullWhen(true)] out Form dialog)
    {
      // A modal form of any other type is treated as no dialog.
      if (TryGetModalForm(out dialog) &&
          dialog is not XtraMessageBoxForm && dialog is not ExceptionDialog && dialog is not InputBoxForm)
      {
        dialog = null;
      }

      return dialog != null;
    }

    private static TResult ExecuteForDialog<TParameter, TResult>(
      TParameter parameter,
      Func<XtraMessageBoxForm, TParameter, TResult> executeForXtraDialog,
      Func<ExceptionDialog, TParameter, TResult> executeForExceptionDialog,
      Func<InputBoxForm, TParameter, TResult> executeForInputBoxForm,
      Form dialog = null,
      bool returnNullWhenNoDialogFound = false)
    {
      // When no dialog is passed, the current modal dialog is looked up, so the arm for unknown
      // types is reached only when a caller supplies a dialog of another type.
      if (dialog == null)
        TryGetModalDialog(out dialog);

      return dialog switch
      {
        XtraMessageBoxForm form => executeForXtraDialog(form, parameter),
        ExceptionDialog form => executeForExceptionDialog(form, parameter),
        InputBoxForm form => executeForInputBoxForm(form, parameter),
        null => returnNullWhenNoDialogFound
          ? default
          : throw new InvalidOperationException(FormErrors.CodedUiTestDialogNotFound),
        _ => throw new InvalidOperationException(FormErrors.CodedUiTestUnknownModalDialogType.FormatWith(dialog.GetType()))
      };
    }

    public static string GetDialogMessage() => GetDialogMessageCore(null);

    /// <summary>
    /// The message is read from private members of each dialog type by reflection; the integer
    /// parameter is unused, and no open dialog gives null rather than an exception.
    /// </summary>
    private static string GetDialogMessageCore(Form dialog) => ExecuteForDialog(
      0, 
      (XtraMessageBoxForm dialog, int _) => dialog.GetPropertyValue<XtraMessageBoxArgs>("Message").Text,
      (ExceptionDialog dialog, int _) => dialog.GetFieldValue<Control>("errorLabel").Text,
      (InputBoxForm dialog, int _) => dialog.GetFieldValue<Control>("descriptionLabelControl").Text,
      dialog,
      true);

    private static int ConfirmExceptionDialog(ExceptionDialog dialog, JaltaliaDialogResult _)
    {
      // Exception dialogs are only closed; the requested result does not matter for them.
      dialog.Close();
      return 0;
    }

    private static int ConfirmXtraDialog(XtraMessageBoxForm dialog, JaltaliaDialogResult dialogResult)
    {
      // When every button has a Tag, buttons are matched by Tag hash code against the numeric
      // result, which for an int or an int-based enum tag is the value itself. Otherwise they are
      // matched by DialogResult. An empty button list takes the Tag path and finds nothing.
      var buttons = dialog.GetPropertyValue<IList<SimpleButton>>("Buttons");
      SimpleButton button = buttons.All(item => item.Tag != null) ?
        buttons.FirstOrDefault(item => (item.Tag?.GetHashCode() ?? int.MinValue) == (int)dialogResult) :
        buttons.FirstOrDefault(item => item.DialogResult == (DialogResult)dialogResult);
        
      // No button for the requested result is reported as an argument error.
      if (button == null)
        throw new ArgumentOutOfRangeException(nameof(dialogResult));

      button.PerformClick();
      return 0;
    }

    private static int ConfirmInputBox(InputBoxForm dialog, JaltaliaDialogResult dialogResult)
    {
      // The input box is closed through its own CloseWithResult method, called by reflection with
      // the requested result.
      dialog.Invoke("CloseWithResult", dialogResult);
      return 0;
    }

    private static Form GetForm(string formName, bool ignoreModal)
    {
      // An empty name means the active form, or else the last open form that is not a TopFormBase;
      // Last throws when there is none. A named form that cannot be found gives an
      // ArgumentOutOfRangeException.
      Form form = formName.IsNullOrEmpty() ? (Form.ActiveForm ?? Application.OpenForms.OfType<Form>().Last(item => item is not TopFormBase)) :
        TryGetForm(formName) ?? throw new ArgumentOutOfRangeException(nameof(formName), FormErrors.CodedUiTestFormNotFound.FormatWith(formName));

      // A modal form other than the requested one makes the call fail, unless ignoreModal is set.
      if (!ignoreModal && TryGetModalForm(out Form modalForm) && modalForm != form)
        HandleUnexpectedModalDialog(modalForm, form);

      return form;
    }

    private static void HandleUnexpectedModalDialog(Form modalForm, Form expectedForm)
    {
      throw new InvalidOperationException(FormErrors.UnexpectedModalDialog.FormatWith(modalForm.Text, expectedForm.Text));
    }

    private static Form TryGetForm(string formName)
    {
      // Names without '~' match a form's type name, and forms that were tagged are skipped. Names
      // with '~' are looked up as tags.
      if (!formName.Contains('~'))
        return Application.OpenForms.OfType<Form>().FirstOrDefault(form => form.GetType().Name == formName && !taggedForms.Values.Contains(form));

      return TryGetTaggedForm(formName);
    }

    private static Form TryGetTaggedForm(string formName)
    {
      // A tagged form counts only while it is still in Application.OpenForms; a closed one gives
      // null even if the cache still has it.
      if (!taggedForms.TryGetValue(formName, out Form taggedForm) || !Application.OpenForms.OfType<Form>().Any(form => form == taggedForm))
        return null;

      return taggedForm;
    }

    internal static bool IsFormDisplayed(string formName) => TryGetForm(formName)?.Visible ?? false;

    internal static void TryCloseForm(string formName) => TryGetForm(formName)?.Close();

    /// <summary>
    /// The form is found with ignoreModal set, so tagging works while a dialog is open; an existing
    /// tag is overwritten.
    /// </summary>
    internal static void TagForm(string formName, string taggedFormName) => taggedForms[taggedFormName] = GetForm(formName, true);

    private static IList<BindingSourceProxy> GetBindingSourceProxies(string formName, bool ignoreModal)
    {
      Form form = GetForm(formName, ignoreModal);
      // Binding source proxies are found in the form's private components container; a form
      // without one gives an empty list.
      IContainer components = form.GetFieldValueOrDefault<IContainer>("components");
      return components == null ? Array.Empty<BindingSourceProxy>() : components.Components.OfType<BindingSourceProxy>().ToList();
    }

    /// <summary>
    /// Reads use ignoreModal, so cell values can be read while a dialog is open.
    /// </summary>
    public static object GetValueOfDataGridCell(string formName, string gridName, int rowId, string propertyName, bool useDisplayText) =>
      ExecuteForGrid(formName, gridName, rowId, false, 
        (view, id, _) => GetValueOfGridControlCell(view, id, propertyName, useDisplayText),
        (view, id, _) => GetValueOfDataGridViewCell(view, id, propertyName), 
        true);

    public static void SetValueOfDataGridCell(string formName, string gridName, int rowId, string propertyName, bool useDisplayText, object value, bool ignoreModal)
    {
      // In regression-test systems setting a grid cell does nothing.
      if (JaltaliaConnection.SystemKind == SystemKind.RegressionTest)
        return;

      ExecuteForGrid(formName, gridName, rowId, false, 
        (view, id, _) => SetValueOfGridControlCell(view, id, propertyName, useDisplayText, value),
        (view, id, _) => SetValueOfDataGridViewCell(view, id, propertyName, value), 
        ignoreModal);
    }

    /// <summary>
    /// rowId is passed through as the row handle for DevExpress views and as the row index for
    /// DataGridView.
    /// </summary>
    public static void SelectDataGridRow(string formName, string gridName, int rowId, bool keepSelection, bool ignoreModal) =>
      ExecuteForGrid(formName, gridName, rowId, keepSelection, SelectGridControlRowCore, SelectDataGridViewRow, ignoreModal);

    public static void DoubleClickDataGridRow(string formName, string gridName, int rowId, bool ignoreModal) =>
      ExecuteForGrid(formName, gridName, rowId, false, DoubleClickGridControl, DoubleClickDataGridView, ignoreModal);

    public static bool HasDataGridContent(string formName, string gridName) => 
      ExecuteForGrid(formName, gridName, 0, false, (view, _, _) => view.RowCount > 0, (view, _, _) => view.RowCount > 0, true);

    public static CodedUiTable GetDataGridContent(string formName, string gridName) =>
      ExecuteForGrid(formName, gridName, 0, false, (view, _, _) => GetGridControlContent(view), (view, _, _) => GetDataGridViewContent(view), true);

    /// <summary>
    /// No DataGridView delegate is given, so setting content is available only for DevExpress grids
    /// and fails with NotSupportedException on a DataGridView.
    /// </summary>
    public static void SetDataGridContent(string formName, string gridName, CodedUiTable values) =>
      ExecuteForGrid<int>(formName, gridName, 0, false, (view, _, _) => SetGridControlContent(view, values), null, true);

    /// <summary>
    /// Extension form of the row selection for callers elsewhere in the assembly.
    /// </summary>
    internal static void SelectGridControlRow(this ColumnView view, int rowId, bool keepSelection = false) =>
      SelectGridControlRowCore(view, rowId, keepSelection);

    private static object SelectGridControlRowCore(ColumnView view, int rowId, bool keepSelection = false)
    {
      // In multi-select views the selection is cleared unless keepSelection and the row is added;
      // single-select views only move the focused row.
      if (view.IsMultiSelect)
      {
        if (!keepSelection)
          view.ClearSelection();
        view.SelectRow(rowId);
      }
      else
        view.FocusedRowHandle = rowId;

      // The null return lets this method serve as a grid delegate whose result is ignored.
      return null;
    }

    private static object SelectDataGridViewRow(DataGridView dataGrid, int rowId, bool keepSelection = false)
    {
      if (!keepSelection && dataGrid.MultiSelect)
        dataGrid.ClearSelection();

      dataGrid.Rows[rowId].Selected = true;
      // Making the first visible column's cell current also moves the grid's current row; First
      // throws when no column is visible.
      dataGrid.CurrentCell = dataGrid[dataGrid.Columns.OfType<DataGridViewColumn>().First(column => column.Visible).Index, rowId];
      return null;
    }

    private static object DoubleClickGridControl(ColumnView view, int rowId, bool _ = false)
    {
      SelectGridControlRowCore(view, rowId);
      BaseViewInfo viewInfo = view.GetViewInfo();
      Rectangle bounds;
      // Layout views use the bounds of the focused card, which must be visible; other views must
      // be grid views and use the focused cell's bounds.
      if (viewInfo is LayoutViewInfo layoutInfo)
        bounds = layoutInfo.VisibleCards.FirstOrDefault(item => item.RowHandle == view.FocusedRowHandle).EnsureNotNull().Bounds;
      else
        bounds = viewInfo.EnsureIs<GridViewInfo>().GetGridCellInfo(view.FocusedRowHandle, view.FocusedColumn).Bounds;

      // The mouse cursor is placed one pixel inside the target's top-left corner before
      // OnDoubleClick is invoked, so the double click happens over the focused row.
      Cursor.Position = view.GridControl.PointToScreen(new Point(bounds.Left + 1, bounds.Top + 1));
      view.GridControl.Invoke("OnDoubleClick", EventArgs.Empty);
      return null;
    }

    private static object DoubleClickDataGridView(DataGridView view, int rowId, bool _ = false)
    {
      SelectDataGridViewRow(view, rowId);
      // The event args name column 0 of the row.
      DataGridViewCellEventArgs eventArgs = new DataGridViewCellEventArgs(0, rowId);
      view.Invoke("OnCellDoubleClick", eventArgs);

      return null;
    }

    private static T ExecuteForGrid<T>(
      string formName,
      string gridName,
      int rowId,
      bool keepSelection,
      Func<ColumnView, int, bool, T> executeForGridControl,
      Func<DataGridView, int, bool, T> executeForDataGridView,
      bool ignoreModal)
    {
      IComponent control = GetControl(formName, gridName, ignoreModal);
      // A GridControl is handled through its MainView, which must be a ColumnView; a column view
      // can also be found directly. DataGridView needs its delegate, and any other type throws.
      return control switch
      {
        GridControl grid => executeForGridControl((ColumnView)grid.MainView, rowId, keepSelection),
        ColumnView view => executeForGridControl(view, rowId, keepSelection),
        DataGridView view => executeForDataGridView != null
          ? executeForDataGridView(view, rowId, keepSelection)
          : throw new NotSupportedException(FormErrors.CodedUiTestUnknownGridControlType.FormatWith(control.GetType(), gridName)),
        _ => throw new ArgumentOutOfRangeException(nameof(gridName), gridName, FormErrors.CodedUiTestUnknownGridControlType.FormatWith(control.GetType(), gridName))
      };
    }

    private static object GetValueOfGridControlCell(ColumnView view, int rowId, string propertyName, bool useDisplayText)
    {
      // The column must exist even though the value is read from the data source; a property
      // without a column throws first.
      GridColumn column = GetGridColumn(view, propertyName);
      // Here rowId is an index into the data source list, not a view row handle, so it follows
      // data source order and ignores the view's sorting or filtering.
      var row = ((IList)view.GridControl.DataSource)[rowId];
      object value = row?.GetPropertyValue<object>(propertyName);
      if (value != null && useDisplayText)
        value = (column.RealColumnEdit as RepositoryItemLookUpEdit)?.GetDisplayValueByKeyValue(value) ?? value.ToString();
      return value;
    }

    private static object GetValueOfDataGridViewCell(DataGridView view, int rowId, string propertyName) => view[propertyName, rowId].Value;

    private static object SetValueOfGridControlCell(ColumnView view, int rowId, string propertyName, bool useDisplayText, object value)
    {
      GridColumn column = GetGridColumn(view, propertyName);
      // The column is focused and its editor opened first, so the Enter that follows reaches an
      // active editor.
      column.View.FocusedColumn = column;
      column.View.ShowEditor();

      IList dataSource = (IList)view.GridControl.DataSource;
      if (useDisplayText)
      {
        var edit = column.RealColumnEdit as RepositoryItemLookUpEditBase;
        // With useDisplayText on a lookup column, the text is matched against DisplayMember of the
        // lookup's list items and replaced by that item's ValueMember; no match leaves null.
        if (edit != null && edit.GetPropertyValueOrDefault<ListSourceDataController>("DataAdapter") is { } dataController)
        {
          string newStringValue = (string)value;
          value = dataController.ListSource.OfType<object>().FirstOrDefault(item => item.GetPropertyValue<string>(edit.DisplayMember) == newStringValue)?.GetPropertyValueOrDefault<object>(edit.ValueMember);
        }
      }

      // The value goes straight to the data source row by reflection and does not pass through the
      // editor.
      dataSource[rowId].SetPropertyValue(propertyName, value);
      bool entered = TryPressEnter(view.ActiveEditor);
      // Without an active editor that handles Enter, the grid's RaiseEditorKeyDown is called with
      // Return instead.
      if (!entered)
        view.GridControl.Invoke("RaiseEditorKeyDown", new KeyEventArgs(Keys.Return));

      return null;
    }

    private static object SetValueOfDataGridViewCell(DataGridView view, int rowId, string propertyName, object value)
    {
      // Only a KeyDown handler already registered under keyDownEventId is raised with Return;
      // without one, only the cell value changes.
      view[propertyName, rowId].Value = value;
      (view.GetPropertyValue<EventHandlerList>("Events")[keyDownEventId] as KeyEventHandler)?.Invoke(view, new KeyEventArgs(Keys.Return));

      return null;
    }

    private static CodedUiTable GetGridControlContent(ColumnView view)
    {
      // A data source that can convert itself is used as is; otherwise the view's rows, taken by
      // row handle 0 to RowCount - 1, are exported.
      var result = view.GridControl.DataSource.TryConvert();
      if (result != null)
        return result;
      return ExportToDataTable(Enumerable.Range(0, view.RowCount).Select(view.GetRow), (view.GridControl.DataSource as IBindingSource)).ToCodedUiTable();
    }

    private static int SetGridControlContent(ColumnView view, CodedUiTable values)
    {
      // Only data sources that can apply a table are supported; the int result exists so the
      // method fits ExecuteForGrid.
      var convertible = view.GridControl.DataSource.TryGetConvertible();
      if (convertible != null)
      {
        convertible.Apply(values);
        return 0;
      }

      throw new NotSupportedException(FormErrors.CodedUiTestUnknownGridControlType.FormatWith(view.GetType(), view.Name));
    }

    private static IJaltaliaConvertible<CodedUiTable> TryGetConvertible(this object dataSource)
    {
      // Nested BindingSources are unwrapped until the innermost data source is reached.
      while (dataSource is BindingSource bindingSource)
        dataSource = bindingSource.DataSource;

      return dataSource as IJaltaliaConvertible<CodedUiTable>;
    }

    internal static CodedUiTable TryConvert(this object dataSource)
    {
      var convertible = dataSource.TryGetConvertible();
      // Null when the data source cannot convert itself.
      return convertible?.Convert();
    }

    private static CodedUiTable GetDataGridViewContent(DataGridView view)
    {
      CodedUiTable result = new CodedUiTable();
      // Columns take their names from DataPropertyName, so unbound columns get empty names.
      result.Columns.Add(view.Columns.OfType<DataGridViewColumn>()
        .Select(column => new CodedUiColumn(column.DataPropertyName, column.HeaderText, column.ReadOnly)));

      // Each row keeps its cell values in column order and its position as Index.
      result.Rows.Add(view.Rows.OfType<DataGridViewRow>().Select((row, index) =>
        new CodedUiRow(
          row.Cells.OfType<DataGridViewCell>().Select(cell => cell.Value).ToList(), result) { Index = index }));
      return result;
    }

    private static GridColumn GetGridColumn(ColumnView view, string propertyName)
    {
      // Columns are looked up by name, and a name with no column throws
      // ArgumentOutOfRangeException.
      GridColumn column = view.Columns[propertyName];
      if (column != null)
        return column;

      throw new ArgumentOutOfRangeException(nameof(propertyName), FormErrors.CodedUiTestPropertyForColumnNotFound.FormatWith(propertyName));
    }

    private static DataGridViewColumn GetGridColumn(DataGridView view, string propertyName)
    {
      DataGridViewColumn column = view.Columns[propertyName];
      if (column != null)
        return column;

      throw new ArgumentOutOfRangeException(nameof(propertyName), FormErrors.CodedUiTestPropertyForColumnNotFound.FormatWith(propertyName));
    }

    private static DataTable ExportToDataTable(this IEnumerable items, IBindingSource fallbackBindingSource)
    {
      // Only browsable properties whose types TypeInfo counts as primitive become columns; the
      // export is called by reflection because the element type is known only at run time.
      items = ConvertEnumerableToList((items).EnsureNotNull(), fallbackBindingSource);
      Type itemType = LinqQueryHelper.GetElementType(items.GetType());
      var browsable = new HashSet<string>(
        TypeDescriptor.GetProperties(itemType).Cast<PropertyDescriptor>().Where(property => property.IsBrowsable)
          .Select(property => property.Name));
      List<PropertyMapping> propertyMappings = itemType.GetProperties().Where(property =>
          browsable.Contains(property.Name) && TypeInfo.Get(property.PropertyType).IsPrimitiveType)
        .Select(property => new PropertyMapping(property.Name)).ToList();

      return typeof(Data.DataTableExtensions).InvokeGeneric<DataTable>(nameof(Data.DataTableExtensions.ExportToDataTable), new[] { itemType }, items, propertyMappings).EnsureNotNull();
    }

    private static IEnumerable ConvertEnumerableToList(IEnumerable items, IBindingSource fallbackBindingSource)
    {
      // Arrays and lists are returned unchanged.
      if (items.GetType().IsArray || items is IList)
        return items;

      // An empty sequence gives an empty array of the binding source's item type when known, or
      // else of PrimitiveWrapper<string>, so a column set can still be derived.
      if (!items.OfType<object>().Any())
        return fallbackBindingSource?.ListItemType != null ? Array.CreateInstance(fallbackBindingSource.ListItemType, 0) : Array.Empty<PrimitiveWrapper<string>>();

      Type elementType = LinqQueryHelper.GetElementType(items.GetType());
      // For an untyped sequence the first item's run-time type becomes the element type, and
      // OfType then drops items of other types.
      if (elementType == typeof(object))
        elementType = items.OfType<object>().FirstOrDefault()?.GetType();

      if (elementType == null)
        return Array.Empty<PrimitiveWrapper<string>>();

      Type[] typeArguments = { elementType };
      object[] parameters = { items };

      // OfType and ToList are called generically by reflection, which gives a typed List of the
      // element type.
      parameters[0] = typeof(Enumerable).InvokeGeneric<IEnumerable>(nameof(Enumerable.OfType), typeArguments, parameters).EnsureNotNull();
      return typeof(Enumerable).InvokeGeneric<IEnumerable>(nameof(Enumerable.ToList), typeArguments, parameters).EnsureNotNull();
    }

    public static void InitializeMailer()
    {
      // Earlier captured mails are cleared first, so each test starts with an empty list.
      MailClient.Mails.Clear();
      SmtpMailer.Initialize(() => MailClient);
      OutlookMailer.Initialize(MailClient);
    }

    internal static string ExecuteRequest(string requestName, string requestContent, RequestCallingType executionType)
    {
      // The request type is resolved by name and throws if it cannot be found; the content is
      // deserialized into that type.
      IRequestBase request = (IRequestBase)SerializationHelper.ToObject(Type.GetType(requestName, true), requestContent);
      switch (executionType)
      {
        case RequestCallingType.Async:
          // Asynchronous execution returns only the request's id; the synchronous and local kinds
          // return the result as a string.
          return request.ExecuteAsync().Id;
        case RequestCallingType.Sync:
          return StringConvert.ToString(request.ExecuteSync());
        case RequestCallingType.Local:
          return StringConvert.ToString(request.ExecuteLocal());
      }

      throw BasicExceptionBuilder.SwitchClauseDefaultError(executionType);
    }

    internal static void RegisterModalCallback(object callback)
    {
      // Each call replaces the callback, but the modal events are subscribed only once.
      CodedUiHelper.callback = callback;
      if (!areApplicationEventsSet)
      {
        areApplicationEventsSet = true;
        Application.EnterThreadModal += EnterThreadModal;
        Application.LeaveThreadModal += LeaveThreadModal;
      }
    }

    private static void LeaveThreadModal(object sender, EventArgs e) => Application.RemoveMessageFilter(filter);

    private static void EnterThreadModal(object sender, EventArgs e)
    {
      // The filter is reset each time the thread turns modal, then added for the length of the
      // modal state.
      filter.Reset();
      Application.AddMessageFilter(filter);
    }

    private static void ModalFormActivated(string formName, string message)
    {
      // The callback is late-bound; a null callback is skipped by the null-conditional call.
      try
      {
        ((dynamic)callback)?.ModalFormDisplayed(formName, message);
      }
      catch (COMException exception) when (exception.HResult == rpcServerUnavailable)
      {
        // When the callback's server is gone, the callback is dropped and the modal events are
        // unsubscribed, so a later RegisterModalCallback subscribes again.
        areApplicationEventsSet = false;
        callback = null;
        Application.EnterThreadModal -= EnterThreadModal;
        Application.LeaveThreadModal -= LeaveThreadModal;
      }
    }

    public static void ClickNavBarItem(string formName, string navBarName, string navBarItemCaption, bool ignoreModal)
    {
      NavBarControl navBar = GetControl(formName, navBarName, ignoreModal).EnsureIs<NavBarControl>();

      // The first item with the exact caption is clicked through its first link; a missing link
      // fails in EnsureNotNull.
      NavBarItem barItem = navBar.Items.FirstOrDefault(item => item.Caption == navBarItemCaption);
      if (barItem != null)
      {
        barItem.Links.FirstOrDefault().EnsureNotNull().PerformClick();
        return;
      }

      throw new ArgumentOutOfRangeException(nameof(navBarItemCaption), FormErrors.CodedUiTestControlNotFound.FormatWith(navBarItemCaption));
    }

    public static void SetActiveTabPage(string formName, string tabbedControlGroupName, string tabSheetName, bool ignoreModal)
    {
      // The tab sheet is found on the form by field name and then selected.
      ExecuteCore(formName, tabbedControlGroupName, tabSheetName, (setter, form, tabGroup, sheetName) =>
      {
        setter.SetTabPage(form, tabGroup, tabSheetName);
        return 0;
      }, ignoreModal);
    }

    public static bool IsTabPageEnabled(string formName, string tabbedControlGroupName, string tabSheetName, bool ignoreModal)
    {
      // IsEnabled reads the sheet field from the form; wizard pages always count as enabled.
      return ExecuteCore(formName, tabbedControlGroupName, tabSheetName, (setter, form, tabGroup, sheetName) => setter.IsEnabled(form, tabSheetName), ignoreModal);
    }

    public static string GetActiveTabPageName(string formName, string tabbedControlGroupName, bool ignoreModal)
    {
      // No sheet name is needed to read the current page name.
      return ExecuteCore(formName, tabbedControlGroupName, (string)null, (setter, form, tabGroup, sheetName) => setter.GetCurrentTabPageName(tabGroup), ignoreModal);
    }

    private static TResult ExecuteCore<TResult>(string formName, string tabbedControlGroupName, string tabSheetName, Func<ITabPageSetter, Form, object, string, TResult> execute, bool ignoreModal)
    {
      Form form = GetForm(formName, ignoreModal);

      // The tab group is read from the form field of that name and dispatched to the first setter
      // that accepts its type.
      object tabGroup = form.GetFieldValue<object>(tabbedControlGroupName);
      ITabPageSetter setter = tabPageSetters.FirstOrDefault(item => item.Matches(tabGroup));
      if (setter == null)
        throw new ArgumentOutOfRangeException(nameof(tabbedControlGroupName), FormErrors.CodedUiTestUnknownTabControlType.FormatWith(tabGroup?.GetType(), tabbedControlGroupName));

      return execute(setter, form, tabGroup, tabSheetName);
    }

    public static void CheckTreeNode(string formName, string treeName, string path, string userControlName, bool ignoreModal)
    {
      TreeListNode node = GetTreeNode(formName, treeName, path, userControlName, ignoreModal);

      // The node is scrolled into view and selected before the check is simulated.
      node.TreeList.MakeNodeVisible(node);
      node.Selected = true;
      // The target state is computed before OnCheckNode runs, so the last assignment leaves the
      // node toggled from its state on entry, whatever OnCheckNode did to it.
      bool value = !node.Checked;
      // The tree list handler's internal control state is reached by reflection, and its
      // OnCheckNode runs the check handling for this node.
      node.TreeList.GetPropertyValue<TreeListHandler>("Handler").EnsureNotNull().InvokeGeneric<TreeListHandler.TreeListControlState>("GetControlState", new[] { typeof(TreeListHandler.TreeListControlState) })
        .EnsureNotNull().Invoke("OnCheckNode", node);
      node.Checked = value;
    }

    public static bool IsTreeNodeChecked(string formName, string treeName, string path, string userControlName)
    {
      TreeListNode node = GetTreeNode(formName, treeName, path, userControlName, true);
      return node.Checked;
    }

    private static TreeListNode GetTreeNode(string formName, string treeName, string path, string userControlName, bool ignoreModal)
    {
      // The tree may sit inside a user control, and the name must lead to a TreeList.
      TreeList tree = GetControl(formName, userControlName, treeName, ignoreModal) as TreeList;
      if (tree == null)
        throw new ArgumentOutOfRangeException(nameof(treeName), FormErrors.CodedUiTestTreeNotFound.FormatWith(treeName));

      // Segments are matched by display text level by level, starting from the root nodes.
      // Example: "A/B/C" failing at "B" reports "A/B" as the unknown node.
      var names = path.EnsureNotNullOrEmpty().Split("/");
      TreeListNode node = null;
      for (int nameIndex = 0; nameIndex < names.Length; nameIndex++)
      {
        string name = names[nameIndex];
        node = (node?.Nodes ?? tree.Nodes).FirstOrDefault(n => n.GetDisplayText() == name) 
               ?? throw new ArgumentOutOfRangeException(nameof(treeName), FormErrors.CodedUiTestUnknownTreeNode.FormatWith(names.Take(nameIndex + 1).ToString("/")));
      }

      return node.EnsureNotNull();
    }

    /// <summary>
    /// Adapts one tab control type to ITabPageSetter through three delegates: select a page, test
    /// whether it is enabled, and read the selected page's name.
    /// </summary>
    private class TabPageSetter<TTabControl, TTabSheet> : ITabPageSetter where TTabControl : class
    {
      private readonly Action<TTabControl, TTabSheet> setSelectedTab;
      private readonly Func<TTabSheet, bool> isEnabled;
      private readonly Func<TTabControl, string> getCurrentTabSheetName;

      internal TabPageSetter(Action<TTabControl, TTabSheet> setSelectedTab, Func<TTabSheet, bool> isEnabled, Func<TTabControl, string> getCurrentTabSheetName)
      {
        this.setSelectedTab = setSelectedTab;
        this.isEnabled = isEnabled;
        this.getCurrentTabSheetName = getCurrentTabSheetName;
      }

      /// <summary>
      /// Matching is by run-time type, so subclasses of TTabControl match too.
      /// </summary>
      public bool Matches(object tabGroup) => tabGroup is TTabControl;

      public void SetTabPage(Form form, object tabGroup, string tabSheetName)
      {
        // Sheets are found as form fields named tabSheetName.
        setSelectedTab((TTabControl)tabGroup, form.GetFieldValue<TTabSheet>(tabSheetName));
      }

      public bool IsEnabled(Form form, string tabSheetName)
      {
        return isEnabled(form.GetFieldValue<TTabSheet>(tabSheetName));
      }

      public string GetCurrentTabPageName(object tabGroup)
      {
        return getCurrentTabSheetName((TTabControl)tabGroup);
      }
    }

    /// <summary>
    /// Common operations used by ExecuteCore for tab containers of different types.
    /// </summary>
    private interface ITabPageSetter
    {
      bool Matches(object tabGroup);

      void SetTabPage(Form form, object tabGroup, string tabSheetName);

      bool IsEnabled(Form form, string tabSheetName);

      string GetCurrentTabPageName(object tabGroup);
    }

    /// <summary>
    /// Handles wizard controls by type name and reflection instead of a compile-time type.
    /// </summary>
    private class WizardTabPageSetter : ITabPageSetter
    {
      public bool Matches(object tabGroup) => tabGroup.GetType().Name == "WizardControl";

      /// <summary>
      /// The page is chosen by setting SelectedPage by reflection to the form field named
      /// tabSheetName.
      /// </summary>
      public void SetTabPage(Form form, object tabGroup, string tabSheetName) => 
        tabGroup.SetPropertyValue("SelectedPage", form.GetFieldValue<object>(tabSheetName));

      public bool IsEnabled(Form _, string __) => true;

      /// <summary>
      /// Null when no page is selected.
      /// </summary>
      public string GetCurrentTabPageName(object tabGroup) => tabGroup.GetPropertyValue<Control>("SelectedPage")?.Name;
    }
  }
}
