using System;
using System.Drawing;
using System.IO;
using FenmeRen;
using ZXing;

namespace AlleNo.Tests
{
    /// <summary>
    /// For test classes that print or draw a label: a temp folder, with the printer stand-in's
    /// output file (FENMEREN_PRINTER_OUT) in it, and a job set up as the program sets one up; the
    /// printer statics are put back afterwards.
    /// </summary>
    public abstract class PrinterTest : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "AlleNo.Tests." + Guid.NewGuid().ToString("N"));
        protected readonly string output;
        private readonly string oldOutput = Environment.GetEnvironmentVariable("FENMEREN_PRINTER_OUT");
        private readonly PrinterLanguage oldLanguage = PrintJob.printerLanguage;
        private readonly QLabel oldLabel = PrintJob.gQLabel;
        private readonly float oldDpi = PrintJob.Dpi;

        protected PrinterTest()
        {
            Directory.CreateDirectory(dir);
            output = Path.Combine(dir, "printer.out");
            Environment.SetEnvironmentVariable("FENMEREN_PRINTER_OUT", output);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FENMEREN_PRINTER_OUT", oldOutput);
            PrintJob.printerLanguage = oldLanguage;
            PrintJob.gQLabel = oldLabel;
            PrintJob.Dpi = oldDpi;
            Directory.Delete(dir, true);
        }

        protected static PrintJob NewJob()
        {
            var job = new PrintJob();
            PrintJob.gQLabel = job.Label;
            PrintJob.Dpi = job.Setup.Dpi;
            return job;
        }

        /// <summary>A job set up as the program does, printing in the given language.</summary>
        protected static PrintJob NewJob(PrinterLanguage language)
        {
            PrintJob job = NewJob();
            job.PrinterLanguage = language;
            return job;
        }

        /// <summary>A job whose label holds the one shape, unselected, as the designer draws it.</summary>
        protected static PrintJob JobWith(GraphicShape shape)
        {
            PrintJob job = NewJob();
            job.Label.Add(shape);
            job.Label.UnselectAll();
            return job;
        }

        /// <summary>The text of the symbol of this format on the bitmap, or null.</summary>
        protected static string Read(Bitmap bitmap, BarcodeFormat format)
        {
            var reader = new BarcodeReader { AutoRotate = true };
            reader.Options.TryHarder = true;
            reader.Options.PossibleFormats = new[] { format };
            Result result = reader.Decode(bitmap);
            return result == null ? null : result.Text;
        }

        protected byte[] Printed()
        {
            return File.Exists(output) ? File.ReadAllBytes(output) : new byte[0];
        }

        protected static int DarkPixels(Bitmap bitmap)
        {
            int dark = 0;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
                        dark++;
            return dark;
        }

        protected static Bitmap DrawLabel(QLabel label)
        {
            var bitmap = new Bitmap(600, 400);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                label.Draw(g);
            }
            return bitmap;
        }
    }
}
