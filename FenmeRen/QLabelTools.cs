/*
 * Static entry points for saving and loading a PrintJob as XML and for sending images, bitmaps and
 * raw commands to the printer. The XML helpers catch every exception, show it in a message box and
 * return false or null.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;
namespace FenmeRen
{
    static public class QLabelTools
    {
        static public bool XMLSave(PrintJob printjob, string filename)
        {
            try
            {
                ObjectXML<PrintJob>.Save(printjob, filename);
                return true;
            }
            catch (Exception le)
            {
                MessageBox.Show("Unable to save customer object!" + le.Message);
                return false;
            }
        }
        static public PrintJob XMLLoad(string filename)
        {
            try
            {
                PrintJob printjob =ObjectXML<PrintJob>.Load(filename);
                // InitQlabel runs on the loaded label before it is returned. If Load yields null,
                // this throws and the catch returns null.
                printjob.Label.InitQlabel();
                return printjob;

            }
            catch (Exception le)
            {
                MessageBox.Show("Unable to load file!" + le.Message);
                return null;
            }
        }
        static public bool DownLoadImage(PrintJob pj,string FileName,int Degree, string ID_Name)
        {
           // Each sender opens the port and closes it whether the transfer succeeds or fails; if
           // opening fails, it returns false without closing.
           if(!pj.openport())
           {
               return false;
           }
           // The file is loaded as BMP with the given rotation degree.
           if (!pj.loadimage(FileName, ID_Name, "BMP", 1, Degree))
           {
               pj.closeport();
               return false;
           }
           pj.closeport();
           return true;
        }
        static public bool DownLoadBitmap(PrintJob pj, Bitmap bmp, string ID_Name)
        {
           if(!pj.openport())
           {
               return false;
           }
           if (!pj.loadbitmap(bmp, ID_Name,1)) 
           {
               pj.closeport();
               return false;
           }
           pj.closeport();
           return true;
        }
        static public bool SendCommand(PrintJob pj,string cmd)
        {
            if (!pj.openport())
            {
                return false;
            }
            // CRLF ends the command line.
            if (!PrintJob.SendStringToPrinter(cmd +"\r\n"))
            {
                pj.closeport();
                return false;
            }
            pj.closeport();
            return true;
        }
    }
}
