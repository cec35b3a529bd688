namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// Kind of Bluetooth service. UNKNOWN (0xFFFF) covers all services that are not belt printers.
    /// </summary>
    internal enum BTServiceType
    {
        BELTPRINTER = 0x0000,
        /// <summary>
        /// The service type of plain bt devices (keyboards, headsets, etc.)
        /// </summary>
        UNKNOWN = 0xFFFF
    }
}
