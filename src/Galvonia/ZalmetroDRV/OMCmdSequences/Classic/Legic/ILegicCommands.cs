namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic.Legic
{
    /// <summary>
    /// The Legic commands of a classic device.
    /// </summary>
    internal interface ILegicCommands
    {
    }
}
