using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using Neodynamic.SDK.Barcode;

namespace FenmeRen {
    /// <summary>
    /// Represents a the Aztec 2D barcode.
    /// </summary>
    /// <remarks>
    /// AztecDecodeable is the default type and it makes the maximum use of the space
    ///to carry data. Different symbol sizes of Aztec Code EAN UCC Alphanumeric 94 and
    /// every other symbol— public domain. Visit Section 6.4 of the AIM Global Technical
    /// Specifications for more information.AztecRunes The Aztec Rune option changes
    /// the limit from 1917 characters to 11 bytes allowing them to
    /// carry very small amounts of numeric data. Check to make sure your bytes fall
    /// into the allowable range. Learn more about Aztec Runes.AztecCompact Aztec Compact
    /// is used in small spaces on the label where more than a few characters need to be encoded.
    /// </remarks>
    [Serializable]
    public class Aztec : Graphic {

        /// <summary>
        /// Gets or sets the Multiple. Its value must be 1 up to 10.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Description("Gets or sets the Multiple. Its value must be 1 up to 10.")]
        [Category("Appearance")]
        public int Multiple { get; set; }

        /// <summary>
        /// Gets or sets bECIC (true or false) to select extended channel interpretation code indicator.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Description("Gets or sets bECIC (true or false) to select extended channel interpretation code indicator.")]
        [Category("Appearance")]
        public bool bECIC { get; set; }

        /// <summary>
        /// Gets or sets bMenu (true or false) to select  menu symbol indicator.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Description("Gets or sets bMenu (true or false) to select  menu symbol indicator.")]
        [Category("Appearance")]
        public bool bMenu { get; set; }

        /// <summary>
        /// Gets or sets the Error Correction Level. Its value must be 0 up to 99.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Description("Gets or sets the Error Correction Level. Its value must be 0 up to 99.")]
        [Category("Encoding")]
        public int ErrorCorrectionLevel { get; set; }
        /// <summary>
        /// Holds the SDK encoder that renders the preview image and checks whether the data can be
        /// encoded. Each constructor creates it.
        /// </summary>
        private BarcodeProfessional myBarcode = null;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Aztec() :
            base("Z", 4f, 4f, "None", 200, Unit.Dot) {
            Multiple = 4;
            this.Direction = Orientation.Angle0;
            bECIC = false;
            bMenu = false;
            this.ErrorCorrectionLevel = DefaultErrorCorrectionLevel;
            myBarcode = new BarcodeProfessional();
            Data = "1234";
            
        }

        private const int DefaultErrorCorrectionLevel = 0;

        /// <summary>
        /// Constructor. Specifies top left corner
        /// </summary>
        public Aztec(float x, float y) :
            base("Z", x, y)
        {
            Multiple = 4;
            this.Direction = Orientation.Angle0;
            bECIC = false;
            bMenu = false;
            this.ErrorCorrectionLevel = DefaultErrorCorrectionLevel;
            Data = "1234";
            myBarcode = new BarcodeProfessional();
        }

        /// <summary>
        /// Constructor. Parses command
        /// </summary>
        /// <param name="command"></param>
        /// <remarks>example:Z0211,0359,3,4,N,105,N,04,Test.BMP</remarks>
        public Aztec(string command) {
            // The factor converts printer dots into the element's unit. X and Y from the command
            // are divided by it.
            float factor = GraphicShape.ConvertFactor(UnitType, Dpi);
            Name = "Z";
            myBarcode = new BarcodeProfessional();
            var cmds = command.Split(',');
            // A command with fewer than eight fields returns at once, after myBarcode is created.
            if (cmds.Length < 8)
            {
                return;
            }
            // Only the first eight fields are trimmed. The data field and anything after it stay
            // exactly as received.
            for (var j = 0; j < 8; j++)
                cmds[j] = cmds[j].Trim();
            bECIC = false;
            bMenu = false;
            ErrorCorrectionLevel = DefaultErrorCorrectionLevel;
            //[Z],X,Y,Direction,Magnification,ExtendedChannel,MenuSymbol,ErrorCorrectionLevel,data
            X = Convert.ToInt32(cmds[0].Substring(1)) / factor;// skip the Name
            Y = Convert.ToInt32(cmds[1]) / factor;
            // In this format the magnification is field 3 and the direction is field 2.
            Multiple = Convert.ToInt32(cmds[3]);
            Direction = (Orientation)Convert.ToInt32(cmds[2]);
            // Any value other than exactly "N" turns the flag on, including lower-case "n" and an
            // empty field.
            if (cmds[4] == "N")
                bECIC = false;
            else
                bECIC = true;
            ErrorCorrectionLevel = Convert.ToInt32(cmds[5]);
            if (cmds[6] == "N")
                bMenu = false;
            else
                bMenu = true;
            // Data is not parsed
            Data = "1234";
        }

