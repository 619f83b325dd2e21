/*
 * Keeps one settings object for the process: the first Create reads config.json, or takes the
 * defaults when the file is missing or holds JSON null, and later calls return that same object.
 * Changes stay in memory until Save rewrites the whole file.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace DORVOLIO.Services
{
    /// <summary>
    /// The program's settings, shared by every window and the page's bridge. They are read once
    /// from config.json beside the program; ID and IsAdmin are runtime values and never saved.
    /// </summary>
    public class Config
    {
        private static Config instance;
        /// <summary>
        /// A public static field, so it can be changed before the first Create; after that it only
        /// moves where Save writes.
        /// </summary>
        public static string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        /// <summary>
        /// Kept when config.json lacks the key, since Json.NET leaves properties it finds no value
        /// for at their initializers.
        /// </summary>
        public string PrinterName { get; set; } = "127.0.0.1:9100";
        public string TscPrinterName { get; set; } = "127.0.0.1:9100";
        public bool PrintLogo { get; set; }
        public bool PrintLogoFoot { get; set; }
        public bool ActiveTscLabel { get; set; }
        public bool LocalService { get; set; }
        public bool UseAlleRiaBeta { get; set; }
        public bool UseAlleRiaAlpha { get; set; }
        public bool Preview { get; set; }
        public string CashDroIP { get; set; }
        public string CashDroName { get; set; }
        public string CashDroKey { get; set; }
        public bool CashDroCheckAmount { get; set; }
        public bool CashDroWebUI { get; set; }
        public string CashtorCode { get; set; }

        [JsonIgnore]
        public string ID { get; set; }
        [JsonIgnore]
        public bool IsAdmin { get; set; }

        public static Config Create()
        {
            if (instance == null)
            {
                instance = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Config>(File.ReadAllText(FilePath)) ?? new Config() : new Config();
            }
            return instance;
        }

        public void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
    }
}
