/*
 * Holds the four OpenXml margin elements and exposes their widths as integers, so the elements
 * themselves are the only storage. Each width is in dxa units, twentieths of a point, and is kept
 * as an invariant-culture string.
 */
namespace Jaltalia.Office.Word
{
    using System.Globalization;

    using DocumentFormat.OpenXml.Wordprocessing;

    public sealed class WordMargin
    {
        public WordMargin()
        {
            // Starting every width at "0" lets each getter parse a value before any setter has
            // run.
            this.OpenXmlTop = new TopMargin { Width = "0", Type = TableWidthUnitValues.Dxa };
            this.OpenXmlBottom = new BottomMargin { Width = "0", Type = TableWidthUnitValues.Dxa };
            this.OpenXmlRight = new RightMargin { Width = "0", Type = TableWidthUnitValues.Dxa };
            this.OpenXmlLeft = new LeftMargin { Width = "0", Type = TableWidthUnitValues.Dxa };
        }

        internal TopMargin OpenXmlTop { get; }
        internal BottomMargin OpenXmlBottom { get; }
        internal RightMargin OpenXmlRight { get; }
        internal LeftMargin OpenXmlLeft { get; }

        public int Bottom
        {
            get => int.Parse(this.OpenXmlBottom.Width!, CultureInfo.InvariantCulture);
            // Setting Bottom to 120 stores the string "120", and reading it back parses the same
            // string to 120.
            set => this.OpenXmlBottom.Width = value.ToString(CultureInfo.InvariantCulture);
        }

        public int Top
        {
            get => int.Parse(this.OpenXmlTop.Width!, CultureInfo.InvariantCulture);
            set => this.OpenXmlTop.Width = value.ToString(CultureInfo.InvariantCulture);
        }

        public int Left
        {
            get => int.Parse(this.OpenXmlLeft.Width!, CultureInfo.InvariantCulture);
            set => this.OpenXmlLeft.Width = value.ToString(CultureInfo.InvariantCulture);
        }

        public int Right
        {
            get => int.Parse(this.OpenXmlRight.Width!, CultureInfo.InvariantCulture);
            set => this.OpenXmlRight.Width = value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
