using GALVONIA.ZalmetroDRV.Hermes.Forms;

namespace GALVONIA.ZalmetroDRV.Hermes
{
    /// <summary>
    /// The frontend service: the forms on the device's screen. It is the parent of the forms.
    /// </summary>
    internal interface IFrontend : IHermesService, IWidgetContainer
    {
    }
}
