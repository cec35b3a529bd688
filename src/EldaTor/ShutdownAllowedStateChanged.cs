/*
 * Signature for handlers told that the shutdown-allowed state has changed.
 */
namespace EldaTor
{
    public delegate void ShutdownAllowedStateChanged(object sender, ShutdownEventArgs genericEventArgs);
}
