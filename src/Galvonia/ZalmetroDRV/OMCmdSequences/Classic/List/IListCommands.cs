namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.List
{
    /// <summary>
    /// The list commands of a classic device.
    /// </summary>
    internal interface IListCommands
    {
    }
}
