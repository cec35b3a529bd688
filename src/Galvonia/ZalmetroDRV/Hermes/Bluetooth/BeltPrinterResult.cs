namespace GALVONIA.ZalmetroDRV.Hermes.Bluetooth
{
    /// <summary>
    /// Replies of a belt printer, as the events in BlueToothBeltPrinterEvent.
    /// </summary>
    internal enum BeltPrinterResult : byte
    {
        BELTPRINTER_RESULT = BlueToothBeltPrinterEvent.PrintOutJobResponse,
        BELTPRINTER_GENERAL_ERROR = BlueToothBeltPrinterEvent.GeneralErrorReponse
    }

    /// <summary>
    /// A macro of belt-printer commands, written to the device.
    /// </summary>
    internal interface IBeltPrinterMacro : IMacro<IBeltPrinterCommands>
    {
    }
}
