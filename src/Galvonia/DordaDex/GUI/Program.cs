using System;
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DordaDex(args));
        }
    }
}
