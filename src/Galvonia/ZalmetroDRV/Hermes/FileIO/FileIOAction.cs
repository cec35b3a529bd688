/*
 * Byte file IO actions: read a file, list a directory, get status, and get the firmware update
 * error message.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    internal enum FileIOAction : byte
    {
        ReadFile = 0x00,
        ListDirectory = 0x01,
        GetStatus = 0x02,
        GetFWUpdateErrorMessage = 0x03,
    }
}
