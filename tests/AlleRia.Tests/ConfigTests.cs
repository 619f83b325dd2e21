/*
 * Checks that the shared settings object from Config.Create writes the printer and CashDro
 * settings to its JSON file, where they read back intact, while the ID and admin flag stay out of
 * the file.
 */
using DORVOLIO.Services;
using Newtonsoft.Json;
using System.IO;
using Xunit;

namespace AlleRia.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void Save_writes_the_settings_that_Create_reads_back_without_runtime_values()
        {
            var config = Config.Create();
            // Create returns the same instance each time, so the values set here are seen by other
            // code using it; the finally block puts them back and deletes the file.
            Assert.Same(config, Config.Create());
            var printerName = config.PrinterName;
            try
            {
                config.PrinterName = "COM3";
                config.CashDroIP = "127.0.0.1:8090";
                config.ID = "ABCDEFGH";
                config.IsAdmin = true;
                config.Save();

                var text = File.ReadAllText(Config.FilePath);
                var read = JsonConvert.DeserializeObject<Config>(text);
                Assert.Equal("COM3", read.PrinterName);
                Assert.Equal("127.0.0.1:8090", read.CashDroIP);
                // ID and IsAdmin are set only to show that Save leaves them out of the file.
                Assert.DoesNotContain("ABCDEFGH", text);
                Assert.DoesNotContain("IsAdmin", text);
            }
            finally
            {
                config.PrinterName = printerName;
                config.CashDroIP = null;
                File.Delete(Config.FilePath);
            }
        }
    }
}
