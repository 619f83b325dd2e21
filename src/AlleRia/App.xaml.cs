/*
 * Prism application entry point whose shell is the MainWindow resolved from the container. Its
 * static properties hold an app-wide WebView2 reference, a configuration object and a cash device
 * service, the last two created once at type initialization.
 */
using CashDro;
using AlleRia.Services;
using Newtonsoft.Json;
using Prism.DryIoc;
using Prism.Ioc;
using System.IO;
using System.Windows;
using WebView2 = Microsoft.Web.WebView2.Wpf.WebView2;

namespace AlleRia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : PrismApplication
    {
        public static WebView2 WebView { get; set; }
        /// <summary>
        /// This instance and LocalService.Config each come from their own Create() call.
        /// </summary>
        public static DORVOLIO.Services.Config Config { get; set; } = DORVOLIO.Services.Config.Create();
        public static CashDroServices cashlogyConnectorService { get; set; } = CashDroServices.Create();

        protected override Window CreateShell() => Container.Resolve<MainWindow>();

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

        }


    }
}
