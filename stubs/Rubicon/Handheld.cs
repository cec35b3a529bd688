// Stand-in for an emulated (Rubicon) handheld: listens on 127.0.0.1:7005 and answers the program's protobuf requests
// (length-prefixed Request in, Response out). Files sent to it are stored under their device path inside the folder
// given on the command line; installing a firmware zip takes its version from system/build.prop.
// Start: mono RubiconStandIn.exe <folder> [release version]
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Com.Fenvivia.Danube.Systemcenteragent.Protobuf;
using ProtoBuf;

namespace RubiconStandIn
{
    public class Handheld
    {
        public const int Port = 7005;

        private readonly string _folder;
        private string _releaseVersion;
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, Port);

        public Handheld(string folder, string releaseVersion)
        {
            _folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            _releaseVersion = releaseVersion;
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: RubiconStandIn.exe <folder> [release version]");
                return;
            }
            new Handheld(args[0], args.Length > 1 ? args[1] : "1.0.0.0").Start();
            Console.WriteLine("Rubicon stand-in on 127.0.0.1:" + Port + ", files in " + Path.GetFullPath(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // stopped
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                Request request;
                while ((request = Serializer.DeserializeWithLengthPrefix<Request>(stream, PrefixStyle.Base128)) != null)
                    Serializer.SerializeWithLengthPrefix(stream, Answer(request), PrefixStyle.Base128);
            }
        }

        private Response Answer(Request request)
        {
            if (request.GetDeviceInfoRequest != null)
                return new Response { GetDeviceInfoResponse = new GetDeviceInfoResponse { DeviceName = "Rubicon stand-in", FenviviaReleaseVersion = _releaseVersion } };
            if (request.SendFileRequest != null)
                return new Response { SendFileResponse = new SendFileResponse { Result = Step("send " + request.SendFileRequest.Path, () => Store(request.SendFileRequest)) } };
            if (request.InstallFirmwareRequest != null)
                return new Response { InstallFirmwareResponse = new InstallFirmwareResponse { Result = Step("install firmware " + request.InstallFirmwareRequest.Path, () => Install(request.InstallFirmwareRequest.Path)) } };
            if (request.SetEmulationMenuCardRequest != null)
                return new Response { SetEmulationMenuCardResponse = new SetEmulationMenuCardResponse { Result = Step("set menu card " + request.SetEmulationMenuCardRequest.Path, () => Existing(request.SetEmulationMenuCardRequest.Path)) } };
            if (request.SetEmulationBeltprinterImageRequest != null)
                return new Response { SetEmulationBeltprinterImageResponse = new SetEmulationBeltprinterImageResponse { Result = Step("set belt-printer image " + request.SetEmulationBeltprinterImageRequest.Index + " " + request.SetEmulationBeltprinterImageRequest.Path, () => Existing(request.SetEmulationBeltprinterImageRequest.Path)) } };
            return new Response();
        }

        private static Result Step(string what, Action action)
        {
            try
            {
                action();
                Console.WriteLine(what + ": ok");
                return new Result();
            }
            catch (Exception ex)
            {
                Console.WriteLine(what + ": " + ex.Message);
                return new Result { Error = true, ErrorText = ex.Message };
            }
        }

        private string LocalPath(string devicePath)
        {
            string path = Path.GetFullPath(Path.Combine(_folder, devicePath.TrimStart('/')));
            if (!path.StartsWith(_folder + Path.DirectorySeparatorChar))
                throw new IOException("path outside the device: " + devicePath);
            return path;
        }

        private string Existing(string devicePath)
        {
            string path = LocalPath(devicePath);
            if (!File.Exists(path))
                throw new FileNotFoundException("no such file: " + devicePath);
            return path;
        }

        private void Store(SendFileRequest part)
        {
            string path = LocalPath(part.Path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = new FileStream(path, part.Offset == 0 ? FileMode.Create : FileMode.Open))
            {
                if (file.Length != part.Offset)
                    throw new IOException("offset " + part.Offset + " does not follow the " + file.Length + " bytes received");
                file.Seek(0, SeekOrigin.End);
                if (part.Data != null)
                    file.Write(part.Data, 0, part.Data.Length);
            }
        }

        private void Install(string devicePath)
        {
            using (ZipArchive zip = ZipFile.OpenRead(Existing(devicePath)))
            {
                ZipArchiveEntry buildProp = zip.GetEntry("system/build.prop");
                if (buildProp == null)
                    throw new InvalidDataException("no system/build.prop in " + devicePath);
                using (StreamReader reader = new StreamReader(buildProp.Open()))
                {
                    Match version = Regex.Match(reader.ReadToEnd(), @"ro\.build\.version=(\S+)");
                    if (!version.Success)
                        throw new InvalidDataException("no ro.build.version in system/build.prop");
                    _releaseVersion = version.Groups[1].Value;
                }
            }
        }
    }
}
