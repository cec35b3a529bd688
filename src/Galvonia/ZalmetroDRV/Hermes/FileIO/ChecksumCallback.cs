namespace GALVONIA.ZalmetroDRV.Hermes.FileIO
{
    /// <summary>
    /// Callback for a checksum operation
    /// </summary>
    /// <param name="checksum">checksum of a file object</param>
    public delegate void ChecksumCallback(int checksum);
}
