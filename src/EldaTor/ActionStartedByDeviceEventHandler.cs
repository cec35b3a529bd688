/*
 * Signature for handlers told that a device started an action, taking the sender and
 * ActionStartedByDeviceEventArgs.
 */
namespace EldaTor
{
    public delegate void ActionStartedByDeviceEventHandler(object sender, ActionStartedByDeviceEventArgs e);
}
