namespace EldaTor.Columbus
{
    /// <summary>
    /// Answer bytes of the STM32 boot loader (Constants._constACK and _constNAK).
    /// </summary>
    internal enum eMagicNumbers
    {
        ACK = Constants._constACK,
        NAK = Constants._constNAK,
    }
}
