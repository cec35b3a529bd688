// Stand-in for a Sol (Hermes) handheld on loopback. It finds the program over UDP on the host port (HELLO_HOST, then
// HELLO_CLIENT from the host, then GO with its TCP port), lets the host connect by TCP and powers on. Then it echoes
// diagnostics pings byte for byte, serves FileIO on a folder of its own (open, read, write, seek, close, directory
// listing, status "/config/status", checksum, delete, the log archive "<<getlog>>" zipped from <folder>/log and the
// update log "<<getupdatelog>>"), takes the maintenance update steps, restarts after an update and on request (a new
// handshake and power-on with a new session; the power-on tells whether the update file was there), and answers form
// postbacks; it keeps the forms and widgets the host creates, with their texts and values, and prints each shown form
// as it changes. Opcodes and layouts: README (Sol stand-in).
// Start: mono SolStandIn.exe <folder> [serial] [host port] [hardware options] [version]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SolStandIn
{
    public class Handheld
    {
        private const int DEVICE = 0, FILE_IO = 1, FRONTEND = 2, MAINTENANCE = 15, DIAGNOSTICS = 128;

        private readonly string _folder;
        private readonly int _serial;
        private readonly IPEndPoint _host;
        private readonly OpenFile[] _files = new OpenFile[8];
        private readonly object _sendLock = new object();
        private readonly Random _random = new Random();
        private Thread _thread;
        private TcpListener _listener;
        private UdpClient _udp;
        private Socket _tcp;
        private volatile bool _stopped;
        private bool _restart;

        /// <summary>Session id of the last power-on, and the one the host started.</summary>
        public int SessionId { get; private set; }
        public int StartedSession { get; private set; }
        /// <summary>Path given by the last UpdateDownloadFinished; the next power-on reports a failed update when
        /// no such file is in the folder.</summary>
        public string UpdatePath { get; private set; }
        public int UpdateProgress { get; private set; }
        /// <summary>Firmware version the power-on reports (major, minor).</summary>
        public Version Version { get; set; } = new Version(1, 1);
        /// <summary>Hardware the power-on reports, e.g. 0x01 Bluetooth (a Sol Plus with its belt printer).</summary>
        public byte HardwareOptions { get; set; }
        /// <summary>Ids of the forms the host created on the screen, and the types of the widgets it created.</summary>
        public readonly List<int> Forms = new List<int>();
        public readonly List<byte> Widgets = new List<byte>();
        private static readonly string[] WidgetTypes = { "form", "button", "label", "panel", "progress bar", "textbox", "checkbox", "fax" };

        /// <summary>A form or widget on the screen, by its id.</summary>
        private class Shown
        {
            public int Parent;                  // 0 for a form
            public byte Type;
            public string Name, Text = "";
            public int? Value;
            public bool Visible;
        }
        private readonly Dictionary<int, Shown> _screen = new Dictionary<int, Shown>();
        private readonly HashSet<int> _changed = new HashSet<int>();

        public Handheld(string folder, int serial, int hostPort)
        {
            _folder = Path.GetFullPath(folder);
            _serial = serial;
            _host = new IPEndPoint(IPAddress.Loopback, hostPort);
            Directory.CreateDirectory(_folder);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SolStandIn.exe <folder> [serial] [host port] [hardware options] [version]");
                return;
            }
            int serial = args.Length > 1 ? int.Parse(args[1]) : 4711;
            int port = args.Length > 2 ? int.Parse(args[2]) : 25000;
            byte options = args.Length > 3 ? byte.Parse(args[3]) : (byte)0;
            Version version = args.Length > 4 ? new Version(args[4]) : new Version(1, 1);
            new Handheld(args[0], serial, port) { HardwareOptions = options, Version = version }.Start();
            Console.WriteLine("Sol stand-in " + serial + ", version " + version + ", looking for the host on 127.0.0.1:" + port + ", files in " + Path.GetFullPath(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// The handheld goes away: it closes its link and answers nothing more.
        /// </summary>
        public void Stop()
        {
            _stopped = true;
            Disconnect();
            _thread.Join();
        }

        private void Run()
        {
            while (!_stopped)
            {
                try
                {
                    Connect();
                    PowerOn();
                    Serve();
                }
                catch (Exception e)
                {
                    if (!_stopped)
                        Console.WriteLine("link lost: " + e.Message);
                }
                Disconnect();
                if (_restart)
                    Console.WriteLine("restarting");
                _restart = false;
            }
        }

        private void Disconnect()
        {
            lock (_sendLock)
            {
                if (_tcp != null) _tcp.Close();
                if (_listener != null) _listener.Stop();
                if (_udp != null) _udp.Close();
                _tcp = null;
                _listener = null;
                _udp = null;
            }
        }

        #region Handshake

        private void Connect()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            int tcpPort = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            _udp.Client.ReceiveTimeout = 1000;
            while (!_stopped)
            {
                SendUdp("HELLO_HOST\nName=" + _serial + "\nProtocols=HERMESTCP\n\n");
                if (ReceiveUdp().StartsWith("HELLO_CLIENT\n"))
                {
                    SendUdp("GO\nProtocol=HERMESTCP\nPort=" + tcpPort + "\n\n");
                    for (int i = 0; i < 20 && !_listener.Pending(); i++)
                        Thread.Sleep(100);
                    if (_listener.Pending())
                    {
                        _tcp = _listener.AcceptSocket();
                        Console.WriteLine("connected to " + _tcp.RemoteEndPoint);
                        return;
                    }
                }
            }
            throw new IOException("stopped");
        }

        private void SendUdp(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            _udp.Send(bytes, bytes.Length, _host);
        }

        private string ReceiveUdp()
        {
            try
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                return Encoding.ASCII.GetString(_udp.Receive(ref from));
            }
            catch (SocketException e)
            {
                // No host yet (timeout, or the port is unreachable): try again.
                if (e.SocketErrorCode != SocketError.TimedOut)
                    Thread.Sleep(1000);
                return string.Empty;
            }
        }

        #endregion

        #region Frames and blocks

        private void PowerOn()
        {
            SessionId = _random.Next(1, int.MaxValue);
            bool updateFailed = UpdatePath != null && !File.Exists(DevicePath(UpdatePath));
            List<byte> data = new List<byte> { 0x01, 0x00, (byte)Version.Major, (byte)Version.Minor, HardwareOptions, 0x00, 1 };
            AddInt(data, SessionId);
            data.Add((byte)(updateFailed ? 0x01 : 0x00));
            AddInt(data, 0);        // resource checksum
            AddInt(data, 0);        // data checksum
            AddInt(data, 0);        // session time
            SendBlock(DEVICE, 0, data);
            Console.WriteLine("power-on, session " + SessionId + (updateFailed ? ", last update failed" : ""));
        }

        /// <summary>
        /// One frame: [0x01 HERMES_DATA][sensitive][length lo][length hi] and the blocks
        /// [service][2 + n][address lo][address hi][n data bytes].
        /// </summary>
        private void SendBlock(int service, int address, IList<byte> data)
        {
            List<byte> frame = new List<byte> { 0x01, 0x00, (byte)(data.Count + 4), (byte)((data.Count + 4) >> 8),
                (byte)service, (byte)(data.Count + 2), (byte)address, (byte)(address >> 8) };
            frame.AddRange(data);
            lock (_sendLock)
            {
                if (_tcp != null)
                    _tcp.Send(frame.ToArray());
            }
        }

        private void Serve()
        {
            while (!_stopped && !_restart)
            {
                byte[] header = ReadExactly(4);
                byte[] payload = ReadExactly(header[2] | (header[3] << 8));
                for (int i = 0; i + 4 <= payload.Length; i += 2 + payload[i + 1])
                {
                    int address = payload[i + 2] | (payload[i + 3] << 8);
                    Block(payload[i], address, new ArraySegment<byte>(payload, i + 4, payload[i + 1] - 2));
                }
                PrintScreen();
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count; )
            {
                int n = _tcp.Receive(buffer, done, count - done, SocketFlags.None);
                if (n == 0)
                    throw new IOException("closed by the host");
                done += n;
            }
            return buffer;
        }

        /// <summary>
        /// A block may hold several commands one after another; each is handled on its own.
        /// </summary>
        private void Block(int service, int address, ArraySegment<byte> block)
        {
            byte[] d = new byte[block.Count];
            Array.Copy(block.Array, block.Offset, d, 0, block.Count);
            for (int i = 0; i < d.Length; )
            {
                int length = CommandLength(service, address, d, i);
                if (length <= 0)
                {
                    Console.WriteLine("ignored: service " + service + ", address " + address + ", " + BitConverter.ToString(d, i));
                    return;
                }
                byte[] command = new byte[length];
                Array.Copy(d, i, command, 0, length);
                Command(service, address, command);
                i += length;
            }
        }

        private static int CommandLength(int service, int address, byte[] d, int i)
        {
            int op = d[i];
            if (service == DEVICE && address == 0)
                return op == 0x01 ? 5 : op == 0x10 ? 2 : 1;
            if (service == DIAGNOSTICS && address == 0 && op == 0x01)
                return 2 + d[i + 1];
            if (service == FILE_IO && address == 0)
            {
                switch (op)
                {
                    case 0x01: return 5 + d[i + 3];
                    case 0x02: case 0x04: return 3 + d[i + 1];
                    case 0x03: case 0x05: return 2 + d[i + 1];
                }
            }
            if (service == FILE_IO)
            {
                switch (op)
                {
                    case 0x12: return 2 + d[i + 1];
                    case 0x11: return 3;
                    case 0x13: return 6;
                    case 0x14: return 1;
                }
            }
            if (service == MAINTENANCE && address == 0)
                return op == 254 ? 2 + d[i + 1] : op == 253 || op == 252 ? 2 : 1;
            if (service == FRONTEND)
            {
                switch (op)
                {
                    case 0x01: case 0x10: return 5 + d[i + 4];
                    case 0x02: case 0x17: case 0x20: case 0x29: return 2 + d[i + 1];
                    case 0x15: case 0x16: return 5;
                    case 0x21: case 0x25: case 0x2C: return 3;
                    case 0x14: case 0x18: case 0x19: case 0x26: case 0x28: case 0x2A: case 0x2B: return 1;
                    default: return 2;
                }
            }
            return 0;
        }

        private void Command(int service, int address, byte[] c)
        {
            switch (service)
            {
                case DEVICE:
                    if (c[0] == 0x01)
                        StartedSession = BitConverter.ToInt32(c, 1);
                    break;
                case DIAGNOSTICS:
                    SendBlock(DIAGNOSTICS, 0, c);
                    break;
                case FILE_IO:
                    if (address == 0) FileService(c);
                    else FileCommand(address, c);
                    break;
                case MAINTENANCE:
                    Maintenance(c);
                    break;
                case FRONTEND:
                    if (c[0] == 0x01)
                        lock (Forms) Forms.Add(c[1] | (c[2] << 8));
                    if (c[0] == 0x10)
                        lock (Widgets) Widgets.Add(c[3]);
                    if (c[0] == 0x19)
                        SendBlock(FRONTEND, address, c);
                    Frontend(address, c);
                    break;
            }
        }

        #endregion

        #region Screen

        /// <summary>
        /// Keeps what a frontend command creates, changes or destroys: [0x01 form | 0x10 widget][id lo][id hi][type][name]
        /// (a widget on the address of its parent), and on a widget's address 0x11 show, 0x14 destroy, 0x20 text,
        /// 0x21 text by id, 0x29 appended text, 0x2A clear, 0x30 value.
        /// </summary>
        private void Frontend(int address, byte[] c)
        {
            int end;
            Shown shown;
            if (c[0] == 0x01 || c[0] == 0x10)
            {
                int id = c[1] | (c[2] << 8);
                _screen[id] = new Shown { Parent = c[0] == 0x01 ? 0 : address, Type = c[0] == 0x01 ? (byte)0 : c[3], Name = GetText(c, 4, out end),
                                     Visible = c[0] == 0x10 };     // a form shows once it is told to, a widget at once
                _changed.Add(id);
                return;
            }
            if (!_screen.TryGetValue(address, out shown))
                return;
            switch (c[0])
            {
                case 0x11: shown.Visible = c[1] != 0; break;
                case 0x14: _screen.Remove(address); break;
                case 0x20: shown.Text = GetText(c, 1, out end); break;
                case 0x21: shown.Text = "text #" + (c[1] | (c[2] << 8)); break;
                case 0x29: shown.Text += GetText(c, 1, out end); break;
                case 0x2A: shown.Text = ""; break;
                case 0x30: shown.Value = c[1]; break;
                default: return;
            }
            _changed.Add(address);
        }

        /// <summary>
        /// Prints each shown form that the last frame changed, with its visible widgets, their texts and values.
        /// </summary>
        private void PrintScreen()
        {
            HashSet<int> forms = new HashSet<int>();
            foreach (int id in _changed)
            {
                int form = id;
                while (_screen.ContainsKey(form) && _screen[form].Parent != 0)
                    form = _screen[form].Parent;
                if (_screen.ContainsKey(form) && _screen[form].Visible)
                    forms.Add(form);
            }
            _changed.Clear();
            foreach (int form in forms)
            {
                Console.WriteLine("shows form " + form + Named(form, _screen[form]) + (_screen[form].Text != "" ? " \"" + _screen[form].Text + "\"" : ""));
                PrintWidgets(form, "  ");
            }
        }

        /// <summary>The name, where the host gave one other than the id.</summary>
        private static string Named(int id, Shown shown)
        {
            return shown.Name != "" && shown.Name != id.ToString() ? " " + shown.Name : "";
        }

        private void PrintWidgets(int parent, string indent)
        {
            foreach (KeyValuePair<int, Shown> widget in _screen)
            {
                if (widget.Value.Parent != parent || !widget.Value.Visible)
                    continue;
                Shown w = widget.Value;
                Console.WriteLine(indent + (w.Type < WidgetTypes.Length ? WidgetTypes[w.Type] : "widget type " + w.Type) + " " + widget.Key
                                  + Named(widget.Key, w) + " \"" + w.Text + "\""
                                  + (w.Value.HasValue ? (w.Type == 4 ? " " + w.Value + "%" : " value " + w.Value) : ""));
                PrintWidgets(widget.Key, indent + "  ");
            }
        }

        #endregion

        #region FileIO

        private class OpenFile
        {
            public byte[] Content;          // what a read returns; null for a file opened for writing
            public FileStream Stream;
            public int Position;
        }

        /// <summary>
        /// A device path in the folder, which is "/"; ".." at the top stays at the top, as "/.." does.
        /// </summary>
        private string DevicePath(string path)
        {
            string full = _folder;
            foreach (string part in path.Split('/'))
                if (part == "..") { if (full != _folder) full = Path.GetDirectoryName(full); }
                else if (part != "" && part != ".") full = Path.Combine(full, part);
            return full;
        }

        private void FileService(byte[] c)
        {
            int end;
            switch (c[0])
            {
                case 0x01:                              // open: id, path, mode
                    int id = c[1] | (c[2] << 8);
                    string path = GetText(c, 3, out end);
                    _files[id] = Open(path, c[end]);
                    break;
                case 0x02:                              // list a file object: path, info
                    byte[] listing = Listing(GetText(c, 1, out end), c[end]);
                    for (int i = 0; i < listing.Length; i += 229)
                    {
                        int n = Math.Min(229, listing.Length - i);
                        List<byte> reply = new List<byte> { 0x02, (byte)n };
                        reply.AddRange(new ArraySegment<byte>(listing, i, n));
                        SendBlock(FILE_IO, 0, reply);
                    }
                    break;
                case 0x03:                              // checksum: path
                    string file = GetText(c, 1, out end);
                    List<byte> checksum = new List<byte> { 0x03 };
                    AddText(checksum, file);
                    AddInt(checksum, Checksum(DevicePath(file)));
                    SendBlock(FILE_IO, 0, checksum);
                    break;
                case 0x05:                              // delete: path
                    string target = DevicePath(GetText(c, 1, out end));
                    if (Directory.Exists(target)) Directory.Delete(target, true);
                    else File.Delete(target);
                    break;
            }
        }

        private OpenFile Open(string path, byte mode)
        {
            Console.WriteLine("open " + path + ", mode " + mode);
            OpenFile f = new OpenFile();
            string local = DevicePath(path);
            if (path == "<<getlog>>")
                f.Content = LogArchive();
            else if (path == "<<getupdatelog>>")
                f.Content = Encoding.UTF8.GetBytes(UpdatePath != null && !File.Exists(DevicePath(UpdatePath))
                    ? "update file " + UpdatePath + " not found" : "");
            else if (path == "/config/status")
                f.Content = Status();
            else if (Directory.Exists(local))
                f.Content = Listing(path, mode);
            else if ((mode & 0x02) != 0)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                f.Stream = new FileStream(local, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
            else
                f.Content = File.Exists(local) ? File.ReadAllBytes(local) : new byte[0];
            return f;
        }

        private void FileCommand(int id, byte[] c)
        {
            OpenFile f = _files[id];
            switch (c[0])
            {
                case 0x12:                              // write: length, data
                    f.Stream.Write(c, 2, c[1]);
                    f.Stream.Flush();
                    break;
                case 0x11:                              // read: count; reply [0x21][0 ok][length][data]
                    int n = Math.Min(c[1] | (c[2] << 8), f.Content.Length - f.Position);
                    List<byte> reply = new List<byte> { 0x21, 0x00, (byte)n };
                    reply.AddRange(new ArraySegment<byte>(f.Content, f.Position, n));
                    f.Position += n;
                    SendBlock(FILE_IO, id, reply);
                    break;
                case 0x13:                              // seek: offset, 2 = from the end
                    int offset = BitConverter.ToInt32(c, 1);
                    long length = f.Stream != null ? f.Stream.Length : f.Content.Length;
                    long position = c[5] == 0x02 ? length + offset : offset;
                    if (f.Stream != null) f.Stream.Position = position;
                    else f.Position = (int)position;
                    break;
                case 0x14:                              // close
                    if (f.Stream != null) f.Stream.Close();
                    _files[id] = null;
                    break;
            }
        }

        /// <summary>
        /// [count] then per entry: name, type (1 file, 2 directory), size if mode has 0x01, checksum if 0x02,
        /// owner rights if 0x04.
        /// </summary>
        private byte[] Listing(string path, byte mode)
        {
            string dir = DevicePath(path);
            List<byte> entries = new List<byte>();
            List<string> names = new List<string>(Directory.GetFileSystemEntries(dir));
            names.Sort(StringComparer.Ordinal);
            entries.Add((byte)names.Count);
            foreach (string name in names)
            {
                bool isFile = File.Exists(name);
                AddText(entries, Path.GetFileName(name));
                entries.Add((byte)(isFile ? 1 : 2));
                if ((mode & 0x01) != 0) AddInt(entries, isFile ? (int)new FileInfo(name).Length : 0);
                if ((mode & 0x02) != 0) AddInt(entries, isFile ? Checksum(name) : 0);
                if ((mode & 0x04) != 0) entries.Add(0);
            }
            return entries.ToArray();
        }

        /// <summary>
        /// [count] then key and value texts.
        /// </summary>
        private byte[] Status()
        {
            string[] status = { "Serial", _serial.ToString(), "Version", Version.ToString(), "Session", SessionId.ToString(),
                "Files", Directory.GetFiles(_folder, "*", SearchOption.AllDirectories).Length.ToString() };
            List<byte> data = new List<byte> { (byte)(status.Length / 2) };
            foreach (string text in status)
                AddText(data, text);
            return data.ToArray();
        }

        /// <summary>
        /// The size of the zip (4 bytes) and the zip of the log folder.
        /// </summary>
        private byte[] LogArchive()
        {
            string logs = Path.Combine(_folder, "log");
            Directory.CreateDirectory(logs);
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string file in Directory.GetFiles(logs))
                    using (Stream entry = archive.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        byte[] bytes = File.ReadAllBytes(file);
                        entry.Write(bytes, 0, bytes.Length);
                    }
            }
            List<byte> data = new List<byte>();
            AddInt(data, (int)zip.Length);
            data.AddRange(zip.ToArray());
            return data.ToArray();
        }

        /// <summary>
        /// The 32-bit sum of the file's bytes.
        /// </summary>
        private static int Checksum(string file)
        {
            int sum = 0;
            if (File.Exists(file))
                foreach (byte b in File.ReadAllBytes(file))
                    sum += b;
            return sum;
        }

        #endregion

        private void Maintenance(byte[] c)
        {
            int end;
            switch (c[0])
            {
                case 255: Console.WriteLine("update download started"); UpdateProgress = 0; break;
                case 252: UpdateProgress = c[1]; Console.WriteLine("update download " + c[1] + "%"); break;
                case 253: Console.WriteLine("update download aborted, reason " + c[1]); break;
                case 254:                               // the update is installed: the Sol restarts
                    UpdatePath = GetText(c, 1, out end);
                    Console.WriteLine("update download finished: " + UpdatePath);
                    _restart = true;
                    break;
                case 241: Console.WriteLine("erase user data"); break;
                case 240: _restart = true; break;
            }
        }

        private static void AddInt(List<byte> data, int value)
        {
            data.AddRange(BitConverter.GetBytes(value));
        }

        private static void AddText(List<byte> data, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            data.Add((byte)bytes.Length);
            data.AddRange(bytes);
        }

        private static string GetText(byte[] data, int pos, out int end)
        {
            end = pos + 1 + data[pos];
            return Encoding.UTF8.GetString(data, pos + 1, data[pos]);
        }
    }
}
