/*
 * Implements a PDF417 barcode item that renders itself with the barcode library on screen and
 * emits a printer command, either for EPL or for the other supported language. Draw pushes the
 * item's settings into one reused library object, renders an image and, if rendering fails,
 * retries with more columns. It then sizes the item from the image, derives Rows and Columns back
 * from that size, places the rectangle for the chosen orientation and paints rotated about the
 * item's pixel position. The command builders convert Width and Height from layout units to dots
 * and write the current data after the settings.
 */
using System;
using  System.Drawing;
using  System.Windows.Forms;
using  System.ComponentModel;
using System.Xml.Serialization;
using Neodynamic.SDK.Barcode;
using System.Data;
using System.Drawing.Drawing2D;

namespace FenmeRen
{
    /// <summary>
    /// Summary description for Pdf417.
    /// </summary>
    [Serializable()]
    public class Pdf417 : Graphic
    {
        /// <summary>
        /// Created by the constructors and reused by Draw and IsCodeValid, so settings made by one
        /// call persist into the next.
        /// </summary>
        private BarcodeProfessional myBarcode;
        /// <summary>
        /// Last rendered barcode; null after a failed render.
        /// </summary>
        private System.Drawing.Image _image;

        /// <summary>
        /// In layout units; the command builders multiply it by ConvertFactor to get dots, and Draw
        /// uses it in the bar ratio and the row estimate.
        /// </summary>
        [Description("Gets or sets the Height of the bars."),
        Category("Dimensions"),
        XmlAttribute]
        public float Height { get; set; }
        [Description("Gets or sets the Width of the bars."),
        Category("Dimensions"),
        XmlAttribute]
        public float Width { get; set; }

        [Description("Gets or sets the number of rows."),
        Category("Dimensions"),
        XmlAttribute]
        public int Rows { get; set; }
        [Description("Gets or sets the number of columns."),
        Category("Dimensions"),
        XmlAttribute]
        public int Columns { get; set; }

        [Description("Gets or sets the Error Correction Level. Its value must be 0 up to 8."),
        Category("Encoding"),
        XmlAttribute]
        public int ErrorCorrectionLevel { get; set; }
        /// <summary>
        /// Dot values of Height and Width, recomputed by every command builder before use.
        /// </summary>
        internal int _HeightInPixel;
        internal int _WidthInPixel;
        public override void Draw(Graphics g)
        {
            dispdata = FillPrintingData(false);
            GraphicsState transState = g.Save();
            myBarcode.Symbology = Symbology.Pdf417;
            myBarcode.Pdf417AspectRatio = 0;
            myBarcode.Code = DispData;
            myBarcode.Pdf417CompactionType = Pdf417CompactionType.Auto;
            myBarcode.Pdf417ErrorCorrectionLevel = (Pdf417ErrorCorrection)(this.ErrorCorrectionLevel);
            // Width is divided by the surface resolution, so Width 2 on a 96 dpi surface sets a
            // bar width of about 0.0208.
            myBarcode.BarWidth = Width/g.DpiX;
            // EPL sets the ratio to three times Height over Width, so Height 4 and Width 2 give 6;
            // other languages pass Height unchanged, giving 4.
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                myBarcode.BarRatio = 3 * Height / Width;
            }
            else
            {
                myBarcode.BarRatio = Height;
            }
            myBarcode.Pdf417Rows = Rows;
            myBarcode.Pdf417Columns = Columns;
            myBarcode.QuietZoneWidth = 0;
            
