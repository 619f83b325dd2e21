/*
 * Wraps a cash-handling machine client in a WPF window that binds to itself and exposes commands
 * for connecting, a test payment, cancelling, checking levels and aborting a running operation.
 * ConnectCommand has to succeed first, because Init and TestCommand do nothing until it sets the
 * service's Initialized flag. A payment goes through Init, which can check levels first and then
 * runs the service's venta workflow; a true pay-success event from the service closes the window.
 * Terminal, CancelCommand and the closing handler share the service's RunningOperationId and
 * IsPaying state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using CashDro;
using System.Runtime.CompilerServices;
using Prism.Commands;
using System.Timers;
using static CashDro.纸币数量;
using System.Windows.Threading;
using AlleRia;
using System.Windows.Controls.Primitives;
using DORVOLIO.Services;

namespace AlleRia
{
    public partial class CashDroWindow : Window, INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// The connect and payment paths read the IP, name, key, check-amount and web UI settings
        /// from this instance, and it is saved when the window closes.
        /// </summary>
        public DORVOLIO.Services.Config Config { get; set; } = DORVOLIO.Services.Config.Create();
        public string Info { get; set; }
        public string Error { get; set; }
        public DelegateCommand ConnectCommand { get; set; }

        public DelegateCommand TestCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand CloseCommand { get; set; }
        public DelegateCommand LevelsCommand { get; set; }
        public DelegateCommand TerminalCommand { get; set; }
        public DelegateCommand AddCommand { get; set; }
        public DelegateCommand BackOfficeCommand { get; set; }
        /// <summary>
        /// Init can replace this with a caller-supplied service, and every command then acts on
        /// that instance.
        /// </summary>
        public CashDroServices dataService { get; set; } = CashDroServices.Create();

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public CashDroWindow()
        {
            InitializeComponent();
            // XAML binds to the commands and text properties on the window itself.
            this.DataContext = this;
            // The lambda hands control back to WPF at the first await inside FormClosing, so the
            // window closes without waiting for the abandon request.
            Closing += async (s, e) => await FormClosing();
            // The field initializer has already called Create, so this only runs when that call
            // returned null.
            if (dataService == null)
            {
                dataService = CashDroServices.Create();
            }
            ConnectCommand = new DelegateCommand(async () =>
            {
                // With no IP configured the command does nothing and Initialized stays false.
                if (string.IsNullOrWhiteSpace(Config.CashDroIP)) return;
                try
                {
                    this.Info = "CashDroIP " + (Utils.IsES()? "Inicialización de la caja registradora" : "收银机开机初始化");
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    dataService.Init(Config.CashDroIP,
                       Config.CashDroName,
                       Config.CashDroKey,
                       System.Environment.MachineName, "1");
                    // Initialized is set only if Init and this status query both finish without
                    // throwing, so a failed connection keeps every payment path disabled. The
                    // device count is null-safe and prints empty when the result or its device
                    // list is missing.
                    var diag = await dataService.CashDro查询状态();
                    this.dataService.Initialized = true;
                    this.Info = string.Format("OK.收银机设备:{0}", diag?.Devices?.Count());
                }
                catch (Exception ex)
                {
                    Error = "收银机出错 " + ex.Message;
                }

            });
            TestCommand = new DelegateCommand(async () =>
            {
                if (dataService.Initialized)
                {
                    // Runs a 0.01 charge with debug on, so the service's last info text is shown
                    // once the workflow returns.
                    await Init(0.01m, "tester",null,true);
                }
                else
                {
                   Utils.MsgBoxDS2("收银机未就绪.", "El Casdro no está listo.");
                }
            });
            CancelCommand = new DelegateCommand(() =>
            {
                // This only clears the service flag and makes no device call itself.
                dataService.IsPaying = false;
            });

            CloseCommand = new DelegateCommand(() => this.Close());
            LevelsCommand = new DelegateCommand(async () => await CheckLevels());
            TerminalCommand = new DelegateCommand(async () => await Terminal());
            AddCommand = new DelegateCommand(() => {
            });
            BackOfficeCommand = new DelegateCommand(() =>
            {
            });
            var id = Config.ID;
            // With the test code, the window closes once today's date is past the demo date. Any
            // other code that is shorter than 8 characters or differs from Config.ID only shows a
            // notice, and the window stays open.
            if ((Config.CashtorCode ?? "").Equals("CashtorTest"))
            {
                if (DateTime.Now.Date > Utils.CashtorDemo())
                {
                    Utils.MsgBoxDS2("版本过期.", "Versión caducada.");
                    this.Close();
                }
            }
            else if ((Config.CashtorCode ?? "").Length < 8 || !(Config.CashtorCode ?? "").Equals(id))
            {
                Utils.MsgBoxDS2("功能演示", "Manifestación");
            }
            dataService.OnPaySuccessfulEvent += (e) =>
            {
                // A false result is ignored and leaves the window open.
                if (!e) return;
                this.Close();
            };

        }


        /// <summary>
        /// Returns null when the service is not initialized, when total is zero, or after an error
        /// has been shown. For example, Init(0m, "x") clears the info texts and may check levels,
        /// but it skips the workflow and returns null.
        /// </summary>
        public async Task<CashDroResult> Init(decimal total,  string aliasid,CashDroServices _dataService=null,bool debug=false)
        {
            try
            {
                if(_dataService != null)
                {
                    dataService= _dataService ;
                }
                if (!dataService.Initialized)
                {
                    return null;
                }
                // Both texts are reset so the debug display shows only this run's text.
                dataService.MoneypayIILastinfo = "";
                dataService.FootInfo = "";
                if (Config.CashDroCheckAmount)
                {
                    await CheckLevels();
                }

                if (total != 0)
                {
                    CashDroResult res=await dataService.CashDro收银机工作流Async(total, aliasid, OperationType.venta,Config.CashDroWebUI);
                    if (debug)
                    {
                        Utils.MsgBoxDS2(dataService.MoneypayIILastinfo);
                    }
                    return res;
                }
            }
            catch (Exception e)
            {
                Utils.MsgBoxSimpleError("CashDro Error: " + e.Message);
            }
            return null;
        }
        public async Task CheckLevels()
        {
            纸币数量 res = await dataService.CashDro查询纸币数量();
            // If res is null, both checks fail and nothing is shown. An alert appears only when
            // there are pieces and Alerts() is positive, and the error appears unless it is blank
            // or exactly "none".
            if (res?.pieces != null && res?.pieces.Count() > 0 && res?.Alerts() > 0)
            {
                Utils.ShowCashDroAlert(res.PieceLites());
            }
            if (!string.IsNullOrWhiteSpace(res?.response?.errorMessage) && res?.response?.errorMessage != "none")
            {
                Utils.MsgBoxDS2(res?.response?.errorMessage);
            }
        }
        public async Task Terminal()
        {
            // Works in two clicks: the first queries and shows the running operation id, and the
            // next one abandons it.
            if (dataService.RunningOperationId == null)
            {
                await dataService.CashDro查询正在执行的任务();
                Utils.MsgBoxDS2(string.Format("再次点击取消正在执行的任务 {0}", dataService.RunningOperationId),
                  string.Format("Haga clic nuevamente para cancelar la tarea que se está ejecutando {0}", dataService.RunningOperationId));
            }
            else
            {
                TransactionStatus status = await dataService.放弃交易(dataService.RunningOperationId);
                if (status?.code == 1)
                {
                    Utils.MsgBoxDS2(string.Format("{0} 操作已取消", dataService.RunningOperationId),
                        string.Format("{0} La operación ha sido cancelada", dataService.RunningOperationId));
                }
                // The id is cleared whatever status comes back, so the next call starts by
                // querying again.
                dataService.RunningOperationId = null;
            }
        }

        public async Task FormClosing()
        {
            Config.Save();
            // A payment is abandoned only when there is both an operation id and IsPaying is true,
            // but the id is cleared in every case.
            if (dataService.RunningOperationId != null && dataService.IsPaying)
            {
                await dataService.放弃交易(dataService.RunningOperationId);
                dataService.IsPaying = false;
            }
            dataService.RunningOperationId = null;
        }

    }
}