        /// <summary>
        /// Apply data to 2D barcode.
        /// </summary>
        /// <param name="g"></param>
        /// <remarks>to draw Chinese, convert " Chinese Unicode 16" to "UTF-16"</remarks>
        public override void Draw(Graphics g)
        {
            // The preview works from the data without print formatting. The print methods call
            // FillPrintingData with true instead.
            dispdata = FillPrintingData(false);
            System.Drawing.Drawing2D.GraphicsState gs = g.Save();
            myBarcode.Symbology = Symbology.AztecCode;
            // convert Chinese Unicode 16 "UTF-16" 
            string mybarcodeString = "";
            // Every character is written as one "~h" byte escape, or as two for code points of 256
            // and up, high byte first. With tilde processing on, the SDK reads each escape as one
            // raw byte. For example, 'A' (65) becomes "~h41", and U+826F becomes "~h82~h6f".
            foreach (char c in DispData)
            {
                uint codeuint = c;
                if (codeuint < 256)
                    mybarcodeString += string.Format("~h{0:x2}", codeuint);
                else
                {
                    mybarcodeString += string.Format("~h{0:x2}", (codeuint / 256));//high byte
                    mybarcodeString += string.Format("~h{0:x2}", (codeuint % 256));//low byte
                }
            }
            myBarcode.Code = mybarcodeString;
            myBarcode.AztecCodeErrorCorrection = ErrorCorrectionLevel;

            // These ranges map the level onto the SDK format enum. Values up to 100 stay
            // Decodable. 101 to 104 map to 1, 3, 5 and 7. 201 to 203 map to 2, 4 and 6. 204 to 232
            // map to 8 through 36. For example, 102 gives format 3 and 210 gives format 14.
            if (ErrorCorrectionLevel <= 100)
                myBarcode.AztecCodeFormat = AztecCodeFormat.AztecDecodable;
            else if (ErrorCorrectionLevel <= 104)
                myBarcode.AztecCodeFormat = (AztecCodeFormat)(1 + (ErrorCorrectionLevel - 101) * 2);
            else if ((ErrorCorrectionLevel > 200) & (ErrorCorrectionLevel <= 203))
                myBarcode.AztecCodeFormat = (AztecCodeFormat)((ErrorCorrectionLevel - 200) * 2);
            else if ((ErrorCorrectionLevel > 203) & (ErrorCorrectionLevel <= 232))
                myBarcode.AztecCodeFormat = (AztecCodeFormat)(ErrorCorrectionLevel - 203 + 7);
            else
            {
                // Levels of 105 to 200, and above 232, fall through to here. The rune value is
                // reset and the format goes back to Decodable.
                myBarcode.AztecCodeRune = 0; // set to null
                myBarcode.AztecCodeFormat = AztecCodeFormat.AztecDecodable;
            }

            // The module size is given in inches. For example, Multiple 4 at 96 dpi gives 4/96 of
            // an inch per module.
            myBarcode.AztecCodeModuleSize = Multiple / g.DpiX;
            myBarcode.AztecCodeProcessTilde = true;
            myBarcode.QuietZoneWidth = 0;

            // If the data cannot be encoded, or no image comes back, nothing is drawn, and size
            // and position keep their previous values.
            if (_image != null)
                _image.Dispose();
            if (!myBarcode.IsCodeValid)
            {
                g.Restore(gs);
                return;
            }
            else if ((_image = myBarcode.GetBarcodeImage()) == null) {
                g.Restore(gs);
                return;
            }

            // The ratio scales the 96 dpi image into device units. For example, on a 192 dpi
            // surface a 50-pixel image counts as 100.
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
            // The bounds are recalculated only when the image size changes. For 90 and 270
            // degrees, width and height swap, and the rectangle shifts so that X,Y stays at the
            // rotation corner. For example, at 180 degrees a 100×100 code at X = 300 gets a left
            // edge of 201.
            if (justcreated)
            {
                switch (Direction) {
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
            {
                // When the size has not changed, only the position is refreshed from the current X
                // and Y.
                AdjustPosition();
            }
            // The Vertical directions draw like the plain angles, as they set the rectangle above.
            switch (Direction) {
                case Orientation.Angle0:
                case Orientation.Angle0_Vertical:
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

            // The restore undoes the translate and rotate, so later elements draw on an unchanged
            // surface.
            g.Restore(gs);
        }

        /// <summary>
        /// Test the validity of the data of the Aztec.
        /// </summary>
        /// <returns></returns>
        public bool IsCodeValid() {
            dispdata = FillPrintingData(false);
            myBarcode.Symbology = Symbology.AztecCode;
            // convert Chinese Unicode "UTF-16" 
            string mybarcodeString = "";
            foreach (char c in DispData)
            {
                uint codeuint = c;
                if (codeuint < 256)
                    mybarcodeString += string.Format("~h{0:x2}", codeuint);
                else
                {
                    mybarcodeString += string.Format("~h{0:x2}", (codeuint / 256));//high byte
                    mybarcodeString += string.Format("~h{0:x2}", (codeuint % 256));//low byte
                }
            }
            myBarcode.Code = mybarcodeString;
            myBarcode.AztecCodeFormat = AztecCodeFormat.AztecDecodable;
            myBarcode.AztecCodeErrorCorrection = ErrorCorrectionLevel;
            myBarcode.AztecCodeProcessTilde = true;
            return myBarcode.IsCodeValid;
        }
        private void InitializeBarcodeGraphics() {
        }
        System.Drawing.Image _image = null;

    #region print setting code
        internal override string MyToString() {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
                return MyToStringEPL();
            return MyToStringEZPL();
        }

        //b[X],[Y],[Rotation],[    height        ],[width],[ extended channel interpretation code],[menu],[ error correction level],[data]
        internal string MyToStringEPL() {
            // The first of the two print overloads uses the element's own pixel position. The x,y
            // overload adds an offset and calls FillPrintingData with only one argument.
            dispdata = FillPrintingData(true, true);
            // The menu flag adds an "m," field. The ECI flag is never written in this printer
            // language.
            var menu = bMenu ? "m," : "";//bMenu
            return "b" + _XInPixel + "," + _YInPixel + ",A,d" + Multiple + ",e" + ErrorCorrectionLevel + "," + menu + DispData;
        }
        //Z401,00290,0166,3,06,N,000,N,0003,良
        //[command],[name],[X],[Y],[Rotation],[    height        ],[width],[ extended channel interpretation code],[ error correction level],[menu],[ data amount],[data]
        internal string MyToStringEZPL() {
            dispdata = FillPrintingData(true, true);
            string ec, menu;
            if (bECIC)
                ec = "Y";//bECIC
            else ec = "N";
            if (bMenu)
                menu = "Y";//bMenu
            else menu = "N";
            // The data length from ByteLen goes before the line break, and the data itself follows
            // on the next line.
            return Name + _XInPixel + "," + _YInPixel + "," + (int)Direction + "," + Multiple + ","
                    + ec + "," + ErrorCorrectionLevel + "," + menu + "," + ByteLen() + "\r\n" + DispData;
        }
        internal override string MyToString(float x, float y) {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
                return MyToStringEPL(x, y);
            return MyToStringEZPL(x, y);
        }

        //b[X],[Y],[Rotation],[    height        ],[width],[ extended channel interpretation code],[menu],[ error correction level],[data]
        internal string MyToStringEPL(float x, float y) {
            dispdata = FillPrintingData(true);
            var menu = bMenu ? "m," : "";//bMenu
            // The offset is truncated to an integer before it is added, so fractional offsets are
            // dropped.
            return "b" + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + ",A,d" + Multiple + ",e" + ErrorCorrectionLevel + "," + menu + DispData;
        }
        //Z401,00290,0166,3,06,N,000,N,0003,良
        //[command],[name],[X],[Y],[Rotation],[    height        ],[width],[ extended channel interpretation code],[ error correction level],[menu],[ data amount],[data]
        internal string MyToStringEZPL(float x, float y) {
            dispdata = FillPrintingData(true);
            string ec, menu;
            if (bECIC)
                ec = "Y";//bECIC
            else ec = "N";
            if (bMenu)
                menu = "Y";//bMenu
            else menu = "N";
            return Name + ((int)x + _XInPixel) + "," + ((int)y + _YInPixel) + "," + (int)Direction + "," + Multiple + "," + ec +
                   "," + ErrorCorrectionLevel + "," + menu + "," + ByteLen() + "\r\n" + DispData;
        }
        internal override string ToStringDBase(System.Data.DataRow row) {
            // The row is stored in shared state before the text is built, which is what lets
            // FillPrintingData fill in the row's values.
            QLabel.DataRow = row;
            return MyToString();
        }
        internal override string ToStringDBase(System.Data.DataRow row, float x, float y) {
            QLabel.DataRow = row;
            return MyToString(x, y);
        }
    #endregion
    }
}
