using System;
using System.Reflection;
using System.Windows.Forms;

namespace CalveMex
{
    static class Program
    {
        /// <summary>
        /// Shown in MainForm's title. The build file sets the assembly version it comes from.
        /// </summary>
        public static readonly string BuildVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
