using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.BeltPrinter;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    /// The command sequences of a MAX: those of a DON, a message box and the belt printer. Each method adds one
    /// command to CommandList.
    /// </summary>
    internal interface IMaxCommands : IDonCommands
    {
        ICommand MessageBox(string caption, string text);

        IBeltPrinterCommands BeltPrinter { get; }
    }
}
