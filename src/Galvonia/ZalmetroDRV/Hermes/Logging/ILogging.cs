namespace GALVONIA.ZalmetroDRV.Hermes.Logging
{
    /// <summary>
    /// The logging service of a Sol.
    /// </summary>
    internal interface ILogging : IHermesService
    {
    }

    /// <summary>
    /// Commands the device sends to the logging service (address 0).
    /// </summary>
    internal enum HermesToHostServiceCommand : byte
    {
        COMMUNICATION_LOG = 0x01
    }
}
