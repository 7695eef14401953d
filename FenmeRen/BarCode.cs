/*
 * Models one barcode element on a label and turns it into either an on-screen preview, a bitmap,
 * or an EPL or EZPL printer command line. Draw and Render2Bmp configure one reused
 * BarcodeProfessional engine in a fixed order: bar sizes and defaults, then the data from
 * FillPrintingData into dispdata, then InitializeBarcodeGraphics, which may trim dispdata or add
 * check digits, and only then Code. The EZPL command written by MyToStringEZPL uses the same field
 * layout that the string constructor parses. Printing sends command text when bBuiltinFont is true
 * and a rotated 1-bit bitmap when it is false. The two static font fields are shared by every
 * instance.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Neodynamic.SDK.Barcode;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using Barcode = Neodynamic.SDK.Barcode;

namespace FenmeRen
{
    /// <summary>
    /// Barcode graphic whose Symbology value indexes the two code tables below and selects the
    /// engine settings in InitializeBarcodeGraphics. Sizes such as Narrow, Width, Height and Offset
    /// are in dots, and are divided by the DPI wherever they are handed to the engine.
    /// </summary>
    [Serializable]
    [DefaultProperty("Data and DataSource")]
    public class BarCode : Graphic
    {
        #region Private Varaibles

        /// <summary>
        /// Engine instance that is reconfigured on every Draw, IsCodeValid and Render2Bmp call.
        /// Settings left over from an earlier call persist unless that call sets them again.
        /// </summary>
        private BarcodeProfessional myBarcode = null;
        /// <summary>
        /// Last rendered barcode image. It is disposed before being replaced, and PrintBmpBarcode
        /// reads it right after Render2Bmp.
        /// </summary>
        private System.Drawing.Image _image = null;

        /// <summary>
        /// Static, so every Font assignment on any instance overwrites this and fontStatic for all
        /// instances.
        /// </summary>
        private static float winfontHeightStatic = 18f;
        private static Font fontStatic = new Font("Microsoft Sans Serif", 18f);

        /// <summary>
        /// Copy of the current font's size, set only by the Font setter.
        /// </summary>
        private float fontHeight;
        /// <summary>
        /// Font serialized as "name,size[,styles]" followed by CRLF. It is kept in step with font
        /// by both the Font and FontCmd setters.
        /// </summary>
        private string fontCmd;
        private Font font;

        #endregion


        /// <summary>
        /// EZPL symbol codes, indexed by the integer value of BarCodeType. MyToStringEZPL writes
        /// Symbol[(int)Symbology], and the string constructor maps a code back with IndexOf. Adding
        /// or reordering entries must therefore follow the enum order.
        /// </summary>
        private String[] Symbol = new String[] {     "A", "A2", "A3", "A4", "B", "C", "D", "E", "F", "G",  //9
                                                                         "H", "I", "J", "K", "L", "M", "N", "N2", "O", "P", "Q", "Q2",   //21
                                                                         "R", "S", "T", "U", "7", "V", "W", "X", "Z",  "1", "2", "3", "4",   //34
                                                                         "Y", "Y2", "Y3", "Y4", "_","_"};//This row is default value

        /// <summary>
        /// EPL codes, indexed by BarCodeType in the same order as Symbol. For Code128Subset,
        /// MyToStringEPL replaces the looked-up entry with 1A, 1B or 1C.
        /// </summary>
        private String[] SymbolEPL = new String[] {     "3", "3C", "3", "3C", "E80", "E82", "E85", "E30", "E32", "E35", //9
                                                                         "UA0", "UA2", "UA5", "UE0", "UE2", "UE5", "2", "2D", "K", "9", "1", "1A",   //21
                                                                         "0", "P", "2U", "1E", "L", "V", "W", "X", "Z","1", "2", "3", "4",    //34
                                                                         "Y", "Y2", "Y3", "Y4","_","_"};//This row is default value

        /// <summary>
        /// Default element at 4,4 in dots, with Code39 data "1234". Assigning Font here runs its
        /// setter, which also fills fontCmd and the static font fields.
        /// </summary>
        public BarCode()
            : base("B", 4, 4, "None", 200, Unit.Dot)
        {
            bBuiltinFont = true;
            Code128Subset = Barcode.Code128.Auto;

            bDisplayChecksum = true;
            bDisplayStartStopChar = false;
            Offset = 1;

            //Default Font
            Font = new Font("Microsoft Sans Serif", 17);

            // Height, Narrow and Width are in dots. With Width 4 and Narrow 2, Draw gives the
            // engine a bar ratio of 4 / 2 = 2.
            Height = 24;
            Narrow = 2;
            Width = 4;

            // The Data setter marks justcreated, so the first Draw recomputes the bounding
            // rectangle.
            Data = "1234";

            Symbology = BarCodeType.Code39;
            Direction = Orientation.Angle0;
            CaptionAlignment = CaptionType.BottomAndLeft;
            // Created last. None of the setters above touch myBarcode.
            myBarcode = new BarcodeProfessional();
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, placed at x,y, with Alignment taken from
        /// GraphicShape.alignmentStatic.
        /// </summary>
        public BarCode(float x, float y)
            : base("B", x, y)
        {
            bBuiltinFont = true;
            Code128Subset = Barcode.Code128.Auto;

            bDisplayChecksum = true;
            bDisplayStartStopChar = false;
            Offset = 1;

            Height = 24;
            Narrow = 2;
            Width = 4;
            Symbology = BarCodeType.Code39;
            Direction = Orientation.Angle0;
            Alignment = GraphicShape.alignmentStatic;
            CaptionAlignment = CaptionType.BottomAndLeft;
            Data = "1234";

            Font = new Font("Microsoft Sans Serif", 17);

            myBarcode = new BarcodeProfessional();
        }

        /// <summary>
        /// 从命令中构建条码
        /// </summary>
        /// <param name="command"></param>
        public BarCode(string command)
        {
            // Parses an EZPL line in the layout MyToStringEZPL writes: field 0 is Name plus symbol
            // code, then x, y, narrow, wide, height, direction, caption and data. Numeric fields
            // go through Convert.ToInt32, so non-integer text throws FormatException.
            Offset = 1;

            // Divides the command's dot counts back into the element's unit. With a factor of 8, a
            // height field of 192 gives Height 24, and _HeightInPixel multiplies that back to 192.
            float FactorConvert = GraphicShape.ConvertFactor(UnitType, Dpi);

            Name = "B";

            string symbologyname;
            // A data field containing commas splits into several fields here. The Join below puts
            // it back together.
            string[] fields = command.Split(new char[] { ',' });
            myBarcode = new BarcodeProfessional();
            // Fewer than nine fields leaves the object mostly unset: the font stays null.
            if (fields.Length < 9)
                return;

            // The data is everything from the ninth field on, commas included.
            fields[8] = string.Join(",", fields, 8, fields.Length - 8);
            // The data is assigned before the symbology is known. The Code128 branch below
            // re-assigns it without its subset letter.
            Data = fields[8];
            Code128Subset = Barcode.Code128.Auto;
            // Skips the one-character Name "B" at the start of field 0. For example, "BA" yields
            // symbol "A", which is index 0 in Symbol.
            symbologyname = fields[0].Substring(1);
            // Relies on the position in Symbol matching the BarCodeType value. IndexOf returns the
            // first matching entry.
            Symbology = (BarCodeType)Array.IndexOf(Symbol, symbologyname);
            if (Symbology == BarCodeType.Code128Subset)//i.e. Code128
            {
                // The first data character is the subset letter that MyToStringEZPL prefixes.
                // "B12AB" gives subset B and data "12AB". An unrecognised first character keeps
                // the whole field as data and falls back to subset B.
                Data = fields[8].Substring(1);
                switch (fields[8][0])
                {
                    case 'A':
                        this.Code128Subset = Barcode.Code128.A;
                        break;
                    case 'B':
                        this.Code128Subset = Barcode.Code128.B;
                        break;
                    case 'C':
                        this.Code128Subset = Barcode.Code128.C;
                        break;
                    default:
                        this.Code128Subset = Barcode.Code128.B;
                        Data = fields[8];
                        break;
                }
            }
            // Each dimension field is divided by the factor, so X, Y and the bar sizes end up in
            // the element's unit.
            X = Convert.ToInt32(fields[1]) / FactorConvert;
            Y = Convert.ToInt32(fields[2]) / FactorConvert;
            Narrow = Convert.ToInt32(fields[3]) / FactorConvert;
            Width = Convert.ToInt32(fields[4]) / FactorConvert;
            Height = Convert.ToInt32(fields[5]) / FactorConvert;
            // Direction and caption are read as raw enum integers, matching the (int) casts in
            // MyToStringEZPL.
            Direction = (Orientation)Convert.ToInt32(fields[6]);
            CaptionAlignment = (CaptionType)Convert.ToInt32(fields[7]);

            //Default Font
            Font = new Font("Microsoft Sans Serif", 17);
            // Font, bBuiltinFont and the checksum flags are set only when the command had at least
            // nine fields.
            bBuiltinFont = true;
            bDisplayChecksum = true;
            bDisplayStartStopChar = false;
        }

        /// <summary>
        /// Previews the barcode by configuring myBarcode, regenerating _image, resizing the
        /// element's rectangle to the image, and drawing at _XInPixel/_YInPixel rotated by
        /// Direction. It returns without drawing if the engine rejects the code.
        /// </summary>
        public override void Draw(Graphics g)
        {
            // Saved so the translate and rotate transforms below do not leak into the caller's
            // Graphics.
            GraphicsState state = g.Save();

            // Bar sizes are given to the engine as dots divided by the DPI. For example, Narrow 2
            // at 96 DPI gives 2 / 96.
            myBarcode.BarWidth = Narrow / g.DpiX;

            // Ratio of wide to narrow bar. With Width 4 and Narrow 2 it is 2.
            myBarcode.BarRatio = Width / Narrow;

            myBarcode.BarHeight = Height / g.DpiX;

            // Baseline values for every pass, because myBarcode persists.
            // InitializeBarcodeGraphics then overrides some of them per symbology.
            myBarcode.QuietZoneWidth = 0;
            myBarcode.AddChecksum = true;
            myBarcode.DisplayChecksum = false;
            myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.None;
            // Reset here because the default branch of InitializeBarcodeGraphics sets Line bearer
            // bars, and the RPS128 and UCC128 branches set HumanReadableText.
            myBarcode.BearerBarStyle = BearerBarStyle.None;
            myBarcode.HumanReadableText = "";
            // dispdata must be filled before InitializeBarcodeGraphics, which reads it, and may
            // shorten it or append a check digit.
            dispdata = FillPrintingData(false, "Input " + Symbology.ToString() + " Barcode.");

            /*
             * 
             * INITIALIZE SYMBOLOGY 
             * 
             */
            InitializeBarcodeGraphics(Symbology);

            // Guard bars are drawn 18 dots taller than the bars, again converted by the DPI.
            myBarcode.GuardBarHeight = (Height + 18) / g.DpiX;

            myBarcode.BarColor = qColor;
            myBarcode.ForeColor = qColor;

            // Assigned after InitializeBarcodeGraphics so that Code receives the trimmed or
            // check-digit-extended dispdata. EAN128 data has each "&G" replaced by the single
            // character shown, and Plessy data is wrapped as "9" + data + "3".
            if (Symbology == BarCodeType.EAN128)
                myBarcode.Code = dispdata.Replace("&G", "È");
            else if (Symbology == BarCodeType.Plessy)
                myBarcode.Code = "9" + dispdata + "3";
            else
                myBarcode.Code = dispdata;

            if (Narrow <= 2 && bBuiltinFont)
                myBarcode.Font = new Font("Microsoft Sans Serif", 15);//修正条码太小时,看不清数据
            else
                myBarcode.Font = Font;

            myBarcode.DisplayStartStopChar = this.bDisplayStartStopChar;

            // EanUpcSupplement is non-zero only if InitializeBarcodeGraphics chose a supplement.
            // In that case the top margin is 5 dots less than Offset.
            if (myBarcode.EanUpcSupplement != 0)
                myBarcode.TopMargin = (Offset - 5) / g.DpiX;
            else
                myBarcode.TopMargin = Offset / g.DpiX;

            myBarcode.BottomMargin = Offset / g.DpiX;

            // Maps CaptionAlignment onto the engine's DisplayCode and CodeAlignment. None hides
            // the text, and its alignment setting is then unused.
            switch (CaptionAlignment)
            {
                case CaptionType.None:
                    myBarcode.DisplayCode = false;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.AboveCenter;
                    break;
                case CaptionType.BottomAndCenter:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BelowCenter;
                    break;
                case CaptionType.BottomAndLeft:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BelowLeft;
                    break;
                case CaptionType.BottomAndRight:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BelowRight;
                    break;
                case CaptionType.TopAndCenter:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.AboveCenter;
                    break;
                case CaptionType.TopAndLeft:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.AboveLeft;
                    break;
                case CaptionType.TopAndRight:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.AboveRight;
                    break;
            }

            // Stops before any image is generated or the rectangle is changed, so an invalid code
            // leaves the previous size in place.
            if (!myBarcode.IsCodeValid)
                return;

            // Disposes the previous bitmap before it is overwritten, so repeated Draw calls do not
            // keep old images alive.
            if (_image != null)
                _image.Dispose();
            _image = myBarcode.GetBarcodeImage();

            // IsCodeValid() runs FillPrintingData and InitializeBarcodeGraphics again and
            // reassigns Code. It calls FillPrintingData without the prompt text used above.
            if (!IsCodeValid()) return;
            if (_image == null) return;

            // Scales the image size by DpiX / 96. A 100-pixel-wide image drawn at 192 DPI gives
            // size.Width 200.
            float FactorConvert = g.DpiX / 96;
            if (size.Width != (_image.Width * FactorConvert))
            {
                size.Width = _image.Width * FactorConvert;
                justcreated = true;
            }
            if (size.Height != (_image.Height * FactorConvert))
            {
                size.Height = _image.Height * FactorConvert;
                justcreated = true;
            }

            // When the size or data changed, the rectangle is rebuilt so that X,Y stays the anchor
            // for the rotation. At Angle90 with X = 100 and a 50×20 image, the rectangle starts at
            // 100 - 20 + 1 = 81 and is 20 wide and 50 high. Otherwise AdjustPosition handles the
            // position.
            if (justcreated == true)
            {
                ///根据size替换XY,重新绘制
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
            {
                AdjustPosition();
            }
            // Only the four plain angles draw. The _Vertical orientations fall to default and draw
            // nothing in this preview.
            switch (Direction)
            {
                case Orientation.Angle0:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    myBarcode.DrawOnCanvas(g);
                    break;
                case Orientation.Angle90:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.RotateTransform(90);
                    myBarcode.DrawOnCanvas(g);
                    break;
                case Orientation.Angle180:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.RotateTransform(180);
                    myBarcode.DrawOnCanvas(g);
                    break;
                case Orientation.Angle270:
                    g.TranslateTransform(_XInPixel, _YInPixel);
                    g.RotateTransform(270);
                    myBarcode.DrawOnCanvas(g);
                    break;
                default:
                    break;
            }
            // Restores the transform saved at the start, after drawing or after skipping the draw.
            g.Restore(state);
        }

        /// <summary>
        /// Rebuilds the engine's Code the same way Draw does and asks the engine whether it accepts
        /// it. This has side effects: dispdata, the symbology settings and myBarcode.Code are all
        /// overwritten.
        /// </summary>
        public bool IsCodeValid()
        {
            // Called with only the first argument, unlike the prompt-text calls in Draw and
            // Render2Bmp.
            dispdata = FillPrintingData(false);
            InitializeBarcodeGraphics(Symbology);
            if (Symbology == BarCodeType.EAN128)
                myBarcode.Code = dispdata.Replace("&G", "È");
            else if (Symbology == BarCodeType.Plessy)
                myBarcode.Code = "9" + dispdata + "3";
            else
                myBarcode.Code = dispdata;

            // Reports only the engine's verdict on the final Code. For EAN and UPC types with
            // too-short data, that verdict is for Code39, because InitializeBarcodeGraphics
            // returned before switching symbology.
            return myBarcode.IsCodeValid;
        }

        /// <summary>
        /// Renders the barcode into _image for PrintBmpBarcode, using the DPI of the shared
        /// GraphicShape._graphics instead of a caller's Graphics. It checks no validity, and it
        /// does not reset BearerBarStyle or HumanReadableText before configuring.
        /// </summary>
        internal void Render2Bmp()
        {
            // Supplement gap is three narrow bars wide, and the supplement sits 5 dots lower, both
            // in dots divided by the DPI.
            myBarcode.EanUpcSupplementSeparation = ((Narrow * 3) / GraphicShape._graphics.DpiX);
            myBarcode.EanUpcSupplementTopMargin = 5f / GraphicShape._graphics.DpiX;

            myBarcode.BarWidth = Narrow / GraphicShape._graphics.DpiX;

            myBarcode.BarRatio = Width / Narrow;

            myBarcode.BarHeight = Height / GraphicShape._graphics.DpiX;

            myBarcode.QuietZoneWidth = 0;
            // FillPrintingData is called with true here, as in the command writers, while Draw
            // passes false.
            dispdata = FillPrintingData(true, "Input " + Symbology.ToString() + " Barcode.");

            /*
             * 
             * INITIALIZE SYMBOLOGY 
             * 
             */
            myBarcode.AddChecksum = true;
            myBarcode.DisplayChecksum = false;
            myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.None;
            myBarcode.DisplayStartStopChar = this.bDisplayStartStopChar;
            // Must run after dispdata is filled and before Code is assigned, because it may
            // rewrite dispdata.
            InitializeBarcodeGraphics(Symbology);

            myBarcode.GuardBarHeight = (Height + 18) / GraphicShape._graphics.DpiX;

            myBarcode.BarColor = qColor;
            myBarcode.ForeColor = qColor;

            if (Symbology == BarCodeType.EAN128)
                myBarcode.Code = dispdata.Replace("&G", "È");
            else if (Symbology == BarCodeType.Plessy)
                myBarcode.Code = "9" + dispdata + "3";
            else
                myBarcode.Code = dispdata;


            if (Narrow <= 2 && bBuiltinFont)
                myBarcode.Font = new Font("Microsoft Sans Serif", 15);//修正条码太小时,看不清数据
            else
                myBarcode.Font = Font;

            if (myBarcode.EanUpcSupplement != 0)
                myBarcode.TopMargin = (Offset - 5) / GraphicShape._graphics.DpiX;
            else
                myBarcode.TopMargin = Offset / GraphicShape._graphics.DpiX;

            myBarcode.BottomMargin = Offset / GraphicShape._graphics.DpiX;

            switch (CaptionAlignment)
            {
                case CaptionType.None:
                    myBarcode.DisplayCode = false;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.AboveCenter;
                    break;
                case CaptionType.BottomAndCenter:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BelowCenter;
                    break;
                case CaptionType.BottomAndLeft:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BelowLeft;
                    break;
                case CaptionType.BottomAndRight:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.BelowRight;
                    break;
                case CaptionType.TopAndCenter:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.AboveCenter;
                    break;
                case CaptionType.TopAndLeft:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.AboveLeft;
                    break;
                case CaptionType.TopAndRight:
                    myBarcode.DisplayCode = true;
                    myBarcode.CodeAlignment = Neodynamic.SDK.Barcode.Alignment.AboveRight;
                    break;
            }
            // Only the image is produced. Placement and rotation are applied afterwards by
            // PrintBmpBarcode.
            if (_image != null)
                _image.Dispose();
            _image = myBarcode.GetBarcodeImage();
        }//end Render2Bmp


        #region "other"
        /// <summary>
        /// Translates BarCodeType into engine settings. For some types it also rewrites dispdata,
        /// trimming supplements or appending a check digit, which callers then copy into Code.
        /// Branches that return early on short data skip all later settings for that type.
        /// </summary>
        private void InitializeBarcodeGraphics(BarCodeType bt)
        {
            // Starting value. An early return below leaves the engine on Code39.
            myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Code39;
            switch (bt)
            {
                // ChinaPost is drawn with the Planet symbology, with no checksum and a 1-dot quiet
                // zone.
                case BarCodeType.ChinaPost:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Planet;
                    myBarcode.AddChecksum = false;
                    myBarcode.DisplayChecksum = false;
                    // The quiet zone is expressed in dots divided by the shared DPI, like the
                    // other sizes in this method.
                    myBarcode.QuietZoneWidth = 1 / GraphicShape._graphics.DpiX;
                    break;
                case BarCodeType.Code39:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Code39;
                    myBarcode.AddChecksum = false;
                    myBarcode.DisplayChecksum = false;
                    myBarcode.Extended = false;
                    break;
                case BarCodeType.Code39CheckDigit:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Code39;
                    myBarcode.AddChecksum = true;
                    myBarcode.DisplayChecksum = true;
                    myBarcode.Extended = false;
                    break;
                case BarCodeType.Code39Extended:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Code39;
                    myBarcode.AddChecksum = false;
                    myBarcode.DisplayChecksum = false;
                    myBarcode.Extended = true;
                    break;
                case BarCodeType.Code39ExtendedCheckDigit:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Code39;
                    myBarcode.AddChecksum = true;
                    myBarcode.DisplayChecksum = true;
                    myBarcode.Extended = true;
                    break;
                // Uses the subset chosen by the user or parsed from a command.
                case BarCodeType.Code128Subset:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Code128;
                    myBarcode.Code128CharSet = Code128Subset;
                    break;
                // Also writes Auto back to Code128Subset, so this element's later output sees
                // Auto.
                case BarCodeType.Code128Auto:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Code128;
                    this.Code128Subset = Barcode.Code128.Auto;
                    myBarcode.Code128CharSet = Barcode.Code128.Auto;
                    break;
                // Both types use the UCC128 symbology and leave dispdata unchanged.
                case BarCodeType.UCC128KMart:
                case BarCodeType.UCC128RANDAN:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UCC128;
                    break;
                // Keeps the first 21 characters and inserts a computed digit at index 21. Shorter
                // data returns with the symbology already set to UCC128 and dispdata unchanged.
                case BarCodeType.RPS128:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UCC128;

                    if (dispdata.Length < 21)
                        return;
                    dispdata = dispdata.Substring(0, 21);
                    int c = 0, i;
                    // Sums the digits at indices 8, 10 … 20 and triples the total. Characters 0 to
                    // 6 are never included.
                    for (i = 8; i < 21; i += 2)
                    {
                        c += dispdata[i] - '0';
                    }
                    c *= 3;
                    // Adds the digits at indices 7, 9 … 19. If every summed digit is 1, the total
                    // is 7·3 + 7 = 28.
                    for (i = 7; i < 21; i += 2)
                    {
                        c += dispdata[i] - '0';
                    }

                    // Converts the total to a check digit of (10 - total mod 10) mod 10. For a
                    // total of 28 the digit is 2.
                    c %= 10;
                    if (c != 0)
                    {
                        c = 10 - c;
                    }
                    // Only digit characters give a meaningful sum, since each character is reduced
                    // by subtracting '0'.
                    string ckd = new string((char)(c + '0'), 1);/* stores current check character as a string*/
                    dispdata = dispdata.Insert(21, ckd);

                    //Insert Human
                    myBarcode.HumanReadableText = dispdata;
                    break;

                /* Uniform Code Council Standard SSCC */
                case BarCodeType.UCC128:
                    // Keeps the first 19 characters and appends a check digit at index 19. Shorter
                    // data returns with dispdata unchanged.
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UCC128;

                    if (dispdata.Length < 19)
                        return;

                    dispdata = dispdata.Substring(0, 19);
                    int evenSum, checksum;
                    evenSum = checksum = 0;
                    // Triples the sum of the digits at indices 0, 2 … 18 and adds the digits at 1,
                    // 3 … 17. For "0012345678901234567", this gives 41·3 + 32 = 155, so the
                    // remainder is 5 and the check digit is 10 - 5 = 5.
                    for (int i0 = 0; i0 <= 18; i0 += 2)
                    {
                        evenSum += (dispdata[i0] - '0');
                    }
                    for (int i1 = 1; i1 <= 17; i1 += 2)
                    {
                        checksum += (dispdata[i1] - '0');
                    }
                    evenSum *= 3;
                    checksum += evenSum;

                    checksum %= 10;
                    // checksum holds a character code from here on, not a number. The
                    // remainder-zero branch stores the character '0' directly so that both
                    // branches end up holding a char value.
                    if (checksum == 0)
                    {
                        checksum = '0';
                    }
                    else
                    {
                        checksum = 10 - checksum;
                        checksum = checksum + '0';
                    }


                    // Both branches above leave a character code in checksum, so this cast yields
                    // the digit character.
                    string ckd1 = new string((char)checksum, 1);/* stores current check character as a string*/
                    dispdata = dispdata.Insert(19, ckd1);

                    //Insert Human
                    string dispHuman = dispdata;

                    // Character codes 32, 40 and 41 are space, '(' and ')' in ASCII.
                    string InsertSpace = new string((char)32, 1);
                    string InsertLeft = new string((char)40, 1);
                    string InsertRight = new string((char)41, 1);

                    // Inserts from the highest index down so earlier positions are not shifted.
                    // With check digit c, "0012345678901234567" displays as "(00) 1 2345678
                    // 901234567 c".
                    dispHuman = dispHuman.Insert(19, InsertSpace);
                    dispHuman = dispHuman.Insert(10, InsertSpace);
                    dispHuman = dispHuman.Insert(3, InsertSpace);
                    dispHuman = dispHuman.Insert(2, InsertSpace);

                    dispHuman = dispHuman.Insert(2, InsertRight);
                    dispHuman = dispHuman.Insert(0, InsertLeft);

                    myBarcode.HumanReadableText = dispHuman;

                    break;
                // EAN128 only selects the symbology. Its "&G" replacement happens where the
                // callers assign Code.
                case BarCodeType.EAN128:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UCC128;
                    break;
                // EAN and UPC branches share a pattern: a minimum length check, a symbology and
                // supplement, guard bars, and a 16-dot quiet zone.
                case BarCodeType.EAN8:
                    if (dispdata.Length < 7)
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.EAN8;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.None;
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                case BarCodeType.EAN13:
                    if (dispdata.Length < 12)
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.EAN13;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.None;
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                // Needs 12 main digits plus 5 supplement digits. The last five characters become
                // the supplement and the first twelve the main code, so for an 18-character input
                // the thirteenth is dropped.
                case BarCodeType.EAN13Add5:
                    if (dispdata.Length < 17)//char 1-12+5
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.EAN13;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.Supplement5;
                    // Reads the supplement before dispdata is shortened on the next line.
                    myBarcode.EanUpcSupplementCode = dispdata.Substring(dispdata.Length - 5, 5);
                    dispdata = dispdata.Substring(0, 12);
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                case BarCodeType.EAN13Add2:
                    if (dispdata.Length < 14)//char 1-12+2
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.EAN13;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.Supplement2;
                    myBarcode.EanUpcSupplementCode = dispdata.Substring(dispdata.Length - 2, 2);
                    dispdata = dispdata.Substring(0, 12);
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                case BarCodeType.EAN8Add5:
                    if (dispdata.Length < 12)//char 1-7+5
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.EAN8;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.Supplement5;
                    myBarcode.EanUpcSupplementCode = dispdata.Substring(dispdata.Length - 5, 5);
                    dispdata = dispdata.Substring(0, 7);
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                case BarCodeType.EAN8Add2:
                    if (dispdata.Length < 9)//char 1-7+2
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.EAN8;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.Supplement2;
                    myBarcode.EanUpcSupplementCode = dispdata.Substring(dispdata.Length - 2, 2);
                    dispdata = dispdata.Substring(0, 7);
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                //UPC-A (11 chars)
                case BarCodeType.UPCA:
                    // Requires 11 characters. Longer data is passed through untrimmed.
                    if (dispdata.Length < 11)
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UPCA;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.None;
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;

                    break;
                case BarCodeType.UPCAAdd5:
                    if (dispdata.Length < 16)//char 1-11+5
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UPCA;

                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.Supplement5;
                    myBarcode.EanUpcSupplementCode = dispdata.Substring(dispdata.Length - 5, 5);
                    dispdata = dispdata.Substring(0, 11);
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                case BarCodeType.UPCAAdd2:
                    if (dispdata.Length < 13)//char 1-11+2
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UPCA;

                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.Supplement2;
                    myBarcode.EanUpcSupplementCode = dispdata.Substring(dispdata.Length - 2, 2);
                    dispdata = dispdata.Substring(0, 11);
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                //UPC-E (6 chars)
                case BarCodeType.UPCE:
                    if (dispdata.Length < 6)
                        return;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UPCE;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.None;
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                case BarCodeType.UPCEAdd5:
                    if (dispdata.Length < 11)//char 1-6+5
                        return;

                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UPCE;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.Supplement5;
                    myBarcode.EanUpcSupplementCode = dispdata.Substring(dispdata.Length - 5, 5);
                    dispdata = dispdata.Substring(0, 6);
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                case BarCodeType.UPCEAdd2:
                    if (dispdata.Length < 8)//char 1-6+2
                        return;

                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UPCE;
                    myBarcode.EanUpcSupplement = Neodynamic.SDK.Barcode.Supplement.Supplement2;
                    myBarcode.EanUpcSupplementCode = dispdata.Substring(dispdata.Length - 2, 2);
                    dispdata = dispdata.Substring(0, 6);
                    myBarcode.GuardBar = true;
                    myBarcode.QuietZoneWidth = 16 / GraphicShape._graphics.DpiX;
                    break;
                //2 of 5 codes
                case BarCodeType.I2of5ShippingBearerBar:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Interleaved2of5;
                    myBarcode.BearerBarStyle = BearerBarStyle.Box;
                    // The quiet zone equals one wide-bar width.
                    myBarcode.QuietZoneWidth = Width / GraphicShape._graphics.DpiX;

                    myBarcode.DisplayChecksum = true;
                    myBarcode.AddChecksum = true;
                    break;
                case BarCodeType.I2of5CheckDigit:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Interleaved2of5;

                    myBarcode.DisplayChecksum = true;
                    myBarcode.AddChecksum = true;
                    break;
                case BarCodeType.I2of5:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Interleaved2of5;
                    myBarcode.AddChecksum = false;
                    break;
                case BarCodeType.Code93:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Code93;
                    myBarcode.Extended = true;
                    break;
                // Reads dispdata[0], so empty data throws IndexOutOfRangeException. A first
                // character other than A to D leaves the pattern from the previous call.
                case BarCodeType.FIM:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.UspsFIM;
                    if (dispdata[0] == 'A')
                        myBarcode.UspsFimPattern = Barcode.FIM.A;
                    else if (dispdata[0] == 'B')
                        myBarcode.UspsFimPattern = Barcode.FIM.B;
                    else if (dispdata[0] == 'C')
                        myBarcode.UspsFimPattern = Barcode.FIM.C;
                    else if (dispdata[0] == 'D')
                        myBarcode.UspsFimPattern = Barcode.FIM.D;

                    /*
                     FIM: A = Bar coded business reply mail letter
                          B = Bar coded courtesy reply mail  letter
                          C = OCR readable Business Reply Mail letter
                          D = OCR readable courtesy Reply Mail letter
                    */
                    break;
                // Checksums are disabled here. The callers add the "9" and "3" wrapping to Code.
                case BarCodeType.Plessy:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.MSI;
                    myBarcode.AddChecksum = false;
                    myBarcode.DisplayChecksum = false;
                    break;
                case BarCodeType.MSI1NoCheck:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.MSI;
                    myBarcode.AddChecksum = false;
                    myBarcode.DisplayChecksum = false;
                    break;
                case BarCodeType.MSI1Mod10:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.MSI;
                    myBarcode.AddChecksum = true;
                    myBarcode.DisplayChecksum = false;
                    break;
                case BarCodeType.MSI2Mod10:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.MSI;
                    myBarcode.AddChecksum = true;
                    myBarcode.DisplayChecksum = true;
                    break;
                case BarCodeType.MSI1Mod1110:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.MSI;
                    myBarcode.AddChecksum = true;
                    myBarcode.DisplayChecksum = true;
                    break;
                case BarCodeType.Codabar:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Codabar;
                    myBarcode.AddChecksum = false;
                    myBarcode.DisplayStartStopChar = true;
                    // Codabar: the first and last characters are the start and stop characters and
                    // are mapped by their offset from 'A'. A single character is both, and leaves no
                    // data between them.
                    int length = dispdata.Length;
                    myBarcode.CodabarStartChar = (CodabarStartStopChar)(dispdata[0] - 'A');
                    myBarcode.CodabarStopChar = (CodabarStartStopChar)(dispdata[length - 1] - 'A');
                    dispdata = dispdata.Substring(1, Math.Max(length - 2, 0));
                    break;
                case BarCodeType.PostNet:
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.Postnet;
                    myBarcode.DisplayChecksum = true;
                    break;
                // These named types, and any value without its own case, are drawn as ITF14 with
                // line bearer bars. Their sizes are multiples of Narrow: with Narrow 2, the bar
                // height is 66 dots, the bearer is 9 dots and the quiet zone 18 dots, each divided
                // by the DPI.
                case BarCodeType.DUN14:
                case BarCodeType.HIBC:
                case BarCodeType.Telepen:
                default:
                    myBarcode.BearerBarStyle = BearerBarStyle.Line;
                    myBarcode.Symbology = Neodynamic.SDK.Barcode.Symbology.ITF14;/* 2 of 5 - Interleaved 2of5*/
                    myBarcode.BarRatio = 2.5;
                    myBarcode.BarHeight = Narrow * 33 / GraphicShape._graphics.DpiX;
                    myBarcode.BearerBarWidth = Narrow * 4.5 / GraphicShape._graphics.DpiX;
                    myBarcode.QuietZoneWidth = Narrow * 9 / GraphicShape._graphics.DpiX;
                    break;

            }//end switch
        }//end private void initializeBarcodeGraphics

        #endregion

        #region Attributes

        /// <summary>
        /// String form of the font for XML, since Font itself carries XmlIgnore.
        /// </summary>
        [Category("Font"),
        Description("Gets or sets the Font command.")]
        [System.Xml.Serialization.XmlAttribute]
        public string FontCmd
        {
            get { return fontCmd; }
            // Parses the new value with StringToFont. It needs at least a name and a size, or the
            // split indexing throws.
            set
            {
                if (FontCmd != value)
                {
                    fontCmd = value;
                    font = StringToFont(fontCmd);
                }
            }
        }

        /// <summary>
        /// Raw data as entered. FillPrintingData derives the printed text from it.
        /// </summary>
        [Category("Data and DataSource"),
        Description("Gets or sets the Data of this item.")]
        public override String Data
        {
            get
            {
                return data;
            }
            set
            {
                if (data != value)
                {
                    // Setting justcreated makes the next Draw rebuild the rectangle from the new
                    // image size.
                    justcreated = true;
                    data = value;
                }
            }
        }

        /// <summary>
        /// Backing field for the Code128 subset, starting at Auto. The Code128Subset branches of
        /// the command writers replace Auto with B.
        /// </summary>
        private Neodynamic.SDK.Barcode.Code128 code128Subset = Neodynamic.SDK.Barcode.Code128.Auto;
        [XmlAttribute]
        [Category("Bars"),
        Description("Gets or sets the the subset (auto, A, B, C) of code128.")]
        public Neodynamic.SDK.Barcode.Code128 Code128Subset
        {
            get
            {
                return code128Subset;
            }
            set
            {
                if (code128Subset != value)
                {
                    code128Subset = value;
                }
            }
        }

        /// <summary>
        /// Set by the constructors but not read anywhere in this class's drawing or printing code.
        /// </summary>
        [XmlAttribute]
        [Category("Bars"),
        Description("Gets or sets the bDisplayChecksum of the barcode, default is false.")]
        public bool bDisplayChecksum
        {
            get;
            set;
        }

        [XmlAttribute]
        [Category("Bars"),
        Description("Gets or sets the bDisplayStartStopChar of the barcode, default is false.")]
        public bool bDisplayStartStopChar
        {
            get;
            set;
        }

        /// <summary>
        /// Chooses between printing as command text (true) or as a bitmap (false). When true and
        /// Narrow is 2 or less, preview and bitmap use a fixed 15-point font instead of Font.
        /// </summary>
        [XmlAttribute]
        [Category("Bars"),
        Description("Gets or sets the bBuiltinFont of the barcode, default is true.")]
        public bool bBuiltinFont
        {
            get;
            set;
        }

        [XmlAttribute]
        [Category("Bars"),
        Description("Gets or sets the Offset of the bars.")]
        public float Offset
        {
            get;
            set;
        }

        [XmlAttribute]
        [Category("Bars"),
        Description("Gets or sets the Height of the bars.")]
        public float Height
        {
            get;
            set;
        }

        /// <summary>
        /// Narrow bar width in dots. It divides Width for BarRatio, so a value of 0 gives an
        /// infinite or undefined ratio.
        /// </summary>
        [XmlAttribute]
        [Category("Bars"),
        Description("Gets or sets the Width of the narrowest bar.")]
        public float Narrow
        {
            get;
            set;
        }

        /// <summary>
        /// Wide bar width in dots. The engine receives it only as the ratio Width / Narrow.
        /// </summary>
        [XmlAttribute]
        [Category("Bars"),
        Description("Gets or sets the Width of the thickest bar.")]
        public float Width
        {
            get;
            set;
        }

        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing the Font object, and FontCmd carries it
        /// instead.
        /// </summary>
        [Category("Font")]
        [XmlAttribute]
        [XmlIgnore()]
        [Description("Gets or sets the Font.")]
        public Font Font
        {
            get
            {
                return font;
            }
            set
            {
                // Font does not overload ==, so this is a reference comparison. A new Font with
                // equal settings still counts as a change.
                if (this.font != value)
                {
                    justcreated = true;
                    font = value;
                    // Updates the static copies shared by all instances, as well as this element's
                    // size copy.
                    fontStatic = value;
                    winfontHeightStatic = fontHeight = font.Size;

                    // Keeps fontCmd consistent with the new font without going through the FontCmd
                    // setter.
                    fontCmd = FontTostring();
                }
            }
        }

        /// <summary>
        /// Its integer value indexes Symbol and SymbolEPL, so it must stay within those tables.
        /// </summary>
        [Category("Barcode")]
        [XmlAttribute]
        [Description("Gets or sets the Barcode Symbology.")]
        public BarCodeType Symbology { get; set; }

        [Description("Gets or sets the alignment of the barcode caption.")]
        [Category("Appearance")]
        [XmlAttribute]
        public CaptionType CaptionAlignment
        {
            get;
            set;
        }
        #endregion


        /// <summary>
        /// Converts the element's Height to printer dots and rounds to the nearest integer.
        /// Math.Round rounds a midpoint to the even neighbour, so 2.5 becomes 2.
        /// </summary>
        internal int _HeightInPixel
        {
            get
            {
                return (int)Math.Round(GraphicShape.ConvertFactor(UnitType, Dpi) * Height, 0);
            }
        }

        internal int _WidthInPixel
        {
            get
            {
                return (int)Math.Round(GraphicShape.ConvertFactor(UnitType, Dpi) * Width, 0);
            }
        }

        internal int _NarrowInPixel
        {
            get
            {
                return (int)Math.Round(GraphicShape.ConvertFactor(UnitType, Dpi) * Narrow, 0);
            }
        }

        /// <summary>
        /// Selects the command dialect from the shared PrintJob.printerLanguage. Any value other
        /// than EPL produces EZPL.
        /// </summary>
        internal override string MyToString()
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
                return MyToStringEPL();
            else return MyToStringEZPL();
        }

        /// <summary>
        /// Builds an EPL barcode line in the order name, x, y, rotation, type code, narrow, wide,
        /// height, caption flag and data.
        /// </summary>
        internal string MyToStringEPL()
        {
            string prtdata = FillPrintingData(true, "Input " + Symbology.ToString() + " Barcode.", true);

            // The type code is looked up by enum value. For Code128Subset it is replaced below.
            string cmd = SymbolEPL[(int)Symbology];
            string captionposition = "B";
            if (CaptionAlignment == CaptionType.None)
                captionposition = "N";
            // Writing the command also normalizes Code128Subset, so an Auto subset becomes B after
            // this call.
            if (Symbology == BarCodeType.Code128Subset)
            {
                switch (Code128Subset)
                {
                    case Barcode.Code128.A:
                        cmd = "1A";
                        break;
                    case Barcode.Code128.B:
                        Code128Subset = Barcode.Code128.B;
                        cmd = "1B";
                        break;
                    case Barcode.Code128.C:
                        Code128Subset = Barcode.Code128.C;
                        cmd = "1C";
                        break;
                    default:
                        cmd = "1B";
                        Code128Subset = Barcode.Code128.B;
                        break;
                }
            }

            // The caption flag is only "B" or "N", so an EPL line records whether text is shown
            // but not where.
            return Name
                + _XInPixel.ToString() + ","
                + _YInPixel.ToString() + ","
                + (int)Direction + ","
                + cmd + ","
                + _NarrowInPixel.ToString() + ","
                + _WidthInPixel.ToString() + ","
                + _HeightInPixel.ToString() + ","
                + captionposition + ","
                + prtdata;
        }

        /// <summary>
        /// Builds an EZPL line in the layout the string constructor parses back, with the Code128
        /// subset letter as the first data character.
        /// </summary>
        internal string MyToStringEZPL()
        {
            string prtdata = FillPrintingData(true, "Input " + Symbology.ToString() + " Barcode.", true);

            if (Symbology == BarCodeType.Code128Subset)
            {
                switch (Code128Subset)
                {
                    case Barcode.Code128.A:
                        // The constructor strips this letter again, so "A" + "123" reads back as
                        // subset A with data "123".
                        prtdata = "A" + prtdata;
                        break;
                    case Barcode.Code128.B:
                        Code128Subset = Barcode.Code128.B;
                        prtdata = "B" + prtdata;
                        break;
                    case Barcode.Code128.C:
                        Code128Subset = Barcode.Code128.C;
                        prtdata = "C" + prtdata;
                        break;
                    default:
                        prtdata = "B" + prtdata;
                        Code128Subset = Barcode.Code128.B;
                        break;
                }
            }

            // Direction and CaptionAlignment are written as raw integers, matching the casts in
            // the string constructor.
            return Name
                + Symbol[(int)Symbology] + ","
                + _XInPixel.ToString() + ","
                + _YInPixel.ToString() + ","
                + _NarrowInPixel.ToString() + ","
                + _WidthInPixel.ToString() + ","
                + _HeightInPixel.ToString() + ","
                + (int)Direction + ","
                + (int)CaptionAlignment + ","
                + prtdata;
        }

        /// <summary>
        /// Same as MyToString, but the coordinates are shifted by x,y.
        /// </summary>
        internal override string MyToString(float x, float y)
        {
            if (PrintJob.printerLanguage == PrinterLanguage.EPL)
                return MyToStringEPL(x, y);
            else return MyToStringEZPL(x, y);
        }

        /// <summary>
        /// Offset variant of MyToStringEPL. It calls FillPrintingData with two arguments where
        /// MyToStringEPL passes three.
        /// </summary>
        internal string MyToStringEPL(float x, float y)
        {
            string prtdata = FillPrintingData(true, "Input " + Symbology.ToString() + " Barcode.");

            string cmd = SymbolEPL[(int)Symbology];
            string captionposition = "B";
            if (CaptionAlignment == CaptionType.None)
                captionposition = "N";
            if (Symbology == BarCodeType.Code128Subset)
            {
                switch (Code128Subset)
                {
                    case Barcode.Code128.A:
                        cmd = "1A";
                        break;
                    case Barcode.Code128.B:
                        Code128Subset = Barcode.Code128.B;
                        cmd = "1B";
                        break;
                    case Barcode.Code128.C:
                        Code128Subset = Barcode.Code128.C;
                        cmd = "1C";
                        break;
                    default:
                        cmd = "1B";
                        Code128Subset = Barcode.Code128.B;
                        break;
                }
            }

            // The offsets are truncated before adding, so x = 10.7 adds 10 dots.
            return Name
                + ((int)x + _XInPixel).ToString() + ","
                + ((int)y + _YInPixel).ToString() + ","
                + (int)Direction + ","
                + cmd + ","
                + _NarrowInPixel.ToString() + ","
                + _WidthInPixel.ToString() + ","
                + _HeightInPixel.ToString() + ","
                + captionposition + ","
                + prtdata;
        }

        /// <summary>
        /// Offset variant of MyToStringEZPL, with the same subset prefixing and the same
        /// normalization of Code128Subset.
        /// </summary>
        internal string MyToStringEZPL(float x, float y)
        {
            string prtdata = FillPrintingData(true, "Input " + Symbology.ToString() + " Barcode.");

            if (Symbology == BarCodeType.Code128Subset)
            {
                switch (Code128Subset)
                {
                    case Barcode.Code128.A:
                        prtdata = "A" + prtdata;
                        break;
                    case Barcode.Code128.B:
                        Code128Subset = Barcode.Code128.B;
                        prtdata = "B" + prtdata;
                        break;
                    case Barcode.Code128.C:
                        Code128Subset = Barcode.Code128.C;
                        prtdata = "C" + prtdata;
                        break;
                    default:
                        prtdata = "B" + prtdata;
                        Code128Subset = Barcode.Code128.B;
                        break;
                }
            }

            // The offset is added to the already converted pixel position, so x and y are taken to
            // be in dots.
            return Name
                + Symbol[(int)Symbology] + ","
                + ((int)x + _XInPixel).ToString() + ","
                + ((int)y + _YInPixel).ToString() + ","
                + _NarrowInPixel.ToString() + ","
                + _WidthInPixel.ToString() + ","
                + _HeightInPixel.ToString() + ","
                + (int)Direction + ","
                + (int)CaptionAlignment + ","
                + prtdata;
        }


        /// <summary>
        /// With bBuiltinFont false the barcode goes out as a bitmap at its own position. Otherwise
        /// the base class prints the command text.
        /// </summary>
        internal override bool PrintMyToString()
        {
            if (!bBuiltinFont)
                return PrintBmpBarcode(0, 0);
            else
                return base.PrintMyToString();
        }

        internal override bool PrintMyToString(float x, float y)
        {
            if (!bBuiltinFont)
                return PrintBmpBarcode(x, y);
            else
                return base.PrintMyToString(x, y);
        }

        /// <summary>
        /// Stores the row on QLabel before printing, so the print call runs with that row in place.
        /// </summary>
        internal override bool PrintToStringDBase(System.Data.DataRow row)
        {
            QLabel.DataRow = row;
            return PrintMyToString();
        }

        internal override bool PrintToStringDBase(System.Data.DataRow row, float x, float y)
        {
            QLabel.DataRow = row;
            return PrintMyToString(x, y);
        }

        #region Help methods

        /// <summary>
        /// Renders the barcode, rotates it into a new bitmap for non-zero angles, converts it to 1
        /// bit per pixel, and sends it at the element's position plus the truncated offsets.
        /// </summary>
        internal bool PrintBmpBarcode(float xoffset, float yoffset)
        {
            // Start point in printer dots. The rotation cases move it so the rotated image keeps
            // the same anchor as Draw's rectangle.
            int iXStart = _XInPixel + (int)xoffset;
            int iYStart = _YInPixel + (int)yoffset;

            // Render2Bmp must run first, because _image is read on the next lines.
            Render2Bmp();//create barcode image
            Bitmap img = null;
            int w, h;

            int orgW = _image.Width;
            int orgH = _image.Height;
            Bitmap original = new Bitmap(_image);
            // Used as-is for the 0° cases. Every rotated case replaces it with a conversion of the
            // rotated bitmap.
            Bitmap monochrome = ImageAccess.AnyBitmapTo1Bits(original);
            switch (Direction)
            {
                case Orientation.Angle0:
                case Orientation.Angle0_Vertical:
                    w = orgW;
                    h = orgH;

                    break;
                // At 90° width and height swap, and the start moves left by the rotated width,
                // matching Draw's X - size.Height anchoring.
                case Orientation.Angle90:
                case Orientation.Angle90_Vertical:
                    w = orgH;
                    h = orgW;

                    // The white 24-bit canvas means any area not covered by the drawn image is
                    // white before the 1-bit conversion.
                    img = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    Graphics g90 = Graphics.FromImage(img);
                    g90.Clear(Color.White);

                    ImageAccess.GraphicsRotation(g90, 90, orgW, orgH);
                    g90.DrawImage(original, 0, 0);
                    monochrome = ImageAccess.AnyBitmapTo1Bits(img);
                    iXStart -= img.Width;

                    break;
                case Orientation.Angle180:
                case Orientation.Angle180_Vertical:
                    #region bits rotation
                    w = orgW;
                    h = orgH;

                    img = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    Graphics g180 = Graphics.FromImage(img);
                    g180.Clear(Color.White);

                    ImageAccess.GraphicsRotation(g180, 180, orgW, orgH);
                    g180.DrawImage(original, 0, 0);
                    monochrome = ImageAccess.AnyBitmapTo1Bits(img);
                    // At 180° the start moves left and up by the full image size.
                    iXStart -= img.Width;
                    iYStart -= img.Height;
                    #endregion bits rotation
                    break;
                case Orientation.Angle270:
                case Orientation.Angle270_Vertical:
                    w = orgH;
                    h = orgW;

                    Bitmap img270 = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    Graphics g270 = Graphics.FromImage(img270);
                    g270.Clear(Color.White);

                    ImageAccess.GraphicsRotation(g270, 270, orgW, orgH);
                    g270.DrawImage(original, 0, 0);

                    monochrome = ImageAccess.AnyBitmapTo1Bits(img270);
                    // At 270° only the start's Y moves up, by the rotated height.
                    iYStart -= img270.Height;
                    break;
                default:
                    break;
            }

            // The _Vertical orientations are handled like their plain angles here, unlike in Draw.
            return PrintJob.SendBitmapToPrinter(iXStart, iYStart, monochrome, 1);
        }

        /// <summary>
        /// Parses "name,size[,styles]". Style letters may appear in any order, so "Arial,12,UB"
        /// gives Bold | Underline = 1 | 4 = 5.
        /// </summary>
        internal Font StringToFont(string style)
        {
            string[] fields = style.Split(new char[] { ',' });

            string name = fields[0];
            // The invariant culture makes "12.5" parse the same on every locale. The trailing CRLF
            // that FontTostring writes is allowed as trailing white space.
            float size = float.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture);
            int fstyle = 0;
            if (fields.Length > 2)
            {
                // Sets fstyle with = rather than |=. This is still correct, because it is the
                // first flag tested.
                if (fields[2].IndexOf("B") >= 0) fstyle = 1;
                if (fields[2].IndexOf("I") >= 0) fstyle |= 2;
                if (fields[2].IndexOf("U") >= 0) fstyle |= 4;
                if (fields[2].IndexOf("S") >= 0) fstyle |= 8;
            }
            return new Font(name, size, (FontStyle)fstyle);
        }

        /// <summary>
        /// Writes the inverse of StringToFont, for example "Arial,12,BI" followed by CRLF. The
        /// style part is left out when there are no styles.
        /// </summary>
        internal string FontTostring()
        {
            string final = "";
            string basefont = "";
            basefont += (this.font.FontFamily.Name);
            basefont += ("," + this.font.Size.ToString(System.Globalization.CultureInfo.InvariantCulture));
            string stylefont = "";
            if (this.font.Bold)
            {
                stylefont += "B";
            }
            if (this.font.Italic)
            {
                stylefont += "I";
            }
            if (this.font.Strikeout)
            {
                stylefont += "S";
            }
            if (this.font.Underline)
            {
                stylefont += "U";
            }
            if (stylefont == "")
            {
                final += basefont;
            }
            else
            {
                final += (basefont + "," + stylefont);
            }
            // StringToFont still reads this back: CRLF after the size is trailing white space, and
            // after the styles the letters are still found.
            final += ("\r\n");
            return final;
        }

        #endregion
    }
}
