// Stand-in for the CashDro cash machine's web service (GET /Cashdro3WS/index.php?operation=...):
// a small HttpListener server with its own pieces and operations, so that the CashDro client runs
// without the machine. Start: mono CashDroMachine.exe [prefix] [user] [password].
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace CashDroMachine
{
    public class Machine
    {
        public class Operation
        {
            public long operationid { get; set; }
            public string state { get; set; }
            public long total { get; set; }
            public long totalin { get; set; }
            public long totalout { get; set; }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly string user, password;
        private readonly Dictionary<long, Operation> operations = new Dictionary<long, Operation>();
        private long nextId = 1000;

        /// <summary>Coins (Type 1) and notes (Type 2) in cents; the 0.50 coin is under its MinLevel.</summary>
        public readonly List<JObject> Pieces = new[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000 }
            .Select(v => new JObject
            {
                ["Value"] = v, ["Type"] = v < 500 ? 1 : 2, ["LevelRecycler"] = v == 50 ? 2 : 20,
                ["LevelCasete"] = 0, ["MinLevel"] = 5, ["MaxLevel"] = 100, ["State"] = 1,
            }).ToList();

        public Machine(string prefix, string user, string password)
        {
            listener.Prefixes.Add(prefix);
            this.user = user;
            this.password = password;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Close();

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var found = context.Request.Url.AbsolutePath.EndsWith("/Cashdro3WS/index.php");
                var body = Encoding.UTF8.GetBytes(found ? Answer(context.Request.QueryString).ToString(Formatting.None) : "not found");
                context.Response.StatusCode = found ? 200 : 404;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static JObject Reply(JToken data) => new JObject { ["code"] = 1, ["data"] = data, ["errorMessage"] = "none" };

        private static JObject Failure(string message) => new JObject { ["code"] = 0, ["data"] = null, ["errorMessage"] = message };

        public JObject Answer(NameValueCollection query)
        {
            lock (operations)
            {
                if (query["name"] != user || query["password"] != password)
                    return Failure("Wrong user or password");
                var operation = query["operationId"] != null && operations.TryGetValue(long.Parse(query["operationId"]), out var found) ? found : null;
                switch (query["operation"])
                {
                    case "startOperation":
                        if (query["type"] != "4")
                            return Failure("Operation type not supported");
                        var amount = (long)JObject.Parse(query["parameters"] ?? "{}")["amount"];
                        operation = new Operation { operationid = ++nextId, state = "Q", total = amount };
                        operations[operation.operationid] = operation;
                        return Reply(operation.operationid.ToString());
                    case "acknowledgeOperationId":
                        if (operation == null)
                            return Failure("Operation not found");
                        operation.state = "E";
                        return Reply(null);
                    case "askOperation":
                        if (operation == null)
                            return Failure("Operation not found");
                        if (operation.state == "E")
                            TakeIn(operation);
                        return Reply(new JObject { ["operation"] = JObject.FromObject(operation), ["devices"] = new JArray() }.ToString(Formatting.None));
                    case "finishOperation":
                        if (operation == null || operation.state == "F")
                            return Failure("Operation not found");
                        // Type 2 cancels and gives back what came in; type 1 finishes as it stands.
                        if (query["type"] == "2")
                            operation.totalout = operation.totalin;
                        operation.state = "F";
                        return Reply(null);
                    case "askOperationExecuting":
                        var running = operations.Values.FirstOrDefault(o => o.state != "F");
                        return Reply(new JArray(new JObject { ["LogId"] = running?.operationid ?? -1 }));
                    case "getPiecesCurrency":
                        return query["currencyId"] == "EUR" ? Reply(new JArray(Pieces)) : Failure("Currency not found");
                    case "getDiagnosis":
                        return Reply(new JObject
                        {
                            ["WithError"] = false,
                            ["Devices"] = new JArray(new[] { "Coins", "Notes" }.Select(d => new JObject
                            {
                                ["deviceName"] = d, ["deviceState"] = "OK", ["deviceWithError"] = false, ["deviceMessagesInfo"] = "none",
                            })),
                        });
                    default:
                        return Failure("Unknown operation");
                }
            }
        }

        /// <summary>
        /// One more piece comes in: the smallest that covers the rest, else the biggest. Once the
        /// amount is covered the sale is finished and the difference given back.
        /// </summary>
        private void TakeIn(Operation operation)
        {
            var rest = operation.total - operation.totalin;
            var piece = Pieces.Where(p => (long)p["Value"] >= rest).OrderBy(p => (long)p["Value"]).FirstOrDefault() ?? Pieces.Last();
            piece["LevelRecycler"] = (int)piece["LevelRecycler"] + 1;
            operation.totalin += (long)piece["Value"];
            if (operation.totalin >= operation.total)
            {
                operation.totalout = operation.totalin - operation.total;
                operation.state = "F";
            }
        }

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            var machine = new Machine(prefix, args.Length > 1 ? args[1] : "admin", args.Length > 2 ? args[2] : "1234");
            machine.Start();
            Console.WriteLine("CashDro stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
