/*
 * Hosts the web front end in a WebView and connects it to the local cash machine service. The
 * constructor picks the page address from Config flags, derives Config.ID, and starts background
 * tasks that initialise the cash machine and set the admin title. A window hook opens the settings
 * window on a right-click in the non-client area. Closing is deferred once: the page is notified
 * and any payment still in progress is abandoned, then the window closes.
 */
using BlazorHybrid.Win.Shared;
using CashDro;
using Microsoft.Web.WebView2.Wpf;
using PropertyChanged;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System;
using DORVOLIO.Services;
using DORVOLIO.Model.EncryptTools;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AlleRia {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class MainWindow : Window {
        public Config Config { get; set; } = Config.Create();
        public string Titles { get; set; } = "AlleRia 中讯餐饮系统";
        public CashDroServices dataService { get; set; } = CashDroServices.Create();
        /// <summary>
        /// Created with a callback that sends the ClientStart message, including machine name and
        /// version, to the page.
        /// </summary>
        InitBlazorWebView initBlazorWebView;
        /// <summary>
        /// Set after FormClosing completes, so the re-issued Close call passes through the Closing
        /// handler.
        /// </summary>
        bool closed;
        //WM_NCLBUTTONDOWN点击当前窗体
        const int WM_NCLBUTTONDOWN = 0x00A1;
        const int WM_NCRBUTTONDOWN = 0x00A4;


        public MainWindow() {
            InitializeComponent();
            this.DataContext = this;

            // An Alpha flag is moved into Beta and cleared, so that setting ends up loading the
            // beta address.
            if (Config.UseAlleRiaAlpha) {
                Config.UseAlleRiaBeta = Config.UseAlleRiaAlpha;
                Config.UseAlleRiaAlpha=false;
            }
            // LocalService takes priority over Beta, and Beta over Preview; if none is set, Source
            // is not changed here.
            if (Config.LocalService) {
                webView.Source = new Uri("https://main.pos-cloud.example/");
            }
            else if (Config.UseAlleRiaBeta || Config.UseAlleRiaAlpha) {
                webView.Source = new Uri("https://beta.pos-cloud.example/");
            }
            else if (Config.Preview) {
                webView.Source = new Uri("https://preview.pos-cloud.example/");
            }

            initBlazorWebView = new(webView, async () => {
                await webView.ExecuteScriptAsync($"webMessage('ClientStart','{Environment.MachineName} v{LocalService.GetVersion()}')");
            });
            App.WebView = webView;

            Loaded += (s, e) => FormLoaded();
            // The first close is held until FormClosing has cancelled a running payment, then
            // the window closes for real.
            Closing += async (s, e) => {
                if (closed) return;
                e.Cancel = true;
                await FormClosing();
                closed = true;
                _ = Dispatcher.InvokeAsync(Close);
            };
            StateChanged += async (s, e) => await MainWindow_StateChangedAsync();

            var m = Utils.GetFirstMacAddress();
            // Config.ID is the first 8 characters, uppercased, of the AES output for the first MAC
            // address joined with a fixed suffix.
            Config.ID = DORVOLIO.Model.EncryptTools.CryptAES.EncryptByAES(m + "EnableCashtor").ToUpper().Substring(0, 8);
            _ = Task.Run(async () => {
                await Task.Delay(300);
                await InitCashDro();
            });
            _ = Task.Run(async () => {
                await Task.Delay(3000);
                // After 3 seconds the title gains an admin suffix if Config.IsAdmin is true at
                // that moment.
                Titles = Config.IsAdmin ? "AlleRia 中讯餐饮系统-admin" : "AlleRia 中讯餐饮系统";
            });
        }

        private async Task MainWindow_StateChangedAsync() {
            try {
                // Reports the new WindowState to the page; script failures are ignored.
                await webView.ExecuteScriptAsync($"webMessage('windowStateChanged','{WindowState}')");
            }
            catch {

            }
        }

        private async Task InitCashDro() {
            try {
                // Without a configured IP the cash machine is not initialised and Initialized is
                // not set.
                if (string.IsNullOrWhiteSpace(Config.CashDroIP)) {
                    return;
                }
                else {
                    if (dataService == null) {
                        dataService = CashDroServices.Create();
                    }
                    var oldTitle = Titles;
                    Titles = $"CashDroIP {(Utils.IsES() ? "Inicialización de la caja registradora" : "收银机开机初始化")}";
                    // The temporary title stays visible for 2 seconds before Init runs; after a
                    // successful status query it shows the device count for 300 ms and then the
                    // old title returns.
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    dataService.Init(Config.CashDroIP, Config.CashDroName, Config.CashDroKey, Environment.MachineName, "1");
                    var diagnosis = await dataService.CashDro查询状态();
                    dataService.Initialized = true;
                    Titles = $"OK.收银机设备:{diagnosis?.Devices?.Count()}";
                    await Task.Delay(300);
                    Titles = oldTitle;
                }
            }
            catch (Exception ex) {
                // On failure the error remains in the title and the earlier title is not restored.
                Titles = "收银机出错 " + ex.Message;
            }
        }

        private static nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled) {
            switch (msg) {
                // A right-click on the non-client area opens a new topmost settings window each
                // time; handled is left false, so normal processing continues.
                case WM_NCRBUTTONDOWN:
                    ConfigWindow window = new();
                    window.Topmost = true;
                    window.Show();
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }
        private void FormLoaded() {
            // 监听 WM_NCRBUTTONDOWN 事件
            var hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);

            // Attached on Loaded because the window handle is needed to add the hook.
            hwndSource.AddHook(WndProc);

        }
        private async Task FormClosing() {
            try {
                await webView.ExecuteScriptAsync($"webMessage('ClientClosing','{Environment.MachineName} v{LocalService.GetVersion()}')");
            }
            catch {

            }
            try {
                if (dataService != null) {
                    // A transaction is abandoned only when an operation id exists and a payment is
                    // marked in progress.
                    if (dataService.RunningOperationId.HasValue && dataService.IsPaying) {
                        await dataService.放弃交易(dataService.RunningOperationId);
                        dataService.IsPaying = false;
                    }
                    // Cleared whether or not an abandon call was made; errors from the cash
                    // machine are ignored so closing continues.
                    dataService.RunningOperationId = null;
                }
            }
            catch {
            }
        }
    }
}
