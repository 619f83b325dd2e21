/*
 * Backs the settings window. It exposes the shared Config, the names of available printers, and
 * commands that each run one action: a test label or receipt print, a drawer pulse, copying the
 * printer name, an update, clearing WebView data, a restart, or a demo payment window. Each
 * command reports through the Info or Error strings, which the injected change notification pushes
 * to the view.
 */
using Prism.Commands;
using System.Data;
using System.Linq;
using System.Printing;
using PropertyChanged;
using System.Threading.Tasks;
using System.Collections.Generic;
using DORVOLIO.Services;
using System;
using BlazorHybrid.Win.Shared;
using CashDro;

namespace AlleRia {
    [AddINotifyPropertyChangedInterface]
    public class ConfigWindowViewModel {
        public Config Config { get; set; } = Config.Create();
        public string Info { get; set; }
        public string Title { get; set; }
        public string Error { get; set; }


        /// <summary>
        /// Static, so every view model instance uses the same label-printer object; it is excluded
        /// from change notification.
        /// </summary>
        [DoNotNotify]
        public static PrinterTsc Tsc = new();

        public DelegateCommand StartCommand { get; set; }
        public DelegateCommand OpenDrawerCommand { get; set; }
        public DelegateCommand TestCommand { get; set; }
        public DelegateCommand CopyCommand { get; set; }
        public DelegateCommand UpdateCommand { get; set; }
        public DelegateCommand ClearCommand { get; set; }
        public DelegateCommand StartCashDroCommand { get; set; }
        public DelegateCommand RestartCommand { get; set; }

        public IEnumerable<string> Printers { get; set; }
        public IEnumerable<string> POSPrinters { get; set; }
        public CashDroServices dataService { get; set; } = CashDroServices.Create();
        /// <summary>
        /// Receipt test body: a 50-character digit ruler to check line width, followed by accented
        /// Spanish letters to check the character set.
        /// </summary>
        public string strOutputData = $"12345678901234567890123456789012345678901234567890\nPrint test 小票打印测试支持西班牙语特殊字符 ñ Ñ á é í ó ú Á É Í Ó Ú{Environment.NewLine}\n\n";

        public ConfigWindowViewModel() {
            // Fire-and-forget, so the title appears once the version check finishes and the
            // constructor does not wait for it.
            Task.Run(async () => {
                Title = "配置 v" + (await LocalService.CheckVersion());
            });

            POSPrinters = Printer_ESC_POS.ListAllPorts();
            using var Printserver = new LocalPrintServer();
            // ToList copies the queue names before the using declarations dispose the print server
            // and queue collection at the end of the constructor.
            using var queues = Printserver.GetPrintQueues();
            Printers = queues.Select(v => v.Name).ToList();
            StartCommand = new DelegateCommand(
                () => {
                    try {


                        // Prints a fixed sample label with the current Config; on success Info is
                        // set, and on an exception it is logged and Error shows the message.
                        Tsc.printBarCode(Config, "ID:000789  [1/2]"
                            , "芒果冰冰 夏日炎炎 (参加抽奖)"
                            , "50%糖,少冰,珍珠,椰果,脆啵啵", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), "Mago01", 1);
                        Info = $"打印完成";
                    }
                    catch (Exception e) {
                        Console.WriteLine(e);
                        Error = "错误:" + e.Message;
                    }
                }
            );
            TestCommand = new DelegateCommand(
                () => {
                    // Info shows whatever string PrintTicketEscpos returns, using the printer
                    // named in Config and its logo and footer-logo settings.
                    Info = Printer_ESC_POS.PrintTicketEscpos(Config.PrinterName,
                        strOutputData,
                        DateTime.Now,
                        DateTime.Now,
                        true,
                        "SPR-350",
                        42,
                        42,
                        false,
                        0,
                        null,
                        "",
                        false,
                        false,
                        false,
                        false,
                        false,
                        false,
                        4,
                        Config.PrintLogo,
                        Config.PrintLogoFoot,
                        true);
                }
            );
            OpenDrawerCommand = new DelegateCommand(
                () => {
                    // The string returned by the pulse call is shown directly in Info.
                    Info = Printer_ESC_POS.Prn_pulse(Config.PrinterName);
                }
            );
            CopyCommand = new DelegateCommand(
                () => {
                    System.Windows.Clipboard.SetText(Config.PrinterName);
                    Info = "已复制到剪贴板";
                }
            );
            //手动更新
            UpdateCommand = new DelegateCommand(
                () => {
                    // Not awaited; any result is discarded.
                    LocalService.GetUpdate();

                }
            );

            ClearCommand = new DelegateCommand(
                async () => {
                    // Depends on App.WebView, which MainWindow assigns in its constructor.
                    await App.WebView.CoreWebView2.Profile.ClearBrowsingDataAsync();
                    Info = "清理完成";
                }
            );

            RestartCommand = new DelegateCommand(
                () => {
                    LocalService.Restart();
                }
            );

            StartCashDroCommand = new DelegateCommand(
                async () => {
                    CashDroWindow window = new CashDroWindow();
                    window.Show();
                    window.Topmost = true;
                    // Opens the window first and then initialises it with a fixed 2.05 amount and
                    // the "demo" argument.
                    await window.Init(2.05m, "demo", null, true);
                }
            );
        }
    }
}
