/*
 * Public data interface. It downloads a data object's source stream to that object's device path,
 * or requests a checksum that is delivered through a callback.
 */
using System;
using GALVONIA.ZalmetroDRV.Hermes.FileIO;

namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
    public interface IData : IDisposable
    {
        void Download(IDataObject obj);
        void GetChecksum(ChecksumCallback callback);
    }

    public interface IDataObject
    {
        System.IO.Stream SourceStream { get; }
        String DeviceDataPath { get; }
    }
}
