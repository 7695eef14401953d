/*
 * Drives MainForm through its menu items, mouse handlers, key handler and property grid, then
 * checks the job's shapes, the painted canvas and the files written. Each test gets its own shown
 * form and temporary folder from the constructor and releases both in Dispose. Messages the form
 * would show are collected through Say, so a test can assert that none were raised. InkOnCanvas
 * paints the label through PaintLabel into an offscreen bitmap and counts non-white pixels, which
 * is how the tests see that a shape actually draws. The printer test points FENMEREN_PRINTER_OUT
 * at a file in the folder and reads back what arrived there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FenmeRen;
using Xunit;

namespace AlleNo.Tests
{
    /// <summary>
    /// Drives the main window the way its menus and mouse do, on forms made on the test thread
    /// (run under Xvfb). The printer is the stand-in, writing to a file in a temp folder.
    /// </summary>
    [Collection("Printer")]
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's folder apart from any other run's.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "AlleNo.Tests." + Guid.NewGuid().ToString("N"));
        private readonly MainForm form = new MainForm();
        private readonly List<string> messages = new List<string>();

        public MainFormTests()
        {
            Directory.CreateDirectory(dir);
            // Routing Say into the list lets a test end with Assert.Empty(messages) to show that
            // nothing was reported.
            form.Say = messages.Add;
            form.Show();
            // Lets the form handle the messages queued by Show before a test starts clicking.
            Application.DoEvents();
        }

        public void Dispose()
        {
            // The form goes first; the folder is then deleted recursively, together with every
            // file the test wrote.
            form.Dispose();
            Directory.Delete(dir, true);
        }

        private int InkOnCanvas()
        {
            // A new Bitmap starts transparent, not white, so an empty label only scores 0 if
            // PaintLabel fills the background itself, as the first test requires.
            using (var bitmap = new Bitmap(form.canvas.Width, form.canvas.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    form.PaintLabel(g);
                int ink = 0;
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                        if (bitmap.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                            ink++;
                return ink;
            }
        }

        [Fact]
        public void OpensWithACanvasTheSizeOfTheLabel()
        {
            // The window's job label and the static gQLabel must be the same object, not copies.
            Assert.Same(form.job.Label, PrintJob.gQLabel);
            Assert.Equal(new Size(form.job.Setup._WidthInPixel, form.job.Setup._HeightInPixel), form.canvas.Size);
            Assert.Equal(0, InkOnCanvas());
        }

        [Theory]
        [InlineData("Text")]
        [InlineData("Windows-font text")]
        [InlineData("Barcode")]
        [InlineData("GS1 DataBar")]
        [InlineData("QR Code")]
        [InlineData("Data Matrix")]
        [InlineData("PDF417")]
        [InlineData("MicroPDF417")]
        [InlineData("Aztec")]
        [InlineData("MaxiCode")]
        [InlineData("Line")]
        [InlineData("Oblique line")]
        [InlineData("Rectangle")]
        [InlineData("Ellipse")]
        [InlineData("Rounded rectangle")]
        public void InsertMenuAddsAShapeThatPaints(string item)
        {
            // Each menu item must add exactly one shape, leave it selected, and paint something.
            form.MenuItem("Insert", item).PerformClick();

            Assert.Equal(1, form.job.Label.Count);
            Assert.True(form.job.Label[0].Selected);
            Assert.True(InkOnCanvas() > 0);
        }

        [Fact]
        public void DraggingAShapeMovesItAndUndoPutsItBack()
        {
            form.MenuItem("Insert", "Ellipse").PerformClick();
            GraphicShape shape = form.job.Label[0];
            form.MenuItem("Edit", "Select all").PerformClick();
            // A click at 300,300 lands away from the ellipse and clears the selection left by
            // Select all.
            form.CanvasMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 300, 300, 0));
            Assert.False(shape.Selected);

            // The ellipse starts at 10,10; pressing at 60,40 and releasing at 90,50 moves it by
            // 30,10 to 40,20. The intermediate move to 80,45 does not change the result.
            form.CanvasMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 60, 40, 0));
            form.CanvasMouseMove(null, new MouseEventArgs(MouseButtons.Left, 0, 80, 45, 0));
            form.CanvasMouseUp(null, new MouseEventArgs(MouseButtons.Left, 0, 90, 50, 0));
            Assert.True(shape.Selected);
            Assert.Equal(new PointF(40, 20), new PointF(shape.X, shape.Y));

            // One Right key press moves the selected shape by one pixel, from 40 to 41.
            form.HandleKey(Keys.Right);
            Assert.Equal(41, shape.X);
            form.MenuItem("Edit", "Undo").PerformClick();
            Assert.Equal(11, shape.X);
        }

        /// <summary>
        /// What the grid does when a row of the selected shape is edited, reported the way Mono's
        /// grid reports it (the new value as the old one).
        /// </summary>
        private void EditInGrid(string label, object value)
        {
            // Climbs from the selected row to the grid's root, then searches every category for
            // the row with the given label. The last match wins, and row stays null if none
            // matches.
            GridItem root = form.grid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            GridItem row = null;
            foreach (GridItem category in root.GridItems)
                foreach (GridItem item in category.GridItems)
                    if (item.Label == label)
                        row = item;
            form.grid.SelectedGridItem = row;
            // The value is stored on the first shape before the event fires, so the handler sees a
            // shape that has already changed.
            row.PropertyDescriptor.SetValue(form.job.Label[0], value);
            form.GridValueChanged(form.grid, new PropertyValueChangedEventArgs(row, value));
        }

        [Fact]
        public void AGridEditIsUndoneByTheEditMenu()
        {
            form.MenuItem("Insert", "Barcode").PerformClick();
            var barcode = (BarCode)form.job.Label[0];
            EditInGrid("Data", "NEW1");
            form.MenuItem("Edit", "Undo").PerformClick();

            // 1234 is the data a barcode inserted from the menu carries, so the undo must restore
            // it.
            Assert.Equal("1234", barcode.Data);
        }

        [Fact]
        public void APositionTypedInTheGridIsWhereTheTextDrawsAndPrints()
        {
            form.MenuItem("Insert", "Text").PerformClick();
            var text = (Text)form.job.Label[0];
            // Called for its painting only: the text's BoundRect is read after a paint, so the box
            // compared is the one the canvas drew.
            InkOnCanvas();
            RectangleF inserted = text.BoundRect;
            EditInGrid("X", 24f);
            EditInGrid("Y", 20f);
            InkOnCanvas();
            Assert.Equal(new PointF(24, 20), text.BoundRect.Location);
            form.job.CommunicationType = CommunicationType.PrintToFile;
            form.job.PrintFile = Path.Combine(dir, "label.prn");
            form.Print();
            // The printed text command must start at the typed position, 24,20.
            Assert.Contains("\nAD,24,20,", File.ReadAllText(form.job.PrintFile));

            // Two undos, one for each grid edit (X, then Y), must return the box to where it was
            // inserted.
            form.MenuItem("Edit", "Undo").PerformClick();
            form.MenuItem("Edit", "Undo").PerformClick();
            InkOnCanvas();
            Assert.Equal(inserted, text.BoundRect);
        }

        [Fact]
        public void AResizeIsUndoneAndRedoneToTheExactBox()
        {
            // An ellipse's corner dragged past the opposite one, and an oblique line's end.
            foreach (var drag in new[] { Tuple.Create("Ellipse", 5, new Point(5, 5), "5,5,5,5"),
                                         Tuple.Create("Oblique line", 2, new Point(130, 90), "10,10,121,81") })
            {
                form.MenuItem("Insert", drag.Item1).PerformClick();
                GraphicShape shape = form.job.Label[0];
                PropertyDescriptorCollection p = TypeDescriptor.GetProperties(shape);
                // Reads the box through TypeDescriptor, the same way the grid sees the properties.
                Func<string> box = () => string.Join(",", new[] { "X", "Y", "Width", "Height" }.Select(n => p[n].GetValue(shape)));
                string before = box();
                PointF handle = shape.GetHandle(drag.Item2);
                form.CanvasMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, (int)handle.X, (int)handle.Y, 0));
                // There is no mouse move between press and release, so the release point alone
                // decides the new box.
                form.CanvasMouseUp(null, new MouseEventArgs(MouseButtons.Left, 0, drag.Item3.X, drag.Item3.Y, 0));
                Assert.Equal(drag.Item4, box());
                form.MenuItem("Edit", "Undo").PerformClick();
                Assert.Equal(before, box());
                form.MenuItem("Edit", "Redo").PerformClick();
                Assert.Equal(drag.Item4, box());
            }
        }

        [Fact]
        public void FileMenusSaveOpenExportAndImport()
        {
            form.MenuItem("Insert", "Text").PerformClick();
            form.MenuItem("Insert", "Barcode").PerformClick();
            string xml = Path.Combine(dir, "label.xml"), commands = Path.Combine(dir, "label.txt");

            Assert.True(form.SaveFile(xml));
            form.ExportCommands(commands);
            form.MenuItem("File", "New").PerformClick();
            Assert.Equal(0, form.job.Label.Count);

            form.OpenFile(xml);
            Assert.Equal(2, form.job.Label.Count);
            Assert.Same(form.job.Label, PrintJob.gQLabel);
            // Cleared first, so the two imported shapes are not added to the two already opened.
            form.NewLabel();
            form.ImportCommands(commands);
            Assert.Equal(2, form.job.Label.Count);
            Assert.True(InkOnCanvas() > 0);
            Assert.Empty(messages);
        }

        [Fact]
        public void PrinterMenusReachThePrinter()
        {
            string output = Path.Combine(dir, "printer.out");
            // Set for this test only and cleared in finally, so later tests do not inherit the
            // output path.
            Environment.SetEnvironmentVariable("FENMEREN_PRINTER_OUT", output);
            try
            {
                form.MenuItem("Insert", "Text").PerformClick();
                form.MenuItem("Printer", "Print").PerformClick();
                Assert.Contains("QLabel", File.ReadAllText(output));

                form.SendCommand("~S,CHECK");
                form.RecallFormat("FORM1");
                // The downloads run through the driver, then the job goes back to USB; all of them
                // are read back from the same output file.
                form.job.CommunicationType = CommunicationType.Driver;
                form.DownloadText("Hello", new Font(FontFamily.GenericSansSerif, 20), "TXT1");
                string picture = Path.Combine(dir, "logo.bmp");
                using (var bitmap = new Bitmap(16, 8))
                    bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Bmp);
                form.DownloadImage(picture, "IMG1");
                form.job.CommunicationType = CommunicationType.USB;
                string printed = File.ReadAllText(output);
                Assert.Contains("~S,CHECK", printed);
                Assert.Contains("^KFORM1", printed);
                Assert.Contains("TXT1", printed);
                Assert.Contains("IMG1", printed);

                string data = Path.Combine(dir, "data.xml");
                File.WriteAllText(data, "<rows><row><name>one</name></row><row><name>two</name></row></rows>");
                form.job.Label.DataBaseFormat = DataBaseType.Xml_file;
                form.job.Label.DataBaseFilePath = data;
                form.job.Label.DataBaseSelection = "row";
                form.LoadData();
                long before = new FileInfo(output).Length;
                // The output must grow after printing the loaded records.
                form.PrintRecords("A");
                Assert.True(new FileInfo(output).Length > before);
                Assert.Empty(messages);
            }
            finally
            {
                Environment.SetEnvironmentVariable("FENMEREN_PRINTER_OUT", null);
            }
        }
    }
}
