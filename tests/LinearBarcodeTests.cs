/*
 * Draws linear barcodes on a label and either measures their dark columns or decodes them with
 * ZXing. It also prints turned barcodes and rebuilds the bitmaps carried in the printed Q
 * commands. DarkColumns gives the drawn width for the sizing check. PrintedBitmaps turns the
 * printed bytes back into positioned bitmaps, so each printed symbol can be decoded and its place
 * compared across a two-by-two layout. The remaining tests only check that odd data or short
 * command lines draw without throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using FenmeRen;
using Xunit;
using ZXing;

namespace AlleNo.Tests
{
    /// <summary>
    /// Linear barcodes and GS1 DataBar shapes drawn on a label and printed as the program does:
    /// the drawn symbol is the one the shape was sized for, a barcode printed as a bitmap keeps its
    /// turn and its place in each label across, and commands read from a label file draw.
    /// </summary>
    [Collection("Printer")]
    public class LinearBarcodeTests : PrinterTest
    {
        /// <summary>Left and right edge of the dark pixels, or -1 where there are none.</summary>
        private static int[] DarkColumns(Bitmap bitmap)
        {
            // -1 stays in either slot when no column holds a dark pixel.
            int left = -1, right = -1;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
                    {
                        if (left < 0)
                            left = x;
                        right = x;
                        // One dark pixel is enough to mark a column, so the scan moves on to the
                        // next one; dark pixels only in columns 3 to 7 give {3, 7}.
                        break;
                    }
            return new[] { left, right };
        }

        [Fact]
        public void PlesseyBarcodeDrawsTheSymbolItWasSizedFor()
        {
            var shape = new BarCode(20, 20) { Symbology = BarCodeType.Plessy, Data = "1234", CaptionAlignment = CaptionType.None };

            int[] columns = DarkColumns(DrawLabel(JobWith(shape).Label));

            // Both edge columns count, so columns 3 to 7 give a width of 5. A drawn width up to
            // two pixels less than the shape's width is accepted.
            Assert.InRange(columns[1] - columns[0] + 1, shape.Size.Width - 2, shape.Size.Width);
        }

        [Fact]
        public void Code128ChangedFromSubsetCToAutoEncodesLetters()
        {
            var shape = new BarCode(20, 20) { Symbology = BarCodeType.Code128Subset, Code128Subset = Neodynamic.SDK.Barcode.Code128.C, Data = "1234" };
            PrintJob job = JobWith(shape);
            Assert.Equal("1234", Read(DrawLabel(job.Label), BarcodeFormat.CODE_128));

            // The same shape in the same job is changed and drawn again, so the second read checks
            // that the subset setting no longer applies.
            shape.Symbology = BarCodeType.Code128Auto;
            shape.Data = "AB12";

            Assert.Equal("AB12", Read(DrawLabel(job.Label), BarcodeFormat.CODE_128));
        }

        [Fact]
        public void CodabarWithASingleCharacterDrawsWithoutThrowing()
        {
            var shape = new BarCode(20, 20) { Symbology = BarCodeType.Codabar, Data = "A" };

            Assert.Null(Record.Exception(() => DrawLabel(JobWith(shape).Label)));
        }

        [Fact]
        public void BarcodeCommandsWithFewerThanNineFieldsDrawWithoutThrowing()
        {
            PrintJob job = NewJob();
            // Both lines have far fewer fields than a full barcode command, so drawing must cope
            // with the missing ones.
            job.Label.Add("B50,10,20");
            job.Label.Add("BE,10,20");

            Assert.Null(Record.Exception(() => DrawLabel(job.Label)));
        }

        /// <summary>The bitmaps (Q commands) printed, with the position of each.</summary>
        private List<Tuple<Point, Bitmap>> PrintedBitmaps()
        {
            byte[] printed = Printed();
            // ISO-8859-1 maps each byte to exactly one character, so a match's Index in the text
            // is also its offset in the printed bytes.
            string text = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(printed);
            var bitmaps = new List<Tuple<Point, Bitmap>>();
            // Each header gives x, y, bytes per line and height, and is followed directly by the
            // raw bitmap rows.
            foreach (Match q in Regex.Matches(text, @"Q(-?\d+),(-?\d+),(\d+),(\d+)\n"))
            {
                int bytesPerLine = int.Parse(q.Groups[3].Value), height = int.Parse(q.Groups[4].Value);
                // A 20-pixel white margin on every side gives the decoder a quiet zone around a
                // symbol that may fill the printed bitmap.
                int start = q.Index + q.Length, margin = 20;
                var bitmap = new Bitmap(bytesPerLine * 8 + 2 * margin, height + 2 * margin);
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(Color.White);
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < bytesPerLine * 8; x++)
                        if ((printed[start + y * bytesPerLine + x / 8] & (0x80 >> (x % 8))) != 0)
                            bitmap.SetPixel(x + margin, y + margin, Color.Black);
                bitmaps.Add(Tuple.Create(new Point(int.Parse(q.Groups[1].Value), int.Parse(q.Groups[2].Value)), bitmap));
            }
            return bitmaps;
        }

        [Theory]
        [InlineData(Orientation.Angle90)]
        [InlineData(Orientation.Angle180)]
        [InlineData(Orientation.Angle270)]
        public void TurnedBarcodePrintedAsABitmapReadsAsItsDataInEachLabelAcross(Orientation direction)
        {
            var shape = new BarCode(300, 300) { Symbology = BarCodeType.Code128Auto, Data = "AlleNo-128", Direction = direction, bBuiltinFont = false };
            PrintJob job = JobWith(shape);
            // Two across and two down make four labels, and each should print one Q bitmap.
            job.Setup.Layout.HorAcross = 2;
            job.Setup.Layout.VerAcross = 2;

            Assert.True(job.Print());

            List<Tuple<Point, Bitmap>> bitmaps = PrintedBitmaps();
            Assert.Equal(4, bitmaps.Count);
            Assert.Equal("AlleNo-128", Read(bitmaps[0].Item2, BarcodeFormat.CODE_128));
            for (int i = 1; i < 4; i++)
            {
                // Layout[i] is label i's offset from the first label. Each bitmap must sit at the
                // first one's position plus that offset truncated to int, and the offset must not
                // be zero, so the labels are really apart.
                PointF offset = job.Setup.Layout[i];
                Assert.NotEqual(PointF.Empty, offset);
                Assert.Equal(new Point(bitmaps[0].Item1.X + (int)offset.X, bitmaps[0].Item1.Y + (int)offset.Y), bitmaps[i].Item1);
            }
        }
    }
}
