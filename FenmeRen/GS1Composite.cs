/*
 * Builds a GS1 DataBar, UPC/EAN or GS1-128 barcode element for a label, both for on-screen drawing
 * and as a printer command string. Draw and IsCodeValid both refill the display data, configure
 * the shared barcode component through InitializeBarcodeGraphics and then hand it the data. Draw
 * also renders the image, resizes and repositions the element's rectangle, and paints it with the
 * requested rotation. MyToString picks EPL or EZPL output from the print job's printer language,
 * and the string constructor parses the same comma layout that the EZPL writer produces.
 */
using System;

namespace FenmeRen
{
    [System.Serializable]
    public class GS1Composite : Graphic
    {
        /// <summary>
        /// Refills the display data on each call, so changes made by rules since the last paint
        /// show up. The component has to be configured and given its Code before its Text is set.
        /// Every transform applied here is undone by the Restore at the end.
        /// </summary>
        public override void Draw(System.Drawing.Graphics g)
        {
            // Force to reprint anyway in case data has been changed by a rules
            dispdata = FillPrintingData(false);

            //Save Current Graphic Status
            System.Drawing.Drawing2D.GraphicsState state = g.Save();

            InitializeBarcodeGraphics(Symbology);

            // For the two Expanded symbologies, each "&G" in the data is replaced by the "È"
            // character before it reaches the component; the other symbologies get the data
            // unchanged.
            if (Symbology == GS1CompositeType.GS1Expanded || Symbology == GS1CompositeType.GS1ExpandedStacked)
                myBarcode.Code = dispdata.Replace("&G", "È");
            else
                myBarcode.Code = dispdata;   //code must be before text!!!

            // Extract linear and 2D parts
            string[] parts = dispdata.Split('|');
            // With no '|' the caption text becomes a single space; otherwise it is the second
            // piece, so "0061|ABC|X" gives "ABC" and anything after a second bar is dropped.
            if (parts.Length == 1) myBarcode.Text = " ";
            else myBarcode.Text = parts[1];

            myBarcode.QuietZoneWidth = Narrow * 5f / g.DpiX;
            myBarcode.SegmentsPerRow = SegmentsPerRow;
            myBarcode.BarColor = qColor;
            myBarcode.ForeColor = qColor;
            myBarcode.QuietZoneWidth = 0;
            myBarcode.Font = new System.Drawing.Font("Microsoft Sans Serif", 16);

            // Invalid data stops here, before the image is built, so nothing is painted and size
            // and rectangle keep their previous values.
            if (!myBarcode.IsCodeValid)
                return;

            _image = myBarcode.GetBarcodeImage();

            // Adapt the rectangle to the zoom
            float ratio = g.DpiX / 96f;
            // The image is measured at 96 DPI, so its size is scaled to the device. At DpiX 192
            // the ratio is 2, and a 150-pixel-wide image gives a width of 300. Any change marks
            // the element as just created, so its rectangle is rebuilt below.
            if (size.Width != _image.Width * ratio)
            {
                size.Width = _image.Width * ratio;
                justcreated = true;
            }
            if (size.Height != _image.Height * ratio)
            {
                size.Height = _image.Height * ratio;
                justcreated = true;
            }
            // Rebuilding the rectangle leaves (X, Y) as the anchor corner, and the barcode extends
            // away from it according to the rotation. When nothing changed, the existing alignment
            // adjustment is applied instead.
            if (justcreated)
            {
                switch (Direction)
                {
                    case Orientation.Angle0:
                    case Orientation.Angle0_Vertical:
                        SetRectangle(X, Y, size.Width, size.Height);
                        justcreated = false;
                        break;
                    case Orientation.Angle90:
                    case Orientation.Angle90_Vertical:
                        // A quarter turn swaps width and height and moves the left edge back. For
                        // example, X = 100 with a 50 × 20 barcode gives a rectangle at X 81 (100 −
                        // 20 + 1), 20 wide and 50 tall.
                        SetRectangle(X - size.Height + 1, Y, size.Height, size.Width);
                        justcreated = false;
                        break;
                    case Orientation.Angle180:
                    case Orientation.Angle180_Vertical:
                        SetRectangle(X - size.Width + 1, Y - size.Height + 1, size.Width, size.Height);
                        justcreated = false;
                        break;
                    case Orientation.Angle270:
                    case Orientation.Angle270_Vertical:
                        SetRectangle(X, Y - size.Width + 1, size.Height, size.Width);
                        justcreated = false;
                        break;
                }
            }
            else
            {
                // Adjust Positions in case of alignment different from none and not to be printed
                AdjustPosition();
            }

            // write with rotation
            switch (Direction)
            {
                // The unrotated case lets the component paint itself at the translated origin. The
                // rotated cases rotate about that origin and draw the cached image instead.
                case Orientation.Angle0:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    // Paint Barcode
                    myBarcode.DrawOnCanvas(g);
                    break;
                case Orientation.Angle90:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.RotateTransform(90f);
                    g.DrawImage(_image, 0, 0);
                    break;
                case Orientation.Angle180:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.RotateTransform(180f);
                    g.DrawImage(_image, 0, 0);
                    break;
                case Orientation.Angle270:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.RotateTransform(270f);
                    g.DrawImage(_image, 0, 0);
                    break;
            }

            // Restore Status
            g.Restore(state);
        }

