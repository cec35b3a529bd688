namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.IsoTXP
{
    /// <summary>
    /// The ISO transponder commands of a classic device.
    /// </summary>
    internal interface IIsoTxpCommands
    {
    }
}
