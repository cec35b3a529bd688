/*
 * Signature for connection error handlers, taking the sender and ConnectionErrorEventArgs.
 */
namespace EldaTor
{
    public delegate void ConnectionErrorEventHandler(object sender, ConnectionErrorEventArgs e);
}
