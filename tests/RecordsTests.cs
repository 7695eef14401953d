/*
 * Builds print jobs with the base class's NewJob and adds texts and barcodes to them. Each print
 * runs inside Printed, which points FENMEREN_PRINTER_OUT at a fresh file and runs the step through
 * WithoutModalBox. Forms then cuts the captured output into one string per label form, and the
 * tests check which record, serial or variable values each form holds. Preview and
 * DataFieldChoices check the designer side of the same data. The export tests write a command
 * file, read it into a new job and write it again. PrintJob.gQLabel is shared static state, so
 * tests that switch to another job set it before drawing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using FenmeRen;
using Xunit;

namespace AlleNo.Tests
{
    /// <summary>
    /// Records of a data source, serials and variables reach the printed label, and a label
    /// exported as a command file comes back the same.
    /// </summary>
    [Collection("Printer")]
    public class RecordsTests : PrinterTest
    {
        /// <summary>A text at (x, y) with the given data, as the designer places one.</summary>
        private static Text NewText(PrintJob job, float x, float y, string data)
        {
            // Added straight to the label, so the text takes part in every later draw, print and
            // export of this job.
            var text = new Text(x, y);
            text.Data = data;
            job.Label.Add(text);
            return text;
        }

        /// <summary>
        /// Runs a step that may open a modal box (an input prompt or an error message) on a thread
        /// of its own, so that such a box fails the test instead of hanging it.
        /// </summary>
        private static void WithoutModalBox(Action step)
        {
            // An exception thrown by the step is kept here and rethrown, wrapped, on the test
            // thread, because a failure on the worker thread would not fail the test by itself.
            Exception error = null;
            var thread = new Thread(() => { try { step(); } catch (Exception e) { error = e; } });
            // A background thread does not keep the test process alive if a modal box leaves it
            // blocked after the timeout.
            thread.IsBackground = true;
            thread.Start();
            // Join returns false if the step has not ended after sixty seconds, and that is taken
            // as the step waiting on a modal box.
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the step waits on a modal box");
            if (error != null)
                throw new Exception("the step failed", error);
        }

        /// <summary>What the stand-in printer receives while the step runs.</summary>
        private string Printed(Action step)
        {
            // Each call prints to a file of its own in the temp folder, so output from an earlier
            // step never mixes into this one.
            string file = Path.Combine(dir, "printer-" + Guid.NewGuid().ToString("N") + ".out");
            string old = Environment.GetEnvironmentVariable("FENMEREN_PRINTER_OUT");
            Environment.SetEnvironmentVariable("FENMEREN_PRINTER_OUT", file);
            try
            {
                WithoutModalBox(step);
            }
            finally
            {
                // The previous path is put back in finally, so even a failing step leaves the
                // variable as the base class set it.
                Environment.SetEnvironmentVariable("FENMEREN_PRINTER_OUT", old);
            }
            // No file means the step sent nothing, which gives an empty string and so zero forms.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>The printed forms: EZPL "^L" … "E", EPL "N" … "P…".</summary>
        private static string[] Forms(string printed, PrinterLanguage language)
        {
            // Lines are split on CRLF or LF, and blank lines are dropped. A form opens at "^L"
            // (EZPL) or "N" (EPL) and closes at "E" or at any line starting with "P", and the
            // lines between are joined with "\n". Lines outside a form are ignored, and a form
            // that is never closed is not returned. Example: the EPL lines N, A1, P1 give the one
            // form "A1\n".
            var lines = printed.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            var forms = new System.Collections.Generic.List<string>();
            string form = null;
            foreach (string line in lines)
            {
                if (line == (language == PrinterLanguage.EZPL ? "^L" : "N"))
                    form = "";
                else if (form != null && (language == PrinterLanguage.EZPL ? line == "E" : line.StartsWith("P")))
                {
                    forms.Add(form);
                    form = null;
                }
                else if (form != null)
                    form += line + "\n";
            }
            return forms.ToArray();
        }

        private string WritePartsXml()
        {
            string file = Path.Combine(dir, "parts.xml");
            // Three Part elements, each with Name and Code children; their order, Bolt, Nut,
            // Washer, is the record order the tests check by index.
            File.WriteAllText(file,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Parts>\n" +
                "  <Part><Name>Bolt</Name><Code>1001</Code></Part>\n" +
                "  <Part><Name>Nut</Name><Code>1002</Code></Part>\n" +
                "  <Part><Name>Washer</Name><Code>1003</Code></Part>\n" +
                "</Parts>\n");
            return file;
        }

        /// <summary>
        /// Builds a job whose label reads the parts file as its data source and holds one text of
        /// two fields; the text comes back through the out parameter so tests can change it.
        /// </summary>
        private PrintJob PartsJob(PrinterLanguage language, out Text text)
        {
            var job = NewJob(language);
            job.Label.DataBaseFormat = DataBaseType.Xml_file;
            // The XML file is the data source and Part is the record element; LoadOleDb must
            // succeed before any field can be shown or printed.
            job.Label.DataBaseFilePath = WritePartsXml();
            job.Label.DataBaseSelection = "Part";
            Assert.True(job.Label.LoadOleDb());
            // ^F00 and ^F01 take the first two fields of the current record, so the first record
            // prints "Bolt-1001".
            text = NewText(job, 10, 10, "^F00-^F01");
            return job;
        }

        [Fact]
        public void EachChosenRecordPrintsOneFormWithItsFields()
        {
            // Every check runs once for EZPL and once for EPL, since Forms knows the form markers
            // of both.
            foreach (var language in new[] { PrinterLanguage.EZPL, PrinterLanguage.EPL })
            {
                Text text;
                var job = PartsJob(language, out text);

                // The argument to Print picks the records: "A" prints all three in order, "F" only
                // the first, and "0,2" the records at those zero-based indices.
                string[] all = Forms(Printed(() => job.Print("A")), language);
                Assert.Equal(3, all.Length);
                Assert.Contains("Bolt-1001", all[0]);
                Assert.Contains("Nut-1002", all[1]);
                Assert.Contains("Washer-1003", all[2]);

                string[] first = Forms(Printed(() => job.Print("F")), language);
                Assert.Single(first);
                Assert.Contains("Bolt-1001", first[0]);

                string[] list = Forms(Printed(() => job.Print("0,2")), language);
                Assert.Equal(2, list.Length);
                Assert.Contains("Bolt-1001", list[0]);
                Assert.Contains("Washer-1003", list[1]);
                Assert.DoesNotContain("Nut", string.Concat(list));
            }
        }

        /// <summary>The labels an EPL printer gives for the printed commands: the sum of n in "Pn,…".</summary>
        private static int EplLabels(string printed)
        {
            // Each line starting with "P" is read as P, then a count, then commas; the counts
            // before the first comma are summed. Example: "P2,1" and "P1" give 2 + 1 = 3. A P line
            // whose first part is not a number makes int.Parse throw.
            return printed.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => line.StartsWith("P"))
                .Sum(line => int.Parse(line.Substring(1).Split(',')[0]));
        }

        [Fact]
        public void EachRecordPrintsTheNumberOfFormsSetOnceInEpl()
        {
            Text text;
            var job = PartsJob(PrinterLanguage.EPL, out text);
            // Two copies per record: all three records give 3 × 2 = 6 labels, and the list "0,2"
            // gives 2 × 2 = 4.
            job.Setup.Number = 2;
            Assert.Equal(6, EplLabels(Printed(() => job.Print("A"))));
            Assert.Equal(4, EplLabels(Printed(() => job.Print("0,2"))));

            // Two labels to a form: three records fill one form and half of another.
            job.Setup.Layout.AcrossType = AcrossType.LeftToRight;
            // Number stays 2 here, yet with two labels across, all three records sum to 2 labels
            // and the single record "1" to 1.
            job.Setup.Layout.HorAcross = 2;
            Assert.Equal(2, EplLabels(Printed(() => job.Print("A"))));
            Assert.Equal(1, EplLabels(Printed(() => job.Print("1"))));
        }

        [Fact]
        public void AFieldChosenInDataFieldIsShownAndPrintedForEachRecord()
        {
            foreach (var language in new[] { PrinterLanguage.EZPL, PrinterLanguage.EPL })
            {
                Text text;
                var job = PartsJob(language, out text);
                // The text keeps "Item" as its own data but takes the Name field instead, and the
                // barcode takes Code; both follow the current record.
                text.Data = "Item";
                text.DataField = "Name";
                job.Label.Add(new BarCode(10, 60) { DataField = "Code" });
                // RowIndex picks the record the preview shows; record 0 is Bolt.
                job.Label.RowIndex = 0;
                Assert.Equal("Bolt", Preview(job, text));

                string[] all = Forms(Printed(() => job.Print("A")), language);
                Assert.Equal(3, all.Length);
                Assert.Contains("Bolt", all[0]);
                Assert.Contains("1001", all[0]);
                Assert.Contains("Washer", all[2]);
                Assert.Contains("1003", all[2]);
                // The text's own data must not reach the printer while a field is chosen.
                Assert.DoesNotContain("Item", string.Concat(all));

                // "None", the last entry of the field list, puts the text back on its own data.
                text.DataField = "None";
                Assert.Equal("Item", Preview(job, text));
            }
        }

        /// <summary>
        /// The smallest context the converter is called with: it carries the shape as Instance, and
        /// its container, property descriptor and services are all null.
        /// </summary>
        private sealed class GridContext : ITypeDescriptorContext
        {
            public GridContext(object instance) { Instance = instance; }
            public IContainer Container { get { return null; } }
            public object Instance { get; private set; }
            public PropertyDescriptor PropertyDescriptor { get { return null; } }
            public object GetService(Type serviceType) { return null; }
            public void OnComponentChanged() { }
            public bool OnComponentChanging() { return true; }
        }

        private static string[] DataFieldChoices(Graphic shape)
        {
            // The DataField property's converter gives the list a property grid shows as its
            // drop-down: field names in column order, then "None".
            var converter = TypeDescriptor.GetProperties(shape)["DataField"].Converter;
            return converter.GetStandardValues(new GridContext(shape)).Cast<string>().ToArray();
        }

        private static string Preview(PrintJob job, Text text)
        {
            // The bitmap is thrown away; the draw only runs so that the text's DispData can be
            // read afterwards for the current RowIndex.
            using (var bitmap = new Bitmap(400, 300))
            using (var g = Graphics.FromImage(bitmap))
                job.Label.Draw(g);
            return text.DispData;
        }

        [Fact]
        public void LoadedRecordsReachThePreviewAndTheFieldList()
        {
            Text text;
            var job = PartsJob(PrinterLanguage.EZPL, out text);
            Assert.Equal(new[] { "Name", "Code", "None" }, DataFieldChoices(text));
            job.Label.RowIndex = 1;
            Assert.Equal("Nut-1002", Preview(job, text));
            job.Label.RowIndex = 2;
            Assert.Equal("Washer-1003", Preview(job, text));

            // A label saved with its data source loads it again, as the program opens a file.
            string saved = Path.Combine(dir, "parts-label.xml");
            WithoutModalBox(() => Assert.True(QLabelTools.XMLSave(job, saved)));
            var other = NewJob(PrinterLanguage.EZPL);
            var table = new System.Data.DataTable("Other");
            table.Columns.Add("Colour");
            table.Rows.Add("Red");
            // After another job loads a different table, the first job's text lists that table's
            // column. The field list follows the last loaded data source, not the text's own
            // label.
            Assert.True(other.Label.LoadDataTable(table));
            Assert.Equal(new[] { "Colour", "None" }, DataFieldChoices(text));

            PrintJob loaded = null;
            WithoutModalBox(() => loaded = QLabelTools.XMLLoad(saved));
            // The shared label is pointed at the loaded job, as NewJob does for a new one, before
            // its field list and preview are checked.
            PrintJob.gQLabel = loaded.Label;
            // The saved label held one shape, so Single both finds it and checks that no other
            // shape came back.
            var loadedText = (Text)loaded.Label.qlabel.Single();
            Assert.Equal(new[] { "Name", "Code", "None" }, DataFieldChoices(loadedText));
            loaded.Label.RowIndex = 0;
            Assert.Equal("Bolt-1001", Preview(loaded, loadedText));
        }

        [Fact]
        public void SerialsAndVariablesPrintTheValuesOfTheirFormats()
        {
            foreach (var language in new[] { PrinterLanguage.EZPL, PrinterLanguage.EPL })
            {
                var job = NewJob(language);
                // Serial slot 0 starts at 0041 with step +1, and variable slot 0 gives XL. "S^C0"
                // and "V^V00" put a fixed letter before each value so it can be found in the form.
                job.Label.SerialFormat[0] = "0041,+1,Count";
                job.Label.VariableFormat[0] = "5,Size,jl,XL,2";
                NewText(job, 10, 10, "S^C0");
                NewText(job, 10, 60, "V^V00");
                // Two copies make two forms: the serial goes from 0041 to 0042 between them, while
                // the variable stays XL.
                job.Setup.Number = 2;

                string[] forms = Forms(Printed(() => job.Print()), language);
                Assert.Equal(2, forms.Length);
                Assert.Contains("S0041", forms[0]);
                Assert.Contains("VXL", forms[0]);
                Assert.Contains("S0042", forms[1]);
                Assert.Contains("VXL", forms[1]);
            }
        }

        [Fact]
        public void ASpacePaddedSerialCountsDownToZero()
        {
            foreach (var language in new[] { PrinterLanguage.EZPL, PrinterLanguage.EPL })
            {
                var job = NewJob(language);
                // The start "  2" keeps its width of three with leading spaces and steps by -1, so
                // the three forms print "  2", "  1" and "  0".
                job.Label.SerialFormat[0] = "  2,-1,Count";
                NewText(job, 10, 10, "S^C0");
                job.Setup.Number = 3;

                string[] forms = Forms(Printed(() => job.Print()), language);
                Assert.Equal(3, forms.Length);
                Assert.Contains("S  2", forms[0]);
                Assert.Contains("S  1", forms[1]);
                Assert.Contains("S  0", forms[2]);
            }
        }

        [Fact]
        public void VariableModesSetByOperationsKeepTheirPlaceAfterEplCommandBuilding()
        {
            var job = NewJob(PrinterLanguage.EPL);
            // Slot 0 ends in mode 0 and slot 1 has no mode field. The two operations then set V0
            // to UNPROMPT and V1 to PROMPTONCE.
            job.Label.VariableFormat[0] = "5,Size,jl,XL,0";
            job.Label.VariableFormat[1] = "4,Lot,jr";
            job.Label.VariableOpFormat.Add("V#SET,UNPROMPT,V0");
            job.Label.VariableOpFormat.Add("V#SET,PROMPTONCE,V1");
            NewText(job, 10, 10, "V^V00");
            job.PrintFile = Path.Combine(dir, "variables.epl");
            // Writing the command file turns each format into an EPL V line of width, L or R from
            // jl or jr, and the quoted name; V1, set to PROMPTONCE, appears as "-Lot".
            Assert.True(job.WriteCommandFile());

            string[] lines = File.ReadAllLines(job.PrintFile);
            Assert.Contains("V00,5,L,\"Size\"", lines);
            Assert.Contains("V01,4,R,\"-Lot\"", lines);
            // The mode is the last field and the value the one before it.
            string[] v0 = job.Label.VariableFormat[0].Split(',');
            // After the build, UNPROMPT is kept as mode 2 on V0 and PROMPTONCE as 1 on V1, each
            // still in the last field.
            Assert.Equal("2", v0.Last());
            Assert.Equal("1", job.Label.VariableFormat[1].Split(',').Last());

            // With slot 1 cleared, V0 is the only variable left for the print.
            job.Label.VariableFormat[1] = null;
            string[] forms = Forms(Printed(() => job.Print()), PrinterLanguage.EPL);
            // v0[3] is V0's value field, so the one form must carry it in quotes after the V that
            // the text puts before it.
            Assert.Contains("\"V" + v0[3] + "\"", Assert.Single(forms));
            // Printing must leave V0's mode as the command building left it.
            Assert.Equal("2", job.Label.VariableFormat[0].Split(',').Last());
        }

        [Fact]
        public void FormatNumbersPastTheLastSlotAreLeftOut()
        {
            foreach (var language in new[] { PrinterLanguage.EZPL, PrinterLanguage.EPL })
            {
                var job = NewJob(language);
                // Both commands use a slot number equal to MaxSerial or MaxVariable. Reading them
                // must leave every serial and variable slot null, so such numbers are dropped
                // rather than stored.
                job.ReadCommandString("C" + QLabel.MaxSerial + ",0001,+1,Count\r\n" +
                                      "V" + QLabel.MaxVariable + ",5,Size,jl,XL,2\r\n");
                Assert.All(job.Label.SerialFormat, Assert.Null);
                Assert.All(job.Label.VariableFormat, Assert.Null);

                // A text that still refers to the dropped variable must preview without error and
                // print exactly one form.
                var text = NewText(job, 10, 10, "^V" + QLabel.MaxVariable);
                Preview(job, text);
                Assert.Single(Forms(Printed(() => Assert.True(job.Print())), language));
            }
        }

        [Fact]
        public void ExportThenImportGivesBackTheSameLabel()
        {
            var job = NewJob(PrinterLanguage.EZPL);
            job.Setup.LabelType = 2;
            job.Setup.LabelLength = 60;
            job.Setup.BlackMark = 3;
            job.Setup.Position = 5;
            job.Setup.ZSign = '-';
            job.Setup.Speed = 4;
            job.Setup.Darkness = 9;
            NewText(job, 10, 12, "Hello");
            var barcode = new BarCode(20, 30);
            barcode.Data = "12345";
            job.Label.Add(barcode);
            job.Label.Add(new Line(5, 40, 30, 1));
            job.Label.Add(new QRectangle(2, 2));
            job.PrintFile = Path.Combine(dir, "label.txt");
            WithoutModalBox(() => Assert.True(job.WriteCommandFile()));
            string exported = File.ReadAllText(job.PrintFile);

            var imported = NewJob(PrinterLanguage.EZPL);
            imported.PrintFile = job.PrintFile;
            WithoutModalBox(() => Assert.True(imported.ReadCommandFile()));

            // The shape added last comes first in the label, so shapes added as Text, BarCode,
            // Line, QRectangle read back in the reverse order, with the Text at index 3.
            Assert.Equal(new[] { "QRectangle", "Line", "BarCode", "Text" },
                imported.Label.qlabel.Select(s => s.GetType().Name).ToArray());
            Assert.Equal("Hello", ((Text)imported.Label[3]).Data);
            Assert.Equal("12345", ((BarCode)imported.Label[2]).Data);
            Assert.Equal(2, imported.Setup.LabelType);
            Assert.Equal(60, imported.Setup.LabelLength);
            Assert.Equal(3, imported.Setup.BlackMark);
            Assert.Equal(5, imported.Setup.Position);
            Assert.Equal('-', imported.Setup.ZSign);
            Assert.Equal(4, imported.Setup.Speed);
            Assert.Equal(9, imported.Setup.Darkness);

            // Positions are compared item by item in label order, so each imported shape must keep
            // its exported X and Y.
            Assert.Equal(job.Label.qlabel.Select(s => s.X + "," + s.Y).ToArray(),
                imported.Label.qlabel.Select(s => s.X + "," + s.Y).ToArray());

            // Shown and written again, the imported label gives the same file.
            PrintJob.gQLabel = imported.Label;
            using (var bitmap = new Bitmap(400, 300))
            using (var g = Graphics.FromImage(bitmap))
                imported.Label.Draw(g);
            imported.PrintFile = Path.Combine(dir, "again.txt");
            WithoutModalBox(() => Assert.True(imported.WriteCommandFile()));
            Assert.Equal(exported, File.ReadAllText(imported.PrintFile));
        }
    }
}
