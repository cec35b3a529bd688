/*
 * Disposable channel that exposes separate request and response streams.
 */
using System;
using System.IO;

namespace GALVONIA.ZalmetroDRV.Devices.Rubicon
{
    internal interface IRubiconChannel : IDisposable
    {
        Stream GetRequestStream();
        Stream GetResponseStream();
    }
}
