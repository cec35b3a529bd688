namespace EldaTor
{
    /// <summary>
    /// Steps of connecting; Connected is the last one.
    /// </summary>
    public enum EldaTorState
    {
        StartConnecting,
        TryBaudrate,
        ResetNetwork,
        Connected
    }
}
