namespace GALVONIA.ZalmetroDRV.Hermes
{
    /// <summary>
    /// Checks that the caller is on the expected thread.
    /// </summary>
    internal interface IHermesTreadVerification
    {
        void VerifyThread();
    }

}
