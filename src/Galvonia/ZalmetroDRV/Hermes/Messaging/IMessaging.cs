namespace GALVONIA.ZalmetroDRV.Hermes.Messaging
{
    /// <summary>
    /// Text messages to and from a Sol.
    /// </summary>
    internal interface IMessaging
    {
    }
}
