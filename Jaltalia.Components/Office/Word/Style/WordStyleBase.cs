/*
 * Base for custom Word styles. The constructor builds an Open XML Style element with the given id
 * and type, a Name child, and paragraph and run property children that come from helper objects.
 * The run formatting properties pass straight through to the run helper. KeepNext and KeepLines
 * add or remove their element on the style's paragraph properties and keep it in a field; whether
 * that field is null is the property value.
 */
namespace Jaltalia.Office.Word.Style;

using System;
using DocumentFormat.OpenXml.Wordprocessing;

public abstract class WordStyleBase
{
    private readonly WordRunStyleProperties wordRunStyleProperties;
    private KeepNext keepNext;
    private KeepLines keepLines;

    internal WordStyleBase(string styleId, StyleValues type)
    {
        // CustomStyle true and Default false mark the style as user defined and not the default
        // style of its type.
        BaseStyle = new Style { Type = type, StyleId = styleId, CustomStyle = true, Default = false };
        WordParagraphStyleProperties = new WordParagraphStyleProperties();
        wordRunStyleProperties = new WordRunStyleProperties();
        BaseStyle.Append([new Name { Val = styleId }]);
        // AppendChild inserts the helpers' own elements, so later edits made through the helpers
        // change this style directly.
        ParagraphProperties = BaseStyle.AppendChild<StyleParagraphProperties>(WordParagraphStyleProperties.StyleParagraphProperties);
        RunProperties = BaseStyle.AppendChild<StyleRunProperties>(wordRunStyleProperties.StyleRunProperties);
    }

    internal Style BaseStyle { get; }

    internal WordParagraphStyleProperties WordParagraphStyleProperties { get; }

    internal StyleRunProperties RunProperties { get; }

    internal StyleParagraphProperties ParagraphProperties { get; }

    public bool StyleRunBold
    {
        get => wordRunStyleProperties.Bold;
        set => wordRunStyleProperties.Bold = value;
    }

    public bool StyleRunItalic
    {
        get => wordRunStyleProperties.Italic;
        set => wordRunStyleProperties.Italic = value;
    }

    public string StyleRunFontFamily
    {
        get => wordRunStyleProperties.FontFamily;
        set => wordRunStyleProperties.FontFamily = value;
    }

    public int StyleRunFontSize
    {
        get => wordRunStyleProperties.RunFontSize;
        set => wordRunStyleProperties.RunFontSize = value;
    }

    public System.Drawing.Color StyleRunColor
    {
        get => wordRunStyleProperties.RunColor;
        set => wordRunStyleProperties.RunColor = value;
    }

    public bool KeepNext
    {
        // Reports only what this setter did: the field holds the element it added, not anything
        // already in the XML.
        get => keepNext is not null;
        set
        {
            // Setting true when already set, or false when already clear, does nothing, so the
            // element is never duplicated.
            if (keepNext is null && value)
            {
                keepNext = ParagraphProperties.KeepNext = new KeepNext();
            }
            else if (keepNext is not null && !value)
            {
                keepNext = null;
                ParagraphProperties.RemoveAllChildren<KeepNext>();
            }
        }
    }

    public bool KeepLines
    {
        get => keepLines is not null;
        set
        {
            // Same add-or-remove pattern as KeepNext, applied to the KeepLines element.
            if(keepLines is null && value)
            {
                keepLines = ParagraphProperties.KeepLines = new KeepLines();
            }
            else if(keepLines is not null && !value)
            {
                keepLines = null;
                ParagraphProperties.RemoveAllChildren<KeepLines>();
            }
        }
    }
}
