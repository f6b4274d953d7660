#nullable disable

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Design;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;
using Jaltalia.Components;
using Jaltalia.Extensions;
using Jaltalia.Reflection;

namespace Jaltalia.Windows.Forms.Controls;

/// <summary>
/// Kombinationsfeld mit Text-Eingabe zur Auswahl aus einer Liste von Lookup-Feldern.
/// </summary>
[ToolboxItem(true)]
public class SelectorLookupEdit : LookUpEdit
{
    private enum PopupCloseReason
    {
        None,
        MouseClick,
        Enter
    }

    private string textOnEnter;
    private bool keepUnknownValueOnClick;
    private PopupCloseReason popupCloseReason = PopupCloseReason.None;
    private bool wasKeyboardSelectionInPopup;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectorLookupEdit"/> class.
    /// </summary>
    public SelectorLookupEdit()
    {
        EnterMoveNextControl = true;
    }

    /// <summary>
    /// TAB reagiert normalerweise anders, aber ein Control im Grid ist gleich anzusehen, wenn es IsTabStop = false,
    /// also muss man ihm entgegen kommen (sonst springt ein Tab in diesem Control mehrmals)
    /// </summary>
    [DefaultValue(true)]
    public override bool EnterMoveNextControl
    {
        get => base.EnterMoveNextControl;
        set => base.EnterMoveNextControl = value;
    }

    /// <summary>
    /// Ermöglicht die Eingabe von unbekannten Werten
    /// </summary>
    [DefaultValue(false)]
    [Description("Ermöglicht die Eingabe von unbekannten Werten")]
    public bool AllowUnknownValue { get; set; }

    /// <summary>
    /// Bei einem Mausklick während der Eingabe eines unbekannten Werts bleibt der Wert erhalten
    /// </summary>
    [DefaultValue(false)]
    [Description("Bei einem Mausklick während der Eingabe eines unbekannten Werts bleibt der Wert erhalten")]
    public bool KeepUnknownValueOnClick
    {
        get => AllowUnknownValue && keepUnknownValueOnClick;
        set => keepUnknownValueOnClick = value;
    }

    /// <summary>
    /// Soll bei Auswahl eines Listenelements mit Enter sofort zum nächsten Control gesprungen werden?
    /// </summary>
    [DefaultValue(false)]
    [Description("Soll bei Auswahl eines Listenelements mit Enter sofort zum nächsten Control gesprungen werden?")]
    public bool QuickMoveNextControlOnEnter { get; set; }

    /// <summary>
    /// Gets the last text.
    /// </summary>
    public string LastText { get; private set; }

    /// <summary>
    /// Gets single editor name, used in LayoutControl.
    /// </summary>
    public override string EditorTypeName => "SelectorLookupEdit";

