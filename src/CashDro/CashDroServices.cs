using Newtonsoft.Json.Linq;
using PropertyChanged;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace CashDro
{
    /// <summary>
    /// Client of the CashDro cash machine's web service (Cashdro3WS/index.php). One instance is
    /// shared by the windows and the page's bridge.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class CashDroServices
    {
        private static CashDroServices instance;
        private HttpClient client;
        private string baseUrl, name, key, posid, posuser;

        public bool Initialized { get; set; }
        public bool IsPaying { get; set; }
        public long? RunningOperationId { get; set; }
        /// <summary>
        /// The machine's last reply about the running operation.
        /// </summary>
        public string MoneypayIILastinfo { get; set; }
        /// <summary>
        /// Progress of the running payment, for the window.
        /// </summary>
        public string FootInfo { get; set; }

        public event Action<bool> OnPaySuccessfulEvent;

        public static CashDroServices Create() => instance ??= new CashDroServices();

        public void Init(string ip, string name, string key, string posid, string posuser)
        {
            // The machine serves https with a self-signed certificate.
            baseUrl = ip.StartsWith("http") ? ip.TrimEnd('/') : "https://" + ip;
            this.name = name;
            this.key = key;
            this.posid = posid;
            this.posuser = posuser;
            client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true });
        }

        /// <summary>
        /// Calls one operation. A failed connection comes back as a reply with code 0 and its
        /// message.
        /// </summary>
        private async Task<TransactionStatus> Ask(string operation, string parameters = "")
        {
            try
            {
                var url = $"{baseUrl}/Cashdro3WS/index.php?operation={operation}&name={Uri.EscapeDataString(name ?? "")}&password={Uri.EscapeDataString(key ?? "")}{parameters}";
                var reply = JObject.Parse(await client.GetStringAsync(url)).ToObject<TransactionStatus>();
                // Some operations send their data as JSON text.
                if (reply.data?.Type == JTokenType.String && ((string)reply.data).TrimStart().StartsWith("{"))
                {
                    reply.data = JToken.Parse((string)reply.data);
                }
                return reply;
            }
            catch (Exception ex)
            {
                return new TransactionStatus { code = 0, errorMessage = ex.Message };
            }
        }

        private static JToken Data(TransactionStatus reply)
        {
            if (reply.code != 1)
                throw new Exception(reply.errorMessage);
            return reply.data;
        }

        public async Task<CashDroDiagnosis> CashDro查询状态()
        {
            return Data(await Ask("getDiagnosis")).ToObject<CashDroDiagnosis>();
        }

        /// <summary>
        /// Takes a payment of total: starts and acknowledges the sale, then asks the machine about
        /// once a second until it is finished. Clearing IsPaying cancels it on the machine.
        /// </summary>
        public async Task<CashDroResult> CashDro收银机工作流Async(decimal total, string aliasid, OperationType type, bool webUI)
        {
            var cents = (long)Math.Round(total * 100);
            var parameters = Uri.EscapeDataString(new JObject { ["amount"] = cents.ToString() }.ToString(Newtonsoft.Json.Formatting.None));
            var id = (long)Data(await Ask("startOperation", $"&type={(int)type}&posid={Uri.EscapeDataString(posid ?? "")}&posuser={Uri.EscapeDataString(posuser ?? "")}&aliasId={Uri.EscapeDataString(aliasid ?? "")}&parameters={parameters}"));
            var result = new CashDroResult { OperationId = id, Total = total };
            RunningOperationId = id;
            IsPaying = true;
            try
            {
                Data(await Ask("acknowledgeOperationId", $"&operationId={id}"));
                if (webUI)
                {
                    Process.Start(baseUrl + "/Cashdro3Web/index.html#/splash/true");
                }
                var cancelled = false;
                var finished = false;
                while (!finished)
                {
                    await Task.Delay(1000);
                    if (!IsPaying)
                    {
                        cancelled = true;
                        await 放弃交易(id);
                    }
                    var info = Data(await Ask("askOperation", $"&operationId={id}"));
                    MoneypayIILastinfo = info.ToString();
                    var operation = info["operation"];
                    result.TotalIn = (long)operation["totalin"] / 100m;
                    result.TotalOut = (long)operation["totalout"] / 100m;
                    FootInfo = $"{total:0.00} / {result.TotalIn:0.00}";
                    finished = cancelled || (string)operation["state"] == "F";
                }
                result.Success = !cancelled && result.TotalIn - result.TotalOut >= total;
            }
            finally
            {
                IsPaying = false;
                RunningOperationId = null;
            }
            OnPaySuccessfulEvent?.Invoke(result.Success);
            return result;
        }

        public async Task<纸币数量> CashDro查询纸币数量()
        {
            var reply = await Ask("getPiecesCurrency", "&currencyId=EUR&includeImages=0&includeLevels=1");
            return new 纸币数量
            {
                response = reply,
                pieces = reply.code == 1 ? reply.data.ToObject<System.Collections.Generic.List<纸币数量.Piece>>() : null,
            };
        }

        /// <summary>
        /// Sets RunningOperationId to the operation the machine is running, null when none.
        /// </summary>
        public async Task CashDro查询正在执行的任务()
        {
            var reply = await Ask("askOperationExecuting");
            var logId = reply.code == 1 ? (long?)reply.data?.FirstOrDefault()?["LogId"] : null;
            RunningOperationId = logId == -1 ? null : logId;
        }

        public async Task<TransactionStatus> 放弃交易(long? id)
        {
            return await Ask("finishOperation", $"&operationId={id}&type=2");
        }
    }
}
