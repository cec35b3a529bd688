using System.IO;

namespace GALVONIA.ZalmetroDRV.Devices.Rubicon
{
    /// <summary>
    /// Two separate streams, one for requests and one for responses.
    /// </summary>
    internal interface IRubiconChannel
    {
        Stream GetRequestStream();
        Stream GetResponseStream();
    }
}