    /// <summary>
    /// Gets the specific properties used with this editor in Design View.
    /// </summary>
    [DXCategory(CategoryName.Properties)]
    [SmartTagSearchNestedProperties]
    [Description("Specifies settings specific to the current editor.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public new SelectorRepositoryItemLookupEdit Properties => base.Properties.EnsureIs<SelectorRepositoryItemLookupEdit>();

    /// <summary>
    /// Gets a value indicating whether a selection in the popup window is available.
    /// </summary>
    /// <value>True when the selection is available; otherwise, false.</value>
    public bool HasPopupSelection => (base.PopupForm?.SelectedIndex ?? -1) != -1;

    /// <summary>
    /// Gets the currently active popup form.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new Form PopupForm => base.PopupForm;

    /// <summary>
    /// Gets the column name used for the purpose of auto search.
    /// </summary>
    internal string AutoSearchColumnName
    {
        get
        {
            LookUpColumnInfo column = null;
            var searchColumnIndex = Properties.AutoSearchColumnIndex;
            if (searchColumnIndex >= 0 && searchColumnIndex < Properties.Columns.Count)
            {
                column = Properties.Columns[searchColumnIndex];
                if (!column.Visible)
                {
                    column = null;
                }
            }

            return column?.FieldName ?? Properties.DisplayMember;
        }
    }

    /// <inheritdoc cref="KeyEventHandler" />
    public event EventHandler<KeyEventArgs> EnterKeyDown;

    /// <inheritdoc/>
    protected override void CreateRepositoryItem()
    {
        SelectorRepositoryItemLookupEdit.RegisterCustomEdit();
        base.CreateRepositoryItem();
    }

    /// <inheritdoc/>
    protected override void ProcessText(KeyPressHelper helper, bool canImmediatePopup, char pressedKey, bool partialSearch)
    {
        helper.EnsureNotNull();
        LastText = helper.Text;

        // An empty text with an open popup accepts null directly and returns, so no search runs
        // for an entry whose display text is empty.
        if (LastText.IsNullOrEmpty() && PopupForm != null && Properties.AllowNullInput != DefaultBoolean.True)
        {
            // Dropdown ganz leeren (d.h. nicht irgendnen Eintrag mit DisplayMember="" suchen, sonst beim SelectorTextBoxItem RowParent=null zurückgeben)
            base.AcceptPopupValue(null);
            return;
        }

        var result = FindItemCore(LastText, partialSearch, null, out var hit);
        // The display text counts as valid only on an exact match in the display column; the
        // partial and not-matched branches below override this depending on whether a mask box is
        // available.
        this.SetFieldValue("isDisplayTextValid", result == TryFindItemResult.ExactMatchDisplayText);

        int? newSelectionStart = null;
        int? newSelectionLength = null;

        switch (result)
        {
            case TryFindItemResult.PartialMatch:
            case TryFindItemResult.ExactMatchOtherField:
                if (IsMaskBoxAvailable)
                {
                    AutoSearchText = LastText;
                    this.Invoke("MaskBoxTextModified");
                    newSelectionStart = helper.SelectionStart;
                    newSelectionLength = 0;
                    SelectionStart = newSelectionStart.Value;
                    SelectionLength = newSelectionLength.Value;
                }
                else
                {
                    AutoSearchText = LastText;
                    this.SetFieldValue("isDisplayTextValid", true);
                }

                break;

            case TryFindItemResult.NotMatched:
                if (IsMaskBoxAvailable)
                {
                    AutoSearchText = LastText;
                    this.Invoke("MaskBoxTextModified");
                    newSelectionStart = helper.SelectionStart;
                    newSelectionLength = 0;
                    SelectionStart = newSelectionStart.Value;
                    SelectionLength = newSelectionLength.Value;
                }
                else
                {
                    if (LastText.Length > 1)
                    {
                        // Without a mask box the text is reported as valid with the last typed
                        // character dropped, so "abc" searches as "ab" and a single character
                        // searches as empty.
                        AutoSearchText = LastText[..^1];
                    }
                    else
                    {
                        AutoSearchText = string.Empty;
                    }

                    this.SetFieldValue("isDisplayTextValid", true);
                }

                break;

            case TryFindItemResult.ExactMatchDisplayText:
                EditValue = hit;
                AutoSearchText = LastText;
                if (IsMaskBoxAvailable)
                {
                    this.Invoke("MaskBoxTextModified");

                    newSelectionStart = helper.GetCorrectedAutoSearchSelectionStart(Text, pressedKey);
                    var textLength = Text.Length;

                    // The selection covers the completed part of the display text: with "Ber"
                    // typed into "Berlin" and a start of 3, the length is 6 - 3 = 3.
                    newSelectionLength = newSelectionStart is not null
                        ? textLength - newSelectionStart
                        : null;
                    SelectionStart = newSelectionStart.Value;
                    SelectionLength = newSelectionLength.Value;
                }

                break;

            default:
                throw BasicExceptionBuilder.SwitchClauseDefaultError(result);
        }

        // The popup opens on every keystroke in AutoFilter mode, and otherwise only when both the
        // caller and the ImmediatePopup setting allow it.
        if ((canImmediatePopup && Properties.ImmediatePopup) || Properties.SearchMode == SearchMode.AutoFilter)
        {
            var wasOpen = IsPopupOpen;
            ShowPopup();

            if (PopupForm != null)
            {
                if (Properties.SearchMode != SearchMode.AutoFilter)
                {
                    AutoSearchText = string.Empty;
                }
                else if (result == TryFindItemResult.PartialMatch)
                {
                    // A partial match filters the popup by the typed text and also places that
                    // text into the popup's result value.
                    base.PopupForm.Filter.FilterPrefix = LastText;
                    PopupForm.Invoke("SetResultValue", LastText);
                }
                else
                {
                    // SelectorDropDownHost verwenden den FieldName, nicht der DisplayName, also dementsprechend den FilterPrefix hier auch einstellen
                    base.PopupForm.Filter.FilterPrefix = IsMaskBoxAvailable && !LastText.IsNullOrEmpty()
                        ? LastText
                        : GetAutoSearchTextFilter();
                }

                var searchMode = Properties.SearchMode;
                // With no search text left, the popup row is chosen from the current EditValue
                // through the ValueMember.
                if (AutoSearchText.IsNullOrEmpty())
                {
                    base.PopupForm.SelectedIndex = Properties.DataAdapter.FindValueIndex(Properties.ValueMember, EditValue);
                }

                if (!wasOpen && searchMode == SearchMode.OnlyInPopup)
                {
                    // Dadurch, dass der Text von außen geändert wurde, hat der LookupEdit den ersten Buchstaben nicht ins Popup eingetragen
                    // Das passiert erst beim Verlassen der Zelle und Neueröffnung
                    base.PopupForm.ProcessKeyPress(new KeyPressEventArgs(helper.CharValue));
                }
            }
        }

        // refresh layout instantly so that it updates when the text changed
        LayoutChanged();

        // Das Update auf v17.1 hat diese Komponente/Funktion der Popup-Suche verändert, sodass der TextBox-Text nach der Schlüsselcodesuche auf DisplayText gesetzt wird.
        //   Die Nutzer sind dadurch irritiert, dass ihre Suche während der Eingabe verändert wird, deshalb wird die Selektion hier wiederhergestellt.
        if (Text == LastText)
        {
            if (newSelectionStart.HasValue)
            {
                SelectionStart = newSelectionStart.Value;
            }

            if (newSelectionLength.HasValue)
            {
                SelectionLength = newSelectionLength.Value;
            }
        }
    }

    /// <summary>
    /// Search over the drop-down list. The first exact match wins and returns at once; a partial
    /// match is kept only when partialSearch is set, and only the first one found, while the scan
    /// goes on looking for an exact match. Empty text, a missing list or no columns give
    /// NotMatched.
    /// </summary>
    private TryFindItemResult FindItemCore(string text, bool partialSearch, int? partialIndex, out object hit)
    {
        hit = null;
        if (text.IsNullOrEmpty())
        {
            return TryFindItemResult.NotMatched;
        }

        // Both exact and partial comparisons are ordinal, ignoring case unless CaseSensitiveSearch
        // is set.
        var comparisonType = Properties.CaseSensitiveSearch
            ? StringComparison.Ordinal
            : StringComparison.OrdinalIgnoreCase;
        var searchList = GetSearchList();
        if (searchList == null || Properties.Columns.Any() == false)
        {
            return TryFindItemResult.NotMatched;
        }

        var valueProperty = GetPropertyDescriptor(Properties.ValueMember);
        var displayProperty = GetPropertyDescriptor(Properties.DisplayMember);

        IList<PropertyDescriptor> searchColumns;

        // SearchAllColumns compares against every visible column that has a descriptor; otherwise
        // only the auto-search column is used, falling back to DisplayMember.
        if (Properties.SearchAllColumns)
        {
            searchColumns = Properties.Columns
                .Where(column => column.Visible)
                .Select(column => GetPropertyDescriptor(column.FieldName))
                .WhereNotNull()
                .ToList();
        }
        else
        {
            var autoSearchProperty = GetPropertyDescriptor(AutoSearchColumnName);
            searchColumns = autoSearchProperty != null
                ? [autoSearchProperty]
                : null;
        }

        var partialMatchesSkipped = -1;
        if (!searchColumns.IsNullOrEmpty())
        {
            foreach (var element in searchList.OfType<object>())
            {
                foreach (var column in searchColumns)
                {
                    var columnText = Properties.GetValueDisplayText(Properties.ActiveFormat, column.GetValue(element));
                    if (text.Equals(columnText, comparisonType))
                    {
                        // With partialIndex n, the first n exact matches are skipped and the next
                        // one is taken, so 0 takes the first and 1 takes the second.
                        if (partialIndex.HasValue)
                        {
                            partialMatchesSkipped++;
                            if (partialMatchesSkipped < partialIndex)
                            {
                                continue;
                            }
                        }

                        // Without a ValueMember descriptor the list element itself serves as the
                        // value.
                        hit = valueProperty != null
                            ? valueProperty.GetValue(element)
                            : element;
                        // The result type depends on which column matched, so a hit in a
                        // non-display column is reported as ExactMatchOtherField.
                        return column == displayProperty
                            ? TryFindItemResult.ExactMatchDisplayText
                            : TryFindItemResult.ExactMatchOtherField;
                    }

                    if (partialSearch && hit == null &&
                        columnText?.Contains(text, comparisonType) == true)
                    {
                        hit = valueProperty != null
                            ? valueProperty.GetValue(element)
                            : element;
                    }
                }
            }
        }

        if (hit == null)
        {
            return TryFindItemResult.NotMatched;
        }

        return TryFindItemResult.PartialMatch;
    }

    private PropertyDescriptor GetPropertyDescriptor(string name) => Properties.DataAdapter.FindColumn(name)?.PropertyDescriptor;

    /// <summary>
    /// BindingSources nested in each other are unwrapped to the innermost list.
    /// </summary>
    private IEnumerable GetSearchList()
    {
        var searchList = (IEnumerable)((object)Properties.DataSourceForDropDown ?? Properties.DataSource);
        while (searchList is BindingSource bindingSource)
        {
            searchList = bindingSource.List;
        }

        // Sorting is applied only when SortColumnIndex is within the column range and that column
        // has a sort order set.
        if (searchList != null &&
            Properties.SortColumnIndex >= 0 && Properties.SortColumnIndex < Properties.Columns.Count)
        {
            var sortColumn = Properties.Columns[Properties.SortColumnIndex];
            if (sortColumn.SortOrder != ColumnSortOrder.None)
            {
                // The getter is built once and cached. It is not rebuilt if the sort column or the
                // element type changes later.
                getSortPropertyValue ??= GetSortPropertyValue(searchList, sortColumn.FieldName);

                var sortedList = searchList.OfType<object>();
                sortedList = sortedList.OrderBy(getSortPropertyValue);

                if (sortColumn.SortOrder == ColumnSortOrder.Descending)
                {
                    // Descending order reverses the ascending sort, so elements with equal keys
                    // also come out in reversed order.
                    sortedList = sortedList.Reverse();
                }

                searchList = sortedList;
            }
        }

        return searchList;
    }

    private Func<object, object> getSortPropertyValue;

    /// <summary>
    /// Builds a typed getter for the element type and property type through the generic method
    /// below, so the property is not read by reflection for every element.
    /// </summary>
    private static Func<object, object> GetSortPropertyValue(IEnumerable list, string propertyName)
    {
        var elementType = Jaltalia.Reflection.ReflectionExtensions.GetElementType(list.GetType());
        var property = elementType.GetPropertyInfo(propertyName, BindingFlags.Public | BindingFlags.Instance);
        return typeof(SelectorLookupEdit)
            .InvokeGeneric<Func<object, object>>(
              nameof(GetSortPropertyFunc), [elementType, property.PropertyType], property).EnsureNotNull();
    }

    private delegate TProperty GetStructValue<TStruct, TProperty>(ref TStruct element);

    private static Func<object, object> GetSortPropertyFunc<TElement, TProperty>(PropertyInfo property)
    {
        var getMethod = property.GetGetMethod().EnsureNotNull();
        // Getters on structs need the element passed by ref, so a boxed struct is first unboxed
        // into a local copy.
        if (property.DeclaringType.IsValueType)
        {
            var getValue = getMethod.CreateDelegate<GetStructValue<TElement, TProperty>>();
            return element =>
            {
                var structElement = (TElement)element;
                return getValue.Invoke(ref structElement);
            };
        }
        else
        {
            var getValue = getMethod.CreateDelegate<Func<TElement, TProperty>>();
            return element => getValue((TElement)element);
        }
    }

    /// <summary>
    /// Returns the auto-search column value of the row whose ValueMember equals the key, or the key
    /// itself when no row is found.
    /// </summary>
    private object GetValueByKey(object key)
    {
        // finde value über ValueMember und DataView, damit bei sortierten Properties der Ursprungs-Value (= Key) angezeigt wird
        // und nicht der im Dropdown angezeigte Text
        // https://www.devexpress.com/Support/Center/Question/Details/T955919/readonly-lookupedit-offsets-all-values-on-switching-focus-when-displaying-another-value-than#886012-entire-thread
        var rowHandle = Properties.DataAdapter.FindRowByValue(Properties.ValueMember, key);
        if (rowHandle == DevExpress.Data.DataController.InvalidRow)
        {
            return key;
        }

        return Properties.DataAdapter.GetValueAtIndex(AutoSearchColumnName, rowHandle);
    }

    /// <inheritdoc/>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        // A value of -1 marks that no caret position has to be restored after the base mouse
        // handling.
        var selectionStart = KeepUnknownValueOnClick && IsPopupOpen
            ? SelectionStart
            : -1;
        base.OnMouseDown(e);
        if (selectionStart >= 0)
        {
            // wie im PreviewKeyDown: wieder Text von LookupEdit selektieren, sodass der evtl. unbekannte eingegebene Wert bleibt
            // (evtl. könnte man dann auch wieder wie vorher mit reinspringen können ^^, wobei aus dem Popup auch gesprungen werden kann (wenn das Control Focus besitzt
            // Select erst, wenn der Text nicht Selektiert wurde, weil sonst der MouseDown Event nicht mehr stimmt (unter 14.2.5 sogar Exception)
            Select(selectionStart, 0);
        }
    }

    /// <inheritdoc/>
    public override void ShowPopup()
    {
        base.ShowPopup();

        // The handler is attached every time the popup is shown while KeepUnknownValueOnClick is
        // set.
        if (KeepUnknownValueOnClick && PopupForm != null)
        {
            // Popup hat kein MouseClick (siehe BaseLookupEditForm.OnLookUpMouseClick nutzt nur LookUpMouseClick über NewValueControl)
            PopupForm.MouseClick += PopupForm_MouseClick;
        }
    }

    private void PopupForm_MouseClick(object sender, MouseEventArgs e)
    {
        // Reihenfolge umgedreht
        // 1) Enter: OnPopupClosing (PopupForm) => OnHideControl (BasePopupEdit) => OnControlAcceptValue (PopupBaseEdit) => AcceptPopupValue
        // 2) MouseClick: OnHideControl => OnControlAcceptValue => AcceptPopupValue => OnPopupClosing => OnKeyDown
        // Da das behandelt wird in der schließenden Popup-Instanz(?), hilft's hier nicht, deswegen oben im AcceptPopupValue gleich den Wert restaurieren
        popupCloseReason = PopupCloseReason.MouseClick;
    }

    /// <inheritdoc/>
    protected override void AcceptPopupValue(object value)
    {
        // Texteingaben nehme ich anders an im Popup, aber bei der Anzeige soll ja nach Möglichkeit der Wert angezeigt werden
        value = ReviseSelectedValue(value, LastText, null);
        base.AcceptPopupValue(value);
    }

    /// <summary>
    /// When the current value's display text gives no exact match in the display column, the typed
    /// text is searched instead. A match there replaces the value; otherwise the value becomes
    /// DBNull unless unknown values are allowed, in which case it stays as it is.
    /// </summary>
    internal object ReviseSelectedValue(object value, string typedText, int? partialIndex)
    {
        // AcceptPopupValue kann auch was anderes als einen Key sein (der Code ist für SelectorTextBoxItem)
        var curHit = FindItemCore(
            // convert for databinding before compare. Otherwise a DateTime 19.07.2017 14:45:14 result in failing test
              Convert.ToString(GetValueByKey(value), CultureInfo.CurrentCulture), true, partialIndex, out var curSelectedHit);
        // This relies on the enum order: NotMatched and PartialMatch rank below
        // ExactMatchDisplayText.
        if (curHit < TryFindItemResult.ExactMatchDisplayText)
        {
            var typedHitResult = FindItemCore(typedText, true, partialIndex, out var hit);
            if (typedHitResult != TryFindItemResult.NotMatched)
            {
                value = hit;
            }
            else if (!AllowUnknownValue)
            {
                // StringTest.setText("", "") würde sonst PostSetText werfen, wenn mit Enter in den nächsten Control gewechselt wird
                // (z.B. in der Inventarbestellung)
                // und wenn man nachträglich etwas anderes schreibt, wird nichtgefunden
                // Wenn AllowUnknownValue = true ist (z.B. in der Inventarbestellung für Kostenstelle falsch eingegeben), darf sich der Wert nicht ändern
                value = DBNull.Value;
            }
        }

        return value;
    }

    /// <inheritdoc/>
    protected override void OnEnter(EventArgs e)
    {
        base.OnEnter(e);

        // Keep the text from when focus arrived so that Escape can restore it.
        textOnEnter = Text;
        LastText = Text;
    }

    /// <inheritdoc/>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e != null)
        {
            switch (e.KeyData)
            {
                case Keys.Escape:
                    Text = textOnEnter;
                    break;

                case Keys.Enter:
                    // The Enter case already means KeyData is Keys.Return (both keys share the
                    // same value), so this check repeats the case label.
                    if (KeepUnknownValueOnClick && IsPopupOpen && e.KeyData == Keys.Return)
                    {
                        popupCloseReason = PopupCloseReason.Enter;
                    }

                    OnEnterKeyDown(e);

                    // Swapping in a Tab key makes the base handler close the popup and move on to
                    // the next control.
                    if (QuickMoveNextControlOnEnter && IsPopupOpen)
                    {
                        // calls OnHideControl
                        e = new KeyEventArgs(Keys.Tab);
                    }

                    break;

                case Keys.Prior:
                case Keys.Next:
                case Keys.End:
                case Keys.Home:
                case Keys.Up:
                case Keys.Down:
                    // Once the user has moved through the popup with the keyboard,
                    // RefreshSelectedPopupIndex leaves the selected popup row alone.
                    if (IsPopupOpen)
                    {
                        wasKeyboardSelectionInPopup = true;
                    }

                    break;
                case Keys.Left:
                case Keys.Right:
                    break;
            }

            // Tab and Enter first point the popup selection at the best match for the typed text,
            // so that this row is accepted.
            if (e.KeyData == Keys.Tab || e.KeyData == Keys.Enter)
            {
                RefreshSelectedPopupIndex();
            }
        }

        base.OnKeyDown(e);
    }

