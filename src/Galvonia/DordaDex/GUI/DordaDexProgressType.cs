/*
 * How progress is shown: not at all, as a percentage, or as a range check.
 */
namespace Galvonia.DordaDex.GUI
{
    public enum DordaDexProgressType
    {
        None,
        Percent,
        RangeCheck
    }
}
