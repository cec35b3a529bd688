/*
 * Measurement unit for sizes: pixels or percent.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
    internal enum UnitType
    {
        PIXEL = 0,
        PERCENT = 1,
    }
}
