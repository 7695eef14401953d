/*
 * Prints a small text-and-barcode job and checks the bytes that leave by each communication type.
 * It also checks particular output: image downloads, unreachable printers, variable padding, EPL
 * variable references, non-ASCII text and the bitmap of a printed ellipse. The USB bytes read
 * through Printed are the reference that the network and file outputs must equal byte for byte.
 * Network tests open a loopback listener on a port the system picks and read from it on a
 * background task while Print sends.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FenmeRen;
using Xunit;

namespace AlleNo.Tests
{
    /// <summary>
    /// A job reaches the printer on each way out: the USB and spooler (Driver) stand-ins write to
    /// the file named by FENMEREN_PRINTER_OUT, Network sends to a TCP address, PrintToFile writes
    /// PrintFile.
    /// </summary>
    [Collection("Printer")]
    public class PrintTests : PrinterTest
    {
        /// <summary>A job with a text and a barcode, set up as the program does.</summary>
        private static PrintJob NewLabel()
        {
            // The text at 10,10 and the barcode at 10,60 give command lines ending in Hello and
            // 1234, which the first test looks for.
            PrintJob job = NewJob();
            job.Label.Add(new Text(10, 10) { Data = "Hello" });
            job.Label.Add(new BarCode(10, 60) { Data = "1234" });
            return job;
        }

        [Fact]
        public void PrintSendsTheEzplJobOverUsbNetworkAndToAFile()
        {
            PrintJob job = NewLabel();
            Assert.Equal(CommunicationType.USB, job.CommunicationType);
            Assert.True(job.Print());
            byte[] usb = Printed();
            string[] lines = System.Text.Encoding.ASCII.GetString(usb).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The ^L line separates the setup lines before it from the label commands after it, so
            // it cannot be the first line.
            int form = Array.IndexOf(lines, "^L");
            Assert.True(form > 0, "setup lines, then ^L");
            Assert.Contains(lines.Take(form), l => l.StartsWith("^W"));
            Assert.Contains(lines.Skip(form), l => l.StartsWith("A") && l.EndsWith("Hello"));
            Assert.Contains(lines.Skip(form), l => l.StartsWith("B") && l.EndsWith("1234"));
            // Blank lines are skipped, so the trailing empty string left after the final newline
            // does not hide the closing E.
            Assert.Equal("E", lines.Last(l => l != ""));

            // Port 0 lets the system choose a free port, which is then read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // CopyTo only returns when the sending side closes the connection, so the task
                // ends with exactly what one Print sent.
                Task<byte[]> received = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (var bytes = new MemoryStream())
                    {
                        client.GetStream().CopyTo(bytes);
                        return bytes.ToArray();
                    }
                });
                job.CommunicationType = CommunicationType.Network;
                // The job takes the address as the uint that BitConverter makes from the four
                // loopback bytes in their order.
                job.NetworkIPAddress = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0);
                job.NetworkPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                Assert.True(job.Print());
                // Waits at most ten seconds so a send that never closes fails the test instead of
                // hanging it.
                Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(usb, received.Result);
            }
            finally
            {
                listener.Stop();
            }

            job.CommunicationType = CommunicationType.PrintToFile;
            job.PrintFile = Path.Combine(dir, "label.prn");
            Assert.True(job.Print());
            Assert.Equal(usb, File.ReadAllBytes(job.PrintFile));
            // The USB output still holds the same bytes after printing to a file.
            Assert.Equal(usb, Printed());
        }

        /// <summary>A 16 x 16 picture with a black square, saved as a BMP file.</summary>
        private string Logo()
        {
            string picture = Path.Combine(dir, "logo.bmp");
            using (var bitmap = new Bitmap(16, 16))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 4, 4, 8, 8);
                }
                bitmap.Save(picture, ImageFormat.Bmp);
            }
            return picture;
        }

        [Fact]
        public void ToolsSendACommandAndAnImageThroughTheDriver()
        {
            PrintJob job = NewLabel();
            job.CommunicationType = CommunicationType.Driver;

            // The output must start with the command and CRLF, then the image header. The later
            // "\nBM" is the start of the BMP file bytes that follow.
            Assert.True(QLabelTools.SendCommand(job, "~S,CHECK"));
            Assert.True(QLabelTools.DownLoadImage(job, Logo(), 0, "LOGO"));

            string printed = System.Text.Encoding.ASCII.GetString(Printed());
            Assert.StartsWith("~S,CHECK\r\n~EB,LOGO,", printed);
            Assert.Contains("\nBM", printed);
        }

        [Fact]
        public void AnImageDownloadReachesAUsbPrinter()
        {
            PrintJob job = NewLabel();
            Assert.True(QLabelTools.DownLoadImage(job, Logo(), 0, "LOGO"));
            Assert.StartsWith("~EB,LOGO,", System.Text.Encoding.ASCII.GetString(Printed()));
        }

        [Fact]
        public void APrinterThatIsNotThereIsNotReached()
        {
            PrintJob job = NewLabel();
            // With no USB name, both Print and SendCommand return false and nothing is written.
            job.USBName = null;     // "None", as when no USB printer is found
            Assert.False(job.Print());
            Assert.False(QLabelTools.SendCommand(job, "~S,CHECK"));
            Assert.Empty(Printed());

            // The listener is started and stopped only to obtain a port on which nothing is
            // listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            job.CommunicationType = CommunicationType.Network;
            job.NetworkIPAddress = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0);
            job.NetworkPort = closedPort;
            Assert.False(job.Print());

            job.CommunicationType = CommunicationType.PrintToFile;
            // The folder "missing" is never created, so the file cannot be written.
            job.PrintFile = Path.Combine(dir, "missing", "label.prn");
            Assert.False(job.Print());
            Assert.False(job.RecallFormat("FORM1", null, 1, null));
        }

        [Fact]
        public void AVariableAlignedRightOrCenteredIsPaddedToItsWidth()
        {
            foreach (var language in new[] { PrinterLanguage.EZPL, PrinterLanguage.EPL })
            {
                PrintJob job = NewJob(language);
                // Slots 0 and 2 right-align XL in 8 characters, giving 6 spaces. Slots 1 and 3
                // center AB, and the expected text shows (8 − 2) / 2 = 3 spaces before it.
                job.Label.VariableFormat[0] = job.Label.VariableFormat[2] = "8,Size,jr,XL,2";
                job.Label.VariableFormat[1] = job.Label.VariableFormat[3] = "8,Lot,jc,AB,2";
                job.Label.Add(new Text(10, 10) { Data = "[^V00|^V01|^V2|^V3]" });
                // Cleared before each language, so Printed returns only that language's job.
                File.Delete(output);
                Assert.True(job.Print());
                Assert.Contains("[      XL|   AB|      XL|   AB]", System.Text.Encoding.ASCII.GetString(Printed()));
            }
        }

        [Fact]
        public void AOneDigitVariableIsWrittenAsTheQuotedEplReference()
        {
            PrintJob job = NewJob(PrinterLanguage.EPL);
            // Both ^V0 and ^V00 must be written as the same doubled-quote EPL reference, "V00".
            job.Label.VariableFormat[0] = "5,Size,jl,XL,2";
            job.Label.Add(new Text(10, 10) { Data = "^V0" });
            job.Label.Add(new Text(10, 60) { Data = "^V00" });
            job.PrintFile = Path.Combine(dir, "variables.epl");
            Assert.True(job.WriteCommandFile());
            string[] texts = File.ReadAllLines(job.PrintFile).Where(l => l.StartsWith("A")).ToArray();
            Assert.Equal(2, texts.Length);
            Assert.EndsWith(",\"\"V00\"\"", texts[0]);
            Assert.EndsWith(",\"\"V00\"\"", texts[1]);
        }

        [Fact]
        public void TextOutsideAsciiReachesThePrinterWhole()
        {
            PrintJob job = NewJob();
            job.Label.Add(new Text(10, 10) { Data = "Café €5" });
            Assert.True(job.Print());
            // The hex strings compare a contiguous byte run, and the leading comma and CRLF tie it
            // to the end of the text command.
            byte[] expected = System.Text.Encoding.Default.GetBytes(",Café €5\r\n");
            string printed = BitConverter.ToString(Printed());
            Assert.Contains(BitConverter.ToString(expected), printed);
        }

        [Fact]
        public void APrintedEllipseOrRoundedRectangleHasItsFourSides()
        {
            foreach (GraphicShape shape in new GraphicShape[] { new Ellipse(10, 10, 100, 60), new RoundRect(10, 10, 100, 60) })
            {
                PrintJob job = NewJob();
                job.Label.Add(shape);
                File.Delete(output);
                Assert.True(job.Print());
                byte[] printed = Printed();
                // The shape is 100 by 60 at 10,10, so its Q header ends in 60 lines, and the group
                // reads the bytes per line.
                Match header = Regex.Match(System.Text.Encoding.ASCII.GetString(printed), @"Q10,10,(\d+),60\n");
                int bytesPerLine = int.Parse(header.Groups[1].Value), start = header.Index + header.Length;
                // Same bit layout as the Q bitmaps elsewhere: byte x / 8 of row y, most
                // significant bit first.
                Func<int, int, bool> dot = (x, y) => (printed[start + y * bytesPerLine + x / 8] & (0x80 >> (x % 8))) != 0;
                // The centre 50,30 is taken as paper. The midpoints of the left, right, top and
                // bottom sides must differ from it, whichever bit value means ink.
                bool paper = dot(50, 30);
                Assert.All(new[] { dot(0, 30), dot(99, 30), dot(50, 0), dot(50, 59) }, side => Assert.NotEqual(paper, side));
            }
        }
    }
}
