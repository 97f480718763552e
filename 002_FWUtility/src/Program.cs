using System;
using System.Windows.Forms;

namespace FWUtility
{
    static class Program
    {
        /// <summary>
        /// Opens the menu form; it starts FW_Utility in the mode the user picks.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
