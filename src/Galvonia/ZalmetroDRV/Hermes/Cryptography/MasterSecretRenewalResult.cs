namespace GALVONIA.ZalmetroDRV.Hermes.Cryptography
{
    /// <summary>
    /// Zero is success. The other values count up from it.
    /// </summary>
    internal enum MasterSecretRenewalResult
    {
        Successfull = 0,

        /// <summary>
        /// Client isn't trusted
        /// </summary>
        ClientNotTrusted,

        /// <summary>
        /// Decryption failed
        /// </summary>
        ErrorOnClient
    }
}
