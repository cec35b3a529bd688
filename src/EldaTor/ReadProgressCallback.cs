/*
 * Callback given a read length together with the caller's own callback argument.
 */
namespace EldaTor
{
    internal delegate void ReadProgressCallback(int lengthRead, object callbackArg);
}
