/*
 * Exposes printing, settings windows, cash device payment and self-update operations through a
 * COM-visible Bridge class. Print is the central router: PrintPacks, the object[] PrintBytes
 * overload and Amebridge all feed it, choosing among opening a cash drawer, TSC label printing and
 * ESC/POS output. Bridge and the static helpers share the static BridgeObject, label printer,
 * Config and CashDro service fields. The update path checks a remote listing for a newer build,
 * downloads it next to the running executable, swaps files and restarts.
 */
using DORVOLIO;
using DORVOLIO.Services;
using CashDro;
using AlleRia;
using AlleRia.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;


namespace BlazorHybrid.Win.Shared
{
    /// <summary>
    /// Deserialization target of the update-check endpoint; only Version and CreationTime are read,
    /// and CreationTime must parse with Convert.ToDateTime.
    /// </summary>
    public class CheckNewResponse { 
        public string Filename { get; set; }
        public string Version { get; set; }
        public string Size { get; set; }
        public string CreationTime { get; set; }
        public string LasFetch { get; set; }
    }
    public class LocalService
    {
        /// <summary>
        /// Static fields created once and shared by every Bridge instance and the static helpers
        /// below.
        /// </summary>
        public static BridgeObject obj = new BridgeObject();
        public static PrinterTsc Tsc = new PrinterTsc(); // 标签机
        public static Config Config = DORVOLIO.Services.Config.Create();
        public static CashDroServices dataService = CashDro.CashDroServices.Create();

        /// <summary>
        /// COM-visible with an auto-dual class interface, so its public methods can be invoked
        /// through COM late binding.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        [ComVisible(true)]
        public class Bridge
        {
            public string Func(string param) => $"Func返回 {param} {LocalService.obj.MacAddress}";
            /// <summary>
            /// The "OpenDrawer" check comes first, so that command opens the drawer even when
            /// printerName is "Label". A null printer name falls back to Config.PrinterName for the
            /// drawer and ESC/POS paths.
            /// </summary>
            public string Print(string printerName, string strOutputData)
            {
                string str = string.Empty;
                if (strOutputData == "OpenDrawer")
                {
                    str = Printer_ESC_POS.Prn_pulse(printerName ?? Config.PrinterName);
                } else if (printerName == "Label")
                {
                    if (Config.ActiveTscLabel)
                    {
                        // Fields are separated by '‰'. With exactly five fields, e.g. "A‰B‰C‰2‰D",
                        // it prints A, B, C, the current timestamp and D, with count 2. Any other
                        // count passes the raw array.
                        string[] strs = strOutputData.Split("‰".ToCharArray());
                        if (strs.Length == 5 )
                        {
                            // A non-integer fourth field leaves pnum at 0.
                            int.TryParse(strs[3], out int pnum);
                            str = Tsc.printBarCode(Config, strs[0], strs[1], strs[2], DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), strs[4], pnum);
                        } else
                        {
                            str = Tsc.printBarCode(Config, strs, null);
                        }
                    } else
                    {
                        str = "error: 标签机未启用";
                    }
                }
                else
                    str = Printer_ESC_POS.ESC_POS_Write(strOutputData, printerName ?? Config.PrinterName, false, null, Config.PrintLogo, Config.PrintLogoFoot);
                return str;
            }

            /// <summary>
            /// Expects a JSON array of PrintCommand objects and concatenates each Print result with
            /// a leading space. A literal "null" returns an error. An exception appends its message
            /// after any results already collected, so earlier prints are still reported.
            /// </summary>
            public string PrintPacks(string jsonString)
            {
                string str = string.Empty;
               


                try
                {
                    var cmds = JsonConvert.DeserializeObject<List<PrintCommand>>(jsonString);
                    if (cmds == null)
                    {
                        return "error: cmds is null";
                    }
                    foreach (var item in cmds)
                    {
                        str += " " + Print(item.Printer, item.Command);
                    }

                }
                catch (Exception ex)
                {
                    str += $" error:{ex.Message}";
                }
                                     

                return str;
            }


            /// <summary>
            /// Each element goes through Convert.ToByte, so values outside 0 to 255 throw. The
            /// UTF-8 text is then routed through Print, so drawer, label and fallback-printer
            /// handling apply.
            /// </summary>
            public string PrintBytes(string printerName, object[] obj)
            {
                var bytes = obj.Select(x => Convert.ToByte(x)).ToArray();
                var str = System.Text.Encoding.UTF8.GetString(bytes);
                return Print(printerName, str);
            }

            /// <summary>
            /// Unlike the object[] overload, this writes ESC/POS directly, with no printer-name
            /// fallback and no logos.
            /// </summary>
            public string PrintBytes(string printerName, byte[] bytes)
            {
                var str = System.Text.Encoding.UTF8.GetString(bytes);
                return Printer_ESC_POS.ESC_POS_Write(str, printerName, false, null, false, false);
            }




            public void PrintDemo(object param) => System.Windows.MessageBox.Show($"Print {param}");
            public void OpenSettings()
            {
                var win = new ConfigWindow();
                win.Topmost = true;
                win.Show();
            }

            public void Alert(string param) => System.Windows.MessageBox.Show(param);
            public string GetUserName() => Environment.MachineName;

            /// <summary>
            /// 获取程序版本号
            /// </summary>
            public string GetVersion() => LocalService.GetVersion();

            /// <summary>
            /// 更新文件
            /// </summary>
            public string GetUpdate() => LocalService.GetUpdate();

            /// <summary>
            /// Returns the port names joined by commas, or null if listing them throws.
            /// </summary>
            public string GetPorts()
            {
                try
                {
                    return string.Join(",", Printer_ESC_POS.ListAllPorts());
                }
                catch
                {
                    return null;
                }
            }

