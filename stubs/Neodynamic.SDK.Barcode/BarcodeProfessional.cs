/*
 * A stand-in for the commercial barcode library Neodynamic.SDK.Barcode, which no package registry
 * here serves. It holds only what the FenmeRen shapes call, written from the way they call it.
 * The encoding is handed to ZXing.Net: Code128, UCC128 (GS1-128), Code39 (Extended = full ASCII),
 * Code93, EAN13, EAN8, UPCA, UPCE, Interleaved2of5, ITF14, Codabar, MSI, QRCode, DataMatrix, Pdf417
 * and AztecCode. Postnet, Planet, UspsFIM, MaxiCode, MicroPDF417, MicroQRCode, the GS1 DataBar
 * family and the EAN/UPC add-ons (EanUpcSupplement), which no served package writes, are drawn
 * only as a framed box holding the code as text.
 *
 * All lengths are inches. GetBarcodeImage draws at 96 DPI; DrawOnCanvas draws at the origin of the
 * Graphics in its own units (g.DpiX/g.DpiY dots per inch for pixels). Members that the drawing
 * does not use only keep their value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.Common;
using ZXing.OneD;

namespace Neodynamic.SDK.Barcode
{
    public class BarcodeProfessional
    {
        private const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
        private const string QRAlphaNumeric = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ $%*+-./:";
        private const char Fnc1 = '\u00c8';   // "È": callers put it where GS1 data needs FNC1
        private static readonly Graphics measure = MeasuringGraphics();

        public Symbology Symbology { get; set; } = Symbology.Code128;
        public string Code { get; set; } = "";
        public string HumanReadableText { get; set; } = "";
        public float BarWidth { get; set; } = 0.01f;
        public double BarRatio { get; set; } = 2.0;
        public float BarHeight { get; set; } = 0.5f;
        public float QuietZoneWidth { get; set; } = 0.1f;
        public float TopMargin { get; set; }
        public float BottomMargin { get; set; }
        public Color BarColor { get; set; } = Color.Black;
        public Color ForeColor { get; set; } = Color.Black;
        public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 10f);
        public bool DisplayCode { get; set; }
        public Alignment CodeAlignment { get; set; } = Alignment.BelowCenter;
        public bool DisplayChecksum { get; set; }
        public bool AddChecksum { get; set; }
        public bool DisplayStartStopChar { get; set; }
        public bool Extended { get; set; }
        public Code128 Code128CharSet { get; set; } = Code128.Auto;
        public Supplement EanUpcSupplement { get; set; }
        public string EanUpcSupplementCode { get; set; } = "";
        public float EanUpcSupplementSeparation { get; set; } = 0.15f;
        public float EanUpcSupplementTopMargin { get; set; } = 0.15f;
        public bool GuardBar { get; set; }
        public float GuardBarHeight { get; set; }
        public BearerBarStyle BearerBarStyle { get; set; }
        public double BearerBarWidth { get; set; }
        public FIM UspsFimPattern { get; set; }
        public CodabarStartStopChar CodabarStartChar { get; set; }
        public CodabarStartStopChar CodabarStopChar { get; set; }
        public int SegmentsPerRow { get; set; }
        public int AztecCodeErrorCorrection { get; set; }
        public AztecCodeFormat AztecCodeFormat { get; set; }
        public int AztecCodeRune { get; set; }
        public float AztecCodeModuleSize { get; set; } = 0.02f;
        public bool AztecCodeProcessTilde { get; set; }
        /// <summary>
        /// DataMatrixFormat and DataMatrixEncoding only keep their value in this stub. The
        /// DataMatrix case passes neither to ZXing, so the symbol size and the encodation come from
        /// ZXing's own choice for the data. In the library, these properties select the symbol size
        /// and the encodation.
        /// </summary>
        public DataMatrixFormat DataMatrixFormat { get; set; }
        public float DataMatrixModuleSize { get; set; } = 0.02f;
        public DataMatrixEncoding DataMatrixEncoding { get; set; }
        public bool DataMatrixProcessTilde { get; set; }
        public MaxiCodeModes MaxiCodeMode { get; set; }
        /// <summary>
        /// Pdf417CompactionType and Pdf417AspectRatio only keep their value in this stub.
        /// EncodePdf417 lets ZXing choose the compaction for the data and always passes an aspect
        /// ratio hint of 1. In the library, these properties set the compaction mode and the shape
        /// of the symbol.
        /// </summary>
        public Pdf417CompactionType Pdf417CompactionType { get; set; }
        public MicroPdf417Version MicroPdf417Version { get; set; }
        public float Pdf417AspectRatio { get; set; }
        public Pdf417ErrorCorrection Pdf417ErrorCorrectionLevel { get; set; }
        public int Pdf417Rows { get; set; }
        public int Pdf417Columns { get; set; }
        public bool QRCodeProcessTilde { get; set; }
        public QRCodeEncoding QRCodeEncoding { get; set; }
        public float QRCodeModuleSize { get; set; } = 0.02f;
        /// <summary>
        /// QRCodeVersion and MicroQRCodeVersion only keep their value in this stub. The QR Code
        /// case takes whatever version ZXing finds big enough for the data at level M, and a
        /// MicroQRCode is a fixed 17-module framed box. In the library, the version property fixes
        /// the symbol's size.
        /// </summary>
        public QRCodeVersion QRCodeVersion { get; set; }
        public MicroQRCodeVersion MicroQRCodeVersion { get; set; }

        /// <summary>
        /// False when the encoder refuses Code for Symbology. For Pdf417 the rows and columns are
        /// left out: GetBarcodeImage returns null when the code does not fit them.
        /// </summary>
        public bool IsCodeValid
        {
            get
            {
                try
                {
                    Encode(false);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>The symbol as a 96-DPI bitmap, or null when it cannot be encoded.</summary>
        public System.Drawing.Image GetBarcodeImage()
        {
            Layout layout = TryLayout();
            if (layout == null)
                return null;
            var bitmap = new Bitmap(Math.Max(1, (int)Math.Round(layout.Width * 96)),
                Math.Max(1, (int)Math.Round(layout.Height * 96)));
            bitmap.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                Render(g, layout, 96, 96);
            }
            return bitmap;
        }

        /// <summary>Draws the symbol with its top left corner at the origin of g.</summary>
        public void DrawOnCanvas(Graphics g)
        {
            Layout layout = TryLayout();
            if (layout != null)
                Render(g, layout, UnitsPerInch(g, g.DpiX), UnitsPerInch(g, g.DpiY));
        }

        #region Encoding

        /// <summary>What the encoder made of the code, in modules.</summary>
        private sealed class Symbol
        {
            public bool[] Modules;          // linear symbol: one entry per module, true = bar
            public bool TwoWidths;          // linear symbol whose runs of 2+ modules are wide bars
            public int[] Guards;            // EAN/UPC: [start, end) ranges drawn to GuardBarHeight
            public BitMatrix Matrix;        // 2D symbol
            public float ModuleWidth;
            public float ModuleHeight;
            public SizeF Box;               // no encoder: the size of the framed box
            public string Text = "";        // human-readable text, or the text in the box
        }

        private Symbol Encode(bool withRowsAndColumns)
        {
            string code = Code ?? "";
            if (code.Length == 0)
                throw new ArgumentException("Empty code.");
            var symbol = new Symbol { Text = code };
            switch (Symbology)
            {
                case Symbology.Code128:
                case Symbology.UCC128:
                    var hints = new Dictionary<EncodeHintType, object>();
                    if (Symbology == Symbology.UCC128)
                        hints[EncodeHintType.GS1_FORMAT] = true;
                    else if (Code128CharSet != Code128.Auto)
                        hints[EncodeHintType.FORCE_CODE_SET] = Code128CharSet.ToString();
                    // ZXing's own FNC1 escape character is U+00F1.
                    symbol.Modules = new Code128Writer().encode(code.Replace(Fnc1, '\u00f1'), hints);
                    symbol.Text = code.Replace(Fnc1.ToString(), "");
                    break;
                case Symbology.Code39:
                    string basic = Extended ? ToCode39Basic(code) : code;
                    if (basic.Any(c => Code39Chars.IndexOf(c) < 0))
                        throw new ArgumentException("Code 39 cannot hold " + code);
                    if (AddChecksum)
                    {
                        char check = Code39Chars[basic.Sum(c => Code39Chars.IndexOf(c)) % 43];
                        basic += check;
                        if (DisplayChecksum)
                            symbol.Text += check;
                    }
                    symbol.Modules = new Code39Writer().encode(basic);
                    symbol.TwoWidths = true;
                    if (DisplayStartStopChar)
                        symbol.Text = "*" + symbol.Text + "*";
                    break;
                case Symbology.Code93:
                    if (!Extended && code.Any(c => Code39Chars.IndexOf(c) < 0))
                        throw new ArgumentException("Code 93 cannot hold " + code);
                    symbol.Modules = new Code93Writer().encode(code);
                    break;
                case Symbology.EAN13:
                    symbol.Text = WithCheckDigit(code, 13);
                    symbol.Modules = new EAN13Writer().encode(symbol.Text);
                    symbol.Guards = new[] { 0, 3, 45, 50, 92, 95 };
                    break;
                case Symbology.UPCA:
                    symbol.Text = WithCheckDigit(code, 12);
                    symbol.Modules = new EAN13Writer().encode("0" + symbol.Text);
                    symbol.Guards = new[] { 0, 3, 45, 50, 92, 95 };
                    break;
                case Symbology.EAN8:
                    symbol.Text = WithCheckDigit(code, 8);
                    symbol.Modules = new EAN8Writer().encode(symbol.Text);
                    symbol.Guards = new[] { 0, 3, 31, 36, 64, 67 };
                    break;
                case Symbology.UPCE:
                    // Six digits have number system 0; the check digit is that of the UPC-A form.
                    string upce = code.Length == 6 ? "0" + code : code;
                    if (upce.Length == 7 && IsDigits(upce))
                    {
                        string upca = UPCEReader.convertUPCEtoUPCA(upce);
                        upce += OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(upca).Last();
                    }
                    symbol.Text = upce;
                    symbol.Modules = new UPCEWriter().encode(upce);
                    symbol.Guards = new[] { 0, 3, 45, 51 };
                    break;
                case Symbology.Interleaved2of5:
                case Symbology.ITF14:
                    if (!IsDigits(code))
                        throw new ArgumentException("Interleaved 2 of 5 holds digits only.");
                    // ITF-14 is 13 digits (zeros put in front of fewer) and a check digit.
                    string digits = code;
                    if (Symbology == Symbology.ITF14 && code.Length < 14)
                        digits = OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(code.PadLeft(13, '0'));
                    else if (Symbology == Symbology.Interleaved2of5 && AddChecksum)
                        digits = OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(code);
                    if (Symbology == Symbology.ITF14 && digits.Length != 14)
                        throw new ArgumentException("ITF-14 holds 14 digits.");
                    if (Symbology == Symbology.ITF14 || DisplayChecksum)
                        symbol.Text = digits;
                    // Interleaving takes pairs of digits: an odd count gets a leading zero.
                    symbol.Modules = new ITFWriter().encode(digits.Length % 2 == 1 ? "0" + digits : digits);
                    symbol.TwoWidths = true;
                    break;
                case Symbology.Codabar:
                    if (!Enum.IsDefined(typeof(CodabarStartStopChar), CodabarStartChar) ||
                        !Enum.IsDefined(typeof(CodabarStartStopChar), CodabarStopChar))
                        throw new ArgumentException("Codabar starts and stops with A, B, C or D.");
                    string whole = CodabarStartChar + code + CodabarStopChar;
                    symbol.Modules = new CodaBarWriter().encode(whole);
                    symbol.TwoWidths = true;
                    if (DisplayStartStopChar)
                        symbol.Text = whole;
                    break;
                case Symbology.MSI:
                    string msi = AddChecksum && IsDigits(code) ? code + MsiCheckDigit(code) : code;
                    symbol.Modules = new MSIWriter().encode(msi);
                    symbol.TwoWidths = true;
                    if (DisplayChecksum)
                        symbol.Text = msi;
                    break;
                case Symbology.QRCode:
                    string qrData = QRCodeProcessTilde ? Untilde(code) : code;
                    bool alphaNumeric = qrData.All(c => QRAlphaNumeric.IndexOf(c) >= 0);
                    // In this stub, QRCodeEncoding only checks that the data fits Numeric or
                    // AlphaNumeric and throws if it does not. The mode written into the symbol is
                    // still the one ZXing picks for the data. In the library, the property sets
                    // the encoding mode.
                    if (QRCodeEncoding == QRCodeEncoding.Numeric && !IsDigits(qrData) ||
                        QRCodeEncoding == QRCodeEncoding.AlphaNumeric && !alphaNumeric)
                        throw new ArgumentException("The code does not fit QR Code encoding " + QRCodeEncoding);
                    // Characters up to 255 are taken as bytes (tilde escapes give bytes), written
                    // without an ECI so that readers guess the text encoding as for raw bytes.
                    var qrHints = new Dictionary<EncodeHintType, object>();
                    bool wide = qrData.Any(c => c > 255);
                    qrHints[EncodeHintType.CHARACTER_SET] = wide ? "UTF-8" : "ISO-8859-1";
                    qrHints[EncodeHintType.DISABLE_ECI] = !wide;
                    // The error correction level is always M in this stub, whatever the caller
                    // wants. This stub has no property to change it.
                    var qr = ZXing.QrCode.Internal.Encoder.encode(qrData,
                        ZXing.QrCode.Internal.ErrorCorrectionLevel.M, qrHints);
                    symbol.Matrix = new BitMatrix(qr.Matrix.Width, qr.Matrix.Height);
                    for (int y = 0; y < qr.Matrix.Height; y++)
                    {
                        for (int x = 0; x < qr.Matrix.Width; x++)
                            symbol.Matrix[x, y] = qr.Matrix[x, y] == 1;
                    }
                    symbol.ModuleWidth = symbol.ModuleHeight = QRCodeModuleSize;
                    break;
                case Symbology.DataMatrix:
                    string dmData = DataMatrixProcessTilde ? Untilde(code) : code;
                    var dmHints = new Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 0 } };
                    symbol.Matrix = new ZXing.Datamatrix.DataMatrixWriter().encode(dmData,
                        BarcodeFormat.DATA_MATRIX, 0, 0, dmHints);
                    symbol.ModuleWidth = symbol.ModuleHeight = DataMatrixModuleSize;
                    break;
                case Symbology.AztecCode:
                    string azData = AztecCodeProcessTilde ? Untilde(code) : code;
                    byte[] bytes = azData.Any(c => c > 255)
                        ? Encoding.UTF8.GetBytes(azData) : azData.Select(c => (byte)c).ToArray();
                    int percent = AztecCodeErrorCorrection > 0 && AztecCodeErrorCorrection < 100
                        ? AztecCodeErrorCorrection : ZXing.Aztec.Internal.Encoder.DEFAULT_EC_PERCENT;
                    symbol.Matrix = ZXing.Aztec.Internal.Encoder.encode(bytes, percent, AztecLayers()).Matrix;
                    symbol.ModuleWidth = symbol.ModuleHeight = AztecCodeModuleSize;
                    break;
                case Symbology.Pdf417:
                    symbol.Matrix = EncodePdf417(code, withRowsAndColumns);
                    symbol.ModuleWidth = BarWidth;
                    symbol.ModuleHeight = BarWidth * (float)(BarRatio > 0 ? BarRatio : 3);
                    break;
                case Symbology.MaxiCode:
                    symbol.Box = new SizeF(1.11f, 1.054f);   // MaxiCode has one fixed size
                    break;
                case Symbology.MicroQRCode:
                    symbol.Box = new SizeF(17 * QRCodeModuleSize, 17 * QRCodeModuleSize);
                    break;
                case Symbology.MicroPDF417:
                    float rowHeight = BarWidth * (float)Math.Max(BarRatio, 1);
                    symbol.Box = new SizeF((11 * code.Length + 35) * BarWidth, 12 * rowHeight);
                    break;
                default:
                    // Postnet, Planet, UspsFIM and the GS1 DataBar family.
                    symbol.Box = new SizeF((11 * code.Length + 35) * BarWidth, BarHeight);
                    symbol.Text = code.Replace(Fnc1.ToString(), "");
                    break;
            }
            return symbol;
        }

        /// <summary>
        /// PDF417 with one line per row and no margin. Columns, when set, are kept; Rows is the
        /// least number of rows. ZXing turns a symbol taller than wide on its side unless the
        /// requested height is greater than the width, so such a symbol is asked for again.
        /// </summary>
        private BitMatrix EncodePdf417(string code, bool withRowsAndColumns)
        {
            var hints = new Dictionary<EncodeHintType, object>
            {
                { EncodeHintType.MARGIN, 0 },
                { EncodeHintType.PDF417_ASPECT_RATIO, 1 },
                { EncodeHintType.ERROR_CORRECTION, Math.Max(0, Math.Min(8, (int)Pdf417ErrorCorrectionLevel)) }
            };
            if (code.Any(c => c > 255))
                hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
            if (withRowsAndColumns)
            {
                int minRows = Math.Max(3, Math.Min(90, Pdf417Rows));
                hints[EncodeHintType.PDF417_DIMENSIONS] = Pdf417Columns > 0
                    ? new ZXing.PDF417.Internal.Dimensions(Pdf417Columns, Pdf417Columns, minRows, 90)
                    : new ZXing.PDF417.Internal.Dimensions(1, 30, minRows, 90);
            }
            var writer = new ZXing.PDF417.PDF417Writer();
            BitMatrix matrix = writer.encode(code, BarcodeFormat.PDF_417, 0, 0, hints);
            if ((matrix.Width - 69) % 17 != 0)
                matrix = writer.encode(code, BarcodeFormat.PDF_417, 0, 1, hints);
            return matrix;
        }

        /// <summary>ZXing's layer count for AztecCodeFormat: negative for compact, 0 for any.</summary>
        private int AztecLayers()
        {
            int format = (int)AztecCodeFormat;
            if (format <= 0 || format > 36)
                return 0;
            if (format <= 7 && format % 2 == 1)
                return -(format + 1) / 2;
            return format <= 8 ? format / 2 : format - 4;
        }

        /// <summary>Adds the check digit when the code is one digit short of length.</summary>
        private static string WithCheckDigit(string code, int length)
        {
            return code.Length == length - 1 && IsDigits(code)
                ? OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(code) : code;
        }

        private static bool IsDigits(string text)
        {
            return text.Length > 0 && text.All(c => c >= '0' && c <= '9');
        }

        /// <summary>MSI modulo 10: every other digit from the right doubled, digits summed.</summary>
        private static char MsiCheckDigit(string digits)
        {
            int sum = 0;
            bool doubled = true;
            for (int i = digits.Length - 1; i >= 0; i--)
            {
                int d = digits[i] - '0';
                if (doubled)
                    d = d * 2 > 9 ? d * 2 - 9 : d * 2;
                sum += d;
                doubled = !doubled;
            }
            return (char)('0' + (10 - sum % 10) % 10);
        }

        /// <summary>Full ASCII Code 39: each character written with the basic set.</summary>
        private static string ToCode39Basic(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c > 127)
                    throw new ArgumentException("Code 39 holds ASCII only.");
                if (c == ' ' || c == '-' || c == '.' || (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z'))
                    sb.Append(c);
                else if (c == 0)
                    sb.Append("%U");
                else if (c <= 26)
                    sb.Append('$').Append((char)('A' + c - 1));
                else if (c <= 31)
                    sb.Append('%').Append((char)('A' + c - 27));
                else if (c <= ',' || c == '/' || c == ':')
                    sb.Append('/').Append((char)('A' + c - '!'));
                else if (c <= '?')
                    sb.Append('%').Append((char)('F' + c - ';'));
                else if (c == '@')
                    sb.Append("%V");
                else if (c <= '_')
                    sb.Append('%').Append((char)('K' + c - '['));
                else if (c == '`')
                    sb.Append("%W");
                else if (c <= 'z')
                    sb.Append('+').Append((char)(c - 32));
                else
                    sb.Append('%').Append((char)('P' + c - '{'));
            }
            return sb.ToString();
        }

        /// <summary>Tilde processing: "~hXX" is the byte XX (hex), "~~" is a tilde.</summary>
        private static string Untilde(string text)
        {
            return Regex.Replace(text, "~h([0-9A-Fa-f]{2})|~~", m => m.Value == "~~" ? "~"
                : ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }

        #endregion

        #region Layout and drawing

        /// <summary>Everything to draw, in inches from the top left corner.</summary>
        private sealed class Layout
        {
            public float Width;
            public float Height;
            public readonly List<RectangleF> Bars = new List<RectangleF>();
            public readonly List<(string Text, RectangleF Bounds, StringAlignment Align, bool InBox)> Texts =
                new List<(string, RectangleF, StringAlignment, bool)>();

            public void AddShifted(Layout part, float dx, float dy)
            {
                foreach (RectangleF r in part.Bars)
                    Bars.Add(new RectangleF(r.X + dx, r.Y + dy, r.Width, r.Height));
                foreach (var t in part.Texts)
                {
                    var bounds = new RectangleF(t.Bounds.X + dx, t.Bounds.Y + dy, t.Bounds.Width, t.Bounds.Height);
                    Texts.Add((t.Text, bounds, t.Align, t.InBox));
                }
            }
        }

        private Layout TryLayout()
        {
            try
            {
                return BuildLayout(Encode(true));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The bars of the symbol alone (or its framed box), from its top left corner.</summary>
        private Layout BuildSymbol(Symbol symbol)
        {
            var body = new Layout();
            if (symbol.Matrix != null)
            {
                // Each run of dark modules in a row becomes one rectangle.
                BitMatrix m = symbol.Matrix;
                for (int y = 0; y < m.Height; y++)
                {
                    for (int x = 0; x < m.Width; x++)
                    {
                        if (!m[x, y])
                            continue;
                        int start = x;
                        while (x + 1 < m.Width && m[x + 1, y])
                            x++;
                        body.Bars.Add(new RectangleF(start * symbol.ModuleWidth, y * symbol.ModuleHeight,
                            (x + 1 - start) * symbol.ModuleWidth, symbol.ModuleHeight));
                    }
                }
                body.Width = m.Width * symbol.ModuleWidth;
                body.Height = m.Height * symbol.ModuleHeight;
            }
            else if (symbol.Modules != null)
            {
                bool[] modules = symbol.Modules;
                bool guards = symbol.Guards != null && GuardBar && GuardBarHeight > BarHeight;
                float wide = symbol.TwoWidths && BarRatio > 1 ? (float)BarRatio * BarWidth : 0;
                for (int i = 0; i < modules.Length; )
                {
                    int run = 1;
                    while (i + run < modules.Length && modules[i + run] == modules[i])
                        run++;
                    float w = run > 1 && wide > 0 ? wide : run * BarWidth;
                    if (modules[i])
                    {
                        float h = guards && IsGuard(symbol.Guards, i) ? GuardBarHeight : BarHeight;
                        body.Bars.Add(new RectangleF(body.Width, 0, w, h));
                    }
                    body.Width += w;
                    i += run;
                }
                body.Height = guards ? GuardBarHeight : BarHeight;
                if (symbol.Guards != null && EanUpcSupplement != Supplement.None)
                {
                    // The add-on, which ZXing does not write, is a framed box after the symbol.
                    float top = Math.Max(0, EanUpcSupplementTopMargin);
                    var box = new RectangleF(body.Width + Math.Max(0, EanUpcSupplementSeparation), top,
                        (EanUpcSupplement == Supplement.Supplement2 ? 20 : 47) * BarWidth,
                        Math.Max(BarHeight - top, 4 * BarWidth));
                    AddFrame(body, box, EanUpcSupplementCode ?? "");
                    body.Width = box.Right;
                    body.Height = Math.Max(body.Height, box.Bottom);
                }
            }
            else
            {
                body.Width = Math.Max(symbol.Box.Width, 0.1f);
                body.Height = Math.Max(symbol.Box.Height, 0.1f);
                AddFrame(body, new RectangleF(0, 0, body.Width, body.Height), symbol.Text);
            }
            return body;
        }

        /// <summary>The symbol with its quiet zone, bearer bars, human-readable text and margins.</summary>
        private Layout BuildLayout(Symbol symbol)
        {
            Layout body = BuildSymbol(symbol);
            float quiet = Math.Max(0, QuietZoneWidth);
            float quietY = symbol.Matrix != null ? quiet : 0;   // all round a 2D symbol
            float bearer = symbol.Modules == null || BearerBarStyle == BearerBarStyle.None ? 0
                : BearerBarWidth > 0 ? (float)BearerBarWidth : 3 * BarWidth;
            float bearerX = BearerBarStyle == BearerBarStyle.Box ? bearer : 0;
            float width = body.Width + 2 * quiet + 2 * bearerX;
            float height = body.Height + 2 * quietY + 2 * bearer;

            // Human-readable text goes with encoded symbols only: a framed box holds its code.
            var layout = new Layout { Width = width };
            string text = null;
            string place = CodeAlignment.ToString();
            bool above = place.StartsWith("Above") || place.StartsWith("Top");
            float textHeight = 0;
            if (DisplayCode && Font != null && symbol.Box.IsEmpty)
            {
                text = string.IsNullOrEmpty(HumanReadableText) ? symbol.Text : HumanReadableText;
                textHeight = Font.GetHeight(96) / 96;
                layout.Width = Math.Max(width, measure.MeasureString(text, Font).Width / 96);
            }
            float left = (layout.Width - width) / 2;
            float top = Math.Max(0, TopMargin) + (above ? textHeight : 0);
            layout.Height = top + height + (above ? 0 : textHeight) + Math.Max(0, BottomMargin);
            layout.AddShifted(body, left + quiet + bearerX, top + quietY + bearer);
            if (bearer > 0)
            {
                layout.Bars.Add(new RectangleF(left, top, width, bearer));
                layout.Bars.Add(new RectangleF(left, top + height - bearer, width, bearer));
            }
            if (bearerX > 0)
            {
                layout.Bars.Add(new RectangleF(left, top, bearerX, height));
                layout.Bars.Add(new RectangleF(left + width - bearerX, top, bearerX, height));
            }
            if (text != null)
            {
                StringAlignment align = place.EndsWith("Left") ? StringAlignment.Near
                    : place.EndsWith("Right") ? StringAlignment.Far : StringAlignment.Center;
                var bounds = new RectangleF(0, above ? top - textHeight : top + height, layout.Width, textHeight);
                layout.Texts.Add((text, bounds, align, false));
            }
            return layout;
        }

        private static bool IsGuard(int[] guards, int module)
        {
            for (int i = 0; i < guards.Length; i += 2)
            {
                if (module >= guards[i] && module < guards[i + 1])
                    return true;
            }
            return false;
        }

        /// <summary>The stand-in drawing: a frame one bar wide, with the text inside.</summary>
        private void AddFrame(Layout body, RectangleF box, string text)
        {
            float t = Math.Max(BarWidth, 1f / 96);
            body.Bars.Add(new RectangleF(box.X, box.Y, box.Width, t));
            body.Bars.Add(new RectangleF(box.X, box.Bottom - t, box.Width, t));
            body.Bars.Add(new RectangleF(box.X, box.Y, t, box.Height));
            body.Bars.Add(new RectangleF(box.Right - t, box.Y, t, box.Height));
            body.Texts.Add((text, RectangleF.Inflate(box, -t, -t), StringAlignment.Center, true));
        }

        /// <summary>A 96-DPI surface to measure text on.</summary>
        private static Graphics MeasuringGraphics()
        {
            var bitmap = new Bitmap(1, 1);
            bitmap.SetResolution(96, 96);
            return Graphics.FromImage(bitmap);
        }

        /// <summary>Units of g per inch, from its page unit and scale.</summary>
        private static float UnitsPerInch(Graphics g, float dpi)
        {
            GraphicsUnit unit = g.PageUnit;
            float units = unit == GraphicsUnit.Inch ? 1
                : unit == GraphicsUnit.Point ? 72
                : unit == GraphicsUnit.Millimeter ? 25.4f
                : unit == GraphicsUnit.Document ? 300
                : dpi;
            return units / g.PageScale;
        }

        /// <summary>
        /// Draws the layout on a white ground. In pixel-like units the edges are rounded to whole
        /// units, so the bars stay sharp and in place.
        /// </summary>
        private void Render(Graphics g, Layout layout, float scaleX, float scaleY)
        {
            bool snap = scaleX >= 50 && scaleY >= 50;
            Func<RectangleF, RectangleF> toUnits = r =>
            {
                if (!snap)
                    return new RectangleF(r.X * scaleX, r.Y * scaleY, r.Width * scaleX, r.Height * scaleY);
                float left = (float)Math.Round(r.X * scaleX);
                float top = (float)Math.Round(r.Y * scaleY);
                float right = Math.Max(left + 1, (float)Math.Round(r.Right * scaleX));
                float bottom = Math.Max(top + 1, (float)Math.Round(r.Bottom * scaleY));
                return RectangleF.FromLTRB(left, top, right, bottom);
            };

            GraphicsState state = g.Save();
            g.SmoothingMode = SmoothingMode.None;
            g.FillRectangle(Brushes.White, toUnits(new RectangleF(0, 0, layout.Width, layout.Height)));
            using (var bars = new SolidBrush(BarColor))
            using (var fore = new SolidBrush(ForeColor))
            {
                foreach (RectangleF r in layout.Bars)
                    g.FillRectangle(bars, toUnits(r));
                foreach (var t in layout.Texts)
                {
                    using (var format = new StringFormat())
                    {
                        format.Alignment = t.Align;
                        format.LineAlignment = t.InBox ? StringAlignment.Center : StringAlignment.Near;
                        if (!t.InBox)
                            format.FormatFlags = StringFormatFlags.NoWrap;
                        g.DrawString(t.Text, Font ?? SystemFonts.DefaultFont, fore, toUnits(t.Bounds), format);
                    }
                }
            }
            g.Restore(state);
        }

        #endregion
    }
}
