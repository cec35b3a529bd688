namespace GALVONIA.ZalmetroDRV.Hermes.DeviceService
{
    /// <summary>
    /// Handler for the end of a plain card read.
    /// </summary>
    internal delegate void PlainReadMSRFinishedEventHandler(object sender, PlainReadMSRFinishedEventArgs e);
}
