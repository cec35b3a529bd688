/*
 * Handler signature raised when a status bar icon is touched.
 */
namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    internal delegate void IconTouchedEventHandler(object sender, IconTouchedEventArgs e);
}
