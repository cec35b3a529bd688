using GALVONIA.ZalmetroDRV.Utils;

namespace GALVONIA.ZalmetroDRV.OMCmdSequences.Classic
{
    /// <summary>
    /// A command sequence to be saved on the device at an address.
    /// </summary>
    internal interface ISequenceBlock
    {
        int Address { get; }

        ICommand Data { get; }
    }
}
