/*
 * Renders a QR or Micro QR symbol on screen and turns the same settings into printer command text.
 * One BarcodeProfessional instance per object is reconfigured on each Draw or IsCodeValid call, so
 * settings from one call stay on it until the next call changes them. Draw sizes the element's
 * rectangle from the rendered image and the Direction, then translates and rotates the Graphics to
 * the element's pixel position. MyToString and ToStringDBase choose between the EPL and EZPL forms
 * from PrintJob.printerLanguage. The offset overloads add a truncated x/y to _XInPixel/_YInPixel,
 * and the print overrides send the command as UTF-8 bytes followed by a CRLF.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.Serialization;
using Neodynamic.SDK.Barcode;

namespace FenmeRen {
    /// <remarks>
    /// QR Code is a 2-dimensional (2D) matrix barcode type.
    /// </remarks>
    [Serializable]
    public class QRCode : Graphic {

        #region parameters & properties

        /// <summary>
        /// Gets or sets the Mode. Its value must be 1 up to 5.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Description("Gets or sets the Mode. Its value must be 1 up to 5.")]
        [Category("Encoding")]
        public QREncoding Mode { get; set; }

        /// <summary>
        /// Gets or sets the Type. Its value must be 1 or 2.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Description("Gets or sets the Type. Its value must be 1 or 2.")]
        [Category("Encoding")]
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets the ErrorCorrectionLevel. Its value must be one of (L、M、Q、H).
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Description("Gets or sets the ErrorCorrectionLevel. Its value must be one of (L、M、Q、H).")]
        [Category("Encoding")]
        public char ErrorCorrectionLevel { get; set; }

        /// <summary>
        /// Gets or sets the Mask. Its value must be 0 up to 8.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Description("Gets or sets the Mask. Its value must be 0 up to 8.")]
        [Category("Encoding")]
        public int Mask { get; set; }

        /// <summary>
        /// Gets or sets the Multiple. Its value must be 1 up to 8.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Description("Gets or sets the Multiple. Its value must be 1 up to 8.")]
        [Category("Appearance")]
        public int Multiple { get; set; }
        /// <summary>
        /// Created in every constructor and reused by Draw and IsCodeValid, so it always holds the
        /// settings of the most recent call.
        /// </summary>
        private BarcodeProfessional myBarcode = null;
        /// <summary>
        /// Last rendered symbol; Draw disposes it before asking the library for a new one.
        /// </summary>
        private System.Drawing.Image _image = null;

        #endregion

        /// <summary>
        /// Default Constructor
        /// </summary>
        public QRCode() : base("W", 4f, 4f, "None", 200, Unit.Dot) {
            Direction = Orientation.Angle0;
            Mode = DefaultMode;
            Type = DefaultType;
            ErrorCorrectionLevel = DefaultErrorCorrectionLevel;
            // The default mask of 8 comes from MaskValue and is written as is into the EZPL
            // command.
            Mask = MaskValue;
            Multiple = 5;
            myBarcode = new BarcodeProfessional();
            Data = "1234";
        }

        const QREncoding DefaultMode = QREncoding.Auto;
        const int DefaultType = 1;
        const char DefaultErrorCorrectionLevel = 'M';
        const int MaskValue = 8;

        /// <summary>
        /// Constructor. Specifies top left corner
        /// </summary>
        public QRCode(float x, float y) : base("W", x, y) {

            Direction = Orientation.Angle0;
            Mode = DefaultMode;
            Type = DefaultType;
            ErrorCorrectionLevel = DefaultErrorCorrectionLevel;
            Mask = MaskValue;
            Multiple = 5;
            myBarcode = new BarcodeProfessional();
            Data = "1234";

        }

        /// <summary>
        /// Constructor. Parses command
        /// </summary>
        /// <param name="command"></param>
        /// <example>W4411,0508,3,1,5,0,1,2,01234</example>
        /// <remarks>
        /// 0: Auto
        /// 1: Numeric
        /// 2: AlphaNumeric
        /// 3: Kanji
        /// 4: Byte
        /// </remarks>
        public QRCode(string command) {
            // Command coordinates are in dots; dividing by this factor turns them into the
            // element's UnitType at its Dpi.
            float factor = GraphicShape.ConvertFactor(UnitType, Dpi);
            Name = "W";
            myBarcode = new BarcodeProfessional();
            // Fields by position: X with the name letter in front, then Y, Mode, Type, error
            // level, Mask, Multiple, data size and Direction.
            var cmds = command.Split(',');
            // A command with fewer than nine fields returns after myBarcode is created.
            if (cmds.Length < 9) {
                return;
            }
            // Substring(1) drops the leading name letter, so "W4411" gives 4411 before the
            // division.
            X = Convert.ToInt32(cmds[0].Substring(1)) / factor;
            Y = Convert.ToInt32(cmds[1]) / factor;
            Mode = (QREncoding)Convert.ToInt32(cmds[2]);
            Type = Convert.ToInt32(cmds[3]);
            // Only the first character of the field is kept, such as 'M' from "M".
            ErrorCorrectionLevel = cmds[4][0];
            Mask = Convert.ToInt32(cmds[5]);
            Multiple = Convert.ToInt32(cmds[6]);
            // cmds[7] = Data size -> and we ignore it, we can get this ourselves!
            Direction = (Orientation)Convert.ToInt32(cmds[8]);
            Data = "1234";
            // dispdata is not parsed
        }

        /// <summary>
        /// Apply data to 2D barcode.
        /// </summary>
        /// <param name="g"></param>
        /// <remarks>to draw Chinese, convert " Chinese Unicode 16" to "UTF-16"</remarks>
        public override void Draw(Graphics g) {
            // Refreshes dispdata from the current data before it is encoded; Save lets every
            // return path below undo the transforms.
            dispdata = FillPrintingData(false);
            System.Drawing.Drawing2D.GraphicsState gs = g.Save();
            // Type 3 selects Micro QR; any other value, including 1 and 2, renders a standard QR
            // Code.
            if (Type == 3) {
                myBarcode.Symbology = Symbology.MicroQRCode;
            } else {
                myBarcode.Symbology = Symbology.QRCode;
            }
            // convert Chinese Unicode "UTF-16" 
            var utf16 = System.Text.Encoding.Unicode.GetBytes(DispData);
            // The text is re-encoded as UTF-8, so each character becomes one to four bytes.
            var utf8 = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.UTF8, utf16);
            string mybarcodeString = "";
            // Each byte is written as a ~h hex escape; for example "é" gives bytes C3 A9 and the
            // string "~hc3~ha9".
            foreach (byte r in utf8) {
                uint codeuint = r;
                if (codeuint < 256)
                    mybarcodeString += string.Format("~h{0:x2}", codeuint);
                else {
                    mybarcodeString += string.Format("~h{0:x2}", (codeuint / 256));//high byte
                    mybarcodeString += string.Format("~h{0:x2}", (codeuint % 256));//low byte
                }
            }
            // Tilde processing is turned on so the library reads the ~h escapes as bytes rather
            // than as literal text.
            myBarcode.QRCodeProcessTilde = true;
            myBarcode.Code = mybarcodeString;

            // No default case: a Mode outside these five leaves the encoding from the previous
            // call on myBarcode.
            switch (Mode) {
                case QREncoding.AlphaNumeric:
                    myBarcode.QRCodeEncoding = Neodynamic.SDK.Barcode.QRCodeEncoding.AlphaNumeric;
                    break;
                case QREncoding.Auto:
                    myBarcode.QRCodeEncoding = Neodynamic.SDK.Barcode.QRCodeEncoding.Auto;
                    break;
                case QREncoding.Byte:
                    myBarcode.QRCodeEncoding = Neodynamic.SDK.Barcode.QRCodeEncoding.Byte;
                    break;
                case QREncoding.Kanji:
                    myBarcode.QRCodeEncoding = Neodynamic.SDK.Barcode.QRCodeEncoding.Kanji;
                    break;
                case QREncoding.Numeric:
                    myBarcode.QRCodeEncoding = Neodynamic.SDK.Barcode.QRCodeEncoding.Numeric;
                    break;
            }
            // Module size is Multiple over the screen DPI; Multiple 5 at 96 dpi gives about 0.052.
            myBarcode.QRCodeModuleSize = Multiple / g.DpiX;
            myBarcode.QRCodeVersion = QRCodeVersion.Auto;
            myBarcode.MicroQRCodeVersion = MicroQRCodeVersion.Auto;
            myBarcode.QuietZoneWidth = 0;/*modify the space from the left of QR Code*/

            if (_image != null)
                _image.Dispose();
            // Both early returns restore the saved state, so the caller's Graphics is never left
            // transformed.
            if (!myBarcode.IsCodeValid) {
                g.Restore(gs);
                return;
            } else if ((_image = myBarcode.GetBarcodeImage()) == null) {
                g.Restore(gs);
                return;
            }

            // The library image is at 96 dpi; at 200 dpi a 50 px image becomes 50 × 200/96 ≈ 104.2
            // units wide.
            float xyRatio = g.DpiX / 96; // _image is based on 96dpi
            if (size.Width != _image.Width * xyRatio)
            {
                size.Width = _image.Width * xyRatio;
                justcreated = true;
            }
            if (size.Height != _image.Height * xyRatio)
            {
                size.Height = _image.Height * xyRatio;
                justcreated = true;
            }
            // A size change forces the rectangle to be rebuilt; otherwise only AdjustPosition
            // runs.
            if (justcreated) {
                switch (Direction) {
                    case Orientation.Angle0:
                    case Orientation.Angle0_Vertical:
                        SetRectangle(X, Y, size.Width, size.Height);
                        justcreated = false;
                        break;
                    case Orientation.Angle90:
                    case Orientation.Angle90_Vertical:
                        // Rotating 90° about the top-left corner puts the image to the left of X,
                        // so the box starts Height − 1 to the left and swaps width and height.
                        SetRectangle(X - size.Height + 1, Y, size.Height, size.Width);
                        justcreated = false;
                        break;
                    case Orientation.Angle180:
                    case Orientation.Angle180_Vertical:
                        // At 180° the image lies up and to the left of the anchor, so both edges
                        // shift back by the size less one.
                        SetRectangle(X - size.Width + 1, Y - size.Height + 1, size.Width, size.Height);
                        justcreated = false;
                        break;
                    case Orientation.Angle270:
                    case Orientation.Angle270_Vertical:
                        // At 270° the image lies above Y, so the box starts Width − 1 higher and
                        // swaps width and height.
                        SetRectangle(X, Y - size.Width + 1, size.Height, size.Width);
                        justcreated = false;
                        break;
                }
            }
            else {
                AdjustPosition();
            }
            // The Vertical directions draw like the plain angles.
            switch (Direction) {
                case Orientation.Angle0:
                case Orientation.Angle0_Vertical:
                    // Drawing at (0,0) after the translate and rotate puts the image's top-left
                    // corner at the element's pixel position, turned by the chosen angle.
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

            g.Restore(gs);
        }

        /// <summary>
        /// Test the validity of the data of the QRCode.
        /// </summary>
        /// <returns></returns>
        public bool IsCodeValid() {
            // Validation passes the raw text with Auto encoding, not the ~h escaped UTF-8 form
            // that Draw uses.
            dispdata = FillPrintingData(false);
            if (Type == 3) {
                myBarcode.Symbology = Symbology.MicroQRCode;
            } else {
                myBarcode.Symbology = Symbology.QRCode;
            }
            myBarcode.Code = DispData;
            myBarcode.QRCodeEncoding = Neodynamic.SDK.Barcode.QRCodeEncoding.Auto;
            return myBarcode.IsCodeValid;
        }
        private void InitializeBarcodeGraphics() {
        }

    #region EPL2 print code 
        internal override string MyToString() {
            // EPL is chosen only when the printer language is EPL; every other language gets the
            // EZPL form.
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
                return MyToStringEPL();
            return MyToStringEZPL();
        }

        //b[X],[Y],[Rotation],[	QR Code  ],[	Model	],[Error Correction Lv],[Cell width],[data]
        internal string MyToStringEPL() {
            dispdata = FillPrintingData(true, true);
            // For X 100, Y 50, Type 1, level 'M', Multiple 5 and data "ABC" this gives
            // "b100,50,Q,m1,eM,s5,iA,ABC".
            return "b" + _XInPixel + "," + _YInPixel + ",Q,m" + Type + ",e" + ErrorCorrectionLevel + ",s" + Multiple + ",iA," + DispData;
        }

        internal string Utf8Byte2String(byte[] utf8) {
            // Builds "@Utf8," plus the byte count and each byte as a space-led hex pair; for bytes
            // E8 89 AF it returns "@Utf8,3, e8 89 af", and for an empty array it returns null.
            string result = "@Utf8,";
            if (utf8.Length <= 0)
                return null;
            result = result + utf8.Length + ",";
            foreach (var x in utf8)
                result += $" {x:x2}";
            return result;
        }

        //W403,01692,1097,0,2,1,0008,0,0003,0,1,06,11453▲
        //[command],[name],[X],[Y],[identify],[Number type],[Related information],[Mask],[cell magnification],[size of data],[Rotation],[length of data],[data]
        internal string MyToStringEZPL() {
            dispdata = FillPrintingData(true, true);
            // Fields follow the order the string constructor parses; the data goes on its own line
            // after a CRLF, and ByteLen() fills the data size field.
            return $"{Name}{_XInPixel},{_YInPixel},{(int)Mode},{Type},{ErrorCorrectionLevel},{Mask},{Multiple},{ByteLen()},{(int)Direction}\r\n{dispdata}";
        }

        internal override string MyToString(float x, float y) {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
                return MyToStringEPL(x, y);
            return MyToStringEZPL(x, y);
        }

        //b[X],[Y],[Rotation],[	QR Code  ],[	Model	],[Error Correction Lv],[Cell width],[data]
        internal string MyToStringEPL(float x, float y) {
            // The offset is truncated to an integer before it is added, so the coordinates stay
            // whole dots.
            dispdata = FillPrintingData(true);
            // The offset is truncated to an integer before it is added, so the coordinates stay
            // whole dots.
            return "b" + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + ",Q,m" + Type + ",e" + ErrorCorrectionLevel + ",s" + Multiple + ",iA," + DispData;
        }

        //W403,01692,1097,0,2,1,0008,0,0003,0,1,06,11453▲
        //[command],[name],[X],[Y],[identify],[Number type],[Related information],[Mask],[cell magnification],[size of data],[Rotation],[length of data],[data]
        internal string MyToStringEZPL(float x, float y) {
            dispdata = FillPrintingData(true);
            // The size field is the UTF-8 byte count, so "良" counts as 3, not 1.
            var utf8 = System.Text.Encoding.UTF8.GetBytes(dispdata);
            return $"{Name}{((int)x + _XInPixel)},{((int)y + _YInPixel)},{(int)Mode},{Type},{ErrorCorrectionLevel},{Mask},{Multiple},{utf8.Length},{(int)Direction}\r\n{dispdata}";
        }
        internal override string ToStringDBase(System.Data.DataRow row) {
            // The row is stored in the shared QLabel.DataRow before formatting and is left set
            // afterwards.
            QLabel.DataRow = row;
            return MyToString();
        }
        internal override string ToStringDBase(System.Data.DataRow row, float x, float y) {
            QLabel.DataRow = row;
            return MyToString(x, y);
        }

        /// <summary>
        /// The whole command is sent as UTF-8 bytes; the result returned is that of the trailing
        /// CRLF send only.
        /// </summary>
        internal override bool PrintMyToString(float x, float y) {
            string cmd = MyToString(x, y);

            var send = System.Text.Encoding.UTF8.GetBytes(cmd);
            PrintJob.SendByteArrayStreamToPrinter(send);
            return PrintJob.SendStringToPrinter("\r\n");
        }

        /// <summary>
        /// Same as PrintMyToString, except that the command is built from the given data row.
        /// </summary>
        internal override bool PrintToStringDBase(System.Data.DataRow row, float x, float y)
        {
            string cmd = ToStringDBase(row, x, y);

            var send = System.Text.Encoding.UTF8.GetBytes(cmd);
            PrintJob.SendByteArrayStreamToPrinter(send);
            return PrintJob.SendStringToPrinter("\r\n");
        }

    #endregion
    }
}