        /// <summary>
        /// Uses the DPI of the shared static GraphicShape._graphics, not the Graphics being drawn
        /// on, to turn Narrow into the component's bar width. Bar height is a fixed multiple of
        /// that width for each symbology. With Narrow 2 at 96 DPI the width is about 0.0208, and 34
        /// times that gives about 0.708 for the Expanded types.
        /// </summary>
        private void InitializeBarcodeGraphics(GS1CompositeType bt)
        {
            switch (bt)
            {
                case GS1CompositeType.GS1Expanded:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarExpanded;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 34;
                    myBarcode.BarRatio = 3;
                    break;
                case GS1CompositeType.GS1ExpandedStacked:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarExpandedStacked;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 34;
                    myBarcode.BarRatio = 3;
                    break;
                case GS1CompositeType.GS1Limited:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarLimited;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 10;
                    myBarcode.BarRatio = 3;
                    break;
                case GS1CompositeType.GS1Omnidirectional:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBar;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 33;
                    myBarcode.BarRatio = 3;
                    break;
                case GS1CompositeType.GS1Stacked:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarStacked;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 33;
                    myBarcode.BarRatio = 3;
                    break;
                case GS1CompositeType.GS1StackedOmnidirectional:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarStackedOmnidirectional;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 33;
                    myBarcode.BarRatio = 3;
                    break;
                case GS1CompositeType.GS1Truncated:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1DataBarTruncated;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 13;
                    myBarcode.BarRatio = 3;
                    break;
                // The UPC and EAN cases also switch on guard bars four widths taller than the bars
                // (74 against 70), and set a quiet zone of 70 widths.
                case GS1CompositeType.GS1UpcA:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1UPCA;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 70;
                    myBarcode.BarRatio = 3;
                    myBarcode.GuardBar = true;
                    myBarcode.GuardBarHeight = myBarcode.BarWidth * 74;
                    myBarcode.QuietZoneWidth = myBarcode.BarWidth * 70;
                    break;
                case GS1CompositeType.GS1UpcE:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1UPCE;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 70;
                    myBarcode.BarRatio = 3;
                    myBarcode.GuardBar = true;
                    myBarcode.GuardBarHeight = myBarcode.BarWidth * 74;
                    myBarcode.QuietZoneWidth = myBarcode.BarWidth * 70;
                    break;
                case GS1CompositeType.GS1Ean13:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1EAN13;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 70;
                    myBarcode.BarRatio = 3;
                    myBarcode.GuardBar = true;
                    myBarcode.GuardBarHeight = myBarcode.BarWidth * 74;
                    myBarcode.QuietZoneWidth = myBarcode.BarWidth * 70;
                    break;
                case GS1CompositeType.GS1Ean8:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.GS1EAN8;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 70;
                    myBarcode.BarRatio = 3;
                    myBarcode.GuardBar = true;
                    myBarcode.GuardBarHeight = myBarcode.BarWidth * 74;
                    myBarcode.QuietZoneWidth = myBarcode.BarWidth * 70;
                    break;
                // Both GS1-128 composite variants use the same linear symbology and the same bar
                // settings.
                case GS1CompositeType.GS1128CCA:
                case GS1CompositeType.GS1128CCC:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UCC128;
                    myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;
                    myBarcode.BarHeight = myBarcode.BarWidth * 34;
                    myBarcode.BarRatio = 3;
                    break;
            }

            // Maps the caption setting onto the component's code alignment. Only None hides the
            // human-readable code.
            switch (CaptionAlignment)
            {
                case CaptionType.BottomAndCenter:
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.CenterBottom;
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
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.CenterTop;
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
                case CaptionType.None:
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.None;
                    myBarcode.DisplayCode = false;
                    break;
            }
        }

