/*
 * Shows a modal input box that asks for one value and returns it together with the button the user
 * pressed. The static ShowDialog<T> builds the form through the private constructor, which picks
 * one editor (check box, date, month-year date, single-line or multi-line text) from T's type code
 * and hides the layout items of all the others. Buttons are labelled and wired by
 * UpdateDialogButtons; each click stores its result and closes the form. After the modal loop
 * ends, ShowDialog<T> reads the value back from the same editor the constructor chose. When a
 * value is required, the first button stays disabled while the editor is empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Data.Mask;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;

using Jaltalia.Diagnostics;
using Jaltalia.Message;
using Jaltalia.Serialization;
using Jaltalia.Windows.Forms.Controls;


namespace Jaltalia.Windows.Forms.Dialogs
{
  public sealed partial class InputBoxForm : XtraForm
  {
    /// <summary>
    /// Wraps caption texts as "{0}:", so a label text "Start" is shown as "Start:".
    /// </summary>
    private const string labelFormat = "{0}:";

    /// <summary>
    /// Set once in the constructor's type switch to bool, DateTime or string;
    /// Control_EditValueChanging uses it to choose between an empty-string check and a null check.
    /// </summary>
    private readonly Type dataType;
    /// <summary>
    /// Read by the Set* editor methods, so it has to be assigned before the constructor's type
    /// switch calls them.
    /// </summary>
    private readonly bool isResultValueRequired;


    /// <summary>
    /// Starts with Cancel as the result, so closing the form any way other than a wired button
    /// reports Cancel.
    /// </summary>
    public InputBoxForm()
    {
      InitializeComponent();
      JaltaliaDialogResult = JaltaliaDialogResult.Cancel;
    }


    private InputBoxForm(string text,
                         string caption,
                         string labelText,
                         JaltaliaMessageButtons buttons,
                         JaltaliaMessageIcon icon,
                         Type editType,
                         object resultValue,
                         string button1Text,
                         string button2Text,
                         string button3Text,
                         MaskType maskType,
                         string editMask,
                         bool isMultilineText,
                         bool isMonthDate,
                         bool isResultValueRequired,
                         Func<Rectangle, Point> getPosition,
                         string hyperlinkText,
                         SkinStyle skinStyle) :
      this()
    {
      Text = caption;
      descriptionLabelControl.Text = text;
      // Has to come before the switch below, because SetDateEdit, SetMonthYearDateEdit,
      // SetTextEdit and SetMemoEdit read this field to decide whether to hook EditValueChanging.
      this.isResultValueRequired = isResultValueRequired;

      if (skinStyle != null)
      {
        LookAndFeel.SetSkinStyle(skinStyle);
      }

      // Unwrapping Nullable makes bool and bool? both use the check box, and DateTime and
      // DateTime? both use a date editor. Every other type, such as int or decimal, falls to a
      // text editor and is converted back from the string in ShowDialog<T>.
      switch (Type.GetTypeCode(Nullable.GetUnderlyingType(editType) ?? editType))
      {
        case TypeCode.Boolean:
          dataType = typeof(Boolean);
          SetCheckEdit(labelText, (bool?)resultValue);
          break;
        case TypeCode.DateTime:
          dataType = typeof(DateTime);
          if (isMonthDate)
          {
            SetMonthYearDateEdit(labelText, (DateTime?)resultValue);
          }
          else
          {
            SetDateEdit(labelText, (DateTime?)resultValue);
          }
          break;
        default:
          dataType = typeof(string);
          if (isMultilineText)
          {
            // The initial value is turned into its string form, so the generic T of SetMemoEdit
            // and SetTextEdit is string here.
            SetMemoEdit(labelText, StringConvert.ToString(resultValue), maskType, editMask);
          }
          else
          {
            SetTextEdit(labelText, StringConvert.ToString(resultValue), maskType, editMask);
          }
          break;
      }

      // The designer creates the hyperlink item with visibility Never, so it only appears when
      // some text is passed in.
      if (!hyperlinkText.IsNullOrEmpty())
      {
        hyperlinkEdit.Text = hyperlinkText;
        hyperlinkLayoutControlItem.SetVisible(true);
      }

      // GetDialogIcon returns null for JaltaliaMessageIcon.None; in that case the 50-pixel image
      // column is hidden rather than left empty.
      var image = GetDialogIcon(icon);
      if (image != null)
      {
        imageLabelItem.Image = image.ToBitmap();
      }
      else
      {
        imageLabelItem.SetVisible(false);
      }

      UpdateDialogButtons(buttons, button1Text, button2Text, button3Text);

      // The callback receives the form's current bounds and returns the new top-left corner. It
      // runs inside the constructor, before the form is shown.
      if (getPosition != null)
      {
        Location = getPosition(this.Bounds);
      }
    }


    /// <summary>
    /// Written only by CloseWithResult; it keeps the Cancel value set by the public constructor
    /// until one of the wired buttons is clicked.
    /// </summary>
    public JaltaliaDialogResult JaltaliaDialogResult { get; private set; }


    public static JaltaliaDialogResult ShowDialog<T>(string text,
                                                  string caption,
                                                  string labelText,
                                                  JaltaliaMessageButtons buttons,
                                                  JaltaliaMessageIcon icon,
                                                  ref T resultValue,
                                                  string button1Text = null,
                                                  string button2Text = null,
                                                  string button3Text = null,
                                                  MaskType maskType = MaskType.None,
                                                  string editMask = null,
                                                  IWin32Window parent = null,
                                                  bool isMultilineText = false,
                                                  bool isMonthDate = false,
                                                  bool isResultValueRequired = false,
                                                  Func<Rectangle, Point> getLocation = null,
                                                  string hyperlinkText = null,
                                                  SkinStyle skinStyle = null)
    {
      // The using block disposes the form after its editors have been read, so the value is still
      // available when the switch below runs.
      using (var form = new InputBoxForm(text,
                                          caption,
                                          labelText,
                                          buttons,
                                          icon,
                                          typeof(T),
                                          resultValue,
                                          button1Text,
                                          button2Text,
                                          button3Text,
                                          maskType,
                                          editMask,
                                          isMultilineText,
                                          isMonthDate,
                                          isResultValueRequired,
                                          getLocation,
                                          hyperlinkText,
                                          skinStyle))
      {

        form.ShowDialog(parent);

        // Must follow the same type-code mapping as the constructor, so that the value is read
        // from the editor that was actually shown. The ref value is overwritten whichever button
        // closed the form; callers should check the returned result.
        switch (Type.GetTypeCode(Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)))
        {
          case TypeCode.Boolean:
            resultValue = (T)form.checkEdit.EditValue;
            break;

          case TypeCode.DateTime:
            // A cleared editor gives a null EditValue, and the cast to T only succeeds when T is
            // DateTime?.
            resultValue = isMonthDate ? (T)form.monthYearDateEdit.EditValue : (T)form.dateEdit.EditValue;
            break;

          default:
            var strResultValue = isMultilineText ? form.memoEdit.Text : form.textEdit.Text;
            // Whitespace-only input counts as no input: for example "   " is passed to
            // StringConvert.ToValue<T> as null, not as a string of spaces.
            resultValue = StringConvert.ToValue<T>(strResultValue.IsNullOrWhiteSpace() ? null : strResultValue);
            break;
        }

        return form.JaltaliaDialogResult;
      }
    }


    /// <summary>
    /// The buttons are placed left to right as button1, button2, button3. Each case labels the
    /// buttons it uses, falling back to the FormMessages texts when no caption is given, and hides
    /// the layout items of unused buttons. An unknown value throws.
    /// </summary>
    internal void UpdateDialogButtons(JaltaliaMessageButtons buttons, string button1Text = null, string button2Text = null, string button3Text = null)
    {
      switch (buttons)
      {
        case JaltaliaMessageButtons.AbortRetryIgnore:
          UpdateButton(button1, button1Text ?? FormMessages.MessageButtonCancelText, JaltaliaDialogResult.Cancel);
          UpdateButton(button2, button2Text ?? FormMessages.MessageButtonRetryText, JaltaliaDialogResult.Retry);
          UpdateButton(button3, button3Text ?? FormMessages.MessageButtonIgnoreText, JaltaliaDialogResult.Ignore);
          break;
        case JaltaliaMessageButtons.Ok:
          UpdateButton(button1, button1Text ?? FormMessages.MessageButtonOkText, JaltaliaDialogResult.Ok);
          button2LayoutControlItem.SetVisible(false);
          button3LayoutControlItem.SetVisible(false);
          break;
        case JaltaliaMessageButtons.OkCancel:
          UpdateButton(button1, button1Text ?? FormMessages.MessageButtonOkText, JaltaliaDialogResult.Ok);
          UpdateButton(button2, button2Text ?? FormMessages.MessageButtonCancelText, JaltaliaDialogResult.Cancel);
          button3LayoutControlItem.SetVisible(false);
          break;
        case JaltaliaMessageButtons.RetryCancel:
          UpdateButton(button1, button1Text ?? FormMessages.MessageButtonRetryText, JaltaliaDialogResult.Retry);
          UpdateButton(button2, button2Text ?? FormMessages.MessageButtonCancelText, JaltaliaDialogResult.Cancel);
          button3LayoutControlItem.SetVisible(false);
          break;
        case JaltaliaMessageButtons.YesNo:
          UpdateButton(button1, button1Text ?? FormMessages.MessageButtonYesText, JaltaliaDialogResult.Yes);
          UpdateButton(button2, button2Text ?? FormMessages.MessageButtonNoText, JaltaliaDialogResult.No);
          button3LayoutControlItem.SetVisible(false);
          break;
        case JaltaliaMessageButtons.YesNoCancel:
          UpdateButton(button1, button1Text ?? FormMessages.MessageButtonYesText, JaltaliaDialogResult.Yes);
          UpdateButton(button2, button2Text ?? FormMessages.MessageButtonNoText, JaltaliaDialogResult.No);
          UpdateButton(button3, button3Text ?? FormMessages.MessageButtonCancelText, JaltaliaDialogResult.Cancel);
          break;
        default:
          throw BasicExceptionBuilder.SwitchClauseDefaultError(buttons);
      }
    }


    private void UpdateButton(SimpleButton button, string text, JaltaliaDialogResult dialogResult)
    {
      button.Text = text;
      // Each call adds another Click handler, so calling UpdateDialogButtons again on the same
      // form adds handlers instead of replacing the earlier ones.
      button.Click += (sender, args) => CloseWithResult(dialogResult);
    }


    private void CloseWithResult(JaltaliaDialogResult dialogResult)
    {
      // Setting the result before Close means that ShowDialog<T> reads the new value once the
      // modal loop returns.
      JaltaliaDialogResult = dialogResult;
      Close();
    }


    /// <summary>
    /// Maps the message icon to a system icon. None yields null, which the constructor treats as
    /// "hide the image item"; any other value outside the listed ones throws.
    /// </summary>
    private static Icon GetDialogIcon(JaltaliaMessageIcon icon) =>
      icon switch
      {
        JaltaliaMessageIcon.Error => SystemIcons.Error,
        JaltaliaMessageIcon.Information => SystemIcons.Information,
        JaltaliaMessageIcon.None => null,
        JaltaliaMessageIcon.Question => SystemIcons.Question,
        JaltaliaMessageIcon.Warning => SystemIcons.Warning,
        _ => throw BasicExceptionBuilder.SwitchClauseDefaultError(icon)
      };


    private void SetDateEdit(string labelText, DateTime? defaultValue)
    {
      // Hides the layout items of every other editor kind, so only the date row and its spacer
      // remain in the layout.
      checkEmptySpaceItem.Visibility = checkLayoutControlItem.Visibility = monthYearEmptySpaceItem.Visibility = monthYearLayoutControlItem.Visibility = textLayoutControlItem.Visibility = memoLayoutControlItem.Visibility = LayoutVisibility.Never;

      dateEdit.EditValue = defaultValue;

      if (labelText.IsNullOrEmpty())
      {
        dateLayoutControlItem.TextVisible = false;
      }
      else
      {
        dateLayoutControlItem.Text = labelFormat.FormatWith(labelText);
      }

      // With a required value, button1 (also triggered by Enter in the text editor) starts
      // disabled when there is no initial date and is then kept in step by
      // Control_EditValueChanging.
      if (isResultValueRequired)
      {
        dateEdit.EditValueChanging += Control_EditValueChanging;
        button1.Enabled = defaultValue.HasValue;
      }
    }


    private void SetMonthYearDateEdit(string labelText, DateTime? defaultValue)
    {
      // Same as SetDateEdit but keeps the month-year row, whose editor the designer sets up with
      // the "y" mask and a year calendar view.
      checkEmptySpaceItem.Visibility = checkLayoutControlItem.Visibility = dateEmptySpaceItem.Visibility = dateLayoutControlItem.Visibility = textLayoutControlItem.Visibility = memoLayoutControlItem.Visibility = LayoutVisibility.Never;

      monthYearDateEdit.EditValue = defaultValue;

      if (labelText.IsNullOrEmpty())
      {
        monthYearLayoutControlItem.TextVisible = false;
      }
      else
      {
        monthYearLayoutControlItem.Text = labelFormat.FormatWith(labelText);
      }

      if (isResultValueRequired)
      {
        monthYearDateEdit.EditValueChanging += Control_EditValueChanging;
        button1.Enabled = defaultValue.HasValue;
      }
    }


    private void SetCheckEdit(string labelText, bool? defaultValue)
    {
      dateEmptySpaceItem.Visibility = dateLayoutControlItem.Visibility = monthYearEmptySpaceItem.Visibility = monthYearLayoutControlItem.Visibility = textLayoutControlItem.Visibility = memoLayoutControlItem.Visibility = LayoutVisibility.Never;

      // A null value is passed straight to EditValue; no required-value check is hooked up for the
      // check box.
      checkEdit.EditValue = defaultValue;

      // The label text becomes the check box's own caption, because its layout item hides the item
      // caption.
      checkEdit.Text = labelText;
    }


    /// <summary>
    /// Maps a MaskType to the mask manager type that is assigned to the editor. None returns null,
    /// Custom throws, and any unlisted value throws with its name as the message.
    /// </summary>
    private static Type GetMaskManager(MaskType maskType)
    {
      switch (maskType)
      {
        case MaskType.None:
          return null;

        case MaskType.DateTime:
        case MaskType.DateTimeAdvancingCaret:
          return typeof(DateTimeMaskManager);

        case MaskType.Numeric:
          return typeof(NumericMaskManager);

        case MaskType.RegEx:
          return typeof(RegExpMaskManager);

        case MaskType.Regular:
          return typeof(RegularMaskManager);

        case MaskType.Simple:
          return typeof(SimpleMaskManager);

        case MaskType.TimeSpan:
        case MaskType.TimeSpanAdvancingCaret:
          return typeof(TimeSpanMaskManager);

        case MaskType.Custom:
          throw new NotSupportedException();

        default:
          throw new NotSupportedException(maskType.ToString());
      }
    }


    private void SetTextEdit<T>(string labelText, T defaultValue, MaskType maskType, string editMask)
    {
      checkEmptySpaceItem.Visibility = checkLayoutControlItem.Visibility = dateEmptySpaceItem.Visibility = dateLayoutControlItem.Visibility = monthYearEmptySpaceItem.Visibility = monthYearLayoutControlItem.Visibility = memoLayoutControlItem.Visibility = LayoutVisibility.Never;

      textEdit.EditValue = defaultValue;

      // The manager type is set before the mask expression, and editMask may be null when no mask
      // type is given.
      textEdit.Properties.MaskSettings.MaskManagerType = GetMaskManager(maskType);
      textEdit.Properties.MaskSettings.MaskExpression = editMask;

      // Moves the caret to the end the first time the editor gets focus; see TextEdit_GotFocus.
      textEdit.GotFocus += TextEdit_GotFocus;

      if (labelText.IsNullOrEmpty())
      {
        textLayoutControlItem.TextVisible = false;
      }
      else
      {
        textLayoutControlItem.Text = labelFormat.FormatWith(labelText);
      }

      if (isResultValueRequired)
      {
        textEdit.EditValueChanging += Control_EditValueChanging;
        // Disabled when the initial text is null or empty, for example when ShowDialog<string> is
        // called with a null ref value.
        button1.Enabled = !((defaultValue as string).IsNullOrEmpty());
      }
    }


    private void TextEdit_GotFocus(object sender, EventArgs e)
    {
      ExceptionMonitor.TryAsync(async () =>
      {
        // Unsubscribes first, so only the first focus moves the caret and later focus changes keep
        // the user's selection.
        textEdit.GotFocus -= TextEdit_GotFocus;
        // Yield lets the rest of the body run after the current focus handling has returned, so
        // the caret position set below is applied last.
        await Task.Yield();

        // Puts the caret after the last character with nothing selected: for the text "abc" the
        // start becomes 3, and for null text it becomes 0.
        textEdit.SelectionStart = textEdit.Text?.Length ?? 0;
        textEdit.SelectionLength = 0;
      });
    }


    private void SetMemoEdit<T>(string labelText, T defaultValue, MaskType maskType, string editMask)
    {
      checkEmptySpaceItem.Visibility = checkLayoutControlItem.Visibility = dateEmptySpaceItem.Visibility = dateLayoutControlItem.Visibility = monthYearEmptySpaceItem.Visibility = monthYearLayoutControlItem.Visibility = textLayoutControlItem.Visibility = LayoutVisibility.Never;

      memoEdit.EditValue = defaultValue;

      memoEdit.Properties.MaskSettings.MaskManagerType = GetMaskManager(maskType);
      memoEdit.Properties.MaskSettings.MaskExpression = editMask;

      // A MaxSize width of 0 leaves the width free, while the height of the spacer above the
      // buttons is capped at 16 pixels, so extra vertical space goes to the memo editor.
      emptySpaceItemAboveButtons.MaxSize = new Size(0, 16);
      emptySpaceItemAboveButtons.SizeConstraintsType = SizeConstraintsType.Custom;

      if (labelText.IsNullOrEmpty())
      {
        memoLayoutControlItem.TextVisible = false;
      }
      else
      {
        memoLayoutControlItem.Text = labelFormat.FormatWith(labelText);
      }

      if (isResultValueRequired)
      {
        memoEdit.EditValueChanging += Control_EditValueChanging;
        button1.Enabled = !((defaultValue as string).IsNullOrEmpty());
      }
    }


    private void Control_EditValueChanging(object sender, ChangingEventArgs e)
    {
      // For strings an empty value disables button1. For dates only null disables it, so any
      // chosen date is accepted.
      button1.Enabled = dataType == typeof(string) ? !(e.NewValue as string).IsNullOrEmpty() : e.NewValue != null;
    }


    private void textEdit_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Character 13 is Enter; pressing it in the single-line editor clicks the first button, the
      // same as clicking it with the mouse.
      if ((e.KeyChar == Convert.ToChar(13)))
      {
        button1.PerformClick();
      }
    }
  }
}
