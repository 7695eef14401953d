/*
 * Renders a DataMatrix barcode for on-screen preview through the BarcodeProfessional library and
 * builds the matching printer command text. Draw and IsCodeValid both turn the display data into
 * tilde hex escapes before handing it to the library. Draw then sizes the graphic from the image
 * the library produces and paints it rotated by Direction. The string constructor reads the
 * comma-separated fields that MyToStringEZPL writes, and the MyToString overloads choose EPL or
 * the other format from the static PrintJob.printerLanguage.
 */
using System;
using System.Text;
using System.Drawing;
using System.Data;
using System.ComponentModel;
using System.Xml.Serialization;
using Neodynamic.SDK.Barcode;

namespace FenmeRen
{
    /// <summary>
    /// DataMatrix
    /// </summary>
    [Serializable]
    public class DataMatrix : Graphic
    {
        /// <summary>
        /// Created in every constructor; Draw and IsCodeValid reconfigure it on each call.
        /// </summary>
        private BarcodeProfessional myBarcode = null;
        /// <summary>
        /// The last image from the library; it is disposed before being replaced, so only one is
        /// held at a time.
        /// </summary>
        private System.Drawing.Image _image = null;

        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(Graphics g)
        {
            dispdata = FillPrintingData(false);
            // Saved so that the translate and rotate below are undone by Restore at the end,
            // whichever branch runs.
            System.Drawing.Drawing2D.GraphicsState gs = g.Save();
      
            myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.DataMatrix;

            string tmpData = "";
            foreach (char ch in DispData)
            {
                // Each char becomes ~hXX escapes, which the library reads back as bytes because
                // DataMatrixProcessTilde is on. 'A' (65) gives ~h41. A char of 0x4E2D is 256 or
                // more, so it gives ~h4e~h2d, high byte first and then low byte.
                uint code = ch;
                if (code < 256)
                    tmpData += String.Format("~h{0:x2}", code);
                else
                {
                    tmpData += String.Format("~h{0:x2}", code/256);
                    tmpData += String.Format("~h{0:x2}", code%256);
                }
            }
            myBarcode.Code = tmpData;


            myBarcode.DataMatrixFormat = Neodynamic.SDK.Barcode.DataMatrixFormat.Symbol;
            // The module size grows with Multiple and shrinks as the screen DPI rises.
            myBarcode.DataMatrixModuleSize = Multiple / g.DpiX;
            myBarcode.DataMatrixEncoding = Neodynamic.SDK.Barcode.DataMatrixEncoding.ASCII;
            myBarcode.DataMatrixProcessTilde = true;
            myBarcode.QuietZoneWidth = 0;

            // If the library rejects the data, nothing is drawn, but the graphics state is still
            // restored.
            if (myBarcode.IsCodeValid)
            {
                if (_image != null)
                    _image.Dispose();
                _image = myBarcode.GetBarcodeImage();
                if (_image != null)
                {
                    // Image pixels are treated as 96-DPI units and scaled to the device. For
                    // example, at 144 DPI a 40-pixel image gives a size of 60.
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
                    // A size change resets the bounding rectangle around the X/Y anchor. For 90
                    // and 270 degrees, width and height swap. For 90, 180 and 270 degrees, the
                    // rectangle extends left and/or up from the anchor through the -size + 1
                    // offsets.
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

                    // The vertical variants are drawn like the four plain angles.
                    switch (Direction)
                    {
                        case Orientation.Angle0:
                        case Orientation.Angle0_Vertical:
                            g.TranslateTransform(_XInPixel, _YInPixel);
                            g.DrawImage(_image, 0, 0);
                            break;
                        case Orientation.Angle90:
                        case Orientation.Angle90_Vertical:
                            g.TranslateTransform(_XInPixel, _YInPixel);
                            // Translating first makes the rotation turn the image about the
                            // graphic's pixel anchor.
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
            // Repeats Draw's encoding and format settings and returns the library's verdict
            // without drawing. Module size and quiet zone keep whatever the last Draw set.
            dispdata = FillPrintingData(false);
            myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.DataMatrix;

            string tmpData = "";
            foreach (char ch in DispData)
            {
                uint code = ch;
                if (code < 256)
                    tmpData += String.Format("~h{0:x2}", code);
                else
                {
                    tmpData += String.Format("~h{0:x2}", code / 256);
                    tmpData += String.Format("~h{0:x2}", code % 256);
                }
            }
            myBarcode.Code = tmpData;

            myBarcode.DataMatrixFormat = Neodynamic.SDK.Barcode.DataMatrixFormat.Symbol;
            myBarcode.DataMatrixEncoding = Neodynamic.SDK.Barcode.DataMatrixEncoding.ASCII;
            myBarcode.DataMatrixProcessTilde = true;

            return myBarcode.IsCodeValid;
        }

        /// <summary>
        /// InitializeBarcodeGraphics.
        /// </summary>
        private void InitializeBarcodeGraphics()
        {

        }

        /// <summary>
        /// Multiple.
        /// </summary>
        [Category("Appearance")]
        [XmlAttribute()]
        [Description("Gets or sets the Multiple. Its value must be 1 up to 8.")]
        public int Multiple
        {
            // Defaults to 4 in the constructors that take no command. It scales the on-screen
            // module size and is written unchanged into both printer formats.
            get;
            set;
        }

        /// <summary>
        /// IsRect.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets IsRect (true or false) to select rectangle DataMatrix code.")]
        [XmlAttribute()]
        public bool IsRect
        {
            // Only EZPL output reads this, appending R after the direction; Draw does not use it.
            get;
            set;
        }


        /// <summary>
        /// DataMatrix.
        /// </summary>
        public DataMatrix()
            : base("XRB", 4, 4, "None", 200, Unit.Dot)
        {
            // Field defaults for a new graphic; Data is a sample value.
            Multiple = 4;
            Direction = Orientation.Angle0;
            IsRect = false;
            myBarcode = new BarcodeProfessional();
            Data = "1234";
        }

        /// <summary>
        /// DataMatrix.
        /// </summary>
        public DataMatrix(float x, float y)
            : base("XRB", x, y)
        {
            Multiple = 4;
            Direction = Orientation.Angle0;
            IsRect = false;
            Data = "1234";
            myBarcode = new BarcodeProfessional();
        }

        /// <summary>
        /// DataMatrix.
        /// </summary>
        public DataMatrix(string command)
        {
         
            // The factor comes from UnitType and Dpi as they stand before any field is parsed.
            // Positions in the command are in dots and are divided by it.
            float factor = GraphicShape.ConvertFactor(UnitType, Dpi);
            Name = "XRB";
            myBarcode = new BarcodeProfessional();
            String[] words = command.Split(',');
            // With fewer than five fields, only Name and the barcode object are set.
            if (words.Length < 5)
                return;
            for (int i = 0; i < 5; ++i)
                words[i] = words[i].Trim();
            IsRect = words[3].EndsWith("R");
            // Skips the three-character Name prefix of the first field. Example:
            // "XRB100,50,4,1R,12" gives X 100/factor, Y 50/factor, Multiple 4, IsRect true and
            // Direction 1. A non-numeric field makes Convert.ToInt32 throw FormatException.
            X = Convert.ToInt32(words[0].Substring(3)) / factor;
            Y = Convert.ToInt32(words[1]) / factor;
            Multiple = Convert.ToInt32(words[2]);
            // A trailing 'R' on the direction field marks the rectangle form; it sets IsRect
            // above and is trimmed here.
            Direction = (Orientation)Convert.ToInt32(words[3].Trim('R'));

            // The fifth field, the ByteLen slot in MyToStringEZPL's output, is trimmed but not
            // read.
            Data = "1234";
        }

        internal override string MyToString()
        {
            // The format is chosen by a static, process-wide printer language setting.
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                return MyToStringEPL();
            }
            else
            {
                return MyToStringEZPL();
            }
        }

        internal string MyToStringEPL()
        {
            dispdata = FillPrintingData(true, true);
            // Example: at 100,50 with Multiple 4 and data 1234, this gives b100,50,D,h4,1234 on
            // one line.
            return
                "b" + _XInPixel + "," + _YInPixel + ",D," + "h" + Multiple + "," + DispData;
        }

        internal string MyToStringEZPL()
        {
            dispdata = FillPrintingData(true, true);
            // Name, position, Multiple, Direction (followed by R when IsRect), ByteLen(), then
            // CRLF and the data.
            if (IsRect)
                return
                    Name + _XInPixel + "," + _YInPixel + "," + Multiple + "," + (int)Direction + "R," + ByteLen() + "\r\n" + DispData;
            else
                return
                    Name + _XInPixel + "," + _YInPixel + "," + Multiple + "," + (int)Direction + "," + ByteLen() + "\r\n" + DispData;
        }

        internal override string MyToString(float x, float y)
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
            {
                return MyToStringEPL(x, y);
            }
            else
            {
                return MyToStringEZPL(x, y);
            }
        }

        internal string MyToStringEPL(float x, float y)
        {
            // The offset overloads call FillPrintingData with a single argument, unlike the
            // overloads without offsets.
            dispdata = FillPrintingData(true);
            
            return
                "b" + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + ",D," + "h" + Multiple +"," + DispData;
        }

        internal string MyToStringEZPL(float x, float y)
        {
            dispdata = FillPrintingData(true);

            // The offsets are truncated to int first, so the coordinates stay whole dots.
            if (IsRect)
                return
                    Name + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel)  + "," + Multiple + "," + (int)Direction + "R," + ByteLen() + "\r\n" + DispData;
            else
                return
                    Name + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + "," + Multiple + "," + (int)Direction + "," + ByteLen() + "\r\n" + DispData;

        }

        internal override string ToStringDBase(DataRow row)
        {
            // Sets the static QLabel.DataRow before building the command; the row stays set after
            // return.
            QLabel.DataRow = row;
            return MyToString();
        }

        internal override string ToStringDBase(DataRow row, float x, float y)
        {
            QLabel.DataRow = row;
            return MyToString(x, y);
        }

        internal override bool PrintMyToString(float x, float y)
        {

            string cmd = MyToString(x, y);
            // The command goes out as UTF-8 bytes, and a CRLF follows in a second send; only the
            // second send's result is returned.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cmd);
            PrintJob.SendByteArrayStreamToPrinter(bytes);
            return PrintJob.SendStringToPrinter("\r\n");
        }



    }
}
