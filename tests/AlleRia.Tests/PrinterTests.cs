/*
 * Drives the ESC/POS printing routines against a loopback PrinterListener and compares each job's
 * bytes with the expected command sequences. Ticket and text jobs go out over TCP and are read
 * back as Latin-1 strings. The logo test writes a bitmap file and checks the 24-dot band layout
 * that GetLogoBytes builds from it. The last test checks that Decrypt passes plain printer names
 * through.
 */
using DORVOLIO.Services;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using static AlleRia.Tests.PrinterListener;

namespace AlleRia.Tests
{
    /// <summary>
    /// The printing library as the settings window and the printer tests call it.
    /// </summary>
    public class PrinterTests
    {
        [Fact]
        public void PrintTicketEscpos_of_the_settings_test_feeds_its_end_lines_before_the_cut()
        {
            using (var printer = new PrinterListener())
            {
                // The arguments of the settings window's TestCommand.
                var result = Printer_ESC_POS.PrintTicketEscpos(printer.Address, "Print test ñ", DateTime.Now, DateTime.Now, true, "SPR-350", 42, 42, false, 0, null, "",
                    false, false, false, false, false, false, 4, false, false, true);

                // The connection made during the call waits in the listener's backlog and is
                // accepted only afterwards by NextJob.
                Assert.Equal("OK", result);
                var ticket = printer.NextJob();
                // The ñ is not sent as a byte of its own but between two character-set commands,
                // and those bytes are what is compared.
                Assert.StartsWith(Bytes(27, '@', 27, 'B', 3, 1) + "\r\nPrint test " + Bytes(27, 'R', 11, '|', 27, 'R', 0), ticket);
                // The body's CRLF, NumericUpDownEndTicket + 1 end lines, then two more and the cut.
                Assert.EndsWith(Bytes(0) + string.Concat(Enumerable.Repeat("\r\n", 1 + 5 + 2)) + Bytes(29, 'V', 1), ticket);
            }
        }

        [Fact]
        public void Prn_txt_prints_the_sections_then_feeds_and_cuts()
        {
            using (var printer = new PrinterListener())
            {
                // The body holds a literal backslash-n, which the Contains check below expects to
                // come out as a CRLF break.
                Assert.Equal("Print sucess!", Printer_ESC_POS.Prn_txt("Big", "Title", "line\\nline2", "9.99", "Thanks", printer.Address));

                var ticket = printer.NextJob();
                Assert.StartsWith(Bytes(27, '@', 27, '!', 8, 29, '!', 1, 27, 'a', 1) + "Big", ticket);
                Assert.Contains("\r\nline\r\nline2", ticket);
                Assert.Contains(Bytes(29, '!', 17, 27, 'a', 2) + "\r\n9.99", ticket);
                // Nothing follows the thanks line except a feed and the cut.
                Assert.EndsWith("\r\nThanks" + Bytes(27, 'd', 4, 29, 'V', 65, 3), ticket);
            }
        }

        [Fact]
        public void GetLogoBytes_turns_a_bitmap_into_24_dot_bands()
        {
            var path = Path.Combine(Path.GetTempPath(), "alleria-logo-test.png");
            using (var bitmap = new Bitmap(100, 40))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                // A 10 x 10 black square in the top-left corner of an otherwise white 100 x 40
                // image.
                graphics.FillRectangle(Brushes.Black, 0, 0, 10, 10);
                bitmap.Save(path);
            }

            // Both conversions and PrintImage run before the file is deleted, because GetLogoBytes
            // gives null once it is gone.
            var logo = Latin1(Printer_ESC_POS.GetLogoBytes(path));
            // The command-string form keeps every byte; PrintImage loads the file and wants 384 px.
            Assert.Equal(logo, Printer_ESC_POS.GetLogo(path));
            Assert.Throws<Exception>(() => new Printer_ESC_POS().PrintImage(path));
            File.Delete(path);

            // Scaled to 570 x 228 dots: ten bands of 570 columns of 3 bytes.
            Assert.Equal(5 + 10 * (5 + 570 * 3 + 1) + 3, logo.Length);
            // After the 5-byte header, the first band gives its column count of 570 as the bytes
            // 0x3A, 0x02, low byte first, and its first column is fully black.
            Assert.StartsWith(Bytes(27, '@', 27, '3', 24, 27, '*', 33, 0x3A, 0x02, 0xFF, 0xFF, 0xFF), logo);
            // Offset 10 skips both headers, and column 100 lies past the 57 columns that the 10 px
            // square scales to (10 x 5.7), so it is white.
            Assert.Equal(Bytes(0, 0, 0), logo.Substring(10 + 100 * 3, 3));
            Assert.EndsWith("\n" + Bytes(27, '3', 30), logo);
            Assert.Null(Printer_ESC_POS.GetLogoBytes(path));
        }

        [Fact]
        public void Decrypt_passes_plain_printer_names_unchanged()
        {
            // Covers network, serial, parallel, USB device path and UNC share forms.
            foreach (var name in new[] { "127.0.0.1:9100", "COM3", "LPT1", @"USB\VID_20D1&PID_7008\BMAU3221161362", @"\\127.0.0.1\x" })
            {
                Assert.Equal(name, EncryptTools.Decrypt(name, true));
            }
            // With the second argument false, the same plain name is not passed through, and
            // Decrypt throws.
            Assert.ThrowsAny<Exception>(() => EncryptTools.Decrypt("COM3", false));
        }
    }
}