            // When a render returns null, up to three more columns are tried, each raising Columns
            // for good. Starting at 3, the attempts use 3, 4, 5 and 6; if all fail, nothing is
            // drawn and Columns stays 6. Invalid data also draws nothing.
            if (_image != null)
                _image.Dispose();
            if (myBarcode.IsCodeValid)
            {
                _image = myBarcode.GetBarcodeImage();
                if (_image == null)
                {
                    Columns +=1;
                    myBarcode.Pdf417Columns = Columns;
                    _image = myBarcode.GetBarcodeImage();
                    if (_image == null)
                    {
                        Columns +=1;
                        myBarcode.Pdf417Columns = Columns;
                        _image = myBarcode.GetBarcodeImage();
                        if (_image == null)
                        {
                            Columns +=1;
                            myBarcode.Pdf417Columns = Columns;
                            _image = myBarcode.GetBarcodeImage();
                            if (_image == null)
                            {
                                g.Restore(transState);
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                g.Restore(transState);
                return;
            }
            // Image pixels are scaled by the surface resolution over 96, so on a 192 dpi surface a
            // 100-pixel image counts as 200; any size change marks the item for repositioning.
            float factor = g.DpiX / 96;
            if (size.Width != _image.Width *factor)
            {
                size.Width = _image.Width *factor;
                justcreated = true;
            }
            if (size.Height != _image.Height *factor)
            {
                size.Height = _image.Height*factor;
                justcreated = true;
            }
            // Adding 0.5 before truncation rounds to nearest. A width of 256 with Width 2 gives
            // 128, then (128 - 69) / 17 = 3.47; plus 0.5 that is 3.97, so Columns becomes 3.
            Columns = (int)((size.Width / Width - 69) / 17 + 0.5);
            // For height 120 and Height 4, EPL divides by 3 to get 10 rows; other languages divide
            // by Width, so Width 2 gives 15.
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                Rows = (int)(size.Height / Height / 3 + 0.5);
            }
            else
            {
                Rows = (int)(size.Height / Height / Width + 0.5);
            }
            // On a size change the rectangle is placed where the image lands after rotating about
            // (X, Y). At 90 and 270 degrees width and height swap; 90 and 180 shift the rectangle
            // left and 180 and 270 shift it up. A 200 by 60 image at 90 degrees with X 300 gets a
            // rectangle at X 241, 60 wide and 200 tall.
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
                        SetRectangle(X - size.Height+1, Y, size.Height, size.Width);
                        justcreated = false;
                        break;
                    case Orientation.Angle180:
                    case Orientation.Angle180_Vertical:
                        SetRectangle(X - size.Width+1, Y - size.Height+1, size.Width, size.Height);
                        justcreated = false;
                        break;
                    case Orientation.Angle270:
                    case Orientation.Angle270_Vertical:
                        SetRectangle(X, Y - size.Width+1, size.Height, size.Width);
                        justcreated = false;
                        break;
                }
            }
            else
            {
                // Without a size change, the base class's positioning is used instead.
                AdjustPosition();
            }
            // The _Vertical orientations are painted like the four plain ones, as they get the same
            // rectangle above. The saved state is restored afterwards, so the rotation does not
            // leak into later drawing on the same Graphics.
            switch (Direction)
            {
                case Orientation.Angle0:
                case Orientation.Angle0_Vertical:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.DrawImage(_image,0,0);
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
            g.Restore(transState);
        }

        /// <summary>
        /// Checks the current data against the current Rows and Columns only; compaction, error
        /// level and bar settings are whatever the last Draw left on the shared object.
        /// </summary>
        public bool IsCodeValid()
        {
            dispdata = FillPrintingData(false);
            myBarcode.Symbology = Symbology.Pdf417;
            myBarcode.Code = DispData;
            myBarcode.Pdf417Rows = Rows;
            myBarcode.Pdf417Columns = Columns;
            return myBarcode.IsCodeValid;
        }

        /// <summary>
        /// Defaults: bar width 2 and height 4, a 3 by 3 grid, error correction level 1 and
        /// placeholder data 1234, at (4, 4).
        /// </summary>
        public Pdf417()
            : base("P", 4f, 4f)
        {
            Height = 4;
            Width = 2;
            Direction = Orientation.Angle0;
            Rows = 3;
            Columns = 3;
            ErrorCorrectionLevel = 1;
            Alignment = GraphicShape.alignmentStatic;
            Data = "1234";
            myBarcode = new BarcodeProfessional();
        }
        
        public Pdf417(float x,float y):base("P",x,y)
        {
            Height = 4;
            Width = 2;
            Direction = Orientation.Angle0;
            Rows = 3;
            Columns = 3;
            ErrorCorrectionLevel = 1;
            Data = "1234";
            Alignment = GraphicShape.alignmentStatic;
            myBarcode = new BarcodeProfessional();
        }

        /// <summary>
        /// Parses a stored command. x, y, Width and Height are dots divided by ConvertFactor; Rows,
        /// Columns and the error level are taken as they are. The eighth field is skipped and a
        /// ninth, if present, sets Direction. The emitted command carries its data after the line
        /// break, not in this line, so Data gets the placeholder.
        /// </summary>
        public Pdf417(string command)
        {
            float factor = ConvertFactor(UnitType,Dpi);
            Name = "P";
            myBarcode = new BarcodeProfessional();
            string[] words = command.Split(',');
            if (words.Length < 8)
                return;
            X = Convert.ToInt32(words[0].Substring(1)) / factor;
            Y = Convert.ToInt32(words[1]) / factor;
            Width = Convert.ToInt32(words[2]) / factor;
            Height = Convert.ToInt32(words[3]) / factor;
            Rows = Convert.ToInt32(words[4]);
            Columns = Convert.ToInt32(words[5]);
            ErrorCorrectionLevel = Convert.ToInt32(words[6]);
            if (words.Length >= 9)
                Direction = (Orientation)Convert.ToInt32(words[8]);

            else
                Direction = Orientation.Angle0;
            Data = "1234";
        }

        /// <summary>
        /// Chooses the command form by the printer language shared through PrintJob.
        /// </summary>
        internal override string MyToString()
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                return MyToStringEPL();
            }
            return MyToStringEZPL();
        }

