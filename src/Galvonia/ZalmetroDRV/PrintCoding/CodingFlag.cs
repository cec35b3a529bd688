namespace GALVONIA.ZalmetroDRV.PrintCoding
{
    /// <summary>
    /// Bits of the first data byte of a user information telegram.
    /// </summary>
    internal enum CodingFlag : byte
    {
        SensitiveData = 0x01
    }

    /// <summary>
    /// Marker values in the first data byte of a tag data telegram.
    /// </summary>
    internal enum Codes : byte
    {
        EncodedInformationIncluded = 0xFD
    }
}
