using System;
using System.ComponentModel;
using DevExpress.Utils.Serializing;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.BarCode.Native;
using DevExpress.XtraReports;
using DevExpress.XtraReports.Serialization;
using DevExpress.XtraReports.UI;
using Jaltalia.Windows.Forms.Printing.Internal;

namespace Jaltalia.Printing
{
    /// <summary>
    /// Represents a DevExpress printing report control that provides barcode functionality.
    /// </summary>
    [ToolboxItem(true)]
    [DefaultBindableProperty("Text")]
    public sealed class JaltaliaBarcode : XRControl
    {
        /// <summary>
        /// Referenced by the constructor, the DefaultValue attribute and deserialization, so these
        /// three defaults stay in step; the unit is 1/1000 inch, so 10 means 0.01 inch.
        /// </summary>
        private const int DefaultBarWidth = 10;

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaBarcode"/> class.
        /// </summary>
        public JaltaliaBarcode()
        {
            // These initial values match the DefaultValue attributes and the fallbacks in
            // DeserializeProperties, so a control that is created fresh and one loaded from a
            // layout without these entries end up with the same settings.
            TextAlignment = TextAlignment.MiddleCenter;
            Symbology = BarCodeSymbology.Code128;
            ShowText = false;
            IsAutoAdjustBarWidth = true;
            BarWidth = DefaultBarWidth;
            BrickAlignment = BrickAlignment.Center;
            IsTransparent = true;
        }

