/*
 * Builds a TSPL job as one string: size and gap, then CLS to clear the buffer, TEXT lines, an
 * optional Code 128 BARCODE and a PRINT line. It returns whatever ESC_POS_Write answers.
 */
namespace DORVOLIO.Services
{
    /// <summary>
    /// TSC label printer: TSPL commands for a 40 x 30 mm label, sent like a receipt through
    /// Printer_ESC_POS.ESC_POS_Write to Config.TscPrinterName.
    /// </summary>
    public class PrinterTsc
    {
        private const string LabelSize = "SIZE 40 mm,30 mm\r\nGAP 2 mm,0 mm\r\nCLS\r\n";

        private static string Text(int y, string text) => "TEXT 10," + y + ",\"TSS24.BF2\",0,1,1,\"" + text + "\"\r\n";

        private static string BarCode(int y, string code) => "BARCODE 10," + y + ",\"128\",50,1,0,2,2,\"" + code + "\"\r\n";

        public string printBarCode(Config config, string title, string name, string detail, string time, string code, int copies)
        {
            string cmd = LabelSize
                       + Text(10, title)
                       + Text(40, name)
                       + Text(70, detail)
                       + Text(100, time)
                       + BarCode(135, code)
                       + "PRINT 1," + copies + "\r\n";

            return Printer_ESC_POS.ESC_POS_Write(cmd, config.TscPrinterName);
        }

        public string printBarCode(Config config, string[] lines, string code)
        {
            string cmd = LabelSize;
            int y = 10;
            foreach (var line in lines)
            {
                cmd += Text(y, line);
                // Lines step down 30 dots from 10: two lines sit at 10 and 40 and leave y at 70,
                // so a barcode goes to 75.
                y += 30;
            }
            if (!string.IsNullOrEmpty(code))
                cmd += BarCode(y + 5, code);
            // Prints one copy, while the first overload puts its copies after the comma.
            cmd += "PRINT 1\r\n";

            return Printer_ESC_POS.ESC_POS_Write(cmd, config.TscPrinterName);
        }
    }
}
