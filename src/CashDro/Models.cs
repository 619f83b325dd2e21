/*
 * Shapes that Json.NET fills from the CashDro machine's replies, plus the level check behind the
 * low-change alert. 纸币数量 keeps the reply next to its piece list. Alerts counts the pieces whose
 * recycler holds fewer than MinLevel, and PieceLites lists those same pieces with cents turned
 * into currency units for the alert text.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace CashDro
{
    public enum OperationType
    {
        /// <summary>
        /// The client sends the number, not the name, as startOperation's type.
        /// </summary>
        venta = 4,
    }

    /// <summary>
    /// The machine's reply: code 1 is success, else errorMessage tells why.
    /// </summary>
    public class TransactionStatus
    {
        public int code { get; set; }
        public string errorMessage { get; set; }
        /// <summary>
        /// May come as JSON text; CashDroServices.Ask reparses text that starts with "{" into a
        /// token.
        /// </summary>
        public JToken data { get; set; }
    }

    public class CashDroResult
    {
        public long OperationId { get; set; }
        public decimal Total { get; set; }
        public decimal TotalIn { get; set; }
        public decimal TotalOut { get; set; }
        public bool Success { get; set; }
    }

    public class CashDroDiagnosis
    {
        public bool WithError { get; set; }
        public List<CashDroDevice> Devices { get; set; }
    }

    public class CashDroDevice
    {
        public string deviceName { get; set; }
        public string deviceState { get; set; }
        public bool deviceWithError { get; set; }
        public string deviceMessagesInfo { get; set; }
    }

    public class 纸币数量
    {
        public List<Piece> pieces { get; set; }
        public TransactionStatus response { get; set; }

        public class Piece
        {
            /// <summary>
            /// In cents, as PieceLites divides by 100: 50 is 0.50.
            /// </summary>
            public int Value { get; set; }
            public int Type { get; set; }
            public int LevelRecycler { get; set; }
            public int LevelCasete { get; set; }
            public int MinLevel { get; set; }
            public int MaxLevel { get; set; }
            public int State { get; set; }
        }

        public class PieceLite
        {
            public decimal Value { get; set; }
            public int Level { get; set; }
            public int MinLevel { get; set; }

            public override string ToString() => $"{Value:0.00} : {Level}/{MinLevel}";
        }

        /// <summary>
        /// The number of pieces whose recycler holds fewer than their MinLevel.
        /// </summary>
        public int Alerts() => pieces?.Count(p => p.LevelRecycler < p.MinLevel) ?? 0;

        /// <summary>
        /// Unlike Alerts, this has no null check, so the null pieces of a failed reply throw here.
        /// Example: Value 50, LevelRecycler 2 and MinLevel 5 become "0.50 : 2/5".
        /// </summary>
        public IEnumerable<PieceLite> PieceLites() => pieces.Where(p => p.LevelRecycler < p.MinLevel)
            .Select(p => new PieceLite { Value = p.Value / 100m, Level = p.LevelRecycler, MinLevel = p.MinLevel });
    }
}
