/*
 * Pin numbers 30 and 31 for the Columbus ST BOOT0 and NRST_NOT lines.
 */
namespace UseRadPCInterfaceNamespace
{
    internal enum DEDICATED_IO_PIN
    {
        DEDICATED_IO_COLUMBUS_ST_BOOT0 = 30,
        DEDICATED_IO_COLUMBUS_ST_NRST_NOT = 31,
    }
}
