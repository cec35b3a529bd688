/*
 * Marks an object that reports whether it runs as an emulation.
 */
namespace GALVONIA.ZalmetroDRV.Devices.Rubicon
{
    internal interface IRubiconEmulable
    {
        bool IsEmulation { get; }
    }
}