        // Barcode component
        private Neodynamic.SDK.Barcode.BarcodeProfessional myBarcode;
        /// <summary>
        /// The last image rendered by Draw; the rotated cases paint from it, and its size sets the
        /// element's size.
        /// </summary>
        private System.Drawing.Image _image;

        [System.ComponentModel.Description("Gets or sets the GS1Composite Symbology.")]
        [System.ComponentModel.Category("Barcode")]
        [System.Xml.Serialization.XmlAttribute]
        public GS1CompositeType Symbology { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the alignment of the barcode caption.")]
        public CaptionType CaptionAlignment { get; set; }


        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.Description("Gets or sets the Height of the bars.")]
        [System.ComponentModel.Category("Bars")]
        public float Height { get; set; }

        /// <summary>
        /// Passed to the component in both Draw and IsCodeValid, and written into the EZPL command.
        /// </summary>
        [System.ComponentModel.Category("Bars")]
        [System.ComponentModel.Description("Gets or sets the SegmentsPerRow of GS1 Databar Expanded Stacked. It is an even number ranging from 2 up to 22. Default is 4. ")]
        [System.Xml.Serialization.XmlAttribute]
        public int SegmentsPerRow { get; set; }

        [System.ComponentModel.Category("Bars")]
        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.Description("Gets or sets the Width of the narrowest bar.")]
        public float Narrow { get; set; }


        /// <summary>
        /// Rounds the converted height to whole pixels with .NET's default to-even rounding, so a
        /// product of 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        internal int _HeightInPixel
        {
            get
            {
                return (int)Math.Round(ConvertFactor(UnitType, Dpi) * Height, 0);
            }
        }
        /// <summary>
        /// Converts Narrow the same way, so with a factor of 8, Narrow 2 gives 16.
        /// </summary>
        internal int _NarrowInPixel
        {
            get
            {
                return (int)Math.Round(ConvertFactor(UnitType, Dpi) * Narrow, 0);
            }
        }



        // UPC A and UPC E need guardbar, and the good width


        private string[] Symbol = {"0", "1", "2", "3", "4",
			"5", "6", "7", "8", "9", "A", "B", "C"};
        /// <summary>
        /// Both code tables are indexed by the Symbology value and hold 13 entries each, so their
        /// order must follow the enum. The last two EPL entries are identical.
        /// </summary>
        private string[] SymbolEPL = {"R14","RT","RS","RSO_x","RL","RE_x","RES_x",
			"UA0", "UE0", "E30", "E80", "1E", "1E"};


