using System;
using System.Windows.Forms;
using ValriRex.Analytics;
using ValriRex.Model;

namespace ValriRex
{
    static class Program
    {
        /// <summary>
        /// Analytics is set up first: it sets the unhandled-exception mode, which can't be changed
        /// once a control exists. The presets are loaded before any device asks for them.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AnalyticsCenter.SetupAnalyticsCenter();
            Preset.LoadPresets();
            Application.Run(new MainForm());
        }
    }
}
