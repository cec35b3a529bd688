using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    /// Command that saves sequence blocks on the device.
    /// </summary>
    internal interface ISaveSequenceBlockCommand : ICommand
    {
    }
}
