namespace EldaTor.Columbus
{
    /// <summary>
    /// Error codes of the serial flashing; the values are the numbers ColumbusDriver.GetErrorMessage
    /// turns into text.
    /// </summary>
    internal enum eErrorCode
    {
        CannotOpenPort = 16,
        NoAnswerFromSTM32F_AfterNAK = 17,
        NAK = 18,
        ErrorInHexFile = 32,
        NoAnswerFromSTM32F_AfterSendingCommand = 48,
        DifferentFlashData = 49,
        Exception = 255,
    }
}