        /// <summary>
        /// EPL b command: the symbol width is the item width plus four module widths and the height
        /// is the item height. x is the module width in dots and y is three times the bar height.
        /// If the factor is 8, Width 2 and Height 4 give x16 and y96. Dots are rounded with
        /// Math.Round's to-even rule.
        /// </summary>
        internal string MyToStringEPL()
        {
            dispdata = FillPrintingData(true,true);
            float factor = ConvertFactor(UnitType, Dpi);
            _HeightInPixel = (int)Math.Round(factor * Height, 0);
            _WidthInPixel = (int)Math.Round(factor * Width, 0);

            return "b" + _XInPixel + "," + _YInPixel + ",P,"
                + ((int)Math.Round(size.Width) + _WidthInPixel*4) + "," + (int)Math.Round(size.Height) + ",f0,x" + _WidthInPixel + ",y" 
                + ((_HeightInPixel*3) + ",s") + ErrorCorrectionLevel + ",t0,o" 
                + (int)Direction + "," + DispData ;
        }

        /// <summary>
        /// Other-language form: the name, position, module width and bar height in dots, rows,
        /// columns, error level, the ByteLen value and the direction, then CR LF and the data on
        /// its own line.
        /// </summary>
        internal string MyToStringEZPL()
        {
            dispdata = FillPrintingData(true, true);
            float factor = ConvertFactor(UnitType, Dpi);
            _HeightInPixel = (int)Math.Round(factor * Height, 0);
            _WidthInPixel = (int)Math.Round(factor * Width, 0);
            
            return Name + _XInPixel + "," + _YInPixel + "," + _WidthInPixel + "," +
                _HeightInPixel + "," + Rows + "," + Columns + "," +
                ErrorCorrectionLevel + "," + ByteLen() + "," + (int)Direction + "\r\n" + DispData;
        }

        /// <summary>
        /// The offset builders add x and y, truncated to integers, to the pixel position and fill the
        /// data with the single-argument FillPrintingData form.
        /// </summary>
        internal override string MyToString(float x, float y)
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                return MyToStringEPL(x, y);
            }
            return MyToStringEZPL(x, y);
        }

        internal string MyToStringEPL(float x, float y)
        {
            dispdata = FillPrintingData(true);
            float factor = ConvertFactor(UnitType, Dpi);
            _HeightInPixel = (int)Math.Round(factor * Height, 0);
            _WidthInPixel = (int)Math.Round(factor * Width, 0);

            return "b" + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + ",P," 
                + ((int)Math.Round(size.Width) + _WidthInPixel*4) + "," + (int)Math.Round(size.Height) + ",f0,x" + _WidthInPixel + ",y" 
                + (_HeightInPixel*3 + ",s") + ErrorCorrectionLevel + ",t0,o" 
                + (int)Direction + "," + DispData;
        }

        internal string MyToStringEZPL(float x, float y)
        {
            dispdata = FillPrintingData(true);
            float factor = ConvertFactor(UnitType, Dpi);
            _HeightInPixel = (int)Math.Round(factor * Height, 0);
            _WidthInPixel = (int)Math.Round(factor * Width, 0);

            return Name + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + "," + _WidthInPixel + "," +
                _HeightInPixel + "," + Rows + "," + Columns + "," +
                ErrorCorrectionLevel + "," + ByteLen() + "," + (int)Direction + "\r\n" + DispData;
        }

        internal override string ToStringDBase(DataRow row)
        {
            // Stores the row in the shared QLabel.DataRow before building and leaves it there.
            QLabel.DataRow = row;

            return MyToString() ;
        }

        internal override string ToStringDBase(DataRow row, float x, float y)
        {

            QLabel.DataRow = row;
            return MyToString(x, y);
        }
    }


}
