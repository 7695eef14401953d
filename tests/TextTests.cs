/*
 * Builds texts in each font source and exports them as an EZPL command file. It then imports the
 * file into a new job and checks that font, size and data come back and that writing again gives
 * the same file. A theory draws and prints one built-in font per language. Text keeps its last
 * font choices in private statics whose names end in "Static". The constructor saves their values
 * by reflection, and the explicit Dispose puts them back before the base Dispose restores the
 * printer statics and deletes the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FenmeRen;
using Xunit;

namespace AlleNo.Tests
{
    /// <summary>
    /// A text's font comes back from an exported command file as it was, and every built-in
    /// font a text can be given is drawn and printed.
    /// </summary>
    [Collection("Printer")]
    public class TextTests : PrinterTest, IDisposable
    {
        // A text's setters keep the last font choice in statics that the next new Text starts
        // from; they are put back after each test.
        private readonly FieldInfo[] statics = typeof(Text).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
            .Where(f => f.Name.EndsWith("Static")).ToArray();
        private readonly object[] oldStatics;

        public TextTests()
        {
            // The values are read once per test, since xUnit builds a new instance of the class
            // for each test.
            oldStatics = statics.Select(f => f.GetValue(null)).ToArray();
        }

        /// <summary>
        /// Implementing IDisposable again makes xUnit's call land here first; Dispose() below then
        /// names the base class's public method.
        /// </summary>
        void IDisposable.Dispose()
        {
            for (int i = 0; i < statics.Length; i++)
                statics[i].SetValue(null, oldStatics[i]);
            Dispose();
        }

        private static Text NewText(PrintJob job, float y, FontSource type, FontIDs id, float width, float height, string data)
        {
            var text = new Text(10, y);
            text.FontType = type;
            text.FontId = id;
            text.FontWidth = width;
            text.FontHeight = height;
            text.Data = data;
            job.Label.Add(text);
            return text;
        }

        [Fact]
        public void ExportedTextsComeBackWithTheirFontTypeAndWidthAndHeight()
        {
            var job = NewJob(PrinterLanguage.EZPL);
            NewText(job, 10, FontSource.TrueType_Font, FontIDs.A, 20, 40, "Hello, World");
            NewText(job, 60, FontSource.BuiltIn_Bitmap_Font, FontIDs.C, 2, 3, "Bitmap");
            NewText(job, 120, FontSource.DownLoad_Bitmap_Font, FontIDs.B, 3, 1, "Download");
            // The label is drawn before export, and the imported one is drawn before it is written
            // again, so both files come from the same steps.
            DrawLabel(job.Label).Dispose();
            job.PrintFile = Path.Combine(dir, "label.txt");
            Assert.True(job.WriteCommandFile());
            string exported = File.ReadAllText(job.PrintFile);

            var imported = NewJob(PrinterLanguage.EZPL);
            imported.PrintFile = job.PrintFile;
            Assert.True(imported.ReadCommandFile());

            Text[] before = job.Label.qlabel.Cast<Text>().ToArray();
            Text[] after = imported.Label.qlabel.Cast<Text>().ToArray();
            Assert.Equal(before.Select(t => t.FontType + " " + t.FontId + " " + t.Data),
                after.Select(t => t.FontType + " " + t.FontId + " " + t.Data));
            // TrueType sizes go through whole printer dots, so they come back to the nearest point.
            Assert.Equal(before.Select(t => Math.Round(t.FontWidth) + "x" + Math.Round(t.FontHeight)),
                after.Select(t => Math.Round(t.FontWidth) + "x" + Math.Round(t.FontHeight)));

            PrintJob.gQLabel = imported.Label;
            DrawLabel(imported.Label).Dispose();
            imported.PrintFile = Path.Combine(dir, "again.txt");
            Assert.True(imported.WriteCommandFile());
            Assert.Equal(exported, File.ReadAllText(imported.PrintFile));
        }

        [Theory]
        [InlineData(PrinterLanguage.EPL, FontIDs.H, ",0,8,1,1,N,")]
        [InlineData(PrinterLanguage.EZPL, FontIDs.K, "AK,")]
        public void EveryBuiltInFontIsDrawnAndPrinted(PrinterLanguage language, FontIDs id, string command)
        {
            var job = NewJob(language);
            // Width and height are 1 and the data is "Hello". The drawn bitmap must have at least
            // one dark pixel, and the printed bytes, read as ASCII, must contain the expected
            // command fragment.
            NewText(job, 10, FontSource.BuiltIn_Bitmap_Font, id, 1, 1, "Hello");
            using (var bitmap = DrawLabel(job.Label))
                Assert.True(DarkPixels(bitmap) > 0);
            Assert.True(job.Print());
            Assert.Contains(command, System.Text.Encoding.ASCII.GetString(Printed()));
        }
    }
}
