using GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Drawing;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    /// The command sequences of an OMT.
    /// </summary>
    internal interface IOmtCommands : ICommands
    {
        IDrawingCommands Drawing { get; set; }
    }
}