            public void SetAdmin(bool flag)
            {
                Config.IsAdmin = flag;
            }

            /// <summary>
            /// A blank CashDro IP reports false regardless of the service's Initialized state.
            /// </summary>
            public bool GetCashDroStatus()
            {
                if (!string.IsNullOrWhiteSpace(Config.CashDroIP))
                {
                    return dataService.Initialized;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Parses Total and Aliasid from JSON, opens the payment window and returns its result
            /// serialized as JSON. Returns null when the JSON is "null" or any step throws; in that
            /// case the message is written only to the console.
            /// </summary>
            public async Task<string> GoCashDro(string jsonString) // 点击CashDro查数量收款
            {
                try
                {
                    var cmds = JsonConvert.DeserializeObject<CashDroCommand>(jsonString);
                    if (cmds == null)
                    {
                        return null;
                    }

                    var res = await GoCashDroInternal(cmds.Total, cmds.Aliasid);
                    return res.ObjectToJson();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($" error:{ex.Message}");
                }
                return null;
            }


            public async Task<CashDroResult> GoCashDroInternal(decimal total, string aliasid = "default")
            {
                // The window is shown topmost before Init, and the awaited Init call supplies the
                // result.
                var cashDroWindow = new CashDroWindow();
                cashDroWindow.Topmost = true;
                cashDroWindow.Show();
                return await cashDroWindow.Init(total, aliasid, null, false);
            }

            public void OpenCashdroSettings()
            {
                var win = new CashDroWindow();
                win.Topmost = true;
                win.Show();
            }

            public string Amebridge(string amepack)
            {
                string str = string.Empty;
                try
                {
                    if (amepack.Contains("%"))
                    {
                        // 混合格式，可用于新数据格式
                        var dorvolio = amepack.Split("%".ToCharArray());
                    }
                    else
                    {
                        // Sent to the printer literally named "Printer"; since that name is not
                        // null, Config.PrinterName is not used.
                        str = Print("Printer", amepack);


                    }

                    
                }
                catch (Exception ex)
                {
                    str += $" error:{ex.Message}";
                }


                return str;
            }
        }
        public static string GetVersion()
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }

        /// <summary>
        /// Compares the remote CreationTime with the local executable's file creation time. When
        /// the remote one is newer, it returns a message showing both versions and MM-dd dates;
        /// otherwise it returns just the local version. Network or JSON errors propagate to the
        /// caller.
        /// </summary>
        public static async Task<string> CheckVersion()
        {
            var response = await JsonObjectAsync<CheckNewResponse>(CheckNew("FreeRes/alleria/AlleRia.exe"));

            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            DateTime CreationTimeLocal = System.IO.File.GetCreationTime(System.Reflection.Assembly.GetExecutingAssembly().Location);

            if ( response?.CreationTime != null && Convert.ToDateTime(response.CreationTime) > CreationTimeLocal)
                return $"本地版本 {ver.Major}.{ver.Minor}.{ver.Build} - {CreationTimeLocal:MM-dd}, 可更新到:{ response?.Version} -{Convert.ToDateTime(response.CreationTime):MM-dd}";
            return $"{ver.Major}.{ver.Minor}.{ver.Build}";
        }

        public static string GetUpdate()
        {
            return LocalService.Update("https://files.example/FreeRes/alleria/AlleRia.exe");
        }


        /// <summary>
        /// checkdir is appended without URL encoding.
        /// </summary>
        public static string CheckNew(string checkdir = "POS") => "https://files.example/api/List/CheckNews?checkdir=" + checkdir;
        public static async Task<T> JsonObjectAsync<T>(Uri url)
        {
            // A new client is created per call and disposed when the method returns.
            using var client = new HttpClient();
            var response = await client.GetStringAsync(url);
            return JsonConvert.DeserializeObject<T>(response);
        }
        public static string Restart()
        {
            string exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            // Shutdown does not stop execution here, so the following Process.Start still launches
            // the new instance.
            System.Windows.Application.Current.Shutdown();
            Process.Start(exePath);
            return "OK";
        }

        public static async Task<T> JsonObjectAsync<T>(string url)
        {
            return await JsonObjectAsync<T>(new Uri(url));
        }

        /// <summary>
        /// Default paths derive from the running executable. For C:\App\AlleRia.exe, the download
        /// goes to C:\App\AlleRiaSetup.exe and the backup is C:\App\AlleRiaLast.exe. The download
        /// blocks the calling thread.
        /// </summary>
        private static string Update(string url, string oldfile = null , string newfile = null)
        {
            if (oldfile == null) oldfile = Process.GetCurrentProcess().MainModule.FileName;
            if (newfile == null) newfile = oldfile.Replace(".exe", "Setup.exe");
            var back = oldfile.Replace(".exe", "") + "Last.exe";

            using WebClient webClient = new WebClient();
            // A leftover download from an earlier attempt is removed so DownloadFile writes a
            // fresh file.
            if (System.IO.File.Exists(newfile))
            {
                System.IO.File.Delete(newfile);
            }
            webClient.DownloadFile(url, newfile);
            System.Windows.MessageBox.Show("下载完成，启动新版本", "更新");
            System.Windows.Application.Current.Shutdown();

            // The current executable becomes the "Last" backup before the new file takes its name,
            // so the previous build survives the swap.
            if (System.IO.File.Exists(back)) { System.IO.File.Delete(back); } 
            System.IO.File.Move(oldfile, back);
            System.IO.File.Move(newfile, oldfile);

            Process.Start(oldfile);

            return "OK";
        }
    }

}
