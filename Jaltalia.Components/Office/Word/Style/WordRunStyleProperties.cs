/*
 * Holds character-level style settings in an OpenXML StyleRunProperties element, exposing italic,
 * bold, font size, ASCII font and text color. Each accessor looks up the first child of the
 * matching type. Getters return a fallback when that child is absent, and setters create it only
 * when it is missing, so one element per kind is reused. The two on/off flags share generic
 * helpers that read or update a child derived from OnOffType.
 */
using System.Linq;
using Jaltalia.Office.Word.Internal;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Globalization;

namespace Jaltalia.Office.Word.Style
{
    public sealed class WordRunStyleProperties : WordStylePropertiesBase
    {
        public WordRunStyleProperties()
        {
            this.StyleRunProperties = new StyleRunProperties();
        }

        internal override OpenXmlElement PropertiesBaseElement => this.StyleRunProperties;

        internal StyleRunProperties StyleRunProperties { get; private set; }

        public bool Italic
        {
            get => this.GetOnOffValue<Italic>();
            set => this.SetOnOffType(new Italic {Val = value});
        }

        public bool Bold
        {
            get => this.GetOnOffValue<Bold>();
            set => this.SetOnOffType(new Bold {Val = value});
        }

        public int RunFontSize
        {
            get
            {
                var fontSize = this.StyleRunProperties.Elements<FontSize>().FirstOrDefault();
                if (fontSize != null)
                    return int.Parse(fontSize.Val, CultureInfo.InvariantCulture);

                // A missing FontSize is reported as -1. The number is stored unchanged in Val,
                // which OOXML measures in half-points, so 24 means 12 pt.
                return -1;
            }
            set
            {
                var fontSize = this.StyleRunProperties.Elements<FontSize>().FirstOrDefault();
                if (fontSize is null)
                    fontSize = this.StyleRunProperties.FontSize = new FontSize();

                fontSize.Val = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public string FontFamily
        {
            get
            {
                var runFont = this.StyleRunProperties.Elements<RunFonts>().FirstOrDefault();
                if (runFont is null)
                    return null;

                // Only the Ascii font slot is read and written; other RunFonts slots are left
                // unchanged.
                return runFont.Ascii;
            }
            set
            {
                var runFont = this.StyleRunProperties.Elements<RunFonts>().FirstOrDefault();
                if (runFont is null)
                    runFont = this.StyleRunProperties.RunFonts = new RunFonts();

                runFont.Ascii = value;
            }
        }

        /// <summary>
        /// Inside this class Color names the Wordprocessing element, so the drawing type is spelled
        /// out in full. When there is no color element, the getter reports Black.
        /// </summary>
        public System.Drawing.Color RunColor
        {
            get
            {
                var color = this.StyleRunProperties.Elements<Color>().FirstOrDefault();
                if (color is null)
                    return System.Drawing.Color.Black;

                return WordColorConverter.CreateARGBColor(color);
            }
            set
            {
                var color = this.StyleRunProperties.Elements<Color>().FirstOrDefault();
                if (color is null)
                    color = this.StyleRunProperties.Color = new Color();

                color.Val = WordColorConverter.CreateRRBBGGColorString(value);
            }
        }

        private bool GetOnOffValue<T>() where T : OnOffType => GetOnOffValue<T>(this.StyleRunProperties);

        private static bool GetOnOffValue<T>(OpenXmlElement element) where T : OnOffType
        {
            var underline = element.Elements<T>().FirstOrDefault();
            // True only when the element exists and its Val converts to true; a missing element
            // reads as false.
            return underline != null && underline.Val;
        }

        private void SetOnOffType<T>(T onOffType) where T : OnOffType => SetOnOffType(onOffType, this.StyleRunProperties);

        private static void SetOnOffType<T>(T onOffType, OpenXmlCompositeElement element) where T : OnOffType
        {
            var internalOnOffType = element.Elements<T>().FirstOrDefault();

            // An existing element gets the new Val copied in and the passed instance is dropped;
            // otherwise the passed instance itself becomes the child.
            if (internalOnOffType != null)
                internalOnOffType.Val = onOffType.Val;
            else
                element.AddChild(onOffType);
        }
    }
}
