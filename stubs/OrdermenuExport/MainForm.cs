// Stand-in for the menucard converter (an external program, not part of this project): it takes
// a menucard layout (.lay) and writes the menucard (.mem) that the handheld loads. The real
// formats are not known here, so the layout's bytes become the menucard as they are.
using System.IO;
using System.Windows.Forms;

namespace OmanOrdermenuExport
{
    public class MainForm
    {
        /// <summary>
        /// Converts layFile into memFile; false when the layout cannot be read.
        /// </summary>
        public static bool ShowModalDialog(IWin32Window owner, string layFile, string memFile)
        {
            if (!File.Exists(layFile))
                return false;
            File.Copy(layFile, memFile, true);
            return true;
        }
    }
}
