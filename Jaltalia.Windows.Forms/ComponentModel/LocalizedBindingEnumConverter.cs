using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Jaltalia.Globalization;

namespace Jaltalia.ComponentModel;

/// <summary>Специализированный преобразователь типов, предназначеный для форматирования значений перечислений и привязки их как к визуальным элементам, так и к источникам данных.</summary>
public class LocalizedBindingEnumConverter : LocalizedEnumConverter, IFormatProvider, ICustomFormatter
{
    /// <summary>
    /// Values passed as preventedValues when a caller asks to skip the zero element.
    /// </summary>
    private readonly IEnumerable<EnumSortOrder> zeroElementValues;

    /// <summary>
    /// A single default element, so skipping the zero element by default removes the enum member
    /// whose numeric value is 0.
    /// </summary>
    private static readonly IEnumerable<EnumSortOrder> defaultZeroElementValues = new EnumSortOrder[1];

    /// <summary>Инициализирует новый экземпляр класса <see cref="LocalizedBindingEnumConverter"/>.</summary>
    /// <param name="type">Тип перечисления, имена элементов которого необходимо преобразовывать в текст.</param>
    /// <exception cref="ArgumentNullException"><paramref name="type"/> - ссылка на null.</exception>
    /// <exception cref="ArgumentException"><paramref name="type"/> - тип не является перечислением.</exception>
    public LocalizedBindingEnumConverter(Type type) : base(type) =>
        this.zeroElementValues = LocalizedBindingEnumConverter.defaultZeroElementValues;

    /// <summary>Инициализирует новый экземпляр класса <see cref="LocalizedBindingEnumConverter"/>.</summary>
    /// <param name="type">Тип перечисления, имена элементов которого необходимо преобразовывать в текст с учетом локальных настроек.</param>
    /// <param name="namesManagers">Кэширующий менеджер ресурсов, пространство имен которого содержит локализованные имена элементов перечисления, а также <see cref="DescriptionAttribute"/> из метаданных данного перечисления.</param>
    /// <param name="namePattern">Шаблон для доступа к имени эелментов перечисления с учетом локальных настроек.</param>
    /// <param name="zeroElementValues">Параметры элемента перечисления, отображаемые первым и имеющие значение равное нулю.</param>
    /// <exception cref="ArgumentNullException"><paramref name="type"/> - ссылка на null.</exception>
    /// <exception cref="ArgumentException"><paramref name="type"/> не является перечислением.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="namesManagers"/> - ссылка на null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="namePattern"/> - ссылка на null.</exception>
    /// <exception cref="ArgumentException"><paramref name="namePattern"/> представляет пустую строку, содержит одни пробелы или нецифровые символы перед вставкой шаблона.</exception>
    /// <exception cref="FormatException">
    ///   <para><paramref name="namePattern"/> не содержит формат.</para>
    ///   <para>- или -</para>
    ///   <para>В <paramref name="namePattern"/> присутствует недопустимый или отсутствует скобочный символ или задано несколько форматов размера.</para>
    /// </exception>
    protected LocalizedBindingEnumConverter(Type type, ResourceManagerCache namesManagers, string namePattern, IEnumerable<EnumSortOrder> zeroElementValues) : base(type, namesManagers, namePattern) =>
        this.zeroElementValues = zeroElementValues;

    /// <inheritdoc cref="M:IFormatProvider.GetFormat(Type)"/>
    /// <param name="formatType">Задает тип, который требуется получить для форматирования.</param>
    /// <returns>Настраиваемый объект форматирования <see cref="ICustomFormatter"/> или <see langword="null"/>, если он не поддерживает формат указанной <paramref name="formatType"/>.</returns>
    public object? GetFormat(Type formatType) => (formatType == typeof(ICustomFormatter) ? this : null);

    /// <inheritdoc cref="M:ICustomFormatter.Format(string?,object?,IFormatProvider?)"/>
    /// <param name="format">Строка формата.</param>
    /// <param name="arg">Форматируемый объект или <see langword="null"/>.</param>
    /// <param name="formatProvider">Объект, предоставляющий службы форматирования.</param>
    /// <returns>Отформатированная строка или пустая строка, если форматируемый объект не поддерживается (например, <paramref name="arg"/> = <see langword="null"/>).</returns>
    public string Format(string? format, object? arg, IFormatProvider? formatProvider)
    {
        // Null formats as an empty string rather than throwing, so an editor with no value shows
        // blank text.
        if (arg == null)
            return String.Empty;

        // Strings pass through unchanged because the editor may hand over text it already
        // formatted.
        if (arg is string text)
            return text;

        // Always uses CurrentUICulture and ignores format and formatProvider, so the display
        // language follows the UI culture.
        return ConvertToString(null, CultureInfo.CurrentUICulture, arg) ?? String.Empty;
    }

