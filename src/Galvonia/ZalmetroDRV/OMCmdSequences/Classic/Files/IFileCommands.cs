namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Files
{
    /// <summary>
    /// The file commands of a classic device.
    /// </summary>
    internal interface IFileCommands
    {
    }
}
