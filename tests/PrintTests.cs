using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
            int form = Array.IndexOf(lines, "^L");
            Assert.True(form > 0, "setup lines, then ^L");
            Assert.Contains(lines.Take(form), l => l.StartsWith("^W"));
            Assert.Contains(lines.Skip(form), l => l.StartsWith("A") && l.EndsWith("Hello"));
            Assert.Contains(lines.Skip(form), l => l.StartsWith("B") && l.EndsWith("1234"));
            Assert.Equal("E", lines.Last(l => l != ""));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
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
                job.NetworkIPAddress = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0);
                job.NetworkPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                Assert.True(job.Print());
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
            Assert.Equal(usb, Printed());
        }

        [Fact]
        public void ToolsSendACommandAndAnImageThroughTheDriver()
        {
            PrintJob job = NewLabel();
            job.CommunicationType = CommunicationType.Driver;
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

            Assert.True(QLabelTools.SendCommand(job, "~S,CHECK"));
            Assert.True(QLabelTools.DownLoadImage(job, picture, 0, "LOGO"));

            string printed = System.Text.Encoding.ASCII.GetString(Printed());
            Assert.StartsWith("~S,CHECK\r\n~EB,LOGO,", printed);
            Assert.Contains("\nBM", printed);
        }

        [Fact]
        public void APrinterThatIsNotThereIsNotReached()
        {
            PrintJob job = NewLabel();
            job.USBName = null;     // "None", as when no USB printer is found
            Assert.False(job.Print());
            Assert.False(QLabelTools.SendCommand(job, "~S,CHECK"));
            Assert.Empty(Printed());

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            job.CommunicationType = CommunicationType.Network;
            job.NetworkIPAddress = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0);
            job.NetworkPort = closedPort;
            Assert.Throws<SocketException>(() => job.Print());
        }
    }
}
