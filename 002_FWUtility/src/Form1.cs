using System.Windows.Forms;

namespace FWUtility
{
    /// <summary>
    /// The main menu: one button per FW_Utility mode (0 firmware, 1 RKI single key, 2 RKI multi
    /// key, 3 ViVOconfig). FW_Utility's Exit To Main Menu shows this form again; closing
    /// FW_Utility ends the program.
    /// </summary>
    public class Form1 : Form
    {
        public Form1()
        {
            Text = "Northwind Utilities";
            ClientSize = new System.Drawing.Size(320, 160);
            StartPosition = FormStartPosition.CenterScreen;
            string[] names = { "Firmware Update", "RKI Single Key", "RKI Multi Key", "ViVOconfig Write" };
            for (int i = names.Length - 1; i >= 0; i--)
            {
                int mode = i;
                Button b = new Button { Text = names[i], Dock = DockStyle.Top, Height = 40 };
                b.Click += (s, e) => openMode(mode);
                Controls.Add(b);
            }
        }

        private void openMode(int mode)
        {
            FW_Utility f = new FW_Utility(mode == 1 || mode == 2);
            f.FormClosed += (s, e) => Close();
            // shown first: setMode's device events need the form's window handle
            f.Show();
            f.setMode(mode, this);
            Hide();
        }
    }
}
