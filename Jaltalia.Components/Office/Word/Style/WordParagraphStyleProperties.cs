/*
 * Holds paragraph-level style settings in an OpenXML StyleParagraphProperties element and maps
 * spacing, indentation and background color to and from its child elements. Each property finds
 * the first child of its kind. Setters create that child only when it is missing, so repeated sets
 * update one element instead of adding more. Numbers are written and parsed with the invariant
 * culture, so the stored attribute text does not depend on the thread culture.
 */
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Globalization;
using Jaltalia.Office.Word.Internal;
using System.Drawing;
using Color = System.Drawing.Color;

namespace Jaltalia.Office.Word.Style
{
    /// <summary>
    /// Represents the paragraph style properties.
    /// </summary>
    public sealed class WordParagraphStyleProperties : WordStylePropertiesBase
    {
        /// <summary>
        /// Represents the paragraph style.
        /// </summary>
        public WordParagraphStyleProperties()
        {
            this.StyleParagraphProperties = new StyleParagraphProperties();
        }

        /// <summary>
        /// Hands the StyleParagraphProperties element to the base class through the overridden
        /// member; it is the instance created in the constructor.
        /// </summary>
        internal override OpenXmlElement PropertiesBaseElement => this.StyleParagraphProperties;
        
        internal StyleParagraphProperties StyleParagraphProperties { get; private set; }

        /// <summary>
        /// Specifies the paragraph spacing.
        /// </summary>
        public WordSpacing ParagraphSpacing
        {
            get
            {
                var spacingBetweenLines = this.StyleParagraphProperties
                    .Elements<SpacingBetweenLines>().FirstOrDefault();

                // With no spacing element, a default WordSpacing is returned rather than null.
                if (spacingBetweenLines is null)
                    return new WordSpacing();

                // Before and After are parsed as plain integers and passed through unchanged;
                // neither this getter nor the setter converts units.
                return new WordSpacing(
                    int.Parse(spacingBetweenLines.Before, CultureInfo.InvariantCulture),
                    int.Parse(spacingBetweenLines.After, CultureInfo.InvariantCulture));
            }
            set
            {
                // A null value is ignored and leaves any existing spacing as it is, unlike Indent,
                // which resets to a default WordIndent.
                if (value is null)
                    return;

                var spacing = this.StyleParagraphProperties
                    .Elements<SpacingBetweenLines>().FirstOrDefault();

                if (spacing is null)
                {
                    spacing = this.StyleParagraphProperties
                        .SpacingBetweenLines = new SpacingBetweenLines();
                }

                spacing.Before = value.Before.ToString(CultureInfo.InvariantCulture);
                spacing.After = value.After.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Specifies the paragraph indents.
        /// </summary>
        /// <remarks>
        /// You can use this to make the paragraph reside closer to its surroundings.
        /// </remarks>
        public WordIndent Indent
        {
            get
            {
                var indentation = this.StyleParagraphProperties
                    .Elements<Indentation>().FirstOrDefault();

                if (indentation is null)
                    return new WordIndent();

                return new WordIndent(
                    int.Parse(indentation.Left, CultureInfo.InvariantCulture),
                    int.Parse(indentation.Right, CultureInfo.InvariantCulture));
            }
            set
            {
                // Null is treated as a default WordIndent, so existing Left and Right values are
                // overwritten rather than kept.
                if (value is null)
                    value = new WordIndent();

                var indentation = this.StyleParagraphProperties.Elements<Indentation>().FirstOrDefault();

                if (indentation is null)
                    indentation = this.StyleParagraphProperties.Indentation = new Indentation();

                // Only Left and Right are written; other attributes on an existing Indentation
                // element are left untouched.
                indentation.Left = value.Left.ToString(CultureInfo.InvariantCulture);
                indentation.Right = value.Right.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets or sets the background color of the paragraph.
        /// </summary>
        /// <remarks>
        /// The default is <see cref="Color.Transparent"/>.
        /// </remarks>
        public Color BackColor
        {
            get
            {
                var shading = this.StyleParagraphProperties.Elements<Shading>().FirstOrDefault();
                if (shading != null)
                    return WordColorConverter.CreateARGBColorFromString(shading.Fill);

                // No Shading child means no background, which is reported as Transparent.
                return Color.Transparent;
            }
            set
            {
                var shading = this.StyleParagraphProperties.Elements<Shading>().FirstOrDefault();
                if (shading is null)
                    shading = this.StyleParagraphProperties.Shading = new Shading();

                // Fill holds the string from CreateRRBBGGColorString, and the getter reads it back
                // through CreateARGBColorFromString.
                shading.Fill = WordColorConverter.CreateRRBBGGColorString(value);
            }
        }
    }
}
