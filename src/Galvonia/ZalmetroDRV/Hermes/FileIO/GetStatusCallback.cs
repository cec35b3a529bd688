/*
 * Callback that receives an array of status entries plus an opaque argument object.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    internal delegate void GetStatusCallback(StatusEntry[] entries, object callbackArg);
}
