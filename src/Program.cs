using System;
using System.Windows.Forms;

namespace ImportData
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application. Given one argument, it opens FormMainNetwork
        /// with that argument as the SQL Server connection string; otherwise FormMain.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 1)
            {
                Application.Run(new FormMainNetwork(args[0]));
            }
            else
            {
                Application.Run(new FormMain());
            }
        }
    }
}
