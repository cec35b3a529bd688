/*
 * Signature for handlers told that an update cannot proceed, taking the sender and
 * CannotUpdateEventArgs.
 */
namespace EldaTor
{
    public delegate void CannotUpdateEventHandler(object sender, CannotUpdateEventArgs e);
}
