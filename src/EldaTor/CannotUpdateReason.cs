/*
 * Reasons an update is refused: the firmware is too old, a Leo2 has no Menucard, or the firmware
 * file is not found.
 */
namespace EldaTor
{
    public enum CannotUpdateReason
    {
        FWTooOld,
        Leo2NoMenucard,
        FWFileNotFound,
    }
}
