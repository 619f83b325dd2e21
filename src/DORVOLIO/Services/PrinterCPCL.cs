/*
 * Builds a CPCL label script with two title lines, a footer and a QR code, and sends it as plain
 * text through the ESC/POS writer to one fixed USB printer.
 */
using System.Drawing.Printing;
using System.Printing;

namespace DORVOLIO.Services
{
    public class PrinterCPCL
    {
        /// <summary>
        /// Any null argument is replaced by a built-in placeholder text. The QR payload follows
        /// "MA,", and FORM then PRINT end the script.
        /// </summary>
        public static string QrCode_cpcl(string title, string title2, string foot, string qrcode)
        {
            string cmd = "! 10 200 200 400 1\r\n"
                       + "BEEP 1\r\n"
                       + "PW 380\r\n"
                       + "CENTER\r\n"
                       + "TEXT 10 2 10 40 " + (title ?? "Demo Tavern") + "\r\n"
                       + "TEXT 12 3 10 75 " + (title2 ?? "Sample Outlet") + "\r\n"
                       + "TEXT 10 2 10 350 " + (foot ?? "eMenu") + "\r\n"
                       + "B QR 30 150 M 2 U 5\r\n"
                       + "MA," + (qrcode ?? "https://menu.example/1121") + "\r\n"
                       + "ENDQR\r\n"
                       + "FORM\r\n"
                       + "PRINT\r\n";

            return cmd;
        }

        public static void Print(string title, string title2, string foot, string qrcode)
        {
            // A hard-coded USB device instance path, so Print always targets this single device.
            var Printer = @"USB\VID_20D1&PID_7008\BMAU3221161362";
            string strOutputData = QrCode_cpcl(title, title2, foot, qrcode);

            Printer_ESC_POS.ESC_POS_WriteD(strOutputData, Printer, false, null);
        }
 
    }
}
