/*
 * Diagnostics event code 1 carries the echo reply.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Diagnostics
{
    internal enum DiagnosticsEvent : byte
    {
        ECHO_REPLY = 1,
    }
}
