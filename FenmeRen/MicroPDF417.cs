/*
 * Renders a MicroPDF417 barcode for preview through BarcodeProfessional and builds its printer
 * command. Draw passes the display data as is and sets bar width and ratio from Width and Height.
 * It picks the symbol version by looking up Mode in versionByMode, then sizes, anchors and rotates
 * the image as the DataMatrix graphic does. The string constructor reads the field layout that
 * MyToString writes, and both MyToString overloads emit that one format whatever the printer
 * language.
 */
using System;
using System.Drawing;
using System.Data;
using System.ComponentModel;
using System.Xml.Serialization;
using Neodynamic.SDK.Barcode;

namespace FenmeRen
{
    /// <summary>
    /// MicroPdf417.
    /// </summary>
    [Serializable]
    public class MicroPdf417 : Graphic
    {
        private BarcodeProfessional myBarcode = null;
        private System.Drawing.Image _image = null;
        /// <summary>
        /// Maps Mode to the library's MicroPdf417Version value. Mode must be 0 to 33 or the lookup
        /// throws IndexOutOfRangeException; the default Mode 3 selects the value 4.
        /// </summary>
        private int[] versionByMode = new int[] {1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 
                                      25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 24};

        /// <summary>
        /// Set from Width and Height each time a command is built; Draw does not update these.
        /// </summary>
        internal int _HeightInPixel;
        internal int _WidthInPixel;

        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(Graphics g)
        {
            dispdata = FillPrintingData(false);
            System.Drawing.Drawing2D.GraphicsState gs = g.Save();

            myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.MicroPDF417;
            myBarcode.Code = DispData;
            myBarcode.Pdf417CompactionType = Neodynamic.SDK.Barcode.Pdf417CompactionType.Auto;
            // Bar width scales with Width over screen DPI, and the bar ratio is Height divided by
            // Width, so the defaults of 4 and 2 give a ratio of 2.
            myBarcode.BarWidth = Width / g.DpiX;
            myBarcode.BarRatio = Height / Width;
            myBarcode.MicroPdf417Version = (Neodynamic.SDK.Barcode.MicroPdf417Version)versionByMode[Mode];
            myBarcode.QuietZoneWidth = 0;


            // Draw repeats the DataMatrix flow; invalid data draws nothing.
            if (myBarcode.IsCodeValid)
            {
                if (_image != null)
                    _image.Dispose();
                _image = myBarcode.GetBarcodeImage();
                if (_image != null)
                {
                    // Uses the same 96-DPI scaling, size-change check and anchoring rules as
                    // DataMatrix.Draw.
                    float scale = g.DpiX / 96;
                    if (size.Width != _image.Width * scale)
                    {
                        size.Width = _image.Width * scale;
                        justcreated = true;
                    }
                    if (size.Height != _image.Height * scale)
                    {
                        size.Height = _image.Height * scale;
                        justcreated = true;
                    }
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
                        AdjustPosition();

                    switch (Direction)
                    {
                        case Orientation.Angle0:
                        case Orientation.Angle0_Vertical:
                            // Translate first, then rotate, so the image turns about the pixel
                            // anchor.
                            g.TranslateTransform(_XInPixel, _YInPixel);
                            g.DrawImage(_image, 0, 0);
                            break;
                        case Orientation.Angle90:
                        case Orientation.Angle90_Vertical:
                            g.TranslateTransform(_XInPixel, _YInPixel);
                            g.RotateTransform(90);
                            g.DrawImage(_image, 0, 0);
                            break;
                        case Orientation.Angle180:
                        case Orientation.Angle180_Vertical:
                            g.TranslateTransform(_XInPixel, _YInPixel);
                            g.RotateTransform(180);
                            g.DrawImage(_image, 0, 0);
                            break;
                        case Orientation.Angle270:
                        case Orientation.Angle270_Vertical:
                            g.TranslateTransform(_XInPixel, _YInPixel);
                            g.RotateTransform(270);
                            g.DrawImage(_image, 0, 0);
                            break;
                    }
                }
            }
            g.Restore(gs);
        }

        /// <summary>
        /// IsCodeValid.
        /// </summary>
        public bool IsCodeValid()
        {
            // Bar width, ratio and quiet zone keep whatever the last Draw set.
            dispdata = FillPrintingData(false);
            myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.MicroPDF417;
            myBarcode.Code = DispData;
            myBarcode.Pdf417CompactionType = Neodynamic.SDK.Barcode.Pdf417CompactionType.Auto;
            myBarcode.MicroPdf417Version = (Neodynamic.SDK.Barcode.MicroPdf417Version)versionByMode[Mode];

            return myBarcode.IsCodeValid;
        }

