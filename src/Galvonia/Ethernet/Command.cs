/*
 * Byte-sized command codes; only HERMES_DATA, with value 0x01, is defined.
 */
namespace GALVONIA.Ethernet
{
    enum Command : byte
    {
        HERMES_DATA = 0x01
    }
}
