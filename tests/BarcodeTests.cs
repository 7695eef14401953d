/*
 * Draws barcode shapes on a label through the shared test base and reads the drawn bitmap back
 * with ZXing, so the tests check the decoded text rather than pixels. Each test builds its own
 * job, either from a shape object or from a raw command line added to the label. The last two
 * tests check other outputs instead of a bitmap: the written command file for a rectangular
 * DataMatrix, and the printed EPL line for a PDF417.
 */
using System;
using System.Drawing;
using System.IO;
using FenmeRen;
using Xunit;
using ZXing;

namespace AlleNo.Tests
{
    /// <summary>
    /// Barcode shapes drawn on a label the way the designer draws it: the symbol that lands on the
    /// bitmap reads back as the shape's data, and data that the symbology refuses draws nothing.
    /// </summary>
    [Collection("Printer")]
    public class BarcodeTests : PrinterTest
    {
        /// <summary>
        /// Lets a shape test skip building a job: the shape goes in through JobWith, and the drawn
        /// label comes back as a bitmap.
        /// </summary>
        private static Bitmap DrawLabel(GraphicShape shape)
        {
            return DrawLabel(JobWith(shape).Label);
        }

        /// <summary>
        /// Runs once flat and once turned a quarter, so the reader must find the same text in
        /// either direction.
        /// </summary>
        [Theory]
        [InlineData(Orientation.Angle0)]
        [InlineData(Orientation.Angle90)]
        public void Code128ShapeDrawsASymbolThatReadsAsItsData(Orientation direction)
        {
            var shape = new BarCode(300, 40) { Symbology = BarCodeType.Code128Auto, Data = "AlleNo-128", Direction = direction };

            Bitmap bitmap = DrawLabel(shape);

            Assert.Equal("AlleNo-128", Read(bitmap, BarcodeFormat.CODE_128));
        }

        [Fact]
        public void Ean13ShapeDrawsValidDigitsAndLeavesLettersUndrawn()
        {
            // Twelve digits without a check digit; the reader returns thirteen because the symbol
            // carries the check digit. Weights 1,3,1,3… give 4+0+0+18+3+24+1+9+3+9+9+9 = 89, and
            // (10 − 9) = 1.
            var valid = new BarCode(20, 20) { Symbology = BarCodeType.EAN13, Data = "400638133393" };
            // Letters are refused by the symbology, so the shape reports itself invalid and the
            // label must draw no dark pixel at all.
            var letters = new BarCode(20, 20) { Symbology = BarCodeType.EAN13, Data = "12345ABCDEFG" };

            Assert.Equal("4006381333931", Read(DrawLabel(valid), BarcodeFormat.EAN_13));
            Assert.False(letters.IsCodeValid());
            Assert.Equal(0, DarkPixels(DrawLabel(letters)));
        }

        [Fact]
        public void QRCodeShapeDrawsASymbolThatReadsAsItsText()
        {
            // The text mixes ASCII and Chinese characters, so reading it back also checks that the
            // non-ASCII part survives encoding.
            var shape = new QRCode(20, 20) { Data = "AlleNo 标签", Multiple = 4 };

            Bitmap bitmap = DrawLabel(shape);

            Assert.Equal("AlleNo 标签", Read(bitmap, BarcodeFormat.QR_CODE));
        }

        /// <summary>
        /// Each case adds one short 2D-code command line with the data passed separately; the test
        /// passes as long as drawing throws nothing.
        /// </summary>
        [Theory]
        [InlineData("Z10,10,0,4,N,0,N")]
        [InlineData("P10,10,2,4,3,3,1")]
        [InlineData("W10,10,0,1,M,8,4,6")]
        [InlineData("XRB10,10,4,0")]
        [InlineData("PM10,10,2,4,3")]
        public void A2DCodeReadFromAShortCommandLineCanBeDrawn(string command)
        {
            PrintJob job = NewJob();
            job.Label.Add(command, "AlleNo");

            DrawLabel(job.Label);
        }

        [Fact]
        public void ARectangularDataMatrixStaysRectangularWhenItsCommandFileIsReadBack()
        {
            PrintJob job = NewJob();
            job.Label.Add(new DataMatrix(10, 10) { IsRect = true, Data = "AlleNo" });
            job.PrintFile = Path.Combine(dir, "label.txt");
            Assert.True(job.WriteCommandFile());

            PrintJob imported = NewJob();
            imported.PrintFile = job.PrintFile;
            Assert.True(imported.ReadCommandFile());

            // Exactly one shape must come back, and it must be a DataMatrix.
            var read = Assert.IsType<DataMatrix>(Assert.Single(imported.Label.qlabel));
            Assert.True(read.IsRect);
            Assert.Equal("AlleNo", read.Data);
        }

        [Fact]
        public void AnEplPdf417DrawnAtAnotherResolutionGivesWholeDotSizes()
        {
            PrintJob job = NewJob(PrinterLanguage.EPL);
            job.Label.Add(new Pdf417(10, 10) { Data = "AlleNo" });
            using (var bitmap = new Bitmap(600, 400))
            {
                // The label is drawn once at 150 dpi before printing, and the printed b line must
                // still hold whole module sizes (x2, y12) rather than fractions.
                bitmap.SetResolution(150, 150);
                using (Graphics g = Graphics.FromImage(bitmap))
                    job.Label.Draw(g);
            }

            Assert.True(job.Print());

            string[] lines = System.Text.Encoding.ASCII.GetString(Printed()).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Assert.Matches(@"^b10,10,P,\d+,\d+,f0,x2,y12,s1,t0,o0,""AlleNo""$", Assert.Single(lines, l => l.StartsWith("b")));
        }
    }
}
