/*
 * Models a GS1 DataBar barcode element. The integer value of its symbology picks the code from two
 * parallel tables, one for each printer language. Drawing, validation and command output all set
 * up the shared BarcodeProfessional renderer, first through InitializeBarcodeGraphics and then
 * with the data. Draw also uses the rendered image size to refresh the stored size and bounds
 * before drawing at the chosen rotation. The string constructor reads back the EZPL field order
 * that MyToStringEZPL writes, and ToStringDBase sets QLabel.DataRow before the command is built.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.Data;
using System.Xml.Serialization;
using Neodynamic.SDK.Barcode;
using System.ComponentModel;

namespace FenmeRen
{
    [Serializable]
    public class GS1DataBar : Graphic
    {
        /// <summary>
        /// The command constructor maps a code back to the symbology with Array.IndexOf, so a code
        /// not in this table gives -1 cast to GS1DataBarType.
        /// </summary>
        private String[] Symbol =                      // string arrays corresponding to code types
		    { "0", "1", "2", "3", "4", "5", "6"}; // Expanded, ExpandedStacked, Limited, Omnidirectional, Stacked, StackedOmnidirectional, Truncated

        /// <summary>
        /// Indexed by (int)Symbology in the same way as Symbol, so both tables must keep the same
        /// length and order.
        /// </summary>
        private String[] SymbolEPL =                      // string arrays corresponding to code types	   				 
            { "R14", "RT", "RS", "RSO_x", "RL", "RE_x", "RES_x" };

        /// <summary>
        /// Bar height comes from Narrow through InitializeBarcodeGraphics and is then divided by
        /// DpiX below. The Height property is not used when drawing. Expanded and ExpandedStacked
        /// data has "&amp;G" replaced before it is passed to the renderer.
        /// </summary>
        public override void Draw(Graphics g)
        {
            dispdata = FillPrintingData(false);
            GraphicsState gs = g.Save();
            InitializeBarcodeGraphics(Symbology);
            if (Symbology == GS1DataBarType.GS1Expanded || Symbology == GS1DataBarType.GS1ExpandedStacked)
                myBarcode.Code = dispdata.Replace("&G", char.ConvertFromUtf32(200));
            else
                myBarcode.Code = dispdata;
            myBarcode.QuietZoneWidth = this.Narrow * 5 / g.DpiX;
            myBarcode.BarWidth = this.Narrow / g.DpiX;
            myBarcode.SegmentsPerRow = this.SegmentsPerRow;
            myBarcode.BarHeight /= g.DpiX;
            myBarcode.BarColor = this.qColor;
            myBarcode.ForeColor = this.qColor;
            myBarcode.QuietZoneWidth = 0;
            myBarcode.Font = new Font("Microsoft Sans Serif", 16);

            // Data the renderer rejects draws nothing and leaves the stored size and bounds as
            // they were.
            if (!myBarcode.IsCodeValid)
                return;

            if (_image != null)
                _image.Dispose();
            _image = myBarcode.GetBarcodeImage();
            // The image is scaled by DpiX/96: on a 192-DPI surface a 100-pixel-wide image counts
            // as 200. Any difference from the stored size marks the bounds to be rebuilt.
            float f = g.DpiX / 96.0F;
            if (size.Width != _image.Width *f)
            {
                this.size.Width = _image.Width * f;
                this.justcreated = true;
            }
            if (size.Height != _image.Height * f)
            {
                this.size.Height = _image.Height * f;
                this.justcreated = true;
            }
            // Bounds are rebuilt so that (X, Y) stays the point the image is rotated about. For
            // Angle90 with X=100 and a 50×20 image, the rotated image covers X from 81 to 100,
            // hence SetRectangle(81, Y, 20, 50).
            if (this.justcreated)
            {
                switch (Direction)
                {
                    case Orientation.Angle0:
                    case Orientation.Angle0_Vertical:
                        SetRectangle(X, Y, size.Width , size.Height);
                        this.justcreated = false;
                        break;
                    case Orientation.Angle90:
                    case Orientation.Angle90_Vertical:
                        SetRectangle(X - size.Height + 1, Y, size.Height , size.Width );
                        this.justcreated = false;
                        break;
                    case Orientation.Angle180:
                    case Orientation.Angle180_Vertical:
                        SetRectangle(X - size.Width + 1, Y - size.Height + 1, size.Width , size.Height );
                        this.justcreated = false;
                        break;
                    case Orientation.Angle270:
                    case Orientation.Angle270_Vertical:
                        SetRectangle(X, Y - size.Width + 1, size.Height, size.Width );
                        this.justcreated = false;
                        break;
                }
            }
            else
                AdjustPosition();

            // Angle0 draws directly through the renderer, and the other plain angles rotate the
            // cached image about (X, Y) in pixels. The _Vertical orientations match no case here,
            // so only their bounds are updated.
            switch (this.Direction)
            {
                case Orientation.Angle0:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    myBarcode.DrawOnCanvas(g);
                    break;
                case Orientation.Angle90:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.RotateTransform(90);
                    g.DrawImage(_image, 0, 0);
                    break;
                case Orientation.Angle180:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.RotateTransform(180);
                    g.DrawImage(_image, 0, 0);
                    break;
                case Orientation.Angle270:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.RotateTransform(270);
                    g.DrawImage(_image, 0, 0);
                    break;
            }
            g.Restore(gs);
        }

        /// <summary>
        /// The most recent image from Draw, reused for the rotated drawing cases.
        /// </summary>
        System.Drawing.Image _image;
        Neodynamic.SDK.Barcode.BarcodeProfessional myBarcode;
        /// <summary>
        /// Bar height is a fixed multiple of Narrow for each symbology; for example,
        /// Omnidirectional with Narrow 2 gives 66 before Draw divides it by DpiX. A CaptionType not
        /// listed keeps the caption settings left by the previous call on the same renderer.
        /// </summary>
        private void InitializeBarcodeGraphics(GS1DataBarType bt)
        {
            switch (bt)
            {
                case GS1DataBarType.GS1Expanded:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarExpanded;
                    myBarcode.BarHeight = this.Narrow * 34;
                    break;
                case GS1DataBarType.GS1ExpandedStacked:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarExpandedStacked;
                    myBarcode.BarHeight = this.Narrow * 34;
                    break;
                case GS1DataBarType.GS1Limited:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarLimited;
                    myBarcode.BarHeight = this.Narrow * 10;
                    break;
                case GS1DataBarType.GS1Omnidir:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarOmnidirectional;
                    myBarcode.BarHeight = this.Narrow * 33;
                    break;
                case GS1DataBarType.GS1Stacked:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarStacked;
                    myBarcode.BarHeight = this.Narrow *34;
                    break;
                case GS1DataBarType.GS1StackedOmnidir:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarStackedOmnidirectional;
                    myBarcode.BarHeight = this.Narrow * 33;
                    break;
                case GS1DataBarType.GS1Truncated:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarTruncated;
                    myBarcode.BarHeight = this.Narrow * 13;
                    break;
            }

            switch (this.CaptionAlignment)
            {
                default:
                    break;
                case CaptionType.None:
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BottomJustify;
                    myBarcode.DisplayCode = false;
                    break;
                case CaptionType.BottomAndCenter:
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BottomCenter;
                    myBarcode.DisplayCode = true;
                    break;
                case CaptionType.BottomAndLeft:
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BottomLeft;
                    myBarcode.DisplayCode = true;
                    break;
                case CaptionType.BottomAndRight:
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BottomRight;
                    myBarcode.DisplayCode = true;
                    break;
                case CaptionType.TopAndCenter:
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.TopCenter;
                    myBarcode.DisplayCode = true;
                    break;
                case CaptionType.TopAndLeft:
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.TopLeft;
                    myBarcode.DisplayCode = true;
                    break;
                case CaptionType.TopAndRight:
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.TopRight;
                    myBarcode.DisplayCode = true;
                    break;
            }

        }

        /// <summary>
        /// Gets or sets the GS1DataBar Symbology.
        /// </summary>
        [CategoryAttribute("Barcode"),
        XmlAttribute,
        DescriptionAttribute("Gets or sets the GS1DataBar Symbology.")]
        public GS1DataBarType Symbology { set; get; }

        /// <summary>
        /// Gets or sets the alignment of the barcode caption.
        /// </summary>
        [CategoryAttribute("Appearance"),
        XmlAttribute,
        DescriptionAttribute("Gets or sets the alignment of the barcode caption.")]
        public CaptionType CaptionAlignment { set; get; }

        /// <summary>
        /// Gets or sets the Height of the bars.
        /// </summary>
        [CategoryAttribute("Bars"),
        XmlAttribute,
        DescriptionAttribute("Gets or sets the Height of the bars.")]
        public float Height { set; get; }

        /// <summary>
        /// Gets or sets the SegmentsPerRow of GS1 Databar Expanded Stacked. It is an even number ranging from 2 up to 22. Default is 4. 
        /// </summary>
        [CategoryAttribute("Bars"),
        XmlAttribute,
        DescriptionAttribute("Gets or sets the SegmentsPerRow of GS1 Databar Expanded Stacked. It is an even number ranging from 2 up to 22. Default is 4. ")]
        public int SegmentsPerRow { set; get; }

        /// <summary>
        /// Gets or sets the Width of the narrowest bar.
        /// </summary>
        [CategoryAttribute("Bars"),
        XmlAttribute,
        DescriptionAttribute("Gets or sets the Width of the narrowest bar.")]
        public float Narrow { set; get; }

        /// <summary>
        /// Both values are scaled by the unit factor and rounded with Math.Round's default
        /// midpoint-to-even rule, so 2.5 becomes 2. They are used only in the printer commands.
        /// </summary>
        internal int _HeightInPixel { get { return (int)Math.Round(GraphicShape.ConvertFactor(UnitType, this.Dpi) * this.Height, 0); } }
        internal int _NarrowInPixel { get { return (int)Math.Round(GraphicShape.ConvertFactor(UnitType, this.Dpi) * this.Narrow, 0); } }

        #region "Constructors"

        /// <summary>
        /// Defaults to an Omnidirectional symbol with 13-digit data, a caption at the bottom left
        /// and a renderer ready for Draw.
        /// </summary>
        public GS1DataBar()
            : base("B5", 4, 4, "None", 200, Unit.Dot)
        {
            this.Height = 24;
            this.Narrow = 2;
            this.SegmentsPerRow = 4;
            this.Symbology = GS1DataBarType.GS1Omnidir;
            this.Direction = Orientation.Angle0;
            this.CaptionAlignment = CaptionType.BottomAndLeft;
            this.Data = "0061414199999";
            myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one also takes the Alignment from
        /// GraphicShape.alignmentStatic.
        /// </summary>
        public GS1DataBar(float x, float y)
            : base("B5", x, y)
        {
            this.Height = 24;
            this.Narrow = 2;
            this.SegmentsPerRow = 4;
            this.Symbology = GS1DataBarType.GS1Omnidir;
            this.Direction = Orientation.Angle0;
            this.Alignment = GraphicShape.alignmentStatic;
            this.CaptionAlignment = CaptionType.BottomAndLeft;
            this.Data = "0061414199999";
            myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();
        }

        /// <summary>
        /// Constructor for import from SxV, SV1 and SV2 label form.
        /// </summary>
        /// <param name="command"></param>
        public GS1DataBar(string command)
        {
            // Reads the EZPL form, for example "B52,100,50,2,4,24,0,1,data" with f = 1: type code,
            // then x, y, narrow, segments per row, height, direction, caption and data. The data
            // is everything from s[8] on, commas included. Fewer than nine fields returns with
            // only the unit factor and the renderer set up.
            float f = GraphicShape.ConvertFactor(UnitType, this.Dpi);

            this.Name = "B5";
            myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();
            string[] s = command.Split(',');
            int len = s.Length;
            if (len < 9) return;
            else
            {
                // Drops the "B5" name prefix and leaves the Symbol code.
                this.Symbology = (GS1DataBarType)Array.IndexOf(Symbol, s[0].Substring(2));
                X = Convert.ToInt32(s[1]) / f;
                Y = Convert.ToInt32(s[2]) / f;
                this.Narrow = Convert.ToInt32(s[3]) / f;
                this.SegmentsPerRow = Convert.ToInt32(s[4]);
                this.Height = Convert.ToInt32(s[5]) / f;
                this.CaptionAlignment = (CaptionType)Convert.ToInt32(s[7]);
                this.Direction = (Orientation)Convert.ToInt32(s[6]);
                this.Data = string.Join(",", s, 8, len - 8);
            }
        }
        #endregion

        #region "..."

        /// <summary>
        /// Prepares the renderer the same way Draw does for symbology, caption and data, but
        /// without bar width or font, and returns the renderer's verdict without drawing.
        /// </summary>
        public bool IsCodeValid()
        {
            dispdata = FillPrintingData(false);
            InitializeBarcodeGraphics(Symbology);
            if (Symbology == GS1DataBarType.GS1Expanded || Symbology == GS1DataBarType.GS1ExpandedStacked)
                myBarcode.Code = dispdata.Replace("&G", char.ConvertFromUtf32(200));
            else
                myBarcode.Code = dispdata;
            myBarcode.SegmentsPerRow = SegmentsPerRow;
            return myBarcode.IsCodeValid;
        }

        #endregion

        /// <summary>
        /// Any language other than EPL gets the EZPL form.
        /// </summary>
        internal override string MyToString()
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                return MyToStringEPL();
            }
            else
            {
                return MyToStringEZPL();
            }
        }
        /// <summary>
        /// The EPL line holds origin, rotation, type code, narrow width, a fixed 2, bar height, a
        /// B/N caption flag and the data. The caption is only on or off: every alignment other than
        /// None prints "B".
        /// </summary>
        internal string MyToStringEPL()
        {

            this.dispdata= FillPrintingData(true, true);
            String type = SymbolEPL[(int)Symbology];
            String caption = "B";
            if (CaptionAlignment == CaptionType.None)
                caption = "N";

            return "B"+_XInPixel + "," + _YInPixel + "," + (int)Direction+ "," + type + ","
                + _NarrowInPixel + ",2," + this._HeightInPixel + "," + caption + "," + this.DispData; // width command (must come before height command!!)
        }
        /// <summary>
        /// Writes fields in the order the string constructor reads them, so the command parses back
        /// into the same settings once the pixel values are divided by the unit factor.
        /// </summary>
        internal string MyToStringEZPL()
        {
            this.dispdata = FillPrintingData(true, true);
            return this.Name + this.Symbol[(int)Symbology]
                    + "," + this._XInPixel + "," + this._YInPixel + "," + this._NarrowInPixel + "," + this.SegmentsPerRow + ","
                    + this._HeightInPixel + "," + (int)Direction + "," + (int)CaptionAlignment + "," + this.DispData;
        }
        /// <summary>
        /// The preview offset is truncated toward zero before it is added, so x = 12.7 shifts the
        /// origin by 12.
        /// </summary>
        internal override string MyToString(float x, float y)
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
                return MyToStringEPL(x, y);
            else
                return MyToStringEZPL(x, y);
        }
            internal string MyToStringEPL(float x, float y)
        {
            this.dispdata = FillPrintingData(true);
            String type = SymbolEPL[(int)Symbology];
            String caption = "B";
            if (CaptionAlignment == CaptionType.None)
                caption = "N";

            return "B" + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + "," + (int)Direction + "," + type + ","
                + this._NarrowInPixel + ",2," + this._HeightInPixel + "," + caption + "," + DispData; // width command (must come before height command!!)
        }
            internal string MyToStringEZPL(float x, float y)
        {
            this.dispdata = FillPrintingData(true);
                return Name + Symbol[(int)Symbology] + "," + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + "," + this._NarrowInPixel + "," + SegmentsPerRow + ","
                        + this._HeightInPixel + "," + (int)Direction + "," + (int)CaptionAlignment + "," + DispData;
        }

        /// <summary>
        /// The row is assigned to QLabel.DataRow before the command is built and is left there
        /// afterwards.
        /// </summary>
        internal override string ToStringDBase(System.Data.DataRow row)
        {
            QLabel.DataRow = row;
            return MyToString();
        }
        internal override string ToStringDBase(System.Data.DataRow row, float x, float y)
        {
            QLabel.DataRow = row;
            return MyToString(x, y);
        }
    }

}
