/*
 * Visual style of list entries: button, double-region button or image button.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
    internal enum ListWidgetType
    {
        Button = 0,
        DoubleRegionButton = 1,
        ImageButton = 2,
    }
}