    private IEnumerable<(Enum Value, string Name)> GetValues(EnumSortOrder sortOrder) => sortOrder switch
    {
        EnumSortOrder.Declaration => Values,
        EnumSortOrder.LocalizedName => SortedValues,
        _ => throw BasicExceptionBuilder.SwitchClauseDefaultError(sortOrder)
    };

    /// <summary>
    /// Moves firstValue to the head of the sequence and keeps the rest in sortOrder. A null
    /// firstValue, or one absent from the values, leaves the sequence unchanged.
    /// </summary>
    private IEnumerable<(Enum Value, string Name)> GetValues<TEnum>(EnumSortOrder sortOrder, TEnum? firstValue) where TEnum : struct, Enum
    {
        var values = GetValues(sortOrder);
        if (firstValue == null)
            return values;

        // Absence is detected by a default tuple with a null Value, since FirstOrDefault returns
        // default for a value tuple rather than null.
        var firstItem = values.FirstOrDefault(item => item.Value.Equals(firstValue!.Value));
        if (firstItem.Value == null)
            return values;

        // The filter drops only the pair matching both value and name, so another entry that
        // shares the value under a different name still appears after the first item.
        return Enumerable.Repeat(firstItem, 1).Concat(values.Where(pair => (pair.Value != firstItem.Value) || (pair.Name != firstItem.Name)));
    }

    /// <summary>Привязывает элементы пользовательского интерфейса выбора к данным перечисления.</summary>
    /// <param name="comboBox">Элемент пользовательского интерфейса выбора (так же содержат метаданные закреплённого перечисления), который привязывается к данным перечисления.</param>
    /// <param name="sortOrder">
    ///   <para>Порядок сортировки элементов, привязанных к <paramref name="comboBox"/>:</para>
    ///   <para><see cref="EnumSortOrder.LocalizedName"></see> - по локализованному имени.</para>
    ///   <para><see cref="EnumSortOrder.Declaration"></see> - по порядку объявления.</para>
    /// </param>
    /// <returns>Текущий экземпляр класса.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="comboBox"/> - ссылка на null.</exception>
    /// <exception cref="InvalidOperationException">Перечисление некорректно.</exception>
    public LocalizedBindingEnumConverter BindToRepositoryItemImageComboBox(RepositoryItemImageComboBox comboBox, EnumSortOrder sortOrder = EnumSortOrder.Declaration) =>
        BindToRepositoryItemImageComboBox<EnumSortOrder>(comboBox, default, sortOrder, default);

    /// <summary>Привязывает элементы пользовательского интерфейса выбора к данным перечисления.</summary>
    /// <param name="comboBox">Элемент пользовательского интерфейса выбора (так же содержат метаданные закреплённого перечисления), который привязывается к данным перечисления.</param>
    /// <param name="skipZeroElement">Возможность заполнения нулевой позиции в перечислении.</param>
    /// <param name="sortOrder">
    ///   <para>Порядок сортировки элементов, привязанных к <paramref name="comboBox"/>:</para>
    ///   <para><see cref="EnumSortOrder.LocalizedName"></see> - по локализованному имени.</para>
    ///   <para><see cref="EnumSortOrder.Declaration"></see> - по порядку объявления.</para>
    /// </param>
    /// <returns>Текущий экземпляр класса.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="comboBox"/> - ссылка на null.</exception>
    /// <exception cref="InvalidOperationException">Перечисление некорректно.</exception>
    public LocalizedBindingEnumConverter BindToRepositoryItemImageComboBox(RepositoryItemImageComboBox comboBox, bool skipZeroElement,
        EnumSortOrder sortOrder = EnumSortOrder.Declaration) =>
        BindToRepositoryItemImageComboBox<EnumSortOrder>(comboBox, skipZeroElement ? zeroElementValues : null, sortOrder, default);

