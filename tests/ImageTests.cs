using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FenmeRen;
using Xunit;

namespace AlleNo.Tests
{
    /// <summary>
    /// Pictures: the label's image item as the program inserts, draws and prints it, and the
    /// program's own picture helpers (ImageProcess, StringDraw).
    /// </summary>
    [Collection("Printer")]
    public class ImageTests : PrinterTest
    {
        /// <summary>A width x height picture, black on its left half, saved as a BMP file.</summary>
        private string Picture(int width, int height)
        {
            string picture = Path.Combine(dir, "picture.bmp");
            using (var bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 0, 0, width / 2, height);
                }
                bitmap.Save(picture, ImageFormat.Bmp);
            }
            return picture;
        }

        /// <summary>An image item made as the main window's Insert, Image makes it.</summary>
        private static FenmeRen.Image Insert(PrintJob job, string file)
        {
            var image = new FenmeRen.Image(10, 10);
            image.FileName = file;
            image.BoundRect = new RectangleF(image.X, image.Y, image.Size.Width, image.Size.Height);
            job.Label.Add(image);
            return image;
        }

        [Fact]
        public void TurningAPictureAQuarterTurnSwapsTheSidesOfItsBox()
        {
            PrintJob job = NewJob();
            FenmeRen.Image image = Insert(job, Picture(40, 20));
            DrawLabel(job.Label).Dispose();

            image.RotationFlip = RotateFlipType.Rotate90FlipNone;
            using (Bitmap drawn = DrawLabel(job.Label))
            {
                Assert.Equal(new SizeF(20, 40), image.BoundRect.Size);
                // Turned clockwise, the black left half is now the top half.
                Assert.True(drawn.GetPixel(20, 15).GetBrightness() < 0.5f);
                Assert.True(drawn.GetPixel(20, 45).GetBrightness() > 0.5f);
            }
        }

        [Fact]
        public void APcxPictureWhoseLinesAreNotWholeWordsKeepsItsRows()
        {
            // 8 bits, one plane, 5 pixels wide in 6 bytes a line; rows of colour 0, 1, 0, each line
            // one run, then the 256-colour palette: 0 black, 1 white.
            var pcx = new MemoryStream();
            var header = new byte[128];
            header[0] = 10; header[1] = 5; header[2] = 1; header[3] = 8;
            header[8] = 4; header[10] = 2;  // xMax 4, yMax 2
            header[65] = 1; header[66] = 6; header[68] = 1;
            pcx.Write(header, 0, header.Length);
            pcx.Write(new byte[] { 0xC6, 0, 0xC6, 1, 0xC6, 0, 12 }, 0, 7);
            var palette = new byte[768];
            palette[3] = palette[4] = palette[5] = 255;
            pcx.Write(palette, 0, palette.Length);
            string file = Path.Combine(dir, "rows.pcx");
            File.WriteAllBytes(file, pcx.ToArray());

            PrintJob job = NewJob();
            FenmeRen.Image image = Insert(job, file);
            image.BoundRect = new RectangleF(0, 0, 50, 30);
            using (Bitmap drawn = DrawLabel(job.Label))
            {
                Assert.True(drawn.GetPixel(25, 5).GetBrightness() < 0.5f);
                Assert.True(drawn.GetPixel(25, 15).GetBrightness() > 0.5f);
                Assert.True(drawn.GetPixel(25, 25).GetBrightness() < 0.5f);
            }
        }

        [Fact]
        public void AnImageItemWithNoPictureYetPrints()
        {
            // The parameterless constructor is the one an XML label is loaded with.
            PrintJob job = NewJob();
            job.Label.Add(new FenmeRen.Image());
            Assert.True(job.Print());
        }

        [Fact]
        public void GreyPixelBytesTurnBackIntoTheSameGreys()
        {
            string file = Path.Combine(dir, "grey.bmp");
            byte[] greys = { 0, 64, 128, 255 };
            using (var grey = new Bitmap(greys.Length, 1, PixelFormat.Format8bppIndexed))
            {
                ColorPalette palette = grey.Palette;
                for (int i = 0; i < 256; i++)
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                grey.Palette = palette;
                BitmapData data = grey.LockBits(new Rectangle(0, 0, greys.Length, 1), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                System.Runtime.InteropServices.Marshal.Copy(greys, 0, data.Scan0, greys.Length);
                grey.UnlockBits(data);
                grey.Save(file, ImageFormat.Bmp);
            }

            var process = new ImageProcess(file);
            using (Bitmap back = process.ArrayToImage())
                for (int x = 0; x < greys.Length; x++)
                    Assert.Equal(Color.FromArgb(greys[x], greys[x], greys[x]).ToArgb(), back.GetPixel(x, 0).ToArgb());
            process.Dispose();
        }

        [Fact]
        public void DitheringAPictureWithPaddedRowsKeepsEachPixelInPlace()
        {
            // 5 pixels of 3 bytes leave one byte of padding at the end of each row.
            using (var picture = new Bitmap(5, 4, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 5; x++)
                        picture.SetPixel(x, y, x == 0 ? Color.Black : Color.White);
                StringDraw.DitherImage(picture, 1);
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 5; x++)
                        Assert.Equal((x == 0 ? Color.Black : Color.White).ToArgb(), picture.GetPixel(x, y).ToArgb());
            }
        }
    }
}
