using System;
using System.Windows.Forms;

namespace Blueprint41.Modeller.Compare
{
    static class Program
    {
        /// <summary>
        /// Takes the XML model file's path.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args[0]));
        }
    }
}
