namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Drawing
{
    /// <summary>
    /// The drawing commands of the Don, Leo2 and Max.
    /// </summary>
    internal interface IDrawingCommands20 : IDrawingCommands
    {
    }
}
