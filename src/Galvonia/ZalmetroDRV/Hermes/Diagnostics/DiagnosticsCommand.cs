/*
 * Diagnostics command code 1 sends an echo request.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Diagnostics
{
    internal enum DiagnosticsCommand : byte
    {
        ECHO_REQUEST = 1,
    }
}
