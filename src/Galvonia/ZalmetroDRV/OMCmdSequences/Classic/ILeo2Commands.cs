using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.BeltPrinter;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    /// The command sequences of a LEO2: those of a DON, a string input with its settings, a message box and the belt
    /// printer. Each method adds one command to CommandList.
    /// </summary>
    internal interface ILeo2Commands : IDonCommands
    {
        ICommand GetString(int maxLength, bool echo, int timeout, bool autoReturn, int mode);

        ICommand MessageBox(string caption, string text);

        IBeltPrinterCommands BeltPrinter { get; }
    }
}
