/*
 * Provides a single shared IDialogService whose Show overloads pass their arguments straight to
 * MessageBox.Show and return the button the user pressed.
 */
using System.Windows.Forms;

namespace Galvonia.DordaDex.GUI
{
    internal sealed class DialogService : IDialogService
    {
        /// <summary>
        /// Created once when the type initializes; Instance always returns this same object.
        /// </summary>
        static DialogService instance = new DialogService();

        public static DialogService Instance
        {
            get { return instance; }
        }

        public DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public DialogResult Show(string text, string caption,
           MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
