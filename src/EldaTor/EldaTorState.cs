namespace EldaTor
{
    /// <summary>
    /// Library connection states carried by EldaTorStateChangedEventArgs; serial and IP connections
    /// each have their own ready state. StartConnecting to Connected are the steps of connecting.
    /// </summary>
    public enum EldaTorState
    {
        EldaTor_NotInitialized,
        EldaTor_ReadySerial,
        EldaTor_ConnectingIP,
        EldaTor_ReadyIP,
        EldaTor_Disconnecting,
        EldaTor_Disconnected,
        StartConnecting,
        TryBaudrate,
        ResetNetwork,
        Connected
    }
}
