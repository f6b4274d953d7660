/*
 * Holds table-cell formatting for a table style in a StyleTableCellProperties element that
 * WordTableStyle attaches through PropertiesBaseElement. Each setter creates its child element on
 * first use, caches it in a field and then updates it. Getters read the cache or return a default,
 * transparent shading or top alignment, when nothing was set. Margin keeps the given WordMargin
 * and copies its four sides into a TableCellMargin.
 */
namespace Jaltalia.Office.Word.Style;

using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using Internal;
using DocumentFormat.OpenXml.Wordprocessing;
using Color = System.Drawing.Color;

public sealed class WordTableCellStyleProperties : WordStylePropertiesBase
{
    private TableCellVerticalAlignment cellVerticalAlignment;
    private Shading shading;
    private TableCellMargin margin;
    private WordMargin tableCellMargin;

    public WordTableCellStyleProperties()
    {
        StyleCellProperties = new StyleTableCellProperties();
    }

    internal StyleTableCellProperties StyleCellProperties { get; }

    internal override OpenXmlElement PropertiesBaseElement => StyleCellProperties;

    public Color Shading
    {
        // The fill is stored as six hex digits, so alpha is lost: setting a half-transparent red
        // stores "FF0000" and reads back as opaque red.
        get => shading is not null ? WordColorConverter.CreateARGBColorFromString(shading.Fill) : Color.Transparent;
        set
        {
            if (shading is null)
            {
                // Pattern Clear with an automatic pattern color leaves the Fill value as the
                // visible cell background.
                shading = StyleCellProperties.Shading = new Shading { Color = "auto", Val = ShadingPatternValues.Clear };
            }

            shading.Fill = WordColorConverter.CreateRRBBGGColorString(value);
        }
    }


    public WordVerticalAlignment VerticalAlignment
    {
        get => cellVerticalAlignment is not null
            ? WordVerticalAlignmentExtensions.GetWordVerticalAlignmentValue(cellVerticalAlignment.Val)
            : WordVerticalAlignment.Top;

        set
        {
            if (cellVerticalAlignment is null)
            {
                cellVerticalAlignment = StyleCellProperties.TableCellVerticalAlignment = new TableCellVerticalAlignment();
            }

            cellVerticalAlignment.Val = value.GetWordProcessingValue();
        }
    }

    public WordMargin Margin
    {
        get => tableCellMargin;
        set
        {
            tableCellMargin = value;
            SetMargin();
        }
    }

    public bool NoWrap
    {
        // Unlike the other properties, NoWrap is read from the element tree each time rather than
        // from a cached field.
        get => StyleCellProperties.Elements<NoWrap>().Any();
        set
        {
            // The existence check stops repeated true assignments from adding a second NoWrap.
            if(value && !StyleCellProperties.Elements<NoWrap>().Any())
            {
                StyleCellProperties.NoWrap = new NoWrap();
            }

            if(!value)
            {
                StyleCellProperties.RemoveAllChildren<NoWrap>();
            }
        }
    }

    private void SetMargin()
    {
        // A null Margin leaves any TableCellMargin already written unchanged.
        if (tableCellMargin is null)
        {
            return;
        }

        // Created once; each later assignment overwrites all four sides.
        margin ??= StyleCellProperties.TableCellMargin = new TableCellMargin();

        margin.TopMargin = tableCellMargin.OpenXmlTop;
        margin.BottomMargin = tableCellMargin.OpenXmlBottom;
        margin.RightMargin = tableCellMargin.OpenXmlRight;
        margin.LeftMargin = tableCellMargin.OpenXmlLeft;
    }
}
