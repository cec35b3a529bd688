namespace GALVONIA.ZalmetroDRV.Hermes.Perform
{
    /// <summary>
    /// The scripting service of a Sol.
    /// </summary>
    internal interface IScripting : IHermesService
    {
    }
}
