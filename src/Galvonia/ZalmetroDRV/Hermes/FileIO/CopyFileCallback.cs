namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    /// <summary>
    /// Callback to use with OMComm device for copy a file from target to host
    /// </summary>
    /// <param name="callbackArg">info passed to the callback</param>
    internal delegate void CopyFileCallback(object callbackArg);
}
