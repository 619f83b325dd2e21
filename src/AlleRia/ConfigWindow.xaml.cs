/*
 * Calls Save on the object returned by Config.Create() whenever this settings window closes.
 */
using System.Windows;

namespace AlleRia
{
    public partial class ConfigWindow : Window
    {
        public ConfigWindow()
        {
            InitializeComponent();
            Closed += (s, e) => DORVOLIO.Services.Config.Create().Save();
        }
    }
}
