// Stand-in for the external programs that the Tools menu and "Open log folder" start (not part of this project):
// omanRescue.exe, CableUpdateTool.exe, ChannelOptimizer.exe, RangelogAnalyzer.exe and the file browser explorer.exe
// are copies of this one program. It shows a window named after the file it was started as; given a folder, it lists
// the folder's files, as the file browser does. It ends when its window is closed.
using System;
using System.IO;
using System.Windows.Forms;

namespace ToolStandIn
{
    public static class Tool
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Form form = new Form { Text = Path.GetFileName(Application.ExecutablePath) + " " + string.Join(" ", args) };
            ListBox list = new ListBox { Dock = DockStyle.Fill };
            if (args.Length > 0 && Directory.Exists(args[0]))
                list.Items.AddRange(Directory.GetFileSystemEntries(args[0]));
            form.Controls.Add(list);
            Application.Run(form);
        }
    }
}
