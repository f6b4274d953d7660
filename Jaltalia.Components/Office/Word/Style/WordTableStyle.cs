/*
 * Builds a custom table style. The constructor appends table properties holding borders and left
 * justification, creates all eight border elements and applies the default All flags as single
 * black lines. Borders, BorderColor, Indent and BackColor each rewrite the Open XML elements this
 * instance owns. AddStyleProperties attaches a WordStylePropertiesBase element either directly to
 * the style for the whole table, or inside a TableStyleProperties block for another override
 * value, reusing that block when it already exists.
 */
namespace Jaltalia.Office.Word.Style;

using System;
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using Internal;
using DocumentFormat.OpenXml.Wordprocessing;
using Color = System.Drawing.Color;

public sealed class WordTableStyle : WordStyleBase
{
    private readonly StyleTableProperties tableProperties;
    private readonly TableBorders tableBorders;
    private readonly TableJustification tableJustification;
    /// <summary>
    /// Every enabled border uses this single-line style; no other line style is set anywhere.
    /// </summary>
    private readonly BorderValues borderStandard = BorderValues.Single;
    private Color borderColor = Color.Black;
    private Shading backColor;
    private WordIndent wordIndent;
    private TableIndentation indent;
    private WordTableBorders borders = WordTableBorders.All;

    public WordTableStyle(string styleId) : base(styleId, StyleValues.Table)
    {
        tableProperties = BaseStyle.AppendChild(new StyleTableProperties());
        tableBorders = tableProperties.AppendChild(new TableBorders());
        tableJustification = tableProperties.TableJustification = new TableJustification { Val = TableRowAlignmentValues.Left };
        // The border elements must exist first, because SetBorderValues and SetBorderColor write
        // to them without null checks.
        InitializeBorders();
        SetBorderValues();
    }

    public WordTableBorders Borders
    {
        get => borders;
        set
        {
            borders = value;
            SetBorderValues();
        }
    }

    public Color BorderColor
    {
        get => borderColor;
        set
        {
            borderColor = value;
            SetBorderColor();
        }
    }

    public WordIndent Indent
    {
        // Returns a fresh WordIndent when none was set, but does not store it.
        get => wordIndent ?? new WordIndent();
        set
        {
            // If provided value is null create new Indentation
            wordIndent = value ?? new WordIndent();

            indent ??= tableProperties.TableIndentation = new TableIndentation();
            // Setting an indent also resets justification to left, and only the Left value of the
            // WordIndent becomes the table indentation width.
            tableJustification.Val = TableRowAlignmentValues.Left;
            indent.Width = wordIndent.Left;
        }
    }

    private void SetBorderValues()
    {
        // Every border is switched to None first, so flags cleared since the last call turn their
        // borders off.
        ResetBorderValues();

        // Inner and Outer are tested separately: a value with both enables all eight borders, and
        // one with neither leaves all at None.
        if (borders.HasFlag(WordTableBorders.Inner))
        {
            tableBorders.InsideHorizontalBorder.Val = borderStandard;
            tableBorders.InsideVerticalBorder.Val = borderStandard;
        }

        if (borders.HasFlag(WordTableBorders.Outer))
        {
            tableBorders.TopBorder.Val = borderStandard;
            // Both the start/end and left/right forms of the side borders are set, so either form
            // a reader looks at is enabled.
            tableBorders.StartBorder.Val = borderStandard;
            tableBorders.EndBorder.Val = borderStandard;
            tableBorders.BottomBorder.Val = borderStandard;
            tableBorders.LeftBorder.Val = borderStandard;
            tableBorders.RightBorder.Val = borderStandard;
        }

        // Colors are reapplied to every border element, including those just set to None.
        SetBorderColor();
    }

    private void InitializeBorders()
    {
        tableBorders.TopBorder = new TopBorder();
        tableBorders.StartBorder = new StartBorder();
        tableBorders.EndBorder = new EndBorder();
        tableBorders.BottomBorder = new BottomBorder();
        tableBorders.LeftBorder = new LeftBorder();
        tableBorders.RightBorder = new RightBorder();
        tableBorders.InsideHorizontalBorder = new InsideHorizontalBorder();
        tableBorders.InsideVerticalBorder = new InsideVerticalBorder();
    }

    private void ResetBorderValues()
    {
        tableBorders.TopBorder.Val = BorderValues.None;
        tableBorders.StartBorder.Val = BorderValues.None;
        tableBorders.EndBorder.Val = BorderValues.None;
        tableBorders.BottomBorder.Val = BorderValues.None;
        tableBorders.LeftBorder.Val = BorderValues.None;
        tableBorders.RightBorder.Val = BorderValues.None;
        tableBorders.InsideHorizontalBorder.Val = BorderValues.None;
        tableBorders.InsideVerticalBorder.Val = BorderValues.None;
    }

    private void SetBorderColor()
    {
        var borderRbbGg = WordColorConverter.CreateRRBBGGColorString(borderColor);

        foreach (var item in tableBorders.Elements<BorderType>())
        {
            item.Color = borderRbbGg;
        }
    }

    public Color BackColor
    {
        get => backColor is not null ? WordColorConverter.CreateARGBColorFromString(backColor.Fill) : Color.Transparent;
        set
        {
            if (backColor is null)
            {
                // The shading element is appended on the first set only; later sets change just
                // its Fill.
                backColor = tableProperties.AppendChild(new Shading { Color = "auto", Val = ShadingPatternValues.Clear });
            }

            backColor.Fill = WordColorConverter.CreateRRBBGGColorString(value);
        }
    }

    public void AddStyleProperties(WordStylePropertiesBase styleProperties, WordTableStyleOverrideValue overrideValue)
    {
        if (styleProperties is null)
        {
            throw new ArgumentNullException(nameof(styleProperties));
        }

        // Whole-table properties go straight onto the Style element rather than into a
        // TableStyleProperties block.
        if (overrideValue is WordTableStyleOverrideValue.WholeTable)
        {
            SetWholeTableProperties(styleProperties);
            return;
        }

        // Reuses the existing block for this override type and creates one only if none is found.
        var properties = BaseStyle.Elements<TableStyleProperties>().FirstOrDefault(ele => ele.Type == overrideValue.GetWordProcessingValue());
        properties ??= BaseStyle.AppendChild(new TableStyleProperties { Type = overrideValue.GetWordProcessingValue() });

        // An element of the same Open XML type already in the block is kept, and in that case the
        // new properties are not added.
        var propertiesElements = properties.Elements().FirstOrDefault(type => type.GetType() == styleProperties.PropertiesBaseElement.GetType());

        if (propertiesElements is null)
        {
            properties.AppendChild(styleProperties.PropertiesBaseElement);
        }
    }

    private void SetWholeTableProperties(WordStylePropertiesBase styleProperties)
    {
        // Same rule as for conditional blocks: the element is added only if the style has no child
        // of that type yet.
        var propertiesElements = BaseStyle.Elements().FirstOrDefault(type => type.GetType() == styleProperties.PropertiesBaseElement.GetType());

        if (propertiesElements is null)
        {
            BaseStyle.AddChild(styleProperties.PropertiesBaseElement);
        }
    }
}