        /// <summary>
        /// Defaults to the Omnidirectional symbology with sample data, a narrow bar of 2 and four
        /// segments per row. The component is created last, and Draw and IsCodeValid both need it.
        /// </summary>
        public GS1Composite() : base("B6", 4, 4, "None", 200, Unit.Dot)
        {
            Height = 0;
            Narrow = 2F;
            SegmentsPerRow = 4;
            Symbology = GS1CompositeType.GS1Omnidirectional;
            Direction = Orientation.Angle0;
            CaptionAlignment = CaptionType.BottomAndLeft;
            Data = "0061414199999";
            myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, but placed at the given position with
        /// the static default alignment.
        /// </summary>
        public GS1Composite(float x, float y) : base("B6", x, y)
        {
            Height = 0;
            Narrow = 2;
            SegmentsPerRow = 4;
            Symbology = GS1CompositeType.GS1Omnidirectional;
            Direction = Orientation.Angle0;
            Alignment = alignmentStatic;
            CaptionAlignment = CaptionType.BottomAndLeft; Data = "0061414199999";
            myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();
        }
        /// <summary>
        /// Parses a command in the layout that MyToStringEZPL writes: code, X, Y, narrow width,
        /// segments per row, height, direction, caption and data. Distances are divided by the unit
        /// factor to turn printer pixels back into units. With fewer than nine fields, only Name
        /// and the component are set.
        /// </summary>
        public GS1Composite(string command)
        {
            // pour la convertion de l'échelle
            float f = ConvertFactor(UnitType, Dpi);
            Name = "B6";
            myBarcode = new Neodynamic.SDK.Barcode.BarcodeProfessional();
            string[] fields = command.Split(',');
            if (fields.Length < 9) return;
            // Symbologie
            Symbology = (GS1CompositeType)Array.IndexOf(Symbol, fields[0].Substring(2));
            X = Convert.ToInt32(fields[1]) / f;
            Y = Convert.ToInt32(fields[2]) / f;
            Narrow = Convert.ToInt32(fields[3]) / f;
            SegmentsPerRow = Convert.ToInt32(fields[4]);
            Height = Convert.ToInt32(fields[5]) / f;
            CaptionAlignment = (CaptionType)Convert.ToInt32(fields[7]);
            Direction = (Orientation)Convert.ToInt32(fields[6]);
            // Data is rejoined from field 8 onward, so commas inside the barcode data survive
            // parsing.
            Data = string.Join(",", fields, 8, fields.Length - 8);
        }

        /// <summary>
        /// Runs the same refill and setup as Draw without rendering, and asks the component whether
        /// the data fits the symbology. It leaves dispdata and the component configured as a side
        /// effect.
        /// </summary>
        public bool IsCodeValid()
        {
            dispdata = FillPrintingData(false);
            InitializeBarcodeGraphics(Symbology);
            if (Symbology == GS1CompositeType.GS1Expanded || Symbology == GS1CompositeType.GS1ExpandedStacked)
                myBarcode.Code = dispdata.Replace("&G", "È");
            else
                myBarcode.Code = dispdata;
            myBarcode.SegmentsPerRow = SegmentsPerRow;
            return myBarcode.IsCodeValid;
        }


        internal override string MyToString()
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
                return MyToStringEPL();
            else
                return MyToStringEZPL();
        }
        internal string MyToStringEPL()
        {
            dispdata = FillPrintingData(true, true);
            // correspondance des caractères 

            string Symb = SymbolEPL[(int)Symbology];
            // EPL only distinguishes a shown caption ("B") from a hidden one ("N"), so the six
            // alignment values all collapse to "B".
            string Caption = "B";
            if (CaptionAlignment == CaptionType.None) Caption = "N";

            // EPL order is position, rotation, symbology code, narrow width, a fixed 2, height,
            // caption flag and data.
            return "B" + _XInPixel + "," + _YInPixel + "," + ((int)Direction) + "," + Symb + "," + _NarrowInPixel + ",2," + _HeightInPixel + "," + Caption + "," + DispData;
        }

        internal string MyToStringEZPL()
        {
            dispdata = FillPrintingData(true, true);
            // Field order matches what the string constructor parses, so a command written here
            // can be read back, apart from the time/date prefix that may come first.
            return GetTimeDateEZPL() + Name + Symbol[(int)Symbology] + "," + _XInPixel + "," +
                _YInPixel + "," + _NarrowInPixel + "," + SegmentsPerRow + "," + _HeightInPixel + "," +
                ((int)Direction) + "," + ((int)CaptionAlignment) + "," + DispData;
        }

        internal override string MyToString(float x, float y)
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
                return MyToStringEPL(x, y);
            else
                return MyToStringEZPL(x, y);
        }
        internal string MyToStringEPL(float x, float y)
        {
            dispdata = FillPrintingData(true);
            string Symb = SymbolEPL[(int)Symbology];
            string Caption = "B";
            if (CaptionAlignment == CaptionType.None) Caption = "N";

            // The given offsets are truncated to whole pixels before being added to the element's
            // own pixel position.
            return "B" + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + "," + ((int)Direction) + "," + Symb + "," + _NarrowInPixel + ",2," + _HeightInPixel + "," + Caption + "," + DispData;
        }

        internal string MyToStringEZPL(float x, float y)
        {
            dispdata = FillPrintingData(true);
            // Same layout as the unoffset EZPL writer, without the time/date prefix, and with the
            // position shifted by the truncated offset.
            return Name + Symbol[(int)Symbology] + "," + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) +
                "," + _NarrowInPixel + "," + SegmentsPerRow + "," + _HeightInPixel +
                "," + ((int)Direction) + "," + ((int)CaptionAlignment) + "," + DispData;

        }
        internal override string ToStringDBase(System.Data.DataRow row)
        {
            // The row is stored in a static field shared by every label before the command is
            // built, because MyToString takes no row argument.
            FenmeRen.QLabel.DataRow = row;
            return MyToString();
        }
        internal override string ToStringDBase(System.Data.DataRow row, float x, float y)
        {
            FenmeRen.QLabel.DataRow = row;
            return MyToString(x, y);
        }


    }
}
