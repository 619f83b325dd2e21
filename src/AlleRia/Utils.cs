/*
 * Helpers for the WPF windows: a check for a Spanish UI language that picks between paired Chinese
 * and Spanish texts, message boxes, the demo's end date and the MAC address of the first working
 * network adapter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using static CashDro.纸币数量;

namespace AlleRia
{
    public static class Utils
    {
        /// <summary>
        /// Compares only the two-letter code, so every Spanish culture, es-ES or es-MX alike, gives
        /// true.
        /// </summary>
        public static bool IsES() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "es";

        /// <summary>
        /// Shows es on a Spanish system when it is given, else cn.
        /// </summary>
        public static void MsgBoxDS2(string cn, string es = null)
        {
            MessageBox.Show(IsES() && es != null ? es : cn, "AlleRia");
        }

        public static void MsgBoxSimpleError(string text)
        {
            MessageBox.Show(text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The last day of the CashDro demo.
        /// </summary>
        public static DateTime CashtorDemo() => new DateTime(2024, 12, 31);

        public static void ShowCashDroAlert(IEnumerable<PieceLite> pieces)
        {
            var list = string.Join("\n", pieces);
            MsgBoxDS2("收银机零钱不足:\n" + list, "Nivel bajo en el CashDro:\n" + list);
        }

        public static string GetFirstMacAddress()
        {
            // Null when no adapter other than loopback is up; the address comes as hex digits
            // without separators.
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ?.GetPhysicalAddress().ToString();
        }
    }
}
