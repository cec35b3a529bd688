namespace GALVONIA.ZalmetroDRV.Hermes.Ordercard
{
    /// <summary>
    /// The order card reader of a Sol.
    /// </summary>
    internal interface IOrdercard
    {
    }
}
