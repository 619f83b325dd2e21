/*
 * Builds ESC/POS command strings for receipt printers and sends them over one of three routes: a
 * raw device handle opened with CreateFileW, a TCP socket, or the system print command for UNC
 * share names. Many builders come in pairs: a D-suffixed method returns the command string, and
 * its partner appends the same string to the static OutputData buffer. Prn_txt clears that buffer,
 * fills it section by section and hands it to ESC_POS_Write. ESC_POS_Write maps Spanish characters
 * through TransESpos, decrypts the printer name, then picks a route from the name's shape, falling
 * back to ESC_POS_WriteD and GetHandle. Results travel as strings, with failures marked by an
 * "ERR:" prefix. Images become dot data in GetBitmapData and are packed into bit-image bands by
 * GetImageBytes.
 */
using DORVOLIO.Model;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DORVOLIO.Services
{
    //檔描述：POS小票打印类
    public class Printer_ESC_POS
    {
        /// <summary>
        /// Line break used inside ticket text; Trans turns &lt;br&gt; and escaped \n markers into
        /// it.
        /// </summary>
        public const string CRLF = "\r\n";

        //CUT
        public const int CUT_FULL = 65;
        /// <summary>
        /// CUT_FULL and CUT_PARTIAL are sent as the m byte of GS V; CutD and Cut default to
        /// CUT_FULL followed by a line-count byte.
        /// </summary>
        public const int CUT_PARTIAL = 66;

        //SELECT FONT A=0,FONT B=1 FONT C=2
        //你选择的是哪种型号？ 可选择A型、B型或C型。一般小票打印机一般选择A型
        public const int FONT_A = 0;	//Char Font - Normal
        public const int FONT_B = 1;	//Char Font - Small
        public const int FONT_C = 2;	//Char Font - ?????

        //IMAGE
        public const int IMG_DEFAULT = 0;     //Image - Default - 384 px Width
        public const int IMG_DOUBLE_WIDTH = 1;    //Image - Double Width - 832 px Width
        public const int IMG_DOUBLE_HEIGHT = 2;     //Image - Double Height - 384 px Width

        //JUSTIFICATION
        public const int JUSTIFY_LEFT = 0;	//Justify Text - Left
        public const int JUSTIFY_CENTER = 1;	//Justify Text - Centered
        public const int JUSTIFY_RIGHT = 2;		//Justify Text - Right

        //PRINT MODE
        public const int MODE_FONT_A = 0;   //Font Type A = 12x24 (Normal)
        public const int MODE_FONT_B = 1;   //Font Type B = 9x17 (Small)
        /// <summary>
        /// The MODE_ values are bit flags for ESC !, so they can be combined: MODE_EMPHASIZED |
        /// MODE_DOUBLE_HEIGHT gives 24.
        /// </summary>
        public const int MODE_EMPHASIZED = 8;   //Emphasized Text
        public const int MODE_DOUBLE_HEIGHT = 16;  //Double Height Text
        public const int MODE_DOUBLE_WIDTH = 32;  //Double Width Text
        public const int MODE_UNDERLINE = 128; //Underlined Text

        //QRCODE    
        public const int QR_ECLEVEL_L = 0;  //7%
        /// <summary>
        /// QrCode sends the level as 48 + value, so QR_ECLEVEL_M becomes byte 49.
        /// </summary>
        public const int QR_ECLEVEL_M = 1; //15%
        public const int QR_ECLEVEL_Q = 2; //25%
        public const int QR_ECLEVEL_H = 3; //30%

        /// <summary>
        /// QrCode sends the model as 48 + value, so QR_MODEL_2 becomes byte 50.
        /// </summary>
        public const int QR_MODEL_1 = 1;    // Original
        public const int QR_MODEL_2 = 2;    // Standard
        public const int QR_MICRO = 3;    // Micro

        //GET TRANSMISSION STATUS
        public const int STATUS_PRINTER = 1;   //Printer Status
        public const int STATUS_OFFLINE_CAUSE = 2; //Offline Cause Status
        public const int STATUS_ERROR_CAUSE = 3; //Error Cause Status
        public const int STATUS_PAPER_ROLL = 4; //Continuous Paper Sensor Real-Time Status
        public const int STATUS_INK_A = 7;  //Ink Tank A Sensor Real-Time Status
        public const int STATUS_INK_B = 6;  //Ink Tank B Sensor Real-Time Status
        public const int STATUS_PEELER = 8;  //Peeler Real-Time Status

        //SET UNDERLINE
        public const int UNDERLINE_NONE = 0;
        public const int UNDERLINE_SINGLE = 1;
        public const int UNDERLINE_DOUBLE = 2;

        //BAR CODE
        public const int BARCODE_UPCA = 65;
        public const int BARCODE_UPCE = 66;
        public const int BARCODE_JAN13 = 67;
        public const int BARCODE_JAN8 = 68;
        public const int BARCODE_CODE39 = 69;
        public const int BARCODE_ITF = 70;
        public const int BARCODE_CODABAR = 71;
        public const int BARCODE_CODE93 = 72;
        public const int BARCODE_CODE128 = 73;
        public const int BARCODE_TEXT_NONE = 0;
        public const int BARCODE_TEXT_ABOVE = 1;
        public const int BARCODE_TEXT_BELOW = 2;
        public static string CFG_PrinterED;
        /// <summary>
        /// Scratch folder for the UNC route; ESC_POS_Write creates it when it is missing.
        /// </summary>
        public static string AppTempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RennonoPOS");
        /// <summary>
        /// Each UNC print overwrites this single file, and StartService waits for print.exe to exit
        /// before ESC_POS_Write returns.
        /// </summary>
        public static string PrnfilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RennonoPOS", "prnfile.txt");
        public static string ESC = Chr(27); //0x1b产生的字符对照表可以通过ASCII得到，例如0x1B对应的ASCII码是27,Cash控制打印功能的关键数据代码,用此代码加上特定位置字段才可以对钱箱进行连接
        public static string GS = Chr(29);  //0x1D对应的ASCII码是29
        /// <summary>
        /// ConvertESTo437 ends each replacement with ESC R NUL to switch back to character set 0.
        /// </summary>
        public static string NUL = Chr(0);
        public static string LF = Chr(10);
        public static string FS = Chr(28);
        public static string FF = Chr(12);
        public static string DLE = Chr(16);
        public static string EOT = Chr(4);

        /// <summary>
        /// Built once at type load from GS, "V", the CUT_FULL byte and byte 49; the per-call cut
        /// commands come from CutD instead.
        /// </summary>
        public static string Prn_Cut = new StringBuilder().Append(GS).Append("V").Append(Chr(CUT_FULL)).Append(Chr(49)).ToString();
        #region
        public const int GENERIC_WRITE = 0x40000000;  //向端口写入数据
        /// <summary>
        /// The unchecked cast is needed because 0x80000000 does not fit in int; CreateFileW
        /// receives the bit pattern.
        /// </summary>
        public const int GENERIC_READ = unchecked((int)0x80000000);//向端口读取数据
        /// <summary>
        /// Used for the LPT1 fallback in GetHandle and for the device-class handles in
        /// ReadPrnGUIDKey_Win7.
        /// </summary>
        public const int GENERIC_ALL = 0X10000000;
        public const int FILE_ATTRIBUTE_NORMAL = 0x80;
        /// <summary>
        /// Makes CreateFileW open a device that already exists instead of creating a file named
        /// after the port.
        /// </summary>
        public const int OPEN_EXISTING = 3;
        /// <summary>
        /// Shared static buffer for the void builders such as Initialize, Text and Cut; every
        /// caller in the process writes to the same string, and only Prn_txt clears it.
        /// </summary>
        private static string OutputData = "";

        /// <summary>
        /// 创建文件
        /// </summary>
        /// <param name="lpFileName"></param>
        /// <param name="dwDesiredAccess"></param>
        /// <param name="dwShareMode"></param>
        /// <param name="lpSecurityAttributes"></param>
        /// <param name="dwCreationDisposition"></param>
        /// <param name="dwFlagsAndAttributes"></param>
        /// <param name="hTemplateFile"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern SafeFileHandle CreateFileW(string lpFileName, int dwDesiredAccess, int dwShareMode,
                               IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes,
                               SafeFileHandle hTemplateFile);
        #endregion
        /// <summary>
        /// Appends a fixed four-byte command that begins with FS (28); ASCIIEncoding keeps all four
        /// values because each is below 128. PrintTicketEscpos calls it after the trailing blank
        /// lines and before the cut.
        /// </summary>
        public static string PrnNVlogo(string strOutputData)
        {
            ASCIIEncoding ascii = new ASCIIEncoding();
            strOutputData += ascii.GetString(new[] { (byte)28, (byte)112, (byte)1, (byte)0 });
            return strOutputData;

        }
        /// <summary>
        /// 打印条码
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="attChr"></param>
        /// <param name="BARCODE_type"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static string BarCode(string Content, string attChr = "", int BARCODE_type = BARCODE_CODE128, string height = "2")
        {
            // A null or empty Content yields "", so callers can append the result unconditionally.
            if (string.IsNullOrEmpty(Content)) return "";
            // Centering is switched on and stays on; later text prints centered until another ESC
            // a.
            string strOutputData = ESC + "a" + Chr(JUSTIFY_CENTER);
            // height and attChr are appended as text, so the default "2" sends the character '2',
            // not the byte 2.
            strOutputData += GS + "H" + height + attChr;
            //< GS >  k  m  n  d1…dn
            strOutputData += GS + "k" + Chr(BARCODE_type) + Chr(Content.Length + 2) + Chr(123) + Chr(66) + Content;
            return strOutputData;
        }
        /// <summary>
        /// 向打印机缓冲流写入1个字节(可连续写入)
        /// </summary>
        /// <param name="valueToWrite">写入的字符</param>
        private void _writeByte(byte valueToWrite)
        {
            byte[] buffer = new byte[1];
            buffer[0] = valueToWrite;
        }
        /// <summary>
        /// 二维码打印
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="size"></param>
        /// <param name="ec"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string QrCode(string Content, int size = 5, int ec = QR_ECLEVEL_L, int model = QR_MODEL_2, int makemodel = 0)
        {
            // Same empty-content rule as BarCode: the result is "".
            if (string.IsNullOrEmpty(Content)) return "";
            string strOutputData = ESC + "a" + Chr(JUSTIFY_CENTER);
            // i is the cn value for wrapperSend2dCodeData; cn.ToString() turns it into the
            // character '1' (byte 49), the same value the literal branch writes.
            int i = 1;
            // Both branches emit the same five GS ( k functions in order: model, module size,
            // error correction, store data, print. makemodel == 1 writes them as literal byte
            // arrays; the other branch builds them through wrapperSend2dCodeData.
            if (makemodel == 1)
            {
                // ISO-8859-1 maps each byte 0–255 to the char of the same value, so the byte
                // arrays keep their values inside the string.
                Encoding encoding = Encoding.GetEncoding("iso-8859-1");
                int lenn = Content.Length + 3;
                // p1 and p2 are the low and high bytes of the store-data length, which counts the
                // three bytes 49, 80, 48 plus Content: 300 characters give 303, so p1 = 47 and p2
                // = 1.
                byte p1 = (byte)(lenn % 256);
                byte p2 = (byte)(lenn / 256);

                strOutputData += encoding.GetString(new[] { (byte)29, (byte)40, (byte)107, (byte)4, (byte)0, (byte)49, (byte)65, (byte)(48 + model), (byte)0 });
                strOutputData += encoding.GetString(new[] { (byte)29, (byte)40, (byte)107, (byte)3, (byte)0, (byte)49, (byte)67, (byte)size });
                strOutputData += encoding.GetString(new[] { (byte)29, (byte)40, (byte)107, (byte)3, (byte)0, (byte)49, (byte)69, (byte)(48 + ec) });
                strOutputData += encoding.GetString(new[] { (byte)29, (byte)40, (byte)107, p1, p2, (byte)49, (byte)80, (byte)48 });
                // Content sits raw between the store header and the print command and is encoded
                // together with the rest of the ticket when sent.
                strOutputData += Content;
                strOutputData += encoding.GetString(new[] { (byte)29, (byte)40, (byte)107, (byte)3, (byte)0, (byte)49, (byte)81, (byte)48 });
            }
            else

            {
                //A 代表字母A
                //Function65
                strOutputData += wrapperSend2dCodeData(Chr(65), i, Chr(48 + model) + Chr(0));

                strOutputData += wrapperSend2dCodeData(Chr(67), i, Chr(size));

                strOutputData += wrapperSend2dCodeData(Chr(69), i, Chr(48 + ec));

                // For store data m is "0" and is counted in the length: Content "ABC" gives 3 + 1
                // + 2 = 6.
                strOutputData += wrapperSend2dCodeData(Chr(80), i, Content, "0");

                // With no data the print function's length is 0 + 1 + 2 = 3.
                strOutputData += wrapperSend2dCodeData(Chr(81), i, "", "0");

            }
            return strOutputData;
        }
        /// <summary>
        /// Builds GS ( k pL pH cn fn m data. The two-byte length counts data, m and two more
        /// characters for cn and fn, so cn must be a single digit and fn a single character for the
        /// count to hold.
        /// </summary>
        public static string wrapperSend2dCodeData(string fn, int cn, string data = "", string m = "")
        {
            string L = intLowHigh(data.Length + m.Length + 2, 2);
            return GS + "(k" + L + cn.ToString() + fn + m + data;
        }
        /// <summary>
        /// Writes input as length bytes, lowest first: 300 with length 2 gives 44 then 1. Higher
        /// bits are dropped, so 70000 with length 2 gives 112 and 17.
        /// </summary>
        private static string intLowHigh(int input, int length)
        {
            string prn_data = "";

            for (int i = 0; i <= length - 1; i++)
            {
                prn_data += Chr(input % 256);
                input = input / 256;
            }

            return prn_data;
        }
        /// <summary>
        /// 用32位连接打印机读取其端口名
        /// </summary>
        /// <param name="UsbName"></param>
        /// <returns></returns>
        public static SafeFileHandle ReadPrnGUIDKey(string UsbName)
        {
            try
            {
                // Windows version 6.1 goes to ReadPrnGUIDKey_Win7, which searches DeviceClasses
                // before trying the same SymbolicName lookup used below.
                if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
                {
                    return ReadPrnGUIDKey_Win7(UsbName);
                }
                // Registry.GetValue returns null when the Enum key for UsbName does not exist,
                // giving null below; it returns "" when the key exists without SymbolicName, which
                // skips the open and reaches the final null.
                string PrnPort = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + UsbName + @"\Device Parameters", "SymbolicName", "")?.ToString();
                if (PrnPort == null)
                    return null;
                if (PrnPort.Length > 0)
                {
                    SafeFileHandle reval = null;
                    try
                    {
                        // Share mode 0 asks for exclusive access, so the open fails while another
                        // handle to the device is held. CreateFileW reports failure with an
                        // invalid handle, not an exception.
                        reval = CreateFileW(PrnPort, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, new SafeFileHandle(IntPtr.Zero, true));

                        if (reval.IsInvalid)
                        {
                            // Retries with the path cut just after the first '}'; if there is no
                            // '}', IndexOf gives -1, the path becomes empty, the retry fails and
                            // null is returned.
                            PrnPort = PrnPort.Substring(0, PrnPort.IndexOf("}") + 1);
                            reval = CreateFileW(PrnPort, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, new SafeFileHandle(IntPtr.Zero, true));
                            if (reval.IsInvalid)
                            {
                                return null;
                            }
                            else return reval;
                        }
                        else return reval;
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception oe)
            {
                // Errors outside the inner open, such as a registry access error, become an
                // exception whose message starts with "ERR:", which GetHandle passes up instead of
                // swallowing.
                throw new Exception("ERR:Use Administrator execute POS." + Environment.NewLine + "使用管理员权限执行本程序." + Environment.NewLine + oe.Message);
            }
            // Reached when SymbolicName is empty or an exception during opening was swallowed.
            return null;
        }
        /// <summary>
        /// 获取所有可用端口
        /// </summary>
        /// <returns></returns>
        public static List<string> ListAllPorts()
        {
            // Each call replaces the shared LocalPorts list rather than adding to the old one.
            LocalPorts = new List<string>();

            // The usbprint Enum key holds Count and values named 0, 1, 2 and so on; entries
            // beginning with USB\VID are the names GetHandle hands to ReadPrnGUIDKey.
            string StrPort = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\usbprint\Enum", "Count", "0")?.ToString();
            if (StrPort.IsNum() && StrPort.ToInt() > 0)
            {
                for (int i = 0; i <= Convert.ToInt32(StrPort) - 1; i++)
                {
                    string PrnPort = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\usbprint\Enum", i + "", "0")?.ToString();
                    // GetValue gives the default "0" for a missing value and null for a missing
                    // key, stored as ""; either way each index adds one entry.
                    LocalPorts.Add(PrnPort ?? "");
                }
            }

            LocalPorts.AddRange(SerialPort.GetPortNames());//所有可用串口 包括蓝牙
            // After the detected ports come fixed entries for parallel, USB, UNC share and network
            // address forms, listed whether or not such a device exists.
            LocalPorts.Add("LPT1");
            LocalPorts.Add("LPT2");//这个说是并口
            LocalPorts.Add("USB");
            LocalPorts.Add(@"\\网络打印机");//这个说是网络 
            LocalPorts.Add(@"\\127.0.0.1\x");//这个说是网络 
            LocalPorts.Add(@"\\127.0.0.1\LPT1");//这个说是网络 
            LocalPorts.Add("192.168.1.231");
            LocalPorts.Add("192.168.1.232");
            LocalPorts.Add("192.168.1.233");
            LocalPorts.Add("192.168.1.234");

            return LocalPorts;
        }
        /// <summary>
        /// 指向打印对格式进行转化
        /// </summary>
        /// <param name="commands"></param>
        /// <param name="printer"></param>
        /// <returns></returns>
        public static string ESC_POS_Write(string commands, string printer, bool PRINT_PREVIEW = false, byte[] buffer = null, bool PrintLogo = false, bool PrintLogoFoot = false)
        {
            string reVal = "OK";
            // Spanish characters are rewritten first, so even a preview returns the converted
            // text.
            commands = TransESpos(commands);
            // The empty check runs on the name as passed, before decryption.
            if (string.IsNullOrEmpty(printer))
                return "ERR:打印机名称为空";
            if (PRINT_PREVIEW)
            {
                return commands;
            }
            // From here printer holds the decrypted name, which every route and error message
            // below uses.
            printer = EncryptTools.Decrypt(printer, true);

            try
            {
                try
                {
                    // logo.jpg is looked up relative to the current working directory. With a
                    // buffer, the logo and three CRLFs go after it; without one, the logo alone
                    // becomes the buffer.
                    if (PrintLogo && File.Exists("logo.jpg"))
                    {
                        byte[] Logo = GetLogoBytes("logo.jpg");
                        if (buffer != null)
                        {
                            buffer = (buffer.Concat(Logo).Concat(Encoding.GetEncoding("GB2312").GetBytes("\r\n\r\n\r\n"))).ToArray();
                        }
                        else buffer = Logo;
                    }
                    // A name containing \\ is treated as a UNC share: the commands are written to
                    // PrnfilePath in GB2312 and passed to print.exe with /D:, and the buffer, logo
                    // included, is not sent on this route.
                    if (printer.IndexOf(@"\\", System.StringComparison.Ordinal) != -1)
                    {
                        // Everything from the first ':' on is dropped.
                        if (printer.IndexOf(@":", System.StringComparison.Ordinal) > 0)
                        {
                            var tcpPorts = printer.Split(':');
                            printer = tcpPorts.Length != 0 && tcpPorts[0] != null ? tcpPorts[0] : printer;
                        }
                        if (!Directory.Exists(AppTempPath))
                            Directory.CreateDirectory(AppTempPath);
                        File.WriteAllText(PrnfilePath, commands, Encoding.GetEncoding("GB2312"));
                        // The call blocks until print.exe exits, and this route then reports "OK".
                        StartService("print.exe", " /D:" + printer + " \"" + PrnfilePath + "\"", Environment.SystemDirectory);
                        return "OK";

                    }
                    // Names starting with "app1.es" or holding at least two dots go to a TCP
                    // socket on port 9100 unless the name carries its own ":port"; "a.b.c" splits
                    // into three parts and qualifies, "host.lan" does not.
                    if (printer.StartsWith("app1.es") || printer.Split('.').Length > 2)
                    {
                        reVal = SocketPrn(commands, printer, 9100, buffer);
                        if (reVal.StartsWith("ERR:"))
                        {
                            return reVal;
                        }
                        return "OK";
                    }
                }
                catch (Exception ex)
                {
                    // Only exceptions whose message starts with "ERR:" end the call here; any
                    // other exception is dropped and the job falls through to the device-handle
                    // route.
                    if (ex.Message.StartsWith("ERR:")) return "ERR:" + printer + "," + Environment.NewLine + ex.Message.Replace("ERR:", "");
                }
            }
            finally {}

            // Names that matched neither pattern, such as COM1, LPT1 or a USB\VID path, arrive
            // here.
            reVal = ESC_POS_WriteD(commands, printer, PRINT_PREVIEW, buffer);
            if (reVal.StartsWith("ERR:"))
            {
                return "ERR:" + printer + "," + Environment.NewLine + reVal.Replace("ERR:", "");
            }
            return "OK";
        }
        /// <summary>
        /// 指向打印凭据
        /// </summary>
        /// <param name="commands">指令或数据</param>
        /// <param name="printer">语言指令</param>
        /// <returns></returns>
        public static string ESC_POS_WriteD(string commands, string printer, bool PRINT_PREVIEW = false, byte[] buffer = null)
        {
            try
            {
                if (string.IsNullOrEmpty(printer))
                    return "ERR:打印机名称为空";
                // GetHandle may return null; reading IsInvalid then throws, and the catch below
                // turns it into an ERR result.
                SafeFileHandle hFile = GetHandle(printer);
                if (hFile.IsInvalid)
                    return "ERR:打开端口异常";
                using FileStream stream = new FileStream(hFile, FileAccess.ReadWrite);
                // Raw bytes such as a logo go out before the text commands, so they print first.
                if (buffer != null) stream.Write(buffer, 0, buffer.Length);
                if ((commands != null))
                {
                    // GB2312 keeps ASCII characters, control codes included, at their single-byte
                    // values and writes Chinese characters as two-byte codes.
                    Byte[] lpBuffer = Encoding.GetEncoding("GB2312").GetBytes(commands);
                    stream.Write(lpBuffer, 0, lpBuffer.Length);
                }
                // The using declaration disposes the stream again at exit; disposing after Close
                // does nothing.
                stream.Close();
            }
            catch (Exception ex)
            {
                return "ERR:没有连接打印机," + Environment.NewLine + ex.Message;
            }



            return "OK";
        }

        /// <summary>
        /// Runs an external program with a hidden window and blocks the caller until it exits; no
        /// output or exit code comes back.
        /// </summary>
        public static void StartService(string batPath, string arguments = null, string batUpPath = null)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = batPath;
            if (arguments != null)
            {
                p.StartInfo.Arguments = arguments;//参数        
            }
            if (batUpPath != null)
            {
                p.StartInfo.WorkingDirectory = batUpPath ?? AppDomain.CurrentDomain.BaseDirectory;//文件目录
            }
            p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            p.Start();//启动
            p.WaitForExit();//等待指定的进程执行完毕
        }





        /// <summary>
        /// 当获取到打印机地址时开始获取设备句路径
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        public static SafeFileHandle GetHandle(string printer)
        {
            SafeFileHandle hFile = null;
            // A ":suffix" is cut off first, so "COM3:9600" opens "COM3"; a ':' at position 0 is
            // left alone.
            if (printer.IndexOf(@":", System.StringComparison.Ordinal) > 0)
            {
                var tcpPorts = printer.Split(':');
                printer = tcpPorts.Length != 0 && tcpPorts[0] != null ? tcpPorts[0] : printer;
            }
            try
            {
                try
                {
                    if (printer.Length != 0) // Tries to open the printer
                    {
                        // Upper-casing makes the USB\VID test case-insensitive; those names need
                        // the registry lookup to find a device path, while other names go to
                        // CreateFileW unchanged.
                        if (printer.ToUpper().StartsWith(@"USB\VID"))
                        {
                            hFile = ReadPrnGUIDKey(printer);

                        }
                        else
                        {
                            hFile = CreateFileW(printer, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, new SafeFileHandle(IntPtr.Zero, true));

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only "ERR:" exceptions from the USB lookup pass up; others leave hFile as it
                    // was.
                    if (ex.Message.StartsWith("ERR:"))
                        throw;
                }
                // CreateFileW fails with an invalid handle, not null, so hFile is null only for an
                // empty name, a USB lookup without a handle or a dropped exception; then LPT1 is
                // tried.
                if (hFile == null)
                { //Plan B on problems
                    hFile = CreateFileW("LPT1", GENERIC_ALL, 0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, new SafeFileHandle(IntPtr.Zero, true));
                }
            }
            catch (Exception oe)
            {
                // The rethrown exception puts the printer name before the original "ERR:" message;
                // other exceptions are swallowed and the current hFile, possibly null, is
                // returned.
                if (oe.Message.StartsWith("ERR:"))
                    throw new Exception(printer + "," + Environment.NewLine + oe.Message);
            }
            return hFile;
        }

        /// <summary>
        /// 中文转ESC/POS编码
        /// </summary>
        /// <param name="strOutputData"></param>
        /// <returns></returns>
        public static string TransESpos(string strOutputData)
        {
            //西班牙语特殊字符：ñ á é í ó ú ¡ ¿ 等
            // The order of these calls does not matter, because the replacement text only holds
            // ASCII and never one of the searched characters. Characters not listed, such as the
            // capital accented vowels, pass through unchanged.
            strOutputData = ConvertESTo437(strOutputData, "á", 64, 11);//@
            strOutputData = ConvertESTo437(strOutputData, "é", 94, 11);//^
            strOutputData = ConvertESTo437(strOutputData, "í", 123, 11);//{
            strOutputData = ConvertESTo437(strOutputData, "ó", 125, 11);//}
            strOutputData = ConvertESTo437(strOutputData, "ú", 126, 11);//~
            strOutputData = ConvertESTo437(strOutputData, "ñ", 124, 11);//|
            strOutputData = ConvertESTo437(strOutputData, "Ñ", 92, 11);//\
            strOutputData = ConvertESTo437(strOutputData, "¡", 91, 11);//[
            strOutputData = ConvertESTo437(strOutputData, "¿", 93, 11);//]
            strOutputData = ConvertESTo437(strOutputData, "ç", 92, 1);
            strOutputData = ConvertESTo437(strOutputData, "ü", 126, 9);//~
            strOutputData = ConvertESTo437(strOutputData, "Ü", 94, 9);//^
            return strOutputData;
        }
        /// <summary>
        /// 替换ESC代码 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <param name="codepageint"></param>
        /// <returns></returns>
        public static string ConvertESTo437(string text, string oldValue, int newValue, int codepageint = 11)
        {
            // codepageint is the n of ESC R: the Spanish entries use 11, ç uses 1, ü and Ü use 9.
            string codepage = Chr(codepageint);
            // Each match becomes ESC R n, the replacement character, ESC R NUL: "á" turns into ESC
            // R Chr(11) "@" ESC R Chr(0), six characters for one, and the printer is back on set 0
            // after every replaced character.
            return text.Replace(oldValue, ESC + "R" + codepage + Chr(newValue) + ESC + "R" + NUL);
        }

        //ESC R   指定国际字符集    1BH  52H  n   打印机初始化或执行 ESC @ 命令时，选择字符集为 USA 。
        /// <summary>
        /// 将 ASCII 代码字节（ 0 到 255 ）转换为对应的
        /// 字符。
        /// </summary>
        /// <param name="AsciiCode">0 至 255 之间的字节（8 位）数值。.</param>
        /// <returns><see cref="System.String"/> ，包含由 ASCII 代码
        /// 指定的字符。.</returns>
        public static string Chr(int AsciiCode) => Convert.ToChar(AsciiCode).ToString();


        /// <summary>
        /// 小票打印
        /// </summary>
        /// <param name="commands">指令或数据</param>
        /// <param name="printer">语言指令</param>
        /// <returns></returns>
        public static string SocketPrn(string commands, string printer, int port = 9100, byte[] buffer = null)
        {
            try
            {
                if (printer.IndexOf(@":", System.StringComparison.Ordinal) > 0)
                {
                    // The text after the first ':' becomes the port.
                    port = Convert.ToInt32(printer.Split(':')[1]);
                    // A non-numeric port makes Convert.ToInt32 throw, and the catch turns it into
                    // an ERR result with that exception's HResult.
                    printer = printer.Split(':')[0];
                }//如果是域名则
                // Names that fail IsCorrectIP are resolved through DNS and the first returned
                // address is used without a ping; names that pass are pinged first.
                IPEndPoint ep = null;
                if (!IsCorrectIP(printer))
                {
                    IPHostEntry ipHost = Dns.GetHostEntry(printer);
                    IPAddress[] arrIpAddr = ipHost.AddressList;
                    ep = new IPEndPoint(arrIpAddr[0], port);
                }
                else
                {
                    //探测网络打印机的连通问题
                    var status = PingIP(printer); //Ping同步实现此功能 
                    if (status == IPStatus.Success)
                    {
                        ep = new IPEndPoint(IPAddress.Parse(printer), port);
                    }
                    else
                    {
                        // DestinationHostUnreachable gets a fixed message, other statuses such as
                        // TimedOut use the enum name, all under code 10001.
                        string message = status == IPStatus.DestinationHostUnreachable ? @"IP地址无法连通" : status.ToString();

                        return string.Format("ERR:code={0},message={1},printer={2}", 10001, message, printer);
                    }
                }
                using Socket s = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(ep);
                if (buffer != null)
                {
                    // Raw bytes such as a logo are sent before the commands, in the same order as
                    // ESC_POS_WriteD.
                    s.Send(buffer);
                }
                // Whitespace-only commands are not sent, while the buffer still is.
                if (!string.IsNullOrWhiteSpace(commands))
                {

                    s.Send(Encoding.GetEncoding("GB2312").GetBytes(commands));



                }
                s.Close();
                return "OK";
            }
            catch (Exception ex)
            {
                // The exception's HResult becomes the code, which keeps DNS, connect and send
                // failures apart from the 10001 ping result.
                return string.Format("ERR:code={0},message={1},printer={2}", ex.HResult, ex.Message, printer);
            }
        }
        /// <summary>
        /// 测试IP地址是否能进通
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static IPStatus PingIP(string host)
        {
            Ping ping = new Ping();

            // Ping.Send blocks until a reply or a timeout; a failed status is logged to the
            // console and returned like a success.
            PingReply pr = ping.Send(host);

            if (pr.Status != IPStatus.Success)

                Console.WriteLine(string.Format("Ping 地址: {0} 失败 {1}",
                   pr.Address, pr.Status));
            return pr.Status;
        }
        /// <summary>
        ///  正则表达式匹配，判断是否检测正确IP
        /// </summary>
        /// <param name="strIP">要检测的IP字符串</param>
        /// <returns></returns>
        public static bool IsCorrectIP(string strIP)
        {
            string pattern = @"(\d{1,2}|1 \d\d|2[0-4]\d|25[0-5])\.(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\.(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\.(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])";
            return System.Text.RegularExpressions.Regex.IsMatch(strIP, pattern);
        }
        /// <summary>
        /// 正则表达式匹配，判断是否检测正确IP
        /// </summary>
        ///<param name="strIP">要检测的IP字符串</param>  
        ///<returns></returns>
        public static bool IsValidIP(string strIP)
        {
            // The pattern is only a first filter; the parts are checked numerically below, and
            // int.Parse throws for a part that is not a number.
            if (System.Text.RegularExpressions.Regex.IsMatch(strIP, @"[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}"))
            {
                //按.分开每一位进行验证
                string[] ip4 = strIP.Split(new[] { '.' });
                if (ip4.Length == 4 || ip4.Length == 6)
                {
                    if (int.Parse(ip4[0]) < 256 && int.Parse(ip4[1]) < 256 && int.Parse(ip4[2]) < 256 && int.Parse(ip4[3]) < 256)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 小票打印
        /// </summary>
        /// <param name="titleBig1"></param>
        /// <param name="title1"></param>
        /// <param name="txt1"></param>
        /// <param name="total1"></param>
        /// <param name="foot1"></param>
        /// <param name="CFG_Printer1"></param>
        /// <param name="port1"></param>
        /// <returns></returns>

        public static string Prn_txt(string titleBig1, string title1, string txt1, string total1, string foot1, string CFG_Printer1, string port1 = "9100", bool footOption = false, bool totalOption = false, bool PrintCookFontSize = false,bool beep=false)
        {
            try
            {
                // The shared buffer is cleared and Initialize adds ESC @, so each ticket starts
                // with a printer reset; a second caller building a ticket at the same time would
                // write into the same buffer.
                OutputData = "";
                Initialize();
                if (beep)
                {
                    OutputData += Beep(3, 1);
                }
                // A section is added only when its text is non-empty; a null argument throws on
                // Length and ends in the catch below.
                if (titleBig1.Length > 0)
                    Titlebig(titleBig1);
                if (title1.Length > 0)
                    Title(title1);
                if (txt1.Length > 0)
                    Txt(txt1);
                if (total1.Length > 0)
                {
                    // totalOption picks the smaller total, 1x2 instead of 2x2; for the foot,
                    // footOption wins over PrintCookFontSize when both are set.
                    if (totalOption)
                        TotalMin(total1);
                    else
                        Total(total1);
                }
                if (foot1.Length > 0)
                {
                    if (footOption)
                    {
                        FootCenter(foot1);
                    }
                    else
                    if (PrintCookFontSize)
                    {
                        FootBig(foot1);
                    }
                    else
                        Foot(foot1);
                }
                // Feed(4) adds ESC d 4, then Cut() appends GS V with CUT_FULL and 3.
                Feed(4);
                Cut();
                // CFG_Printer1 goes through ESC_POS_Write, which decrypts it, applies TransESpos
                // and picks the route.
                string rev = Printer_ESC_POS.ESC_POS_Write(OutputData, CFG_Printer1);
                // Any result not starting with "ERR:" counts as success; an ERR result is returned
                // unchanged.
                if (!rev.StartsWith("ERR:"))
                    return "Print sucess!";
                return rev;
            }
            catch (Exception ex)
            {
                return "Couldn't print to this printer: " + ex.Message + Printer_ESC_POS.CRLF;
            }
        }
        /// <summary>
        /// 弹开接钱
        /// </summary>
        /// <returns></returns>
        public static string Prn_pulse(string printer)
        {
            try
            {
                Initialize();
                printer = EncryptTools.Decrypt(printer, true);
                // Sends ESC B 1 2, then ESC p '0' 60 120: pin 0 with the times 120 and 240 halved.
                string rev = ESC_POS_Write(Beep(1, 2) + Pulse(0, 120, 240), printer);
                if (!rev.StartsWith("ERR:"))
                    return "pulse sucess!";
                return rev;
            }
            catch (Exception ex)
            {
                return string.Format("ERR:code={0},message={1},printer={2}", ex.HResult, ex.Message, printer);
            }
        }
        /// <summary>
        /// 蜂鸣警报声
        /// </summary>
        /// <returns></returns>
        public static string Prn_Beep(string printer)
        {
            try
            {
                Initialize();
                // ESC B with 3 beeps of length 1.
                string rev = ESC_POS_Write(Beep(3, 1), printer);
                if (!rev.StartsWith("ERR:"))
                    return "Beep sucess!";
                return rev;
            }
            catch (Exception ex)
            {
                return string.Format("ERR:code={0},message={1},printer={2}", ex.HResult, ex.Message, printer);
            }
        }
        /// <summary>
        /// Being async void, it cannot be awaited; the work runs on a pool thread: a beep, a
        /// two-second pause, then a sample ticket with Spanish characters through Prn_txt.
        /// </summary>
        public async static void 测试网络打印机()
        {
            System.Console.WriteLine("-1.Start 测试网络打印机");
            var ads = await Task.Run(() =>
            {
                //打印机测试
                Thread.Sleep(100);
                Prn_Beep("192.168.1.232");
                Thread.Sleep(2000);
                Prn_txt("Print test", "小票打印测试", "支持西班牙语特殊字符 ñ Ñ á é í ó ú Á É Í Ó Ú", "99.56", "Thank you", "192.168.1.232", "9100", false, false, false,true);
                return "-1.测试网络打印机完成";
            });
            System.Console.WriteLine(ads);
        }
        /// <summary>
        /// ESC @  初始化打印机   1BH  40H       清除打印缓冲区中的数据，并把除了默认值以外的参数设置成上一次被设置过的值。
        /// </summary>
        public static void Initialize()
        {
            // Appended rather than assigned, so the reset lands after whatever OutputData already
            // holds.
            OutputData = OutputData + ESC + "@";
        }
        public static string InitializeD() => ESC + "@";
        /// <summary>
        /// ESC !  选择打印模式 1BH  21H  n  设置字符打印模式，n的数值范围是从0到255 。用于设置字体，上下划线，加粗，倍高，倍宽。是一个组合命令
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static string SelectPrintModeD(int mode = 0) => ESC + "!" + Chr(mode);

        /// <summary>
        /// Mode 0 clears every ESC ! style bit; Title and Txt use it to switch emphasis off.
        /// </summary>
        public static void SelectPrintMode(int mode = 0)
        {
            OutputData += SelectPrintModeD(mode);
        }
        /// <summary>
        /// ESC E n sets emphasis separately from the emphasis bit of ESC !.
        /// </summary>
        public static string SetTextBold(int mode = 1) => ESC + "E" + Chr(mode);
        /// <summary>
        /// 设置打印机字体大小
        /// </summary>
        /// <param name="CompanyName"></param>
        /// <param name="prn_LPTFont"></param>
        /// <returns></returns>
        public static string SetFontSize(string CompanyName, int prn_LPTFont)
        {
            // Prints CompanyName at GS ! size prn_LPTFont on its own line, then GS ! 0 restores
            // normal size, so the size change covers only that line.
            return GS + Chr(0x21) + Chr(prn_LPTFont) + CompanyName + CRLF + GS + Chr(0X21) + Chr(0);
        }
        /// <summary>
        ///  GS !
        ///  字符宽度高度放大
        /// </summary>
        /// <param name="widthMultiplier"></param>
        /// <param name="heightMultiplier"></param>
        /// <returns></returns>
        public static string SetTextSizeD(int widthMultiplier, int heightMultiplier)
        {
            // Width goes in the high nibble and height in the low nibble, each as multiplier minus
            // one: (2,2) gives 17, (1,2) gives 1, (2,3) gives 18, (1,1) gives 0.
            int charOut = 16 * (widthMultiplier - 1) + (heightMultiplier - 1);
            return GS + "!" + Chr(charOut);
        }

        public static void SetTextSize(int widthMultiplier, int heightMultiplier)
        {
            OutputData += SetTextSizeD(widthMultiplier, heightMultiplier);
        }
        /// <summary>
        /// ESC a   对齐方式 1BH  61H  n     配置对齐方式
        /// </summary>
        /// <param name="justification"></param>
        /// <returns></returns>
        public static string SetJustificationD(int justification = JUSTIFY_LEFT) => ESC + "a" + Chr(justification);
        //* 注意，此指令必須在列印行首才有效 
        //* <ESC> a n 
        //* "0 - 靠左對齊 
        //* "1 - 置中對齊 
        //* "2 - 靠右對齊 
        public static void SetJustification(int justification = JUSTIFY_LEFT)
        {
            OutputData += SetJustificationD(justification);
        }

        /// <summary>
        /// Prints the specified line of text.
        /// </summary>
        /// <param name="text1">Text to print.</param>
        public static void Text(string text1)
        {
            // Text is appended unchanged; line breaks come from the Trans calls in the section
            // methods.
            OutputData += text1;
        }
        /// <summary>
        /// One-argument calls such as CutD(1) resolve to this overload, because C# prefers the
        /// candidate that needs no default filled in, so they send GS V m with no count byte.
        /// </summary>
        public static string CutD(int mode = 1) => GS + "V" + Chr(mode);
        /// <summary>
        /// 切纸
        /// </summary>
        public static string CutD(int mode = CUT_FULL, int lines = 3) => GS + "V" + Chr(mode) + Chr(lines);

        /// <summary>
        /// Appends GS V mode lines; the defaults give CUT_FULL and 3.
        /// </summary>
        public static void Cut(int mode = CUT_FULL, int lines = 3)
        {
            OutputData += CutD(mode, lines);
        }
        /// <summary>
        /// 进纸
        /// </summary>
        /// <param name="lines"></param>
        public static string FeedD(int lines = 1)
        {
            // A count of 1, 0 or below sends a single LF; larger counts use ESC d n, so Feed(4)
            // gives ESC d 4.
            if (lines <= 1)
            {
                return LF;
            }

            return ESC + "d" + Chr(lines);
        }
        public static void Feed(int lines = 1)
        {
            OutputData += FeedD(lines);
        }

        /// <summary>
        /// Leaves emphasis and double height (GS ! 1) on after the text and resets only
        /// justification; Title sets its own mode and size, while Txt does not set the size, so
        /// with an empty title the body prints in this style.
        /// </summary>
        public static void Titlebig(string text1)
        {


            //Set the emphasized text style
            SelectPrintMode(MODE_EMPHASIZED);

            //Set the font size
            SetTextSize(1, 2);

            //Center the text
            SetJustification(JUSTIFY_CENTER);

            //Print the content
            Text(Trans(text1));

            //Reset the text style
            SetJustification(JUSTIFY_LEFT);
        }
        /// <summary>
        /// 打印头
        /// </summary>
        /// <param name="text1"></param>
        public static void Title(string text1)
        {
            //Set the emphasized text style
            SelectPrintMode(MODE_EMPHASIZED);

            //Set the font size
            SetTextSize(1, 1);

            //Center the text
            SetJustification(JUSTIFY_CENTER);

            //Print the content
            Text(Trans(text1));

            //Reset the text style
            SelectPrintMode(0);


            // Justification returns to left, so later sections start left-aligned unless they set
            // their own.
            SetJustification(JUSTIFY_LEFT);
        }
        public static void Txt(string text1)
        {
            // The literal "\\n" is a backslash and an n, which Trans turns into CRLF, so the body
            // starts on a new line; the mode is reset only after the text, so emphasis left on by
            // Titlebig still applies to the body.
            Text(Trans("\\n" + text1));
            SelectPrintMode(0);
        }
        public static void Total(string text1)
        {
            // 2x2 size (GS ! 17), right-aligned, then back to left; each foot variant sets its own
            // size afterwards.
            SetTextSize(2, 2);
            SetJustification(JUSTIFY_RIGHT);
            Text(Trans("\\n" + text1));
            SetJustification(JUSTIFY_LEFT);
        }


        public static void Foot(string text1)
        {
            // 1x2 size (GS ! 1); justification is whatever the previous section left, which is
            // left after Total or TotalMin.
            SetTextSize(1, 2);
            Text(Trans("\\n" + text1));
        }
        public static void FootBig(string text1)
        {
            // GS ! 18: double width, triple height.
            SetTextSize(2, 3);
            Text(Trans("\\n" + text1));
        }
        public static void TotalMin(string text1)
        {
            SetTextSize(1, 2);
            SetJustification(JUSTIFY_RIGHT);
            Text(Trans("\\n" + text1));
            SetJustification(JUSTIFY_LEFT);
        }
        public static void FootCenter(string text1)
        {
            // Justification stays centered after the text; in Prn_txt only the feed and cut
            // follow.
            SetJustification(JUSTIFY_CENTER);
            SetTextSize(1, 1);
            Text(Trans("\\n" + text1));
        }


        public static string Trans(string text)
        {
            // Order matters: text with two backslashes and n is replaced before the one-backslash
            // form; otherwise a\\nb would keep a stray backslash before the CRLF. With this order
            // it becomes a, CRLF, b.
            text = text.Replace("<br>", CRLF).Replace("\\\\n", CRLF).Replace("\\n", CRLF);
            return text;
        }
        //可以让钱箱、喇叭或蜂鸣器打印机工作 
        //ESC p   m t1 t2 以指定的脉冲开放钱箱 1BH 70H m t1 t2 。此指令的作用是通过将 m 引脚变为高电平
        //持续 t1* 2 ms ，然后低电平持续 t2*2 ms 将脉冲信号输出到连接到打印机插头的钱箱或蜂鸣器。
//Pulse command:  ESC p m t1 t2
//Notes: Sends a voltage pulse to pin m (0, 1). The pulse ON time is t1 × 2 ms, and OFF time is t2 × 2 ms. 
//       This function can be used to open the cash drawer

        public static string Pulse(int pin = 0, int on_ms = 120, int off_ms = 240)
        {
            // ESC + 'p' is string plus char, so 'p' is appended as a character. The pin goes out
            // as 48 + pin and both times are halved with integer division: the defaults 120 and
            // 240 become 60 and 120, and an odd value loses its remainder.
            return ESC + 'p' + Chr(pin + 48) + Chr(on_ms / 2) + Chr(off_ms / 2);
        }


        /// <summary>
        /// 蜂鸣器
        /// </summary>
        /// <param name="numberOfBeeps1to9"></param>
        /// <param name="lengthOfSound1to9"></param>
        /// <returns></returns>
        public static string Beep(int numberOfBeeps1to9 = 3, int lengthOfSound1to9 = 1)
        {
            // Count and length go out as raw bytes after ESC B; Prn_txt and PrintTicketEscpos use
            // 3 and 1.
            return ESC + "B" + Chr(numberOfBeeps1to9) + Chr(lengthOfSound1to9);
            //  Beep Command: ESC B <count (1~9)> <time (1~9)>
            //          Notes: Controls the printer’s buzzer, the argument n specifies the number of beep.

        }

        /// <summary>
        /// 构建有一个小票打印格式
        /// </summary>
        /// <param name="Details"></param>
        /// <returns></returns>
        public static string PrintTicketEscpos(string printer, string Details, DateTime date1, DateTime date2, bool TaxNoWW, string PrinterType = "SPR-350", int PrnOneLineWords = 42, int prn_LPTFont = 42, bool prnTicketFootNvLogo = false, int PrnHead = 0, object multi_leng_str = null,
                string barcodeNo = "", bool TicketPrintHead1 = false, bool PrnHead1 = false, bool PrnHead2 = false, bool PrnHead2WhenFac = false, bool PrnNifAlways = false, bool ValeUseOtherTicket = false, int NumericUpDownEndTicket = 4, bool PrintLogo = false, bool PrintLogoFoot = false, bool beep = true)
        {


            printer = EncryptTools.Decrypt(printer, true);//解密

            // Header fields are read by fixed position from the shared TitleString array, so its
            // 13 entries must keep this order; entries 2 and 3 are joined by a space into the
            // tax-id line.
            string PrinterName = TitleString[0];
            string PrinterName1 = TitleString[1];
            string Name = TitleString[2] + " " + TitleString[3];
            string Address = TitleString[4];
            string City = TitleString[5];
            string Region = TitleString[6];
            string Postalcode = TitleString[7];
            string Phone = TitleString[8];
            string Fax = TitleString[9];
            string foot_txt = TitleString[10];
            string foot_txt1 = TitleString[11];
            string foot_txt2 = TitleString[12];
            String ostr_datetime1 = "";
            String ostr_date2 = "";
            String tmpTimeTxt = $"  {DateTime.Now:hh:mm}";
            try
            {
                // Day and month are not padded: day 5 of month 3 shows as 5-3- followed by the
                // four-digit year.
                ostr_datetime1 = date1.ToString("d-M-yyyy");
                ostr_date2 = date2.ToString("d-M-yyyy");
            }
            catch (Exception ex)
            {
                // ignored
            }

            if (ostr_datetime1.IndexOf("0:00") > 0)
            {
                //不需要显示年月日
                ostr_datetime1 = ostr_datetime1.Replace("0:00", tmpTimeTxt);//
                ostr_date2 = ostr_date2.Replace("0:00", tmpTimeTxt);
            }

            try
            {
                string ticket = InitializeD();
                if (beep)
                {
                    ticket += Beep(3, 1);
                }

                string l1 = "";
                // Separator lines are PrnOneLineWords characters wide; the default 42 gives 42 '='
                // signs for l2.
                l1 = l1.PadRight(PrnOneLineWords, '-');
                string l2 = "";
                l2 = l2.PadRight(PrnOneLineWords, '=');


                try
                {
                    // Without TicketPrintHead1 the style is forced to 5, which the switch treats
                    // as no header; only the blank line after the switch remains.
                    if (!TicketPrintHead1)
                    {
                        PrnHead = 5;
                    }
                    // 0 prints the full header, 1 only the names, 2 the names and the tax line; 5
                    // and any unlisted value add nothing.
                    switch (PrnHead)
                    {
                        case 0:
                            if (PrnHead1)
                                ticket += SetFontSize(PrinterName, prn_LPTFont);

                            // The second name prints when PrnHead2 is set; if PrnHead2WhenFac is
                            // also set, it prints only when TaxNoWW is true.
                            if (PrnHead2)
                                if (PrnHead2WhenFac)
                                {
                                    if (TaxNoWW)
                                    {
                                        if (!string.IsNullOrEmpty(PrinterName1))
                                            ticket += PrinterName1 + CRLF;
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(PrinterName1))
                                        ticket += PrinterName1 + CRLF;
                                }
                            // The tax-id line prints for TaxNoWW tickets or when PrnNifAlways is
                            // set.
                            if (TaxNoWW || PrnNifAlways)
                            {
                                ticket += Name + CRLF;
                            }

                            ticket += Address + "," + City + CRLF;
                            ticket += Postalcode + " " + Region+ CRLF;

                            try
                            {
                                // Phone and fax share one line, and the CRLF after them ends it
                                // even when both are empty.
                                if (Phone.Length != 0)
                                    ticket += "Tel_txt: " + Phone;
                            }
                            catch (Exception ex)
                            {
                                // ignored
                            }

                            try
                            {
                                if (Fax.Length != 0)
                                    ticket += "  Fax_txt: " + Fax;
                            }
                            catch (Exception ex)
                            {
                                // ignored
                            }
                            ticket += CRLF;

                            ticket += l2 + CRLF;
                            ticket += "date_txt: " + ostr_datetime1;
                            // When the two dates format differently, the time text is stripped
                            // from the ticket and " - " plus the second date follows, printing a
                            // range.
                            if (ostr_datetime1 != ostr_date2)
                            {
                                ticket = ticket.Replace(tmpTimeTxt, "") + "  -  " + ostr_date2;
                            }
                            break;
                        case 1:
                            //字体大小
                            if (PrnHead1)
                                ticket += GS + Chr(0x21) + Chr(prn_LPTFont) + PrinterName + CRLF + GS + Chr(0X21) + Chr(0);

                            if (PrnHead2)
                            {
                                if (PrnHead2WhenFac)
                                {
                                    if (TaxNoWW)
                                    {
                                        if (!string.IsNullOrEmpty(PrinterName1))
                                        ticket += PrinterName1 + CRLF;
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(PrinterName1))
                                        ticket += PrinterName1 + CRLF;
                                }
                            }

                            break;
                        case 2:
                            //字体大小
                            if (PrnHead1)
                                ticket += GS + Chr(0x21) + Chr(prn_LPTFont) + PrinterName + CRLF + GS + Chr(0X21) + Chr(0);

                            if (PrnHead2)
                            {
                                if (PrnHead2WhenFac)
                                {
                                    if (TaxNoWW)
                                    {
                                        if (!string.IsNullOrEmpty(PrinterName1))
                                            ticket += PrinterName1 + CRLF;
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(PrinterName1))
                                        ticket += PrinterName1 + CRLF;
                                }
                            }

                            if (TaxNoWW || PrnNifAlways)
                            {
                                ticket += Name + CRLF;
                            }

                            break;
                        case 5:
                            break;
                    }
                    ticket += CRLF;//空一行
                    /*********正文**************/
                }
                catch (Exception ex)
                {
                }
                //需要时打印条码
                if (barcodeNo.Length > 0)
                {
                    // A barcode is added only when Details holds a marker: "No.ser" adds CODE128
                    // after GS H '2', "NO.COD." also adds GS w 2 first, and both markers together
                    // add two barcodes. The length byte counts barcodeNo plus the bytes 123 and
                    // 66.
                    if (Details.IndexOf("No.ser") != -1)
                        Details += CRLF + GS + "H2" + GS + "k" + Chr(BARCODE_CODE128) + Chr(barcodeNo.Length + 2) + Chr(123) + Chr(66) + barcodeNo;
                    if (Details.IndexOf("NO.COD.") != -1)
                        Details += CRLF + GS + "H2" + GS + "w" + Chr(2) + GS + "k" + Chr(BARCODE_CODE128) + Chr(barcodeNo.Length + 2) + Chr(123) + Chr(66) + barcodeNo;

                    if (!ValeUseOtherTicket)//不要有打印2张纸
                        barcodeNo = "";
                }
                // Shared static text used once: it prints on the next ticket and is cleared at
                // once, so a later ticket does not repeat it.
                if (ParkingBarcodeExitTxt.Length > 0)
                {
                    Details += CRLF + GS + "H2" + GS + "w" + Chr(2) + GS + "k" + Chr(BARCODE_CODE128) + Chr(ParkingBarcodeExitTxt.Length + 2) + Chr(123) + Chr(66) + ParkingBarcodeExitTxt;
                    ParkingBarcodeExitTxt = "";
                }
                ticket += Details + CRLF;//正文+尾端空1行

                string Prn_Lines = "";
                try
                {
                    // The loop runs NumericUpDownEndTicket + 1 times: the default 4 adds five
                    // CRLFs, zero adds one, a negative count adds none.
                    for (int i = 0; i <= NumericUpDownEndTicket;)
                    {
                        Prn_Lines += CRLF;
                        i += 1;
                    }
                }
                catch
                {
                }
                ticket += Prn_Lines;

                // The NV logo command goes after the blank lines and before the cut.
                if (prnTicketFootNvLogo)
                    ticket = PrnNVlogo(ticket);

                // The cut is added only when PrintLogo is false, as two CRLFs and CutD(1), which
                // is the one-argument GS V 1.
                if(!PrintLogo&& !PrintLogo)
                ticket = ticket + "\r\n\r\n" + CutD(1);//末尾必须有 ESC CRLF ESC CRLF 才会切纸 

                // With PrintLogo set, ESC_POS_Write loads logo.jpg into the buffer, which goes out
                // before the ticket text on the socket and device routes.
                return Printer_ESC_POS.ESC_POS_Write(ticket, printer, false, null, PrintLogo, PrintLogoFoot);
            }
            catch (Exception ex)
            {
                // Any exception while building becomes an ERR result carrying its HResult and
                // message.
                return string.Format("ERR:code={0},message={1},printer={2}", ex.HResult, ex.Message, printer);
            }
        }

        /// <summary>
        /// Loads a image from a file and prints it on the printer.
        /// </summary>
        /// <param name="bitmapPath"></param>
        /// <param name="image"></param>
        public void PrintImage(string bitmapPath, Bitmap image = null)
        {
            // Needs an existing Bitmap or the path of an existing file; with neither the method
            // returns without output.
            if (image == null && !File.Exists(bitmapPath)) return;
            if (image == null) image = new Bitmap(bitmapPath);
            int width = image.Width, height = image.Height;
            var pixels = new byte[width, height];  // pixels[x, y], set to 1 for black dot.
            // Only a width of exactly 384 px is accepted.
            if (width != 384 || height > 65635)
                throw new Exception("Image width must be 384px, height cannot exceed 65635px.");
            for (int y = 0; y < image.Height; y++)
            {
                // Each byte holds 8 horizontal pixels with the leftmost in bit 0, and a pixel is
                // black when its brightness is below 0.5; a 384 px row gives 48 bytes in
                // pixels[0..47, y].
                for (int x = 0; x < image.Width / 8; x++)
                {
                    pixels[x, y] = 0;
                    for (byte b = 0; b < 8; b++)
                        if (image.GetPixel(x * 8 + b, y).GetBrightness() < 0.5f)
                            pixels[x, y] += (byte)(1 << b);
                }
            }
            _writeByte(0x12); // DC2
            _writeByte(0x76); // v
            // The height follows as low then high byte: 300 rows give 44 and 1.
            _writeByte((byte)(height & 255));
            _writeByte((byte)(height >> 8));
            for (int row = 0; row < height; row++)
            {
                // Each row waits 100 ms before its bytes, so a 300-row image takes at least 30
                // seconds.
                System.Threading.Thread.Sleep(100);
                for (int col = 0; col < width / 8; col++)
                    _writeByte(pixels[col, row]);
            }
        }
        /// <summary>
        /// 读取图片的点阵数据
        /// </summary>
        /// <param name="bmpFileName"></param>
        /// <returns></returns>
        public static BitmapData GetBitmapData(string bmpFileName)
        {
            using (var bitmap = (Bitmap)Image.FromFile(bmpFileName))
            {
                var threshold = 127;
                var index = 0;
                double multiplier = 570; // this depends on your printer model. for Beiyang you should use 1000
                // Every image is scaled to 570 dots wide: a 285 x 100 image gets scale 2.0 and
                // becomes 570 x 200, so dots holds 114000 bits.
                double scale = multiplier / bitmap.Width;
                var xheight = (int)(bitmap.Height * scale);
                var xwidth = (int)(bitmap.Width * scale);
                var dimensions = xwidth * xheight;
                var dots = new BitArray(dimensions);

                for (var y = 0; y < xheight; y++)
                {
                    for (var x = 0; x < xwidth; x++)
                    {
                        // Nearest-neighbour sampling: each output dot reads the source pixel at
                        // its position divided by scale, truncated.
                        var _x = (int)(x / scale);
                        var _y = (int)(y / scale);
                        var color = bitmap.GetPixel(_x, _y);
                        // Weighted luminance 0.3, 0.59 and 0.11 is compared against 127; darker
                        // pixels become black dots.
                        var luminance = (int)(color.R * 0.3 + color.G * 0.59 + color.B * 0.11);
                        // Dots are stored row by row, so dot (x, y) sits at y * width + x, the
                        // layout GetImageBytes reads.
                        dots[index] = (luminance < threshold);
                        index++;
                    }
                }

                return new BitmapData()
                {
                    Dots = dots,
                    Height = (int)(bitmap.Height * scale),
                    Width = (int)(bitmap.Width * scale)
                };
            }
        }
        /// <summary>
        /// ISO-8859-1 turns each image byte into a char of the same value, so the bytes can travel
        /// inside a command string.
        /// </summary>
        public static string GetLogo(string bitmapPath)
        {
            if (!File.Exists(bitmapPath)) return null;
            return Encoding.GetEncoding("iso-8859-1").GetString(GetImageBytes(bitmapPath));
        }
        public static byte[] GetLogoBytes(string bitmapPath)
        {
            // Returns null when the file is missing.
            if (!File.Exists(bitmapPath)) return null;
            return GetImageBytes(bitmapPath);
        }
        /// <summary>
        /// 将图片转换成字节数组
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        public static byte[] GetImageBytes(string imagePath)
        {
            var data = GetBitmapData(imagePath);
            BitArray dots = data.Dots;
            // BitConverter uses machine byte order; on little-endian Windows width[0] is the low
            // byte and width[1] the high byte, so 570 gives 58 and 2.
            var width = BitConverter.GetBytes(data.Width);
            //生成一个内存流
            using (var stream = new MemoryStream())
            //打开一个二进制写入流
            using (var w = new BinaryWriter(stream))
            {
                // BinaryWriter writes these ASCII chars as single bytes. ESC @ resets the printer
                // and ESC 3 24 sets the line spacing to the 24-row band height, so consecutive
                // bands stack without gaps.
                w.Write((char)0x1B);
                w.Write('@');
                w.Write((char)0x1B);
                w.Write('3');
                w.Write((byte)24);
                // The image goes out in bands of 24 rows; a 200-row image has bands starting at 0,
                // 24 and so on up to 192, nine in all.
                for (int y = 0; y < data.Height; y += 24)
                {
                    w.Write((char)0x1B);
                    w.Write('*'); // bit-image mode   位图模式
                    w.Write((byte)33); // 24-dot double-density   24点
                    w.Write(width[0]); // width low byte  设置图像的宽度
                    w.Write(width[1]); // width high byte  设置图像的宽度
                    for (int x = 0; x < data.Width; ++x)
                    {
                        // For each column, three bytes cover the band's 24 rows, eight rows per
                        // byte with the top row in the highest bit.
                        for (int k = 0; k < 3; ++k)
                        {
                            byte b = 0;
                            for (int i = 0; i < 8; ++i)
                            {
                                // Because y is a multiple of 24, (y / 8 + k) * 8 + i equals y + 8k
                                // + i, the row number; index then picks that row's dot in column
                                // x.
                                int byteIndex = (y / 8 + k) * 8 + i;
                                int index = byteIndex * data.Width + x;
                                bool v = false;
                                // Rows below the image fall outside dots and print white, padding
                                // the last band.
                                if (index < dots.Length)
                                {
                                    v = dots[index];
                                }
                                //一个字节有8位，分成8个步骤
                                b |= (byte)((v ? 1 : 0) << (7 - i));
                            }
                            //输出一个字节
                            w.Write(b);
                        }
                    }
                    //输出完一行
                    w.Write('\n');
                }
                //输出完一幅图像
                w.Write((char)0x1B);
                // Line spacing is set to 30 for whatever prints after the image.
                w.Write('3');
                w.Write((byte)30);
                w.Flush();
                return stream.ToArray();
            }
        }
        /// <summary>
        /// 用32位连接打印机读取其端口名
        /// </summary>
        /// <param name="UsbName"></param>
        /// <returns></returns>
        public static SafeFileHandle ReadPrnGUIDKey_Win7(string UsbName)
        {
            try
            {
                string usbKey = UsbName;
                string PrnPort = "";
                // The search text is the ##?# form of the instance path with every backslash
                // turned into '#': USB\VID_X&PID_Y\Z becomes ##?#USB#VID_X&PID_Y#Z.
                UsbName = "##?#" + UsbName.Replace("\\", "#");
                // The key is opened writable, which needs administrator rights; a refusal or a
                // missing key throws and ends in the ERR administrator message.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\DeviceClasses", true);
                if (key.SubKeyCount > 0)
                {
                    string[] subKeys = key.GetSubKeyNames();
                    for (int i = 0, loopTo = subKeys.GetLength(0) - 1; i <= loopTo; i++)
                    {
                        // Closing at the top of each pass releases the previous key, starting with
                        // the DeviceClasses root, whose subkey names were already read.
                        key.Close();
                        key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\DeviceClasses\" + subKeys[i], true);
                        if (key.SubKeyCount > 0)
                        {
                            string[] subKeys1 = key.GetSubKeyNames();
                            for (int i1 = 0, loopTo1 = subKeys1.GetLength(0) - 1; i1 <= loopTo1; i1++)
                            {
                                // Every entry whose name contains the search text is tried: its
                                // '#' subkey's SymbolicLink is opened with GENERIC_ALL, and the
                                // first valid handle is returned.
                                if (subKeys1[i1].IndexOf(UsbName) != -1)
                                {
                                    string valuenames = key.Name + @"\" + subKeys1[i1] + @"\#";
                                    PrnPort = Microsoft.Win32.Registry.GetValue(valuenames, "SymbolicLink", "")?.ToString();
                                    SafeFileHandle reval = null;
                                    try
                                    {
                                        reval = CreateFileW(PrnPort ?? "", GENERIC_ALL, 0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, new SafeFileHandle(IntPtr.Zero, true));

                                        if (!reval.IsInvalid)
                                        {
                                            return reval;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                }
                            }
                        }
                    }
                }
                // If no interface entry gave a handle, the same SymbolicName lookup and '}' retry
                // as in ReadPrnGUIDKey follow.
                PrnPort = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + usbKey + @"\Device Parameters";
                PrnPort = Microsoft.Win32.Registry.GetValue(PrnPort, "SymbolicName", "")?.ToString(); //SymbolicName
                if (PrnPort == null)
                    return null;
                if (PrnPort.Length > 0)
                {
                    SafeFileHandle reval = null;
                    try
                    {
                        reval = CreateFileW(PrnPort, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, new SafeFileHandle(IntPtr.Zero, true));

                        if (reval.IsInvalid)
                        {
                            PrnPort = PrnPort.Substring(0, PrnPort.IndexOf("}") + 1);
                            reval = CreateFileW(PrnPort, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, new SafeFileHandle(IntPtr.Zero, true));
                            if (reval.IsInvalid)
                            {
                                return null;
                            }
                            else return reval;
                        }
                        else return reval;
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ERR:Use Administrator execute POS." + Environment.NewLine + "使用管理员权限执行本程序." + Environment.NewLine + ex.Message);
            }
            return null;
        }


        /// <summary>
        /// Rebuilt by each ListAllPorts call.
        /// </summary>
        public static List<string> LocalPorts = new List<string>();
        /// <summary>
        /// Set by callers and consumed by the next PrintTicketEscpos, which prints it as a CODE128
        /// barcode and clears it.
        /// </summary>
        public static string ParkingBarcodeExitTxt = "";
        /// <summary>
        /// Header texts read by fixed index in PrintTicketEscpos; readonly guards only the array
        /// reference, so callers can replace the entries.
        /// </summary>
        public static readonly string[] TitleString = new string[] { "CompanyName", "CompanyName2", "NIF:", "TaxNo", "Address", "City", "Region", "PostalCode", "Phone", "Fax", "foot_txt", "foot_txt2", "foot_txt3" };

        /// <summary>
        /// Result of GetBitmapData: Dots holds Width × Height bits, row by row, true for black.
        /// </summary>
        public class BitmapData
        {
            public BitArray Dots { get; set; }
            public int Height { get; set; }
            public int Width { get; set; }
        }
    }
}
