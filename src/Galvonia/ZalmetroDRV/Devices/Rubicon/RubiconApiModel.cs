using System;
using System.IO;
using Com.Fenvivia.Danube.Systemcenteragent.Protobuf;
using ProtoBuf;

namespace GALVONIA.ZalmetroDRV.Devices.Rubicon
{
    /// <summary>
    /// Requests to a Rubicon handheld: each Request goes out length-prefixed on the channel's
    /// request stream and the device answers with one length-prefixed Response.
    /// </summary>
    internal class RubiconApiModel
    {
        /// <summary>
        /// Bytes of a file sent in one SendFileRequest.
        /// </summary>
        private const int SendFileChunkSize = 64 * 1024;

        private IRubiconChannel _channel;
        private volatile bool _abortSendFile = false;

        public RubiconApiModel(IRubiconChannel channel)
        {
            _channel = channel;
        }

        private Response Send(Request request)
        {
            Serializer.SerializeWithLengthPrefix(_channel.GetRequestStream(), request, PrefixStyle.Base128);
            Response response = Serializer.DeserializeWithLengthPrefix<Response>(_channel.GetResponseStream(), PrefixStyle.Base128);
            if (response == null)
                throw new IOException("The device closed the connection.");
            return response;
        }

        public GetDeviceInfoResponse GetDeviceInfo()
        {
            return Send(new Request { GetDeviceInfoRequest = new GetDeviceInfoRequest() }).GetDeviceInfoResponse;
        }

        public SendFileResponse SendFile(Stream source, string path, Action<int> progress)
        {
            return SendFile(source, path, progress, source.Length, 0);
        }

        /// <summary>
        /// Sends the stream in parts to path on the device. Progress is in percent of totalSize, of
        /// which alreadySent bytes went before this file. Stops at the first answer with an error;
        /// after AbortSendFile it stops sending and returns the last answer.
        /// </summary>
        public SendFileResponse SendFile(Stream source, string path, Action<int> progress, long totalSize, long alreadySent)
        {
            SendFileResponse response;
            byte[] buffer = new byte[SendFileChunkSize];
            long offset = 0;
            do
            {
                int read = source.Read(buffer, 0, buffer.Length);
                byte[] data = new byte[read];
                Array.Copy(buffer, data, read);
                response = Send(new Request { SendFileRequest = new SendFileRequest { Path = path, Offset = offset, Data = data } }).SendFileResponse;
                offset += read;
                if (totalSize > 0)
                    progress((int)((alreadySent + offset) * 100 / totalSize));
            }
            while (!response.Result.Error && !_abortSendFile && offset < source.Length);
            return response;
        }

        public void AbortSendFile()
        {
            _abortSendFile = true;
        }

        public InstallFirmwareResponse InstallFirmware(string path)
        {
            return Send(new Request { InstallFirmwareRequest = new InstallFirmwareRequest { Path = path } }).InstallFirmwareResponse;
        }

        public SetEmulationMenuCardResponse SetMenucard(string path)
        {
            return Send(new Request { SetEmulationMenuCardRequest = new SetEmulationMenuCardRequest { Path = path } }).SetEmulationMenuCardResponse;
        }

        public SetEmulationBeltprinterImageResponse SetBeltprinterImage(string path, int index)
        {
            return Send(new Request { SetEmulationBeltprinterImageRequest = new SetEmulationBeltprinterImageRequest { Path = path, Index = index } }).SetEmulationBeltprinterImageResponse;
        }
    }
}