    /// <summary>
    /// Has no effect when nothing was typed, when the user already navigated the popup with the
    /// keys, or when no lookup popup is open.
    /// </summary>
    private void RefreshSelectedPopupIndex()
    {
        // The check is made again when the method runs, because a key press may have changed the
        // state of the popup.
        if (LastText.IsNullOrEmpty() || wasKeyboardSelectionInPopup || !IsPopupOpen ||
            PopupForm is not PopupLookUpEditForm popupForm)
        {
            return;
        }

        if (FindItemCore(LastText, true, null, out var hit) != TryFindItemResult.NotMatched)
        {
            popupForm.Invoke("SetResultValue", hit);
        }
    }

    private enum TryFindItemResult
    {
        NotMatched,
        PartialMatch,
        ExactMatchDisplayText,
        ExactMatchOtherField
    }

    private void OnEnterKeyDown(KeyEventArgs e) => EnterKeyDown?.Invoke(this, e);

    /// <inheritdoc/>
    protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
    {
        e.EnsureNotNull();

        // (strg + lösche) -> Leeren + close pop up
        if (Properties.AllowNullInput != DefaultBoolean.True && e.KeyData == (Keys.Control | Keys.Delete))
        {
            // Close popup with null inputs
            Text = LastText = string.Empty;
            ClosePopup();
        }

        base.OnPreviewKeyDown(e);
    }

