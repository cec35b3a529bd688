/*
 * Kinds of content a Rubicon upgrade can carry: firmware, beltprinter images, or a menucard.
 */
namespace EldaTor.Rubicon
{
    internal enum RubiconUpgradeType
    {
        Firmware,
        BeltprinterImages,
        Menucard
    }
}
