using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Shows messages to the user; DialogService shows them as message boxes.
    /// </summary>
    internal interface IDialogService
    {
        DialogResult Show(string text);

        DialogResult Show(string text, string caption);

        DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
    }
}