    /// <summary>Привязывает элементы пользовательского интерфейса выбора к данным перечисления.</summary>
    /// <param name="comboBox">Элемент пользовательского интерфейса выбора (так же содержат метаданные закреплённого перечисления), который привязывается к данным перечисления.</param>
    /// <param name="preventedValues">Элементы перечнисления, которых не должно быть в <paramref name="comboBox"/>.</param>
    /// <param name="sortOrder">
    ///   <para>Порядок сортировки элементов, привязанных к <paramref name="comboBox"/>:</para>
    ///   <para><see cref="EnumSortOrder.LocalizedName"></see> - по локализованному имени.</para>
    ///   <para><see cref="EnumSortOrder.Declaration"></see> - по порядку объявления.</para>
    /// </param>
    /// <param name="visibleValues">Элементы перечнисления, которые должны быть в <paramref name="comboBox"/>.</param>
    /// <returns>Текущий экземпляр класса.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="comboBox"/> - ссылка на null.</exception>
    /// <exception cref="InvalidOperationException">Перечисление некорректно.</exception>
    public LocalizedBindingEnumConverter BindToRepositoryItemImageComboBox<TEnum>(RepositoryItemImageComboBox comboBox,
        IEnumerable<TEnum>? preventedValues = null, EnumSortOrder sortOrder = EnumSortOrder.Declaration,
        IEnumerable<TEnum>? visibleValues = null) where TEnum : struct, Enum
    {
        if (comboBox == null)
            throw new ArgumentNullException(nameof(comboBox));

        // BeginUpdate and EndUpdate bracket the refill so the editor redraws once; the finally
        // block ends the update even if enumeration throws.
        comboBox.Items.BeginUpdate();
        try
        {
            // Clearing first makes repeated binding replace the items instead of appending
            // duplicates.
            comboBox.Items.Clear();

            foreach(var pair in GetEffectiveValues(visibleValues, preventedValues, sortOrder))
            {
                var value = pair.Value;
                var name = pair.Name;

                // With an image list attached, each item's image index is the enum member's
                // numeric value, so image N must belong to the member with value N.
                comboBox.Items.Add(comboBox.SmallImages == null
                    ? new ImageComboBoxItem(name, value, -1)
                    : new ImageComboBoxItem(name, value, (int)(EnumSortOrder)value));
            }
        }
        finally
        {
            comboBox.Items.EndUpdate();
        }

        return this;
    }

    /// <summary>Привязывает элементы пользовательского интерфейса выбора к данным перечисления.</summary>
    /// <param name="comboBox">Элемент пользовательского интерфейса выбора (так же содержат метаданные закреплённого перечисления), который привязывается к данным перечисления.</param>
    /// <param name="sortOrder">
    ///   <para>Порядок сортировки элементов, привязанных к <paramref name="comboBox"/>:</para>
    ///   <para><see cref="EnumSortOrder.LocalizedName"></see> - по локализованному имени.</para>
    ///   <para><see cref="EnumSortOrder.Declaration"></see> - по порядку объявления.</para>
    /// </param>
    /// <returns>Текущий экземпляр класса.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="comboBox"/> - ссылка на null.</exception>
    /// <exception cref="InvalidOperationException">Перечисление некорректно.</exception>
    public LocalizedBindingEnumConverter BindToComboBox(ComboBoxEdit comboBox, EnumSortOrder sortOrder = EnumSortOrder.Declaration) => BindToComboBox(comboBox, false, sortOrder);

    /// <summary>Привязывает элементы пользовательского интерфейса выбора к данным перечисления.</summary>
    /// <param name="comboBox">Элемент пользовательского интерфейса выбора (так же содержат метаданные закреплённого перечисления), который привязывается к данным перечисления.</param>
    /// <param name="skipZeroElement">Возможность заполнения нулевой позиции в перечислении.</param>
    /// <param name="sortOrder">
    ///   <para>Порядок сортировки элементов, привязанных к <paramref name="comboBox"/>:</para>
    ///   <para><see cref="EnumSortOrder.LocalizedName"></see> - по локализованному имени.</para>
    ///   <para><see cref="EnumSortOrder.Declaration"></see> - по порядку объявления.</para>
    /// </param>
    /// <returns>Текущий экземпляр класса.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="comboBox"/> - ссылка на null.</exception>
    /// <exception cref="InvalidOperationException">Перечисление некорректно.</exception>
    public LocalizedBindingEnumConverter BindToComboBox(ComboBoxEdit comboBox, bool skipZeroElement, EnumSortOrder sortOrder = EnumSortOrder.Declaration) =>
        BindToComboBox<EnumSortOrder>(comboBox, skipZeroElement ? zeroElementValues : null, sortOrder, default, default);