        /// <summary>
        /// Gets the barcode type to utilize.
        /// </summary>
        [Browsable(true)]
        [Description("Gibt den Barcode-Typ an oder legt ihn fest")]
        [Category("Behavior")]
        [DefaultValue(BarCodeSymbology.Code128)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BarCodeSymbology Symbology { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text is visible.
        /// </summary>
        [Browsable(true)]
        [Description("Gibt an oder legt fest, ob der Text im Barcode angezeigt wird")]
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool ShowText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the width of the bars can be automatically defined.
        /// </summary>
        [Browsable(true)]
        [Description("Gibt an oder legt fest, ob die Strichbreite automatisch bestimmt werden kann")]
        [Category("Behavior")]
        [DefaultValue(true)]
        public bool IsAutoAdjustBarWidth { get; set; }

        /// <summary>
        /// Gets or sets the width of the bars (in 1/1000 inches).
        /// </summary>
        [Browsable(true)]
        [Description("Strichbreite (in tausendstel Zoll)")]
        [Category("Behavior")]
        [DefaultValue(DefaultBarWidth)]
        public int BarWidth { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the barcode is represented in vertical orientation.
        /// </summary>
        [Browsable(true)]
        [Description("Gibt an oder legt fest, ob der Barcode vertikal ausgegeben wird")]
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool IsVertical { get; set; }

        /// <summary>
        /// Gets or sets the alignment of a brick within its allotted rectangle.
        /// </summary>
        [Browsable(true)]
        [Description("Ausrichtung im Zeichenraum: Near heißt links bzw. unten")]
        [Category("Behavior")]
        [DefaultValue(BrickAlignment.Center)]
        public BrickAlignment BrickAlignment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the background is transparent.
        /// </summary>
        [Browsable(true)]
        [Description("Gibt an oder legt fest, ob der Hintergrund transparent ist")]
        [Category("Appearance")]
        [DefaultValue(true)]
        public bool IsTransparent { get; set; }

        /// <summary>
        /// Gets the Excel cell format string that is applied when the brick is exported.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [XtraSerializableProperty(XtraSerializationVisibility.Hidden)]
        public override string XlsxFormatString
        {
            // Always reports an empty format and ignores assignments, so a format string set on
            // this control never reaches an Excel export.
            get => string.Empty;
            set { }
        }

        /// <summary>
        /// Gets or sets the alignment of the text content.
        /// </summary>
        [DefaultValue(TextAlignment.MiddleCenter)]
        public override TextAlignment TextAlignment
        {
            // Overridden only to attach a DefaultValue that matches the MiddleCenter set in the
            // constructor, so the designer treats that alignment as the default.
            get => base.TextAlignment;
            set => base.TextAlignment = value;
        }

        /// <summary>
        /// Specifies whether text should wrap to the next line when it reaches the right border of a brick.    
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool WordWrap
        {
            // Overridden only to hide the property from the designer and from code completion; the
            // behaviour is the base implementation.
            get => base.WordWrap;
            set => base.WordWrap = value;
        }

        /// <summary>
        /// Serializes the properties of the report control.
        /// </summary>
        /// <param name="serializer"> The parameter that initiates serialization. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="serializer"/> is <c>null</c>. </exception>
        protected override void SerializeProperties(XRSerializer serializer)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // The base properties are written first, then the barcode settings under their
            // property names, which DeserializeProperties reads back under the same names.
            base.SerializeProperties(serializer);
            serializer.SerializeBoolean(nameof(ShowText), ShowText);
            serializer.SerializeBoolean(nameof(IsAutoAdjustBarWidth), IsAutoAdjustBarWidth);
            serializer.SerializeInteger(nameof(BarWidth), BarWidth);
            serializer.SerializeBoolean(nameof(IsVertical), IsVertical);
            serializer.SerializeBoolean(nameof(IsTransparent), IsTransparent);
            // Symbology is hidden from designer serialization, so this explicit entry is the only
            // place it is persisted in a saved layout.
            serializer.SerializeEnum(nameof(Symbology), Symbology);
        }

        /// <summary>
        /// Deserializes the properties of the report control.
        /// </summary>
        /// <param name="serializer"> The parameter that initiates deserialization. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="serializer"/> is <c>null</c>. </exception>
        protected override void DeserializeProperties(XRSerializer serializer)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Each fallback equals the constructor default, so a layout saved before a setting
            // existed loads with the same value a new control would have.
            base.DeserializeProperties(serializer);
            ShowText = serializer.DeserializeBoolean(nameof(ShowText), false);
            IsAutoAdjustBarWidth = serializer.DeserializeBoolean(nameof(IsAutoAdjustBarWidth), true);
            BarWidth = serializer.DeserializeInteger(nameof(BarWidth), DefaultBarWidth);
            IsVertical = serializer.DeserializeBoolean(nameof(IsVertical), false);
            IsTransparent = serializer.DeserializeBoolean(nameof(IsTransparent), true);
            // DeserializeEnum returns an object, so the cast is needed; the Code128 fallback
            // matches the constructor.
            Symbology = (BarCodeSymbology) serializer.DeserializeEnum(nameof(Symbology), typeof(BarCodeSymbology), BarCodeSymbology.Code128);
        }

        /// <summary>
        /// Returns a brick that should represent this report control in a printing document.
        /// </summary>
        /// <param name="childrenBricks"> A reference to the collection of brick objects that correspond with the children controls of the current XRControl. </param>
        /// <returns> A <see cref="BarcodeBrick"/> object. </returns>
        protected override VisualBrick CreateBrick(VisualBrick[] childrenBricks)
        {
            // PutStateToBrick casts the brick to BarcodeBrick, so the brick created here must stay
            // of that type.
            return new BarcodeBrick(this);
        }

        /// <summary>
        /// Copies the current values of report control properties to the brick.
        /// </summary>
        /// <param name="brick"> A brick to which the report control values are copied. </param>
        /// <param name="ps"> A DevExpress printing system instance. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="brick"/> or <paramref name="ps"/> is <c>null</c>. </exception>
        protected override void PutStateToBrick(VisualBrick brick, PrintingSystemBase ps)
        {
            if (brick == null)
            {
                throw new ArgumentNullException(nameof(brick));
            }

            if (ps == null)
            {
                throw new ArgumentNullException(nameof(ps));
            }

            // The base state is copied first, so the barcode-specific assignments below take
            // precedence over any overlapping values the base sets.
            base.PutStateToBrick(brick, ps);
            // This cast holds because CreateBrick always returns a BarcodeBrick; a brick of any
            // other type would throw InvalidCastException.
            var b = (BarcodeBrick) brick;
            b.Text = Text;
            b.ShowText = ShowText;
            b.IsAutoAdjustBarWidth = IsAutoAdjustBarWidth;
            b.BarWidth = BarWidth;
            b.IsVertical = IsVertical;
            // BrickAlignment is copied to the brick here but is not included in
            // SerializeProperties, so it is not part of what is written to a saved layout.
            b.BrickAlignment = BrickAlignment;
            b.IsTransparent = IsTransparent;
            b.BackColor = BackColor;
            b.Font = Font;
            b.TextAlignment = TextAlignment;
            // The full set of settings is copied on every call, so the brick reflects the
            // control's state at the time the document is built.
            b.Symbology = Symbology;
        }
    }
}
