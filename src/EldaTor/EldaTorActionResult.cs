/*
 * Outcome of an action: success, timeout, abort or error.
 */
namespace EldaTor
{
    public enum EldaTorActionResult
    {
        Okay,
        Timeout,
        Abort,
        Error,
    }
}
