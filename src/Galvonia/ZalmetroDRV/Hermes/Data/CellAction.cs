/*
 * Byte actions that a record cell can trigger; values 0x04 and 0x06 are not defined.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
    internal enum CellAction : byte
    {
        None = 0x00,
        AddValue = 0x01,
        SetValue = 0x02,
        ShowNumpad = 0x03,
        RecordSet = 0x05,
        Transmit = 0x07,
        TransmitReset = 0x08
    }
}