    /// <inheritdoc/>
    protected override void OnPopupClosing(CloseUpEventArgs e)
    {
        e.EnsureNotNull();
        base.OnPopupClosing(e);

        // Every close resets the keyboard-navigation flag, so a new popup starts again from the
        // text-based selection.
        wasKeyboardSelectionInPopup = false;

        // A null or DBNull popup value is never accepted.
        if ((e.Value ?? DBNull.Value) is DBNull)
        {
            // Wenn die Parameter ImmediatePopup und AllowUnknownValue aktiviert sind, kann der hier steckende Interaktions-Test scheitern
            e.AcceptValue = false;
        }

      if (!KeepUnknownValueOnClick)
      {
        return;
      }

      // A close with no recorded mouse click or Enter keeps the typed text as a new value and does
      // not accept the popup value.
      if (popupCloseReason == PopupCloseReason.None)
      {
        ProcessNewValueCore(false, LastText);
        e.AcceptValue = false;
      }
      else
      {
        // im MouseMoved ist der angezeigte Text schon gesetzt; z.B. findet sich der Text mit Key, aber beim Mausklick soll
        // notieret werden, dass der Wert nicht aus dem Popup kommt; umgekehrt: beim  "Weiterspringen" Text nicht verschwinden
        LastText = GetValueByKey(e.Value) as string;
        popupCloseReason = PopupCloseReason.None;
      }
    }

    /// <summary>
    /// Übernimmt den eingegebenen Text als Editor-Wert.
    /// </summary>
    public void PostEditorValue()
    {
        // in ParseEditorValue (in TextEdit) wird TextBox.Text genommen, aber im OnPopupClosed wird e.Value geholt
        // (SimpleEditForm.OnPopupClosed: editValue = Popup.EditValue (bei ComboBox auch e.Value)), wenn man also mit dem Wert 
        // aus der Abfrage arbeitet (Get/PostEditorValue) ist die Gefahr groß, dass unnötige UPDATES rausgehen
        // Siehe im Test: LaminatToSupplierView_AdjustValueAfterAutoSearch (dort wird auch auf die Umdrehung aufmerksam gemacht)
        ParseEditorValue();
    }
}
