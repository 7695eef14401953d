using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using FenmeRen;
using Xunit;

namespace AlleNo.Tests
{
    [Collection("Printer")]
    public class ShapeTests : PrinterTest
    {
        [Fact]
        public void TheDefaultTrueTypeFontIsEmbedded()
        {
            // Text looks it up by "<assembly name>.Godex_5.ttf"; without it the first Text shows a
            // modal "Default font open error.".
            System.Reflection.Assembly sdk = typeof(Text).Assembly;
            using (Stream font = sdk.GetManifestResourceStream(sdk.GetName().Name + ".Godex_5.ttf"))
            using (var fonts = new PrivateFontCollection())
            {
                var data = new byte[font.Length];
                font.Read(data, 0, data.Length);
                // AddMemoryFont takes a pointer, so the bytes are copied to unmanaged memory,
                // added and then freed; Single checks that the data holds one font family.
                IntPtr memory = Marshal.AllocCoTaskMem(data.Length);
                Marshal.Copy(data, 0, memory, data.Length);
                fonts.AddMemoryFont(memory, data.Length);
                Marshal.FreeCoTaskMem(memory);
                Assert.Single(fonts.Families);
            }
        }

        [Fact]
        public void EllipseAndRoundRectAreSavedLoadedDrawnAndPrintedAsBitmaps()
        {
            PrintJob job = NewJob();
            job.Label.Add(new Ellipse(20, 20, 80, 40));
            job.Label.Add(new RoundRect(120, 20, 80, 40));
            string file = Path.Combine(dir, "shapes.xml");
            Assert.True(QLabelTools.XMLSave(job, file));

            PrintJob loaded = QLabelTools.XMLLoad(file);
            PrintJob.gQLabel = loaded.Label;
            Assert.Equal(new[] { "RoundRect", "Ellipse" }, loaded.Label.qlabel.Select(s => s.GetType().Name));
            var round = (RoundRect)loaded.Label[0];
            Assert.Equal(new RectangleF(120, 20, 80, 40), new RectangleF(round.X, round.Y, round.Width, round.Height));
            // More than 100 dark pixels on the 600 by 400 white bitmap shows both loaded shapes
            // were drawn.
            Assert.True(DarkPixels(DrawLabel(loaded.Label)) > 100);

            Assert.True(loaded.Print());
            string printed = System.Text.Encoding.ASCII.GetString(Printed());
            // Each match is a "Q" command of four numbers ending a line. After trimming, the
            // ellipse's and then the round rect's command must be the only ones, each starting
            // with its shape's X and Y.
            var bitmaps = Regex.Matches(printed, @"Q(\d+),(\d+),(\d+),(\d+)\n").Cast<Match>().Select(m => m.Value.Trim()).ToList();
            Assert.Equal(new[] { "Q20,20,10,40", "Q120,20,10,40" }, bitmaps);
        }
    }
}
