namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Drawing
{
    /// <summary>
    /// The drawing commands of a classic device.
    /// </summary>
    internal interface IDrawingCommands
    {
    }
}