        /// <summary>
        /// InitializeBarcodeGraphics.
        /// </summary>
        private void InitializeBarcodeGraphics()
        {

        }

        /// <summary>
        /// Height.
        /// </summary>
        [XmlAttribute()]
        [Category("Dimensions")]
        [Description("Gets or sets the Height of the bars.")]
        public float Height { get; set; }

        /// <summary>
        /// Width.
        /// </summary>
        [Category("Dimensions")]
        [XmlAttribute()]
        [Description("Gets or sets the Width of the bars.")]
        public float Width { get; set; }


        /// <summary>
        /// Mode.
        /// </summary>
        [XmlAttribute()]
        [Description("Gets or sets the mode of MicroPdf417.")]
        [Category("Dimensions")]
        public int Mode { get; set; }

        /// <summary>
        /// MicroPdf417.
        /// </summary>
        public MicroPdf417()
            : base("PM", 4, 4)
        {
            // Both coordinate constructors also set Alignment to the static alignment; the string
            // constructor does not.
            Height = 4;
            Width = 2;
            Direction = Orientation.Angle0;
            Mode = 3;
            Alignment = FenmeRen.GraphicShape.alignmentStatic;
            Data = "1234";
            myBarcode = new BarcodeProfessional();
        }

        /// <summary>
        /// MicroPdf417.
        /// </summary>
        public MicroPdf417(float x, float y)
            : base("PM", x, y)
        {
            Height = 4;
            Width = 2;
            Direction = Orientation.Angle0;
            Mode = 3;
            Data = "1234";
            Alignment = FenmeRen.GraphicShape.alignmentStatic;
            myBarcode = new BarcodeProfessional();
        }

        /// <summary>
        /// MicroPdf417.
        /// </summary>
        public MicroPdf417(string command)
        {

            // The factor comes from the current UnitType and Dpi. Position and bar sizes in the
            // command are in dots and are divided by it.
            float factor = GraphicShape.ConvertFactor(UnitType, Dpi);
            Name = "PM";
            myBarcode = new BarcodeProfessional();
            String[] words = command.Split(',');
            // Six fields are needed; with fewer, only Name and the barcode object are set.
            if (words.Length < 6)
                return;
            // Skips the two-character Name prefix of the first field; words[5], the ByteLen slot
            // in MyToString's output, is not read. Example: "PM10,20,2,4,3,5,1" gives X 10/factor,
            // Y 20/factor, Width 2/factor, Height 4/factor, Mode 3 and Direction 1. Non-numeric
            // fields make Convert.ToInt32 throw FormatException.
            X = Convert.ToInt32(words[0].Substring(2)) / factor;
            Y = Convert.ToInt32(words[1]) / factor;
            Width = Convert.ToInt32(words[2]) / factor;
            Height = Convert.ToInt32(words[3]) / factor;
            Mode = Convert.ToInt32(words[4]);
            // A missing seventh field means Angle0.
            if (words.Length >= 7)
                Direction = (Orientation)Convert.ToInt32(words[6]);
            else
                Direction = Orientation.Angle0;

            Data = "1234";
        }

        internal override string MyToString()
        {
            dispdata = FillPrintingData(true, true);
            float factor = GraphicShape.ConvertFactor(UnitType, Dpi);

            // Sizes are rounded to whole dots; for example, with a factor of 8, Height 4 gives 32.
            _HeightInPixel = (int)Math.Round(factor * this.Height, 0);
            _WidthInPixel = (int)Math.Round(factor * this.Width, 0);

            // Name, x, y, width, height, Mode, ByteLen(), Direction, then CRLF and the data.
            return
                Name + _XInPixel + "," + _YInPixel + "," + _WidthInPixel + "," + _HeightInPixel + "," + Mode + "," + ByteLen() + "," + (int)Direction + "\r\n" + DispData;
        }

        internal override string MyToString(float x, float y)
        {
            // The same layout as above, with the offsets truncated to int and added, and
            // FillPrintingData called with one argument.
            dispdata = FillPrintingData(true);
            float factor = GraphicShape.ConvertFactor(UnitType, Dpi);

            _HeightInPixel = (int)Math.Round(factor * this.Height, 0);
            _WidthInPixel = (int)Math.Round(factor * this.Width, 0);

            return
                Name + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + "," + _WidthInPixel + "," + _HeightInPixel + "," + Mode + "," + ByteLen() + "," + (int)Direction + "\r\n" + DispData;
        }

        internal override string ToStringDBase(DataRow row)
        {
            // Sets the static QLabel.DataRow, which stays set after return, then builds the
            // command.
            QLabel.DataRow = row;
            return MyToString();
        }

        internal override string ToStringDBase(DataRow row, float x, float y)
        {
            QLabel.DataRow = row;
            return MyToString(x, y);
        }

    }
}
