/*
 * Signature for action event handlers, used by the upgrader and log downloader events in this
 * code.
 */
namespace EldaTor
{
    public delegate void EldaTorActionEventHandler(object sender, EldaTorActionEventArgs e);
}
