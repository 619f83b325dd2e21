/*
 * Drives the print calls of LocalService.Bridge against a PrinterListener on a loopback port. Each
 * job that arrives is compared with strings built by Bytes and Latin1, so control codes and GB2312
 * bytes can be matched as text. All tests run one at a time, because this class and the CashDro
 * tests change the shared Config and CashDroServices objects.
 */
using BlazorHybrid.Win.Shared;
using DORVOLIO.Model.EncryptTools;
using DORVOLIO.Services;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using static AlleRia.Tests.PrinterListener;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlleRia.Tests
{
    /// <summary>
    /// The page's printing calls on the bridge, with a network printer on 127.0.0.1.
    /// </summary>
    public class BridgePrintTests
    {
        private readonly LocalService.Bridge bridge = new LocalService.Bridge();
        /// <summary>
        /// The one shared settings object, which the bridge also reads, so the label settings set
        /// below reach the bridge.
        /// </summary>
        private readonly Config config = Config.Create();

        [Fact]
        public void Print_sends_the_receipt_with_spanish_letters_and_chinese()
        {
            using (var printer = new PrinterListener())
            {
                // Ephemeral ports lie above 32767, past an Int16.
                Assert.True(printer.Port > 32767);
                Assert.Equal("OK", bridge.Print(printer.Address, "Mesa 1 á ü 中文"));

                var job = printer.NextJob();
                Assert.StartsWith("Mesa 1 ", job);
                // Each Spanish letter is expected as ESC R with a character-set number, then one
                // ASCII byte, then ESC R 0 to return to the default set.
                Assert.Contains(Bytes(27, 'R', 11, '@', 27, 'R', 0), job);
                Assert.Contains(Bytes(27, 'R', 9, 126, 27, 'R', 0), job);
                Assert.EndsWith(Latin1(Encoding.GetEncoding("GB2312").GetBytes(" 中文")), job);
            }
        }

        [Fact]
        public void Print_OpenDrawer_sends_the_beep_and_the_drawer_pulse()
        {
            using (var printer = new PrinterListener())
            {
                Assert.Equal("pulse sucess!", bridge.Print(printer.Address, "OpenDrawer"));
                // ESC p '0' 60 120 pulses drawer pin 2 for 120 ms with a 240 ms pause, since both
                // times count in 2 ms steps; ESC B 1 2 comes first for the beep.
                Assert.Equal(Bytes(27, 'B', 1, 2, 27, 'p', '0', 60, 120), printer.NextJob());
            }
        }

        [Fact]
        public void Print_to_an_encrypted_printer_name_reaches_the_printer()
        {
            using (var printer = new PrinterListener())
            {
                // An encrypted address must reach the same printer as the plain addresses that the
                // other tests pass.
                Assert.Equal("OK", bridge.Print(CryptAES.EncryptByAES(printer.Address), "secret"));
                Assert.Equal("secret", printer.NextJob());
            }
        }

        [Fact]
        public void Print_to_a_closed_port_answers_an_error()
        {
            // Port 0 gets a free port from the system; stopping the listener at once leaves
            // nothing listening on that port.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();

            Assert.StartsWith("ERR:", bridge.Print("127.0.0.1:" + port, "lost"));
            // A serial port that is not there fails on the device-handle path.
            Assert.StartsWith("ERR:COM9,", bridge.Print("COM9", "lost"));
        }

        [Fact]
        public void PrintPacks_prints_each_command_and_reports_bad_json()
        {
            using (var printer = new PrinterListener())
            {
                var json = "[{\"Printer\":\"" + printer.Address + "\",\"Command\":\"first\"},{\"Printer\":\"" + printer.Address + "\",\"Command\":\"OpenDrawer\"}]";
                // Each result is appended after a space, so two results give " OK pulse sucess!"
                // with a leading space.
                Assert.Equal(" OK pulse sucess!", bridge.PrintPacks(json));
                Assert.Equal("first", printer.NextJob());
                Assert.Contains(Bytes(27, 'p', '0'), printer.NextJob());
            }
            Assert.StartsWith(" error:", bridge.PrintPacks("[{\"Printer\":"));
            Assert.Equal("error: cmds is null", bridge.PrintPacks("null"));
        }

        [Fact]
        public void PrintBytes_prints_the_bytes_as_utf8_text()
        {
            using (var printer = new PrinterListener())
            {
                // 72, 105 and 10 are "Hi\n"; 29, 86 and 1 pass through as raw bytes.
                Assert.Equal("OK", bridge.PrintBytes(printer.Address, new object[] { 72, 105, 10, 29, 86, 1 }));
                Assert.Equal("Hi\n" + Bytes(29, 86, 1), printer.NextJob());
            }
        }

        [Fact]
        public void Print_Label_sends_tspl_to_the_label_printer()
        {
            using (var printer = new PrinterListener())
            {
                config.ActiveTscLabel = true;
                config.TscPrinterName = printer.Address;

                // Five ‰-separated fields take the fixed layout, with the barcode at 135 and the 2
                // as the copies. The two fields below take one line per field and no barcode.
                bridge.Print("Label", "ID:000789‰芒果冰冰‰50%糖‰2‰Mago01");
                var label = printer.NextJob();
                Assert.StartsWith("SIZE 40 mm,30 mm\r\nGAP 2 mm,0 mm\r\nCLS\r\n", label);
                Assert.Contains("TEXT 10,10,\"TSS24.BF2\",0,1,1,\"ID:000789\"\r\n", label);
                Assert.Contains(Latin1(Encoding.GetEncoding("GB2312").GetBytes("\"芒果冰冰\"")), label);
                Assert.Contains("BARCODE 10,135,\"128\",50,1,0,2,2,\"Mago01\"\r\n", label);
                Assert.EndsWith("PRINT 1,2\r\n", label);

                bridge.Print("Label", "one‰two");
                label = printer.NextJob();
                Assert.Contains("TEXT 10,40,\"TSS24.BF2\",0,1,1,\"two\"\r\n", label);
                Assert.DoesNotContain("BARCODE", label);
                Assert.EndsWith("PRINT 1\r\n", label);

                // After this test, the shared settings keep ActiveTscLabel false and this
                // listener's address.
                config.ActiveTscLabel = false;
                Assert.Equal("error: 标签机未启用", bridge.Print("Label", "one‰two"));
            }
        }

        [Fact]
        public void GetPorts_lists_the_ports_to_choose_from()
        {
            // The match needs a comma on each side, so at least one port must come before LPT1 and
            // one after USB.
            Assert.Contains(",LPT1,LPT2,USB,", bridge.GetPorts());
        }
    }
}
