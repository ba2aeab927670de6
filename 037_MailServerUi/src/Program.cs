using System;
using System.Windows.Forms;

namespace MailServerUi
{
    static class Program
    {
        /// <summary>Entry point of MailServerUI.exe: runs the main window.</summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MailServerMainForm());
        }
    }
}
