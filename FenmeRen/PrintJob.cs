using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;
using System.Diagnostics;
#if _QL
using Neodynamic.SDK.Barcode;
#endif


namespace FenmeRen
{
    [Serializable]
    public class PrintJob
    {
        /// <summary>
        /// 產生出來label 大小，單位dot
        /// </summary>
        public static QLabel gQLabel = new QLabel();
        /// <summary>
        /// 產生label大小的解析度
        /// </summary>
        public static float Dpi = 200;

        public static Unit Unit = Unit.Mm;

        public static byte[] TempPrintBuf = { 1, 2, 3, 4 };
        /// <summary>
        /// 列印語言
        /// </summary>
        public static PrinterLanguage printerLanguage = PrinterLanguage.EZPL;
        /// <summary>
        /// 列印減數
        /// </summary>
        private static int iJobCount = 0;
        /// <summary>
        /// 通訊方式 back up
        /// </summary>

        internal static CommunicationType sCommunicationType = CommunicationType.USB;

        #region DLL Import
        /// <summary>
        /// DLLImport start from here
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]

        private class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public String pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public String pDataType;
        }
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]

        private static extern Boolean OpenPrinter([MarshalAs(UnmanagedType.LPStr)] String szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]

        private static extern Boolean ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]

        private static extern Boolean StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]

        private static extern Boolean EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]

        private static extern Boolean StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]

        private static extern	Boolean EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]

        private static extern Boolean WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        [DllImport("winspool.Drv", EntryPoint = "EnumPrinters", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]

        private static extern Boolean EnumPrinters(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        [DllImport("Trace.dll", EntryPoint = "openport")]
        internal static extern Boolean OpenCom(String portid);

        [DllImport("Trace.dll", EntryPoint = "closeport")]
        internal static extern void CloseCom();

        [DllImport("Trace.dll", EntryPoint = "setbaudrate")]
        internal static extern Boolean setbaudrate(int portid);

        [DllImport("Trace.dll", EntryPoint = "sendbuf")]
        public static extern int SendBuf(IntPtr pBytes, Int32 dwCount);

        [DllImport("Trace.dll", EntryPoint = "OpenUSB")]
        public static extern Boolean OpenUSB([MarshalAs(UnmanagedType.LPStr)] String szPrinter);

        [DllImport("Trace.dll", EntryPoint = "FindFirstUSB")]
        public static extern Boolean FindFirstUSB([MarshalAs(UnmanagedType.LPArray)] byte[]  szPrinter);

        [DllImport("Trace.dll", EntryPoint = "FindNextUSB")]
        public static extern Boolean FindNextUSB([MarshalAs(UnmanagedType.LPArray)] byte[] szPrinter);

        [DllImport("Trace.dll", EntryPoint = "RcvBuf")]
        internal static extern Int32 RcvBuf([MarshalAs(UnmanagedType.LPArray)] byte[] szPrinter,Int32 dwCount);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class PCXHeader
        {
            public byte manufacturer;
            public byte version;
            public byte encoding;
            public byte bitsPerPixel;
            public short xMin;
            public short yMin;
            public short xMax;
            public short yMax;
            public short hResolution;
            public short vResolution;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
            public string palette;
            public byte videoMode;
            public byte colorPlanes;
            public short bytesPerLine;
            public short paletteType;
            public short shResolution;
            public short svResolution;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 54)]
            public string filler;
        }
        #endregion
        
        /// <summary>
        /// Qlabel SDK版本
        /// </summary>
        
        public string FenmeRenVersion
        { get; set; }
        /// <summary>
        /// Label 中的物件
        /// </summary>
        public QLabel Label
        { get; set; }

        public Setup Setup
        { get; set; }
        /// <summary>
        /// 檔案路徑
        /// </summary>
        public string PrintFile
        { get; set; }

        public string DriverName
        { get; set; }
        
        public string PrinterModel
        { get; set; }
        /// <summary>
        /// 列印語言 EZPL EPL
        /// </summary>
        public PrinterLanguage PrinterLanguage
        {
            get { return printerLanguage; }
            set { printerLanguage = value; }
        }

        string usbName;
        public string USBName
        {
            get { return usbName; }
            set {
                    if (value == null)
                        usbName = "None";
                    else usbName = value;
             }
        }

        private string comName;
        public string COMName
        {
            get { return comName; }
            set
            {
                if (value == null)
                    comName = "None";
                else comName = value;
            }
        }
        /// <summary>
        /// 可用列印機
        /// </summary>
        [XmlIgnore]
        public List<string> ValidPrinters { get; set; }

        [XmlIgnore]
        public List<string> ValidUSBPrinters { get; set; }

        [XmlIgnore]
        public string[] ValidCOM { get; set; }

        private static IntPtr hPrinter;
        /// <summary>
        /// 列印設備
        /// </summary>

        protected CommunicationType communicationType;

        public CommunicationType CommunicationType
        {
            get { return communicationType; }
            set { communicationType = value; sCommunicationType = value; }
        }

        #region networkaddress
        public long NetworkIPAddress
        { get; set; }
        public int NetworkPort
        { get; set; }
        #endregion
        /// <summary>
        /// Baudrate
        /// </summary>
        public int BaudRate
        { get; set; }
        public string ComSettings
        { get; set; }

        protected List<string> BeginJobCMDs, EndJobCMDs, commands;
        
        /// <summary>
        ///  建構子
        /// </summary>
        public PrintJob()
        {
            Dpi = 200f;
            Setup = new Setup();
            Label = new QLabel();
            this.commands = new List<string>();
            this.BeginJobCMDs = new List<string>();
            this.EndJobCMDs = new List<string>();
            this.ValidPrinters = new List<string>();
            this.ValidUSBPrinters = new List<string>();
            this.PrintFile = null;

            hPrinter = IntPtr.Zero;
            DiscoverCOM();
            if (ValidCOM.Length == 0)
                COMName = "None";
            else
                COMName = ValidCOM[0];
            DiscoverUSBPrinters();
            if (ValidUSBPrinters.Count == 0)
                USBName = "None";
            else
                USBName = ValidUSBPrinters[0];
           
            this.DiscoverPrinters();
            if (this.ValidPrinters.Count == 0)
                this.DriverName = "Gallarex EZ-1100T";
            else
                this.DriverName = this.ValidPrinters[0];

           
            this.CommunicationType = CommunicationType.USB;
            this.NetworkIPAddress = 0;
            this.NetworkPort = 0;
            this.BaudRate = 9600;
            this.ComSettings = "N81";
            this.PrinterModel = "G500";

            FenmeRenVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        /// <summary>
        /// 新增起始列印命令
        /// </summary>
        public void AddBeginJobCmd(string command)
        {
            this.BeginJobCMDs.Add(command);
        }
        /// <summary>
        /// 新增終止列印命令
        /// </summary>
        public void AddEndJobCmd(string command)
        {
            this.EndJobCMDs.Add(command);
        }
        /// <summary>
        /// 清除起始列印命令
        /// </summary>
        public void ClearBeginJobCMD()
        {
            this.BeginJobCMDs.Clear();
        }
        /// <summary>
        /// 清除結束列印命令
        /// </summary>
        public void ClearEndJobCMD()
        {
            this.EndJobCMDs.Clear();
        }

        internal Bitmap[] PrintToImage()
        {
            float orgDPI;
            QLabel orgQLabel;

            orgQLabel = FenmeRen.PrintJob.gQLabel;
            orgDPI = FenmeRen.PrintJob.Dpi;


            FenmeRen.PrintJob.Dpi = Setup.Dpi;
            FenmeRen.PrintJob.gQLabel = this.Label;
            int qty = Setup.Number;

            List<Bitmap> imageLabels = new List<Bitmap>();

            for (int i = 0; i < qty; i++)
            {

                Bitmap gBitmap = Label.GetNormalImage(Setup.Layout, Setup);

                if (gBitmap != null)
                    imageLabels.Add(gBitmap);

                if (gBitmap == null || !Directory.Exists("\\Golabeltest")) continue;
                if (i == 0) gBitmap.Save("\\Golabeltest\\test0.bmp");
                if (i == 1) gBitmap.Save("\\Golabeltest\\test1.bmp");
                if (i == 2) gBitmap.Save("\\Golabeltest\\test2.bmp");
            }
            FenmeRen.PrintJob.Dpi = orgDPI;
            FenmeRen.PrintJob.gQLabel = orgQLabel;
            return imageLabels.ToArray();

        }


        /// <summary>
        /// 列印
        /// </summary>
        /// <returns>
        /// 列印成功與否
        /// </returns>
        public bool Print()
        {
            float orgDPI;
            QLabel orgQLabel;

            orgQLabel = FenmeRen.PrintJob.gQLabel;
            orgDPI = FenmeRen.PrintJob.Dpi;


            FenmeRen.PrintJob.Dpi = Setup.Dpi;
            FenmeRen.PrintJob.gQLabel = this.Label;
            int setupqty = Setup.Number;
            this.Setup.Number = 1;
            if (openport() == false) {
                FenmeRen.PrintJob.Dpi = orgDPI;
                FenmeRen.PrintJob.gQLabel = orgQLabel;
                this.Setup.Number = setupqty;
                return false;
            }
            foreach (string str in this.BeginJobCMDs)
            {
                Trace.WriteLine(str);
                if (SendStringToPrinter(str + "\r\n") == false) {
                    FenmeRen.PrintJob.Dpi = orgDPI;
                    FenmeRen.PrintJob.gQLabel = orgQLabel;
                    this.Setup.Number = setupqty;
                    closeport();
                    return false;
                }
            }
            this.Setup.GetCommand();
            foreach (string str in Setup.commands)
            {
                if (SendStringToPrinter(str + "\r\n") == false) {
                    FenmeRen.PrintJob.Dpi = orgDPI;
                    FenmeRen.PrintJob.gQLabel = orgQLabel;
                    this.Setup.Number = setupqty;
                    closeport();
                    return false;
                }
            }

            for (int i = 0; i < setupqty; i++)
            {
                Label.PrintNormalCommand(Setup.Layout,Setup);
            }
            this.Setup.Number = setupqty;

            foreach (string str in this.EndJobCMDs)
            {
                Trace.WriteLine(str);
                if (SendStringToPrinter(str + "\r\n") == false) {
                    FenmeRen.PrintJob.Dpi = orgDPI;
                    FenmeRen.PrintJob.gQLabel = orgQLabel;
                    closeport();
                    return false;
                }
            }
            
            bool sent = closeport();
            this.Setup.Number = setupqty;

            FenmeRen.PrintJob.Dpi = orgDPI;
            FenmeRen.PrintJob.gQLabel = orgQLabel;
            return sent;
        }

        public bool Print(string records)
        {
            float orgDPI;
            QLabel orgQLabel;

            orgQLabel = FenmeRen.PrintJob.gQLabel;
            orgDPI = FenmeRen.PrintJob.Dpi;

            FenmeRen.PrintJob.Dpi = Setup.Dpi;
            FenmeRen.PrintJob.gQLabel = this.Label;
            int setupqty = Setup.Number;
            this.Setup.Number = 1;
            if (openport() == false) {
                FenmeRen.PrintJob.Dpi = orgDPI;
                FenmeRen.PrintJob.gQLabel = orgQLabel;
                this.Setup.Number = setupqty;
                return false;
            }
            foreach (string str in this.BeginJobCMDs)
            {
                if (SendStringToPrinter(str + "\r\n") == false)
                {
                    FenmeRen.PrintJob.Dpi = orgDPI;
                    FenmeRen.PrintJob.gQLabel = orgQLabel;
                    this.Setup.Number = setupqty;
                    closeport();
                    return false;
                }
            }

            this.Setup.GetCommand();
            foreach (string str in Setup.commands)
            {
                if (SendStringToPrinter(str + "\r\n") == false)
                {
                    FenmeRen.PrintJob.Dpi = orgDPI;
                    FenmeRen.PrintJob.gQLabel = orgQLabel;
                    this.Setup.Number = setupqty;
                    closeport();
                    return false;
                }
            }

            this.Setup.Number = setupqty;
            Label.PrintDBaseCommand(records,Setup.Layout,Setup);

            foreach (string str in this.EndJobCMDs)
            {
                if (SendStringToPrinter(str + "\r\n") == false)
                {
                    FenmeRen.PrintJob.Dpi = orgDPI;
                    FenmeRen.PrintJob.gQLabel = orgQLabel;
                    this.Setup.Number = setupqty;
                    closeport();
                    return false;
                }
            }
            bool sent = closeport();
            FenmeRen.PrintJob.Dpi = orgDPI;
            FenmeRen.PrintJob.gQLabel = orgQLabel;
            this.Setup.Number = setupqty;
            return sent;
        }
       
        internal bool DownLoadFormat(string name)
        {
            if (openport() == false)
                return false;
            if (SendStringToPrinter("^F" + name + "\r\n") == false)
                return false;
            foreach (string str in this.BeginJobCMDs)
                if (SendStringToPrinter(str + "\r\n") == false)
                    return false;
            GetCommand();
            foreach (string str in commands)
                if (SendStringToPrinter(str + "\r\n") == false)
                    return false;
            return closeport();
        }
        
        public bool RecallFormat(string name, List<string> data,int nlabel, List<string> setupcmd)
        {
            if (openport() == false)
                return false;
            if (SendStringToPrinter("^K" + name + "\r\n") == false)
                return false;
            if (data != null)
            {
                foreach (string str in data)
                    if (SendStringToPrinter(str + "\r\n") == false)
                        return false;
            }
            if (SendStringToPrinter("E\r\n") == false)
                return false;

            if (setupcmd != null)
            {
                foreach (string str in setupcmd)
                    if (SendStringToPrinter(str + "\r\n") == false)
                        return false;
            }
            if (SendStringToPrinter("~P" + nlabel + "\r\n") == false)
                return false;

            
            return closeport();

        }
		
		/// <summary>
        /// Only process begin job and end job of printing command 
        /// </summary>
        /// <param name="pm">parts of the job to send</param>
        /// <returns>Job failed or no</returns>
        public bool PrintMisc(PrintingMode pm)
        {
            if (openport() == false)
                return false;

            if ((pm & PrintingMode.BeginJob_Only) != 0)
            {
                foreach (string str in this.BeginJobCMDs)
                {
                    if (SendStringToPrinter(str + "\r\n") == false)
                        return false;
                }
            }
            
            if ((pm & PrintingMode.Commands_Only) != 0)
            {
                GetCommand();
                foreach (string str in commands)
                {
                    if (SendStringToPrinter(str + "\r\n") == false)
                        return false;
                }
                Label.UpdateSerialFormatAll(Setup.Number);
            }
            
            if ((pm & PrintingMode.EndJob_Only) != 0)
            {
                foreach (string str in this.EndJobCMDs)
                {
                    if (SendStringToPrinter(str + "\r\n") == false)
                        return false;
                }
            }

            return closeport();
        }


        public bool DbasePrintMisc(PrintingMode pm, string records)
        {
            if (openport() == false)
                return false;

            if ((pm & PrintingMode.BeginJob_Only) != 0)
            {
                foreach (string str in this.BeginJobCMDs)
                {
                    if (SendStringToPrinter(str + "\r\n") == false)
                        return false;
                }
            }

            if ((pm & PrintingMode.Commands_Only) != 0)
            {
                GetCommand(records);
                foreach (string str in commands)
                {
                    if (SendStringToPrinter(str + "\r\n") == false)
                        return false;
                }
                Label.UpdateSerialFormatAll(Setup.Number);
            }

            if ((pm & PrintingMode.EndJob_Only) != 0)
            {
                foreach (string str in this.EndJobCMDs)
                {
                    if (SendStringToPrinter(str + "\r\n") == false)
                        return false;
                }
            }

            return closeport();
        }
        /// <summary>
        /// 顯示列印命令
        /// </summary>
        public virtual void Display()
        {
            Console.WriteLine("display");
            GetCommand();
            foreach (string str in commands)
                Console.WriteLine(str);

            Label.UpdateSerialFormatAll(Setup.Number);
        }

        /// <summary>
        /// 讀取檔案
        /// </summary>
        /// <returns>是否成功</returns>
        public bool ReadCommandFile()
        {
            StreamReader fs = null;
            try
            {
                fs = new StreamReader(new FileStream(PrintFile, FileMode.Open));
                string str = fs.ReadLine();
                commands.Clear();
                if (str != null)
                    commands.Add(str);
                while ((str = fs.ReadLine()) != null)
                {
                    commands.Add(str);
                }
                Inverse();
            }
            catch (FileNotFoundException ex)
            {
                MessageBox.Show("File not found!" + ex.Message);
                return false;

            }
            catch (IOException ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }


            return true;
        }

        public void ReadCommandString(String cmds)
        {
            StringReader fs = new StringReader(cmds);
            commands.Clear();
            while (fs.Peek() > -1)
            {
                string str = fs.ReadLine();
                if (str != null)
                    commands.Add(str);
            }
            Inverse();
            fs.Close();
        }

        /// <summary>
        /// 寫檔
        /// </summary>
        /// <returns>是否成功</returns>
        public bool WriteCommandFile()
        {

            StreamWriter fs = null;
            try
            {
                GetCommand();
                fs = new StreamWriter(new FileStream(PrintFile, FileMode.Create));
                foreach (string str in commands)
                    fs.WriteLine(str);
            }
            catch (IOException ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;

            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
           
            return true;
        }
        /// <summary>
        /// 這個地方很重要...
        /// 列印命令取得
        /// </summary>

        internal bool GetCommand()
        {

            commands.Clear();

            this.Setup.GetCommand();
            Label.GetCommand();
           
            if (printerLanguage == PrinterLanguage.EPL)
            {
                commands.AddRange(Label.commands);
                commands.Add("FE");
            }
            else
            {
                commands.AddRange(Setup.commands);
                commands.AddRange(Label.commands);
            }
            return true;
        }

        internal bool GetCommand(string records)
        {
            commands.Clear();
            this.Setup.GetCommand();
            Label.GetCommand(records);
            commands.AddRange(Setup.commands);
            commands.AddRange(Label.commands);
            return true;
        }

        internal void Inverse()
        {
            if (Label != null) Label.Clear();
            for (int j = 0; j < commands.Count; j++)
            {
                if (!string.IsNullOrEmpty(commands[j]))
                {
                    switch (commands[j][0])
                    {
                        case 'E':
                            break;
                        case 'F':
                            break;
                        case 'G':
                            break;
                        case 'H':
                            break;
                        case 'I':
                            break;
                        case 'J':
                            break;
                        case 'K':
                            break;
                        case 'N':
                            break;
                        case 'O':
                            break;
                        case 'Q':
                            break;
                        case 'S':
                            break;
                        case 'U':
                            break;
                        case '[':
                            break;
                        case '\\':
                            break;
                        case ']':
                            break;
                        case '^':
                            this.Setup.Add(commands[j]);
                            break;
                        case '~':
                            this.Setup.Add(commands[j]);
                            break;
                        case 'D':
                            Label.Add(commands[j]);
                            break;
                        case 'T':
                            Label.Add(commands[j]);
                            break;
                        case 'C':
                            if (commands[j][1] == '#') break;
                            Label.Add(commands[j]);
                            break;
                        case 'L':
                            Label.Add(commands[j]);
                            break;
                        case 'R':
                            Label.Add(commands[j]);
                            break;
                        case 'A':
                            Label.Add(commands[j]);
                            break;
                        case 'B':
                            Label.Add(commands[j]);
                            break;
                        case 'V':
                            Label.Add(commands[j]);
                            break;
                        case 'M':
                            Label.Add(commands[j]);
                            break;
                        case 'P':
                            {
                                string data = "";
                                string Headcmd = "";
                                string[] paraslst = commands[j].Split(',');
                                int numLine;
                                if (paraslst[0][1] == 'M')
                                {
                                    if (paraslst.Length < 6) 
                                        break;
                                    numLine = Convert.ToInt32(paraslst[5]);
                                }
                                else
                                {
                                    if (paraslst.Length < 8) 
                                        break;
                                    numLine = Convert.ToInt32(paraslst[7]);
                                }

                                int bytecount = 0;
                                Headcmd = commands[j];
                                j++;
                                int firstDataLine = j;
                                for (; bytecount < numLine; j++)
                                {
                                    if (j >= commands.Count)
                                        break;
                                    if (j != firstDataLine)
                                    {
                                        bytecount += 2;
                                        data += "\r\n";
                                    }
                                    bytecount += ByteLen(commands[j]);
                                    data += commands[j];
                                }
                                Label.Add(Headcmd, data);
                                j--;
                            }
                            break;

                        case 'W':
                            {
                                string data = "";
                                string Headcmd = "";
                                string[] paraslst = commands[j].Split(',');
                                if (paraslst.Length < 9) break;
                                int numLine = Convert.ToInt32(paraslst[7]);

                                int bytecount = 0;
                                Headcmd = commands[j];
                                j++;
                                int firstDataLine = j;
                                for (; bytecount < numLine; j++)
                                {
                                    if (j >= commands.Count)
                                        break;
                                    if (j != firstDataLine)
                                    {
                                        bytecount += 2;
                                        data += "\r\n";
                                    }
                                        

                                    bytecount += ByteLen(commands[j]);
                                    data += commands[j];
                                    
                                }
                                Label.Add(Headcmd, data);
                                j--;
                                break;
                            }
                        case 'X':
                            {
                                string data = "";
                                string Headcmd = "";
                                string[] paraslst = commands[j].Split(',');
                                if (paraslst.Length < 5) break;
                                int numLine = Convert.ToInt32(paraslst[4]);

                                int bytecount = 0;
                                Headcmd = commands[j];
                                j++;
                                int firstDataLine = j;
                                for (; bytecount < numLine; j++)
                                {
                                    if (j >= commands.Count)
                                        break;
                                    if (j != firstDataLine)
                                    {
                                        bytecount += 2;
                                        data += "\r\n";
                                    }
                                    bytecount += ByteLen(commands[j]);
                                    data += commands[j];
                                }
                                Label.Add(Headcmd, data);
                                j--;
                            }
                            break;

                        case 'Y':
                            Label.Add(commands[j]);
                            break;

                        case 'Z':
                            {
                                string data = "";
                                string Headcmd = "";
                                string[] paraslst = commands[j].Split(',');
                                if (paraslst.Length < 8) break;
                                int numLine = Convert.ToInt32(paraslst[7]);

                                int bytecount = 0;
                                Headcmd = commands[j];
                                j++;
                                int firstDataLine = j;
                                for (; bytecount < numLine; j++)
                                {
                                    if (j >= commands.Count)
                                        break;
                                    if (j != firstDataLine)
                                    {
                                        bytecount += 2;
                                        data += "\r\n";
                                    }
                                    bytecount += ByteLen(commands[j]);
                                    data += commands[j];
                                }
                                Label.Add(Headcmd, data);
                                j--;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

       
        /// <summary>
        /// 尋找可用列印機
        /// </summary>
        internal void DiscoverPrinters()
        {

            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                if (printer.Contains("Gallarex"))
                {
                    PrinterSettings tmpSettings = new PrinterSettings();
                    tmpSettings.PrinterName = printer;
                    if (tmpSettings.IsValid)
                        ValidPrinters.Add(printer);
                }
            }

        }

        internal bool opendriverport(string szPrinterName)
        {
            try
            {
                 
                if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
                {
                    return beginjob();
                }
                else
                {
                    Marshal.GetLastWin32Error();
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;

            }

        }

        internal void  closedriverport()
        {
            if (hPrinter.ToInt32() != 0)
            {
                endjob();
                ClosePrinter(hPrinter);
            }
        }

        internal bool beginjob()
        {
            Boolean bSuccess = false;
            try
            {
                 DOCINFOA di = new DOCINFOA();

                di.pDataType = "RAW";
                di.pDocName = "Gallarex Job " + iJobCount.ToString();
                if ((hPrinter.ToInt32() != 0) && (StartDocPrinter(hPrinter, 1, di) == true) && (StartPagePrinter(hPrinter) == true))
                   bSuccess = true;
                if (bSuccess == false) 
                   closedriverport();
                return bSuccess;

            }
            catch (Exception ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;

            }
        }

       internal bool endjob()
        {
            if (hPrinter.ToInt32() != 0)
            {
                if (EndPagePrinter(hPrinter) == false)
                    return false;
                if (EndDocPrinter(hPrinter) == false)
                    return false;
            }
            iJobCount++;
            return true;
        }

        /// <summary>
        /// 檢查列印機可用
        /// </summary>
        public bool openport()
        {
            switch (CommunicationType) {
                case CommunicationType.COM1:
                    if (PrintJob.OpenCom("1") == true) {
                        setbaudrate(BaudRate);
                        return true;
                    }
                    return false;
                case CommunicationType.COM2:
                    if (PrintJob.OpenCom("2") == true) {
                        setbaudrate(BaudRate);
                        return true;
                    }
                    return false;
                case CommunicationType.COM3:
                    if (PrintJob.OpenCom("3") == true) {
                        setbaudrate(BaudRate);
                        return true;
                    }
                    return false;
                case CommunicationType.COM4:
                    if (PrintJob.OpenCom("4") == true) {
                        setbaudrate(BaudRate);
                        return true;
                    }
                    return false;
                case CommunicationType.LPT1:
                    return PrintJob.OpenCom("0");
                case CommunicationType.LPT2:
                    return PrintJob.OpenCom("5");
                case CommunicationType.USB:
                    return OpenUSB(usbName);
                case CommunicationType.COM:
                    if (OpenUSB(comName) == true) {
                        setbaudrate(BaudRate);
                        return true;
                    }
                    return false;
                case CommunicationType.Driver:
                    return opendriverport(DriverName);
                case CommunicationType.Network:
                    printbuf = new MemoryStream();
                    break;
                case CommunicationType.PrintToFile:
                    printbuf = new MemoryStream();
                    break;
            }
            return true;
        }

        internal static MemoryStream printbuf = null;
        /// <summary>
        /// 釋放列印設備
        /// </summary>
        /// <returns>false when the job could not be sent to the network printer or written to the file</returns>
        public bool closeport()
        {
            switch (CommunicationType)
            {
                case CommunicationType.LPT1:
                case CommunicationType.COM1:
                case CommunicationType.COM2:
                case CommunicationType.COM3:
                case CommunicationType.COM4:
                case CommunicationType.LPT2:
                case CommunicationType.USB:
                case CommunicationType.COM:
                    CloseCom();
					return true;
                case CommunicationType.Driver:
                    closedriverport();
                    return true;
                case CommunicationType.Network:
                case CommunicationType.PrintToFile:
                    TempPrintBuf = printbuf.ToArray();
                    printbuf.Close();
                    try
                    {
                        if (CommunicationType == CommunicationType.PrintToFile)
                            File.WriteAllBytes(PrintFile, TempPrintBuf);
                        else
                            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient())
                            {
                                client.Connect(new System.Net.IPAddress(NetworkIPAddress), NetworkPort);
                                client.GetStream().Write(TempPrintBuf, 0, TempPrintBuf.Length);
                            }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// 搜尋傳輸埠
        /// </summary>
        public void DiscoverCOM()
        {
            ValidCOM = SerialPort.GetPortNames();
        }

        public void DiscoverUSBPrinters()
        {
            byte[] usbname = new byte[30];
            this.ValidUSBPrinters.Clear();
            Boolean connected;
            for (int i = 0; i < 30; i++)
            {
                usbname[i] = 0;
            }
            connected = FindFirstUSB(usbname);
            while (connected == true)
            {
                int j = 30;
                while ((j > 0) && (usbname[j - 1] == 0))
                {
                    j--;
                }
                byte[] nameBytes = new byte[j];
                if (j > 0)
                {
                    Array.Copy(usbname, 0, nameBytes, 0, j);
                }
                this.ValidUSBPrinters.Add(Encoding.ASCII.GetString(nameBytes));
                for (int i = 0; i < 30; i++)
                {
                    usbname[i] = 0;
                }
                connected = FindNextUSB(usbname);
            }
        }
        /// <summary>
        /// 接收列印設備回傳字串
        /// </summary>
        /// <param name="string_filled_in_dll">buffer that receives the data</param>
        /// <param name="len">size of the buffer</param>
        /// <returns>result of the receive call</returns>

        public int RcvBytes(byte[] string_filled_in_dll,int len)
        {
            return RcvBuf(string_filled_in_dll, len);
        }

        /// <summary>
        /// Send the bytes to the printer with the provided port
        /// If using the same method for Serial Port.
        /// Make Sure to provide the proper parity, StopBit., DataBit property.
        /// Also you need to open and close the port before calling this method.
        /// </summary>
        /// <param name="pBytes">bytes to send</param>
        /// <param name="dwCount">size of the byte buffer</param>
        /// <returns>true if successful otherwise false</returns>
        public static bool SendBytesToPrinter(IntPtr pBytes, Int32 dwCount) {
            Int32 dwWritten = 0;
            Boolean bSuccess = false;
            try
            {
                switch (sCommunicationType) {
                    case CommunicationType.LPT1:
                    case CommunicationType.COM1:
                    case CommunicationType.COM2:
                    case CommunicationType.COM3:
                    case CommunicationType.COM4:
                    case CommunicationType.LPT2:
                    case CommunicationType.USB:
                    case CommunicationType.COM:
                        dwWritten = SendBuf(pBytes, dwCount);
                        if (dwWritten > 0) {
                            bSuccess = true;
                        }
                        break;
                    case CommunicationType.Driver:
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        break;
                    case CommunicationType.Network:
                    case CommunicationType.PrintToFile:
                        byte[] TempArray = new byte[dwCount];
                        Marshal.Copy(pBytes, TempArray, 0, dwCount);
                        printbuf.Write(TempArray, 0, dwCount);
                        bSuccess = true;
                        break;
                }
                if (bSuccess == false) {
                    Marshal.GetLastWin32Error();
                }
                   
                return bSuccess;
            }
            catch (Exception ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;
               
            }
        }

    /// <summary>
    /// This function sends a string of characters to the printer.
    /// </summary>
    /// <param name="szString">text to send</param>
    /// <returns>true if successful otherwise false</returns>
        public static bool SendStringToPrinter(String szString) {
            IntPtr pBytes;
            Int32 dwCount;
            Boolean bSuccess = false;
            byte[] bytes = Encoding.Default.GetBytes(szString);
            dwCount = bytes.Length;
            pBytes = Marshal.AllocCoTaskMem(dwCount);
            Marshal.Copy(bytes, 0, pBytes, dwCount);
            bSuccess = SendBytesToPrinter(pBytes, dwCount);
            Marshal.FreeCoTaskMem(pBytes);
            return bSuccess;
        }
        /// <summary>
        /// This function sends the content of a memory stream to the printer.
        /// </summary>
        /// <param name="stream">data to send</param>
        /// <returns>true if successful otherwise false</returns>
        private bool SendMemoryStreamToPrinter(System.IO.MemoryStream stream)
        {

            try
            {
                Byte[] TempArray = new byte[stream.Length];
                Boolean bSuccess = false;
                IntPtr pBytes = new IntPtr(0);
                Int32 dwCount = Convert.ToInt32(stream.Length);

                TempArray = stream.ToArray();
                pBytes = Marshal.AllocCoTaskMem(dwCount);
                Marshal.Copy(TempArray, 0, pBytes, dwCount);
                bSuccess = SendBytesToPrinter(pBytes, dwCount);
                Marshal.FreeCoTaskMem(pBytes);
                return bSuccess;
            }
            catch (Exception ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;

            }
        }
        /// <summary>
        /// utf16str must be utf16, result length is in bytes
        /// </summary>

        public static int ByteLen(string utf16str)
        {
            int iByteLen = 0;
            foreach (char chr in utf16str)//0-65535 = 0-ffff
            {
                if (chr < 256) iByteLen += 1;
                else iByteLen += 2;
            }
            return iByteLen;
        }

       /// <summary>
       /// This function sends a byte array to the printer.
       /// </summary>
       /// <param name="bytes">data to send</param>
       /// <returns>true if successful otherwise false</returns>
        internal static bool SendByteArrayStreamToPrinter(byte[] bytes) {
            try
            {
                Boolean bSuccess = false;
                IntPtr pBytes = new IntPtr(0);
                Int32 dwCount = bytes.Length;

                pBytes = Marshal.AllocCoTaskMem(dwCount);
                Marshal.Copy(bytes, 0, pBytes, dwCount);
                bSuccess = SendBytesToPrinter(pBytes, dwCount);
                Marshal.FreeCoTaskMem(pBytes);
                return bSuccess;
            }
            
            catch (Exception ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;

            }

        }

        /// <summary>
        /// This function is used to load the image to the printer.
        /// </summary>
        /// <param name="FileName">File Name to be loaded</param>
        /// <param name="ID_Name">the name in id format</param>
        /// <param name="Image_Type">the imge type</param>
        /// <param name="mempos">storage location</param>
        /// <param name="Degree">rotation in degrees</param>
        /// <returns>true if successful otherwise false</returns>
        internal bool loadimage(string FileName, string ID_Name, string Image_Type, int mempos, int Degree)
        {
            if (CommunicationType == CommunicationType.Driver && hPrinter.ToInt32() == 0)
                return false;
            try
            {
                if (!System.IO.File.Exists(FileName))
                    return false;

                string sendcmd;
                string idname;
                System.IO.FileInfo FileInfo = new System.IO.FileInfo(FileName);

                bool onlyBlackandWhite = false;
                bool isPcx = false;
                if (Path.GetExtension(FileName).ToUpper().IndexOf("PCX") > 0)
                {
                    onlyBlackandWhite = ImageAccess.PCXFileIsMonochrome(FileName);
                    isPcx = true;
                }

                if (Degree == 0 && onlyBlackandWhite != false)
                {
                    System.IO.FileStream fs = new FileStream(FileName, FileMode.Open);
                    int bytesToBeRead = (int)fs.Length;
                    byte[] TempArray = new byte[bytesToBeRead];
                    fs.Read(TempArray, 0, bytesToBeRead);

                    if (ID_Name == "")
                    {
                        idname = FileInfo.Name;
                        idname = idname.Substring(0, idname.IndexOf("."));
                    }
                    else
                        idname = ID_Name;

                    if (mempos == 0)
                        sendcmd = string.Format("~IP,{0},{1}\n", idname, bytesToBeRead);
                    else
                        sendcmd = string.Format("~EP,{0},{1}\n", idname, bytesToBeRead);
                    SendStringToPrinter(sendcmd);
                    SendByteArrayStreamToPrinter(TempArray);
                    fs.Dispose();

                }
                else
                {
                    PictureBox pb = new PictureBox();
                    System.IO.MemoryStream ms = new MemoryStream();

                    Bitmap bmpImage;
                    if (isPcx)
                        bmpImage = ImageAccess.OpenPCXFileToBitmap(FileName, 0, true);
                        
                    else
                        bmpImage = ImageAccess.OpenImageFile(FileName, 0, true);

                    switch (Degree)
                    {
                        case 90:
                            bmpImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        case 180:
                            bmpImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;
                        case 270:
                            bmpImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            break;
                    }

                    pb.Image = ImageAccess.AnyBitmapTo1Bits(bmpImage);
                    pb.Image.Save(ms, ImageFormat.Bmp);

                    if (ID_Name == "")
                    {
                        idname = FileInfo.Name;
                        idname = idname.Substring(0, idname.IndexOf("."));
                    }
                    else
                        idname = ID_Name;

                    if (mempos == 0)
                        sendcmd = string.Format("~IB,{0},{1}\n", idname, ms.Length);
                    else
                        sendcmd = string.Format("~EB,{0},{1}\n", idname, ms.Length);
                    SendStringToPrinter(sendcmd);
                    SendMemoryStreamToPrinter(ms);
                    ms.Dispose();
                    bmpImage.Dispose();
                    pb.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;

            }
        }

        /// <summary>
        /// This function is used to load the bitmap from PC to the printer.
        /// </summary>
            /// <param name="bmp">bimapd object to be loaded</param>
            /// <param name="ID_Name">the name in id format</param>
             /// <param name="mempos">storage location</param>
            /// <returns>true if successful otherwise false</returns>

        internal bool loadbitmap(Bitmap bmp, string ID_Name, int mempos)
        {
            if (CommunicationType == CommunicationType.Driver && hPrinter.ToInt32() == 0)
                    return false;
            try
            {
                string sendcmd;
           
                PictureBox pb = new PictureBox();
                System.IO.MemoryStream ms = new MemoryStream();
                
                
                pb.Image = ImageAccess.AnyBitmapTo1Bits(bmp);
                pb.Image.Save(ms, ImageFormat.Bmp);
                if (mempos == 0)
                    sendcmd = string.Format("~IB,{0},{1}\n", ID_Name, ms.Length);
                else
                    sendcmd = string.Format("~EB,{0},{1}\n", ID_Name, ms.Length);
                SendStringToPrinter(sendcmd);
                SendMemoryStreamToPrinter(ms);
                ms.Dispose();
                pb.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;

            }
        }

        /// <summary>
        /// This function is used to send bitmap from PC to the printer.
        /// </summary>
        /// <param name="HoriPos"> Horizontal Position of the bitmap</param>
        /// <param name="VertPos"> Verical Position of the bitmap</param>
        /// <param name="bmpSource">bimapd object to be loaded</param>
        /// <param name="Invese">0- back 1- white</param>
        /// <returns>true if successful otherwise false</returns>
        public static bool SendBitmapToPrinter(int HoriPos, int VertPos, Bitmap bmpSource, int Invese)
        {
            if (printerLanguage == PrinterLanguage.EZPL)
                return SendBitmapToPrinterEZPL(HoriPos, VertPos, bmpSource, Invese);
            return SendBitmapToPrinterEPL(HoriPos, VertPos, bmpSource, Invese);
        }

        private static bool SendBitmapToPrinterEPL(int HoriPos, int VertPos, Bitmap bmpSource, int Invese)
        {
            IntPtr TempPtr = new IntPtr(0);
            System.Drawing.Rectangle rect;//binary data rect
            System.Drawing.Imaging.BitmapData bmpData;//store data parameter 
            int iStride;/* stride is memory width =  byte boundary of bitmap */
            byte[] bmpBytes_src, bmpBytes_rv;//source binary array, output array 
            string sendstring;
            int bytesPerLine;//line bytes = 24, actual printing bytes  = 20;
            int i, StrideCount;
            IntPtr pBytes = new IntPtr(0);
            Int32 dwCount;
            Boolean bSuccess;
            
            try {
                if (bmpSource.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                {
                    return false;
                   //convert to 1bppindexed bitmap first
                }
                
                rect = new System.Drawing.Rectangle(0, 0, bmpSource.Width, bmpSource.Height);

                bmpData = bmpSource.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bmpSource.PixelFormat);
           
                TempPtr = bmpData.Scan0;
                iStride = bmpData.Stride * bmpSource.Height;
                bmpBytes_src = new byte[iStride];
                bmpBytes_rv = new byte[iStride];
           
                bytesPerLine = (bmpSource.Width + 7) / 8;
           
                sendstring = string.Format("GW{0},{1},{2},{3},", HoriPos, VertPos, bytesPerLine, bmpSource.Height);
                SendStringToPrinter(sendstring);
           
                System.Runtime.InteropServices.Marshal.Copy(TempPtr, bmpBytes_src, 0, iStride);
           
                StrideCount = 0;
                int bmpBytes_rv_count = 0;
               
                for (i = 0; i < bmpSource.Height; i++)
                {
                    StrideCount = i * bmpData.Stride;
                    for (int j = 0; j < bytesPerLine; j++)
                    {
                        if (Invese == 0)
                        {
                            bmpBytes_rv[bmpBytes_rv_count] = (byte)(bmpBytes_src[StrideCount] ^ 0xff);
                        }
                        else {
                            bmpBytes_rv[bmpBytes_rv_count] = bmpBytes_src[StrideCount];
                        }
                       
                        StrideCount++;
                        bmpBytes_rv_count++;
                    }
                }
                pBytes = new IntPtr(0);
                dwCount = bytesPerLine * bmpSource.Height;
                pBytes = Marshal.AllocCoTaskMem(dwCount);
                Marshal.Copy(bmpBytes_rv, 0, pBytes, dwCount);
                bSuccess = SendBytesToPrinter(pBytes, dwCount);
                Marshal.FreeCoTaskMem(pBytes);
                bmpSource.UnlockBits(bmpData);
                return bSuccess;
            }
            catch (Exception ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;
               
            }
        }

        /// <summary>
        /// This function is used to send bitmap from PC to the printer.
        /// </summary>
        /// <param name="HoriPos"> Horizontal Position of the bitmap</param>
        /// <param name="VertPos"> Verical Position of the bitmap</param>
        /// <param name="bmpSource">bimapd object to be loaded</param>
        /// <param name="Invese">0- back 1- white</param>
        /// <returns>true if successful otherwise false</returns>
 
        private static bool SendBitmapToPrinterEZPL(int HoriPos, int VertPos, Bitmap bmpSource, int Invese)
        {
            IntPtr TempPtr = new IntPtr(0);
            System.Drawing.Rectangle rect;//binary data rect
            System.Drawing.Imaging.BitmapData bmpData;//store data parameter 
            int iStride;/* stride is memory width =  byte boundary of bitmap */
            byte[] bmpBytes_src, bmpBytes_rv;//source binary array, output array 
            string sendstring;
            int bytesPerLine;//line bytes = 24, actual printing bytes  = 20;
            int i, StrideCount;
            IntPtr pBytes = new IntPtr(0);
            Int32 dwCount;
            Boolean bSuccess;
           // Pixelformat must use 1bppindexed;
            try
            {
                if (bmpSource.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
                {
                    return false;
                   //convert to 1bppindexed bitmap first
                }
                
                rect = new System.Drawing.Rectangle(0, 0, bmpSource.Width, bmpSource.Height);

                bmpData = bmpSource.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bmpSource.PixelFormat);
           
                TempPtr = bmpData.Scan0;
                iStride = bmpData.Stride * bmpSource.Height;
                bmpBytes_src = new byte[iStride];
                bmpBytes_rv = new byte[iStride];
           
                bytesPerLine = (bmpSource.Width + 7) / 8;
           
                sendstring = string.Format("Q{0},{1},{2},{3}\n", HoriPos, VertPos, bytesPerLine, bmpSource.Height);
                SendStringToPrinter(sendstring);
           
                System.Runtime.InteropServices.Marshal.Copy(TempPtr, bmpBytes_src, 0, iStride);
           
                StrideCount = 0;
                int bmpBytes_rv_count = 0;
               
                for (i = 0; i < bmpSource.Height; i++)
                {
                    StrideCount = i * bmpData.Stride;
                    for (int j = 0; j < bytesPerLine; j++)
                    {
                        if (Invese == 0)
                        {
                            bmpBytes_rv[bmpBytes_rv_count] = bmpBytes_src[StrideCount];
                        }
                        else {
                            bmpBytes_rv[bmpBytes_rv_count] = (byte)(bmpBytes_src[StrideCount]^0xff);
                        }
                       
                        StrideCount++;
                        bmpBytes_rv_count++;
                    }
                }
                pBytes = new IntPtr(0);
                dwCount = bytesPerLine * bmpSource.Height;
                pBytes = Marshal.AllocCoTaskMem(dwCount);
                Marshal.Copy(bmpBytes_rv, 0, pBytes, dwCount);
                bSuccess = SendBytesToPrinter(pBytes, dwCount);
                Marshal.FreeCoTaskMem(pBytes);
                bmpSource.UnlockBits(bmpData);
                return bSuccess;
            }
            catch (Exception ex)
            {
                MessageBox.Show("IOException!" + ex.Message);
                return false;
               
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            StringWriter writer = new StringWriter(builder);
            GetCommand();
            foreach (string str in commands)
                writer.WriteLine(str);
            writer.Flush();
            writer.Close();
            return builder.ToString();
        }
                
    }
}