    /// <summary>Привязывает элементы пользовательского интерфейса выбора к данным перечисления.</summary>
    /// <param name="comboBox">Элемент пользовательского интерфейса выбора (так же содержат метаданные закреплённого перечисления), который привязывается к данным перечисления.</param>
    /// <param name="preventedValues">Элементы перечнисления, которых не должно быть в <paramref name="comboBox"/>.</param>
    /// <param name="sortOrder">
    ///   <para>Порядок сортировки элементов, привязанных к <paramref name="comboBox"/>:</para>
    ///   <para><see cref="EnumSortOrder.LocalizedName"></see> - по локализованному имени.</para>
    ///   <para><see cref="EnumSortOrder.Declaration"></see> - по порядку объявления.</para>
    /// </param>
    /// <param name="visibleValues">Элементы перечнисления, которые должны быть в <paramref name="comboBox"/>.</param>
    /// <param name="firstValue">Элемент перечисления, который должен стоять в раскрывающемся списке первым.</param>
    /// <returns>Текущий экземпляр класса.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="comboBox"/> - ссылка на null.</exception>
    /// <exception cref="InvalidOperationException">Перечисление некорректно.</exception>
    public LocalizedBindingEnumConverter BindToComboBox<TEnum>(ComboBoxEdit comboBox, IEnumerable<TEnum>? preventedValues = null,
        EnumSortOrder sortOrder = EnumSortOrder.Declaration, IEnumerable<TEnum>? visibleValues = null, TEnum? firstValue = null)
        where TEnum : struct, Enum
    {
        if (comboBox == null)
            throw new ArgumentNullException(nameof(comboBox));

        comboBox.Properties.Items.BeginUpdate();
        try
        {
            comboBox.Properties.Items.Clear();

            // firstValue reaches only this overload; the image combo box binding never reorders
            // items.
            foreach(var pair in GetEffectiveValues(visibleValues, preventedValues, sortOrder, firstValue))
            {
                var value = pair.Value;
                var name = pair.Name;

                // ImageComboBoxEdit items carry their own caption, while plain combo box items
                // store the raw value and get their text from the formats set below.
                if (comboBox is ImageComboBoxEdit imageComboBox)
                    imageComboBox.Properties.Items.Add(new ImageComboBoxItem(name, value));
                else
                    comboBox.Properties.Items.Add(value);
            }

            // All three formats point at this converter, so the dropdown, display and edit text
            // show the same localized name.
            comboBox.Properties.PopupDisplayFormat.FormatType = FormatType.Custom;
            comboBox.Properties.PopupDisplayFormat.Format = this;

            comboBox.Properties.DisplayFormat.FormatType = FormatType.Custom;
            comboBox.Properties.DisplayFormat.Format = this;

            comboBox.Properties.EditFormat.FormatType = FormatType.Custom;
            comboBox.Properties.EditFormat.Format = this;
        }
        finally
        {
            comboBox.Properties.Items.EndUpdate();
        }

        return this;
    }

    /// <summary>
    /// visibleValues takes precedence: when it holds any element, preventedValues is ignored
    /// entirely. Example: visible {A, B} with prevented {B} still shows A and B.
    /// </summary>
    private IEnumerable<(Enum Value, string Name)> GetEffectiveValues<TEnum>(IEnumerable<TEnum>? visibleValues, IEnumerable<TEnum>? preventedValues, EnumSortOrder sortOrder,
        TEnum? firstValue = null) where TEnum : struct, Enum
    {
        // Null lists are treated as empty, so both filters are optional.
        if (visibleValues == null)
            visibleValues = Array.Empty<TEnum>();
        if (preventedValues == null)
            preventedValues = Array.Empty<TEnum>();

        if (visibleValues.Any())
            return GetValues(sortOrder, firstValue).Where(pair => visibleValues.Contains((TEnum)pair.Value));

        if (preventedValues.Any())
            return GetValues(sortOrder, firstValue).Where(pair => !preventedValues.Contains((TEnum)pair.Value));

        return GetValues(sortOrder, firstValue);
    }

    /// <summary>Привязывает элементы пользовательского интерфейса выбора к данным перечисления.</summary>
    /// <param name="radioGroup">Элемент пользовательского интерфейса выбора (так же содержат метаданные закреплённого перечисления), который привязывается к данным перечисления.</param>
    /// <param name="sortOrder">
    ///   <para>Порядок сортировки элементов, привязанных к <paramref name="radioGroup"/>:</para>
    ///   <para><see cref="EnumSortOrder.LocalizedName"></see> - по локализованному имени.</para>
    ///   <para><see cref="EnumSortOrder.Declaration"></see> - по порядку объявления.</para>
    /// </param>
    /// <returns>Текущий экземпляр класса.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="radioGroup"/> - ссылка на null.</exception>
    /// <exception cref="InvalidOperationException">Перечисление некорректно.</exception>
    public LocalizedBindingEnumConverter BindToRadioGroup(RadioGroup radioGroup, EnumSortOrder sortOrder = EnumSortOrder.Declaration)
    {
        if (radioGroup == null)
            throw new ArgumentNullException(nameof(radioGroup));

        radioGroup.Properties.Items.BeginUpdate();
        try
        {
            radioGroup.Properties.Items.Clear();

            // Radio groups are always filled with every value and support no filtering or first
            // value.
            foreach (var pair in GetValues(sortOrder))
            {
                var value = pair.Value;
                var name = pair.Name;

                radioGroup.Properties.Items.Add(new RadioGroupItem(value, name));
            }
        }
        finally
        {
            radioGroup.Properties.Items.EndUpdate();
        }

        return this;
    }
}
