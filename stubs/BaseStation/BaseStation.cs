// Stand-in for the radio base station (a device, not rebuilt): it sits on the far end of a
// serial line and plays the router that the program logs into, the network devices (OMB) in
// its serial list and the handhelds it is told to power on. It frames telegrams as the
// program does: DLE STX | snrLo snrHi 0 telNr instr data | DLE ETX | checksum (little endian),
// DLE doubled inside, checksum CRC-16 (0x8408, start 0) or byte sum over the unstuffed bytes.
// Commands, on the console or through Execute:
//   omb <snr> [version] | omt <snr> [version] (58000..58999: an OMT on the bus, else a power-on) | max <snr> | don <snr> | leo <snr> | leo2 <snr> | drop <snr>
//   version <snr> <major.minor>          (the version the router, OMB or OMT reports from now on; default 3.01)
//   max <snr> <ip> | don <snr> <ip>        (an emulated handheld; it answers 0x98 with the address)
//   send <snr> <instr> <data bytes...>     (hex bytes)
//   touch <snr> <button id> | key <snr> <key code> | press <snr> <key code> | status <snr> <data bytes...> (hex)
// A handheld shows what its screen telegrams carry (text, touch buttons, message boxes, belt-printer data,
// the other ESC commands by name), decoded as CommandBuilder encodes them, and answers each keyboard-buffer
// request (an empty buffer). It ACKs every telegram, so a firmware update gets an ACK for each block.
// An OMB or OMT restarts on its reboot telegram (at the end of a flash) and after it takes a licence key (0x0E):
// it leaves the router's serial list and answers nothing for RestartSeconds, then comes back.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace BaseStation
{
    public class Device
    {
        public int SerialNumber;
        public byte Major = 3, Minor = 1, Channel = 1;
        public byte TypeHigh = 0x55, TypeLow = 0xAA;   // 0x84 reply bytes 2..3, e.g. 0x55 0xAA = OMB2
        public int FlashBlocks;
        public bool Silent;                             // out of the air: neither acknowledges nor answers
        public bool Restarting;                         // silent and out of the serial list while it restarts
        public byte[] LicenceKey;                       // the last key taken (0x0E)
        public byte[] Address = new byte[4];          // answered to 0x98; 0.0.0.0 = reached by radio
        public readonly List<string> Screen = new List<string>();
        internal byte TelegramNumber;
        internal int LastReceived = -1;               // a repeated telegram number is ACKed again, not handled
    }

    public class Telegram
    {
        public int SerialNumber;
        public byte TelegramNumber, Instruction;
        public byte[] Data;
        public bool Crc;
        public override string ToString()
        {
            return string.Format("snr={0} telNr={1} instr={2:X2} data={3}", SerialNumber, TelegramNumber, Instruction,
                BitConverter.ToString(Data));
        }
    }

    public class Station
    {
        const byte DLE = 0x10, STX = 0x02, ETX = 0x03;
        const byte ROUTER_CMD = 0x70, XMT_ROUTER = 0x71, HOST_LOGIN = 0x60, ACK = 0x40, NAK = 0x41, POWER_ON = 0x30, POWER_OFF = 0x34,
            GET_IP = 0x98;
        const byte ASCII_SCREEN = 0x10, KEYB = 0x20, KEYB_STRING = 0x21, OM_STATUS = 0x91, ESC = 0x1B;

        // Parameter bytes after ESC and the command byte (CommandBuilder's table and the menu frame of the states).
        static readonly Dictionary<byte, int> EscLengths = new Dictionary<byte, int>
        {
            { (byte)'C', 0 }, { (byte)'J', 1 }, { (byte)'P', 3 }, { 0x94, 0 }, { (byte)'U', 3 }, { (byte)'u', 5 },
            { (byte)'K', 0 }, { (byte)'M', 0 }, { (byte)'T', 0 }, { (byte)'O', 0 }, { 0x95, 0 }, { (byte)'W', 4 },
            { (byte)'F', 11 }, { 0x97, 1 }, { (byte)'B', 2 }, { (byte)'X', 12 }
        };

        readonly SerialPort _port;
        readonly List<byte> _buffer = new List<byte>();
        readonly object _lock = new object();
        Thread _reader;
        public readonly Device Router;
        public readonly Dictionary<int, Device> Devices = new Dictionary<int, Device>();
        public readonly List<Telegram> Received = new List<Telegram>();
        public bool LoggedIn { get; private set; }
        public int RestartSeconds = 5;                  // longer than the 3 s between the host's serial list requests
        public event Action<Telegram> TelegramReceived;

        public Station(string portName, int routerSerialNumber)
        {
            _port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
            _port.ReadTimeout = 500;
            Router = new Device { SerialNumber = routerSerialNumber, TypeHigh = 0x56, TypeLow = 0xAB };
            Devices[routerSerialNumber] = Router;
        }

        public void Start()
        {
            _port.Open();
            _reader = new Thread(ReadLoop) { IsBackground = true, Name = "base station" };
            _reader.Start();
        }

        public void Stop()
        {
            _port.Close();
            if (_reader != null) _reader.Join();
        }

        void ReadLoop()
        {
            byte[] chunk = new byte[512];
            while (_port.IsOpen)
            {
                int n;
                try { n = _port.Read(chunk, 0, chunk.Length); }
                catch (TimeoutException) { continue; }
                catch (Exception) { return; }
                _buffer.AddRange(chunk.Take(n));
                Telegram t;
                while ((t = NextTelegram()) != null)
                    Handle(t);
            }
        }

        /// <summary>
        /// Cuts the next whole frame out of the buffer; bytes before DLE STX are dropped.
        /// </summary>
        Telegram NextTelegram()
        {
            while (true)
            {
                int start = -1;
                for (int i = 0; i + 1 < _buffer.Count; i++)
                    if (_buffer[i] == DLE && _buffer[i + 1] == STX) { start = i; break; }
                if (start < 0) return null;
                _buffer.RemoveRange(0, start);
                List<byte> body = new List<byte>();
                int end = -1;
                for (int i = 2; i + 1 < _buffer.Count; i++)
                {
                    if (_buffer[i] != DLE) { body.Add(_buffer[i]); continue; }
                    if (_buffer[i + 1] == DLE) { body.Add(DLE); i++; continue; }
                    if (_buffer[i + 1] == ETX) { end = i + 2; break; }
                    break;
                }
                if (end < 0 || end + 2 > _buffer.Count) return null;
                ushort sum = (ushort)(_buffer[end] | (_buffer[end + 1] << 8));
                _buffer.RemoveRange(0, end + 2);
                if (body.Count < 5 || body[2] != 0) continue;
                bool crc = sum == Crc(body);
                if (!crc && sum != Sum(body)) continue;
                return new Telegram
                {
                    SerialNumber = body[0] | (body[1] << 8), TelegramNumber = body[3], Instruction = body[4],
                    Data = body.Skip(5).ToArray(), Crc = crc
                };
            }
        }

        public static ushort Crc(IList<byte> data)
        {
            uint rc = 0;
            foreach (byte b in data)
            {
                uint x = b;
                for (int j = 0; j < 8; j++, x >>= 1)
                {
                    uint mix = x ^ rc;
                    rc >>= 1;
                    if ((mix & 1) != 0) rc ^= 0x8408;
                }
            }
            return (ushort)rc;
        }

        public static ushort Sum(IList<byte> data)
        {
            int sum = 0;
            foreach (byte b in data) sum += b;
            return (ushort)sum;
        }

        public static byte[] Frame(int snr, byte telNr, byte instr, byte[] data, bool crc)
        {
            List<byte> body = new List<byte> { (byte)snr, (byte)(snr >> 8), 0, telNr, instr };
            body.AddRange(data);
            ushort sum = crc ? Crc(body) : Sum(body);
            List<byte> frame = new List<byte> { DLE, STX };
            foreach (byte b in body)
            {
                if (b == DLE) frame.Add(DLE);
                frame.Add(b);
            }
            frame.AddRange(new byte[] { DLE, ETX, (byte)sum, (byte)(sum >> 8) });
            return frame.ToArray();
        }

        void Write(int snr, byte telNr, byte instr, byte[] data, bool crc)
        {
            byte[] frame = Frame(snr, telNr, instr, data, crc);
            lock (_lock) _port.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// The telegrams received so far for the serial number.
        /// </summary>
        public Telegram[] ReceivedFor(int snr)
        {
            lock (_lock) return Received.Where(t => t.SerialNumber == snr).ToArray();
        }

        /// <summary>
        /// Sends a new telegram from the device with the serial number.
        /// </summary>
        public void Send(int snr, byte instr, params byte[] data)
        {
            Device device;
            byte telNr;
            lock (_lock)
            {
                if (!Devices.TryGetValue(snr, out device)) Devices[snr] = device = new Device { SerialNumber = snr };
                telNr = ++device.TelegramNumber;
            }
            Write(snr, telNr, instr, data, true);
        }

        void Handle(Telegram t)
        {
            if (t.Instruction != ACK && t.Instruction != NAK)
                lock (_lock)
                {
                    Device d;
                    if (Devices.TryGetValue(t.SerialNumber, out d) && !d.Silent && !d.Restarting && d.LastReceived == t.TelegramNumber)
                    {
                        Write(t.SerialNumber, t.TelegramNumber, ACK, new byte[0], t.Crc);
                        return;
                    }
                    if (d != null) d.LastReceived = t.TelegramNumber;
                }
            lock (_lock) Received.Add(t);
            Console.WriteLine("rx " + t);
            if (t.Instruction == ACK || t.Instruction == NAK) return;
            lock (_lock)
                if (Devices.ContainsKey(t.SerialNumber) && (Devices[t.SerialNumber].Silent || Devices[t.SerialNumber].Restarting)) return;
            Write(t.SerialNumber, t.TelegramNumber, ACK, new byte[0], t.Crc);
            if (t.Instruction == ROUTER_CMD && t.Data.Length > 0)
                RouterCommand(t);
            Device device;
            lock (_lock) Devices.TryGetValue(t.SerialNumber, out device);
            if (t.Instruction == GET_IP && device != null)
                Send(t.SerialNumber, GET_IP, new byte[] { 0 }.Concat(device.Address).ToArray());
            if (t.Instruction == ASCII_SCREEN)
                Show(t);
            if (TelegramReceived != null) TelegramReceived(t);
        }

        void RouterCommand(Telegram t)
        {
            Device device;
            int snr = t.SerialNumber == 0 ? Router.SerialNumber : t.SerialNumber;
            lock (_lock)
                if (!Devices.TryGetValue(snr, out device)) return;
            switch (t.Data[0])
            {
                case 0x00: // system reset: the router logs in again, another device restarts
                    if (t.SerialNumber == Router.SerialNumber && t.Crc)
                    {
                        LoggedIn = true;
                        ThreadPool.QueueUserWorkItem(delegate { Thread.Sleep(200); Send(Router.SerialNumber, HOST_LOGIN); });
                    }
                    else if (device != Router)
                        Restart(device);
                    break;
                case 0x0E: // a licence key, its 4 byte pairs swapped: the device takes it and restarts
                    if (t.Data.Length < 9 || device == Router) break;
                    device.LicenceKey = new[] { t.Data[2], t.Data[1], t.Data[4], t.Data[3], t.Data[6], t.Data[5], t.Data[8], t.Data[7] };
                    Console.WriteLine(snr + " takes licence key " + BitConverter.ToString(device.LicenceKey).Replace("-", ""));
                    Restart(device);
                    break;
                case 0x01: device.Channel = t.Data[1]; break;
                case 0x80: device.FlashBlocks++; break;
                case 0x81: Send(snr, XMT_ROUTER, SerialList()); break;
                case 0x82: Send(snr, XMT_ROUTER, device.Minor, device.Major); break;
                case 0x83: Send(snr, XMT_ROUTER, device.Channel); break;
                case 0x84:
                    byte[] id = new byte[23];
                    id[0] = device.Minor; id[1] = device.Major; id[2] = device.TypeHigh; id[3] = device.TypeLow;
                    id[20] = 0x20 | 8;
                    Send(snr, XMT_ROUTER, id);
                    break;
                case 0x8E: Send(snr, XMT_ROUTER, device.Minor, device.Major, 0); break;
            }
        }

        /// <summary>
        /// The device leaves the serial list and answers nothing for RestartSeconds, so that the host drops it and
        /// identifies it anew when it is back.
        /// </summary>
        void Restart(Device device)
        {
            device.Restarting = true;
            Console.WriteLine(device.SerialNumber + " restarts");
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(RestartSeconds * 1000);
                device.Restarting = false;
                Console.WriteLine(device.SerialNumber + " is back, version " + device.Major + "." + device.Minor.ToString("00"));
            });
        }

        /// <summary>
        /// Puts the screen telegram's text, buttons, belt-printer and font-file commands and the other commands
        /// on the handheld's screen list; a command it does not know (e.g. a firmware block) ends the decoding
        /// and is shown with the length of the rest.
        /// </summary>
        void Show(Telegram t)
        {
            Device device;
            lock (_lock)
                if (!Devices.TryGetValue(t.SerialNumber, out device)) return;
            List<string> lines = new List<string>();
            byte[] d = t.Data;
            int i = 0;
            while (i < d.Length)
            {
                if (d[i] != ESC)
                {
                    int end = Array.IndexOf(d, ESC, i);
                    if (end < 0) end = d.Length;
                    lines.Add("text " + Text(d, i, end));
                    i = end;
                    continue;
                }
                if (i + 1 >= d.Length) break;
                byte cmd = d[i + 1];
                int length;
                if (cmd == 0x8E && i + 5 < d.Length)
                {
                    int end = Zero(d, i + 5);
                    lines.Add("button " + d[i + 3] + " " + Text(d, i + 5, end));
                    i = end + 1;
                }
                else if (cmd == 0x92 && i + 3 < d.Length)
                {
                    int caption = Zero(d, i + 3), end = Zero(d, caption + 1);
                    lines.Add("message " + Text(d, i + 3, caption) + ": " + Text(d, caption + 1, end));
                    i = end + 1;
                }
                else if (cmd == 0xAE)   // belt printer: open, status and data pairs
                {
                    lines.Add("printer open");
                    i += 6;
                }
                else if (cmd == 0xAF && i + 3 < d.Length)   // belt printer: command, length, data
                {
                    byte sub = d[i + 2];
                    int end = Math.Min(d.Length, i + 4 + d[i + 3]);
                    if (sub == 2) lines.Add("printer job " + Text(d, i + 4, Zero(d, i + 4)));
                    else if (sub == 3) lines.Add("printer text " + Text(d, i + 4, end));
                    else if (sub == 6 && i + 6 < d.Length) lines.Add("printer image " + d[i + 6] + " line " + d[i + 5]);
                    else lines.Add("printer " + sub.ToString("X2") + " " + (end - i - 4) + " bytes");
                    i = end;
                }
                else if (cmd == 0x9A && i + 3 < d.Length)   // font file: 4 name 5 1 opens it, 5 length data is a block
                {
                    length = d[i + 2] == 5 ? 2 + d[i + 3] : 7;
                    lines.Add(d[i + 2] == 5 ? "font block " + d[i + 3] + " bytes" : "font open " + Text(d, i + 3, i + 3 + d[i + 2]));
                    i += 2 + length;
                }
                else if (EscLengths.TryGetValue(cmd, out length))
                {
                    lines.Add("esc " + (cmd < 0x80 ? ((char)cmd).ToString() : cmd.ToString("X2")));
                    if (cmd == 'K') Send(t.SerialNumber, KEYB_STRING, 0);   // the keyboard buffer, empty
                    i += 2 + length;
                }
                else
                {
                    lines.Add("esc " + cmd.ToString("X2") + " " + (d.Length - i - 2) + " bytes");
                    break;
                }
            }
            lock (_lock) device.Screen.AddRange(lines);
            foreach (string line in lines) Console.WriteLine(t.SerialNumber + " shows " + line);
        }

        static int Zero(byte[] d, int start)
        {
            int end = Array.IndexOf(d, (byte)0, Math.Min(start, d.Length));
            return end < 0 ? d.Length : end;
        }

        static string Text(byte[] d, int start, int end)
        {
            return System.Text.Encoding.Default.GetString(d, start, Math.Max(0, end - start));
        }

        /// <summary>
        /// The router first, then the OMBs and OMTs on its bus, each 16 bit little endian.
        /// </summary>
        byte[] SerialList()
        {
            List<byte> list = new List<byte>();
            lock (_lock)
                foreach (Device d in new[] { Router }.Concat(Devices.Values.Where(d => d != Router && !d.Restarting && d.SerialNumber >= 50000 && d.SerialNumber <= 58999)))
                    list.AddRange(new[] { (byte)d.SerialNumber, (byte)(d.SerialNumber >> 8) });
            return list.ToArray();
        }

        static readonly Dictionary<string, byte> HandheldTypes = new Dictionary<string, byte>
        {
            { "leo", 0x00 }, { "leo2", 0x20 }, { "max", 0x40 }, { "don", 0x80 }
        };

        public void Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2) return;
            int snr = int.Parse(words[1]);
            // the version of omb, omt and version: major.minor as the program shows it (3.01: major 3, minor 1)
            Func<byte[]> version = () => (words.Length > 2 ? words[2] : "3.01").Split('.').Select(byte.Parse).ToArray();
            byte[] v;
            switch (words[0])
            {
                case "omb":
                    v = version();
                    lock (_lock) Devices[snr] = new Device { SerialNumber = snr, Major = v[0], Minor = v[1] };
                    break;
                case "omt":
                    v = version();
                    if (snr >= 58000 && snr <= 58999)
                        lock (_lock) Devices[snr] = new Device { SerialNumber = snr, Major = v[0], Minor = v[1] };
                    else
                        Send(snr, POWER_ON, v[0], v[1], 0, 0, 0);
                    break;
                case "version":
                    v = version();
                    Device device;
                    lock (_lock)
                        if (Devices.TryGetValue(snr, out device)) { device.Major = v[0]; device.Minor = v[1]; }
                    break;
                case "drop":
                    lock (_lock) Devices.Remove(snr);
                    break;
                case "touch":   // a touch button: the string ends with the button id
                    Send(snr, KEYB_STRING, 0, 0, byte.Parse(words[2]));
                    break;
                case "key":     // one key typed into a string, ended by return
                    Send(snr, KEYB_STRING, 0, byte.Parse(words[2]), 13);
                    break;
                case "press":   // one key in transparent key mode
                    Send(snr, KEYB, byte.Parse(words[2]));
                    break;
                case "status":
                    Send(snr, OM_STATUS, words.Skip(2).Select(w => Convert.ToByte(w, 16)).ToArray());
                    break;
                case "send":
                    Send(snr, Convert.ToByte(words[2], 16), words.Skip(3).Select(w => Convert.ToByte(w, 16)).ToArray());
                    break;
                default:
                    byte type;
                    if (!HandheldTypes.TryGetValue(words[0], out type)) return;
                    byte[] powerOn = new byte[24];
                    powerOn[0] = 3; powerOn[1] = 1; powerOn[2] = type;
                    if (words.Length > 2)       // an emulated (Rubicon) handheld at this IP address
                    {
                        powerOn[20] = 0x20;
                        lock (_lock) Devices[snr] = new Device { SerialNumber = snr, Address = System.Net.IPAddress.Parse(words[2]).GetAddressBytes() };
                    }
                    Send(snr, POWER_ON, powerOn);
                    break;
            }
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: BaseStation.exe <serial port> [router serial number] [router type, 4 hex digits: 56AB, 55AC = Columbus]");
                return;
            }
            Station station = new Station(args[0], args.Length > 1 ? int.Parse(args[1]) : 60001);
            if (args.Length > 2)
            {
                station.Router.TypeHigh = Convert.ToByte(args[2].Substring(0, 2), 16);
                station.Router.TypeLow = Convert.ToByte(args[2].Substring(2, 2), 16);
            }
            station.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
                station.Execute(line);
            station.Stop();
        }
    }
}
