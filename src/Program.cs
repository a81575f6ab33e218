/*
 * Runs MainForm on a single-threaded apartment thread. Before that, while the IsUpgrade setting is
 * false, it calls Upgrade, sets the flag and saves it, so the copy happens once.
 */
using System;
using System.Windows.Forms;

namespace WinEtherOAM
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // take over the settings of an earlier version
            if (!Properties.Settings.Default.IsUpgrade)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.IsUpgrade = true;
                Properties.Settings.Default.Save();
            }

            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
