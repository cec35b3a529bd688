using GALVONIA.ZalmetroDRV.Utils;
using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Drawing;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    /// The command sequences of a LEO.
    /// </summary>
    internal interface ILeoCommands : ICommands
    {
        IDrawingCommands Drawing { get; set; }

        ICommand ClearScreen();

        ICommand PrintText(string text);
    }
}
